/*
 * Overrides two V991 account queries for V992: GetQM runs an ERP exec statement for the receivable
 * and payable audit tree, filtered by stype and btype, and GetWLZPageList runs the stored
 * procedure RALDALIN_BType_GetWLZ to return one page of BTypeWLZModel rows with summed totals.
 * Both methods add their parameters to the shared db object first and then execute, so every
 * parameter must be bound before the call that reads it.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using System.Data;

using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V992
{
    public class WLZ : V991.WLZ
    {
        public override DataTable GetQM(IDataBase db, WLZQueryParam model)
        {
            // Today's date is written straight into the statement text as both range ends, so the
            // query covers only the current day.
            string today = System.DateTime.Now.ToString("yyyy-MM-dd");
            string sql =
                "exec Web_QueryArApAuditAccountTree '00001','" + today + "','" + today + "',@StypeId,@btypeId,0,'0',0;";
            // Appending "" turns each id into a string, and a null id into an empty string.
            db.AddInParam("StypeId", model.StypeId + "");
            db.AddInParam("btypeId", model.btypeId + "");

            return db.GetDataTable(sql);
        }

        public override BTypeWLZApiPageResult<BTypeWLZModel> GetWLZPageList(IDataBase db, RaldalinConfig raldalinConfig, BTypeWLZQueryParam query)
        {
            // The requested page index and size are copied in first, so even the early return
            // below echoes them back.
            var result = new BTypeWLZApiPageResult<BTypeWLZModel>
            {
                pageIndex = query.pageIndex,
                pageSize = query.pageSize
            };
            // The default stype comes from the ExtInfo entry whose KeyWord equals the enum name
            // 往来单位仓库Id, and is an empty string when there is no such entry.
            var defaultStypeId = raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.往来单位仓库Id.ToString())?.KeyValue ?? "";
            // A null, empty or whitespace-only query.stypeId falls back to that default.
            string stypeId = string.IsNullOrWhiteSpace(query.stypeId) ? defaultStypeId : query.stypeId;
            // The comma-separated userIds string is split into a list, and the helper below binds
            // that list as a table parameter.
            var userIds = query.userIds.ToStringList(',');
            db.AddInParam("ShopId", raldalinConfig.shopID);
            db.AddInParam("StartDate", query.startDate.ToDateTimeIfNullOrEmpty().ToString("yyyy-MM-dd"));
            db.AddInParam("EndDate", query.endDate.ToDateTimeIfNullOrEmpty().ToString("yyyy-MM-dd"));

            db.AddInParam("STypeId", stypeId);
            RaldalinTableParamHelper.addRaldalinParamTable(db, userIds);

            db.AddInParam("sortType", query.sortType);
            db.AddInParam("isHideZero", query.isHideZero);
            db.AddInParam("pageIndex", query.pageIndex);
            db.AddInParam("pageSize", query.pageSize);

            DataSet ds = db.GetDataSetByProc("RALDALIN_BType_GetWLZ");
            // With no tables returned, the page comes back with only its index and size set.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return result;
            }
            // The procedure is expected to return three tables: the page rows, a single-cell total
            // row count, and one row of summed amounts.
            result.list = ds.Tables[0].ToEntitiyList<BTypeWLZModel>();
            result.total = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            // The page count is derived from the total row count and the page size.
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            result.arTotal = ds.Tables[2].Rows[0]["arTotal"].ToDecimalIfNull(0);
            result.apTotal = ds.Tables[2].Rows[0]["apTotal"].ToDecimalIfNull(0);
            result.yrTotal = ds.Tables[2].Rows[0]["yrTotal"].ToDecimalIfNull(0);
            result.ypTotal = ds.Tables[2].Rows[0]["ypTotal"].ToDecimalIfNull(0);
            result.balanceTotal = ds.Tables[2].Rows[0]["balanceTotal"].ToDecimalIfNull(0);

            return result;
        }

    }
}

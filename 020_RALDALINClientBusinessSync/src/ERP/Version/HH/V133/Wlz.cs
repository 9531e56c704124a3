/*
 * Overrides the V132 WLZ page query. It binds the shop, the date range, the customer list,
 * sorting, filter flags and paging on db, then runs one stored procedure. The three result sets it
 * returns are mapped onto a page result holding the rows, the total, the page count and the summed
 * balances.
 */
using System;
using System.Web;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V132;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V133
{
    public class WLZ : global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V132.WLZ
    {
        /// <summary>
        /// Pages customer account balances through the RALDALIN_BType_GetWLZ procedure, which returns
        /// the rows, the total count and one totals row.
        /// </summary>
        public override BTypeWLZApiPageResult<BTypeWLZModel> GetWLZPageList(IDataBase db, RaldalinConfig raldalinConfig, BTypeWLZQueryParam query)
        {
            // pageIndex and pageSize are set first, so an empty procedure result still returns a
            // page with the requested paging and no rows.
            var result = new BTypeWLZApiPageResult<BTypeWLZModel>
            {
                pageIndex = query.pageIndex,
                pageSize = query.pageSize
            };

            // userIds is split on commas into the list that the table-parameter helper call below
            // binds.
            var raldalinBTypes = query.userIds.ToStringList(',');
            //处理参数 
            db.AddInParam("shopId", raldalinConfig.shopID);
            db.AddInParam("operatorId", "00000");
            // Only the date part is sent, formatted yyyy-MM-dd, so any time of day in startDate or
            // endDate is dropped.
            db.AddInParam("startDate", query.startDate.ToDateTimeIfNullOrEmpty().ToString("yyyy-MM-dd"));
            db.AddInParam("endDate", query.endDate.ToDateTimeIfNullOrEmpty().ToString("yyyy-MM-dd"));

            RaldalinTableParamHelper.addRaldalinParamTable(db, raldalinBTypes);

            db.AddInParam("sortType", query.sortType);
            db.AddInParam("isPaddingNoRelationEcCusIds", query.isPaddingNoRelationEcCusIds);
            db.AddInParam("isHideZero", query.isHideZero);

            db.AddInParam("pageIndex", query.pageIndex);
            db.AddInParam("pageSize", query.pageSize);

            var ds = db.GetDataSetByProc("RALDALIN_BType_GetWLZ");

            // Only a missing or table-less result returns early. After this check, tables 1 and 2
            // are read without checks, so the procedure must return three result sets, the second
            // holding a count and the third a totals row.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return result;
            }


            result.list = ds.Tables[0].ToEntitiyList<BTypeWLZModel>();

            result.total = ds.Tables[1].Rows[0][0].ToInt32IfNull();

            // The page count is derived from the total row count and the requested page size.
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);


            result.arTotal = ds.Tables[2].Rows[0]["arTotal"].ToDecimalIfNull();
            result.apTotal = ds.Tables[2].Rows[0]["apTotal"].ToDecimalIfNull();
            result.yrTotal = ds.Tables[2].Rows[0]["yrTotal"].ToDecimalIfNull();
            result.ypTotal = ds.Tables[2].Rows[0]["ypTotal"].ToDecimalIfNull();
            // balanceTotal is parsed through its string form, while the other four totals use the
            // null-tolerant conversion.
            result.balanceTotal = ds.Tables[2].Rows[0]["balanceTotal"].ToString().ToDecimal();
            return result;
        }
    }
}

/*
 * Queries business-unit balances through stored procedures and turns the result sets into page
 * results. GetWLZPageList reads a row list, a total count and a totals row for a shop, a date
 * range and user ids. GetSaleAccountList reads one unit's receivable entries, then calls GetArAp
 * for its debt and balance. Parameters are added to db just before each procedure call. A blank
 * branch id falls back to DEFALUT_STYPEID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.SDK;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Model.QueryParam;
namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10
{
    /// <summary>
    /// 往来单位
    /// </summary>
    public class WLZ : IWLZ
    {
        protected const string DEFALUT_STYPEID = "00001";

        public override BTypeWLZApiPageResult<BTypeWLZModel> GetWLZPageList(IDataBase db, RaldalinConfig raldalinConfig, BTypeWLZQueryParam query)
        {
            var pageResult = new BTypeWLZApiPageResult<BTypeWLZModel>()
            {
                pageIndex = query.pageIndex,
                pageSize = query.pageSize
            };

            // Branch priority: a non-blank query.stypeId comes first. Next is the config ExtInfo
            // entry with that keyword, then DEFALUT_STYPEID; a blank query with no entry gives
            // "00001".
            string defaultStypeId = raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.往来单位仓库Id.ToString())?.KeyValue ?? DEFALUT_STYPEID;
            var stypeId = string.IsNullOrWhiteSpace(query.stypeId) ? defaultStypeId : query.stypeId;
            
            // userIds is a comma-separated string, split into a list and sent as a table
            // parameter.
            List<string> userIdList = query.userIds.ToStringList(',');
            db.AddInParam("ShopId", raldalinConfig.shopID);
            // An empty start or end date becomes default(DateTime) and is sent as "0001-01-01".
            db.AddInParam("StartDate", query.startDate.ToDateTimeIfNullOrEmpty(default(DateTime)).ToString("yyyy-MM-dd"));
            db.AddInParam("EndDate", query.endDate.ToDateTimeIfNullOrEmpty(default(DateTime)).ToString("yyyy-MM-dd"));
            db.AddInParam("STypeId", stypeId);  //从QCT获取到的STypeId是字符串类型
            RaldalinTableParamHelper.addRaldalinParamTable(db, userIdList);
            db.AddInParam("sortType", query.sortType); 
            db.AddInParam("isHideZero", query.isHideZero); //是否隐藏为0的项
            db.AddInParam("pageIndex", query.pageIndex);
            db.AddInParam("pageSize", query.pageSize);

            var ds = db.GetDataSetByProc("RALDALIN_BType_GetWLZ");
            // With no result sets, only pageIndex and pageSize are set. Otherwise the rows, a
            // one-cell total count and a one-row totals table are read in that order.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return pageResult;
            }
            pageResult.list = ds.Tables[0].ToEntitiyList<BTypeWLZModel>();
            pageResult.total = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            // pageCount is derived by pageHelper from the total and the page size.
            pageResult.pageCount = pageHelper.getPageCount(pageResult.total, pageResult.pageSize);

            pageResult.arTotal = ds.Tables[2].Rows[0]["arTotal"].ToDecimalIfNull(decimal.Zero);//应收合计
            pageResult.apTotal = ds.Tables[2].Rows[0]["apTotal"].ToDecimalIfNull(decimal.Zero);//应付合计
            pageResult.yrTotal = ds.Tables[2].Rows[0]["yrTotal"].ToDecimalIfNull(decimal.Zero);//预收合计
            pageResult.ypTotal = ds.Tables[2].Rows[0]["ypTotal"].ToDecimalIfNull(decimal.Zero);//预付合计

            pageResult.balanceTotal = ds.Tables[2].Rows[0]["balanceTotal"].ToDecimalIfNull(decimal.Zero);//余额合计

            return pageResult;
        }
        /// <summary>
        /// 按往来单位查账户余额、欠款往来单位列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model">btypeid 客商id</param>
        /// <returns></returns>
        public override BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> GetSaleAccountList(IDataBase db, WLZQueryParam model)
        {
            var pageResult = new BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel>()
            {
                pageIndex = model.pageIndex,
                pageSize = model.pageSize
            };



            // The default is written back into model, so GetArAp below sends the same value as
            // BranchId.
            if (string.IsNullOrWhiteSpace(model.StypeId))
            {
                model.StypeId = DEFALUT_STYPEID;
            }
            // Mode, account and the other filters are fixed; only the unit, the date range, the
            // branch and the paging come from model.
            db.AddInParam("cMode", "BK");//应收款
            db.AddInParam("szAtypeId", "0000100005");//账户ID  
            db.AddInParam("szPtypeId", "");//类别ID
            db.AddInParam("szBtypeId", model.btypeId);//往来单位ID
            db.AddInParam("szEtypeId", "");//职员ID
            db.AddInParam("szKtypeId", "");//仓库ID
            db.AddInParam("szPeriod", "");//会计期间
            db.AddInParam("szBeginData", model.startTime);//开始日期
            db.AddInParam("szEndData", model.endTime);//截止日期
            db.AddInParam("ifjs", "0");//是否结算
            db.AddInParam("ifstop", "");//是否停用
            db.AddInParam("SaleTraitname", "");//销售区域
            db.AddInParam("deptid", "");//往来单位部门ID
            db.AddInParam("Branchid", model.StypeId);//机构ID
            db.AddInParam("OperatorId", "00000");//操作员ID
            db.AddInParam("IncludeYSYF", 1);
            db.AddInParam("pageIndex", model.pageIndex);
            db.AddInParam("pageSize", model.pageSize);

            var ds = db.GetDataSetByProc("RALDALIN_FZMXZBGetAllList_BK");
            if (ds != null && ds.Tables != null && ds.Tables.Count > 0)
            {
                pageResult.list = ds.Tables[0].ToEntitiyList<QCTWLZSaleAccountModel>();
                pageResult.total = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
                pageResult.pageCount = pageHelper.getPageCount(pageResult.total, pageResult.pageSize);
                // currentMoney sums NoCompleteTotal over this page's rows only, not over all total
                // rows.
                pageResult.currentMoney = pageResult.list.Sum(i => i.NoCompleteTotal);
            }

            // GetArAp runs whether or not the first procedure returned data. Its first row
            // supplies the unit's debt (ArTotal) and account balance (ArTotalYS), both kept to 2
            // decimal places.
            DataTable dt = GetArAp(db, model);
            if (dt != null && dt.Rows.Count > 0)
            {
                pageResult.noCompleteTotal = dt.Rows[0]["ArTotal"].ToDecimalIfNull(decimal.Zero).ToKeepDecimalPlaces(2, false);//往来单位欠款金额
                pageResult.balance = dt.Rows[0]["ArTotalYS"].ToDecimalIfNull(decimal.Zero).ToKeepDecimalPlaces(2, false);//往来单位账户总余额
            }
            return pageResult;
        }

        /// <summary>
        /// 按往来单位查应收应付余额
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public virtual DataTable GetArAp(IDataBase db, WLZQueryParam model)
        {
            db.AddInParam("cMode", "AR"); //AR 应收款,AP应付款,YR预收款,YP预付款
            db.AddInParam("Btypeid", model.btypeId);
            db.AddInParam("BranchId", model.StypeId);
            db.AddInParam("OperatorId", "00000");
            db.AddInParam("includeYSYF", 1);

            return db.GetDataTableByProc("FZDISPArAp");
        }

    }
}

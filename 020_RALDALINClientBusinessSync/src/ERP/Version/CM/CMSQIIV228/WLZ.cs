/*
 * Overrides CMSQIIV185's customer account statement queries (往来) by running stored procedures
 * through IDataBase. Each method adds named parameters to db, then runs one procedure.
 * GetSaleAccountListRENMETRA, GetWLZ and GetQM clear the parameters afterwards, so calls on the
 * same db must not interleave. GetSaleAccountListRENMETRA runs its own query, clears db and then
 * calls GetWLZ for balances. GetWLZ and GetQM run the same RALDALIN_P_JXC_ARGroup228 procedure
 * with different date windows and flags, while GetWLZPageList and GetWLZCustom read multi-table
 * results by table position.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV185;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV228
{
    public class WLZ : CMSQIIV185.WLZ
    {
        #region 销售账本
        /// <summary>
        /// 销售账本
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> GetSaleAccountListRENMETRA(IDataBase db, WLZQueryParam model)
        {
            // The procedure is asked for page 0 of at most 5000 rows. The caller's pageIndex and
            // pageSize are applied later, in memory, to the filtered list.
            string Operator = GetOperatorID(db);
            db.AddInParam("szBTypeID", model.btypeId);// 往来单位
            db.AddInParam("szETypeID", "");// 员工
            db.AddInParam("szBeginDate", model.startTime);// 开始日期
            db.AddInParam("szEndDate", model.endTime);// 截止日期
            db.AddInParam("OperatorID", Operator);// 操作员GUID
            db.AddInParam("szshowbill", 0);
            db.AddInParam("IsPaging", 1);// 是否分页(1分页0不分页)
            db.AddInParam("PageIndex", 0);// 页索引(从0开始)
            db.AddInParam("PageSize", 5000);// 每页总数
            db.AddOutParam("PageTotal", DbType.Int32, 1000);
            DataTable dt = db.GetDataTableByProc("p_XIWA_ReaccountQuery");

            db.GetOutParamValue<int>("PageTotal");
            // This clearing is required because GetWLZ, called further down on the same db, adds
            // its own parameter set.
            db.ClearParam();

            BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> result = new BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel>();
            var data = new List<QCTWLZSaleAccountModel>();
            QCTWLZSaleAccountModel saleAccount;
            // Rows are walked from last to first, so the returned list holds the procedure's rows
            // in reverse order.
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                DataRow item = dt.Rows[i];
                saleAccount = new QCTWLZSaleAccountModel
                {
                    BillCode = item["number"].ToString(),
                    TotalMoney = item["total"].ToString().ToDecimalIfNull(0),
                };
                // The 合计 (total) row only supplies currentMoney from its NoTotal column and is
                // never added to the list.
                if (item["vchname"].ToString() == "合计")
                {
                    result.currentMoney = item["NoTotal"].ToDecimalIfNull(0).ToKeepDecimalPlaces();
                }
                else if (saleAccount.TotalMoney != 0 && item["vchname"].ToString() != "")
                {
                    // Reached only for rows with a non-zero total and a non-empty vchname; other
                    // rows are dropped, which also lowers total and pageCount. An empty OrderDate
                    // stays empty, while an unparsable one becomes today's date.
                    saleAccount.BillDate = string.IsNullOrEmpty(item["OrderDate"].ToString()) ? "" : item["OrderDate"].ToString().ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                    saleAccount.billType = item["vchname"].ToString();
                    saleAccount.billTypeId = item["vchtype"].ToString();
                    saleAccount.Reduce = 0;
                    saleAccount.NoCompleteTotal = item["NoTotal"].ToString().ToDecimalIfNull(0);
                    data.Add(saleAccount);
                }

            }
            // pageIndex is 1-based: pageIndex 3 with pageSize 20 skips 40 rows and takes rows 41
            // to 60. A pageIndex of 0 gives a negative skip, which LINQ's Skip treats as skipping
            // nothing.
            result.list = data.Skip((model.pageIndex - 1) * model.pageSize).Take(model.pageSize).ToList();
            result.pageCount = pageHelper.getPageCount(data.Count(), model.pageSize);
            result.pageSize = model.pageSize;
            result.pageIndex = model.pageIndex;
            // Balances come from GetWLZ, whose fixed date range ignores model's startTime and
            // endTime. Only its first row is read, and noCompleteTotal and balance keep their
            // initial values when it returns no rows.
            DataTable wlzDt = GetWLZ(db, model);
            if (wlzDt != null && wlzDt.Rows.Count > 0)
            {
                result.noCompleteTotal = wlzDt.Rows[0]["ARTotal"].ToDecimalIfNull(0).ToKeepDecimalPlaces();
                result.balance = wlzDt.Rows[0]["PreTotal"].ToDecimalIfNull(0).ToKeepDecimalPlaces();
            }
            // total counts all filtered rows before paging, not just the rows on the returned
            // page.
            result.total = data.Count();
            return result;
        }

        #endregion

        #region 客户往来总表
        public override BTypeWLZApiPageResult<BTypeWLZModel> GetWLZPageList(IDataBase db, RaldalinConfig raldalinConfig, BTypeWLZQueryParam query)
        {
            // pageIndex and pageSize are set first, so an early return still echoes the request.
            BTypeWLZApiPageResult<BTypeWLZModel> result = new BTypeWLZApiPageResult<BTypeWLZModel>()
            {
                pageIndex = query.pageIndex,
                pageSize = query.pageSize
            };

            string opId = GetOperatorID(db);

            //处理 往来单位ID串
            var userIds = query.userIds.ToStringList(',');

            db.AddInParam("shopId", raldalinConfig.shopID);
            db.AddInParam("operatorId", opId);
            // Null or empty dates are turned into a DateTime by ToDateTimeIfNullOrEmpty and sent
            // as yyyy-MM-dd strings.
            db.AddInParam("startDate", query.startDate.ToDateTimeIfNullOrEmpty().ToString("yyyy-MM-dd"));
            db.AddInParam("endDate", query.endDate.ToDateTimeIfNullOrEmpty().ToString("yyyy-MM-dd"));
            // The comma-separated userIds string has been split into a list and is handed to
            // RaldalinTableParamHelper instead of AddInParam.
            RaldalinTableParamHelper.addRaldalinParamTable(db, userIds);
            db.AddInParam("sortType", query.sortType);
            db.AddInParam("isPaddingNoRelationEcCusIds", query.isPaddingNoRelationEcCusIds);
            db.AddInParam("isHideZero", query.isHideZero);
            db.AddInParam("pageIndex", query.pageIndex);
            db.AddInParam("pageSize", query.pageSize);

            var ds = db.GetDataSetByProc("RALDALIN_BType_GetWLZ");
            // Only a missing data set or an empty table collection short-circuits. Once any table
            // exists, tables 1 and 2 and their first rows are read without further checks.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return result;
            }

            // Result tables are read by position: table 0 is the page of rows, table 1 holds the
            // overall row count in its first cell, and table 2 holds a single row of summed
            // amounts.
            result.list = ds.Tables[0].ToEntitiyList<BTypeWLZModel>();
            result.total = ds.Tables[1].Rows[0][0].ToInt32IfNull();
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            result.arTotal = ds.Tables[2].Rows[0]["arTotal"].ToDecimalIfNull();
            result.apTotal = ds.Tables[2].Rows[0]["apTotal"].ToDecimalIfNull();
            result.yrTotal = ds.Tables[2].Rows[0]["yrTotal"].ToDecimalIfNull();
            result.ypTotal = ds.Tables[2].Rows[0]["ypTotal"].ToDecimalIfNull();
            result.balanceTotal = ds.Tables[2].Rows[0]["balanceTotal"].ToString().ToDecimal();
            return result;
        }
        #endregion

        #region 客户往来明细表

        /// <summary>
        /// 获取客户往来明细表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override BTypeWLZCustomModel GetWLZCustom(IDataBase db, RaldalinConfig raldalinConfig, BTypeWLZCustomQueryParam query)
        {
            // The customer is resolved by trying cusId, cusNo, erpCusId and erpCusNo in that
            // order. The first lookup that returns an object wins, and any later keys are not
            // consulted.
            BtypeInfo btypeInfo = null;
            if (!string.IsNullOrWhiteSpace(query.cusId))
            {
                btypeInfo = CustomerMemberRouter.GetErpBtypeByEcShopUserId(db, raldalinConfig, query.cusId);
            }
            //通过商城会员编号匹配往来单位
            if (btypeInfo == null && !String.IsNullOrWhiteSpace(query.cusNo))
            {
                btypeInfo = CustomerMemberRouter.GetErpBtypeByEcShopUserCode(db, raldalinConfig, query.cusNo);
            }
            if (btypeInfo == null && !String.IsNullOrWhiteSpace(query.erpCusId))
            {
                btypeInfo = CustomerMemberRouter.GetErpBtypeByRec(db, raldalinConfig, query.erpCusId);
            }
            if (btypeInfo == null && !String.IsNullOrWhiteSpace(query.erpCusNo))
            {
                btypeInfo = CustomerMemberRouter.GetErpBtypeByUserCode(db, raldalinConfig, query.erpCusNo);

            }
            // Null is returned both when no key resolves and when the match has a blank BtypeID,
            // the same value as an empty procedure result.
            if (btypeInfo == null || string.IsNullOrWhiteSpace(btypeInfo.BtypeID))
            {
                return null;
            }

            db.AddInParam("erpTypeId", btypeInfo.BtypeID);
            db.AddInParam("ShopId", raldalinConfig.shopID);
            db.AddInParam("StartDate", query.startDate.ToDateTimeIfNullOrEmpty().ToString("yyyy-MM-dd"));
            db.AddInParam("EndDate", query.endDate.ToDateTimeIfNullOrEmpty().ToString("yyyy-MM-dd"));
            var ds = db.GetDataSetByProc("RALDALIN_BType_GetWLZCustom");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }
            var result = ds.Tables[0].ToEntity<BTypeWLZCustomModel>();
            // Table 1 is only checked for presence: any row there sets existOverdueBill to 1, and
            // its columns are never read.
            bool existOverdueBill = ds.Tables[1].Rows != null && ds.Tables[1].Rows.Count > 0;
            DataRow dataRow = ds.Tables[2].Rows[0];
            result.existOverdueBill = existOverdueBill ? 1 : 0;
            result.arBalance = dataRow["arbalance"].ToDecimalIfNull();
            result.yrBalance = dataRow["prebalance"].ToDecimalIfNull();
            result.balance = dataRow["balance"].ToDecimalIfNull();
            // A null ARLimit becomes -9999, which makes creditBalance negative; for example, with
            // arbalance 500 it is -9999 - 500 = -10499.
            result.creditLimit = dataRow["ARLimit"].ToDecimalIfNull(-9999);
            // With ARLimit 10000 and arbalance 2500, creditBalance is 10000 - 2500 = 7500.
            result.creditBalance = result.creditLimit - result.arBalance;
            return result;
        }

        #endregion

        #region

        /// <summary>
        /// 往来总表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override DataTable GetWLZ(IDataBase db, WLZQueryParam model)
        {
            string Operator = GetOperatorID(db);
            // This runs unpaged for a single btypeId. PageTotal is sent here as an input of 0,
            // whereas GetQM declares it as an output.
            db.AddInParam("IsPaging", 0);
            db.AddInParam("PageSize", 50);
            db.AddInParam("PageIndex", 0);
            db.AddInParam("PageTotal", 0);
            db.AddInParam("cMode", "C");
            db.AddInParam("szBTypeID", model.btypeId);
            db.AddInParam("IncludeCash", 1);
            db.AddInParam("bListMode", 1);
            // The window is always 2000-01-01 to today, whatever startTime and endTime the model
            // carries. ISBS is also 1 here, unlike the 0 that GetQM sends.
            db.AddInParam("szBeginDate", "2000-01-01");
            db.AddInParam("szEndDate", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("filter", 0);
            db.AddInParam("ISBS", 1);
            db.AddInParam("OperatorID", Operator);
            DataTable dt = db.GetDataTableByProc("RALDALIN_P_JXC_ARGroup228");
            // Clearing here lets GetSaleAccountListRENMETRA, and any other caller, reuse db
            // straight after this returns.
            db.ClearParam();
            return dt;
        }

        /// <summary>
        /// 获取客户期末余额
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model">往来对像ID，结束日期</param>
        /// <returns></returns>
        public override DataTable GetQM(IDataBase db, WLZQueryParam model)
        {

            string Operator = GetOperatorID(db);
            db.AddInParam("CMode", "C"); //(cMode)       单据类型  C 购销往来账  S 购销往来账
            // A null model falls back to btypeId "00000" and a window from one year ago to one
            // month ahead. With a non-null model, each null field falls back in the same way on
            // its own.
            db.AddInParam("szBTypeID", model?.btypeId ?? "00000");//(szBTypeID)    往来单位
            db.AddInParam("szBeginDate", model?.startTime ?? DateTime.Now.AddYears(-1).ToString("yyyy-MM-dd"));//(szBeginDate)  开始日期
            db.AddInParam("szEndDate", model?.endTime ?? DateTime.Now.AddMonths(1).ToString("yyyy-MM-dd"));//(szEndDate)    截止日
            db.AddInParam("IncludeCash", "1");//(IncludeCash)  包括现金
            db.AddInParam("bListMode", "1");//(bListMode)    单据列表模式
            db.AddInParam("OperatorID", Operator);//(OperatorID)   操作员GUID
            db.AddInParam("filter", 0); //(filter)      往来对帐单报表设置过滤条件
            db.AddInParam("ISBS", 0);//(ISBS)        添加本周本月
            db.AddInParam("IsPaging", 0);//(IsPaging)     是否分页
            db.AddInParam("PageSize", 5000);//(PageSize)     每页数
            db.AddInParam("PageIndex", 0);//(PageIndex)    页索引:0开始
            db.AddInParam("PageFilter", "");//(PageFilter)   请先保证数据按您的意思已经排序
            db.AddOutParam("PageTotal", DbType.Int32, 1000);
            DataTable dt = db.GetDataTableByProc("RALDALIN_P_JXC_ARGroup228");

            db.GetOutParamValue<int>("PageTotal");
            // Parameters are cleared after the output value is read, so the next query on db
            // starts empty.
            db.ClearParam();

            return dt;
        }

        #endregion
    }
}

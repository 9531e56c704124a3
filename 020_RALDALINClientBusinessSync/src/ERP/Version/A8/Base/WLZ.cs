/*
 * Builds paged receivable and payable summaries, and a list of bill details for one counterparty,
 * by running stored procedures and SQL through IDataBase and mapping the result tables onto
 * models. Both listing methods get per-counterparty line totals from GetBtypeWLZ and join them to
 * btype code and name rows. They sum five amount columns over the full set before slicing one page
 * in memory. GetWLZListByUser looks up btype rows first and drops lines without a match, while
 * GetWLZListAll pages first and fetches names only for that page's ids. Each query's parameters
 * are staged on the db object with AddInParam ahead of the call that runs the query.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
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


namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    public class WLZ : IWLZ
    {
        /// <summary>
        /// A static cache, so it is shared by every WLZ instance and filled on first access.
        /// </summary>
        static Dictionary<string, string> _BillTypeName = null;

        /// <summary>
        /// Maps bill-type codes, held as strings, to display names. GetSaleAccountList reads it and
        /// uses a generic label for any code not listed here.
        /// </summary>
        public Dictionary<string, string> BillTypeName
        {
            get
            {
                if (_BillTypeName != null)
                {
                    return _BillTypeName;
                }
                // This runs only while the cache is empty. Keys are strings so they compare
                // directly with dr["BillType"].ToString(), and Add would throw on a repeated key.
                _BillTypeName = new Dictionary<string, string>();
                _BillTypeName.Add("4", "收款单");
                _BillTypeName.Add("6", "采购退货单");
                _BillTypeName.Add("9", "报损单");
                _BillTypeName.Add("11", "销售单");
                _BillTypeName.Add("14", "报溢");
                _BillTypeName.Add("16", "生产拆装单");
                _BillTypeName.Add("17", "同价调拨");
                _BillTypeName.Add("21", "变价调拨");
                _BillTypeName.Add("34", "进货单");
                _BillTypeName.Add("36", "费用单");
                _BillTypeName.Add("45", "销售退货单");
                _BillTypeName.Add("57", "成本调价单");
                _BillTypeName.Add("66", "付款单");
                _BillTypeName.Add("71", "借进");
                _BillTypeName.Add("72", "借进还回");
                _BillTypeName.Add("77", "转款单");
                _BillTypeName.Add("87", "借出");
                _BillTypeName.Add("88", "借出还回");
                _BillTypeName.Add("93", "其他收入单");
                _BillTypeName.Add("115", "应收款减少");
                _BillTypeName.Add("116", "应收款增加");
                _BillTypeName.Add("128", "应付款增加");
                _BillTypeName.Add("129", "应付款减少");
                _BillTypeName.Add("140", "委托代销发货单");
                _BillTypeName.Add("141", "委托代销结算单");
                _BillTypeName.Add("142", "委托代销退货单");
                _BillTypeName.Add("143", "委托代销调价单");
                _BillTypeName.Add("144", "受托代销收货单");
                _BillTypeName.Add("145", "受托代销结算单");
                _BillTypeName.Add("146", "受托代销退货单");
                _BillTypeName.Add("147", "受托代销调价单");
                _BillTypeName.Add("158", "现金费用单");
                _BillTypeName.Add("160", "销售换货单");
                _BillTypeName.Add("161", "采购换货单");
                _BillTypeName.Add("165", "维修接件单");
                _BillTypeName.Add("166", "维修单");
                _BillTypeName.Add("167", "维修取件单");
                _BillTypeName.Add("169", "送修单");
                _BillTypeName.Add("170", "送修返回单");
                _BillTypeName.Add("171", "报修单");
                _BillTypeName.Add("172", "上门维修单");
                _BillTypeName.Add("173", "维修品调入单");
                _BillTypeName.Add("174", "维修品调出单");
                _BillTypeName.Add("175", "维修品调拨单");
                _BillTypeName.Add("184", "报价单");
                _BillTypeName.Add("185", "询价单");
                _BillTypeName.Add("187", "分支机构调拨出库单");
                _BillTypeName.Add("188", "分支机构调拨入库单");
                _BillTypeName.Add("189", "预收款单");
                _BillTypeName.Add("190", "预付款单");
                _BillTypeName.Add("300", "销售订单");
                _BillTypeName.Add("301", "进货订单");
                _BillTypeName.Add("305", "零售单");

                return _BillTypeName;
            }
        }

        /// <summary>
        /// 按条件获取往来单位应收应付列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        protected override BTypeWLZApiPageResult<BTypeWLZModel> GetWLZListByUser(IDataBase db, BTypeWLZQueryParam model)
        {
            // These defaults are returned unchanged on a null model or empty data: page 1, size
            // 50, zero totals and a null list, so callers must handle a null list.
            BTypeWLZApiPageResult<BTypeWLZModel> result = new BTypeWLZApiPageResult<BTypeWLZModel>()
            {
                list = null,
                pageCount = 0,
                pageIndex = 1,
                pageSize = 50,
                total = 0,
            };
            if (model == null)
            {
                return result;
            }
            List<BTypeWLZModel> list = new List<BTypeWLZModel>();

            // "where 1=1" lets each optional filter below be appended the same way, as " and ...".
            string sql = @"select 
                                    typeId as BtypeID,
                                    UserCode as BUserCode,
                                    FullName as BFullName 
                                from btype where 1=1 ";
            if (!string.IsNullOrWhiteSpace(model.userName))
            {
                sql = sql + " and FullName like @FullName ";
                // The value is wrapped in percent signs for a substring match; for example,
                // userName "abc" binds "%abc%".
                db.AddInParam("FullName", "%" + model.userName + "%");
            }
            if (!string.IsNullOrWhiteSpace(model.userCode))
            {
                sql = sql + " and UserCode like @UserCode ";
                db.AddInParam("UserCode", "%" + model.userCode + "%");
            }
            if (!string.IsNullOrWhiteSpace(model.bTypeIds))
            { 
                // The comma-separated id string is split and joined by ToJoinSqlString into the
                // IN-list text of the query.
                var ids = model.bTypeIds.ToStringList(',').ToJoinSqlString();
                sql = sql + " and typeId in(" + ids + ") ";
            }
            // An empty lookup ends the call early, since no summary line could be given a name.
            List<BtypeInfo> btypeList = db.GetDataTable(sql).ToEntitiyList<BtypeInfo>();
            if (btypeList == null || btypeList.Any() == false)
            {
                return result;
            }
            // The same raw id string goes to the procedure as its BTypeId, so the ids narrow both
            // the btype query and the procedure.
            var btypeWLZList = GetBtypeWLZ(db, model, model.bTypeIds);
            if (btypeWLZList == null || btypeWLZList.Any() == false)
            {
                return result;
            }
            foreach (var item in btypeWLZList)
            {
                // Lines whose id has no btype row are dropped, which is how the name and code
                // filters take effect. Each Find is a linear scan of btypeList.
                var btype = btypeList.Find(i => i.BtypeID == item.typeid);
                if (btype == null)
                {
                    continue;
                }
                BTypeWLZModel btypeWLZ = new BTypeWLZModel()
                {
                    userCode = btype.BUserCode,
                    userName = btype.BFullName,
                    erpBTypeId = item.typeid,
                    amountReceivable = item.ar_artotal,
                    amountsPayable = item.ap_aptotal,
                    yReceivable = item.ys_ystotal,
                    yPay = item.yf_yftotal,
                    balance = item.qmtotal,
                };
                list.Add(btypeWLZ);
            }
            // The totals and the count cover every matched line, not only the returned page.
            result.pageIndex = model.pageIndex;
            result.pageSize = model.pageSize;
            result.arTotal = list.Sum(i => i.amountReceivable);
            result.apTotal = list.Sum(i => i.amountsPayable);
            result.yrTotal = list.Sum(i => i.yReceivable);
            result.ypTotal = list.Sum(i => i.yPay);
            result.balanceTotal = list.Sum(i => i.balance);
            result.total = list.Count;
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            result.list = list.Skip((model.pageIndex - 1) * model.pageSize).Take(model.pageSize).ToList();
            return result;
        }

        /// <summary>
        /// 获取全部往来单位应收应付列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        protected override BTypeWLZApiPageResult<BTypeWLZModel> GetWLZListAll(IDataBase db, BTypeWLZQueryParam model)
        {
            BTypeWLZApiPageResult<BTypeWLZModel> result = new BTypeWLZApiPageResult<BTypeWLZModel>()
            {
                list = null,
                pageCount = 0,
                pageIndex = 1,
                pageSize = 50,
                total = 0,
            };
            if (model == null)
            {
                return result;
            }
            List<BTypeWLZModel> list = new List<BTypeWLZModel>();            
            // A null id makes GetBtypeWLZ bind an empty BTypeId.
            var btypeWLZList = GetBtypeWLZ(db, model, null);
            if (btypeWLZList == null || btypeWLZList.Any() == false)
            {
                return result;
            }
            // Unlike GetWLZListByUser, no btype join filters the lines here, so every line is kept
            // and given a name afterwards.
            foreach (var item in btypeWLZList)
            {
                BTypeWLZModel btypeWLZ = new BTypeWLZModel()
                {
                    erpBTypeId = item.typeid,
                    amountReceivable = item.ar_artotal,
                    amountsPayable = item.ap_aptotal,
                    yReceivable = item.ys_ystotal,
                    yPay = item.yf_yftotal,
                    balance = item.qmtotal,
                };
                list.Add(btypeWLZ);
            }
            
            // The totals are taken over all lines before paging.
            result.pageIndex = model.pageIndex;
            result.pageSize = model.pageSize;
            result.arTotal = list.Sum(i => i.amountReceivable);
            result.apTotal = list.Sum(i => i.amountsPayable);
            result.yrTotal = list.Sum(i => i.yReceivable);
            result.ypTotal = list.Sum(i => i.yPay);
            result.balanceTotal = list.Sum(i => i.balance);
            result.total = list.Count;
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            result.list = list.Skip((model.pageIndex - 1) * model.pageSize).Take(model.pageSize).ToList();

            // Only the ids on the current page are looked up, so names are fetched for at most
            // pageSize rows.
            var btypeIds = result.list.Select(i => i.erpBTypeId).Distinct().ToList();
            string sql = @"select 
                                    typeId as BtypeID,
                                    UserCode as BUserCode,
                                    FullName as BFullName 
                                from btype 
                                where typeId in (" + btypeIds.ToJoinSqlString() + ");";
            List<BtypeInfo> btypeList = db.GetDataTable(sql).ToEntitiyList<BtypeInfo>();
            // Without btype rows, the page is returned with ids and amounts but no code or name.
            if (btypeList == null || btypeList.Any() == false)
            {
                return result;
            }
            // Fills code and name in place on the page items. The return inside the lambda only
            // skips an item that has no matching btype row.
            result.list.ForEach(i =>
            {
                var btype = btypeList.Find(j => j.BtypeID == i.erpBTypeId);
                if (btype == null)
                {
                    return;
                }
                i.userCode = btype.BUserCode;
                i.userName = btype.BFullName;
            });
            return result;
        }

        /// <summary>
        /// Runs the line procedure with a fixed operator, stype, Cid and zero-display setting, the
        /// model's date range and the given id, where null binds an empty string. It returns null
        /// when no table comes back, otherwise the first table mapped onto WLZLineTableInfo. Both
        /// listing methods treat null and empty the same.
        /// </summary>
        protected virtual List<WLZLineTableInfo> GetBtypeWLZ(IDataBase db, BTypeWLZQueryParam model, string btypeId)
        {
            db.AddInParam("OperatorId", "00001");
            // The dates pass through ToDateTimeIfNullOrEmpty and are bound as yyyy-MM-dd text.
            db.AddInParam("StartDate", model.startDate.ToDateTimeIfNullOrEmpty().ToString("yyyy-MM-dd"));
            db.AddInParam("EndDate", model.endDate.ToDateTimeIfNullOrEmpty().ToString("yyyy-MM-dd"));
            db.AddInParam("STypeId", "00001");
            db.AddInParam("BTypeId", btypeId ?? "");
            db.AddInParam("Cid", "0");
            db.AddInParam("IfShowZero", "0");
            db.AddInParam("queryinvoice", 0);
            DataSet dataset = db.GetDataSetByProc("Web_QueryArApAuditAccountLine");
            if (dataset == null || dataset.Tables == null || dataset.Tables.Count == 0)
            {
                return null;
            }
            return dataset.Tables[0].ToEntitiyList<WLZLineTableInfo>();
        }

        /// <summary>
        /// Runs the audit-account tree procedure with a literal operator id, a literal start date
        /// and today's date as the end. Only STypeId and BTypeId are bound parameters, and a null
        /// for either becomes an empty string.
        /// </summary>
        public virtual DataTable GetQM(IDataBase db, WLZQueryParam model)
        {
            db.AddInParam("STypeId", model.StypeId ?? "");
            db.AddInParam("BTypeId", model.btypeId ?? "");
            string sql2 = "exec Web_QueryArApAuditAccountTree '00001','2019-10-17','" + DateTime.Now.ToString("yyyy-MM-dd") + "',@STypeId,@BTypeId,0,'0';";
            return db.GetDataTable(sql2);
        }
        public virtual DataTable GetYCK(IDataBase db, WLZQueryParam model)
        {
            // Start and end are both today, so the procedure covers a single day. The paging and
            // display arguments are fixed literals in the statement text.
            var date = DateTime.Now.ToString("yyyy-MM-dd");
            db.AddInParam("STypeId", model.StypeId ?? "");
            db.AddInParam("BTypeId", model.btypeId ?? "");
            string sql = @"exec Web_QueryYsYfCxList @OperatorId='00001',@StartDate='" + date + @"',
                @EndDate='" + date + @"',@STypeId=@STypeId,@BTypeId=@BTypeId,@DTypeId='',@ETypeId='',
                @PageRows=14,@GoPageNo=1,@UserCode='',@FullName='',@bCount=10,@bPageNo=1,@IsSum=0,
                @ShowZero=1,@ShowBtypeZero=1";
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// Fetches bill detail rows for one counterparty and date range, turns each ordinary row
        /// into a sale-account item, and pages the items in memory along with three summary
        /// amounts.
        /// </summary>
        public override BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> GetSaleAccountList(IDataBase db, WLZQueryParam model)
        {
            db.AddInParam("OperatorId", "00001");
            db.AddInParam("StartDate", model.startTime);
            db.AddInParam("EndDate", model.endTime);
            db.AddInParam("STypeId", model.StypeId);
            db.AddInParam("BTypeId", model.btypeId);
            db.AddInParam("Cid", "0");
            db.AddInParam("IsDetail", "True");
            // A comma-separated list of the bill-type codes the detail procedure is asked to
            // return.
            db.AddInParam("BillType", "215,11,45,160,141,34,6,161,145,116,115,128,129,4,189,66,190,148,150,149,151,450,36,93,84,85,159,167,168,170,172,181,312,213,212,305,423,424,426");
            db.AddInParam("WhichDetail", "B");
            db.AddInParam("queryinvoice", 0);
            db.AddInParam("IsAccountDate", 0);
            db.AddInParam("QueryAccountDate", 0);
            db.AddInParam("isLoginHit", 0);
            db.AddInParam("IsShowReconciliation", 1);
            db.AddInParam("containysyf", 1);
            db.AddInParam("noarapbill", 0);
            // The statement passes the staged parameters by position, so their order here must
            // match the procedure's parameter order, not the order they were added.
            string sql = @"exec Web_QueryArApAuditAccountDetail 
                            @OperatorID,@StartDate,@EndDate,@STypeId,@BTypeID,
                            @Cid,@IsDetail,@BillType,@WhichDetail,@queryinvoice,
                            @IsAccountDate,@QueryAccountDate,@isLoginHit,@IsShowReconciliation,@containysyf,
                            @noarapbill";
            DataTable dt = db.GetDataTable(sql);
            List<QCTWLZSaleAccountModel> list = new List<QCTWLZSaleAccountModel>();
            QCTWLZSaleAccountModel item;
            decimal currentMoney = 0m;
            decimal noCompleteTotal = 0m;
            decimal balance = 0m;
            // Rows with BillType -1 are skipped. A row with -10 supplies the summary
            // noCompleteTotal (from ArTotal) and balance (from YsTotal) instead of an item, and if
            // several such rows occur the last one wins.
            foreach (DataRow dr in dt.Rows)
            {
                int BillType = dr["BillType"].ToString().ToInt32IfNullOrEmpty(0);
                if (BillType == -1)
                {
                    continue;
                }
                if (BillType == -10)
                {
                    noCompleteTotal = dr["ArTotal"].ToDecimalIfNull(0M).ToKeepDecimalPlaces(2);
                    balance = dr["YsTotal"].ToDecimalIfNull(0M).ToKeepDecimalPlaces(2);
                    continue;
                }

                string billTypeId = dr["BillType"].ToString();
                item = new QCTWLZSaleAccountModel();
                item.billTypeId = billTypeId;
                // Codes missing from BillTypeName get the generic label.
                item.billType = BillTypeName.Keys.Contains(billTypeId) ? BillTypeName[billTypeId] : "其他";
                item.BillDate = dr["BillDate"].ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                item.BillCode = dr["BillCode"].ToString();
                item.TotalMoney = dr["BillTotal"].ToDecimalIfNull(0m).ToKeepDecimalPlaces(2);
                item.NoCompleteTotal = dr["ArTotal"].ToDecimalIfNull(0m).ToKeepDecimalPlaces(2);
                // An item counts as settled only when its outstanding ArTotal, rounded to 2
                // places, is exactly zero.
                item.JSState = item.NoCompleteTotal == 0 ? "已结算" : "未结算";
                // currentMoney sums the outstanding amounts of all item rows before paging. For
                // example, rows with ArTotal 30.00 and 0 give 30.00, and the second row is marked
                // settled.
                currentMoney += item.NoCompleteTotal;
                list.Add(item);

            }
            // Paging follows the listing methods: the count covers all items, then Skip and Take
            // cut the page from the full list.
            BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> result = new BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel>();
            result.pageSize = model.pageSize;
            result.pageIndex = model.pageIndex;
            result.total = list.Count;
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            result.list = list.Skip((result.pageIndex - 1) * result.pageSize).Take(result.pageSize).ToList();
            result.currentMoney = currentMoney;
            result.noCompleteTotal = noCompleteTotal;
            result.balance = balance;
            return result;
        }

        /// <summary>
        /// The row shape for the first table of Web_QueryArApAuditAccountLine, filled by
        /// ToEntitiyList. The listing methods read typeid and five amounts: ar_artotal, ap_aptotal,
        /// ys_ystotal, yf_yftotal and qmtotal.
        /// </summary>
        protected class WLZLineTableInfo
        {
            /// <summary>
            /// 往来单位ID
            /// </summary>
            public string typeid { get; set; }
            /// <summary>
            /// 应收冲应付
            /// </summary>
            public decimal ar_arretotal { get; set; }
            /// <summary>
            /// 应收
            /// </summary>
            public decimal ar_artotal { get; set; }
            /// <summary>
            /// 应付冲应收
            /// </summary>
            public decimal ap_apretotal { get; set; }
            /// <summary>
            /// 应付
            /// </summary>
            public decimal ap_aptotal { get; set; }
            /// <summary>
            /// 应收预收相抵
            /// </summary>
            public decimal ys_ysretotal { get; set; }
            /// <summary>
            /// 预收
            /// </summary>
            public decimal ys_ystotal { get; set; }
            /// <summary>
            /// 应付冲预付
            /// </summary>
            public decimal yf_yfretotal { get; set; }
            /// <summary>
            /// 预付
            /// </summary>
            public decimal yf_yftotal { get; set; }
            /// <summary>
            /// 合计
            /// </summary>
            public decimal total { get; set; }
            /// <summary>
            /// 期末余额
            /// </summary>
            public decimal qmtotal { get; set; }
        }
    }
}

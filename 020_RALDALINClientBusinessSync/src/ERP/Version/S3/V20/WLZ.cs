/*
 * Builds receivable and payable (往来账) reports for this ERP version by running SQL and stored
 * procedures through IDataBase and mapping the rows into page result models. GetSaleAccountList
 * turns one procedure's detail rows and summary row into per-bill lines with outstanding amounts.
 * It names each bill type from a second query. GetWLZListByUser and GetWLZListAll both get balance
 * rows from GetBtypeWLZ, sum them into totals, page them in memory and join unit code and name
 * from Bas_BType. Parameters are added to the shared db object before each query, and
 * AddInListParams turns id lists into numbered parameters for IN clauses.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V20
{
    public class WLZ: IWLZ
    {
        /// <summary>
        /// 往来账汇总列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns>返回往来账汇总列表</returns>
        public override PageListModleEntity GetList(IDataBase db, WLZQueryParam model)
        {
            // No query is run: the result is an empty page that only echoes the requested pageSize
            // and pageIndex, with total and pageCount at 0.
            PageListModleEntity pageModel = new PageListModleEntity()
            {
                list = null,
                pageCount = 0,
                pageSize = model.pageSize,
                pageIndex = model.pageIndex,
                total = 0
            };


            return pageModel;
        }

        #region 扩展字段获取

        /// <summary>
        /// Static, so once built the dictionary is shared by every instance of this class.
        /// </summary>
        private static Dictionary<string, string> _BillTypeName;

        /// <summary>
        /// 扩展字段
        /// </summary>
        public Dictionary<string, string> BillTypeName
        {
            get
            {
                // Filled on first read and returned from the cache afterwards; codes "11" and
                // "305" both map to 采购, and "45" and "215" both map to 退货.
                if (_BillTypeName != null)
                {
                    return _BillTypeName;
                }
                _BillTypeName = new Dictionary<string, string>();
                _BillTypeName.Add("11", "采购");
                _BillTypeName.Add("45", "退货");
                _BillTypeName.Add("160", "换货");
                _BillTypeName.Add("141", "结算");
                _BillTypeName.Add("305", "采购");
                _BillTypeName.Add("215", "退货");
                _BillTypeName.Add("405", "开票");
                _BillTypeName.Add("12", "组合品采购");
                _BillTypeName.Add("46", "组合品退货");
                return _BillTypeName;
            }
        }
        #endregion

        /// <summary>
        /// 根据业务流水号获取单据名称
        /// </summary>
        /// <param name="billTypeName"></param>
        /// <param name="billTypeId"></param>
        /// <returns></returns>
        protected string GetBillTypeName(Dictionary<string, string> billTypeName, string billTypeId)
        {
            // An id missing from the table falls back to 其它, so a code such as "999" yields 其它
            // instead of a KeyNotFoundException from the indexer.
            if (billTypeName.ContainsKey(billTypeId) == false)
            {
                return "其它";
            }

            return billTypeName[billTypeId];
        }

        /// <summary>
        /// 账款单据明细查询
        /// </summary>
        /// <param name="db"></param>
        /// <returns>账款单据明细</returns>
        public override BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> GetSaleAccountList(IDataBase db, WLZQueryParam model)
        {
            // 账期列表
            string sql = @"exec Web_QueryArApAuditAccountDetail @OperatorId=2,@StartDate=@StartDate,@EndDate=@EndDate,
                                                                 @SID=@SID,@BID=@BID,@CID=0,@IsDetail=1,@BillType=N'34,312,305,215,34,11,45,160,6,161,116,115,128,129,189,190,4,66,450,450,36,93,159,181',
                                                                 @WhichDetail=N'B',@IsShowAll=1,@QueryInvoice=0,@IsAccountDate=0,@RedWord=0;";
            // These must be added before GetDataTable because the SQL text refers to @StartDate,
            // @EndDate, @SID and @BID; every other procedure argument is fixed in the text.
            db.AddInParam("StartDate", Convert.ToString(model.startTime));
            db.AddInParam("EndDate", Convert.ToString(model.endTime));
            db.AddInParam("SID", Convert.ToString(model.StypeId));
            db.AddInParam("BID", Convert.ToString(model.btypeId));

            DataTable dtSource = db.GetDataTable(sql);

            // The procedure returns detail rows and summary rows in one table, told apart by
            // SortId: rows with 0 become bill lines, and the row with 1 supplies the totals.
            DataTable dtSourceList = dtSource.FilterDataTable("SortId=0");
            DataTable dtSourceTotal = dtSource.FilterDataTable("SortId=1");

            List<QCTWLZSaleAccountModel> dataSource = new List<QCTWLZSaleAccountModel>();
            QCTWLZSaleAccountModel model1;
            decimal amountTotal = 0;
            #region 单据类型
            //允许返回的单据类型
            string setSource = "exec Web_QueryNormalBillType @PageSize=500,@PageNo=1,@InCludeBillType=N'',@Filter=N'',@OperatorId=2,@ReportBilType=1";

            DataTable billtypTable = db.GetDataTable(setSource);
            Dictionary<string, string> billTypeName = new Dictionary<string, string>();
            foreach (DataRow billType in billtypTable.Rows)
            {
                // BillType values must be unique here, since Dictionary.Add throws on a repeated
                // key and would abort the whole query.
                billTypeName.Add(billType["BillType"].ToString(), billType["BillName"].ToString());
            }
            #endregion

            foreach (DataRow source in dtSourceList.Rows)
            {
                model1 = new QCTWLZSaleAccountModel();

                // Outstanding amount is TotalMoney minus PayTotal, e.g. 1000 - 600 = 400 gives 未结算
                // with NoCompleteTotal 400; only an exact 0 gives 已结算, so a negative difference
                // also shows 未结算.
                decimal payState = source["TotalMoney"].ToString().ToDecimalIfNull()-source["PayTotal"].ToString().ToDecimalIfNull();

                model1.BillCode = source["BillCode"].ToString();
                model1.TotalMoney = source["TotalMoney"].ToString().ToDecimalIfNull();
                // DateTime.Now is passed as the default to ToDateTimeIfNull, and the result is
                // formatted as yyyy-MM-dd.
                model1.BillDate = source["billDate"]?.ToString().ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                model1.JSState = payState == 0 ? "已结算" : "未结算";
                model1.billType = this.GetBillTypeName(billTypeName, source["BillType"].ToString());
                model1.NoCompleteTotal = payState;
                // currentMoney is this running sum of the listed bills' outstanding amounts, not a
                // value read from the summary row.
                amountTotal += model1.NoCompleteTotal;

                dataSource.Add(model1);
            }

            // No paging is applied: the full list is returned, total and pageCount stay 0, and
            // pageSize and pageIndex are only echoed.
            BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> pageModel = new BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel>()
            {
                list = dataSource,
                pageCount = 0,
                pageSize = model.pageSize,
                pageIndex = model.pageIndex,
                total = 0,
                currentMoney = amountTotal.ToKeepDecimalPlaces()
            };
            // noCompleteTotal and balance are set only when a SortId=1 row exists; otherwise they
            // keep their default values.
            if (dtSourceTotal != null && dtSourceTotal.Rows.Count > 0)
            {
                pageModel.noCompleteTotal = dtSourceTotal.Rows[0]["ARTotal"].ToDecimalIfNull().ToKeepDecimalPlaces();
                pageModel.balance = dtSourceTotal.Rows[0]["PreARTotal"].ToDecimalIfNull().ToKeepDecimalPlaces();
            }


            return pageModel;
        }

        /// <summary>
        /// 根据业务员人获取往来账
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        protected override BTypeWLZApiPageResult<BTypeWLZModel> GetWLZListByUser(IDataBase db, BTypeWLZQueryParam model)
        {
            // This default page is what every early exit below returns.
            var pageModel = new BTypeWLZApiPageResult<BTypeWLZModel>
            {
                list = null,
                pageCount = 0,
                pageIndex = 1,
                pageSize = 50,
                total = 0
            };

            if (model == null)
            {
                return pageModel;
            }

            List<BTypeWLZModel> wzlList = new List<BTypeWLZModel>();

            // "where 1=1" lets each optional filter be appended as " and ..."; name and code match
            // anywhere in the field because % wraps both sides.
            string sqlBaseBType = @"select 
                                    typeId as BtypeID,
                                    UserCode as BUserCode,
                                    FullName as BFullName 
                                from Bas_BType where 1=1 ";

            if (!string.IsNullOrWhiteSpace(model.userName))
            {
                sqlBaseBType += " and FullName like @FullName ";
                db.AddInParam("FullName", "%" + model.userName + "%");
            }

            if (!string.IsNullOrWhiteSpace(model.userCode))
            {
                sqlBaseBType += " and UserCode like @UserCode ";
                db.AddInParam("UserCode", "%" + model.userCode + "%");
            }

            if (!string.IsNullOrWhiteSpace(model.bTypeIds))
            {
                // The comma-separated ids are split and each one becomes its own parameter
                // (BTypeId0, BTypeId1, ...), spliced into the in(...) clause.
                var bTypeIds = AddInListParams(db, "BTypeId", model.bTypeIds.ToStringList(','));

                sqlBaseBType = sqlBaseBType + " and bid in(" + bTypeIds + ") ";
            }

            var btypeList = db.GetDataTable(sqlBaseBType).ToEntitiyList<BtypeInfo>();
            // When no unit matches the filters, the method returns before calling the procedure.
            if (btypeList == null || btypeList.Any() == false)
            {
                return pageModel;
            }

            // The raw bTypeIds string, not the split list, is passed on as the procedure's Bid
            // argument.
            var erpWLZList = this.GetBtypeWLZ(db, model, model.bTypeIds);

            if (erpWLZList == null || erpWLZList.Any() == false)
            {
                return pageModel;
            }

            foreach (var item in erpWLZList)
            {
                // Balance rows whose typeid is not among the filtered units are dropped, so the
                // name and code filters take effect at this step.
                BtypeInfo temp = btypeList.Find(i => i.BtypeID == item.typeid);

                if (temp == null)
                {
                    continue;
                }

                BTypeWLZModel wlz = new BTypeWLZModel()
                {
                    userCode = temp.BUserCode,
                    userName = temp.BFullName,
                    erpBTypeId = item.typeid,
                    amountReceivable = item.SAPTotal,
                    amountsPayable = item.SARTotal,
                    yReceivable = item.SPreAPTotal,
                    yPay = item.SPreARTotal,
                    balance = item.qmtotal
                };

                wzlList.Add(wlz);
            }

            pageModel.pageIndex = model.pageIndex;
            pageModel.pageSize = model.pageSize;

            // Totals are summed over every matched row before paging, so they cover all pages
            // rather than only the returned one.
            pageModel.arTotal = wzlList.Sum(i => i.amountReceivable);
            pageModel.apTotal = wzlList.Sum(i => i.amountsPayable);
            pageModel.yrTotal = wzlList.Sum(i => i.yReceivable);
            pageModel.ypTotal = wzlList.Sum(i => i.yPay);
            pageModel.balanceTotal = wzlList.Sum(i => i.balance);
            pageModel.total = wzlList.Count;
            pageModel.pageCount = pageHelper.getPageCount(pageModel.total, pageModel.pageSize);
            // Paging happens in memory: pageIndex 2 with pageSize 50 skips 50 rows and takes rows
            // 51–100, while pageCount comes from pageHelper.getPageCount on the full count.
            pageModel.list = wzlList.Skip((model.pageIndex - 1) * model.pageSize).Take(model.pageSize)?.ToList();

            return pageModel;
        }

        /// <summary>
        /// 往来账统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        protected override BTypeWLZApiPageResult<BTypeWLZModel> GetWLZListAll(IDataBase db, BTypeWLZQueryParam model)
        {
            var pageModel = new BTypeWLZApiPageResult<BTypeWLZModel>
            {
                list = null,
                pageCount = 0,
                pageIndex = 1,
                pageSize = 50,
                total = 0
            };

            if (model == null)
            {
                return pageModel;
            }

            List<BTypeWLZModel> wzlList = new List<BTypeWLZModel>();
            // A null Bid is passed, so the procedure is not narrowed to one unit.
            var erpWLZList = this.GetBtypeWLZ(db, model, null);

            if (erpWLZList == null || erpWLZList.Any() == false)
            {
                return pageModel;
            }

            foreach (var item in erpWLZList)
            {
                BTypeWLZModel wlz = new BTypeWLZModel
                {
                    erpBTypeId = item.typeid,
                    amountReceivable = item.SAPTotal,
                    amountsPayable = item.SARTotal,
                    yReceivable = item.SPreAPTotal,
                    yPay = item.SPreARTotal,
                    balance = item.qmtotal
                };

                wzlList.Add(wlz);
            }

            pageModel.pageIndex = model.pageIndex;
            pageModel.pageSize = model.pageSize;

            pageModel.arTotal = wzlList.Sum(i => i.amountReceivable);
            pageModel.apTotal = wzlList.Sum(i => i.amountsPayable);
            pageModel.yrTotal = wzlList.Sum(i => i.yReceivable);
            pageModel.ypTotal = wzlList.Sum(i => i.yPay);
            pageModel.balanceTotal = wzlList.Sum(i => i.balance);
            pageModel.total = wzlList.Count;
            pageModel.pageCount = pageHelper.getPageCount(pageModel.total, pageModel.pageSize);
            // The same in-memory paging as GetWLZListByUser, with totals already taken over the
            // whole list.
            pageModel.list = wzlList.Skip((model.pageIndex - 1) * model.pageSize).Take(model.pageSize)?.ToList();

            // Names are looked up only for units on the current page, so the IN list holds at most
            // pageSize ids; an empty page yields "in (NULL)", which matches nothing.
            List<string> btypeIdList = pageModel.list.Select(i => i.erpBTypeId).Distinct().ToList();

            string sqlBaseBType = @"select 
                                    typeId as BtypeID,
                                    UserCode as BUserCode,
                                    FullName as BFullName 
                                from Bas_BType 
                                where typeId in (" + AddInListParams(db, "TypeId", btypeIdList) + ");";

            List<BtypeInfo> btypeList = db.GetDataTable(sqlBaseBType).ToEntitiyList<BtypeInfo>();

            // If no unit rows come back, the page is still returned with ids and amounts but with
            // userCode and userName left unset.
            if (btypeList == null || btypeList.Any() == false)
            {
                return pageModel;
            }

            pageModel.list.ForEach(i =>
            {
                var temp = btypeList.Find(j => j.BtypeID == i.erpBTypeId);

                if (temp == null)
                {
                    // This return leaves only the lambda, so just this item is skipped and the
                    // loop goes on.
                    return;
                }

                i.userCode = temp.BUserCode;
                i.userName = temp.BFullName;
            });

            return pageModel;
        }

        #region  基础方法

        private static string AddInListParams(IDataBase db, string prefix, IEnumerable<string> values)
        {
            List<string> names = new List<string>();
            int index = 0;
            foreach (string value in values)
            {
                string name = prefix + index++;
                db.AddInParam(name, value);
                names.Add("@" + name);
            }
            // An empty sequence returns "NULL", so the generated "in (NULL)" stays valid SQL and
            // selects no rows.
            return names.Count == 0 ? "NULL" : string.Join(",", names);
        }

        /// <summary>
        /// Calls RALDALIN_Web_QueryArApAuditAccountLine with fixed operator, department, person and
        /// zero-account settings plus the caller's dates and unit id, then maps the first result
        /// table to WLZLineTableInfo rows.
        /// </summary>
        protected virtual List<WLZLineTableInfo> GetBtypeWLZ(IDataBase db, BTypeWLZQueryParam model, string btypeId)
        {
            db.AddInParam("OperatorId", "2");//全部
            // Both dates pass through ToDateTimeIfNullOrEmpty and are sent as yyyy-MM-dd strings.
            db.AddInParam("StartDate", model.startDate.ToDateTimeIfNullOrEmpty().ToString("yyyy-MM-dd"));
            db.AddInParam("EndDate", model.endDate.ToDateTimeIfNullOrEmpty().ToString("yyyy-MM-dd"));
            db.AddInParam("Sid", "00001");//业务部门

            //业务往来单位的ERP的编号
            db.AddInParam("Bid", btypeId);
            db.AddInParam("Cid", "0");//业务负责人

            db.AddInParam("IfShowZero", "0");//是否显示0账

            db.AddInParam("queryinvoice", 0);

            db.AddInParam("ShowType", 0);

            DataSet dataSet = db.GetDataSetByProc("RALDALIN_Web_QueryArApAuditAccountLine");

            // Null is returned when there is no result table; both callers treat null like an
            // empty list and return their default page.
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0)
            {
                return null;
            }

            return dataSet.Tables[0].ToEntitiyList<WLZLineTableInfo>();
        }

        #endregion
        /// <summary>
        /// Holds one row of the procedure's first result table; the callers read only typeid,
        /// SAPTotal, SARTotal, SPreAPTotal, SPreARTotal and qmtotal.
        /// </summary>
        protected class WLZLineTableInfo
        {
            /// <summary>
            /// 往来单位单位
            /// </summary>
            public string typeid { get; set; }

            /// <summary>
            /// 本次应收
            /// </summary>
            public decimal arretotal { get; set; }

            /// <summary>
            /// 累计应收
            /// </summary>
            public decimal SAPTotal { get; set; }

            /// <summary>
            /// 本次应付
            /// </summary>
            public decimal apretotal { get; set; }

            /// <summary>
            /// 累计应付
            /// </summary>
            public decimal SARTotal { get; set; }

            /// <summary>
            /// 本次预收
            /// </summary>
            public decimal ysretotal { get; set; }

            /// <summary>
            /// 累计预收
            /// </summary>
            public decimal SPreAPTotal { get; set; }

            /// <summary>
            /// 本次预付
            /// </summary>
            public decimal yfretotal { get; set; }

            /// <summary>
            /// 累计预付
            /// </summary>
            public decimal SPreARTotal { get; set; }

            /// <summary>
            /// 合计
            /// </summary>
            public decimal total { get; set; }

            /// <summary>
            /// 当前科目余额
            /// </summary>
            public decimal qmtotal { get; set; }

            /// <summary>
            /// 往来单位账款中必录项
            /// </summary>
            public string bid { get; set; }
        }
    }
}

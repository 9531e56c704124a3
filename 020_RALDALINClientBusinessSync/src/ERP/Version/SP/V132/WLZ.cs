/*
 * Reads account-reconciliation figures from the ERP database through stored procedures and shapes
 * them into client page models. GetList and GetSaleAccountList each run one procedure for a single
 * btype and map its rows. GetQM fetches one or more rows of per-btype receivable and payable
 * totals. The two list methods GetWLZListByUser and GetWLZListAll loop over btypes, calling
 * GetList and using GetQM data for each one, then total and page the results in memory. Every
 * query goes through the shared IDataBase, so its input parameters must be added before the call
 * that runs the SQL.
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

namespace RALDALIN.Client.Business.Sync.ERP.Version.SP.V132
{
    /// <summary>
    /// Overrides members of the IWLZ base type, so callers reach these methods through that type.
    /// </summary>
    public class WLZ : global::RALDALIN.Client.Business.Sync.ERP.Interface.IWLZ
    {
        /// <summary>
        /// Returns every row the procedure yields with no paging: pageCount and total stay 0, and
        /// the page size and index are copied back from the request.
        /// </summary>
        public override PageListModleEntity GetList(IDataBase db, WLZQueryParam model)
        {
            db.AddInParam("StartDate", model.startTime);
            db.AddInParam("EndDate", model.endTime);
            db.AddInParam("BTypeId", model.btypeId);

            // The procedure takes the three bound parameters plus fixed literal arguments, which
            // are passed as they stand.
            var sql = "exec GetWldz @BTypeId,@StartDate,@EndDate,'DoNotCare','00000','00000','00000','D';";
            DataTable ds = db.GetDataTable(sql);
            List<QCTWLZModel> dt = new List<QCTWLZModel>();
            for (int i = 0; i < ds.Rows.Count; i++)
            {
                var item = ds.Rows[i];
                var newmodel = new QCTWLZModel();
                newmodel.BillNo = item["number"].ToString();
                newmodel.BillMoney = item["total"].ToString().ToDecimalIfNull();
                // An empty date column gives an empty string; otherwise the value is converted
                // with DateTime.Now as the fallback and formatted as yyyy-MM-dd.
                newmodel.BillDate = string.IsNullOrEmpty(item["date"].ToString()) ? "" : item["date"].ToString().ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                newmodel.YYJE = decimal.Zero;
                newmodel.WLYE = decimal.Zero;
                // Procedure rows with vchtype -1 or -10 are balance rows, not documents: -10 is
                // labelled 期末 and -1 is labelled 期初, and their date is cleared.
                if (item["vchtype"].ToString() == "-1" || item["vchtype"].ToString() == "-10")
                {
                    newmodel.BillNo = item["vchtype"].ToString() == "-10"?"期末":"期初";
                    newmodel.BillDate = "";
                    // WLYE was set to zero above, so balance rows always carry a BillMoney of 0.
                    newmodel.BillMoney = newmodel.WLYE;
                }
                dt.Add(newmodel);
            }
                return new PageListModleEntity()
                {
                    list = dt,
                    pageCount = 0,
                    pageSize = model.pageSize,
                    pageIndex = model.pageIndex,
                    total = 0,
                };
        }
        /// <summary>
        /// Static cache shared by all instances, built on first access to BillTypeName and reused
        /// after that.
        /// </summary>
        static Dictionary<string, string> _BillTypeName = null;
        /// <summary>
        /// Maps vchtype codes to display labels; some codes share a label, for example both 11 and
        /// 305 map to 采购.
        /// </summary>
        public Dictionary<string, string> BillTypeName
        {
            get
            {
                if (_BillTypeName != null)
                    return _BillTypeName;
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
        /// <summary>
        /// Lists document rows for one btype. It sums the signed amounts into currentMoney, and the
        /// opening-balance procedure supplies the outstanding total and the balance.
        /// </summary>
        public override BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> GetSaleAccountList(IDataBase db, WLZQueryParam model)
        {
            db.AddInParam("StartDate", model.startTime);
            db.AddInParam("EndDate", model.endTime);
            db.AddInParam("BTypeId", model.btypeId);

            // The btype and date range are bound as parameters, and the other arguments are fixed
            // literals or procedure defaults.
            string sql = "exec P_HH_GetDlyMemo 'B','0','0000100005','',@BTypeId,'','','','','1',@StartDate,@EndDate,'','00000','','',default,default,''";
            var dataSource = db.GetDataTable(sql);

            var list = new List<QCTWLZSaleAccountModel>();
            QCTWLZSaleAccountModel info;
            decimal total = 0;
            foreach (DataRow item in dataSource.Rows)
            {
                info = new QCTWLZSaleAccountModel();
                info.BillCode = item["number"].ToString();
                info.TotalMoney = item["cetotal"].ToString().ToDecimalIfNull();
                // The total is added before any sign flip, so a return row with cetotal -50 lowers
                // currentMoney by 50.
                total += info.TotalMoney;
                info.BillDate = string.IsNullOrEmpty(item["date"].ToString()) ? "" : item["date"].ToString().ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                info.JSState = "";
                // Codes that are not in BillTypeName fall back to the label 其它.
                info.billType = BillTypeName.ContainsKey(item["vchtype"].ToString()) ? BillTypeName[item["vchtype"].ToString()] : "其它";
                // Captured before the flip, so NoCompleteTotal keeps the signed value (-50) while
                // TotalMoney becomes 50.
                info.NoCompleteTotal = info.TotalMoney;
                //退货单订单金额负数,导致单据交易金额总数有问题
                if (info.TotalMoney < decimal.Zero)
                {
                    info.TotalMoney *= decimal.MinusOne;
                }

                list.Add(info);
            }
            var pageResult = new BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel>()
            {
                list = list,
                pageCount = 0,
                pageSize = model.pageSize,
                pageIndex = model.pageIndex,
                total = 0,
            };
            // All three amounts on the page result are rounded to two decimal places.
            pageResult.currentMoney = total.ToKeepDecimalPlaces(2);
            var qm = this.GetQM(db, model);
            if (qm != null && qm.Rows.Count > 0)
            {
                // Only the first row of the GetQM result is read, for its artotal and yrtotal
                // columns.
                pageResult.noCompleteTotal = qm.Rows[0]["artotal"].ToDecimalIfNull().ToKeepDecimalPlaces(2);
                pageResult.balance = qm.Rows[0]["yrtotal"].ToDecimalIfNull().ToKeepDecimalPlaces(2);
            }
            return pageResult;
        }

        /// <summary>
        /// Virtual, so a derived version can supply a different source for the btype totals.
        /// </summary>
        public virtual DataTable GetQM(IDataBase db, WLZQueryParam model)
        {
            // The btype id is placed directly in the SQL text, with each single quote doubled, so
            // a'b becomes a''b; a null model or id adds nothing between the quotes.
            string sql = "exec p_hh_GetBTypeIni2 '00000','00000','" + model?.btypeId?.Replace("'", "''") + "','00000'";
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// Finds btypes matching the optional name, code and id filters, then builds one summary
        /// row per btype and pages the combined list.
        /// </summary>
        protected override BTypeWLZApiPageResult<BTypeWLZModel> GetWLZListByUser(IDataBase db, BTypeWLZQueryParam model)
        {
            var result = new BTypeWLZApiPageResult<BTypeWLZModel>()
            {
                list = null,
                pageCount = 0,
                pageIndex = 1,
                pageSize = 50,
                total = 0,
            };
            if (model == null)
            {
                // A null request returns an empty first page with a page size of 50.
                return result;
            }
            var dataSource = new List<BTypeWLZModel>();
            // The 1=1 lets each optional filter be appended with a leading "and".
            string sql = @"select 
                                    btypeid as BtypeId,
                                    busercode as userCode,
                                    bfullname as userName
                                from btype where 1=1 ";
            if (!string.IsNullOrWhiteSpace(model.userName))
            {
                sql += " and bfullname like @FullName ";
                db.AddInParam("FullName", "%" + model.userName + "%");
            }
            if (!string.IsNullOrWhiteSpace(model.userCode))
            {
                sql += " and busercode like @UserCode ";
                db.AddInParam("UserCode", "%" + model.userCode + "%");
            }
            if (!string.IsNullOrWhiteSpace(model.bTypeIds))
            {
                // The comma-separated ids are split and joined into an IN list in the SQL text,
                // not bound as parameters.
                var bTypeIdStr = model.bTypeIds.ToStringList(',').ToJoinSqlString();
                sql += " and btypeid in(" + bTypeIdStr + ") ";
            }

            var dtBtype = db.GetDataTable(sql);
            if (dtBtype == null || dtBtype.Rows == null || dtBtype.Rows.Count == 0)
            {
                return result;
            }

            foreach (DataRow item in dtBtype.Rows)
            {
                var bTypeID = item["BtypeId"].ToStringIfNull("");
                // Rows with a blank btype id are skipped, so no GetList or GetQM call is made for
                // them.
                if (string.IsNullOrWhiteSpace(bTypeID))
                {
                    continue;
                }
                var wLZQueryParamModel = new WLZQueryParam()
                {
                    btypeId = bTypeID,
                    startTime = model.startDate,
                    endTime = model.endDate,
                };
                var wLZModel = this.GetList(db, wLZQueryParamModel);
                List<QCTWLZModel> wLZEntityList = null;
                if (wLZModel != null && wLZModel.list != null)
                {
                    // The cast gives null if the list is not a List<QCTWLZModel>, and the sums
                    // below then fall back to 0.
                    wLZEntityList = wLZModel.list as List<QCTWLZModel>;
                }

                BTypeWLZModel btypeWLZModel = new BTypeWLZModel()
                {
                    userCode = item["userCode"].ToStringIfNull(""),
                    userName = item["userName"].ToStringIfNull(""),
                    amountReceivable = wLZEntityList == null ? 0 : wLZEntityList.Sum(i => i.YSJE),//应收金额(收款)
                    amountsPayable = 0,//应付金额(付款)
                    balance = wLZEntityList == null ? 0 : wLZEntityList.Sum(i => i.WLYE),//余额=应收-应付
                };
                //取期初数据
                var qmDataTable = this.GetQM(db, wLZQueryParamModel);
                // Only a result with exactly one row replaces the receivable with ARTotal and
                // fills the payable from APTotal; zero or several rows keep the GetList-based
                // values.
                if (qmDataTable != null && qmDataTable.Rows.Count == 1)
                {
                    var qmDataRow = qmDataTable.Rows[0];
                    btypeWLZModel.amountReceivable = qmDataRow["ARTotal"].ToDecimalIfNull();
                    btypeWLZModel.amountsPayable = qmDataRow["APTotal"].ToDecimalIfNull();
                }
                dataSource.Add(btypeWLZModel);
            }
            result.pageIndex = model.pageIndex;
            result.pageSize = model.pageSize;
            // Totals cover every matching btype, not just the returned page.
            result.arTotal = dataSource.Sum(i => i.amountReceivable);//应收合计
            result.apTotal = dataSource.Sum(i => i.amountsPayable);//应付合计
            result.balanceTotal = dataSource.Sum(i => i.balance);//余额合计
            result.total = dataSource.Count;//总记录数
            result.pageCount = Client.Infrastructure.pageHelper.getPageCount(result.total, result.pageSize);//总页数
            // The page is cut in memory: with pageIndex 2 and pageSize 50, items 51 to 100 are
            // returned.
            result.list = dataSource.Skip((result.pageIndex - 1) * result.pageSize).Take(result.pageSize).ToList();
            return result;
        }
        /// <summary>
        /// 获取往来账(全部)分页数据（erp实现）
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="model">请求参数</param>
        protected override BTypeWLZApiPageResult<BTypeWLZModel> GetWLZListAll(IDataBase db, BTypeWLZQueryParam model)
        {
            // Builds the summary from every row that GetQM returns, then adds names and codes only
            // for the btypes on the requested page.
            var result = new BTypeWLZApiPageResult<BTypeWLZModel>()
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

            var dataSource = new List<BTypeWLZModel>();
            // With a null model, GetQM puts no btype id into the SQL, and each returned row is
            // treated as one btype with its own Btypeid, ArTotal and APTotal.
            var dataTable = this.GetQM(db, null);
            if (dataTable == null || dataTable.Rows == null || dataTable.Rows.Count == 0)
            {
                return result;
            }
            foreach (DataRow item in dataTable.Rows)
            {
                var bTypeID = item["Btypeid"].ToStringIfNull("");
                var wLZQueryParamModel = new WLZQueryParam()
                {
                    btypeId = bTypeID,
                    startTime = model.startDate,
                    endTime = model.endDate,
                };
                // Each btype still costs one GetList call, which is used here only for the
                // balance.
                var wLZModel = this.GetList(db, wLZQueryParamModel);
                List<QCTWLZModel> wLZEntityList = null;
                if (wLZModel != null && wLZModel.list != null)
                {
                    wLZEntityList = wLZModel.list as List<QCTWLZModel>;
                }

                BTypeWLZModel btypeWLZModel = new BTypeWLZModel()
                {
                    erpBTypeId = bTypeID,
                    amountReceivable = item["ArTotal"].ToDecimalIfNull(),//应收金额(收款)
                    amountsPayable = item["APTotal"].ToDecimalIfNull(),//应付金额(付款)
                    balance = wLZEntityList == null ? 0 : wLZEntityList.Sum(i=>i.WLYE),
                };
                dataSource.Add(btypeWLZModel);
            }
            result.pageIndex = model.pageIndex;
            result.pageSize = model.pageSize;
            result.arTotal = dataSource.Sum(i => i.amountReceivable);//应收合计
            result.apTotal = dataSource.Sum(i => i.amountsPayable);//应付合计
            result.balanceTotal = dataSource.Sum(i => i.balance);//余额合计
            result.total = dataSource.Count;//总记录数
            result.pageCount = Client.Infrastructure.pageHelper.getPageCount(result.total, result.pageSize);//总页数
            result.list = dataSource.Skip((result.pageIndex - 1) * result.pageSize).Take(result.pageSize).ToList();
            // Names are fetched only for the current page's btypes, after paging, so the list
            // needs at most one extra query.
            var bTypeIds = result.list.Select(i => i.erpBTypeId).Distinct().ToList();
            var sqlBtype = @"select 
                                    btypeid as BtypeID,
                                    busercode as BUserCode,
                                    bfullname as BFullName 
                                from btype 
                                where btypeid in (" + bTypeIds.ToJoinSqlString() + ");";
            // If no btype rows come back, the page is returned with userCode and userName left
            // unset.
            var btypeList = db.GetDataTable(sqlBtype).ToEntitiyList<Client.Model.BtypeInfo>();
            if (btypeList == null || !btypeList.Any())
            {
                return result;
            }
            Action<BTypeWLZModel> actionUser = (i) =>
            {
                // Rows whose id has no match in the btype query keep empty name fields, and the
                // other rows are still filled.
                var btypeInfo = btypeList.Find(j => j.BtypeID == i.erpBTypeId);
                if (btypeInfo == null)
                {
                    return;
                }
                i.userCode = btypeInfo.BUserCode;
                i.userName = btypeInfo.BFullName;
            };
            result.list.ForEach(actionUser);
            return result;
        }

    }
}

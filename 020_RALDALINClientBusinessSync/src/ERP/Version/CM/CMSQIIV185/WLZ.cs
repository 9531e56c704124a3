/*
 * Reads business-unit account statements and balances from an ERP database through stored
 * procedures and maps the rows into paged result models. GetList and the two GetSaleAccountList
 * methods run a statement procedure, walk its rows from last to first and drop summary or filtered
 * rows; both GetSaleAccountList methods then call GetWLZ to fill the unit's receivable and prepaid
 * totals. GetWLZListByUser and GetWLZListAll build per-unit balance lists from GetQM, either one
 * procedure call per unit found by a filter query, or one call for all units followed by a name
 * lookup for the current page only. Each method fetches the operator ID before adding its own
 * named parameters to the shared IDataBase. The methods clear those parameters after reading
 * results, so the calls on one db object must run one after another. The bill-type map is a lazily
 * built static dictionary shared by all instances.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV185
{
    /// <summary>
    /// 往来账
    /// </summary>
    public class WLZ : CM.Base.WLZ
    {
        /// <summary>
        /// Binds the unit and date range into an inline exec, with null values sent as empty
        /// strings. Only rows with a positive total are kept. pageSize and pageIndex are echoed
        /// from the model, but total and pageCount are returned as 0.
        /// </summary>
        public override PageListModleEntity GetList(IDataBase db, WLZQueryParam model)
        {
            var operatorId = GetOperatorID(db);
            // Paging is fixed inside the SQL text, always asking for page index 0 with a page size
            // of 100, so the model's paging values never reach the procedure.
            string sql = "exec p_XIWA_ReaccountQuery @IsPaging=1,@PageSize=100,@PageIndex=0,@PageTotal=100," +
                "@szBTypeID=@BTypeID,@szBeginDate=@BeginDate,@szEndDate=@EndDate,@OperatorID=@OperatorID,@szshowbill=0";
            db.AddInParam("BTypeID", model.btypeId ?? "");
            db.AddInParam("BeginDate", model.startTime ?? "");
            db.AddInParam("EndDate", model.endTime ?? "");
            db.AddInParam("OperatorID", operatorId);
            var dt = db.GetDataTable(sql);
            db.ClearParam();
            List<QCTWLZModel> result = new List<QCTWLZModel>();
            // Iterating from the last row down reverses the procedure's row order in the result
            // list.
            for (int i = dt.Rows.Count-1; i >= 0; i--)
            {
                var row = dt.Rows[i];
                QCTWLZModel item = new QCTWLZModel();
                item.BillNo = row["number"].ToString();
                item.BillMoney = row["total"].ToString().ToDecimalIfNull(0);
                
                //只保留欠款为正数的记录
                if (item.BillMoney <= 0) continue;

                //最后一行合计不要
                var name = row["vchname"].ToString();
                if (name == "合计") continue;

                // An empty OrderDate stays an empty string. Any other value is parsed, with
                // DateTime.Now passed as the fallback, and reduced to a yyyy-MM-dd date with no
                // time part.
                item.BillDate = string.IsNullOrEmpty(row["OrderDate"].ToString()) ? "" : row["OrderDate"].ToString().ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                // YYJE is always 0 here, and WLYE carries the row's NoTotal column.
                item.YYJE = 0;
                item.WLYE = row["NoTotal"].ToString().ToDecimalIfNull(0);
                result.Add(item);

            }
            return new PageListModleEntity()
            {
                list = result,
                pageCount = 0,
                pageSize = model.pageSize,
                pageIndex = model.pageIndex,
                total = 0
            };
        }

        /// <summary>
        /// 往来对帐 客户对账单列表 
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> GetSaleAccountListRENMETRA(IDataBase db, WLZQueryParam model)
        {
            // Calls the same statement procedure as GetList, but through GetDataTableByProc with
            // named parameters. It requests one 5000-row page, filters and pages the rows in
            // memory, then adds the unit's overall totals from GetWLZ.
            var operatorId = GetOperatorID(db);
            db.AddInParam("szBTypeID", model.btypeId);
            db.AddInParam("szBeginDate", model.startTime);
            db.AddInParam("szEndDate", model.endTime);
            db.AddInParam("OperatorID", operatorId);
            db.AddInParam("szshowbill", 0);

            db.AddInParam("IsPaging", 1);
            db.AddInParam("PageIndex", 0);
            db.AddInParam("PageSize", 5000);
            db.AddOutParam("PageTotal", System.Data.DbType.Int32, 1000);
            var dataTable = db.GetDataTableByProc("p_XIWA_ReaccountQuery");
            var total = db.GetOutParamValue<int>("PageTotal");
            db.ClearParam();

            BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> result = new BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel>();
            List<QCTWLZSaleAccountModel> list = new List<QCTWLZSaleAccountModel>();
            for (int i = dataTable.Rows.Count - 1; i >= 0; i--)
            {
                var row = dataTable.Rows[i];
                QCTWLZSaleAccountModel item = new QCTWLZSaleAccountModel();
                item.BillCode = row["number"].ToString();
                item.TotalMoney = row["total"].ToDecimalIfNull(0);
                // The summary row is not added to the list. Its NoTotal value becomes
                // result.currentMoney, so currentMoney keeps its default when the procedure
                // returns no such row.
                if (row["vchname"].ToString() == "合计") //"合计"这行的数据，需要特殊处理
                {
                    result.currentMoney = row["NoTotal"].ToDecimalIfNull(0).ToKeepDecimalPlaces();
                }
                else
                {
                    // Rows with a zero total or an empty vchname are dropped, while negative
                    // totals are kept, unlike GetList.
                    if (item.TotalMoney == 0 || row["vchname"].ToString() == "") continue; //只保留本期发生大于0的

                    item.BillDate = string.IsNullOrEmpty(row["OrderDate"].ToString()) ? "" : row["OrderDate"].ToString().ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                    // The raw vchtype code is kept in billTypeId, and its display name comes from
                    // GetBillTypeName. Codes not in the map get the "0" entry's name.
                    item.billType = GetBillTypeName(row["vchtype"].ToString());
                    item.billTypeId = row["vchtype"].ToString();
                    item.NoCompleteTotal = row["NoTotal"].ToDecimalIfNull(0).ToKeepDecimalPlaces();
                    list.Add(item);
                }
            }

            // Paging here treats pageIndex as 1-based. For example, pageIndex 2 and pageSize 20
            // skip 20 rows and take the next 20. A pageIndex of 0 gives a negative skip, which
            // LINQ Skip treats as 0.
            result.list = list.Skip((model.pageIndex - 1) * model.pageSize).Take(model.pageSize).ToList();
            result.pageCount = pageHelper.getPageCount(list.Count, model.pageSize);
            result.pageSize = model.pageSize;
            result.pageIndex = model.pageIndex;

            //所有往来单位

            var dtWLZ = GetWLZ(db, model);
            if (dtWLZ != null && dtWLZ.Rows.Count > 0)
            {
                result.noCompleteTotal = dtWLZ.Rows[0]["ARTotal"].ToDecimalIfNull(0).ToKeepDecimalPlaces();
                result.balance = dtWLZ.Rows[0]["PreTotal"].ToDecimalIfNull(0).ToKeepDecimalPlaces();
            }
            // total counts every filtered row across all pages, not just the rows on the returned
            // page.
            result.total = list.Count;
            return result;
        }

        /// <summary>
        /// Unlike the method above, this one hands paging to P_XIWA_YSYFQuery by passing the
        /// model's pageSize and pageIndex, so the rows returned are already one page and are not
        /// re-paged.
        /// </summary>
        public override BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> GetSaleAccountListC9(IDataBase db, WLZQueryParam model)
        {
            var operatorId = GetOperatorID(db);
            db.AddInParam("IncludePre", 1);
            db.AddInParam("IncludeARAP", 1);
            db.AddInParam("IncludeCash", 1);
            db.AddInParam("IncludePreConsign", 0);
            db.AddInParam("IncludeAPConsign", 0);
            db.AddInParam("szBtypeId", model.btypeId);
            // Both dates are normalised to yyyy-MM-dd text before binding, so any time part in
            // startTime or endTime is dropped.
            db.AddInParam("szbeginDate", model.startTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("szendDate", model.endTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("OperatorId", "00001");

            db.AddInParam("IsPaging", 1);
            db.AddInParam("PageSize", model.pageSize);
            db.AddInParam("PageIndex", model.pageIndex);
            db.AddInParam("PageFilter", "");
            db.AddOutParam("PageTotal", System.Data.DbType.Int32, 1000);
            var dataTable = db.GetDataTableByProc("P_XIWA_YSYFQuery");
            var total = db.GetOutParamValue<int>("PageTotal");
            db.ClearParam();

            BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> result = new BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel>();
            List<QCTWLZSaleAccountModel> list = new List<QCTWLZSaleAccountModel>();
            for (int i = dataTable.Rows.Count - 1; i >= 0; i--)
            {
                var row = dataTable.Rows[i];
                
                //错误数据，或最后一行合计不要
                if (("" + row["name"]).Equals("") || row["date"].ToString() == "本期合计" || row["date"].ToString() == "合计") continue;

                QCTWLZSaleAccountModel item = new QCTWLZSaleAccountModel();
                item.BillCode = row["number"].ToString();
                item.TotalMoney = Math.Abs(row["total"].ToDecimalIfNull(0));//把总金额负数转成正数呈现，方便数据汇算
                item.BillDate = string.IsNullOrEmpty(row["date"].ToString()) ? "" : row["date"].ToString().ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                item.billType = row["name"].ToString();
                item.billTypeId = row["vchtype"].ToString();
                // DTotal, ATotal and balance map to Reduce, Increase and Balance without Math.Abs,
                // so their signs are kept, unlike TotalMoney.
                item.Reduce = row["DTotal"].ToDecimalIfNull();
                item.Increase = row["ATotal"].ToDecimalIfNull();
                item.Balance = row["balance"].ToDecimalIfNull();
                item.NoCompleteTotal = 0;
                list.Add(item);
            }

            result.list = list;
            // The page count comes from the procedure's PageTotal output, while result.total below
            // counts only the rows kept from this page.
            result.pageCount = pageHelper.getPageCount(total, model.pageSize);
            result.pageSize = model.pageSize;
            result.pageIndex = model.pageIndex;

            //所有往来单位

            var dtWLZ = GetWLZ(db, model);
            if (dtWLZ != null && dtWLZ.Rows.Count > 0)
            {
                result.noCompleteTotal = dtWLZ.Rows[0]["ARTotal"].ToDecimalIfNull(0).ToKeepDecimalPlaces();
                result.balance = dtWLZ.Rows[0]["PreTotal"].ToDecimalIfNull(0).ToKeepDecimalPlaces();
            }
            result.total = list.Count;
            return result;
        }

        /// <summary>
        /// 根据往来单位获取往来账
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public virtual DataTable GetWLZ(IDataBase db, WLZQueryParam model)
        {
            // Calls P_JXC_ARGroup with a fixed early begin date and today's date as the end date.
            // Only btypeId is taken from the model, so the totals cover the unit's whole history
            // up to today whatever date range the caller asked for.
            var operatorId = GetOperatorID(db);
            string sql = "exec P_JXC_ARGroup @IsPaging = 0, @PageSize = 50, @PageIndex = 0, @PageTotal = 0, " +
                "@cMode = N'C',@szBTypeID = @BTypeID,@IncludeCash = 1,@bListMode = 1,@szBeginDate = N'2000-01-01',@szEndDate = @EndDate,@filter = 0,@ISBS = 1,@OperatorID = @OperatorID";
            db.AddInParam("BTypeID", model.btypeId ?? "");
            db.AddInParam("EndDate", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("OperatorID", operatorId);

            var dt = db.GetDataTable(sql);
            db.ClearParam();
            return dt;
        }

        /// <summary>
        /// This static cache is shared by all instances and built on the first read of
        /// BillTypeName.
        /// </summary>
        private static Dictionary<string, string> _BillTypeName;
        /// <summary>
        /// A key missing from the map falls back to the "0" entry. A null key makes
        /// Dictionary.ContainsKey throw ArgumentNullException.
        /// </summary>
        public string GetBillTypeName(string key)
        {
            if (BillTypeName.ContainsKey(key))
            {
                return BillTypeName[key];
            }
            else
            {
                return BillTypeName["0"];
            }
        }
        public Dictionary<string, string> BillTypeName
        {
            get
            {
                // Once built, the cached dictionary is returned unchanged, so it holds only the
                // three entries added below.
                if (_BillTypeName != null) return _BillTypeName;

                _BillTypeName = new Dictionary<string, string>();

                //拆分对帐单的单据类型

                _BillTypeName.Add("11", "采购");
                _BillTypeName.Add("45", "退货");

                // GetBillTypeName depends on this "0" entry as its fallback. Without it, unknown
                // codes would throw KeyNotFoundException.
                _BillTypeName.Add("0", "其它"); //其它

                return _BillTypeName;

            }
        }
        #region 对外方法
        /// <summary>
        /// 根据往来单位筛选单位的往来余额情况
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        protected override BTypeWLZApiPageResult<BTypeWLZModel> GetWLZListByUser(IDataBase db, BTypeWLZQueryParam model)
        {
            // This default result, with a null list and pageSize 50, is returned as-is when the
            // model is null or no unit matches the filter.
            var result = new BTypeWLZApiPageResult<BTypeWLZModel>()
            {
                list = null,
                pageCount = 0,
                pageIndex = 1,
                pageSize = 50,
                total = 0
            };
            if (model == null) return result;

            var list = new List<BTypeWLZModel>();

            // Each filter is appended with AND onto the "where 1=1" base. The name and code
            // filters are substring LIKE matches wrapped in %.
            string btSql = @"select 
                        typeid as BtypeId,
                        usercode as userCode,
                        fullname as userName
                    from btype where 1=1 ";

            if (!string.IsNullOrWhiteSpace(model.userName))
            {
                btSql += " and fullname like @FullName ";
                db.AddInParam("FullName", $"%{model.userName}%");
            }
            if (!string.IsNullOrWhiteSpace(model.userCode))
            {
                btSql += " and usercode like @UserCode ";
                db.AddInParam("UserCode", $"%{model.userCode}%");
            }
            if (!string.IsNullOrWhiteSpace(model.bTypeIds))
            {
                // The comma-separated ids become numbered parameters, and only their names go into
                // the IN clause.
                var bTypeIds = AddInParamList(db, "BTypeId", model.bTypeIds.ToStringList(','));
                btSql += $" and typeid in({bTypeIds}) ";
            }

            // GetDataTable clears the filter parameters after this query, so they do not reach
            // the per-unit calls in the loop.
            var dtBt = db.GetDataTable(btSql);
            if (dtBt == null || dtBt.Rows == null || dtBt.Rows.Count == 0)
            {
                return result;
            }

            // GetQM runs once per matching unit, so N units cost N procedure calls. Each call uses
            // the caller's start and end dates for that unit.
            foreach (DataRow row in dtBt.Rows)
            {
                var btId = row["BtypeId"].ToStringIfNull();
                if (string.IsNullOrWhiteSpace(btId)) continue;

                var wlzModel = new Model.QueryParam.WLZQueryParam()
                {
                    btypeId = btId,
                    startTime = model.startDate,
                    endTime = model.endDate,
                };
                var detail = new BTypeWLZModel()
                {
                    userCode = row["userCode"].ToStringIfNull(),
                    userName = row["userName"].ToStringIfNull()
                };
                var dtWLZ = GetQM(db, wlzModel);
                // Balances are filled only when GetQM returns exactly one row. Otherwise the unit
                // is still listed with its amounts left at their defaults.
                if (dtWLZ != null && dtWLZ.Rows != null && dtWLZ.Rows.Count == 1)
                {
                    var rWLZ = dtWLZ.Rows[0];
                    detail.amountReceivable = rWLZ["ArTotal"].ToDecimalIfNull();
                    detail.yReceivable = rWLZ["PreTotal"].ToDecimalIfNull();
                    detail.balance = rWLZ["Total"].ToDecimalIfNull();
                }

                list.Add(detail);
            }

            result.pageIndex = model.pageIndex;
            result.pageSize = model.pageSize;
            // All totals are summed over every unit before paging. apTotal and ypTotal sum
            // amountsPayable and yPay, which this method does not assign.
            result.arTotal = list.Sum(i => i.amountReceivable);
            result.apTotal = list.Sum(i => i.amountsPayable);
            result.yrTotal = list.Sum(i => i.yReceivable);
            result.ypTotal = list.Sum(i => i.yPay);
            result.balanceTotal = list.Sum(i => i.balance);
            result.total = list.Count;
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            // For example, 120 units with pageSize 50 and pageIndex 3 skip 100 units and return
            // the last 20.
            result.list = list.Skip((result.pageIndex - 1) * result.pageSize).Take(result.pageSize).ToList();

            return result;
        }

        /// <summary>
        /// 根据往来单位筛选单位的往来余额情况
        /// 暂时只处理收应收
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        protected override BTypeWLZApiPageResult<BTypeWLZModel> GetWLZListAll(IDataBase db, BTypeWLZQueryParam model)
        {
            var result = new BTypeWLZApiPageResult<BTypeWLZModel>()
            {
                list = null,
                pageCount = 0,
                pageIndex = 1,
                pageSize = 50,
                total = 0
            };
            if (model == null) return result;

            var list = new List<BTypeWLZModel>();


            // A null model makes GetQM use btypeId "00000" and a range from one year ago to one
            // month ahead. Each returned row is one unit, identified by BCtypeid.
            var dtWLZ = GetQM(db, null);
            if (dtWLZ == null || dtWLZ.Rows == null || dtWLZ.Rows.Count == 0)
            {
                return result;
            }

            foreach (DataRow rWLZ in dtWLZ.Rows)
            {
                var detail = new BTypeWLZModel()
                {
                    erpBTypeId = rWLZ["BCtypeid"].ToStringIfNull(),
                    amountReceivable = rWLZ["ArTotal"].ToDecimalIfNull(),
                    yReceivable = rWLZ["PreTotal"].ToDecimalIfNull(),
                    balance = rWLZ["Total"].ToDecimalIfNull()
                };

                list.Add(detail);
            }

            result.pageIndex = model.pageIndex;
            result.pageSize = model.pageSize;
            result.arTotal = list.Sum(i => i.amountReceivable);
            result.apTotal = list.Sum(i => i.amountsPayable);
            result.yrTotal = list.Sum(i => i.yReceivable);
            result.ypTotal = list.Sum(i => i.yPay);
            result.balanceTotal = list.Sum(i => i.balance);
            result.total = list.Count;
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            // Totals and total were computed over all rows above, and only this page then gets
            // names looked up.
            result.list = list.Skip((result.pageIndex - 1) * result.pageSize).Take(result.pageSize).ToList();

            var idList = result.list.Select(i => i.erpBTypeId).Distinct().ToList();
            // Returning early on an empty page avoids building an IN clause with no values.
            if (idList.Count == 0) return result;
            var btSql = @"select 
                        typeid as BtypeID,
                        usercode as BUserCode,
                        fullname as BFullName
                    from btype 
                    where typeid in (" + AddInParamList(db, "BtypeID", idList) + ");";
            var dtBt = db.GetDataTable(btSql);
            // ClearParam removes the numbered BtypeID parameters that AddInParamList added for the
            // lookup.
            db.ClearParam();
            var btypeList = dtBt.ToEntitiyList<BtypeInfo>();
            if (btypeList == null || !btypeList.Any())
            {
                return result;
            }
            // Units with no matching btype row keep null userCode and userName.
            result.list.ForEach(i =>
            {
                var temp = btypeList.Find(j => j.BtypeID == i.erpBTypeId);
                if (temp == null) return;
                i.userCode = temp.BUserCode;
                i.userName = temp.BFullName;
            });

            return result;
        }
        #endregion

        #region erp汇算
        /// <summary>
        /// Runs p_JXC_ARGroup with named parameters and without paging. When model or one of its
        /// fields is null, it falls back to btypeId "00000" and a range from one year back to one
        /// month ahead. The PageTotal output is read before ClearParam removes the parameters.
        /// </summary>
        public virtual DataTable GetQM(IDataBase db, WLZQueryParam model)
        {
            var operatorId = GetOperatorID(db);
            db.AddInParam("CMode", "C");
            db.AddInParam("szBTypeID", model?.btypeId ?? "00000");
            db.AddInParam("szBeginDate", model?.startTime ?? DateTime.Now.AddYears(-1).ToString("yyyy-MM-dd"));
            db.AddInParam("szEndDate", model?.endTime ?? DateTime.Now.AddMonths(1).ToString("yyyy-MM-dd"));
            db.AddInParam("IncludeCash", "1");
            db.AddInParam("bListMode", "1");
            db.AddInParam("OperatorID", operatorId);
            db.AddInParam("filter", 0);
            db.AddInParam("ISBS", 0);
            db.AddInParam("IsPaging", 0);
            db.AddInParam("PageSize", 5000);
            db.AddInParam("PageIndex", 0);
            db.AddInParam("PageFilter", "");
            db.AddOutParam("PageTotal", System.Data.DbType.Int32, 1000);
            var dataTable = db.GetDataTableByProc("p_JXC_ARGroup");
            var total = db.GetOutParamValue<int>("PageTotal");
            db.ClearParam();

            return dataTable;
        }

        private static string AddInParamList(IDataBase db, string prefix, IEnumerable<string> values)
        {
            var names = new List<string>();
            foreach (var value in values)
            {
                var name = prefix + names.Count;
                db.AddInParam(name, value ?? "");
                names.Add("@" + name);
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// 获取操作员ID
        /// </summary>
        /// <returns></returns>
        protected string GetOperatorID(IDataBase db)
        {
            // "top 1" has no ORDER BY, so when several managers exist, the database decides which
            // etypeid is returned.
            var sql = "select top 1 etypeid from T_GBL_LoginUser where ismanager=1";
            var operatorId = db.GetString(sql);
            if (!string.IsNullOrWhiteSpace(operatorId)) return operatorId;

            // When no manager row is found or the value is blank, the literal "00001" is used as
            // the operator ID.
            return "00001";
        }
        #endregion
    }
}

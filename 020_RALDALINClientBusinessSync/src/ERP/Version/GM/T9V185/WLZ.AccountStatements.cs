/*
 * Reads customer receivable data from the ERP database through stored procedures and SQL on the
 * btype table, and maps the rows into list and page models. GetList and GetSaleAccountList both
 * run p_XIWA_ReaccountQuery for one customer and date range; GetSaleAccountList then calls GetWLZ
 * for whole-account totals. GetWLZListByUser and GetWLZListAll build per-customer balance lists
 * whose amounts come from GetQM, which binds every p_JXC_ARGroup parameter on the shared IDataBase
 * and clears them after the call. Those two lists are paged in memory once all rows are loaded.
 * The other partial classes inherit the T9V180 versions, and Config only overrides GetAccounting.
 */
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
using DataTableExtensions = RALDALIN.Client.Infrastructure.Extension.DataTableExtensions;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// 应收帐
    /// </summary>
    public partial class WLZ : Base.WLZ
    {
        /// <summary>
        /// Backing store for BillTypeName. It is static, so the map is built once on first access
        /// and shared by every WLZ instance.
        /// </summary>
        private static Dictionary<string, string> _BillTypeName;

        /// <summary>
        /// 获取往来账明细列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override PageListModleEntity GetList(IDataBase db, WLZQueryParam model)
        {
            // Dates and customer id are bound as parameters, while the paging values, operator id
            // and show-bill flag are fixed literals in the command text.
            string sqlStr = "exec p_XIWA_ReaccountQuery @IsPaging=1,@PageSize=100,@PageIndex=0,@PageTotal=100,@szBTypeID=@BTypeID,@szBeginDate=@BeginDate,@szEndDate=@EndDate,@OperatorID=N'00001',@szshowbill=0";
            // A null field is bound as an empty string instead of null.
            db.AddInParam("BTypeID", model.btypeId ?? "");
            db.AddInParam("BeginDate", model.startTime ?? "");
            db.AddInParam("EndDate", model.endTime ?? "");
            DataTable tb = db.GetDataTable(sqlStr);
            var resultModel = new List<QCTWLZModel>();
            // Walks the rows from last to first, so the result list is in reverse table order:
            // with three rows, indices 2, 1 and 0 are visited in that order.
            for (int i = tb.Rows.Count - 1; i >= 0; i--)
            {
                DataRow dr = tb.Rows[i];
                var oneModle = new QCTWLZModel();
                oneModle.BillNo = dr["number"].ToString();
                // Reads the amount as text and converts it with ToDecimalIfNull, so the check
                // below compares a decimal rather than the raw cell.
                oneModle.BillMoney = dr["total"].ToString().ToDecimalIfNull();
                // Skips the row whose vchname is 合计 and any row whose amount is zero or negative.
                // A row with total -50 is dropped here, although GetSaleAccountList keeps it.
                if (oneModle.BillMoney <= 0 || dr["vchname"].ToString() == "合计")
                {
                    continue;
                }
                // An empty OrderDate gives an empty BillDate; otherwise the value is parsed and
                // reformatted as yyyy-MM-dd.
                oneModle.BillDate = string.IsNullOrEmpty(dr["OrderDate"].ToString()) ? "" : dr["OrderDate"].ToString().ToDateTimeIfNull().ToString("yyyy-MM-dd");
                oneModle.YYJE = 0;
                // WLYE takes the NoTotal column, while YYJE is always zero in this method.
                oneModle.WLYE = dr["NoTotal"].ToString().ToDecimalIfNull();
                resultModel.Add(oneModle);
            }
            // The page and count fields come from the request or are zero; they are not computed
            // from the rows returned.
            var pageModel = new PageListModleEntity { list = resultModel, pageCount = 0, pageSize = model.pageSize, pageIndex = model.pageIndex, total = 0 };
            return pageModel;
        }


        /// <summary>
        /// 获取应收账款明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> GetSaleAccountList(IDataBase db, WLZQueryParam model)
        {
            // Same procedure call as GetList except that @IsPaging is 0.
            string sqlStr = "exec p_XIWA_ReaccountQuery @IsPaging=0,@PageSize=100,@PageIndex=0,@PageTotal=100,@szBTypeID=@BTypeID,@szBeginDate=@BeginDate,@szEndDate=@EndDate,@OperatorID=N'00001',@szshowbill=0";
            db.AddInParam("BTypeID", model.btypeId ?? "");
            db.AddInParam("BeginDate", model.startTime ?? "");
            db.AddInParam("EndDate", model.endTime ?? "");
            DataTable tb = db.GetDataTable(sqlStr);
            var receiveModel = new BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel>();
            var billList = new List<QCTWLZSaleAccountModel>();
            // Rows are visited from the last index down to 0, so billList holds them in reverse
            // table order.
            for (int i = tb.Rows.Count - 1; i >= 0; i--)
            {
                DataRow dr = tb.Rows[i];
                QCTWLZSaleAccountModel oneModel = new QCTWLZSaleAccountModel();
                oneModel.BillCode = dr["number"].ToString();
                oneModel.TotalMoney = dr["total"].ToString().ToDecimalIfNull();
                // The row whose vchname is 合计 feeds only currentMoney and is never added to
                // billList.
                if (dr["vchname"].ToString() == "合计")
                {
                    //应收欠款合计
                    receiveModel.currentMoney = dr["NoTotal"].ToDecimalIfNull().ToKeepDecimalPlaces(2);
                }
                else if (oneModel.TotalMoney != 0 && dr["vchname"].ToString() !="")
                {
                    oneModel.BillDate = string.IsNullOrEmpty(dr["OrderDate"].ToString()) ? "" : dr["OrderDate"].ToString().ToDateTimeIfNull().ToString("yyyy-MM-dd");
                    // Maps vchtype through GetBillTypeName, so a code missing from the map becomes
                    // the "0" entry.
                    oneModel.billType = GetBillTypeName(dr["vchtype"].ToString());
                    oneModel.NoCompleteTotal = dr["NoTotal"].ToString().ToDecimalIfNull();
                    billList.Add(oneModel);
                }
            }
            receiveModel.list = billList;
            receiveModel.pageCount = 0;
            receiveModel.pageSize = model.pageSize;
            receiveModel.pageIndex = model.pageIndex;
            receiveModel.total = 0;

            // Runs a second query for the same customer; its result only fills noCompleteTotal and
            // balance.
            var arDt = this.GetWLZ(db, model);
            // Only the first row is read; with no rows those two fields keep whatever value they
            // already had.
            if (arDt != null && arDt.Rows.Count > 0)
            {
                receiveModel.noCompleteTotal = arDt.Rows[0]["ARTotal"].ToDecimalIfNull().ToKeepDecimalPlaces(2);
                receiveModel.balance = arDt.Rows[0]["PreTotal"].ToDecimalIfNull().ToKeepDecimalPlaces(2);
            }

            return receiveModel;
        }

        /// <summary>
        /// Runs p_JXC_ARGroup for one customer. The begin date is a fixed literal and the end date
        /// is today's date written into the SQL text, so the request's start and end times are not
        /// used here.
        /// </summary>
        public virtual DataTable GetWLZ(IDataBase db, WLZQueryParam model)
        {
            string sqlStr = $@"exec P_JXC_ARGroup @IsPaging = 0, @PageSize = 50, @PageIndex = 0, @PageTotal = 0, 
                        @cMode = N'C',@szBTypeID = @BTypeID,@IncludeCash = 1,@bListMode = 1,@szBeginDate = N'2000-01-01',@szEndDate = N'{DateTime.Now.ToString("yyyy-MM-dd")}',@filter = 0,@ISBS = 1,@OperatorID = N'00001'";
            // The customer id is bound as a parameter, and an empty string is bound when btypeId
            // is null.
            db.AddInParam("BTypeID", model.btypeId ?? "");

            return db.GetDataTable(sqlStr);

        }


        /// <summary>
        /// 获取账款状态本地描述
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetBillTypeName(string key)
        {
            // A known key returns its own name, for example "11" gives 采购. Any other key, such as
            // "99" or an empty string, falls back to the entry stored under "0".
            if (BillTypeName.ContainsKey(key))
            {
                return BillTypeName[key];
            }
            else
            {
                return BillTypeName["0"];
            }
        }

        /// <summary>
        /// Builds the three-entry map on first access and returns the same cached dictionary on
        /// every later call.
        /// </summary>
        public Dictionary<string, string> BillTypeName
        {
            get
            {
                if (_BillTypeName != null)
                {
                    return _BillTypeName;
                }
                _BillTypeName = new Dictionary<string, string>();
                _BillTypeName.Add("11", "采购");
                _BillTypeName.Add("45", "退货");
                _BillTypeName.Add("0", "其它");
                return _BillTypeName;
            }
        }

        #region 往来对象对账接口
        /// <summary>
        /// 获取往来账
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        protected override BTypeWLZApiPageResult<BTypeWLZModel> GetWLZListByUser(IDataBase db, BTypeWLZQueryParam model)
        {
            // Default page returned unchanged when the request is null or no customer matches the
            // filters.
            var resultModel = new BTypeWLZApiPageResult<BTypeWLZModel>
            {
                list = null,
                pageCount = 0,
                pageIndex = 1,
                pageSize = 50,
                total = 0
            };
            if (model == null)
            {
                return resultModel;
            }
            var list = new List<BTypeWLZModel>();
            // The where 1=1 clause lets each optional filter below be appended with a leading
            // "and".
            var sqlStr = @"select 
                                    typeid as BtypeId,
                                    usercode as userCode,
                                    arlimit as arlimit,
                                    fullname as userName
                                from btype where 1=1 ";

            if (!string.IsNullOrWhiteSpace(model.userName))
            {
                sqlStr += " and fullname like @FullName ";
                // Wraps the input in % so the LIKE matches the text anywhere in fullname.
                db.AddInParam("FullName", "%" + model.userName + "%");
            }

            if (!string.IsNullOrWhiteSpace(model.userCode))
            {
                sqlStr += " and usercode like @UserCode ";
                db.AddInParam("UserCode", "%" + model.userCode + "%");
            }

            if (!string.IsNullOrWhiteSpace(model.bTypeIds))
            {
                var bTypeIdParams = new List<string>();
                // Each id gets its own numbered parameter: ids "A,B" bind @BTypeId0 and @BTypeId1
                // and give "typeid in(@BTypeId0,@BTypeId1)".
                foreach (var bTypeId in model.bTypeIds.ToStringList())
                {
                    var paramName = "BTypeId" + bTypeIdParams.Count;
                    db.AddInParam(paramName, bTypeId);
                    bTypeIdParams.Add("@" + paramName);
                }
                // If the split yields no ids, the clause becomes "in(null)", which matches no row,
                // so the method returns the default page.
                var bTypeIdWhere = bTypeIdParams.Count > 0 ? string.Join(",", bTypeIdParams) : "null";
                sqlStr += " and typeid in(" + bTypeIdWhere + ") ";
            }
            var baseTable = db.GetDataTable(sqlStr);
            if (baseTable == null || baseTable.Rows == null || baseTable.Rows.Count == 0)
            {
                return resultModel;
            }
            foreach (DataRow dr in baseTable.Rows)
            {
                var BTypeID = dr["BtypeId"].ToStringIfNull("");
                // Rows with a blank typeid are left out of the list entirely.
                if (!string.IsNullOrWhiteSpace(BTypeID))
                {
                    var arModel = new WLZQueryParam { btypeId = BTypeID, startTime = model.startDate, endTime = model.endDate };

                    var baseModel = new BTypeWLZModel
                    {
                        userCode = dr["userCode"].ToStringIfNull(""),
                        userName = dr["userName"].ToStringIfNull(""),
                        arlimit = dr["arlimit"].ToDecimalIfNull()
                    };
                    //线上只获取最近1年往来
                    var wlzTable = GetQM(db, arModel);
                    // Balances are copied only when GetQM returns exactly one row; with zero or
                    // several rows the customer is listed with its amounts left as they were.
                    if (wlzTable != null && wlzTable.Rows != null && wlzTable.Rows.Count == 1)
                    {
                        var wlzRow = wlzTable.Rows[0];
                        baseModel.amountReceivable = wlzRow["ArTotal"].ToDecimalIfNull();
                        baseModel.yReceivable = wlzRow["PreTotal"].ToDecimalIfNull();
                        baseModel.balance = wlzRow["Total"].ToDecimalIfNull();
                    }

                    list.Add(baseModel);
                }
            }
            resultModel.pageIndex = model.pageIndex;
            resultModel.pageSize = model.pageSize;
            resultModel.arTotal = list.Sum(i => i.amountReceivable);
            // amountsPayable and yPay are not assigned anywhere in this method, so apTotal and
            // ypTotal sum whatever values those fields already hold.
            resultModel.apTotal = list.Sum(i => i.amountsPayable);
            resultModel.yrTotal = list.Sum(i => i.yReceivable);
            resultModel.ypTotal = list.Sum(i => i.yPay);
            resultModel.balanceTotal = list.Sum(i => i.balance);
            resultModel.total = list.Count;
            // Totals above cover every matching customer, while the list below holds only the
            // requested page.
            resultModel.pageCount = pageHelper.getPageCount(resultModel.total, resultModel.pageSize);
            // Pages in memory: pageIndex 2 with pageSize 50 skips 50 items and takes the next 50.
            // A pageIndex of 0 gives a negative count, which Skip treats as zero.
            resultModel.list = list.Skip((resultModel.pageIndex - 1) * resultModel.pageSize).Take(resultModel.pageSize).ToList();
            return resultModel;
        }

        /// <summary>
        /// 获取往来账
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        protected override BTypeWLZApiPageResult<BTypeWLZModel> GetWLZListAll(IDataBase db, BTypeWLZQueryParam model)
        {
            var resultModel = new BTypeWLZApiPageResult<BTypeWLZModel>
            {
                list = null,
                pageCount = 0,
                pageIndex = 1,
                pageSize = 50,
                total = 0
            };
            if (model == null)
            {
                return resultModel;
            }
            var list = new List<BTypeWLZModel>();

            // Passing null makes GetQM bind its default customer id and the date range from one
            // year ago to one month ahead.
            var baseTable = GetQM(db, null);
            if (baseTable == null || baseTable.Rows == null || baseTable.Rows.Count == 0)
            {

                return resultModel;

            }
            foreach (DataRow dr in baseTable.Rows)
            {

                // Only the id and amounts are filled here; user code and name are added later for
                // the current page alone.
                var baseModel = new BTypeWLZModel
                {
                    erpBTypeId = dr["BCtypeid"].ToStringIfNull(""),
                    amountReceivable = dr["ArTotal"].ToDecimalIfNull(),
                    yReceivable = dr["PreTotal"].ToDecimalIfNull(),
                    balance = dr["Total"].ToDecimalIfNull()
                };
                list.Add(baseModel);
            }
            resultModel.pageIndex = model.pageIndex;
            resultModel.pageSize = model.pageSize;
            resultModel.arTotal = list.Sum(i => i.amountReceivable);
            resultModel.apTotal = list.Sum(i => i.amountsPayable);
            resultModel.yrTotal = list.Sum(i => i.yReceivable);
            resultModel.ypTotal = list.Sum(i => i.yPay);
            resultModel.balanceTotal = list.Sum(i => i.balance);
            resultModel.total = list.Count;
            resultModel.pageCount = pageHelper.getPageCount(resultModel.total, resultModel.pageSize);
            resultModel.list = list.Skip((resultModel.pageIndex - 1) * resultModel.pageSize).Take(resultModel.pageSize).ToList();

            // Names are looked up only for customers on the returned page, not for the whole list.
            var bTypeIds = resultModel.list.Select(i=>i.erpBTypeId).Distinct().ToList();
            var btypeQu = $@"select 
                                    typeid as BtypeID,
                                    usercode as BUserCode,
                                    fullname as BFullName
                                from btype 
                                where typeid in ({bTypeIds.ToJoinSqlString()});";
            // The ids are joined into the IN list with ToJoinSqlString rather than bound as
            // parameters.
            var btypeList = db.GetDataTable(btypeQu).ToEntitiyList<BtypeInfo>();
            if (btypeList == null || !btypeList.Any())
            {
                // When no btype row matches, the page is returned with userCode and userName
                // unset.
                return resultModel;
            }
            resultModel.list.ForEach(i =>
            {
                // Matches on the exact id string; entries with no match keep empty names.
                var btypeModel = btypeList.Find(j => j.BtypeID == i.erpBTypeId);
                if (btypeModel == null)
                {
                    return;
                }
                i.userCode = btypeModel.BUserCode;
                i.userName = btypeModel.BFullName;
            });
            return resultModel;
        }


        /// <summary>
        /// 获取往来账
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public virtual DataTable GetQM(IDataBase db, WLZQueryParam model)
        {
            // Every procedure parameter is bound by name on the shared db object before the call.
            db.AddInParam("CMode", "C");
            db.AddInParam("szBTypeID", model?.btypeId ?? "00000");
            // With a null model or a null start time, the range begins one year before today.
            db.AddInParam("szBeginDate", model?.startTime ?? DateTime.Now.AddYears(-1).ToString("yyyy-MM-dd"));
            // With a null model or a null end time, the range ends one month after today.
            db.AddInParam("szEndDate", model?.endTime ?? DateTime.Now.AddMonths(1).ToString("yyyy-MM-dd"));
            db.AddInParam("IncludeCash", "1");
            db.AddInParam("bListMode", "1");
            db.AddInParam("OperatorID", "00001");
            db.AddInParam("filter", 0);
            db.AddInParam("ISBS", 0);
            db.AddInParam("IsPaging", 0);
            db.AddInParam("PageSize", 5000);
            db.AddInParam("PageIndex", 0);
            db.AddInParam("PageFilter", "");

            // The procedure needs an output PageTotal parameter, declared here as Int32 with size
            // 1000.
            db.AddOutParam("PageTotal", DbType.Int32, 1000);

            var result = db.GetDataTableByProc("p_JXC_ARGroup");
            // Reads the output value after the call, but the result is discarded.
            db.GetOutParamValue<Int32>("PageTotal");
            // Clears all bound parameters so the next query on this db starts with none.
            db.ClearParam();
            return result;
        }


        /// <summary>
        /// 根据客户id获取客户的信用额度
        /// </summary>
        /// <param name="db"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        public override decimal GetArlimitByUser(IDataBase db, WLZQueryParam model)
        {
            // Reads the credit limit and the stored receivable total from btype for one customer
            // id.
            var sqlStr = @"select 
                                    arlimit as arlimit,
                                    ARTotal as  ARTotal
                                from btype where typeid=@typeid ";
            db.AddInParam("typeid", model.btypeId);
            // -9999 is the value returned unchanged when no btype row matches the id.
            var result = new decimal(-9999);
            var data = db.GetDataRow(sqlStr);
            if (data == null)
            {
                return result;
            }
            result = data["arlimit"].ToDecimalIfNull();
            var ARTotal = data["ARTotal"].ToDecimalIfNull();
            // Only a positive limit has the receivable subtracted: limit 1000 with ARTotal 300
            // gives 700. A limit of 0 or below is returned as read, without subtracting.
            if (result > 0)
            {
                result -= ARTotal;
            }
            return result;
        }
        


        #endregion

    }



    /// <summary>
    /// 采购
    /// </summary>
    public partial class Buy : Version.GM.T9V180.Buy
    {
    }

    /// <summary>
    /// 配置
    /// </summary>
    public partial class Config : Version.GM.T9V180.Config
    {
        /// <summary>
        /// Delegates to the base overload with the fixed string "18.5" as its fourth argument.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            return GetAccounting(dbServer, dbUser, dbPsw, "18.5");
        }
    }

    /// <summary>
    /// 销售订单
    /// </summary>
    public partial class Order : Version.GM.T9V180.Order
    {
    }
    /// <summary>
    /// 价格类型
    /// </summary>
    public partial class Price : Version.GM.T9V180.Price
    {
    }

    /// <summary>
    /// 仓库管理
    /// </summary>
    public partial class Product : Version.GM.T9V180.Product
    {
    }

}

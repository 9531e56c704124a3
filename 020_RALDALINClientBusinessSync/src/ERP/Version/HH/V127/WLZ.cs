/*
 * Builds trading-unit ledger reports for this ERP database version by running stored procedures
 * and SQL through IDataBase and mapping the resulting DataTable rows into page result models.
 * GetList returns the per-document rows for one unit. GetSaleAccountList combines opening figures
 * from GetQM, a document list from P_HH_GetDlyMemo and detail amounts that Get_p_hh_AllQueryPage
 * fetches through Exec_p_hh_AllQuery in batches of 25. The two list methods loop over units and
 * call GetList and GetQM for each one, then total and page the results in memory. AddInParamList
 * binds IN-list values as numbered parameters, and GetBillTypeName maps vchtype codes to display
 * names.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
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

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V127
{
    /// <summary>
    /// Overrides the base WLZ members for this version; pageHelper and BillTypeName are not
    /// declared here and come through Base.WLZ.
    /// </summary>
    public class WLZ : Base.WLZ
    {
        /// <summary>
        /// 单据往来账明细
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="model">查询参数（往来单位id、开始时间、结束时间）</param>
        /// <returns>往来账数据</returns>
        public override PageListModleEntity GetList(IDataBase db, WLZQueryParam model)
        {
            #region 参数
            // The dates are bound as given, whereas GetSaleAccountList and Exec_p_hh_AllQuery
            // first reformat them to yyyy-MM-dd.
            db.AddInParam("StartDate", model.startTime);
            db.AddInParam("EndDate", model.endTime);
            db.AddInParam("BTypeId", model.btypeId);
            #endregion

            string strSQL = "exec GetWldz @BTypeId,@StartDate,@EndDate,'DoNotCare','00000','00000','00000','D';";
            System.Data.DataTable dt = db.GetDataTable(strSQL);

            List<QCTWLZModel> list = new List<QCTWLZModel>();
            QCTWLZModel model2;
            // Each result row becomes one QCTWLZModel in the same order, with YYJE and WLYE set to
            // zero for every row.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow dr = dt.Rows[i];
                model2 = new QCTWLZModel();
                model2.BillNo = dr["number"].ToString();

                model2.BillMoney = dr["total"].ToString().ToDecimalIfNull(0);
                model2.BillDate = (string.IsNullOrEmpty(dr["date"].ToString()) ? "" : dr["date"].ToString().ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
                model2.YYJE = 0m;
                model2.WLYE = 0m;
                // Rows with vchtype -1 or -10 are summary rows, relabelled 期初 and 期末 with an empty
                // date. Their BillMoney takes WLYE, which is still 0 here, so a -10 row with total
                // 500 ends up as 期末 with BillMoney 0.
                if (dr["vchtype"].ToString() == "-1" || dr["vchtype"].ToString() == "-10")
                {
                    model2.BillNo = dr["vchtype"].ToString() == "-10" ? "期末" : "期初";
                    model2.BillDate = "";
                    model2.BillMoney = model2.WLYE;
                }
                list.Add(model2);
            }

            #region 分页
            // No paging is applied: every row is returned, total and pageCount stay 0, and only
            // pageIndex and pageSize are echoed, so GetWLZListByUser and GetWLZListAll read the
            // whole list.
            PageListModleEntity entity = new PageListModleEntity
            {
                list = list,
                pageCount = 0,
                pageSize = model.pageSize,
                pageIndex = model.pageIndex,
                total = 0,
            };

            #endregion
            return entity;
        }

        /// <summary>
        /// 客户往来账销售账
        /// </summary>
        public override BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel> GetSaleAccountList(IDataBase db, WLZQueryParam model)
        {
            // The result starts with an empty list and total 0, so a period without documents
            // still returns the opening figures set just below.
            var resunlt = new BTypeWLZByUserApiPageResult<QCTWLZSaleAccountModel>
            {
                pageSize = model.pageSize,
                pageIndex = model.pageIndex,
                total = 0,
                pageCount = 0,
                list = new List<QCTWLZSaleAccountModel>(),
            };
            // GetQM runs before the parameters for the document query are added. Only its first
            // row is read: artotal goes into noCompleteTotal and yrtotal into balance, both
            // rounded to two places.
            System.Data.DataTable yszkTable = GetQM(db, model);
            if (yszkTable != null && yszkTable.Rows.Count > 0)
            {
                resunlt.noCompleteTotal = yszkTable.Rows[0]["artotal"].ToDecimalIfNull(0).ToKeepDecimalPlaces(2);//期初余额
                resunlt.balance = yszkTable.Rows[0]["yrtotal"].ToDecimalIfNull(0).ToKeepDecimalPlaces(2);
            }

            db.AddInParam("StartDate", model.startTime.ToDateTimeIfNullOrEmpty().ToString("yyyy-MM-dd"));
            db.AddInParam("EndDate", model.endTime.ToDateTimeIfNullOrEmpty().ToString("yyyy-MM-dd"));
            db.AddInParam("BTypeId", model.btypeId);


            string strSQL = "exec P_HH_GetDlyMemo 'B','0','0000100005','',@BTypeId,'','','','','1',@StartDate,@EndDate,'','00000','','',default,default,''";
            System.Data.DataTable dt = db.GetDataTable(strSQL);

            // A null table is treated as a procedure failure, while an empty table is a valid
            // empty result.
            if (dt == null || dt.Rows == null)
            {
                throw new BusinessException("获取销售对账信息：存储过程P_HH_GetDlyMemo报错", -1);
            }
            if (dt.Rows.Count == 0)
            {
                return resunlt;
            }

            // Every document number is collected so detail rows can be fetched in batched calls
            // rather than one call per document.
            List<string> orderNoList = new List<string>();
            foreach (DataRow item in dt.Rows)
            {
                orderNoList.Add(item["number"].ToString());
            }

            DataTable orderDetailDatas = Get_p_hh_AllQueryPage(db, model, orderNoList);

            QCTWLZSaleAccountModel row;
            List<QCTWLZSaleAccountModel> list = new List<QCTWLZSaleAccountModel>();
            decimal currentSaleTotalMoney = 0m;

            Dictionary<string, string> dicBillTypeName = GetBillTypeName(db);
            foreach (DataRow dr in dt.Rows)
            {
                // DataTable.Select matches detail rows by vchcode and only the first match is
                // used. Documents with no detail row are skipped, so they neither appear in the
                // list nor add to currentMoney.
                var orderDetailDataList = orderDetailDatas.Select($"vchcode='{dr["vchcode"]}'");
                if (orderDetailDataList == null || orderDetailDataList.Length == 0)
                {
                    continue;
                }

                DataRow orderDetailDataRow = orderDetailDataList[0];

                decimal noCompleteTotal = dr["cetotal"].ToDecimalIfNull(0).ToKeepDecimalPlaces(2);
                currentSaleTotalMoney += noCompleteTotal;
                row = new QCTWLZSaleAccountModel();
                row.BillCode = dr["number"].ToString();     //单据编号
                row.NoCompleteTotal = noCompleteTotal;       //未关闭金额
                // The sale amount is detail Total minus YFTotal; for example, 1000 and 200 give
                // 800.
                row.TotalMoney = orderDetailDataRow["Total"].ToDecimalIfNull(0) - orderDetailDataRow["YFTotal"].ToDecimalIfNull(0); //已完成交易:销售金额
                row.BillDate = (string.IsNullOrEmpty(dr["date"].ToString()) ? "" : dr["date"].ToString().ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
                row.JSState = "";
                row.billTypeId = dr["vchtype"].ToString();
                // Codes missing from the dictionary are shown as 其它.
                row.billType = dicBillTypeName.ContainsKey(dr["vchtype"].ToString()) ? dicBillTypeName[dr["vchtype"].ToString()] : "其它";
                list.Add(row);
            }

            #region 分页
            // total, pageCount and currentMoney cover every matched document, but list holds only
            // the requested page. With pageIndex 2 and pageSize 20, items 20 to 39 are kept.
            resunlt.total = list.Count;
            resunlt.pageCount = pageHelper.getPageCount(resunlt.total, resunlt.pageSize);//总页数
            resunlt.list = list.Skip((resunlt.pageIndex - 1) * resunlt.pageSize).Take(resunlt.pageSize).ToList();
            #endregion

            resunlt.currentMoney = currentSaleTotalMoney;

            return resunlt;
        }

        /// <summary>
        /// 获取所有单据详情数据
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="model">查询参数</param>
        /// <param name="orderNoList">订单编号列表</param>
        /// <returns></returns>
        public virtual DataTable Get_p_hh_AllQueryPage(IDataBase db, WLZQueryParam model, List<string> orderNoList)
        {
            DataTable orderDetailDatas = null;
            // Fewer than 25 numbers are sent in a single call whose table is copied; 25 or more
            // are split into batches of 25.
            if (orderNoList.Count < 25)
            {
                orderDetailDatas = Exec_p_hh_AllQuery(db, model, orderNoList).Copy();
            }
            else
            {
                int dataCount = orderNoList.Count;
                int pageIndex = 1;
                int pageSize = 25;
                // With 60 numbers the batches hold 25, 25 and 10. After the third batch pageIndex
                // is 4, and 3*25=75 is not below 60, so the loop stops. Exactly 25 numbers give
                // one batch.
                do
                {
                    List<string> pageSKUs = orderNoList.Skip((pageIndex - 1) * pageSize).Take(pageSize)?.ToList();
                    if (pageSKUs == null || pageSKUs.Count == 0)
                    {
                        break;
                    }

                    DataTable pageOrderDetailDatas = Exec_p_hh_AllQuery(db, model, pageSKUs);
                    if (pageOrderDetailDatas == null || pageOrderDetailDatas.Rows == null)
                    {
                        throw new BusinessException("获取销售对账信息：存储过程p_hh_AllQuery报错", -1);
                    }

                    if (orderDetailDatas == null)
                    {
                        // The first batch creates an empty table, and Merge adds the columns and
                        // rows of each batch, so the result is the union of all batches.
                        orderDetailDatas = new DataTable();
                    }
                    orderDetailDatas.Merge(pageOrderDetailDatas);

                    pageIndex++;
                } while ((pageIndex - 1) * pageSize < dataCount);
            }
            return orderDetailDatas;
        }
        /// <summary>
        /// 获取所有单据详情数据
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="model">查询参数</param>
        /// <param name="orderNoList">订单编号列表</param>
        /// <returns></returns>
        public virtual DataTable Exec_p_hh_AllQuery(IDataBase db, WLZQueryParam model, List<string> orderNoList)
        {
            string StartDate= model.startTime.ToDateTimeIfNullOrEmpty().ToString("yyyy-MM-dd");
            string EndDate = model.endTime.ToDateTimeIfNullOrEmpty().ToString("yyyy-MM-dd");
            // ndx_cond keeps draft 2 documents among the listed numbers, and detail_cond limits
            // rows to the unit and date range. Single quotes in btypeId are doubled so the id
            // stays inside its literal.
            string ndx_cond = $" AND a.draft = 2 AND a.Number in ({orderNoList.ToJoinSqlString()})";
            string detail_cond = $" AND BtypeID = '{model.btypeId?.Replace("'", "''")}' AND Date BETWEEN '{StartDate}' AND '{EndDate}'";

            db.AddInParam("cmode", 2);
            db.AddInParam("lpower", 1);
            db.AddInParam("ndx_cond", ndx_cond);
            db.AddInParam("detail_cond", detail_cond);
            db.AddInParam("operatorid", "00000");

            // The named parameters above are passed to p_hh_AllQuery. A null table raises
            // BusinessException, so callers receive a non-null table.
            DataTable orderDetailDatas = db.GetDataTableByProc("p_hh_AllQuery");
            if (orderDetailDatas == null || orderDetailDatas.Rows == null)
            {
                throw new BusinessException("获取销售对账信息：存储过程p_hh_AllQuery报错", -1);
            }
            return orderDetailDatas;
        }

        /// <summary>
        /// 获取往来账期初期末余额
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public virtual DataTable GetQM(IDataBase db, WLZQueryParam model)
        {
            // The btype id is concatenated into the call with its quotes doubled. When model or
            // its btypeId is null, nothing is placed between the quotes; GetWLZListAll calls it
            // this way and treats each returned row as one unit.
            string strSQL = "exec RALDALIN_p_hh_GetBTypeIni2 '00000','%','" + model?.btypeId?.Replace("'", "''") + "','','00000'";
            System.Data.DataTable yszkTable = db.GetDataTable(strSQL);
            return yszkTable;
        }

        /// <summary>
        /// 获取往来账列表，根据用户
        /// </summary>
        /// <param name="model">查询参数</param>
        /// <returns>往来账数据</returns>
        protected override BTypeWLZApiPageResult<BTypeWLZModel> GetWLZListByUser(IDataBase db,BTypeWLZQueryParam model)
        {
            // These defaults, page 1 and size 50, are what a null model or a search with no
            // matching units gets back.
            var result = new BTypeWLZApiPageResult<BTypeWLZModel>()
            {
                list = null,
                pageCount = 0,
                pageIndex = 1,
                pageSize = 50,
                total = 0
            };
            if (model == null)
            {
                return result;
            }

            var saveSaleAccountList = new List<BTypeWLZModel>();
            #region 查询往来单位

            // WHERE 1=1 lets each optional filter be appended with "and". Name and code are bound
            // as %value% LIKE parameters.
            string strSql = @"select 
                                    btypeid as BtypeId,
                                    busercode as userCode,
                                    bfullname as userName
                                from btype where 1=1 ";
            //用户名称，根据名称进行模糊匹配
            if (!string.IsNullOrWhiteSpace(model.userName))
            {
                strSql += " and bfullname like @FullName ";
                db.AddInParam("FullName", $"%{model.userName}%");
            }
            //用户编码，根据编码进行模糊匹配 格式 Q0005
            if (!string.IsNullOrWhiteSpace(model.userCode))
            {
                strSql += " and busercode like @UserCode ";
                db.AddInParam("UserCode", $"%{model.userCode}%");
            }
            if (!string.IsNullOrWhiteSpace(model.bTypeIds))
            {
                // Each id from the comma-separated bTypeIds is bound as its own parameter; an
                // empty list yields in(NULL), which matches no row.
                string bTypeIds = AddInParamList(db, "BTypeId", model.bTypeIds.ToStringList(','));
                strSql += $" and btypeid in({bTypeIds}) ";
            }

            DataTable dt = db.GetDataTable(strSql);
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return result;
            }
            foreach (DataRow item in dt.Rows)
            {
                string btypeId = item["BtypeId"].ToStringIfNull("");
                // Rows with a blank id are skipped and do not count toward total.
                if (!string.IsNullOrWhiteSpace(btypeId))
                {
                    var paramModel = new WLZQueryParam
                    {
                        btypeId = btypeId,
                        startTime = model.startDate,
                        endTime = model.endDate
                    };
                    // GetList returns all of the unit's rows for the requested dates. Its list is
                    // read back as List<QCTWLZModel>, and yszkList stays null if that cast fails.
                    var res = GetList(db, paramModel);
                    List<QCTWLZModel> yszkList = null;
                    if (res != null && res.list != null)
                    {
                        yszkList = res.list as List<QCTWLZModel>;
                    }

                    // amountReceivable starts as the sum of YSJE over those rows, and balance is
                    // the sum of their WLYE.
                    var saleAccountModel = new BTypeWLZModel
                    {
                        userCode = item["userCode"].ToStringIfNull(""),
                        userName = item["userName"].ToStringIfNull(""),
                        amountReceivable = (yszkList == null ? 0 : yszkList.Sum(i => i.YSJE)),//期初余额
                        amountsPayable = 0,
                        balance = (yszkList == null ? 0 : yszkList.Sum(i => i.WLYE))
                    };
                    DataTable yszkTable = GetQM(db, paramModel);
                    // Only when GetQM returns exactly one row are amountReceivable replaced by
                    // ARTotal and amountsPayable set from APTotal; otherwise the ledger sum and 0
                    // are kept.
                    if (yszkTable != null && yszkTable.Rows.Count == 1)
                    {
                        var yszkRow = yszkTable.Rows[0];
                        saleAccountModel.amountReceivable = yszkRow["ARTotal"].ToDecimalIfNull(0);//期初余额
                        saleAccountModel.amountsPayable = yszkRow["APTotal"].ToDecimalIfNull(0);
                    }
                    saveSaleAccountList.Add(saleAccountModel);
                }
            }
            result.pageIndex = model.pageIndex;
            result.pageSize = model.pageSize;
            // The grand totals are taken over all units before the list is cut down to one page.
            result.arTotal = saveSaleAccountList.Sum(i => i.amountReceivable);
            result.apTotal = saveSaleAccountList.Sum(i => i.amountsPayable);
            result.balanceTotal = saveSaleAccountList.Sum(i => i.balance);
            result.total = saveSaleAccountList.Count;
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            result.list = saveSaleAccountList.Skip((result.pageIndex - 1) * result.pageSize).Take(result.pageSize).ToList();
            return result;
            #endregion
        }

        /// <summary>
        /// 获取往来账列表，不区分用户
        /// </summary>
        /// <param name="model">查询参数</param> 
        /// <returns>往来账数据</returns>
        protected override BTypeWLZApiPageResult<BTypeWLZModel> GetWLZListAll(IDataBase db,BTypeWLZQueryParam model)
        {
            var result = new BTypeWLZApiPageResult<BTypeWLZModel>()
            {
                list = null,
                pageCount = 0,
                pageIndex = 1,
                pageSize = 50,
                total = 0
            };
            if (model == null)
            {
                return result;
            }

            var saveSaleAccountList = new List<BTypeWLZModel>();

            //查询往来单位销售对账信息
            #region 查询往来单位

            DataTable dt = GetQM(db,null);
            // Each GetQM row is one unit, and its ArTotal and APTotal columns are used directly as
            // the amounts.
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return result;
            }


            foreach (DataRow item in dt.Rows)
            {
                string btypeId = item["Btypeid"].ToStringIfNull("");
                var paramModel = new WLZQueryParam
                {
                    btypeId = btypeId,
                    startTime = model.startDate,
                    endTime = model.endDate
                };
                var res = GetList(db, paramModel);
                List<QCTWLZModel> yszkList = null;
                if (res != null && res.list != null)
                {
                    yszkList = res.list as List<QCTWLZModel>;
                }

                var saleAccountModel = new BTypeWLZModel
                {
                    erpBTypeId = btypeId,
                    amountReceivable = item["ArTotal"].ToDecimalIfNull(0),
                    amountsPayable = item["APTotal"].ToDecimalIfNull(0),
                    balance = (yszkList == null ? 0 : yszkList.Sum(i => i.WLYE))
                };
                saveSaleAccountList.Add(saleAccountModel);
            }
            result.pageIndex = model.pageIndex;
            result.pageSize = model.pageSize;
            result.arTotal = saveSaleAccountList.Sum(i => i.amountReceivable);
            result.apTotal = saveSaleAccountList.Sum(i => i.amountsPayable);
            result.balanceTotal = saveSaleAccountList.Sum(i => i.balance);
            result.total = saveSaleAccountList.Count;
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            result.list = saveSaleAccountList.Skip((result.pageIndex - 1) * result.pageSize).Take(result.pageSize).ToList();
            // Codes and names are looked up only for ids on the current page, so the btype query
            // has at most pageSize parameters.
            var btypeIdList = result.list.Select(i => i.erpBTypeId).Distinct().ToList();

            string sqlBtype = @"select 
                                    btypeid as BtypeID,
                                    busercode as BUserCode,
                                    bfullname as BFullName 
                                from btype 
                                where btypeid in (" + AddInParamList(db, "BTypeId", btypeIdList) + @");";

            var btypeList = db.GetDataTable(sqlBtype).ToEntitiyList<BtypeInfo>();

            // If the lookup finds nothing, the page is returned with ids and amounts but without
            // user code or name.
            if (btypeList == null || !btypeList.Any())
            {
                return result;
            }


            // The return inside the lambda skips only that entry, leaving its code and name unset.
            result.list.ForEach(i =>
            {
                var btypeInfo = btypeList.Find(j => j.BtypeID == i.erpBTypeId);
                if (btypeInfo == null)
                {
                    return;
                }

                i.userCode = btypeInfo.BUserCode;
                i.userName = btypeInfo.BFullName;
            });

            return result;
            #endregion
        }
        /// <summary>
        /// 为IN列表逐项添加参数，返回参数占位符列表
        /// </summary>
        private static string AddInParamList(IDataBase db, string prefix, IEnumerable<string> values)
        {
            // For prefix BTypeId and values a and b, this binds BTypeId0 and BTypeId1 and returns
            // "@BTypeId0,@BTypeId1". With no values it returns NULL, so IN (NULL) matches no rows.
            var names = new List<string>();
            int index = 0;
            foreach (string value in values)
            {
                db.AddInParam(prefix + index, value);
                names.Add("@" + prefix + index);
                index++;
            }
            return names.Count == 0 ? "NULL" : string.Join(",", names);
        }

        /// <summary>
        /// 获取单据名称字典
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <returns>单据名称字典，格式Dictionary[单据类型,单据名称]</returns>
        private Dictionary<string, string> GetBillTypeName(IDataBase db)
        {
            DataTable dt = db.GetDataTable("select distinct vchtype,vname from Vchtype ");
            // The inherited BillTypeName is used when the query yields no rows. Because distinct
            // applies to the (vchtype, vname) pair, a vchtype with two names makes Add throw
            // ArgumentException.
            Dictionary<string, string> newDic = BillTypeName;
            if (dt != null && dt.Rows != null && dt.Rows.Count > 0)
            {
                newDic = new Dictionary<string, string>();
                foreach (DataRow dr in dt.Rows)
                {
                    newDic.Add(dr["vchtype"].ToString(), dr["vname"].ToString());
                }
            }
            return newDic;
        }
    }
}

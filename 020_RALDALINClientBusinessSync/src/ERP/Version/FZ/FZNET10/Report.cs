/*
 * Runs paged report queries and builds financial report views from stored-procedure results, all
 * through one shared IDataBase whose input parameters are added just before each procedure call.
 * The list-style reports parse comma-separated id filters into table-valued parameters, run one
 * procedure, and read the list, a totals row and a total count from fixed table positions. The
 * balance-sheet and income/expense readers flatten account rows into ReportAtypeBaseTree items
 * whose levels follow from their id lengths or a level column. getChildList then nests those items
 * under parents by id prefix and depth. The dashboard methods look up a few fixed account ids in
 * those flat lists and combine the values into summary figures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10
{
    /// <summary>
    /// Overrides the IReport members for this ERP variant. The class keeps no state between calls,
    /// so every result comes from the db, cfg and param passed into that call.
    /// </summary>
    public class Report : IReport
    {
        /// <summary>
        /// 默认类型ID
        /// </summary>
        protected const string DEFALUT_STYPEID = "00001";

        /// <summary>
        /// 商品销量统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ReportGetProductAnalysisPageResult GetProductAnalysis(IDataBase db, RaldalinConfig cfg, ReportGetProductAnalysisParam param)
        {
            #region 参数构建
            // Both lists start empty, so the table-valued parameters are added even when no filter
            // is given and the procedure always receives them.
            var ecCusIdParams = new List<EcIdParam>();
            var ecSkuIdParams = new List<EcIdParam>();

            if (!string.IsNullOrWhiteSpace(param.ecCusIds))
            {
                // Blank entries are dropped and duplicates removed before wrapping, so an input
                // such as "a, ,a,b" yields ecId rows a and b.
                ecCusIdParams = param.ecCusIds.ToStringList(',')
                        .Where(i => !string.IsNullOrWhiteSpace(i))
                        .Distinct()
                        .Select(i => new EcIdParam { ecId = i })
                        .ToList();
            }

            if (!string.IsNullOrWhiteSpace(param.ecSkuIds))
            {
                ecSkuIdParams = param.ecSkuIds.ToStringList(',')
                        .Where(i => !string.IsNullOrWhiteSpace(i))
                        .Distinct()
                        .Select(i => new EcIdParam { ecId = i })
                        .ToList();
            }

            var clsCusIdMap = new Dictionary<string, string>();
            var clsSkuIdMap = new Dictionary<string, string>();

            // Each map key is the property read from the source item and each value is the
            // table-parameter column it fills. GetEmpSalesPerformanceList shows this clearly by
            // mapping EcShopEmployeeID to ecId.
            clsCusIdMap["ecId"] = "ecId";
            clsSkuIdMap["ecId"] = "ecId";

            // The table-parameter names are passed as strings, so they must match what
            // Raldalin_Report_GetProductAnalysis expects.
            RaldalinTableParamHelper.addRaldalinParamTable(db, ecCusIdParams, clsCusIdMap, "RaldalinTableParam_EcCusId");
            RaldalinTableParamHelper.addRaldalinParamTable(db, ecSkuIdParams, clsSkuIdMap, "RaldalinTableParam_EcSkuId");
            #endregion

            // ToEnum is given 审核单 as its fallback, and the enum member's name is sent as the bill
            // type string.
            db.AddInParam("billType", param.billType.ToEnum(ReportGetAnalysisBillType.审核单).ToString());
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("sortType", param.sortType);
            db.AddInParam("byEcSkuIdsSort", param.byEcSkuIdsSort);
            db.AddInParam("isHideZero", param.isHideZero);

            // The procedure's result layout is fixed: table 0 holds the page rows, table 1 has one
            // row of column totals and table 2 holds the total row count in its first cell.
            var ds = db.GetDataSetByProc("Raldalin_Report_GetProductAnalysis");

            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) return null;

            var res = new ReportGetProductAnalysisPageResult();

            res.list = ds.Tables[0].ToEntitiyList<ReportGetProductAnalysisResult>();
            // The count is read through its string form. Tables 1 and 2 are indexed directly, so
            // the procedure must return at least three tables and a row in each.
            res.total = ds.Tables[2].Rows[0][0].ToString().ToInt32IfNull();
            res.pageIndex = param.pageIndex;
            res.pageSize = param.pageSize;
            // The page count comes from the total count and the requested page size, not from the
            // number of rows on this page.
            res.pageCount = pageHelper.getPageCount(res.total, res.pageSize);

            // Every summary figure comes from the first row of table 1, read by column name.
            res.salesNumTotal = ds.Tables[1].Rows[0]["skuSalesNum"].ToDecimalIfNull();
            res.billNumTotal = ds.Tables[1].Rows[0]["skuBillNum"].ToInt32IfNull();
            res.salesAmountTotal = ds.Tables[1].Rows[0]["skuSalesTotal"].ToDecimalIfNull();
            res.salesAmountTaxedTotal = ds.Tables[1].Rows[0]["skuSalesTaxedTotal"].ToDecimalIfNull();
            res.grossProfitTotal = ds.Tables[1].Rows[0]["grossProfit"].ToDecimalIfNull();

            return res;
        }

        /// <summary>
        /// 员工销售绩效查询
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ReportGetEmpSalesPerformanceListPageResult GetEmpSalesPerformanceList(IDataBase db, RaldalinConfig cfg, ReportGetEmpSalesPerformanceListParam param)
        {
            // The three id lists identify employees in different ways, and all three are passed to
            // one lookup.
            var erpEmpIdList = param.erpEmpIds.ToStringList(',');
            var erpEmpNoList = param.erpEmpNos.ToStringList(',');
            var ecEmpIdList = param.ecEmpIds.ToStringList(',');

            // The lookup returns EtypeInfo items that carry both the ERP employee id and the shop
            // employee id. They fill the employee table parameter below.
            var erpEmpInfo = new Config().GetEmployeeListForReport(db, cfg, erpEmpIdList, erpEmpNoList, ecEmpIdList);

            var ecCusIdParams = new List<EcIdParam>();

            // Each requested shop employee id missing from the lookup result is added as an
            // EtypeInfo with only EcShopEmployeeID set. For example, ecEmpIds "a,b" with only a
            // found adds an item for b, so b is still sent to the procedure.
            if (ecEmpIdList != null && ecEmpIdList.Count > 0)
            {
                ecEmpIdList.ForEach(i =>
                {
                    if (erpEmpInfo.Find(j => j.EcShopEmployeeID == i) == null)
                    {
                        erpEmpInfo.Add(new EtypeInfo() { EcShopEmployeeID = i });
                    }
                });
            }

            if (!string.IsNullOrWhiteSpace(param.ecCusIds))
            {
                ecCusIdParams = param.ecCusIds.ToStringList(',')
                        .Where(i => !string.IsNullOrWhiteSpace(i))
                        .Distinct()
                        .Select(i => new EcIdParam { ecId = i })
                        .ToList();
            }

            #region 参数构建
            var clsEmpIdMap = new Dictionary<string, string>();
            var clsCusIdMap = new Dictionary<string, string>();

            // Each employee row carries two columns: ecId comes from EcShopEmployeeID and
            // erpTypeId from EtypeID. Placeholder items therefore have no ERP id.
            clsEmpIdMap["EcShopEmployeeID"] = "ecId";
            clsEmpIdMap["EtypeID"] = "erpTypeId";
            clsCusIdMap["ecId"] = "ecId";

            RaldalinTableParamHelper.addRaldalinParamTable(db, erpEmpInfo, clsEmpIdMap, "RaldalinTableParam_EcEmpInfo");
            RaldalinTableParamHelper.addRaldalinParamTable(db, ecCusIdParams, clsCusIdMap, "RaldalinTableParam_EcCusId");
            #endregion

            db.AddInParam("billType", param.billType.ToEnum(ReportGetAnalysisBillType.审核单).ToString());
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("sortType", param.sortType);
            db.AddInParam("isHideZero", param.isHideZero);

            var ds = db.GetDataSetByProc("Raldalin_Report_GetEmpSalesPerformanceList");

            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) return null;

            var res = new ReportGetEmpSalesPerformanceListPageResult();

            // The table layout matches GetProductAnalysis, with the totals row using emp-prefixed
            // column names.
            res.list = ds.Tables[0].ToEntitiyList<ReportGetEmpSalesPerformanceListResult>();
            res.total = ds.Tables[2].Rows[0][0].ToString().ToInt32IfNull();
            res.pageIndex = param.pageIndex;
            res.pageSize = param.pageSize;
            res.pageCount = pageHelper.getPageCount(res.total, res.pageSize);

            res.salesNumTotal = ds.Tables[1].Rows[0]["empSalesNum"].ToDecimalIfNull();
            res.billNumTotal = ds.Tables[1].Rows[0]["empBillNum"].ToInt32IfNull();
            res.salesAmountTotal = ds.Tables[1].Rows[0]["empSalesTotal"].ToDecimalIfNull();
            res.salesAmountTaxedTotal = ds.Tables[1].Rows[0]["empSalesTaxedTotal"].ToDecimalIfNull();
            res.grossProfitTotal = ds.Tables[1].Rows[0]["grossProfit"].ToDecimalIfNull();

            return res;
        }

        /// <summary>
        /// 客户往来分析
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ReportGetCustomerBizInfoListPageResult GetCustomerBizInfoList(IDataBase db, RaldalinConfig cfg, ReportGetCustomerBizInfoListParam param)
        {
            #region 参数构建
            var ecCusIdParams = new List<EcIdParam>();

            if (!string.IsNullOrWhiteSpace(param.ecCusIds))
            {
                ecCusIdParams = param.ecCusIds.ToStringList(',')
                        .Where(i => !string.IsNullOrWhiteSpace(i))
                        .Distinct()
                        .Select(i => new EcIdParam { ecId = i })
                        .ToList();
            }

            var clsCusIdMap = new Dictionary<string, string>();

            clsCusIdMap["ecId"] = "ecId";

            RaldalinTableParamHelper.addRaldalinParamTable(db, ecCusIdParams, clsCusIdMap, "RaldalinTableParam_EcCusId");
            #endregion

            db.AddInParam("billType", param.billType.ToEnum(ReportGetAnalysisBillType.审核单).ToString());
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("sortType", param.sortType);
            // byEcCusIdsSort is passed only to this customer report, in the same place that
            // GetProductAnalysis passes byEcSkuIdsSort.
            db.AddInParam("byEcCusIdsSort", param.byEcCusIdsSort);
            db.AddInParam("isHideZero", param.isHideZero);


            var ds = db.GetDataSetByProc("Raldalin_Report_GetCustomerBizInfoList");

            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) return null;

            var res = new ReportGetCustomerBizInfoListPageResult();

            // Table 0 holds the list and table 2 the count; table 1 holds the one row of totals
            // read below.
            res.list = ds.Tables[0].ToEntitiyList<ReportGetCustomerBizInfoListResult>();
            res.total = ds.Tables[2].Rows[0][0].ToString().ToInt32IfNull();
            res.pageIndex = param.pageIndex;
            res.pageSize = param.pageSize;
            res.pageCount = pageHelper.getPageCount(res.total, res.pageSize);

            #region 统计
            res.salesNumTotal = ds.Tables[1].Rows[0]["cusSalesNum"].ToDecimalIfNull();
            res.billNumTotal = ds.Tables[1].Rows[0]["cusBillNum"].ToInt32IfNull();
            res.salesAmountTotal = ds.Tables[1].Rows[0]["cusSalesTotal"].ToDecimalIfNull();
            res.salesAmountTaxedTotal = ds.Tables[1].Rows[0]["cusSalesTaxedTotal"].ToDecimalIfNull();
            res.grossProfitTotal = ds.Tables[1].Rows[0]["grossProfit"].ToDecimalIfNull();
            // The current-month and past-month figures and arTotal come from the same totals row
            // as the sales totals.
            res.currentMonthBillNumTotal = ds.Tables[1].Rows[0]["currentMonthBillNum"].ToDecimalIfNull();
            res.currentMonthBillAmountTotal = ds.Tables[1].Rows[0]["currentMonthBillTotal"].ToDecimalIfNull();
            res.pastMonthBillNumTotal = ds.Tables[1].Rows[0]["pastMonthBillNum"].ToDecimalIfNull();
            res.pastMonthBillAmountTotal = ds.Tables[1].Rows[0]["pastMonthBillTotal"].ToDecimalIfNull();
            res.arTotal = ds.Tables[1].Rows[0]["arTotal"].ToDecimalIfNull();
            #endregion

            return res;
        }

        /// <summary>
        /// 查询客户欠款预警记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ApiPageResult<ReportGetCustomerBizWarningPayListResult> GetCustomerBizWarningPayList(IDataBase db, RaldalinConfig cfg, ReportGetCustomerBizWarningPayListParam param)
        {
            #region 参数构建
            var ecCusIdParams = new List<EcIdParam>();

            if (!string.IsNullOrWhiteSpace(param.ecCusIds))
            {
                ecCusIdParams = param.ecCusIds.ToStringList(',')
                        .Where(i => !string.IsNullOrWhiteSpace(i))
                        .Distinct()
                        .Select(i => new EcIdParam { ecId = i })
                        .ToList();
            }

            var clsCusIdMap = new Dictionary<string, string>();

            clsCusIdMap["ecId"] = "ecId";

            RaldalinTableParamHelper.addRaldalinParamTable(db, ecCusIdParams, clsCusIdMap, "RaldalinTableParam_EcCusId");
            #endregion

            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            // The period is always the whole current calendar year, whatever the caller asks for.
            // The end day is the day before the next January 1, which is December 31.
            var now = DateTime.Now;
            var thisYearFirstDay = new DateTime(now.Year, 1, 1);
            var thisYearLastDay = new DateTime(now.Year + 1, 1, 1).AddDays(-1);
            db.AddInParam("startTime", thisYearFirstDay.ToString("yyyy-MM-dd"));
            db.AddInParam("endTime", thisYearLastDay.ToString("yyyy-MM-dd"));

            string orderBy;
            // The orderBy value is turned into an SQL ordering fragment. The two 欠款金额 cases sort
            // by cusOweTotal, and the fallback value 客户编码正序, or any other value, sorts by cusId
            // ascending.
            switch (param.orderBy.ToEnum(ECustomerBizWarningPayOrderBy.客户编码正序))
            {
                case ECustomerBizWarningPayOrderBy.欠款金额正序:
                    orderBy = "cusOweTotal asc";
                    break;
                case ECustomerBizWarningPayOrderBy.欠款金额倒序:
                    orderBy = "cusOweTotal desc";
                    break;
                default:
                    orderBy = "cusId asc";
                    break;
            }
            db.AddInParam("sortType", orderBy);

            var ds = db.GetDataSetByProc("Raldalin_Report_GetCustomerBizWarningPayList");

            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) return null;

            // This procedure returns only two tables: table 0 holds the page rows and table 1 the
            // total count.
            var res = new ApiPageResult<ReportGetCustomerBizWarningPayListResult>
            {
                pageIndex = param.pageIndex,
                pageSize = param.pageSize,
                list = ds.Tables[0].ToEntitiyList<ReportGetCustomerBizWarningPayListResult>(),
                total = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(),
            };

            res.pageCount = pageHelper.getPageCount(res.total, res.pageSize);

            return res;
        }

        /// <summary>
        /// 查询往来分析统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ReportGetBtypeAnalysisByEmpResult GetBtypeAnalysisByEmp(IDataBase db, RaldalinConfig cfg, ReportGetBtypeAnalysisByEmpParam param)
        {
            // The customer ids are turned into a single ERP id value by GetErpBtypeIdList and
            // passed as a plain parameter, not as a table-valued one.
            var erpBtypeIds = GetErpBtypeIdList(db, cfg, null, null, param.ecCusIds, "", true);

            db.AddInParam("erpEtypeId", ""); //ERP员工ID  ""时看全部员工
            db.AddInParam("erpBtypeIds", erpBtypeIds);
            db.AddInParam("shopId", cfg.shopID);  //ec店铺ID
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);

            // Unlike the other reports, this one does not check the table count before indexing
            // tables 0 to 2.
            DataSet ds = db.GetDataSetByProc("Raldalin_Report_GetBtypeAnalysisByEmp");
            if (ds == null || ds.Tables == null)
            {
                return null;
            }

            // Table 0 fills the head fields of the result through ToEntity.
            ReportGetBtypeAnalysisByEmpResult result = ds.Tables[0].ToEntity<ReportGetBtypeAnalysisByEmpResult>();

            DataTable tbHeadtitleList = ds.Tables[1];
            // The totals are set only when table 1 has rows; otherwise they keep whatever value
            // ToEntity gave them. DataTable.Compute sums each column across all rows and returns
            // an object, which is kept as a string.
            if (tbHeadtitleList.Rows.Count > 0)
            {
                result.arTotal = tbHeadtitleList.Compute("sum(ArTotal)", "").ToString();
                result.apTotal = tbHeadtitleList.Compute("sum(ApTotal)", "").ToString();
                result.yrTotal = "0"; //FZ没有预收款
                result.ypTotal = "0"; //FZ没有预付款
                // The balance total is the sum of the KArTotal column.
                result.balanceTotal = tbHeadtitleList.Compute("sum(KArTotal)", "").ToString();
            }

            // Table 2 supplies the per-item statistics list.
            result.statistics = ds.Tables[2].ToEntitiyList<ReportGetBtypeAnalysisItem>();
            return result;
        }

        /// <summary>
        /// 查询经营情况
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ReportGetBusinessStatusResult GetBusinessStatus(IDataBase db, RaldalinConfig cfg, ReportGetBusinessStatus param)
        {
            // Only the time range is passed, so the three counts are not narrowed by shop.
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);

            var ds = db.GetDataSetByProc("Raldalin_Report_GetBusinessStatus");

            // Exactly three tables are required, and each one contributes only its first cell: the
            // customer count, the bill count and the bill total.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 3) return null;

            #region 收入和支出
            var now = DateTime.Now;
            // The income/expense figures ignore param and always cover the current calendar month.
            // A missing result is replaced by an empty list, so the sums below come out as 0.
            var list = _GetInOutSheet(db
                , cfg
                , 0
                , 0
                , new DateTime(now.Year, now.Month, 1), new DateTime(now.Year, now.Month, 1).AddMonths(1).AddDays(-1)) ?? new List<ReportAtypeBaseTree>();

            // Only entries whose id is exactly 00003 or 00004 are summed; their child ids, which
            // also start with those prefixes, are left out. months holds the period amount and
            // total the balance, as mapped in _GetInOutSheet.
            var incomeMonth = list.Where(i => i.atypeId.Equals("00003")).Sum(i => i.months);  //收入本月
            var outlayMonth = list.Where(i => i.atypeId.Equals("00004")).Sum(i => i.months);  //支出本月

            var incomeTotal = list.Where(i => i.atypeId.Equals("00003")).Sum(i => i.total);  //收入总计
            var outlayTotal = list.Where(i => i.atypeId.Equals("00004")).Sum(i => i.total);  //支出总计
            #endregion

            return new ReportGetBusinessStatusResult
            {
                buyCustomerCount = ds.Tables[0].Rows[0][0].ToInt32IfNull(),
                billCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(),
                billTotal = ds.Tables[2].Rows[0][0].ToDecimalIfNull(),

                incomeMonth = incomeMonth, //收入本月
                incomeTotal = incomeTotal,  //收入总计

                outlayMonth = outlayMonth, //支出本月
                outlayTotal = outlayTotal  //支出总计
            };
        }

        /// <summary>
        /// 查询资产分布信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ReportGetAssetDistributionResult GetAssetDistribution(IDataBase db, RaldalinConfig cfg, ReportGetAssetDistribution param)
        {
            // The level is 0 and showZero is 1, so no levels are trimmed and zero rows are kept.
            // The dates from param override the default current-month range only when they parse.
            var list = _GetBalanceSheet(db
                , cfg
                , 0
                , 1
                , param.startTime.ToDateTimeIfNullOrEmpty()
                , param.endTime.ToDateTimeIfNullOrEmpty());

            // The cash figure is what remains of total assets after stock and receivables. For
            // example, a total of 1000, stock of 300 and receivables of 200 give a cashDeposit of
            // 500.
            var stockAmount = _getStockAmount(list);
            var ARTotal = _getARTotal(list);
            var cashDeposit = _getTotalAssets(list) - stockAmount - ARTotal;

            return new ReportGetAssetDistributionResult
            {
                stockAmount = stockAmount,
                ARTotal = ARTotal,
                cashDeposit = cashDeposit
            };
        }

        /// <summary>
        /// Returns 0 for a null or empty list. GetImportantAsset labels the same id as 库存总值.
        /// </summary>
        private decimal _getStockAmount(List<ReportAtypeBaseTree> list)
        {
            decimal total = 0;
            if (list == null || !list.Any())
            {
                return total;
            }

            // Only the stock id is summed here. Where never yields null, so the ?? only returns 0 in form;
            // an empty match already sums to 0.
            total = list.Where(
                i => i.atypeId == "0000100001"
            )?.Sum(
                i => i.total
            ) ?? 0;

            return total;
        }

        /// <summary>
        /// Find takes the first entry with the id, so any later duplicate is ignored.
        /// GetImportantAsset labels this id as 客户欠款.
        /// </summary>
        private decimal _getARTotal(List<ReportAtypeBaseTree> list)
        {
            decimal total = 0;
            if (list == null || !list.Any())
            {
                return total;
            }

            total = list.Find(
                i => i.atypeId == "0000100005"
            )?.total ?? 0;

            return total;
        }

        /// <summary>
        /// This reads the entry whose id equals DEFALUT_STYPEID. The same constant is also sent as
        /// the BranchId parameter elsewhere in this class.
        /// </summary>
        private decimal _getTotalAssets(List<ReportAtypeBaseTree> list)
        {
            decimal total = 0;
            if (list == null || !list.Any())
            {
                return total;
            }

            total = list.Find(
                i => i.atypeId == DEFALUT_STYPEID
            )?.total ?? 0;

            return total;
        }

        /// <summary>
        /// 查询资产负债表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override List<ReportGetBalanceSheetResult> GetBalanceSheet(IDataBase db, RaldalinConfig cfg, ReportGetBalanceSheet param)
        {
            // No date range is given, so the balance sheet covers the current month.
            var list = _GetBalanceSheet(db, cfg, param.level, param.showZero);

            if (list == null || !list.Any())
            {
                return null;
            }

            // Level-1 items become the roots, and getChildList fills in their descendants
            // recursively from the same flat list.
            var tree = list.Where(i => i.level == 1).ToList(); //构建树形结构

            tree.ForEach(i =>
            {
                i.children = getChildList(list, i);
            });

            // Copy converts the ReportAtypeBaseTree roots into the result type.
            return tree.Copy<List<ReportGetBalanceSheetResult>>();
        }

        /// <summary>
        /// Flattens a two-sided balance-sheet table into one list. Each row carries a left entry
        /// (the L columns) and a right entry (the R columns), so one row can yield two items.
        /// </summary>
        private List<ReportAtypeBaseTree> _GetBalanceSheet(IDataBase db, RaldalinConfig cfg, int level, int showZero, DateTime? start = null, DateTime? end = null)
        {
            var now = DateTime.Now;

            // When no dates are given, the range runs from the first day of the current month to
            // the day before the first of the next month, which is that month's last day.
            DateTime startDate = new DateTime(now.Year, now.Month, 1);
            DateTime endDate = new DateTime(now.Year, now.Month, 1).AddMonths(1).AddDays(-1);

            if (start.HasValue)
            {
                startDate = start.Value;
            }
            if (end.HasValue)
            {
                endDate = end.Value;
            }

            db.AddInParam("showZero", showZero);
            db.AddInParam("startTime", startDate.ToString("yyyy-MM-dd"));
            db.AddInParam("endTime", endDate.ToString("yyyy-MM-dd"));
            // Only showZero and the dates are sent; level filtering is done here in code after the
            // rows are read.
            var resDT = db.GetDataTableByProc("Raldalin_Report_GetBalanceSheet");

            if (resDT == null || resDT.Rows == null || resDT.Rows.Count == 0) return null;

            var resList = new List<ReportAtypeBaseTree>();

            foreach (DataRow dr in resDT.Rows)
            {
                if (dr != null)
                {
                    var typeIdL = dr["TypeIdL"].ToString();
                    // The level is the id length divided by 5. For example, 00001 is level 1 and
                    // 0000100001 is level 2, which is what getChildList relies on. An empty id
                    // gets level 0 and is removed later.
                    resList.Add(new ReportAtypeBaseTree
                    {
                        name = dr["FullNameL"].ToString().Trim(),
                        level = string.IsNullOrWhiteSpace(typeIdL) ? 0 : typeIdL.Length / 5,
                        atypeId = typeIdL,
                        total = dr["TotalL"].ToDecimalIfNull()
                    });
                }
            }

            // The right-hand entries go into a second pass, so every left entry comes before every
            // right entry in the list. Only the left names are trimmed.
            foreach (DataRow dr in resDT.Rows)
            {
                if (dr != null)
                {
                    var typeIdR = dr["TypeIdR"].ToString();
                    resList.Add(new ReportAtypeBaseTree
                    {
                        name = dr["FullNameR"].ToString(),
                        level = string.IsNullOrWhiteSpace(typeIdR) ? 0 : typeIdR.Length / 5,
                        atypeId = typeIdR,
                        total = dr["TotalR"].ToDecimalIfNull()
                    });
                }
            }

            // Rows whose left or right side is blank leave items with empty ids, and those are
            // removed here.
            resList.RemoveAll(i => string.IsNullOrWhiteSpace(i.atypeId));

            // When showZero is 0, items with a zero total are dropped. A parent can stay in the
            // list even if all of its children were dropped.
            if (showZero == 0)
            {
                resList = resList.Where(i => i.total != 0).ToList();
            }

            // A level of 0 or less keeps every depth; a positive level keeps items at that depth
            // or shallower.
            if (level > 0)
            {
                resList = resList.Where(i => i.level <= level).ToList();
            }

            return resList;
        }

        /// <summary>
        /// Finds the direct children of parent by recursion: items whose id starts with the
        /// parent's id and whose level is exactly one more. Returns null for a null parent or an
        /// empty list, and an empty list for a leaf.
        /// </summary>
        private List<ReportAtypeBaseTree> getChildList(List<ReportAtypeBaseTree> list, ReportAtypeBaseTree parent)
        {
            if (parent == null || list == null || !list.Any())
            {
                return null;
            }

            // A child must also differ from the parent's id, so an item never becomes its own
            // child. For example, parent 00001 at level 1 gets 0000100001 at level 2 but not
            // 000010000100001.
            var resList = list.Where(i => i.atypeId.StartsWith(parent.atypeId) && i.level == parent.level + 1 && i.atypeId != parent.atypeId)?.ToList();

            if (resList != null && resList.Any())
            {
                // Each child's children are filled the same way, so the whole subtree is built
                // before this call returns.
                resList.ForEach(i =>
                {
                    i.children = getChildList(list, i);
                });
            }

            return resList;
        }

        /// <summary>
        /// 查询收支统计表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override List<ReportGetIncomeStatementResult> GetIncomeStatement(IDataBase db, RaldalinConfig cfg, ReportGetIncomeStatement param)
        {
            // A null result becomes an empty list, so the root totals below fall back to 0 and the
            // roots get no children.
            var list = _GetInOutSheet(
                db
                , cfg
                , 0
                , 1
                , param.startTime.ToDateTimeIfNullOrEmpty()
                , param.endTime.ToDateTimeIfNullOrEmpty()) ?? new List<ReportAtypeBaseTree>();

            // Zero entries are removed before the root totals are read, so a root whose own entry
            // is zero reports 0 either way.
            if (param.showZero == 0)
            {
                list.RemoveAll(i => i.total == 0);
            }

            var tree = new List<ReportAtypeBaseTree>(); //构建树形结构

            // The roots are always built from the fixed ids 00003 and 00004, even when the list
            // lacks them; only their totals come from the data.
            var incomeTotal = list.Find(i => i.atypeId.Equals("00003"))?.total ?? 0; //收入总计
            var outlayTotal = list.Find(i => i.atypeId.Equals("00004"))?.total ?? 0; //支出总计

            tree.Add(new ReportAtypeBaseTree
            {
                atypeId = "00003",
                level = 1,
                name = "收入类",
                total = incomeTotal
            });

            tree.Add(new ReportAtypeBaseTree
            {
                atypeId = "00004",
                level = 1,
                name = "支出类",
                total = outlayTotal
            });

            // The level trim runs after the root totals are read, so it changes which children
            // appear but not the root totals.
            if (param.level > 0)
            {
                list.RemoveAll(i => i.level > param.level);
            }

            // The roots are level 1, so their direct children must have level 2 as read from the
            // leveal column.
            tree.ForEach(i =>
            {
                i.children = getChildList(list, i);
            });

            return tree.Copy<List<ReportGetIncomeStatementResult>>();
        }

        /// <summary>
        /// Reads account rows from FZGetAtypeInfo with fixed mode, parent, period, branch, operator
        /// and layer values, defaulting to the current month like _GetBalanceSheet.
        /// </summary>
        private List<ReportAtypeBaseTree> _GetInOutSheet(IDataBase db, RaldalinConfig cfg, int level, int showZero, DateTime? start = null, DateTime? end = null)
        {
            var now = DateTime.Now;

            DateTime startDate = new DateTime(now.Year, now.Month, 1);
            DateTime endDate = new DateTime(now.Year, now.Month, 1).AddMonths(1).AddDays(-1);

            if (start.HasValue)
            {
                startDate = start.Value;
            }
            if (end.HasValue)
            {
                endDate = end.Value;
            }


            db.AddInParam("cMode", "S");
            db.AddInParam("szParId", "00000");
            db.AddInParam("szPeriod", "1");
            db.AddInParam("StartDate", startDate.ToString("yyyy-MM-dd"));
            db.AddInParam("EndDate", endDate.ToString("yyyy-MM-dd"));
            db.AddInParam("BranchId", DEFALUT_STYPEID);
            db.AddInParam("OperatorId", "00000");
            db.AddInParam("DisplayLayer", 0);
            var resDT = db.GetDataTableByProc("FZGetAtypeInfo");

            if (resDT == null || resDT.Rows == null || resDT.Rows.Count == 0) return null;

            var resList = new List<ReportAtypeBaseTree>();

            foreach (DataRow dr in resDT.Rows)
            {
                if (dr != null)
                {
                    var atypeid = dr["atypeid"].ToString();
                    // Unlike the balance sheet, the level comes from the leveal column rather than
                    // the id length. The total column becomes months (the period amount) and yue
                    // becomes total.
                    resList.Add(new ReportAtypeBaseTree
                    {
                        name = dr["fullname"].ToString().Trim(),
                        level = dr["leveal"].ToInt32IfNull(),
                        atypeId = dr["atypeid"].ToString(),
                        months = dr["total"].ToDecimalIfNull(),
                        total = dr["yue"].ToDecimalIfNull()
                    });
                }
            }

            // Only ids under the 00003 or 00004 prefixes are kept, together with the roots
            // themselves. Because && binds tighter than ||, an item is removed when its id is
            // blank or when it has neither prefix.
            resList.RemoveAll(i => string.IsNullOrWhiteSpace(i.atypeId) || i.atypeId.StartsWith("00003") == false && i.atypeId.StartsWith("00004") == false);

            return resList;
        }

        /// <summary>
        /// 查询经营报表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ReportGetBusinessReportResult GetBusinessReport(IDataBase db, RaldalinConfig cfg, ReportGetBusinessReport param)
        {
            // Only the time range is sent, so the dataset is not narrowed by shop.
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);

            // Eight tables are read by position: table 0 holds per-item business totals and tables
            // 1 to 7 hold the purchase and sales bill lists. The count check only guards against
            // an empty set.
            var ds = db.GetDataSetByProc("Raldalin_Report_GetBusinessReport");

            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) return null;

            // Every section object is created up front, so each one is non-null even when its
            // figures stay at 0.
            var res = new ReportGetBusinessReportResult()
            {
                BusinessBoard = new BusinessBoard(),
                BuyStatistic = new BuyStatistic(),
                SaleStatistic = new SaleStatistic(),
                StockStatistic = new StockStatistic(),
                MoneyStatistic = new MoneyStatistic()
            };

            // The helpers add their own parameters and run their own procedures after this dataset
            // has already been read.
            var balance = _GetBalanceSheet(db, cfg, 0, 0, param.startTime.ToDateTimeIfNullOrEmpty(), param.endTime.ToDateTimeIfNullOrEmpty());
            var emplYjTotal = _GetEmployeeYJTotal(db, param.startTime, param.endTime);

            var btYwTjList = ds.Tables[0].ToEntitiyList<BtypeYWTJ>();

            #region 经营看板------------------------------------------------------

            // Each board figure is a column sum over all rows of table 0.
            res.BusinessBoard.SaleIncome = btYwTjList.Sum(i => i.Total);
            res.BusinessBoard.SaleCost = btYwTjList.Sum(i => i.CostTotal);
            res.BusinessBoard.GrossProfit = btYwTjList.Sum(i => i.Profittotal);
            res.BusinessBoard.OtherIncome = btYwTjList.Sum(i => i.OtherTotal);
            res.BusinessBoard.OtherCost = btYwTjList.Sum(i => i.ExpenseTotal);
            // Net profit is sales plus other income minus sales cost minus other cost. For
            // example, 1000 + 50 - 600 - 30 gives 420.
            res.BusinessBoard.NetProfit = res.BusinessBoard.SaleIncome + res.BusinessBoard.OtherIncome - res.BusinessBoard.SaleCost - res.BusinessBoard.OtherCost;
            res.BusinessBoard.ReturneMoney = emplYjTotal?.Total ?? 0;

            // A zero sales income gives a rate of 0 instead of a division error. Sales of 1000
            // with a gross profit of 400 give 0.4, kept to 4 places.
            res.BusinessBoard.GrossProfitRate = res.BusinessBoard.SaleIncome == 0 ? 0 : (res.BusinessBoard.GrossProfit / res.BusinessBoard.SaleIncome).ToKeepDecimalPlaces(4); //毛利率

            // The ratio divides the total of the 00002 entry, named indebtedTotal here, by the
            // DEFALUT_STYPEID entry total. A missing balance sheet or a zero asset total gives 0.
            decimal assetTotal = balance?.Find(i => i.atypeId == DEFALUT_STYPEID)?.total ?? 0;
            decimal indebtedTotal = balance?.Find(i => i.atypeId == "00002")?.total ?? 0;
            res.BusinessBoard.AssetLiabilityRatio = assetTotal == 0 ? 0 : (indebtedTotal / assetTotal).ToKeepDecimalPlaces(4); //负债率

            #endregion

            #region 采购统计------------------------------------------------------

            //采购订单
            var buyOrderList = ds.Tables[1].ToEntitiyList<OrderInfo>();

            //采购入库
            var buyInStorageList = ds.Tables[2].ToEntitiyList<OrderInfo>();

            //采购退货
            var buyReturnList = ds.Tables[3].ToEntitiyList<OrderInfo>();

            // Purchase orders sum compTotal, while the inbound and return lists below sum Total.
            res.BuyStatistic.BuyOrder = new CountAndMoney
            {
                Count = buyOrderList?.Count() ?? 0,
                Total = buyOrderList?.Sum(i => i.compTotal) ?? 0
            };
            res.BuyStatistic.BuyInStorage = new CountAndMoney
            {
                Count = buyInStorageList?.Count() ?? 0,
                Total = buyInStorageList?.Sum(i => i.Total) ?? 0
            };
            res.BuyStatistic.BuyReturn = new CountAndMoney
            {
                Count = buyReturnList?.Count() ?? 0,
                Total = buyReturnList?.Sum(i => i.Total) ?? 0
            };
            // Purchase swaps are always reported as zero count and zero amount.
            res.BuyStatistic.BuySwap = new CountAndMoney
            {
                Count = 0,
                Total = 0
            };

            #endregion------------------------------------------------------

            #region 销售统计------------------------------------------------------
            //销售订单
            var SaleOrderList = ds.Tables[4].ToEntitiyList<OrderInfo>();

            //销售出库
            var SaleOutStorageList = ds.Tables[5].ToEntitiyList<OrderInfo>();

            //销售退货
            var SaleReturnList = ds.Tables[6].ToEntitiyList<OrderInfo>();

            //销售换货
            var SaleSwapList = ds.Tables[7].ToEntitiyList<OrderInfo>();

            // Sales orders likewise sum compTotal, while outbound, return and swap sum Total. Each
            // count is the number of bill rows in its table.
            res.SaleStatistic.SaleOrder = new CountAndMoney
            {
                Count = SaleOrderList?.Count ?? 0,
                Total = SaleOrderList?.Sum(i => i.compTotal) ?? 0
            };
            res.SaleStatistic.SaleOutStorage = new CountAndMoney
            {
                Count = SaleOutStorageList?.Count ?? 0,
                Total = SaleOutStorageList?.Sum(i => i.Total) ?? 0
            };
            res.SaleStatistic.SaleReturn = new CountAndMoney
            {
                Count = SaleReturnList?.Count ?? 0,
                Total = SaleReturnList?.Sum(i => i.Total) ?? 0
            };
            res.SaleStatistic.SaleSwap = new CountAndMoney
            {
                Count = SaleSwapList?.Count ?? 0,
                Total = SaleSwapList?.Sum(i => i.Total) ?? 0
            };
            #endregion

            #region 库存统计------------------------------------------------------

            res.StockStatistic.InStorage = new CountAndMoney();
            res.StockStatistic.OutStorage = new CountAndMoney();

            //获取出入库统计
            var InOutStockTable = _GetInOutStockList(db, param.startTime, param.endTime);

            // The stock counts take the InQty and OutQty quantities, not bill counts.
            res.StockStatistic.InStorage.Count = InOutStockTable.InQty;
            res.StockStatistic.InStorage.Total = InOutStockTable.InTotal;

            res.StockStatistic.OutStorage.Count = InOutStockTable.OutQty;
            res.StockStatistic.OutStorage.Total = InOutStockTable.OutTotal;

            #endregion

            #region 资金统计------------------------------------------------------

            // The receive and pay totals come from the Debittotal and Lendtotal fields of the
            // CashReprot object.
            var CashReprot = _GetCashReprot(db, param.startTime, param.endTime);

            res.MoneyStatistic.ReceiveTotal = CashReprot.Debittotal;
            res.MoneyStatistic.PayTotal = CashReprot.Lendtotal;
            // Other income and expense repeat the board figures from table 0.
            res.MoneyStatistic.OtherIncome = res.BusinessBoard.OtherIncome;
            res.MoneyStatistic.OtherExpend = res.BusinessBoard.OtherCost;

            #endregion

            return res;
        }

        /// <summary>
        /// Reads in/out stock totals through RALDALIN_FZGetAllJXC across all products and
        /// warehouses for the branch in DEFALUT_STYPEID. An empty result gives an object with every
        /// field at 0.
        /// </summary>
        private InOutStockTable _GetInOutStockList(IDataBase db, string startTime, string endTime)
        {
            var now = DateTime.Now;

            // The first and last days of the current year are given to ToDateTimeIfNullOrEmpty as
            // fallbacks for empty start and end strings.
            var firstDay = new DateTime(now.Year, 1, 1); //当年第一天日期
            var lastDay = new DateTime(now.Year, 12, 31);

            db.AddInParam("BranchId", DEFALUT_STYPEID);
            db.AddInParam("PtypeId", "");
            db.AddInParam("KtypeId", "");
            db.AddInParam("DateBegin", startTime.ToDateTimeIfNullOrEmpty(firstDay).ToString("yyyy-MM-dd"));
            db.AddInParam("DateEnd", endTime.ToDateTimeIfNullOrEmpty(lastDay).ToString("yyyy-MM-dd"));
            db.AddInParam("DisplayMode", 0);
            db.AddInParam("OperatorId", "00000");
            db.AddInParam("ContainWayQty", 0);
            db.AddInParam("PriceMode", "");
            db.AddInParam("OnlyCheckChange", 1);

            var ds = db.GetDataSetByProc("RALDALIN_FZGetAllJXC");

            //"入库数量", "入库金额", "出库数量", "出库金额", "期初原值", "期初库存", "最后更新时间"
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) return new InOutStockTable();

            // Only the first row of table 2 is used, so the procedure must return at least three
            // tables when it returns any.
            var res = ds.Tables[2].ToEntity<InOutStockTable>();

            // Only the four in/out fields are copied, so QMQty and QMTotal always come back as 0.
            return new InOutStockTable
            {
                InQty = res.InQty,
                InTotal = res.InTotal,
                OutQty = res.OutQty,
                OutTotal = res.OutTotal
            };
        }

        private CashReprot _GetCashReprot(IDataBase db, string startTime, string endTime)
        {
            return new CashReprot();
        }

        private OtherInOut _GetOtherInOut(IDataBase db, string startTime, string endTime, int CMode)
        {
            return new OtherInOut();
        }

        /// <summary>
        /// Sums the BackTotal column of QueryEmployeeSale across all employees. When there are no
        /// rows, Total stays 0 and List stays null.
        /// </summary>
        private EmployeeYJTotal _GetEmployeeYJTotal(IDataBase db, string startTime, string endTime)
        {
            var res = new EmployeeYJTotal();

            var now = DateTime.Now;

            var firstDay = new DateTime(now.Year, 1, 1); //当年第一天日期
            var lastDay = new DateTime(now.Year, 12, 31);

            // An empty Etypeid and pricetypeid are sent, and the branch is DEFALUT_STYPEID. The
            // dates fall back to the current calendar year like _GetInOutStockList.
            db.AddInParam("Etypeid", "");
            db.AddInParam("szStartDate", startTime.ToDateTimeIfNullOrEmpty(firstDay).ToString("yyyy-MM-dd"));
            db.AddInParam("szEndDate", endTime.ToDateTimeIfNullOrEmpty(lastDay).ToString("yyyy-MM-dd"));
            db.AddInParam("branchid", DEFALUT_STYPEID);
            db.AddInParam("OperatorId", "00000");
            db.AddInParam("pricetypeid", "");

            var tb = db.GetDataTableByProc("QueryEmployeeSale");

            if (tb == null || tb.Rows == null || tb.Rows.Count == 0) return res;

            res.List = tb.ToEntitiyList<EmployeeYJ>();

            // This total becomes ReturneMoney on the business board.
            res.Total = res.List.Sum(i => i.BackTotal);

            return res;
        }

        /// <summary>
        /// Row shape for the purchase and sales bill tables 1 to 7 of the business report.
        /// </summary>
        private class OrderInfo
        {
            public string Number { get; set; } //订单编号
            public long VchCode { get; set; } //单据号
            public int VchType { get; set; } //单据类型
            public decimal Total { get; set; } //总额
            public decimal ordTotal { get; set; } //订单总额
            public decimal compTotal { get; set; }
        }

        /// <summary>
        /// Row shape for table 2 of RALDALIN_FZGetAllJXC.
        /// </summary>
        private class InOutStockTable
        {
            public decimal InQty { get; set; }
            public decimal InTotal { get; set; }
            public decimal OutQty { get; set; }
            public decimal OutTotal { get; set; }
            public decimal QMQty { get; set; }
            public decimal QMTotal { get; set; }
        }

        private class CashReprot
        {
            public decimal IniTotal { get; set; } //期初金额
            public decimal Debittotal { get; set; } //借方
            public decimal Lendtotal { get; set; } // 贷方
            public decimal Total { get; set; } // 金额
        }

        private class OtherInOut
        {
            public decimal total { get; set; }
            public decimal taxtotal { get; set; }
            public decimal tax_total { get; set; }

        }

        /// <summary>
        /// One employee row from QueryEmployeeSale; only BackTotal feeds into totals.
        /// </summary>
        private class EmployeeYJ
        {
            public string ETypeID { get; set; }
            public decimal BackTotal { get; set; }
        }

        private class EmployeeYJTotal
        {
            public decimal Total { get; set; }
            public List<EmployeeYJ> List { get; set; }
        }

        /// <summary>
        /// Row shape for table 0 of the business report, where each column is summed into a board
        /// figure.
        /// </summary>
        private class BtypeYWTJ
        {
            public string Btypeid { get; set; }
            public decimal Total { get; set; } //销售额
            public decimal CostTotal { get; set; } //销售成本
            public decimal Profittotal { get; set; } //毛利
            public decimal OtherTotal { get; set; } //其他收入
            public decimal ExpenseTotal { get; set; } //其他成本
        }

        /// <summary>
        /// 核心重要资产
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override ReportGetImportantAssetResult GetImportantAsset(IDataBase db, RaldalinConfig cfg)
        {
            // A null or empty balance sheet returns this result with every figure at its default.
            var res = new ReportGetImportantAssetResult();

            // No date range is given, so the current month is used, and rows with a zero total are
            // dropped.
            var balance = _GetBalanceSheet(db, cfg, 0, 0);

            if (balance == null || !balance.Any())
            {
                return res;
            }

            // The cash balance is the sum of the two ids that GetMoneyDistribution reads as 库存现金
            // and 银行存款.
            res.moneyBalance = balance.Where(  //资金余额
                i => i.atypeId == "0000100003" || i.atypeId == "0000100004"
            )?.Sum(
                i => i.total
            ) ?? 0;

            // Each figure takes the first entry with its id, or 0 when the entry is missing, which
            // includes entries dropped for a zero total.
            res.stockBalance = balance.Find(i => i.atypeId == "0000100001")?.total ?? 0; //库存总值
            res.customerOwe = balance.Find(i => i.atypeId == "0000100005")?.total ?? 0; //客户欠款
            res.supplierOwe = balance.Find(i => i.atypeId == "0000200001")?.total ?? 0; //供应商欠款

            return res;
        }

        /// <summary>
        /// 查询资金分布
        /// </summary>
        /// <returns></returns>
        public override ReportGetMoneyDistributionResult GetMoneyDistribution(IDataBase db, RaldalinConfig cfg)
        {
            // Same current-month balance sheet as GetImportantAsset, read for its two cash-related
            // entries.
            var res = new ReportGetMoneyDistributionResult();

            var balance = _GetBalanceSheet(db, cfg, 0, 0);

            if (balance == null || !balance.Any())
            {
                return res;
            }

            // These two ids are the ones GetImportantAsset adds together into moneyBalance.
            res.stockCach = balance.Find(i => i.atypeId == "0000100003")?.total ?? 0; //库存现金
            res.bankDeposit = balance.Find(i => i.atypeId == "0000100004")?.total ?? 0; //银行存款

            return res;
        }
    }
}

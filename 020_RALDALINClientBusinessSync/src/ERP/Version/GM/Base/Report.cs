/*
 * Builds the report results for one shop from ERP data. Most public overrides load their inputs
 * into the parameter list of the shared IDataBase, run one named stored procedure and map the
 * returned DataSet tables by position onto result models. Shop-side employee and customer
 * identifiers are first turned into ERP type ids through the Config employee lookups or
 * GetErpBtypeId, and comma-separated id lists are sent as table parameters. Financial reports
 * share a private balance-sheet loader whose flat account rows are read by fixed account id or
 * nested into a tree by id prefix and level. Private P_XIWA helpers run further procedures with
 * fixed filters and then clear the parameter list, so a report can call them after its own
 * procedure on the same db.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.LANMENEX.Report;
using ReportGetEmpSalesPerformanceResult = RALDALIN.Client.Model.LANMENEX.Report.ReportGetEmpSalesPerformanceResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.Base {
    /// <summary>
    /// Implements the report members of IReport as overrides. It declares no fields, so each call
    /// works only through the db and cfg it is given; parameters added to db stay there until a
    /// procedure runs or ClearParam is called.
    /// </summary>
    public class Report : IReport {
        /// <summary>
        /// Customer analysis for one ERP customer: a header row, receivable and pre-total figures,
        /// and a statistics series grouped by statisticsType.
        /// </summary>
        public override ReportGetBtypeAnalysisResult GetBtypeAnalysis(IDataBase db, RaldalinConfig cfg, ReportGetBtypeAnalysisParam param) {
            // Resolves the ERP customer type id from whichever ERP or shop customer identifiers
            // were given. Unlike GetProductCategoryAnalysis, an empty result is not rejected here
            // and goes to the procedure as it is.
            var erpBtypeId = GetErpBtypeId(db, cfg, param.erpCustomerId, param.erpCustomerNo, param.ecCustomerId, "");
            // showStatistics is read as an integer, 0 when it is null or empty; "12" becomes 12.
            var showStatisticsCount = param.showStatistics.ToInt32IfNullOrEmpty(0);

            db.AddInParam("erpBtypeId", erpBtypeId);
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("dateStart", param.startTime);
            db.AddInParam("dateEnd", param.endTime);
            db.AddInParam("showStatistics", showStatisticsCount);
            // The "month" default applies only when statisticsType is null; an empty string is
            // passed through unchanged.
            db.AddInParam("statisticsType", param.statisticsType ?? "month");

            DataSet dataSet = db.GetDataSetByProc("Raldalin_Report_GetBtypeAnalysis");
            // The mapping below reads tables by position (header, totals, statistics), so any
            // count other than exactly three is treated as no result.
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count != 3) {
                return null;
            }

            var report = dataSet.Tables[0].ToEntity<ReportGetBtypeAnalysisResult>();
            DataTable table = dataSet.Tables[1];
            // When the totals table has no rows, the total fields keep whatever the ToEntity
            // mapping of table 0 put into them.
            if (table.Rows.Count > 0) {
                // Only the receivable comes from ArTotal; apTotal, yrTotal and ypTotal are fixed
                // at "0", and balanceTotal is taken from the PreTotal column.
                report.arTotal = table.Rows[0]["ArTotal"].ToString();
                report.apTotal = "0";
                report.yrTotal = "0";
                report.ypTotal = "0";
                report.balanceTotal = table.Rows[0]["PreTotal"].ToString();
            }

            report.statistics = dataSet.Tables[2].ToEntitiyList<ReportGetBtypeAnalysisstatisticsResult>();
            return report;
        }

        /// <summary>
        /// Paged product sales analysis, optionally limited to given shop customer ids and SKU ids,
        /// with overall sums returned next to the page.
        /// </summary>
        public override ReportGetProductAnalysisPageResult GetProductAnalysis(IDataBase db, RaldalinConfig cfg, ReportGetProductAnalysisParam param) {
            List<EcIdParam> ecCusIds = new List<EcIdParam>();
            List<EcIdParam> ecSkuIds = new List<EcIdParam>();
            // Each comma list is split, blanks are dropped and duplicates removed, so "a,,b,a"
            // gives two EcIdParam entries, a and b. With no input the list stays empty but is
            // still handed to the table-parameter helper below.
            if (!string.IsNullOrWhiteSpace(param.ecCusIds))
                ecCusIds = param.ecCusIds.ToStringList(',').Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().Select(i => new EcIdParam { ecId = i }).ToList();
            if (!string.IsNullOrWhiteSpace(param.ecSkuIds))
                ecSkuIds = param.ecSkuIds.ToStringList(',').Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().Select(i => new EcIdParam { ecId = i }).ToList();


            // Keys are property names read from each EcIdParam and values are the names used for
            // the table parameter; both lists map their single ecId property the same way.
            Dictionary<string, string> properties = new Dictionary<string, string>();
            Dictionary<string, string> titleproperties = new Dictionary<string, string>();
            properties["ecId"] = "ecId";
            titleproperties["ecId"] = "ecId";
            // The two lists go to different table types, customer ids and SKU ids, so swapping the
            // type names would filter on the wrong id kind.
            RaldalinTableParamHelper.addRaldalinParamTable(db, ecCusIds, properties, "RaldalinTableParam_EcCusId");
            RaldalinTableParamHelper.addRaldalinParamTable(db, ecSkuIds, titleproperties, "RaldalinTableParam_EcSkuId");

            // billType is parsed with ToEnum, Qctsale being the default passed in, and is sent as
            // the enum member name, not its number.
            db.AddInParam("billType", param.billType.ToEnum(ReportGetAnalysisBillType.Qctsale).ToString());
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("sortType", param.sortType);
            db.AddInParam("byEcSkuIdsSort", param.byEcSkuIdsSort);
            db.AddInParam("isHideZero", param.isHideZero);


            DataSet dataSet = db.GetDataSetByProc("Raldalin_Report_GetProductAnalysis");
            // Only a missing DataSet or one with no tables is rejected here; the lines below read
            // tables 0, 1 and 2.
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0) {
                return null;
            }

            var pageResult = new ReportGetProductAnalysisPageResult();
            // Table 0 is the requested page, table 2 holds the total row count in its first cell,
            // and the first row of table 1 carries the summary sums.
            pageResult.list = dataSet.Tables[0].ToEntitiyList<ReportGetProductAnalysisResult>();
            pageResult.total = dataSet.Tables[2].Rows[0][0].ToString().ToInt32IfNull(0);
            pageResult.pageIndex = param.pageIndex;
            pageResult.pageSize = param.pageSize;
            // pageCount is derived by pageHelper from the total count and the requested page size.
            pageResult.pageCount = pageHelper.getPageCount(pageResult.total, pageResult.pageSize);

            // Each sum uses ToDecimalIfNull or ToInt32IfNull with 0, so a null column value shows
            // as 0; billNumTotal is read as an integer, the others as decimals.
            pageResult.salesNumTotal = dataSet.Tables[1].Rows[0]["skuSalesNum"].ToDecimalIfNull(0);
            pageResult.billNumTotal = dataSet.Tables[1].Rows[0]["skuBillNum"].ToInt32IfNull(0);
            pageResult.salesAmountTotal = dataSet.Tables[1].Rows[0]["skuSalesTotal"].ToDecimalIfNull(0);
            pageResult.salesAmountTaxedTotal = dataSet.Tables[1].Rows[0]["skuSalesTaxedTotal"].ToDecimalIfNull(0);
            pageResult.grossProfitTotal = dataSet.Tables[1].Rows[0]["grossProfit"].ToDecimalIfNull(0);

            return pageResult;
        }

        /// <summary>
        /// Product category breakdown for one customer, returned as a single unpaged list.
        /// </summary>
        public override ApiPageResult<ReportGetProductCategoryAnalysisResult> GetProductCategoryAnalysis(IDataBase db, RaldalinConfig cfg, ReportGetProductCategoryAnalysisParam param) {
            var erpBtypeId = GetErpBtypeId(db, cfg, param.erpCustomerId, param.erpCustomerNo, param.ecCustomerId, "");
            // A customer is required here: when no ERP customer id can be resolved the call fails
            // with CustomReportException instead of running the procedure.
            if (string.IsNullOrEmpty(erpBtypeId)) {
                throw new CustomReportException("无提供的客户信息，或者没有对应关系");
            }
            db.AddInParam("erpBtypeId", erpBtypeId);
            db.AddInParam("shopId", cfg.shopID);
            // parentCatgoryId is always sent empty.
            db.AddInParam("parentCatgoryId", "");
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            DataSet dataSet = db.GetDataSetByProc("Raldalin_Report_GetProductCategoryAnalysis");

            // All rows come back in one list, so total is the list size and pageCount is fixed at
            // 1; pageIndex and pageSize are not set.
            var pageResult = new ApiPageResult<ReportGetProductCategoryAnalysisResult>() {
                list = dataSet.Tables[0].ToEntitiyList<ReportGetProductCategoryAnalysisResult>()
            };
            pageResult.total = pageResult.list.Count;
            pageResult.pageCount = 1;

            return pageResult;
        }

        /// <summary>
        /// Paged commission list per employee. Each procedure row is enriched with the employee's
        /// number and name, the linked shop salesman and a separately queried settled amount.
        /// </summary>
        public override ApiPageResult<ReportGetEmpBrokerageResult> GetEmpBrokerageList(IDataBase db, RaldalinConfig cfg, ReportGetEmpBrokerageParam param) {
            if (param == null) {
                throw new CustomReportException("参数不能为空");
            }

            var erpConfig = new ERP.Version.GM.Base.Config();
            var etypeInfo = erpConfig.GetEmployeeForReport(db, cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, param.ecEmpNo);
            // The lookup has to succeed only when some identifier was given: a non-blank erpEmpId,
            // erpEmpNo or ecEmpNo, or an ecEmpId that parses to a non-zero integer. An ecEmpId of
            // "0" counts as absent, so with only that the report runs without an employee filter.
            if (!(string.IsNullOrWhiteSpace(param.erpEmpId) && string.IsNullOrWhiteSpace(param.erpEmpNo) && ((string.IsNullOrWhiteSpace(param.ecEmpId) || param.ecEmpId.ToInt32IfNullOrEmpty(0) == 0)) && string.IsNullOrWhiteSpace(param.ecEmpNo))) {
                if (etypeInfo == null || string.IsNullOrEmpty(etypeInfo.EtypeID)) {
                    throw new CustomReportException("未找到对应的职员信息，或者没有对应关系");
                }
            }

            // With no matched employee the procedure gets "00000" as ETypeID, the same value
            // passed as DTypeID below.
            string etypeID = etypeInfo == null || string.IsNullOrEmpty(etypeInfo.EtypeID) ? "00000" : etypeInfo.EtypeID;
            db.AddInParam("ENDDate", param.endTime);
            db.AddInParam("ETypeID", etypeID);
            // DTypeID is always "00000"; only the end date is sent, no start date.
            db.AddInParam("DTypeID", "00000");
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);

            DataSet dataSet = db.GetDataSetByProc("Raldalin_Report_GetEmpBrokerageList");
            var pageResult = new ApiPageResult<ReportGetEmpBrokerageResult>() { pageIndex = param.pageIndex, pageSize = param.pageSize };
            // The list is built only when the procedure returns at least two tables; otherwise
            // list stays unset and total keeps its default, and pageCount below is computed from
            // that.
            if (dataSet != null && dataSet.Tables.Count > 1) {
                var list = new List<ReportGetEmpBrokerageResult>();

                // Declared once and overwritten on every row by the settled-commission query.
                DataTable tablehb = null;  //已结

                var tableSource = dataSet.Tables[0];
                var totalRecord = 0;
                // SQL text for the settled commission of one employee: it sums CommTotal over rows
                // with IsSum = 0 in the date range, joined to the employee and commission project
                // tables, grouped by employee and department. {0} and {1} are the start and end
                // dates and {2} is the employee id.
                var sqlSettled = "SELECT dly.EtypeID,e.Department as DtypeID,SUM(CommTotal) as CommTotal ";
                sqlSettled += " FROM T_Inf_SaleCommission_Ndx_21211 ndx ";
                sqlSettled += " INNER JOIN T_Inf_SaleCommission_Dly_21211 dly ON ndx.Vchcode = dly.Vchcode ";
                sqlSettled += " INNER JOIN Employee e ON dly.EtypeID = e.TypeID";
                sqlSettled += " INNER JOIN T_Inf_SaleCommission_Project_21211 p ON dly.ProjectRec = p.Rec ";
                sqlSettled += " WHERE IsSum = 0 ";
                // The employee test is a prefix match, so {2} = "00001" also matches "0000100003";
                // the department test compares two constants and so is always true.
                sqlSettled += " AND(Date Between '{0}' and '{1}') AND('{2}' = '00000' or dly.EtypeID like '{2}%') AND('00000' = '00000' or e.Department like '00000%')";
                sqlSettled += " GROUP BY dly.EtypeID,e.Department";
                // Groups summing to zero are dropped and the rest are ordered by EtypeID, so the
                // first row read below is the lowest matching id with a non-zero sum.
                sqlSettled += " HAVING SUM(CommTotal) <> 0 ";
                sqlSettled += " ORDER BY dly.EtypeID";
                // Each procedure row triggers three further lookups: employee details, the shop
                // salesman relation and the settled-commission query.
                foreach (DataRow row in tableSource.Select()) {
                    var entity = new ReportGetEmpBrokerageResult();
                    entity.empId = row["EtypeID"].ToString();
                    // If no employee record is found, empNo and empName stay unset, and the
                    // relation lookup below is then called with that unset number.
                    var etypeInfoItem = erpConfig.GetEmployeeInfoByETypeID(db, entity.empId);
                    if (etypeInfoItem != null) {
                        entity.empNo = etypeInfoItem.EUserCode;
                        entity.empName = etypeInfoItem.EFullName;
                    }
                    // Asks for page 1 holding one record of relation type "1" for this employee
                    // number; only the first entry is used, and totalRecord is overwritten on
                    // every row.
                    var employeeSalesManList = erpConfig.GetRaldalinEmployeeSalesManRelations(db, entity.empNo, ErpName: "", RelationsType: "1",
                        cfg.shopID, pageCurrent: 1, 1, out totalRecord);
                    var employeeSalesMan = employeeSalesManList?.FirstOrDefault();
                    if (employeeSalesMan != null) {
                        entity.ecEmpId = employeeSalesMan.EcShopSalesManID.ToString();
                        entity.ecEmpNo = employeeSalesMan.EcShopSalesManNo;
                        entity.ecEmpName = employeeSalesMan.EcShopSalesManName;
                    }
                    // total comes from the procedure row; unbrokerage and teamTotal are set to
                    // empty strings.
                    entity.total = row["CommTotal"].ToString();
                    entity.unbrokerage = "";
                    // Single quotes are doubled before formatting, the SQL way to write a quote
                    // inside a literal, so O'B becomes O''B inside the quoted value.
                    tablehb = db.GetDataTable(sqlSettled.Format(param.startTime?.Replace("'", "''"), param.endTime?.Replace("'", "''"), entity.empId.Replace("'", "''")));
                    entity.brokerage = "";
                    // brokerage stays an empty string when no settled row comes back.
                    if (tablehb != null && tablehb.Rows.Count > 0) {
                        entity.brokerage = tablehb.Rows[0]["CommTotal"].ToString();
                    }

                    entity.teamTotal = "";
                    list.Add(entity);
                }
                pageResult.list = list;
                // The first cell of table 1 is the total employee count used for paging.
                pageResult.total = dataSet.Tables[1].Rows[0][0].ToInt32IfNull(0);

            }
            // Runs even when the procedure returned fewer than two tables, in which case it works
            // on the default total.
            pageResult.pageCount = pageHelper.getPageCount(pageResult.total, pageResult.pageSize);
            return pageResult;
        }

        /// <summary>
        /// Paged commission detail rows for exactly one employee: bill number, sales amount,
        /// commission, commission period and settlement date.
        /// </summary>
        public override ApiPageResult<ReportGetEmpBrokerageDetailResult> GetEmpBrokerageDetail(IDataBase db, RaldalinConfig cfg, ReportGetEmpBrokerageParam param) {
            if (param == null) {
                throw new CustomReportException("参数不能为空");
            }

            var erpConfig = new ERP.Version.GM.Base.Config();
            var etypeInfo = erpConfig.GetEmployeeForReport(db, cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, param.ecEmpNo);
            // Stricter than GetEmpBrokerageList: an employee must be found even when no identifier
            // was given, otherwise CustomReportException is thrown.
            if (etypeInfo == null || string.IsNullOrEmpty(etypeInfo.EtypeID)) {
                throw new CustomReportException("未找到对应的职员信息，或者没有对应关系");
            }

            string etypeID = etypeInfo.EtypeID;
            // This procedure also receives a start date, while the list report sends only ENDDate.
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("ENDDate", param.endTime);
            db.AddInParam("ETypeID", etypeID);
            db.AddInParam("DTypeID", "00000");
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);

            DataSet dataSet = db.GetDataSetByProc("Raldalin_Report_GetEmpBrokerageDetail");
            var pageResult = new ApiPageResult<ReportGetEmpBrokerageDetailResult>() { pageIndex = param.pageIndex, pageSize = param.pageSize };
            // As in the list report, rows are read only when at least two tables come back; table
            // 1 then supplies the total count.
            if (dataSet != null && dataSet.Tables.Count > 1) {
                var list = new List<ReportGetEmpBrokerageDetailResult>();

                var tableSource = dataSet.Tables[0];
                var totalRecord = 0;
                // empNo and empName come from the single resolved employee on every row, and the
                // relation lookup repeats with the same arguments for each row.
                foreach (DataRow row in tableSource.Select()) {
                    var entity = new ReportGetEmpBrokerageDetailResult();
                    entity.empId = row["EtypeID"].ToString();
                    entity.empNo = etypeInfo.EUserCode;
                    entity.empName = etypeInfo.EFullName;
                    var employeeSalesManList = erpConfig.GetRaldalinEmployeeSalesManRelations(db, entity.empNo, ErpName: "", RelationsType: "1",
                        cfg.shopID, pageCurrent: 1, 1, out totalRecord);
                    var employeeSalesMan = employeeSalesManList?.FirstOrDefault();
                    if (employeeSalesMan != null) {
                        entity.ecEmpId = employeeSalesMan.EcShopSalesManID.ToString();
                        entity.ecEmpNo = employeeSalesMan.EcShopSalesManNo;
                        entity.ecEmpName = employeeSalesMan.EcShopSalesManName;
                    }

                    entity.businessNo = row["UserCode"].ToString(); //业务票据
                    entity.salesAmount = row["Total"].ToString();   //业绩金额
                    entity.brokerage = row["CommTotal"].ToString();   //提成金额
                    entity.startTime = row["BeginDate"].ToString(); //佣金开始时间
                    entity.endTime = row["EndDate"].ToString();   //佣金结束时间
                    entity.settleTime = row["Date"].ToString();   //结算日期
                    list.Add(entity);
                }
                pageResult.list = list;
                pageResult.total = dataSet.Tables[1].Rows[0][0].ToInt32IfNull(0);

            }
            pageResult.pageCount = pageHelper.getPageCount(pageResult.total, pageResult.pageSize);
            return pageResult;
        }

        /// <summary>
        /// Paged sales performance per employee, optionally limited to given employees and shop
        /// customers, with overall sums beside the page.
        /// </summary>
        public override ReportGetEmpSalesPerformanceListPageResult GetEmpSalesPerformanceList(IDataBase db, RaldalinConfig cfg, ReportGetEmpSalesPerformanceListParam param) {
            var erpEmpIds = param.erpEmpIds.ToStringList(',');
            var erpEmpNos = param.erpEmpNos.ToStringList(',');
            var ecEmpIds = param.ecEmpIds.ToStringList(',');
            // Looks up ERP employees matching any of the three id lists; the result is a list of
            // EtypeInfo that the next step may extend.
            var ereEmpInfo = new Config().GetEmployeeListForReport(db, cfg, erpEmpIds, erpEmpNos, ecEmpIds);
            List<EcIdParam> ecCusIds = new List<EcIdParam>();

            // Every requested shop employee id with no match gets a placeholder carrying only
            // EcShopEmployeeID, so it still reaches the procedure. Find also prevents duplicates:
            // with ids "5,5" and no match, the first "5" adds a placeholder and the second finds
            // it.
            if (ecEmpIds != null && ecEmpIds.Count > 0) {
                ecEmpIds.ForEach(i => {
                    if (ereEmpInfo.Find(j => j.EcShopEmployeeID == i) == null) {
                        ereEmpInfo.Add(new EtypeInfo { EcShopEmployeeID = i });
                    }
                });
            }

            if (!string.IsNullOrWhiteSpace(param.ecCusIds))
                ecCusIds = param.ecCusIds.ToStringList(',').Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().Select(i => new EcIdParam { ecId = i }).ToList();

            // EcShopEmployeeID is sent as ecId and EtypeID as erpTypeId; placeholder rows have no
            // EtypeID, so that column carries their default value.
            Dictionary<string, string> properties = new Dictionary<string, string>();
            Dictionary<string, string> cusproperties = new Dictionary<string, string>();
            properties["EcShopEmployeeID"] = "ecId";
            properties["EtypeID"] = "erpTypeId";
            cusproperties["ecId"] = "ecId";
            RaldalinTableParamHelper.addRaldalinParamTable(db, ereEmpInfo, properties, "RaldalinTableParam_EcEmpInfo");
            // Customer ids use the same split, trim and distinct rule as the other reports and go
            // in a separate table type.
            RaldalinTableParamHelper.addRaldalinParamTable(db, ecCusIds, cusproperties, "RaldalinTableParam_EcCusId");

            db.AddInParam("billType", param.billType.ToEnum(ReportGetAnalysisBillType.Qctsale).ToString());
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            // sortType is passed through unchecked; the trailing comment lists the values the
            // procedure is written for.
            db.AddInParam("sortType", param.sortType);//"empSalesNum asc,empSalesNum desc,empBillNum asc,empBillNum desc,empSalesTotal asc,empSalesTotal desc"
            db.AddInParam("isHideZero", param.isHideZero);


            DataSet dataSet = db.GetDataSetByProc("Raldalin_Report_GetEmpSalesPerformanceList");
            // Only a missing DataSet or an empty table set is rejected; the layout read below
            // needs tables 0 to 2.
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0) {
                return null;
            }

            var pageResult = new ReportGetEmpSalesPerformanceListPageResult();
            // Same layout as GetProductAnalysis: page rows in table 0, count in table 2, sums in
            // the first row of table 1, here under emp-prefixed columns.
            pageResult.list = dataSet.Tables[0].ToEntitiyList<ReportGetEmpSalesPerformanceListResult>();
            pageResult.total = dataSet.Tables[2].Rows[0][0].ToString().ToInt32IfNull(0);
            pageResult.pageIndex = param.pageIndex;
            pageResult.pageSize = param.pageSize;
            pageResult.pageCount = pageHelper.getPageCount(pageResult.total, pageResult.pageSize);
            pageResult.salesNumTotal = dataSet.Tables[1].Rows[0]["empSalesNum"].ToDecimalIfNull(0);
            pageResult.billNumTotal = dataSet.Tables[1].Rows[0]["empBillNum"].ToInt32IfNull(0);
            pageResult.salesAmountTotal = dataSet.Tables[1].Rows[0]["empSalesTotal"].ToDecimalIfNull(0);
            pageResult.salesAmountTaxedTotal = dataSet.Tables[1].Rows[0]["empSalesTaxedTotal"].ToDecimalIfNull(0);
            pageResult.grossProfitTotal = dataSet.Tables[1].Rows[0]["grossProfit"].ToDecimalIfNull(0);
            return pageResult;
        }

        /// <summary>
        /// Sales performance of one employee or of everyone: online and offline totals and
        /// quantities, customer counts, money collected and per-date series.
        /// </summary>
        public override ReportGetEmpSalesPerformanceResult GetEmpSalesPerformance(IDataBase db, RaldalinConfig cfg, ReportGetEmpSalesPerformanceParam param) {
            var erpEmp = new Config().GetEmployeeForReport(db, cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, param.ecEmpNo);
            // No match, or no identifiers, sends a null erpEtypeId.
            db.AddInParam("erpEtypeId", erpEmp?.EtypeID);
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            // displayType is clamped to 1 or 2: 0, a negative or 3 all become 1. The clamped value
            // is also written back into param.
            if (param.distributionDetailDisPlayType <= 0 || param.distributionDetailDisPlayType > 2) {
                param.distributionDetailDisPlayType = 1;
            }

            db.AddInParam("displayType", param.distributionDetailDisPlayType);

            // Only a null DataSet or table set is rejected; the code below reads tables 0 to 6.
            DataSet dataSet = db.GetDataSetByProc("Raldalin_Report_GetEmpSalesPerformance");
            if (dataSet == null || dataSet.Tables == null) {
                return null;
            }

            // Table 0 holds one summary row with the online and offline totals, quantities and
            // customer counts.
            var viewModel = dataSet.Tables[0].ToEntity<ReportGetEmpSalesPerformanceViewModel>();
            // returneMoney runs another procedure through _GetEmployeeYJ after this one. With no
            // ERP employee id it is the grand total, otherwise that employee's row, and 0 when the
            // row or total is missing.
            var result = new ReportGetEmpSalesPerformanceResult() {

                distribution = new Distribution {
                    saleTotal = new NumModel {
                        online = viewModel.OnLineTotal.ToString(),
                        offline = viewModel.OffLineTotal.ToString()
                    },
                    saleNum = new NumModel {
                        online = viewModel.OnLineQty.ToString(),
                        offline = viewModel.OffLineQty.ToString(),
                    },
                    returneMoney = _GetEmployeeYJ(db, param.startTime, param.endTime, erpEmp?.EtypeID)?.gathertotal ?? 0,
                    addCustomerCount = viewModel.addCustomerCount,
                    buyCustomerCount = viewModel.buyCustomerCount
                }
            };

            // Totals and quantities are not laid out alike: totals are online 1, offline 2, all 3,
            // while quantities are online 4, offline 5, all 6.
            var printAtionTotal = dataSet.Tables[3].ToEntitiyList<TotalDate>();
            var printAtionTotalOnLine = dataSet.Tables[1].ToEntitiyList<TotalDate>();
            var printAtionTotalOffLine = dataSet.Tables[2].ToEntitiyList<TotalDate>();

            var printAtionQtyOnLine = dataSet.Tables[4].ToEntitiyList<QtyDate>();
            var printAtionQtyOffLine = dataSet.Tables[5].ToEntitiyList<QtyDate>();
            var printAtionQty = dataSet.Tables[6].ToEntitiyList<QtyDate>();

            // Each series keeps its date and turns the number into a string; a null list gives a
            // null series rather than an empty one.
            result.distributionDetail = new DistributionDetail {
                saleTotal = new SaleTotal {
                    online = printAtionTotalOnLine != null ? printAtionTotalOnLine.Select(i => new DateTotalModel { total = i.Total.ToString(), date = i.Date }).ToList() : null,
                    offline = printAtionTotalOffLine != null ? printAtionTotalOffLine.Select(i => new DateTotalModel { total = i.Total.ToString(), date = i.Date }).ToList() : null,
                    all = printAtionTotal != null ? printAtionTotal.Select(i => new DateTotalModel { total = i.Total.ToString(), date = i.Date }).ToList() : null,
                },
                saleNum = new SaleNum {
                    online = printAtionQtyOnLine != null ? printAtionQtyOnLine.Select(i => new DateNumModel { num = i.Qty.ToString(), date = i.Date }).ToList() : null,
                    offline = printAtionQtyOffLine != null ? printAtionQtyOffLine.Select(i => new DateNumModel { num = i.Qty.ToString(), date = i.Date }).ToList() : null,
                    all = printAtionQty != null ? printAtionQty.Select(i => new DateNumModel { num = i.Qty.ToString(), date = i.Date }).ToList() : null,
                }
            };

            return result;
        }

        /// <summary>
        /// Paged customer business figures, optionally limited to given shop customer ids, with
        /// overall and month-based sums.
        /// </summary>
        public override ReportGetCustomerBizInfoListPageResult GetCustomerBizInfoList(IDataBase db, RaldalinConfig cfg, ReportGetCustomerBizInfoListParam param) {
            List<EcIdParam> ecCusIds = new List<EcIdParam>();
            // Same parsing as GetProductAnalysis: split on commas, drop blanks, remove duplicates.
            if (!string.IsNullOrWhiteSpace(param.ecCusIds))
                ecCusIds = param.ecCusIds.ToStringList(',').Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().Select(i => new EcIdParam { ecId = i }).ToList();

            Dictionary<string, string> properties = new Dictionary<string, string>();
            properties["ecId"] = "ecId";
            RaldalinTableParamHelper.addRaldalinParamTable(db, ecCusIds, properties, "RaldalinTableParam_EcCusId");

            // billType defaults to Qctsale as in the other sales reports, and byEcCusIdsSort is
            // passed through as given.
            db.AddInParam("billType", param.billType.ToEnum(ReportGetAnalysisBillType.Qctsale).ToString());
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("sortType", param.sortType);
            db.AddInParam("byEcCusIdsSort", param.byEcCusIdsSort);
            db.AddInParam("isHideZero", param.isHideZero);


            DataSet dataSet = db.GetDataSetByProc("Raldalin_Report_GetCustomerBizInfoList");
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0) {
                return null;
            }

            var pageResult = new ReportGetCustomerBizInfoListPageResult();
            // Page rows in table 0, total count in the first cell of table 2, sums in the first
            // row of table 1.
            pageResult.list = dataSet.Tables[0].ToEntitiyList<ReportGetCustomerBizInfoListResult>();
            pageResult.total = dataSet.Tables[2].Rows[0][0].ToString().ToInt32IfNull(0);
            pageResult.pageIndex = param.pageIndex;
            pageResult.pageSize = param.pageSize;
            pageResult.pageCount = pageHelper.getPageCount(pageResult.total, pageResult.pageSize);


            pageResult.salesNumTotal = dataSet.Tables[1].Rows[0]["cusSalesNum"].ToDecimalIfNull(0);
            pageResult.billNumTotal = dataSet.Tables[1].Rows[0]["cusBillNum"].ToInt32IfNull(0);
            pageResult.salesAmountTotal = dataSet.Tables[1].Rows[0]["cusSalesTotal"].ToDecimalIfNull(0);
            pageResult.salesAmountTaxedTotal = dataSet.Tables[1].Rows[0]["cusSalesTaxedTotal"].ToDecimalIfNull(0);
            pageResult.grossProfitTotal = dataSet.Tables[1].Rows[0]["grossProfit"].ToDecimalIfNull(0);

            // Current-month and past-month bill counts and amounts, plus the receivable, come from
            // the same sums row; the counts are read as decimals here.
            pageResult.currentMonthBillNumTotal = dataSet.Tables[1].Rows[0]["currentMonthBillNum"].ToDecimalIfNull(0);
            pageResult.currentMonthBillAmountTotal = dataSet.Tables[1].Rows[0]["currentMonthBillTotal"].ToDecimalIfNull(0);
            pageResult.pastMonthBillNumTotal = dataSet.Tables[1].Rows[0]["pastMonthBillNum"].ToDecimalIfNull(0);
            pageResult.pastMonthBillAmountTotal = dataSet.Tables[1].Rows[0]["pastMonthBillTotal"].ToDecimalIfNull(0);
            pageResult.arTotal = dataSet.Tables[1].Rows[0]["arTotal"].ToDecimalIfNull(0);

            return pageResult;
        }

        /// <summary>
        /// Customer warning summary for an employee or for all: one order-side row and one
        /// payment-side row.
        /// </summary>
        public override ReportGetCustomerBizWarningResult GetCustomerBizWarning(IDataBase db, RaldalinConfig cfg, ReportGetCustomerBizWarningParam param) {
            var etypeInfo = new ERP.Version.GM.Base.Config().GetEmployeeForReport(db, cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, param.ecEmpNo);
            // Same identifier rule as the commission list: a failed lookup throws only when some
            // non-blank id or number, or a non-zero ecEmpId, was given.
            if (!(string.IsNullOrWhiteSpace(param.erpEmpId) && string.IsNullOrWhiteSpace(param.erpEmpNo) && ((string.IsNullOrWhiteSpace(param.ecEmpId) || param.ecEmpId.ToInt32IfNullOrEmpty(0) == 0)) && string.IsNullOrWhiteSpace(param.ecEmpNo))) {
                if (etypeInfo == null || string.IsNullOrEmpty(etypeInfo.EtypeID)) {
                    throw new CustomReportException("未找到对应的职员信息，或者没有对应关系");
                }
            }

            // With no identifiers the procedure gets a null erpEtypeId.
            db.AddInParam("erpEtypeId", etypeInfo?.EtypeID);
            db.AddInParam("shopId", cfg.shopID);


            DataSet dataSet = db.GetDataSetByProc("Raldalin_Report_GetCustomerBizWarning");
            // Exactly two tables are expected, order first and payment second.
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count != 2) {
                return null;
            }


            // Each side maps the first row of its table to a single entity.
            var report = new ReportGetCustomerBizWarningResult() {
                order = dataSet.Tables[0].ToEntity<ReportGetCustomerBizWarningOrderResult>(),
                pay = dataSet.Tables[1].ToEntity<ReportGetCustomerBizWarningPayResult>(),
            };

            return report;
        }

        /// <summary>
        /// Paged list of orders behind the customer warning, for one employee or for all.
        /// </summary>
        public override ApiPageResult<ReportGetCustomerBizWarningOrderListResult> GetCustomerBizWarningOrderList(IDataBase db, RaldalinConfig cfg, ReportGetCustomerBizWarningOrderListParam param) {
            var etypeInfo = new ERP.Version.GM.Base.Config().GetEmployeeForReport(db, cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, param.ecEmpNo);
            // Same identifier rule as GetCustomerBizWarning.
            if (!(string.IsNullOrWhiteSpace(param.erpEmpId) && string.IsNullOrWhiteSpace(param.erpEmpNo) && ((string.IsNullOrWhiteSpace(param.ecEmpId) || param.ecEmpId.ToInt32IfNullOrEmpty(0) == 0)) && string.IsNullOrWhiteSpace(param.ecEmpNo))) {
                if (etypeInfo == null || string.IsNullOrEmpty(etypeInfo.EtypeID)) {
                    throw new CustomReportException("未找到对应的职员信息，或者没有对应关系");
                }
            }

            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("erpEtypeId", etypeInfo?.EtypeID);
            // disPlayType is parsed with its listed default member and sent as the enum's integer
            // value.
            db.AddInParam("disPlayType", (int)param.disPlayType.ToEnum(ReportGetCustomerBizWarningOrderListParamDisPlayType.未付款金额));

            DataSet dataSet = db.GetDataSetByProc("Raldalin_Report_GetCustomerBizWarningOrderList");
            // Exactly two tables: the page rows and then a one-cell total count.
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count != 2) {
                return null;
            }

            var list = dataSet.Tables[0].ToEntitiyList<ReportGetCustomerBizWarningOrderListResult>();
            var total = dataSet.Tables[1].Rows[0][0].ToInt32IfNull(0);
            var report = new ApiPageResult<ReportGetCustomerBizWarningOrderListResult>() {
                pageIndex = param.pageIndex,
                pageSize = param.pageSize,
                pageCount = pageHelper.getPageCount(total, param.pageSize),
                list = list,
                total = total
            };

            return report;
        }

        /// <summary>
        /// Paged list of customers in the payment warning, optionally limited to given shop
        /// customer ids and sorted by the requested order.
        /// </summary>
        public override ApiPageResult<ReportGetCustomerBizWarningPayListResult> GetCustomerBizWarningPayList(IDataBase db, RaldalinConfig cfg, ReportGetCustomerBizWarningPayListParam param) {
            List<EcIdParam> ecCusIds = new List<EcIdParam>();
            if (!string.IsNullOrWhiteSpace(param.ecCusIds))
                ecCusIds = param.ecCusIds.ToStringList(',').Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().Select(i => new EcIdParam { ecId = i }).ToList();

            Dictionary<string, string> properties = new Dictionary<string, string>();
            properties["ecId"] = "ecId";
            RaldalinTableParamHelper.addRaldalinParamTable(db, ecCusIds, properties, "RaldalinTableParam_EcCusId");

            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);

            // The range is always the whole current calendar year, whatever the caller sent: for
            // year Y, Y-01-01 to the day before the next January 1, i.e. Y-12-31.
            var now = DateTime.Now;
            var monthStart = new DateTime(now.Year, 1, 1);
            var monthEnd = new DateTime(now.Year + 1, 1, 1).AddDays(-1);
            db.AddInParam("startTime", monthStart.ToString("yyyy-MM-dd"));
            db.AddInParam("endTime", monthEnd.ToString("yyyy-MM-dd"));

            string sortType;
            // Only the two owed-amount orders are recognised; Default and anything unparsed sort
            // by cusId ascending.
            switch (param.orderBy.ToEnum(ECustomerBizWarningPayOrderBy.Default)) {
                case ECustomerBizWarningPayOrderBy.ListAsc: sortType = "cusOweTotal asc"; break;
                case ECustomerBizWarningPayOrderBy.ListDesc: sortType = "cusOweTotal desc"; break;
                case ECustomerBizWarningPayOrderBy.Default:
                default:
                    sortType = "cusId asc"; break;
            }
            db.AddInParam("sortType", sortType);

            DataSet dataSet = db.GetDataSetByProc("Raldalin_Report_GetCustomerBizWarningPayList");
            // Table 1 must exist as well, since its first cell is read as the total count.
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0) {
                return null;
            }

            // Page rows come from table 0, and pageCount is then derived from that total and the
            // page size.
            var pageResult = new ApiPageResult<ReportGetCustomerBizWarningPayListResult> {
                pageIndex = param.pageIndex,
                pageSize = param.pageSize,
                list = dataSet.Tables[0].ToEntitiyList<ReportGetCustomerBizWarningPayListResult>(),
                total = dataSet.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0)
            };
            pageResult.pageCount = pageHelper.getPageCount(pageResult.total, pageResult.pageSize);
            return pageResult;

        }

        /// <summary>
        /// Customer balance analysis for the given shop customer ids, summed from per-row figures.
        /// </summary>
        public override ReportGetBtypeAnalysisByEmpResult GetBtypeAnalysisByEmp(IDataBase db, RaldalinConfig cfg, ReportGetBtypeAnalysisByEmpParam param) {
            // The shop customer ids are resolved to an ERP id list for the procedure.
            var erpBtypeIds = GetErpBtypeIdList(db, cfg, null, null, param.ecCusIds, "", true);
            // erpEtypeId is always empty, so no employee id reaches this procedure.
            db.AddInParam("erpEtypeId", "");
            db.AddInParam("erpBtypeIds", erpBtypeIds);
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            // STypeId is always "00000".
            db.AddInParam("STypeId", "00000");

            DataSet dataSet = db.GetDataSetByProc("Raldalin_Report_GetBtypeAnalysisByEmp");
            // Only a null DataSet or table set is rejected; tables 0 to 2 are read.
            if (dataSet == null || dataSet.Tables == null) {
                return null;
            }

            // Table order differs from GetBtypeAnalysis: here table 1 is the statistics list and
            // table 2 holds the rows to sum.
            var report = dataSet.Tables[0].ToEntity<ReportGetBtypeAnalysisByEmpResult>();

            var sumTable = dataSet.Tables[2];
            if (sumTable.Rows.Count > 0) {
                // Totals are summed across all rows of table 2 with DataTable.Compute. Here
                // PreTotal feeds yrTotal and the balance column feeds balanceTotal, whereas
                // GetBtypeAnalysis puts PreTotal into balanceTotal.
                report.arTotal = sumTable.Compute("sum(ArTotal)", "").ToString();
                report.apTotal = "0";
                report.yrTotal = sumTable.Compute("sum(PreTotal)", "").ToString();
                report.ypTotal = "0";
                report.balanceTotal = sumTable.Compute("sum(balance)", "").ToString();
            }

            report.statistics = dataSet.Tables[1].ToEntitiyList<ReportGetBtypeAnalysisItem>();
            return report;
        }

        /// <summary>
        /// Customer relationship figures for one employee or for all, with a per-group statistics
        /// list.
        /// </summary>
        public override ReportGetBtypeRelationshipByEmpResult GetBtypeRelationshipByEmp(IDataBase db, RaldalinConfig cfg, ReportGetBtypeRelationshipByEmpParam param) {
            // The employee number on the shop side is not used here; an empty string goes in its
            // place.
            var etypeInfo = new ERP.Version.GM.Base.Config().GetEmployeeForReport(db, cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, "");
            // Same rule as the other employee reports, minus ecEmpNo: a failed lookup throws only
            // when erpEmpId, erpEmpNo or a non-zero ecEmpId was given.
            if (!(string.IsNullOrWhiteSpace(param.erpEmpId) && string.IsNullOrWhiteSpace(param.erpEmpNo) && ((string.IsNullOrWhiteSpace(param.ecEmpId) || param.ecEmpId.ToInt32IfNullOrEmpty(0) == 0)))) {
                if (etypeInfo == null || string.IsNullOrEmpty(etypeInfo.EtypeID)) {
                    throw new CustomReportException("未找到对应的职员信息，或者没有对应关系");
                }
            }

            // With no employee the procedure gets an empty string rather than null.
            db.AddInParam("erpEtypeId", etypeInfo?.EtypeID ?? "");
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("STypeId", "00000");
            // dateType is parsed with EmpLastMonthSale as the default and sent as its integer
            // value.
            db.AddInParam("dateType", (int)param.dateType.ToEnum(ReportGetBtypeRelationshipByEmpDateType.EmpLastMonthSale));

            DataSet dataSet = db.GetDataSetByProc("Raldalin_Report_GetBtypeRelationshipByEmp");
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count != 2) {
                return null;
            }

            var report = dataSet.Tables[0].ToEntity<ReportGetBtypeRelationshipByEmpResult>();
            // A header table with no usable row makes the whole report null even if statistics
            // rows exist.
            if (report == null) {
                return null;
            }
            report.statistics = dataSet.Tables[1].ToEntitiyList<ReportGetBtypeRelationshipByEmpStatistics>();
            // Every statistics row receives the header's cusTotalCount, so each entry carries the
            // same total.
            for (int index = 0; index < report.statistics.Count; index++) {
                report.statistics[index].cusTotalCount = report.cusTotalCount;
            }

            return report;
        }

        /// <summary>
        /// Paged sales results per employee, optionally for one employee, a list of shop employee
        /// ids or a name, filtered by checkout state.
        /// </summary>
        public override ApiPageResult<ReportGetEmpSaleResultListResult> GetEmpSaleResultList(IDataBase db, RaldalinConfig cfg, ReportGetEmpSaleResultList param) {
            // Uses the configuration object from SyncFactory for this shop, not a new GM Config as
            // the other reports do.
            IConfig erpConfig = SyncFactory.GetConfig(cfg.shopID.ToString());
            // The lookup uses only the shop-side id and number; a missing match is not an error
            // here, and erpEtypeId becomes empty.
            var etypeInfo = erpConfig.GetEmployeeForReport(db, cfg.shopID, null, null, param.ecEmpId, param.ecEmpNo);
            var empIds = param.ecEmpIds.ToStringList(',');
            var erpEmps = erpConfig.GetEmployeeListForReport(db, cfg, null, null, empIds);
            // Duplicate ERP ids from the list lookup are removed before they are joined into one
            // string by ToJoinSqlString.
            IEnumerable<string> etypes = erpEmps.Select(i => i.EtypeID).Distinct();
            db.AddInParam("erpEtypeId", etypeInfo?.EtypeID ?? "");
            db.AddInParam("ecEmpName", param.ecEmpName ?? "");
            db.AddInParam("erpEtypeIds", etypes.ToJoinSqlString());
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            // checkoutState is parsed with All as the default and sent as its integer value.
            db.AddInParam("checkoutState", (int)param.checkoutState.ToEnum(ECheckoutState.All));
            string sortType;
            // Each sort option maps to one column and direction; Default and anything unparsed
            // sort by empId ascending.
            switch (param.orderBy.ToEnum(EEmpSaleResultOrderBy.Default)) {
                case EEmpSaleResultOrderBy.AddCustomerCountAsc: sortType = "addCustomerCount asc"; break;
                case EEmpSaleResultOrderBy.AddCustomerCountDesc: sortType = "addCustomerCount desc"; break;
                case EEmpSaleResultOrderBy.buyCustomerCountAsc: sortType = "buyCustomerCount asc"; break;
                case EEmpSaleResultOrderBy.buyCustomerCountDesc: sortType = "buyCustomerCount desc"; break;
                case EEmpSaleResultOrderBy.billCountAsc: sortType = "billCount asc"; break;
                case EEmpSaleResultOrderBy.billCountDesc: sortType = "billCount desc"; break;
                case EEmpSaleResultOrderBy.billTotalAsc: sortType = "billTotal asc"; break;
                case EEmpSaleResultOrderBy.billTotalDesc: sortType = "billTotal desc"; break;
                case EEmpSaleResultOrderBy.ABillTotalAsc: sortType = "ABillTotal asc"; break;
                case EEmpSaleResultOrderBy.ABillTotalDesc: sortType = "ABillTotal desc"; break;
                case EEmpSaleResultOrderBy.Default:
                default:
                    sortType = "empId asc"; break;
            }
            db.AddInParam("sortType", sortType);
            DataSet dataSet = db.GetDataSetByProc("Raldalin_Report_GetEmpSaleResultList");
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0) {
                return null;
            }
            var pageResult = new ApiPageResult<ReportGetEmpSaleResultListResult> {
                pageIndex = param.pageIndex,
                pageSize = param.pageSize,
                list = dataSet.Tables[0].ToEntitiyList<ReportGetEmpSaleResultListResult>(),
                total = dataSet.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0)
            };
            pageResult.pageCount = pageHelper.getPageCount(pageResult.total, pageResult.pageSize);
            return pageResult;
        }

        /// <summary>
        /// Business status: buying customers, bill count and bill total for the given range, plus
        /// income and outlay for the current month and in total.
        /// </summary>
        public override ReportGetBusinessStatusResult GetBusinessStatus(IDataBase db, RaldalinConfig cfg, ReportGetBusinessStatus param) {
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            DataSet dataSet = db.GetDataSetByProc("Raldalin_Report_GetBusinessStatus");
            // Exactly three tables are expected, each holding one figure in its first cell.
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count != 3) {
                return null;
            }
            var now = DateTime.Now;
            // The current month runs from day 1 to one month later minus a day, so a 31-day month
            // ends on the 31st.
            var balance = this._GetBalanceSheet(db, cfg, 0, 0, new DateTime(now.Year, now.Month, 1), new DateTime(now.Year, now.Month, 1).AddMonths(1).AddDays(-1));
            // Only ten-character account ids under the prefix are summed, so "0000600001" counts
            // while the "00006" root and longer ids do not; a null sheet gives 0.
            var incomeMonth = balance?.Where(i => i.atypeId.StartsWith("00006") && i.atypeId.Length == 10).Sum(i => i.total) ?? 0;
            var outlayMonth = balance?.Where(i => i.atypeId.StartsWith("00007") && i.atypeId.Length == 10).Sum(i => i.total) ?? 0;
            // The all-time figures use the fixed start date 2001-01-01 and run up to the current
            // moment.
            var allBalance = this._GetBalanceSheet(db, cfg, 0, 0, new DateTime(2001, 1, 1), DateTime.Now);
            var incomeTotal = allBalance?.Where(i => i.atypeId.StartsWith("00006") && i.atypeId.Length == 10).Sum(i => i.total) ?? 0;
            var outlayTotal = allBalance?.Where(i => i.atypeId.StartsWith("00007") && i.atypeId.Length == 10).Sum(i => i.total) ?? 0;

            return new ReportGetBusinessStatusResult() {
                buyCustomerCount = dataSet.Tables[0].Rows[0][0].ToInt32IfNull(0),
                billCount = dataSet.Tables[1].Rows[0][0].ToInt32IfNull(0),
                billTotal = dataSet.Tables[2].Rows[0][0].ToDecimalIfNull(0),
                incomeMonth = incomeMonth,
                incomeTotal = incomeTotal,
                outlayMonth = outlayMonth,
                outlayTotal = outlayTotal,
            };
        }

        /// <summary>
        /// Splits assets into stock, receivables and the remainder for the given date range.
        /// </summary>
        public override ReportGetAssetDistributionResult GetAssetDistribution(IDataBase db, RaldalinConfig cfg, ReportGetAssetDistribution param) {

            // Loads every level with showZero set to 1.
            var atypeTree = this._GetBalanceSheet(db, cfg, 0, 1, param.startTime.ToDateTimeIfNullOrEmpty(), param.endTime.ToDateTimeIfNullOrEmpty());

            var stockAmount = _getStockAmount(atypeTree);
            var ARTotal = _getARTotal(atypeTree);
            // cashDeposit is everything under total assets besides stock and receivables: assets
            // 1000, stock 300 and receivables 200 give 500.
            var cashDeposit = _getTotalAssets(atypeTree) - stockAmount - ARTotal;
            return new ReportGetAssetDistributionResult() {
                stockAmount = stockAmount,      //库存商品
                ARTotal = ARTotal,              //应收账款
                cashDeposit = cashDeposit       //现金存款
            };
        }

        //库存商品
        private decimal _getStockAmount(List<ReportAtypeBaseTree> list) {
            // Sums every row with the stock account id, so repeated rows are all added, whereas
            // the receivable and total-asset helpers take only the first match; an empty or null
            // list gives 0.
            decimal stockAmount = 0;
            if (list == null || !list.Any()) {
                return stockAmount;
            }
            //0000100001现金
            //0000100405库存商品
            stockAmount = list.Where(i => i.atypeId == "0000100405").Sum(i => i.total);
            return stockAmount;
        }

        //应收
        private decimal _getARTotal(List<ReportAtypeBaseTree> list) {
            decimal ARTotal = 0;
            if (list == null || !list.Any()) {
                return ARTotal;
            }
            // Takes the first row with the receivable id; 0 when absent.
            ARTotal = list.Find(i => i.atypeId == "0000100122")?.total ?? 0;
            return ARTotal;
        }

        //总资产
        private decimal _getTotalAssets(List<ReportAtypeBaseTree> list) {
            decimal totalAssets = 0;
            if (list == null || !list.Any()) {
                return totalAssets;
            }
            // Reads the total-asset root row; 0 when it is absent or the list is empty.
            totalAssets = list.Find(i => i.atypeId == "00001")?.total ?? 0;
            return totalAssets;
        }

        /// <summary>
        /// Balance sheet as a nested tree, limited to param.level levels when it is above 0 and
        /// with zero rows kept or not per showZero.
        /// </summary>
        public override List<ReportGetBalanceSheetResult> GetBalanceSheet(IDataBase db, RaldalinConfig cfg, ReportGetBalanceSheet param) {
            // No dates are passed, so the sheet covers the current month.
            var atypeTree = this._GetBalanceSheet(db, cfg, param.level, param.showZero);
            // Returns null, not an empty list, when no accounts come back.
            if (atypeTree == null || !atypeTree.Any()) {
                return null;
            }
            // Level-1 rows become the roots, and each gets its descendants through getChildList.
            var tree = atypeTree.Where(i => i.level == 1).ToList();
            tree.ForEach(i => {
                i.children = this.getChildList(atypeTree, i);
            });
            // The tree is copied into the result type through Copy, nested children included.
            return tree.Copy<List<ReportGetBalanceSheetResult>>();
        }

        /// <summary>
        /// Loads balance-sheet rows as a flat list of accounts with level, id, name and balance;
        /// both dates default to the current month and each can be overridden on its own.
        /// </summary>
        private List<ReportAtypeBaseTree> _GetBalanceSheet(IDataBase db, RaldalinConfig cfg, int level, int showZero, DateTime? start = null, DateTime? end = null) {
            DateTime now = DateTime.Now;
            DateTime startDate = new DateTime(now.Year, now.Month, 1);
            // Default end is the last day of the month: the 1st, plus one month, minus one day,
            // e.g. the 29th for February in a leap year.
            DateTime endDate = new DateTime(now.Year, now.Month, 1).AddMonths(1).AddDays(-1);

            if (start.HasValue) {
                startDate = start.Value;
            }
            if (end.HasValue) {
                endDate = end.Value;
            }

            // This helper adds its three parameters and runs its procedure but, unlike the P_XIWA
            // helpers, does not call ClearParam itself.
            db.AddInParam("showZero", showZero);
            // Both dates are sent as yyyy-MM-dd, so any time part, such as that of DateTime.Now,
            // is dropped.
            db.AddInParam("startTime", startDate.ToString("yyyy-MM-dd"));
            db.AddInParam("endTime", endDate.ToString("yyyy-MM-dd"));
            DataSet ds = db.GetDataSetByProc("Raldalin_Report_GetBalanceSheet");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) {
                return null;
            }

            var table = ds.Tables[0];
            if (table == null || table.Rows == null || table.Rows.Count == 0) {
                return null;
            }

            // Rows with leveal 0 or below are always left out; a level of 2 keeps levels 1 and 2,
            // while 0 keeps all.
            DataRow[] rows = table.Select("leveal>0");
            if (level > 0) {
                rows = table.Select($"leveal>0 and leveal<={level}");
            }


            var list = new List<ReportAtypeBaseTree>();
            foreach (DataRow row in rows) {
                if (row != null) {
                    // A blank FullName falls back to UserCode so every node has a label.
                    var atypeName = row["FullName"].ToString();
                    if (string.IsNullOrWhiteSpace(atypeName)) {
                        atypeName = row["UserCode"].ToString();
                    }
                    // Missing level or balance values become 0 through the IfNull conversions.
                    list.Add(new ReportAtypeBaseTree {
                        name = atypeName,
                        level = row["Leveal"].ToInt32IfNull(0),
                        atypeId = row["TypeId"].ToString(),
                        total = row["Balance"].ToDecimalIfNull(0),
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// Attaches the direct children of a node, recursively, to build the account tree from the
        /// flat list.
        /// </summary>
        private List<ReportAtypeBaseTree> getChildList(List<ReportAtypeBaseTree> list, ReportAtypeBaseTree parent) {
            if (parent == null || list == null || !list.Any()) {
                return null;
            }
            // A child must start with the parent's id, sit exactly one level deeper and not be the
            // parent; e.g. "0000100001" at level 2 under "00001" at level 1.
            var source = list.Where(i => i.atypeId.StartsWith(parent.atypeId) && i.level == parent.level + 1 && i.atypeId != parent.atypeId)?.ToList();
            if (source != null && source.Any()) {
                source.ForEach(i => {
                    i.children = this.getChildList(list, i);
                });
            }
            // Returns null for a null parent or empty list, but an empty list when the parent
            // simply has no children.
            return source;
        }

        /// <summary>
        /// Income statement as two fixed roots, income and expense, with their account rows as
        /// children, for the given range and with zero rows kept.
        /// </summary>
        public override List<ReportGetIncomeStatementResult> GetIncomeStatement(IDataBase db, RaldalinConfig cfg, ReportGetIncomeStatement param) {
            var atypeTree = this._GetBalanceSheet(db, cfg, 0, 1, param.startTime.ToDateTimeIfNullOrEmpty(), param.endTime.ToDateTimeIfNullOrEmpty());
            // Only income and expense accounts are kept, and the bare "00007" row is dropped
            // because an expense root is built below from the summed children. The "00006" row
            // itself passes the filter but is left out of incomeTotal, which sums only
            // ten-character accounts.
            atypeTree = atypeTree?.Where(i => (i.atypeId.StartsWith("00006") || i.atypeId.StartsWith("00007")) && i.atypeId != "00007")?.ToList() ?? new List<ReportAtypeBaseTree>();
            // With showZero 0 zero-balance rows are removed; this leaves the sums below unchanged.
            if (param.showZero == 0) {
                atypeTree.RemoveAll(i => i.total == 0);
            }

            var tree = new List<ReportAtypeBaseTree>();
            // Totals sum the ten-character accounts before the level trim, so the roots keep full
            // totals even when their children are cut.
            var incomeTotal = atypeTree.Where(i => i.atypeId.StartsWith("00006") && i.atypeId.Length == 10).Sum(i => i.total);
            var outlayTotal = atypeTree.Where(i => i.atypeId.StartsWith("00007") && i.atypeId.Length == 10).Sum(i => i.total);
            tree.Add(new ReportAtypeBaseTree { atypeId = "00006", level = 1, name = "收入类", total = incomeTotal });
            tree.Add(new ReportAtypeBaseTree { atypeId = "00007", level = 1, name = "支出类", total = outlayTotal });
            // With level 1 every row deeper than level 1 is removed, so both roots keep their
            // totals but get no children.
            if (param.level > 0) {
                atypeTree.RemoveAll(i => i.level > param.level);
            }
            // The roots are built at level 1, so getChildList attaches the level-2 accounts under
            // each prefix.
            tree.ForEach(i => {
                i.children = this.getChildList(atypeTree, i);
            });

            return tree.Copy<List<ReportGetIncomeStatementResult>>();
        }

        /// <summary>
        /// Combined business report: profit board, buy and sale counts and amounts, stock in and
        /// out, and money movements for the given range.
        /// </summary>
        public override ReportGetBusinessReportResult GetBusinessReport(IDataBase db, RaldalinConfig cfg, ReportGetBusinessReport param) {
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            DataSet dataSet = db.GetDataSetByProc("Raldalin_Report_GetBusinessReport");
            // Only an empty table set is rejected; tables 1 and 4 to 9 are read below.
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0) {
                return null;
            }

            var report = new ReportGetBusinessReportResult() {
                BusinessBoard = new global::RALDALIN.Client.Model.LANMENEX.BusinessBoard(),
                BuyStatistic = new global::RALDALIN.Client.Model.LANMENEX.BuyStatistic(),
                SaleStatistic = new global::RALDALIN.Client.Model.LANMENEX.SaleStatistic(),
                StockStatistic = new global::RALDALIN.Client.Model.LANMENEX.StockStatistic(),
                MoneyStatistic = new global::RALDALIN.Client.Model.LANMENEX.MoneyStatistic(),
            };


            // Runs after the report's own procedure has been read; the later helpers each clear
            // the parameter list after their own call.
            var atypeTree = _GetBalanceSheet(db, cfg, 0, 0, param.startTime.ToDateTimeIfNullOrEmpty(), param.endTime.ToDateTimeIfNullOrEmpty());
            //其他收入
            var otherIncome = _GetOtherInOut(db, param.startTime, param.endTime, 1);
            //其他支出
            var otherOut = _GetOtherInOut(db, param.startTime, param.endTime, 2);
            // The employee collection summary is run once and its grand total is used for
            // ReturneMoney.
            var empYJTotal = _GetEmployeeYJTotal(db, param.startTime, param.endTime);

            var table1 = dataSet.Tables[1];
            // Sales income, cost and gross profit come from the first row of table 1.
            report.BusinessBoard.SaleIncome = table1.Rows[0]["totalfact"].ToDecimalIfNull(0);
            report.BusinessBoard.SaleCost = table1.Rows[0]["costtotal"].ToDecimalIfNull(0);
            report.BusinessBoard.GrossProfit = table1.Rows[0]["profittotal"].ToDecimalIfNull(0);
            report.BusinessBoard.OtherIncome = otherIncome.total;
            report.BusinessBoard.OtherCost = otherOut.total;
            // Net profit is sales income plus other income minus sales cost minus other cost: 1000
            // + 50 - 600 - 30 = 420.
            report.BusinessBoard.NetProfit = report.BusinessBoard.SaleIncome + report.BusinessBoard.OtherIncome - report.BusinessBoard.SaleCost - report.BusinessBoard.OtherCost;
            report.BusinessBoard.ReturneMoney = empYJTotal?.Total?.gathertotal ?? 0;

            // Gross profit rate is kept to four decimal places and is 0 when income is 0; profit
            // 400 on income 1000 gives 0.4.
            report.BusinessBoard.GrossProfitRate = report.BusinessBoard.SaleIncome == 0 ? 0 : (report.BusinessBoard.GrossProfit / report.BusinessBoard.SaleIncome).ToKeepDecimalPlaces(4);

            var totalAssets = atypeTree?.Find(i => i.atypeId == "00001")?.total ?? 0; //总资产
            var totalDebt = atypeTree?.Find(i => i.atypeId == "00002")?.total ?? 0;   //总负债
            // Debt over assets, again to four places and 0 when total assets are 0.
            report.BusinessBoard.AssetLiabilityRatio = totalAssets == 0 ? 0 : (totalDebt / totalAssets).ToKeepDecimalPlaces(4);

            // Tables 4, 5 and 6 are buy orders, buy in-storage and buy returns; each count is the
            // row count and each total the sum of Total.
            var orderBuyList = dataSet.Tables[4].ToEntitiyList<OrderInfo>();
            var orderBuyInList = dataSet.Tables[5].ToEntitiyList<OrderInfo>();
            var orderBuyReturnList = dataSet.Tables[6].ToEntitiyList<OrderInfo>();
            report.BuyStatistic.BuyOrder = new CountAndMoney() { Count = orderBuyList?.Count ?? 0, Total = orderBuyList != null ? orderBuyList.Sum(i => i.Total) : 0 };
            report.BuyStatistic.BuyInStorage = new CountAndMoney() { Count = orderBuyInList?.Count ?? 0, Total = orderBuyInList != null ? orderBuyInList.Sum(i => i.Total) : 0 };
            report.BuyStatistic.BuyReturn = new CountAndMoney() { Count = orderBuyReturnList?.Count ?? 0, Total = orderBuyReturnList != null ? orderBuyReturnList.Sum(i => i.Total) : 0 };
            // Swap figures are always zero.
            report.BuyStatistic.BuySwap = new CountAndMoney() { Count = 0, Total = 0 };

            // Tables 7, 8 and 9 give the sale side in the same order: orders, out-storage and
            // returns.
            var orderBuyList1 = dataSet.Tables[7].ToEntitiyList<OrderInfo>();
            var orderBuyInList1 = dataSet.Tables[8].ToEntitiyList<OrderInfo>();
            var orderBuyReturnList1 = dataSet.Tables[9].ToEntitiyList<OrderInfo>();
            report.SaleStatistic.SaleOrder = new CountAndMoney() { Count = orderBuyList1?.Count ?? 0, Total = orderBuyList1 != null ? orderBuyList1.Sum(i => i.Total) : 0 };
            report.SaleStatistic.SaleOutStorage = new CountAndMoney() { Count = orderBuyInList1?.Count ?? 0, Total = orderBuyInList1 != null ? orderBuyInList1.Sum(i => i.Total) : 0 };
            report.SaleStatistic.SaleReturn = new CountAndMoney() { Count = orderBuyReturnList1?.Count ?? 0, Total = orderBuyReturnList1 != null ? orderBuyReturnList1.Sum(i => i.Total) : 0 };
            report.SaleStatistic.SaleSwap = new CountAndMoney() { Count = 0, Total = 0 };

            report.StockStatistic.InStorage = new CountAndMoney();
            report.StockStatistic.OutStorage = new CountAndMoney();
            // In and out quantities and amounts come from the stock summary helper.
            var inStock = _GetInOutStockList(db, param.startTime, param.endTime);
            report.StockStatistic.InStorage.Count = inStock.inQty;
            report.StockStatistic.InStorage.Total = inStock.inTotal;
            report.StockStatistic.OutStorage.Count = inStock.outQty;
            report.StockStatistic.OutStorage.Total = inStock.outTotal;

            // Debit total maps to ReceiveTotal and lend total to PayTotal; the other income and
            // expense figures repeat the values used on the board.
            var cash = _GetCashReprot(db, param.startTime, param.endTime);
            report.MoneyStatistic.ReceiveTotal = cash.Debittotal;
            report.MoneyStatistic.PayTotal = cash.Lendtotal;
            report.MoneyStatistic.OtherIncome = otherIncome.total;
            report.MoneyStatistic.OtherExpend = otherOut.total;
            return report;
        }
        /// <summary>
        /// Runs the stock summary procedure with fixed filters and returns only its summary row; an
        /// empty result gives an object of zeros.
        /// </summary>
        private InOutStockTable _GetInOutStockList(IDataBase db, string startTime, string endTime) {
            var now = DateTime.Now;
            // With an empty date the range defaults to the current calendar year, January 1 to
            // December 31.
            var defaultbeginDate = new DateTime(now.Year, 1, 1);
            var defaultendDate = new DateTime(now.Year, 12, 31);
            // "00000" is passed for product and warehouse, and OperatorID "00001" is fixed.
            db.AddInParam("PTypeID", "00000");
            db.AddInParam("Ktypeid", "00000");
            db.AddInParam("szBeginDate", startTime.ToDateTimeIfNullOrEmpty(defaultbeginDate).ToString("yyyy-MM-dd"));
            db.AddInParam("szEndDate", endTime.ToDateTimeIfNullOrEmpty(defaultendDate).ToString("yyyy-MM-dd"));
            db.AddInParam("Filter", 1);
            db.AddInParam("OperatorID", "00001");
            db.AddInParam("IncludeNotAudit", 0);
            // Paging inputs are fixed at page 0 of size 10; the values used come from summary
            // table 1, not the paged table.
            db.AddInParam("IsPaging", 1);
            db.AddInParam("PageSize", 10);
            db.AddInParam("PageIndex", 0);
            db.AddInParam("PageFilter", "");
            db.AddOutParam("PageTotal", DbType.Int32, 1000);

            DataSet dataSet = db.GetDataSetByProc("P_XIWA_StockGatherByGroup");
            // The output value is read before ClearParam, which then empties the list so the next
            // procedure on db starts afresh.
            var pageTotal = db.GetOutParamValue<Int32>("PageTotal");
            db.ClearParam();

            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0) {
                return new InOutStockTable();
            }

            // Only table 1 is mapped, so this call needs the procedure to return at least two
            // tables.
            return dataSet.Tables[1].ToEntity<InOutStockTable>();
        }

        /// <summary>
        /// Runs the cash and bank day-account procedure and returns its summary row; an empty
        /// result gives an object of zeros.
        /// </summary>
        private CashReprot _GetCashReprot(IDataBase db, string startTime, string endTime) {
            var now = DateTime.Now;
            var defaultbeginDate = new DateTime(now.Year, 1, 1);
            var defaultendDate = new DateTime(now.Year, 12, 31);
            db.AddInParam("startTime", startTime.ToDateTimeIfNullOrEmpty(defaultbeginDate).ToString("yyyy-MM-dd"));
            db.AddInParam("endTime", endTime.ToDateTimeIfNullOrEmpty(defaultendDate).ToString("yyyy-MM-dd"));
            // dataType 0, page 1 of size 10 and an empty page filter are fixed.
            db.AddInParam("dataType", 0);
            db.AddInParam("pageIndex", 1);
            db.AddInParam("pageSize", 10);
            db.AddInParam("pageFilter", "");
            db.AddOutParam("pageTotal", DbType.Int32, 1000);

            DataSet dataSet = db.GetDataSetByProc("RALDALIN_P_Inf_CashBankDayAccount_CashBanReport");
            // Read before the parameter list is cleared, as in the other helpers.
            var pageTotal = db.GetOutParamValue<Int32>("pageTotal");
            db.ClearParam();

            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0) {
                return new CashReprot();
            }

            // Summary table 1 gives the opening, debit, lend and closing totals.
            return dataSet.Tables[1].ToEntity<CashReprot>();
        }

        /// <summary>
        /// Sums other income or other expense for the range; the call sites pass CMode 1 for income
        /// and 2 for expense.
        /// </summary>
        private OtherInOut _GetOtherInOut(IDataBase db, string startTime, string endTime, int CMode) {
            var now = DateTime.Now;
            var defaultbeginDate = new DateTime(now.Year, 1, 1);
            var defaultendDate = new DateTime(now.Year, 12, 31);
            db.AddInParam("BeginDate", startTime.ToDateTimeIfNullOrEmpty(defaultbeginDate).ToString("yyyy-MM-dd"));
            db.AddInParam("EndDate", endTime.ToDateTimeIfNullOrEmpty(defaultendDate).ToString("yyyy-MM-dd"));
            db.AddInParam("CMode", CMode);
            // "00000" is passed for every type filter and OperatorID is fixed at "00001".
            db.AddInParam("BTypeId", "00000");
            db.AddInParam("DTypeId", "00000");
            db.AddInParam("ETypeId", "00000");
            db.AddInParam("MTypeId", "00000");
            db.AddInParam("OperatorID", "00001");
            db.AddInParam("IsPaging", 1);
            db.AddInParam("PageSize", 10);
            db.AddInParam("PageIndex", 0);
            db.AddInParam("PageFilter", "");
            db.AddOutParam("PageTotal", DbType.Int32, 1000);

            DataSet dataSet = db.GetDataSetByProc("P_XIWA_OtherInOutDetail");
            var pageTotal = db.GetOutParamValue<Int32>("PageTotal");
            db.ClearParam();

            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0) {
                return new OtherInOut();
            }

            // Table 1 holds the summary row whose total is used by the caller.
            return dataSet.Tables[1].ToEntity<OtherInOut>();
        }

        /// <summary>
        /// Picks the collection row for one employee, or the grand total when no id is given; null
        /// when the employee has no row.
        /// </summary>
        private EmployeeYJ _GetEmployeeYJ(IDataBase db, string startTime, string endTime, string etypeId) {
            var eyTotal = this._GetEmployeeYJTotal(db, startTime, endTime);
            if (string.IsNullOrWhiteSpace(etypeId)) {
                return eyTotal.Total;
            }
            else {
                return eyTotal.List?.Find(i => i.ETypeID == etypeId);
            }
        }

        /// <summary>
        /// Runs the employee collection procedure once for the whole range and returns both the
        /// per-employee rows and the total row.
        /// </summary>
        private EmployeeYJTotal _GetEmployeeYJTotal(IDataBase db, string startTime, string endTime) {
            EmployeeYJTotal empyYJTotal = new EmployeeYJTotal();
            var now = DateTime.Now;
            var defaultbeginDate = new DateTime(now.Year, 1, 1);
            var defaultendDate = new DateTime(now.Year, 12, 31);
            // LMode 0 and cMode "L" are fixed, and every type filter is "00000".
            db.AddInParam("LMode", 0);
            db.AddInParam("szBeginDate", startTime.ToDateTimeIfNullOrEmpty(defaultbeginDate).ToString("yyyy-MM-dd"));
            db.AddInParam("szEndDate", endTime.ToDateTimeIfNullOrEmpty(defaultendDate).ToString("yyyy-MM-dd"));
            db.AddInParam("szEtypeId", "00000");
            db.AddInParam("szDtypeId", "00000");
            db.AddInParam("szBtypeId", "00000");
            db.AddInParam("szJSBtypeId", "00000");
            db.AddInParam("szParId", "00000");
            db.AddInParam("cMode", "L");
            db.AddInParam("OperatorID", "00001");
            db.AddInParam("IsPaging", 1);
            db.AddInParam("PageSize", 10);
            db.AddInParam("PageIndex", 0);
            db.AddInParam("PageFilter", "");
            db.AddOutParam("PageTotal", DbType.Int32, 1000);

            DataSet dataSet = db.GetDataSetByProc("P_XIWA_EmployeeYJ");
            var pageTotal = db.GetOutParamValue<Int32>("PageTotal");
            db.ClearParam();

            // An empty result leaves both List and Total null, which the callers turn into 0
            // through null checks.
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0) {
                return empyYJTotal;
            }

            // Table 0 gives the per-employee rows and table 1 the total row.
            empyYJTotal.List = dataSet.Tables[0].ToEntitiyList<EmployeeYJ>();
            empyYJTotal.Total = dataSet.Tables[1].ToEntity<EmployeeYJ>();
            return empyYJTotal;
        }

        /// <summary>
        /// Row shape for the order tables of the business report; only Total is summed, while the
        /// row count gives the number of orders.
        /// </summary>
        private class OrderInfo {
            public string Number { set; get; }
            public int VchCode { set; get; }
            public int VchType { set; get; }
            public decimal Total { get; set; }
        }
        /// <summary>
        /// Summary row of the stock procedure; the business report uses the in and out quantities
        /// and totals.
        /// </summary>
        private class InOutStockTable {
            public decimal inQty { set; get; }
            public decimal inTotal { get; set; }
            public decimal outQty { set; get; }
            public decimal outTotal { get; set; }
            public decimal qty { set; get; }
            public decimal total { get; set; }
        }
        /// <summary>
        /// Summary row of the cash report; the business report uses Debittotal and Lendtotal.
        /// </summary>
        private class CashReprot {
            public decimal IniTotal { set; get; }
            public decimal Debittotal { get; set; }
            public decimal Lendtotal { set; get; }
            public decimal Total { get; set; }
        }
        /// <summary>
        /// Summary row of the other income and expense procedure; only total is read by the
        /// business report.
        /// </summary>
        private class OtherInOut {
            public decimal total { get; set; }
            public decimal taxtotal { get; set; }
            public decimal tax_total { get; set; }
        }
        /// <summary>
        /// One collection row: the ERP employee id and the amount collected.
        /// </summary>
        private class EmployeeYJ {
            public string ETypeID { set; get; }
            public decimal gathertotal { get; set; }
        }
        /// <summary>
        /// Holds the per-employee rows and the total row from one run of the collection procedure.
        /// </summary>
        private class EmployeeYJTotal {
            public EmployeeYJ Total { get; set; }
            public List<EmployeeYJ> List { get; set; }
        }

        /// <summary>
        /// Picks the key asset figures from the current month's balance sheet by fixed account id.
        /// </summary>
        public override ReportGetImportantAssetResult GetImportantAsset(IDataBase db, RaldalinConfig cfg) {
            var result = new ReportGetImportantAssetResult();

            var list = this._GetBalanceSheet(db, cfg, 0, 0);
            if (list == null || !list.Any()) {
                // Returns an empty result, not null, when no balance data comes back.
                return result;
            }

            // Each figure is the first row with that account id, or 0 when the account is absent.
            result.moneyBalance = list.Find(i => i.atypeId == "0000100001")?.total ?? 0;//现金余额
            result.stockBalance = list.Find(i => i.atypeId == "0000100405")?.total ?? 0;//库存余额
            result.customerOwe = list.Find(i => i.atypeId == "0000100122")?.total ?? 0;//客户集欠
            result.supplierOwe = list.Find(i => i.atypeId == "0000200202")?.total ?? 0;//供应商集欠

            return result;
        }

        /// <summary>
        /// Cash and bank deposit from the current month's balance sheet, each 0 when its account is
        /// missing.
        /// </summary>
        public override ReportGetMoneyDistributionResult GetMoneyDistribution(IDataBase db, RaldalinConfig cfg) {
            var result = new ReportGetMoneyDistributionResult();

            var list = this._GetBalanceSheet(db, cfg, 0, 0);
            if (list == null || !list.Any()) {
                return result;
            }

            result.stockCach = list.Find(i => i.atypeId == "0000100001")?.total ?? 0;//现金
            result.bankDeposit = list.Find(i => i.atypeId == "0000100002")?.total ?? 0;//银行存款

            return result;
        }

        /// <summary>
        /// Paged sales summary per employee, for one shop employee or for all, with overall sums.
        /// </summary>
        public override ReportGetEmployeeSaleSummaryResult<ReportGetEmployeeSaleSummary> GetEmployeeSaleSummary(IDataBase db, RaldalinConfig cfg, ReportGetEmployeeSaleSummaryParam param) {
            var etypeInfo = new ERP.Version.GM.Base.Config().GetEmployeeForReport(db, cfg.shopID, null, null, param.ecEmpId, param.ecEmpNo);
            // Only shop-side identifiers are checked: a failed lookup throws only when ecEmpNo is
            // given or ecEmpId parses to a non-zero integer.
            if (!((string.IsNullOrWhiteSpace(param.ecEmpId) || param.ecEmpId.ToInt32IfNullOrEmpty(0) == 0) && string.IsNullOrWhiteSpace(param.ecEmpNo))) {
                if (etypeInfo == null || string.IsNullOrEmpty(etypeInfo.EtypeID)) {
                    throw new CustomReportException("未找到对应的职员信息，或者没有对应关系");
                }
            }

            // With no employee the procedure receives "%" rather than the empty string used by
            // other reports.
            db.AddInParam("erpEtypeId", etypeInfo?.EtypeID ?? "%");
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);

            DataSet dataSet = db.GetDataSetByProc("Raldalin_Report_GetEmployeeSaleSummary");
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0) {
                return null;
            }

            // Page rows come from table 0, the count from the first cell of table 1, and the
            // quantity, amount and tax sums from the first row of table 2.
            var report = new ReportGetEmployeeSaleSummaryResult<ReportGetEmployeeSaleSummary>() {
                pageIndex = param.pageIndex,
                pageSize = param.pageSize,
                list = dataSet.Tables[0].ToEntitiyList<ReportGetEmployeeSaleSummary>(),
                total = dataSet.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0),
                qtyFactSum = dataSet.Tables[2].Rows[0]["qtyFactSum"].ToDecimalIfNull(0),
                totalFactSum = dataSet.Tables[2].Rows[0]["totalFactSum"].ToDecimalIfNull(0),
                taxTotalFactSum = dataSet.Tables[2].Rows[0]["taxTotalFactSum"].ToDecimalIfNull(0)
            };
            report.pageCount = pageHelper.getPageCount(report.total, report.pageSize);
            return report;
        }
    }
}

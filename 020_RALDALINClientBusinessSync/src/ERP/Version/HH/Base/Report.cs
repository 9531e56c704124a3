/*
 * Builds the shop's ERP reports: each public method turns a request model into stored-procedure
 * parameters on the shared db, runs the procedure, and maps its result tables by position into
 * result models. Reports that filter by employee or customer first resolve ERP ids through Config
 * lookups or the GetErpBtypeId helpers, and several throw CustomReportException when a supplied
 * filter does not resolve. Paged reports read the row count from the first cell of the second
 * table and derive pageCount with pageHelper. Every lookup that also takes db runs before a method
 * stages its parameters or after its procedure returns, not between AddInParam and the procedure
 * call.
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
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using ReportGetEmpSalesPerformanceResult = RALDALIN.Client.Model.LANMENEX.Report.ReportGetEmpSalesPerformanceResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Base
{
    /// <summary>
    /// The class keeps no fields. All state travels through db parameters and the returned models.
    /// The protected helpers _GetBalanceSheet, GetReturneMoney and _getBusinessMoney are shared by
    /// several reports, so changing their parameters or table handling affects each caller.
    /// </summary>
    public class Report : IReport
    {

        /// <summary>
        /// 应收应付统计
        /// Find,TimeRange
        /// </summary>
        /// <returns></returns>
        public override ReportGetBtypeAnalysisResult GetBtypeAnalysis(IDataBase db, RaldalinConfig cfg, ReportGetBtypeAnalysisParam param)
        {
            // The customer is resolved from whichever of the three identifiers the caller gave.
            // Unlike GetProductCategoryAnalysis, an empty result is not rejected here and goes to
            // the procedure unchanged.
            string erpBtypeId = this.GetErpBtypeId(db, cfg, param.erpCustomerId, param.erpCustomerNo, param.ecCustomerId);
            // A blank showStatistics becomes 0. That value later selects an empty statistics list
            // instead of reading the third result table.
            int showStatistics = param.showStatistics.ToInt32IfNullOrEmpty(0);

            db.AddInParam("erpBtypeId", erpBtypeId);
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("dateStart", param.startTime);
            db.AddInParam("dateEnd", param.endTime);
            db.AddInParam("showStatistics", showStatistics);
            // A null statisticsType falls back to "month", so the procedure always receives a
            // grouping value.
            db.AddInParam("statisticsType", param.statisticsType ?? "month");

            var dst = db.GetDataSetByProc("Raldalin_Report_GetBtypeAnalysis");
            // Table 0 holds the header row mapped onto the result, table 1 the totals and table 2
            // the optional statistics. The procedure's table order is therefore part of the
            // contract.
            ReportGetBtypeAnalysisResult result = dst.Tables[0].ToEntity<ReportGetBtypeAnalysisResult>();

            //统计总数
            DataTable dtTotal = dst.Tables[1];
            // Only the first totals row is read. When that table has no rows, the four totals and
            // balanceTotal keep whatever ToEntity produced. When a row exists, balanceTotal is set
            // to "0" whatever the other totals are.
            if (dtTotal.Rows.Count > 0)
            {
                result.arTotal = dtTotal.Rows[0]["ArTotal"].ToString();
                result.apTotal = dtTotal.Rows[0]["ApTotal"].ToString();
                result.yrTotal = dtTotal.Rows[0]["YrTotal"].ToString();
                result.ypTotal = dtTotal.Rows[0]["YpTotal"].ToString();
                result.balanceTotal = "0";
            }

            // Any positive value switches statistics on: showStatistics "2" reads table 2 just as
            // "1" does. Zero or a blank request gives an empty list rather than null.
            if (showStatistics > 0)
            {
                result.statistics = dst.Tables[2].ToEntitiyList<ReportGetBtypeAnalysisstatisticsResult>();
            }
            else
            {
                result.statistics = new List<ReportGetBtypeAnalysisstatisticsResult>();
            }

            return result;
        }

        /// <summary>
        /// 商品统计
        /// FindForSkuId,TimeRange2
        /// </summary>
        /// <returns></returns>
        public override ReportGetProductAnalysisPageResult GetProductAnalysis(IDataBase db, RaldalinConfig cfg, ReportGetProductAnalysisParam param)
        {
            // Both id lists start empty, so the two table parameters below are still added when
            // the request carries no ids.
            List<EcIdParam> erpCustomerInfo = new List<EcIdParam>();
            List<EcIdParam> erpProdutIds = new List<EcIdParam>();

            if (!string.IsNullOrWhiteSpace(param.ecCusIds))
            {
                // The comma list drops blank entries and duplicates before mapping: "a,,b,a"
                // becomes two EcIdParam items with ecId a and b.
                erpCustomerInfo = param.ecCusIds.ToStringList(',').Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().Select(i => { return new EcIdParam { ecId = i }; }).ToList();
            }
            if (!string.IsNullOrWhiteSpace(param.ecSkuIds))
            {
                erpProdutIds = param.ecSkuIds.ToStringList(',').Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().Select(i => { return new EcIdParam { ecId = i }; }).ToList();
            }

            // Each dictionary key is a property of the item type and its value the column it is
            // written under, as the EtypeInfo mapping in GetEmpSalesPerformanceList shows. Both
            // lists here use the single column ecId.
            Dictionary<string, string> cusDic = new Dictionary<string, string>();
            Dictionary<string, string> empDic = new Dictionary<string, string>();

            cusDic["ecId"] = "ecId";
            empDic["ecId"] = "ecId";

            RaldalinTableParamHelper.addRaldalinParamTable<EcIdParam>(db, erpCustomerInfo, cusDic, "RaldalinTableParam_EcCusId");
            // The SKU id table is built with empDic, which holds the same single ecId mapping as
            // cusDic. The table name alone tells the two parameters apart.
            RaldalinTableParamHelper.addRaldalinParamTable<EcIdParam>(db, erpProdutIds, empDic, "RaldalinTableParam_EcSkuId");

            // An unrecognised billType falls back to sale. The enum name, not its number, is sent
            // to the procedure.
            ReportGetAnalysisBillType _billType = param.billType.ToEnum(ReportGetAnalysisBillType.sale);

            db.AddInParam("billType", _billType.ToString());
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("sortType", param.sortType);
            db.AddInParam("byEcSkuIdsSort", param.byEcSkuIdsSort);
            db.AddInParam("isHideZero", param.isHideZero);

            var ds = db.GetDataSetByProc("Raldalin_Report_GetProductAnalysis");

            // A missing dataset or one with no tables gives null rather than an empty page. Once
            // any table exists, tables 1 and 2 are read without checks, so the procedure must
            // return all three.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) { return null; }
            ReportGetProductAnalysisPageResult result = new ReportGetProductAnalysisPageResult();
            result.list = ds.Tables[0].ToEntitiyList<ReportGetProductAnalysisResult>();
            // The row count comes from the first cell of table 1, with 0 as the fallback given to
            // ToInt32IfNull.
            result.total = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            result.pageIndex = param.pageIndex;
            result.pageSize = param.pageSize;
            // pageIndex and pageSize are echoed from the request. pageCount is derived from the
            // procedure's total and the requested page size.
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            // Table 2 carries the grand totals for the filtered set in a single row. Each field
            // falls back to 0 through the IfNull conversions.
            result.salesNumTotal = ds.Tables[2].Rows[0]["salesNumTotal"].ToDecimalIfNull(0m);
            result.billNumTotal = ds.Tables[2].Rows[0]["billNumTotal"].ToInt32IfNull(0);
            result.salesAmountTotal = ds.Tables[2].Rows[0]["salesAmountTotal"].ToDecimalIfNull(0m);
            result.salesAmountTaxedTotal = ds.Tables[2].Rows[0]["salesAmountTaxedTotal"].ToDecimalIfNull(0m);
            result.grossProfitTotal = ds.Tables[2].Rows[0]["grossProfitTotal"].ToDecimalIfNull(0m);

            return result;
        }

        /// <summary>
        /// 商品类别统计
        /// FindForCatgoryId,TimeRange
        /// </summary>
        /// <returns></returns>
        public override ApiPageResult<ReportGetProductCategoryAnalysisResult> GetProductCategoryAnalysis(IDataBase db, RaldalinConfig cfg, ReportGetProductCategoryAnalysisParam param)
        {
            // A customer is mandatory here. If no ERP customer id resolves, the report stops with
            // CustomReportException before any parameter is staged on db.
            string erpBtypeId = this.GetErpBtypeId(db, cfg, param.erpCustomerId, param.erpCustomerNo, param.ecCustomerId);       
            if (string.IsNullOrEmpty(erpBtypeId))
            {
                throw new CustomReportException("提供的客户信息有误，或者没有对应关系");
            }

            db.AddInParam("erpBtypeId", erpBtypeId);
            db.AddInParam("shopId", cfg.shopID);
            // An empty parentCatgoryId is always sent; this method takes no parent category from
            // the request.
            db.AddInParam("parentCatgoryId", "");
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);

            var ds = db.GetDataSetByProc("Raldalin_Report_GetProductCategoryAnalysis");
            ApiPageResult<ReportGetProductCategoryAnalysisResult> result = new ApiPageResult<ReportGetProductCategoryAnalysisResult>();
            // The category report is not paged. The whole list is one page, so total is the list
            // count and pageCount is fixed at 1; pageIndex and pageSize keep their defaults.
            var result1 = ds.Tables[0].ToEntitiyList<ReportGetProductCategoryAnalysisResult>();
            result.list = result1;
            result.total = result1.Count;
            result.pageCount = 1;

            return result;
        }


        /// <summary>
        /// 经手人提成
        /// FindListForEmpID,TimeRange2
        /// </summary>
        /// <returns></returns>
        public override ApiPageResult<ReportGetEmpBrokerageResult> GetEmpBrokerageList(IDataBase db, RaldalinConfig cfg, ReportGetEmpBrokerageParam param)
        {

            // A null request is rejected before the employee lookup reads its fields.
            if (param == null)
            {
                throw new CustomReportException("参数不能为空");
            }

            Config erpconfig = new Config();
            // The employee can be named by any of four identifiers. The lookup runs on db before
            // this method stages its own parameters.
            EtypeInfo etypeInfo = erpconfig.GetEmployeeForReport(db, cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, param.ecEmpNo);

            // An employee filter counts as given when any identifier is non-blank, but ecEmpId
            // must also parse to a non-zero number. For example, ecEmpId "0" with the others blank
            // counts as no filter: nothing is thrown and the report covers all employees.
            if (!string.IsNullOrWhiteSpace(param.erpEmpId)
                || !string.IsNullOrWhiteSpace(param.erpEmpNo)
                || (!string.IsNullOrWhiteSpace(param.ecEmpId) && param.ecEmpId.ToInt32IfNullOrEmpty(0) != 0)
                || !string.IsNullOrWhiteSpace(param.ecEmpNo)
                )
            {
                if (etypeInfo == null || string.IsNullOrEmpty(etypeInfo.EtypeID))
                {
                    throw new CustomReportException("未找到对应的职员信息，或者没有对应关系");
                }
            }

            // Without a resolved employee, ETypeID is sent as "00000", the same value sent for
            // PTypeID, BTypeID and DTypeID below.
            string erpETypeId = (etypeInfo == null || string.IsNullOrEmpty(etypeInfo.EtypeID)) ? "00000" : etypeInfo.EtypeID;
                       
            db.AddInParam("ENDDate", param.endTime);
            db.AddInParam("PTypeID", "00000");
            db.AddInParam("BTypeID", "00000");
            db.AddInParam("ETypeID", erpETypeId);
            db.AddInParam("DTypeID", "00000");
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetEmpBrokerageList");
            ApiPageResult<ReportGetEmpBrokerageResult> result = new ApiPageResult<ReportGetEmpBrokerageResult>
            {
                pageIndex = param.pageIndex,
                pageSize = param.pageSize
            };
            // With fewer than two tables, the list stays null and total keeps its default.
            // pageCount is still computed from that total after the block.
            if (ds != null && ds.Tables.Count > 1)
            {
                List<ReportGetEmpBrokerageResult> list = new List<ReportGetEmpBrokerageResult>();
                DataTable dtComm = null;
                var mainTab = ds.Tables[0];
                int rowCount;
                // Each row of table 0 is one employee. For every row the loop makes three more
                // database calls: employee info, salesman relation and the pick-up statistic. The
                // number of calls therefore grows with the page size.
                foreach (var item in mainTab.Select())
                {
                    ReportGetEmpBrokerageResult resultItem = new ReportGetEmpBrokerageResult();
                    resultItem.empId = item["TYPEID"].ToString();
                    // If the ERP employee is not found, empNo stays unset, and the relation lookup
                    // below runs with that unset number.
                    var empInfo = erpconfig.GetEmployeeInfoByETypeID(db, resultItem.empId);
                    if (empInfo != null)
                    {
                        resultItem.empNo = empInfo.EUserCode;
                        resultItem.empName = empInfo.EFullName;
                    }
                    // The relation lookup asks for page 1 of size 1 and keeps only the first
                    // match. The rowCount output is not used.
                    var raldalinEmpRelations = erpconfig.GetRaldalinEmployeeSalesManRelations(db, resultItem.empNo, "", "1", cfg.shopID, 1, 1, out rowCount);
                    var raldalinEmpRelation = raldalinEmpRelations?.FirstOrDefault();
                    if (raldalinEmpRelation != null)
                    {
                        resultItem.ecEmpId = raldalinEmpRelation.EcShopSalesManID.ToString();
                        resultItem.ecEmpNo = raldalinEmpRelation.EcShopSalesManNo;
                        resultItem.ecEmpName = raldalinEmpRelation.EcShopSalesManName;
                    }
                    resultItem.total = item["tctotal"].ToString();
                    // unbrokerage, like teamTotal further down, is always returned as an empty
                    // string.
                    resultItem.unbrokerage = "";
                    //提取
                    db.AddInParam("cmode", "e");
                    db.AddInParam("sztypeid", resultItem.empId);
                    db.AddInParam("szPtypeid", "00000");
                    db.AddInParam("szEtypeid", "00000");
                    db.AddInParam("szDtypeid", "00000");
                    db.AddInParam("szbegindate", param.startTime);
                    db.AddInParam("szenddate", param.endTime);
                    // The voucher types go to the procedure as one comma-separated string, not as
                    // a table parameter.
                    db.AddInParam("szvchtype", "11,45,305,141,160,4,215");
                    db.AddInParam("operatorid", "00000");
                    dtComm = db.GetDataTableByProc("p_hh_GETPickUpStat");
                    // brokerage stays empty when the statistic returns no row. Otherwise it takes
                    // the first row's tctotal, which is separate from total, taken earlier from
                    // the main table's own tctotal.
                    resultItem.brokerage = "";
                    if (dtComm != null && dtComm.Rows.Count > 0)
                    {
                        resultItem.brokerage = dtComm.Rows[0]["tctotal"].ToString();
                    }
                    resultItem.teamTotal = "";
                    list.Add(resultItem);
                }
                result.list = list;
                // total is the first cell of table 1, not the length of the list built above.
                result.total = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            }
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            return result;
        }
        /// <summary>
        /// 经手人提成
        /// TableForEmpID,TimeRange
        /// </summary>
        /// <returns></returns>
        public override ApiPageResult<ReportGetEmpBrokerageDetailResult> GetEmpBrokerageDetail(IDataBase db, RaldalinConfig cfg, ReportGetEmpBrokerageParam param)
        {
            // Unlike the list report, the detail report needs a resolved employee whether or not
            // an identifier was supplied. A null or unresolved result always throws.
            if (param == null)
            {
                throw new CustomReportException("参数不能为空");
            }
            Config erpconfig = new Config();
            EtypeInfo etypeInfo = erpconfig.GetEmployeeForReport(db, cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, param.ecEmpNo);

            if (etypeInfo == null || string.IsNullOrEmpty(etypeInfo.EtypeID))
            {
                throw new CustomReportException("未找到对应的职员信息，或者没有对应关系");
            }

            string erpETypeId =  etypeInfo.EtypeID;
             
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("ENDDate", param.endTime);
            db.AddInParam("ETypeID", erpETypeId);
            db.AddInParam("DTypeID", "00000");
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetEmpBrokerageDetail");
            ApiPageResult<ReportGetEmpBrokerageDetailResult> result = new ApiPageResult<ReportGetEmpBrokerageDetailResult>
            {
                pageIndex = param.pageIndex,
                pageSize = param.pageSize
            };
            if (ds != null && ds.Tables.Count > 1)
            {
                List<ReportGetEmpBrokerageDetailResult> list = new List<ReportGetEmpBrokerageDetailResult>();
                var mainTab = ds.Tables[0];
                int rowCount;
                foreach (var item in mainTab.Select())
                {
                    ReportGetEmpBrokerageDetailResult resultItem = new ReportGetEmpBrokerageDetailResult();
                    // empId comes from each row, but empNo and empName come from the one resolved
                    // employee. Every row therefore carries the same number and name.
                    resultItem.empId = item["EtypeID"].ToString();
                    resultItem.empNo = etypeInfo.EUserCode;
                    resultItem.empName = etypeInfo.EFullName;
                    // The relation lookup repeats for each row with the same employee number, so
                    // each row gets the same ec salesman fields.
                    var raldalinEmpRelations = erpconfig.GetRaldalinEmployeeSalesManRelations(db, resultItem.empNo, "", "1", cfg.shopID, 1, 1, out rowCount);
                    var raldalinEmpRelation = raldalinEmpRelations?.FirstOrDefault();
                    if (raldalinEmpRelation != null)
                    {
                        resultItem.ecEmpId = raldalinEmpRelation.EcShopSalesManID.ToString();
                        resultItem.ecEmpNo = raldalinEmpRelation.EcShopSalesManNo;
                        resultItem.ecEmpName = raldalinEmpRelation.EcShopSalesManName;
                    }
                    resultItem.businessNo = item["Number"].ToString();
                    resultItem.salesAmount = item["SaleTotal"].ToString();
                    resultItem.brokerage = item["tctotal"].ToString();
                    resultItem.startTime = item["BeginDate"].ToString();
                    resultItem.endTime = item["EndDate"].ToString();
                    // settleTime is filled from the same EndDate column as endTime.
                    resultItem.settleTime = item["EndDate"].ToString();
                    list.Add(resultItem);
                }
                result.list = list;
                result.total = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            }
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            return result;
        }



        /// <summary>
        /// 店员销售
        /// FindListEmpID,TimeRange2
        /// </summary>
        /// <returns></returns>
        public override ReportGetEmpSalesPerformanceListPageResult GetEmpSalesPerformanceList(IDataBase db, RaldalinConfig cfg, ReportGetEmpSalesPerformanceListParam param)
        {
            // The three comma lists go to one employee lookup. Each list is handed over as given,
            // without the blank and duplicate filtering used for customer ids.
            List<string> erpEmpIds = param.erpEmpIds.ToStringList(',');
            List<string> erpEmpNos = param.erpEmpNos.ToStringList(',');
            List<string> ecEmpIds = param.ecEmpIds.ToStringList(',');
            Config erpconfig = new Config();
            var erpEmpInfo = erpconfig.GetEmployeeListForReport(db, cfg, erpEmpIds, erpEmpNos, ecEmpIds);
            //根据传入的电商店员去匹配ERP店员，匹配不到的给一个空ERP店员ID，下面sql去查询时候不会查到
            List<EcIdParam> erpCustomerInfo = new List<EcIdParam>();
            // Worked case: ecEmpIds "7,9" where only 7 maps to an ERP employee. An EtypeInfo with
            // EcShopEmployeeID "9" and no EtypeID is appended, so the table parameter still holds
            // a row for 9. The Find call needs the lookup to return a list, not null.
            if (ecEmpIds != null && ecEmpIds.Count > 0)
            {
                ecEmpIds.ForEach(i =>
                {
                    if (erpEmpInfo.Find(j => j.EcShopEmployeeID == i) == null)
                    {
                        erpEmpInfo.Add(new EtypeInfo { EcShopEmployeeID = i });
                    }
                });
            }
            //传了客户ID，需要作为参数传入
            if (!string.IsNullOrWhiteSpace(param.ecCusIds))
            {
                erpCustomerInfo = param.ecCusIds.ToStringList(',').Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().Select(i => { return new EcIdParam { ecId = i }; }).ToList();
            }

            Dictionary<string, string> empDic = new Dictionary<string, string>();
            Dictionary<string, string> cusDic = new Dictionary<string, string>();

            // The employee table has two columns: ecId filled from EcShopEmployeeID and erpTypeId
            // filled from EtypeID.
            empDic["EcShopEmployeeID"] = "ecId";
            empDic["EtypeID"] = "erpTypeId";
            cusDic["ecId"] = "ecId";

            RaldalinTableParamHelper.addRaldalinParamTable<EtypeInfo>(db, erpEmpInfo, empDic, "RaldalinTableParam_EcEmpInfo");
            RaldalinTableParamHelper.addRaldalinParamTable<EcIdParam>(db, erpCustomerInfo, cusDic, "RaldalinTableParam_EcCusId");

            // As in GetProductAnalysis, an unknown billType becomes sale and is sent by name.
            ReportGetAnalysisBillType _billType = param.billType.ToEnum(ReportGetAnalysisBillType.sale);

            db.AddInParam("billType", _billType.ToString());
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("sortType", param.sortType);
            db.AddInParam("exceptReturnMoney", param.exceptReturnMoney);
            db.AddInParam("isHideZero", param.isHideZero);

            var ds = db.GetDataSetByProc("Raldalin_Report_GetEmpSalesPerformanceList");

            // This report has the same three-table contract as the product report. A missing
            // dataset gives null, and tables 1 and 2 are read unchecked after that.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) { return null; }
            ReportGetEmpSalesPerformanceListPageResult result = new ReportGetEmpSalesPerformanceListPageResult();
            result.list = ds.Tables[0].ToEntitiyList<ReportGetEmpSalesPerformanceListResult>();
            result.total = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            result.pageIndex = param.pageIndex;
            result.pageSize = param.pageSize;
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            // Table 2 holds the grand-total row; each field falls back to 0 through the IfNull
            // conversions.
            result.salesNumTotal = ds.Tables[2].Rows[0]["salesNumTotal"].ToDecimalIfNull(0m);
            result.billNumTotal = ds.Tables[2].Rows[0]["billNumTotal"].ToInt32IfNull(0);
            result.salesAmountTotal = ds.Tables[2].Rows[0]["salesAmountTotal"].ToDecimalIfNull(0m);
            result.salesAmountTaxedTotal = ds.Tables[2].Rows[0]["salesAmountTaxedTotal"].ToDecimalIfNull(0m);
            result.grossProfitTotal = ds.Tables[2].Rows[0]["grossProfitTotal"].ToDecimalIfNull(0m);

            return result;
        }

        /// <summary>
        /// 店员业绩
        /// TableForEmpID
        /// </summary>
        /// <returns></returns>
        public override ReportGetEmpSalesPerformanceResult GetEmpSalesPerformance(IDataBase db, RaldalinConfig cfg, ReportGetEmpSalesPerformanceParam param)
        {
            // The employee is optional here. If nothing resolves, erpEtypeId is sent as null and
            // the return money lookup below receives an empty id.
            EtypeInfo etypeInfo = new Config().GetEmployeeForReport(db, cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, param.ecEmpNo);
            db.AddInParam("erpEtypeId", etypeInfo?.EtypeID);
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);

            // Out-of-range display types are overwritten on the request object itself. For
            // example, 0, 3 or -1 become daySeries, while 1 and 2 pass through unchanged.
            if (param.distributionDetailDisPlayType <= 0 || param.distributionDetailDisPlayType > 2)
            {
                param.distributionDetailDisPlayType = (int)EReportGetEmpSalesPerformanceParamDistributionDetailDisPlayType.daySeries;
            }

            db.AddInParam("displayType", param.distributionDetailDisPlayType);
            // erpEmpIds is always sent empty; the single employee reaches the procedure only
            // through erpEtypeId.
            db.AddInParam("erpEmpIds", "");
            var ds = db.GetDataSetByProc("Raldalin_Report_GetEmpSalesPerformance");

            // Only a missing dataset is rejected. Tables 0 to 6 are then read by position, so the
            // procedure must return seven tables.
            if (ds == null || ds.Tables == null) { return null; }
            // Table 0 is a single summary row. It supplies online and offline amounts and
            // quantities plus the added and buying customer counts.
            var firstTab = ds.Tables[0].ToEntity<ReportGetEmpSalesPerformanceViewModel>();
            ReportGetEmpSalesPerformanceResult result = new ReportGetEmpSalesPerformanceResult();
            // returneMoney is computed inside the initializer, after the main procedure has
            // returned. With no resolved employee it passes "", which makes GetReturneMoney sum
            // every row instead of picking one employee.
            result.distribution = new Distribution()
            {
                saleTotal = new NumModel() { online = firstTab.OnLineTotal.ToString(), offline = firstTab.OffLineTotal.ToString() },
                saleNum = new NumModel() { online = firstTab.OnLineQty.ToString(), offline = firstTab.OffLineQty.ToString() },
                returneMoney = GetReturneMoney(db, cfg, param.startTime, param.endTime, etypeInfo?.EtypeID??""),
                addCustomerCount = firstTab.addCustomerCount,
                buyCustomerCount = firstTab.buyCustomerCount
            };

            // Tables 1 to 3 are amount series (online, offline, all) and tables 4 to 6 are
            // quantity series in the same order. Each becomes a list of date and string value
            // pairs, and a null list stays null in the result.
            var onlineTotalModel = ds.Tables[1].ToEntitiyList<TotalDate>();
            var offlineTotalModel = ds.Tables[2].ToEntitiyList<TotalDate>();
            var allTotalModel = ds.Tables[3].ToEntitiyList<TotalDate>();

            var onlineQtyModel = ds.Tables[4].ToEntitiyList<QtyDate>();
            var offlineQtyModel = ds.Tables[5].ToEntitiyList<QtyDate>();
            var allQtyModel = ds.Tables[6].ToEntitiyList<QtyDate>();

            result.distributionDetail = new DistributionDetail()
            {
                saleTotal = new SaleTotal()
                {
                    online = onlineTotalModel == null ? null : onlineTotalModel.Select(i => new DateTotalModel() { total = i.Total.ToString(), date = i.Date }).ToList(),
                    offline = offlineTotalModel == null ? null : offlineTotalModel.Select(i => new DateTotalModel() { total = i.Total.ToString(), date = i.Date }).ToList(),
                    all = allTotalModel == null ? null : allTotalModel.Select(i => new DateTotalModel() { total = i.Total.ToString(), date = i.Date }).ToList()
                },
                saleNum = new SaleNum()
                {
                    online = onlineQtyModel == null ? null : onlineQtyModel.Select(i => new DateNumModel() { num = i.Qty.ToString(), date = i.Date }).ToList(),
                    offline = offlineQtyModel == null ? null : offlineQtyModel.Select(i => new DateNumModel() { num = i.Qty.ToString(), date = i.Date }).ToList(),
                    all = allQtyModel == null ? null : allQtyModel.Select(i => new DateNumModel() { num = i.Qty.ToString(), date = i.Date }).ToList()

                },
            };

            return result;
        }


        /// <summary>
        /// 客户业务统计
        /// FindListForCustomerID,TimeRange2
        /// </summary>
        /// <returns></returns>
        public override ReportGetCustomerBizInfoListPageResult GetCustomerBizInfoList(IDataBase db, RaldalinConfig cfg, ReportGetCustomerBizInfoListParam param)
        {
            // As in the product report, ids are filtered and de-duplicated. An empty table
            // parameter is still added when no customer is given.
            List<EcIdParam> erpCustomerInfo = new List<EcIdParam>();
            //传了客户ID，需要作为参数传入
            if (!string.IsNullOrWhiteSpace(param.ecCusIds))
            {
                erpCustomerInfo = param.ecCusIds.ToStringList(',').Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().Select(i => { return new EcIdParam { ecId = i }; }).ToList();
            }

            Dictionary<string, string> cusDic = new Dictionary<string, string>();
            cusDic["ecId"] = "ecId";
            RaldalinTableParamHelper.addRaldalinParamTable<EcIdParam>(db, erpCustomerInfo, cusDic, "RaldalinTableParam_EcCusId");

            // Unknown billType falls back to sale and is sent by name.
            ReportGetAnalysisBillType _billType = param.billType.ToEnum(ReportGetAnalysisBillType.sale);

            db.AddInParam("billType", _billType.ToString());
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("sortType", param.sortType);
            db.AddInParam("exceptReturnMoney", param.exceptReturnMoney);
            db.AddInParam("byEcCusIdsSort", param.byEcCusIdsSort);
            db.AddInParam("isHideZero", param.isHideZero);

            var ds = db.GetDataSetByProc("Raldalin_Report_GetCustomerBizInfoList");

            // A missing dataset or no tables gives null. Tables 1 and 2 are then read unchecked.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) { return null; }
            ReportGetCustomerBizInfoListPageResult result = new ReportGetCustomerBizInfoListPageResult();
            result.list = ds.Tables[0].ToEntitiyList<ReportGetCustomerBizInfoListResult>();
            result.total = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            result.pageIndex = param.pageIndex;
            result.pageSize = param.pageSize;
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            result.salesNumTotal = ds.Tables[2].Rows[0]["salesNumTotal"].ToDecimalIfNull(0m);
            result.billNumTotal = ds.Tables[2].Rows[0]["billNumTotal"].ToInt32IfNull(0);
            result.salesAmountTotal = ds.Tables[2].Rows[0]["salesAmountTotal"].ToDecimalIfNull(0m);
            result.salesAmountTaxedTotal = ds.Tables[2].Rows[0]["salesAmountTaxedTotal"].ToDecimalIfNull(0m);
            result.grossProfitTotal = ds.Tables[2].Rows[0]["grossProfitTotal"].ToDecimalIfNull(0m);
            // Beyond the shared totals, table 2 also holds current-month and past-month bill
            // counts and amounts and the receivable total. Each falls back to 0.
            result.currentMonthBillNumTotal = ds.Tables[2].Rows[0]["currentMonthBillNumTotal"].ToDecimalIfNull(0m);
            result.currentMonthBillAmountTotal = ds.Tables[2].Rows[0]["currentMonthBillAmountTotal"].ToDecimalIfNull(0m);
            result.pastMonthBillNumTotal = ds.Tables[2].Rows[0]["pastMonthBillNumTotal"].ToDecimalIfNull(0m);
            result.pastMonthBillAmountTotal = ds.Tables[2].Rows[0]["pastMonthBillAmountTotal"].ToDecimalIfNull(0m);
            result.arTotal = ds.Tables[2].Rows[0]["arTotal"].ToDecimalIfNull(0m);

            return result;
        }

        /// <summary>
        /// 客户业务提醒
        /// TableForEmpID
        /// </summary>
        /// <returns></returns>
        public override ReportGetCustomerBizWarningResult GetCustomerBizWarning(IDataBase db, RaldalinConfig cfg, ReportGetCustomerBizWarningParam param)
        {
            // An employee identifier is optional, but one that is supplied must resolve. As
            // elsewhere, ecEmpId "0" counts as not supplied.
            EtypeInfo etypeInfo = new Config().GetEmployeeForReport(db, cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, param.ecEmpNo);
            if (!string.IsNullOrWhiteSpace(param.erpEmpId)
               || !string.IsNullOrWhiteSpace(param.erpEmpNo)
               || (!string.IsNullOrWhiteSpace(param.ecEmpId) && param.ecEmpId.ToInt32IfNullOrEmpty(0) != 0)
               || !string.IsNullOrWhiteSpace(param.ecEmpNo)
               )
            {
                if (etypeInfo == null || string.IsNullOrEmpty(etypeInfo.EtypeID))
                {
                    throw new CustomReportException("未找到对应的职员信息，或者没有对应关系");
                }
            }

            // Without an employee filter, erpEtypeId is sent as null.
            db.AddInParam("erpEtypeId", etypeInfo?.EtypeID);
            db.AddInParam("shopId", cfg.shopID);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetCustomerBizWarning");
            // Exactly two tables are required. Table 0 maps to the order summary and table 1 to
            // the pay summary, each as a single entity.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2) { return null; }
            return new ReportGetCustomerBizWarningResult()
            {
                order = ds.Tables[0].ToEntity<ReportGetCustomerBizWarningOrderResult>(),
                pay = ds.Tables[1].ToEntity<ReportGetCustomerBizWarningPayResult>()
            };
        }


        /// <summary>
        /// 客户业务提醒-本月单据统计详情
        ///  FindListForCustomerID,TimeRange2
        /// </summary>
        /// <returns></returns>
        public override ApiPageResult<ReportGetCustomerBizWarningOrderListResult> GetCustomerBizWarningOrderList(IDataBase db, RaldalinConfig cfg, ReportGetCustomerBizWarningOrderListParam param)
        {
            // The employee rule matches GetCustomerBizWarning: a supplied identifier that does not
            // resolve throws before any parameter is staged.
            EtypeInfo etypeInfo = new Config().GetEmployeeForReport(db, cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, param.ecEmpNo);

            if (!string.IsNullOrWhiteSpace(param.erpEmpId)
                || !string.IsNullOrWhiteSpace(param.erpEmpNo)
                || (!string.IsNullOrWhiteSpace(param.ecEmpId) && param.ecEmpId.ToInt32IfNullOrEmpty(0) != 0)
                || !string.IsNullOrWhiteSpace(param.ecEmpNo)
                )
            {
                if (etypeInfo == null || string.IsNullOrEmpty(etypeInfo.EtypeID))
                {
                    throw new CustomReportException("未找到对应的职员信息，或者没有对应关系");
                }
            }
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("erpEtypeId", etypeInfo?.EtypeID);
            // An unknown disPlayType falls back to saleOut and is sent as its number, whereas
            // billType in other reports is sent by name.
            ReportGetCustomerBizWarningOrderListParamDisPlayType disPlay = param.disPlayType.ToEnum(ReportGetCustomerBizWarningOrderListParamDisPlayType.saleOut);
            db.AddInParam("disPlayType", (int)disPlay);

            var ds = db.GetDataSetByProc("Raldalin_Report_GetCustomerBizWarningOrderList");
            // Exactly two tables are required: the page rows and a one-cell total.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2) { return null; }
            List<ReportGetCustomerBizWarningOrderListResult> dataList = ds.Tables[0].ToEntitiyList<ReportGetCustomerBizWarningOrderListResult>();
            int total = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            return new ApiPageResult<ReportGetCustomerBizWarningOrderListResult>()
            {
                pageIndex = param.pageIndex,
                pageSize = param.pageSize,
                pageCount = pageHelper.getPageCount(total, param.pageSize),
                list = dataList,
                total = total
            };
        }


        /// <summary>
        /// 应收款最多的客户
        /// </summary>
        /// <returns></returns>
        public override ApiPageResult<ReportGetCustomerBizWarningPayListResult> GetCustomerBizWarningPayList(IDataBase db, RaldalinConfig cfg, ReportGetCustomerBizWarningPayListParam param)
        {
            // The comma-split ids go through the string-list overload of the table parameter
            // helper, without the EcIdParam mapping the other reports build.
            RaldalinTableParamHelper.addRaldalinParamTable(db, param.ecCusIds.ToStringList(','));

            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            // An unknown orderBy falls back to cpm and is sent to sortType as the enum's number.
            ECustomerBizWarningPayOrderBy orderBy = param.orderBy.ToEnum(ECustomerBizWarningPayOrderBy.cpm);
            db.AddInParam("sortType", (int)orderBy);
            db.AddInParam("isPaddingNoRelationEcCusIds", param.isPaddingNoRelationEcCusIds);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetCustomerBizWarningPayList");
            // Only a missing dataset or one with no tables gives null. Table 1 is read unchecked
            // once table 0 exists.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) { return null; }
            ApiPageResult<ReportGetCustomerBizWarningPayListResult> result = new ApiPageResult<ReportGetCustomerBizWarningPayListResult>()
            {
                pageIndex = param.pageIndex,
                pageSize = param.pageSize,
                list = ds.Tables[0].ToEntitiyList<ReportGetCustomerBizWarningPayListResult>(),
                total = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0)
            };
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            return result;
        }

        /// <summary>
        /// 客户往来统计
        /// FindByGroup ,TimeRange2
        /// </summary>
        /// <returns></returns>
        public override ReportGetBtypeAnalysisByEmpResult GetBtypeAnalysisByEmp(IDataBase db, RaldalinConfig cfg, ReportGetBtypeAnalysisByEmpParam param)
        {
            // The shop customer ids are turned into one joined ERP id string. A null result is
            // sent as "", and the employee filter is always empty in this report.
            var erpCustomerIds = this.GetErpBtypeIdList(db, cfg, ecBTypeIds: param.ecCusIds, byCache: true);
            db.AddInParam("erpEtypeId", "");
            db.AddInParam("erpBTypeIds", erpCustomerIds ?? "");
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("STypeId", "00000");

            var ds = db.GetDataSetByProc("Raldalin_Report_GetBtypeAnalysisByEmp");
            // Only a null dataset or table collection is rejected; tables 0, 1 and 2 are then read
            // by position.
            if (ds == null || ds.Tables == null) { return null; }
            ReportGetBtypeAnalysisByEmpResult result = ds.Tables[0].ToEntity<ReportGetBtypeAnalysisByEmpResult>();
            //统计总数
            DataTable dtTotal = ds.Tables[2];
            if (dtTotal.Rows.Count > 0)
            {
                // Unlike GetBtypeAnalysis, which takes the first totals row, this sums each column
                // over all rows with DataTable.Compute. For example, two rows with ArTotal 100 and
                // 50 give 150.
                result.arTotal = dtTotal.Compute("sum(ArTotal)","").ToString();
                result.apTotal = dtTotal.Compute("sum(ApTotal)", "").ToString();
                result.yrTotal = dtTotal.Compute("sum(YrTotal)", "").ToString();
                result.ypTotal = dtTotal.Compute("sum(YpTotal)", "").ToString();
                result.balanceTotal = "0";
            }
            // statistics is always assigned from table 1, whether or not the totals table had
            // rows.
            result.statistics = ds.Tables[1].ToEntitiyList<ReportGetBtypeAnalysisItem>();
            return result;
        }

        /// <summary>
        /// 客户往来统计-增加职员和客户筛选条件
        /// </summary>
        /// <returns></returns>
        public override ReportGetBtypeRelationshipByEmpResult GetBtypeRelationshipByEmp(IDataBase db, RaldalinConfig cfg, ReportGetBtypeRelationshipByEmpParam param)
        {
            // The employee is resolved from ERP id, ERP number or ec id only; ecEmpNo is passed as
            // an empty string.
            EtypeInfo etypeInfo = new Config().GetEmployeeForReport(db, cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, "");

            var erpBtypeIds = this.GetErpBtypeIdList(db, cfg, ecBTypeIds: param.ecCusIds, byCache: true);
            db.AddInParam("erpEtypeId", etypeInfo?.EtypeID ?? "");
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("erpBtypeIds", erpBtypeIds);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("STypeId", "00000");
            // An unknown dateType falls back to order and is sent as its number.
            db.AddInParam("dateType", (int)param.dateType.ToEnum(ReportGetBtypeRelationshipByEmpDateType.order));

            var dst = db.GetDataSetByProc("Raldalin_Report_GetBtypeRelationshipByEmp");
            // Exactly two tables are required, and a null header row also gives null.
            if (dst == null || dst.Tables == null || dst.Tables.Count != 2) { return null; }
            var ds = dst.Tables[0].ToEntity<ReportGetBtypeRelationshipByEmpResult>();
            if(ds==null)
            {
                return null;
            }
            ds.statistics = dst.Tables[1].ToEntitiyList<ReportGetBtypeRelationshipByEmpStatistics>();
            // Each statistics row receives the header's cusTotalCount, so every row carries the
            // overall customer count.
            for (int i = 0; i < ds.statistics.Count; i++)
            {
                ds.statistics[i].cusTotalCount = ds.cusTotalCount;
            }
            return ds;
        }

        /// <summary>
        /// 销售人员绩效 - 通过ERP客户id查询数据
        /// </summary>
        public override ApiPageResult<ReportGetEmpSaleResultListResult> GetEmpSaleResultList(IDataBase db, RaldalinConfig cfg, ReportGetEmpSaleResultList param)
        {
            // Employees are resolved through the IConfig that SyncFactory returns for this shop
            // id, not through a new Config as in the other reports.
            IConfig _iconfig = SyncFactory.GetConfig(cfg.shopID.ToString());

            // Only the ec identifiers name the single employee; the ERP id and number are passed
            // as null.
            EtypeInfo etypeInfo = _iconfig.GetEmployeeForReport(db, cfg.shopID, null, null, param.ecEmpId, param.ecEmpNo);

            List<string> ecEmpIds = param.ecEmpIds.ToStringList(',');
            //把传入的电商id转成erp的id
            var erpEmpIds = _iconfig.GetEmployeeListForReport(db, cfg, null, null, ecEmpIds).Select(i => i.EtypeID).Distinct();

            db.AddInParam("erpEtypeId", etypeInfo?.EtypeID ?? "");
            db.AddInParam("ecEmpName", param.ecEmpName ?? "");
            db.AddInParam("erpEtypeIds", erpEmpIds.ToJoinSqlString());            
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            // An unknown checkoutState falls back to combixBill and is sent as its number.
            db.AddInParam("checkoutState", (int)param.checkoutState.ToEnum(ECheckoutState.combixBill));
            EEmpSaleResultOrderBy orderBy = param.orderBy.ToEnum(EEmpSaleResultOrderBy.empId);
            string orderByCol = null;
            // The sort goes to the procedure as column-and-direction text, not a number. For
            // example, descBillTotal sends "billTotal desc", and empId or any unlisted value sends
            // "empId asc".
            switch (orderBy)
            {
                case EEmpSaleResultOrderBy.ascAddCustomerCount:
                    orderByCol = "addCustomerCount asc";
                    break;
                case EEmpSaleResultOrderBy.descAddCustomerCount:
                    orderByCol = "addCustomerCount desc";
                    break;
                case EEmpSaleResultOrderBy.ascBuyCustomerCount:
                    orderByCol = "buyCustomerCount asc";
                    break;
                case EEmpSaleResultOrderBy.descBuyCustomerCount:
                    orderByCol = "buyCustomerCount desc";
                    break;
                case EEmpSaleResultOrderBy.ascBillCount:
                    orderByCol = "billCount asc";
                    break;
                case EEmpSaleResultOrderBy.descBillCount:
                    orderByCol = "billCount desc";
                    break;
                case EEmpSaleResultOrderBy.ascBillTotal:
                    orderByCol = "billTotal asc";
                    break;
                case EEmpSaleResultOrderBy.descBillTotal:
                    orderByCol = "billTotal desc";
                    break;
                case EEmpSaleResultOrderBy.ascABillTotal:
                    orderByCol = "ABillTotal asc";
                    break;
                case EEmpSaleResultOrderBy.descABillTotal:
                    orderByCol = "ABillTotal desc";
                    break;
                case EEmpSaleResultOrderBy.empId:
                default:
                    orderByCol = "empId asc";
                    break;
            }
            db.AddInParam("sortType", orderByCol);


            var ds = db.GetDataSetByProc("Raldalin_Report_GetEmpSaleResultList");

            // A missing dataset or one with no tables gives null. The total is read unchecked from
            // table 1.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) { return null; }

            ApiPageResult<ReportGetEmpSaleResultListResult> result = new ApiPageResult<ReportGetEmpSaleResultListResult>()
            {
                pageIndex = param.pageIndex,
                pageSize = param.pageSize,
                list = ds.Tables[0].ToEntitiyList<ReportGetEmpSaleResultListResult>(),
                total = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0)
            };
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            return result;


        }

        /// <summary>
        /// 经营月报 - 店经营状况
        /// </summary>
        /// <returns></returns>
        public override ReportGetBusinessStatusResult GetBusinessStatus(IDataBase db, RaldalinConfig cfg, ReportGetBusinessStatus param)
        {
            // The customer id string and the current period are both fetched before any parameter
            // is staged on db.
            string erpBtypeIds = this.GetErpBtypeIdList(db, cfg, ecBTypeIds: param.ecCusIds, byCache: true);
            string period = new OrderM2().GetPeriod(db);
            db.AddInParam("erpBtypeIds", erpBtypeIds);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("period", period);
            var dst = db.GetDataSetByProc("Raldalin_Report_GetBusinessStatus");

            // Exactly four tables are required. Tables 0 to 2 each give one value from their first
            // cell, and table 3 holds account rows that _getBusinessMoney picks by account id and
            // column.
            if (dst == null || dst.Tables == null || dst.Tables.Count != 4) { return null; }

            return new ReportGetBusinessStatusResult()
            {
                buyCustomerCount = dst.Tables[0].Rows[0][0].ToInt32IfNull(0),
                billCount = dst.Tables[1].Rows[0][0].ToInt32IfNull(0),
                billTotal = dst.Tables[2].Rows[0][0].ToDecimalIfNull(0m),
                incomeMonth = _getBusinessMoney(dst.Tables[3], "00003", "months"),
                incomeTotal = _getBusinessMoney(dst.Tables[3], "00003", "total"),
                outlayMonth = _getBusinessMoney(dst.Tables[3], "00004", "months"),
                outlayTotal = _getBusinessMoney(dst.Tables[3], "00004", "total"),
            };
        }

        protected decimal _getBusinessMoney(DataTable dt, string atypeId, string col)
        {
            // Returns column col of the first row whose AtypeId equals atypeId, and 0 when the
            // table is empty or no row matches. For example, atypeId "00003" with col "months"
            // reads that row's months value. atypeId is placed between single quotes in the filter
            // text.
            decimal rtn = 0;
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0) { return rtn; }
            var rows = dt.Select($"AtypeId='{atypeId}'");
            if (rows.Length == 0)
            {
                return rtn;
            }
            rtn = rows[0][col].ToDecimalIfNull(0m);
            return rtn;
        }

        /// <summary>
        /// 经营月报 - 资产分布
        /// </summary>
        /// <returns></returns>
        public override ReportGetAssetDistributionResult GetAssetDistribution(IDataBase db, RaldalinConfig cfg, ReportGetAssetDistribution param)
        {
            // The period is fetched before the parameters are staged. The procedure must then
            // return exactly three tables: stock rows, receivable rows and BossOneTable rows.
            string period = new OrderM2().GetPeriod(db);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("period", period);
            var dst = db.GetDataSetByProc("Raldalin_Report_GetAssetDistribution");

            if (dst == null || dst.Tables == null || dst.Tables.Count != 3) { return null; }

            // stockAmount and ARTotal add EndTotal and ArTotal over every row. cashDeposit is the
            // Total of the first BossOneTable item whose text contains the given phrase, or 0 when
            // none does.
            return new ReportGetAssetDistributionResult()
            {
                stockAmount = _getStockAmount(dst.Tables[0]),
                ARTotal = _getARTotal(dst.Tables[1]),
                cashDeposit = _getBossOneTable(dst.Tables[2]).Find(i => i.Item.Contains("本期资金总额"))?.Total ?? 0m
            };
        }
        private decimal _getStockAmount(DataTable dt)
        {
            // Adds EndTotal over every row, each value falling back to 0. A null or empty table
            // gives 0.
            decimal rtn = 0;
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0) { return rtn; }
            foreach (DataRow row in dt.Rows)
            {
                rtn += row["EndTotal"].ToDecimalIfNull(0m);
            }
            return rtn;
        }
        private decimal _getARTotal(DataTable dt)
        {
            // Follows the same pattern as _getStockAmount, summing ArTotal.
            decimal rtn = 0;
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0) { return rtn; }
            foreach (DataRow row in dt.Rows)
            {
                rtn += row["ArTotal"].ToDecimalIfNull(0m);
            }
            return rtn;
        }
        private decimal _getCashDeposit(DataTable dt)
        {
            // Sums ttl over the rows whose AtypeId is either id in the filter. The result is 0
            // when the table is empty or neither id occurs.
            decimal rtn = 0;
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0) { return rtn; }
            var rows = dt.Select("AtypeId='0000100003' or AtypeId='0000100004'");
            if (rows.Length == 0)
            {
                return rtn;
            }
            for (int i = 0; i < rows.Length; i++)
            {
                rtn += rows[i]["ttl"].ToDecimalIfNull(0m);
            }
            return rtn;
        }
        private List<BossOneTable> _getBossOneTable(DataTable dt)
        {
            // BossOneTable rows are later searched by their Item text, so the row order from the
            // procedure decides which match wins.
            return dt.ToEntitiyList<BossOneTable>();
        }
        /// <summary>
        /// 资产负债表
        /// </summary>
        /// <returns></returns>
        public override List<ReportGetBalanceSheetResult> GetBalanceSheet(IDataBase db, RaldalinConfig cfg, ReportGetBalanceSheet param)
        {
            // The flat account rows come from _GetBalanceSheet. Level 1 rows become the roots,
            // getChildList attaches their descendants, and the tree is then copied into the result
            // type.
            var list = this._GetBalanceSheet(db, cfg, param);

            // A null or empty list gives null, not an empty list.
            if (list == null || list.Any() == false)
            {
                return null;
            }
            // Rows deeper than level 1 reach the result only through some root's children list.
            var dto = list.Where(i => i.level == 1).ToList();
            dto.ForEach(i => i.children = getChildList(list, i));
            return dto.Copy<List<ReportGetBalanceSheetResult>>();
        }

        protected virtual List<ReportAtypeBaseTree> _GetBalanceSheet(IDataBase db, RaldalinConfig cfg, ReportGetBalanceSheet param)
        {
            // Every balance-sheet use here goes through this overridable method: GetBalanceSheet,
            // GetBusinessReport, GetImportantAsset and GetMoneyDistribution. The period is fetched
            // before any parameter is staged.
            string period = new OrderM2().GetPeriod(db);
            db.AddInParam("level", param.level);
            db.AddInParam("showZero", param.showZero);
            db.AddInParam("period", period);
            
            var ds = db.GetDataSetByProc("Raldalin_Report_GetBalanceSheet");

            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) { return null; }


           return ds.Tables[0].ToEntitiyList<ReportAtypeBaseTree>();
         
        }
        /// <summary>
        /// 子科目
        /// </summary>
        /// <param name="list"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        private List<ReportAtypeBaseTree> getChildList(List<ReportAtypeBaseTree> list, ReportAtypeBaseTree parent)
        {
            // A row is a child when its atypeId starts with the parent's id, its level is exactly
            // one deeper, and it is not the parent. For example, parent "00001" at level 1 takes
            // "0000100003" at level 2, and recursion then gives that row the level-3 rows starting
            // with it. Leaves get an empty list.
            if (parent == null || list == null || list.Any() == false) { return null; }
            var rtn = list.Where(i => i.atypeId.StartsWith(parent.atypeId) && i.level == parent.level + 1 && i.atypeId != parent.atypeId)?.ToList();
            if (rtn != null && rtn.Any())
            {
                rtn.ForEach(i => i.children = getChildList(list, i));
            }
            return rtn;
        }



        /// <summary>
        /// 利润表
        /// </summary>
        /// <returns></returns>
        public override List<ReportGetIncomeStatementResult> GetIncomeStatement(IDataBase db, RaldalinConfig cfg, ReportGetIncomeStatement param)
        {
            // The period is fetched first. The procedure then receives level, showZero, the date
            // range and the period.
            string period = new OrderM2().GetPeriod(db);
            db.AddInParam("level", param.level);
            db.AddInParam("showZero", param.showZero);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("period", period);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetIncomeStatement");

            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) { return null; }

            var list = ds.Tables[0].ToEntitiyList<ReportAtypeBaseTree>();
            // An empty statement gives null, as in GetBalanceSheet.
            if (list == null || list.Any() == false)
            {
                return null;
            }
            // The roots are the level 1 rows plus the row with atypeId "0000500002", whatever its
            // level. getChildList does not exclude that row, so it can also appear under a level 1
            // parent whose id it starts with.
            var dto = list.Where(i => i.level == 1 || i.atypeId == "0000500002").ToList();
            dto.ForEach(i => i.children = getChildList(list, i));
            return dto.Copy<List<ReportGetIncomeStatementResult>>();
        }

        /// <summary>
        /// 经营报表
        /// </summary>
        /// <returns></returns>
        /// 

        public override ReportGetBusinessReportResult GetBusinessReport(IDataBase db, RaldalinConfig cfg, ReportGetBusinessReport param)
        {
            // The report is assembled from five tables of its own procedure, GetReturneMoney,
            // _GetBalanceSheet, a stock-flow procedure and a cash statement procedure. Each runs
            // in turn on the same db, with its parameters staged just before its call.
            string period = new OrderM2().GetPeriod(db);
            db.AddInParam("erpEtypeIds", "");
            db.AddInParam("erpBtypeIds", "");
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("period", period);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetBusinessReport");
            // Exactly five tables are required. Table 0 holds item totals, tables 1 and 2 feed
            // BuyStatistic, and tables 3 and 4 feed SaleStatistic.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 5) { return null; }
            ReportGetBusinessReportResult result = new ReportGetBusinessReportResult()
            {
                BusinessBoard = new BusinessBoard(),
                BuyStatistic = new BuyStatistic(),
                SaleStatistic = new SaleStatistic(),
                StockStatistic = new StockStatistic(),
                MoneyStatistic = new MoneyStatistic()
            };

            var bossOneList = ds.Tables[0].ToEntitiyList<BossOneTable>();
            // Each figure is the Total of the first item whose text contains the phrase, or 0.
            // Matching is by substring, so the income and expense phrases match the first row that
            // contains them anywhere, which makes row order significant.
            var saleAmount = bossOneList.Find(i => i.Item.Contains("销售金额"))?.Total ?? 0m;
            var saleCost = bossOneList.Find(i => i.Item.Contains("销售成本"))?.Total ?? 0m;
            var totalIncome = bossOneList.Find(i => i.Item.Contains("收入"))?.Total ?? 0m;
            var totalExpend = bossOneList.Find(i => i.Item.Contains("支出"))?.Total ?? 0m;

            result.BusinessBoard.SaleIncome = saleAmount;
            result.BusinessBoard.SaleCost = saleCost;
            result.BusinessBoard.GrossProfit = bossOneList.Find(i => i.Item.Contains("销售毛利"))?.Total ?? 0m;
            // Worked case: income 1000, sales 800, expenses 700 and sales cost 500. That gives
            // OtherIncome 200 and OtherCost 200, and NetProfit = 800 + 200 - 500 - 200 = 300.
            result.BusinessBoard.OtherIncome = totalIncome - saleAmount;
            result.BusinessBoard.OtherCost = totalExpend - saleCost;
            result.BusinessBoard.NetProfit = result.BusinessBoard.SaleIncome + result.BusinessBoard.OtherIncome - result.BusinessBoard.SaleCost - result.BusinessBoard.OtherCost;
            result.BusinessBoard.ReturneMoney = GetReturneMoney(db, cfg, param.startTime, param.endTime);
            // Zero sales gives rate 0. Otherwise, for example, GrossProfit 300 over sales 800
            // gives 0.375, passed through ToKeepDecimalPlaces(4).
            result.BusinessBoard.GrossProfitRate = saleAmount == 0 ? 0 : (result.BusinessBoard.GrossProfit / saleAmount).ToKeepDecimalPlaces(4);

            // This reads the level 1 balance sheet without zero rows and needs _GetBalanceSheet to
            // return a list, since Find is called on it directly. The ratio is debt over asset,
            // for example 400 / 1000 = 0.4, and 0 when the asset row is missing or zero.
            var balance = this._GetBalanceSheet(db, cfg, new ReportGetBalanceSheet() { level = 1, showZero = 0 });
            var asset = balance.Find(i => i.atypeId == "00001")?.total ?? 0m;
            var debt = balance.Find(i => i.atypeId == "00002")?.total ?? 0m;
            result.BusinessBoard.AssetLiabilityRatio = asset == 0 ? 0m : (debt / asset).ToKeepDecimalPlaces(4).ToDecimalIfNull(0m);

            // Tables 1 and 3 are order lists counted whole, with Tax_Total summed. Tables 2 and 4
            // are split by VchType into three groups each.
            var orderList = ds.Tables[1].ToEntitiyList<OrderInfo>();
            var jSaleOrderList = ds.Tables[2].ToEntitiyList<OrderInfo>();
            var jSaleNotBuyOrderList = jSaleOrderList?.Where(i => i.VchType == 34).ToList();
            var jSaleBuyOrderList = jSaleOrderList?.Where(i => i.VchType == 6).ToList();
            var jSaleSoldOrderList = jSaleOrderList?.Where(i => i.VchType == 143).ToList();
            result.BuyStatistic.BuyOrder = new CountAndMoney() { Count = orderList?.Count ?? 0, Total = orderList == null ? 0m : orderList.Sum(i => i.Tax_Total) };
            // In each group, Count includes only rows whose Rowfontcolor is "F", while Total sums
            // Total minus YFTotal over every row of the group. The two figures can therefore cover
            // different rows.
            result.BuyStatistic.BuyInStorage = new CountAndMoney() { Count = jSaleNotBuyOrderList.Where(i => i.Rowfontcolor == "F")?.Count() ?? 0, Total = jSaleNotBuyOrderList == null ? 0m : jSaleNotBuyOrderList.Sum(i => i.Total - i.YFTotal) };
            result.BuyStatistic.BuyReturn = new CountAndMoney() { Count = jSaleBuyOrderList?.Where(i => i.Rowfontcolor == "F")?.Count() ?? 0, Total = jSaleBuyOrderList == null ? 0m : jSaleBuyOrderList.Sum(i => i.Total - i.YFTotal) };//购货退萨
            result.BuyStatistic.BuySwap = new CountAndMoney() { Count = jSaleSoldOrderList?.Where(i => i.Rowfontcolor == "F")?.Count() ?? 0, Total = jSaleSoldOrderList == null ? 0m : jSaleSoldOrderList.Sum(i => i.Total - i.YFTotal) };

            var saleOrderList = ds.Tables[3].ToEntitiyList<OrderInfo>();
            var kSaleOrderList = ds.Tables[4].ToEntitiyList<OrderInfo>();
            var kOutStorageOrderList = kSaleOrderList?.Where(i => i.VchType == 11).ToList();
            var kSaleReturnOrderList = kSaleOrderList?.Where(i => i.VchType == 45).ToList();
            var kSaleSwapOrderList = kSaleOrderList?.Where(i => i.VchType == 142).ToList();
            result.SaleStatistic.SaleOrder = new CountAndMoney() { Count = saleOrderList?.Count ?? 0, Total = saleOrderList == null ? 0m : saleOrderList.Sum(i => i.Tax_Total) };
            result.SaleStatistic.SaleOutStorage = new CountAndMoney() { Count = kOutStorageOrderList?.Where(i => i.Rowfontcolor == "F")?.Count() ?? 0, Total = kOutStorageOrderList == null ? 0m : kOutStorageOrderList.Sum(i => i.Total - i.YFTotal) };
            result.SaleStatistic.SaleReturn = new CountAndMoney() { Count = kSaleReturnOrderList?.Where(i => i.Rowfontcolor == "F")?.Count() ?? 0, Total = kSaleReturnOrderList == null ? 0m : kSaleReturnOrderList.Sum(i => i.Total - i.YFTotal) };
            result.SaleStatistic.SaleSwap = new CountAndMoney() { Count = kSaleSwapOrderList?.Where(i => i.Rowfontcolor == "F")?.Count() ?? 0, Total = kSaleSwapOrderList == null ? 0m : kSaleSwapOrderList.Sum(i => i.Total - i.YFTotal) };

            // The stock-flow procedure runs over the request dates with empty szptypeid and
            // szktypeid. cmode here is the number 0.
            db.AddInParam("cmode", 0);
            db.AddInParam("unitid", "");
            db.AddInParam("begindate", param.startTime);
            db.AddInParam("enddate", param.endTime);
            db.AddInParam("szptypeid", "");
            db.AddInParam("szktypeid", "");
            db.AddInParam("operatorid", "00000");
            var kucunList = db.GetDataTableByProc("p_hh_GetPtypeFlow").ToEntitiyList<PHHGetPtypeFlowModel>();
            result.StockStatistic.InStorage = new CountAndMoney();
            result.StockStatistic.OutStorage = new CountAndMoney();
            if (kucunList != null && kucunList.Any())
            {
                // Stock in/out totals are computed only when kucunList has movement rows;
                // otherwise InStorage and OutStorage stay as new objects holding default
                // values.
                var qtyIn = kucunList.Sum(f => f.QBUY) + kucunList.Sum(f => f.QSALEBACK) + kucunList.Sum(f => f.QPRODUCE_IN) + kucunList.Sum(f => f.QGET) +
                    kucunList.Sum(f => f.QALLOT_IN) + kucunList.Sum(f => f.QPRICE_ALLOT_IN) + kucunList.Sum(f => f.QSALESWITCH_IN) + kucunList.Sum(f => f.QBUYSWITCH_IN)
                    + kucunList.Sum(f => f.QCOMMISSIONBACK) + kucunList.Sum(f => f.QRECOMMISSION) + kucunList.Sum(f => f.QGIVEME) + kucunList.Sum(f => f.QCHANGE_IN) + kucunList.Sum(f => f.QOHTBACK_IN) + kucunList.Sum(f => f.QOHTFINING_IN) + kucunList.Sum(f => f.RATION_QTY_IN) + kucunList.Sum(f => f.RATION_QTY_BACK_IN) + kucunList.Sum(f => f.QBORROW) + kucunList.Sum(f => f.JMD_QTY_IN) + kucunList.Sum(f => f.JMD_QTY_BACK_IN) + kucunList.Sum(f => f.Branch_QTY_IN) + kucunList.Sum(f => f.ProduceBack_QTY_IN) + kucunList.Sum(f => f.ProduceFIN_QTY_IN) + kucunList.Sum(f => f.QLEND_BACK);
                // Beyond the amount twin of each quantity column in qtyIn, the amount-in sum also
                // adds ProduceCost_TOTAL_IN.
                var amtIn = kucunList.Sum(f => f.TBUY) + kucunList.Sum(f => f.TSALEBACK) + kucunList.Sum(f => f.TPRODUCE_IN) + kucunList.Sum(f => f.TGET) +
                    kucunList.Sum(f => f.TALLOT_IN) + kucunList.Sum(f => f.TPRICE_ALLOT_IN) + kucunList.Sum(f => f.TSALESWITCH_IN) + kucunList.Sum(f => f.TBUYSWITCH_IN)
                    + kucunList.Sum(f => f.TCOMMISSIONBACK) + kucunList.Sum(f => f.TRECOMMISSION) + kucunList.Sum(f => f.TGIVEME) + kucunList.Sum(f => f.TCHANGE_IN) + kucunList.Sum(f => f.TOHTBACK_IN) + kucunList.Sum(f => f.TOHTFINING_IN) + kucunList.Sum(f => f.RATION_TOTAL_IN) + kucunList.Sum(f => f.RATION_TOTAL_BACK_IN) + kucunList.Sum(f => f.TBORROW) + kucunList.Sum(f => f.JMD_TOTAL_IN) + kucunList.Sum(f => f.JMD_TOTAL_BACK_IN) + kucunList.Sum(f => f.Branch_TOTAL_IN) + kucunList.Sum(f => f.ProduceBack_TOTAL_IN) + kucunList.Sum(f => f.ProduceFIN_TOTAL_IN) + kucunList.Sum(f => f.ProduceCost_TOTAL_IN) + kucunList.Sum(f => f.TLEND_BACK);

                // qtyOut and amtOut sum the outgoing columns, quantity and amount column for
                // column, over every row of the flow list.
                var qtyOut = kucunList.Sum(f => f.QSALE) + kucunList.Sum(f => f.QBUYBACK) + kucunList.Sum(f => f.QPRODUCE_OUT) + kucunList.Sum(f => f.QLOSE) +
                    kucunList.Sum(f => f.QALLOT_OUT) + kucunList.Sum(f => f.QPRICE_ALLOT_OUT) + kucunList.Sum(f => f.QSALESWITCH_OUT) + kucunList.Sum(f => f.QBUYSWITCH_OUT)
                    + kucunList.Sum(f => f.QCOMMISSION) + kucunList.Sum(f => f.QRECOMMISSIONBACK) + kucunList.Sum(f => f.QGIVE) + kucunList.Sum(f => f.QCHANGE_OUT) + kucunList.Sum(f => f.QOHTDRING_OUT) + kucunList.Sum(f => f.QOHTFINING_BACK) + kucunList.Sum(f => f.RATION_QTY_OUT) + kucunList.Sum(f => f.QBORROW_BACK) + kucunList.Sum(f => f.QLEND) + kucunList.Sum(f => f.JMD_QTY_OUT) + kucunList.Sum(f => f.JMD_QTY_BACK_OUT) + kucunList.Sum(f => f.Branch_QTY_OUT) + kucunList.Sum(f => f.Produce_QTY_OUT) + kucunList.Sum(f => f.RATION_QTY_BACK_OUT);
                var amtOut = kucunList.Sum(f => f.TSALE) + kucunList.Sum(f => f.TBUYBACK) + kucunList.Sum(f => f.TPRODUCE_OUT) + kucunList.Sum(f => f.TLOSE) +
                    kucunList.Sum(f => f.TALLOT_OUT) + kucunList.Sum(f => f.TPRICE_ALLOT_OUT) + kucunList.Sum(f => f.TSALESWITCH_OUT) + kucunList.Sum(f => f.TBUYSWITCH_OUT)
                    + kucunList.Sum(f => f.TCOMMISSION) + kucunList.Sum(f => f.TRECOMMISSIONBACK) + kucunList.Sum(f => f.TGIVE) + kucunList.Sum(f => f.TCHANGE_OUT)
                    + kucunList.Sum(f => f.TOHTDRING_OUT) + kucunList.Sum(f => f.TOHTFINING_BACK) + kucunList.Sum(f => f.RATION_TOTAL_OUT) + kucunList.Sum(f => f.TBORROW_BACK) + kucunList.Sum(f => f.TLEND) + kucunList.Sum(f => f.JMD_TOTAL_OUT) + kucunList.Sum(f => f.JMD_TOTAL_BACK_OUT)
                    + kucunList.Sum(f => f.Branch_TOTAL_OUT) + kucunList.Sum(f => f.Produce_TOTAL_OUT) + kucunList.Sum(f => f.RATION_TOTAL_BACK_OUT);

                // InStorage.Count and OutStorage.Count hold quantity sums, not numbers of bills.
                result.StockStatistic.InStorage.Count = qtyIn;
                result.StockStatistic.InStorage.Total = amtIn;
                result.StockStatistic.OutStorage.Count = qtyOut;
                result.StockStatistic.OutStorage.Total = amtOut;
            }

            // The cash statement procedure reuses the parameter name cmode, this time with the
            // text "all".
            db.AddInParam("cmode", "all");
            db.AddInParam("szbegindate", param.startTime);
            db.AddInParam("szenddate", param.endTime);
            db.AddInParam("szdeptid", "00000");
            db.AddInParam("szbtypeid", "00000");
            db.AddInParam("operatorid", "00000");
            DataTable moneyDt = db.GetDataTableByProc("p_hh_GetCashBankInOutStatement");
            if (moneyDt != null && moneyDt.Rows != null && moneyDt.Rows.Count > 0)
            {
                // Each side adds the column sums of up to three account columns, and a missing
                // column counts as 0. For example, if only Rx0000300001 exists and sums to 500,
                // ReceiveTotal is 500. Without rows, both totals keep their defaults.
                result.MoneyStatistic.ReceiveTotal = (moneyDt.Columns.Contains("Rx0000300001") ? moneyDt.Compute("SUM(Rx0000300001)", "").ToDecimalIfNull(0m) : 0) + (moneyDt.Columns.Contains("Rx0000400001") ? moneyDt.Compute("SUM(Rx0000400001)", "").ToDecimalIfNull(0m) : 0) + (moneyDt.Columns.Contains("Rx0000400005") ? moneyDt.Compute("SUM(Rx0000400005)", "").ToDecimalIfNull(0m) : 0);
                result.MoneyStatistic.PayTotal = (moneyDt.Columns.Contains("Px0000300001") ? moneyDt.Compute("SUM(Px0000300001)", "").ToDecimalIfNull(0m) : 0) + (moneyDt.Columns.Contains("Px0000400001") ? moneyDt.Compute("SUM(Px0000400001)", "").ToDecimalIfNull(0m) : 0) + (moneyDt.Columns.Contains("Px0000400005") ? moneyDt.Compute("SUM(Px0000400005)", "").ToDecimalIfNull(0m) : 0);

            }
            // Other income and expense are copied from BusinessBoard, not read from the cash
            // statement.
            result.MoneyStatistic.OtherIncome = result.BusinessBoard.OtherIncome;
            result.MoneyStatistic.OtherExpend = result.BusinessBoard.OtherCost;

            return result;
        }
        /// <summary>
        /// 获取回款金额
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        protected decimal GetReturneMoney(IDataBase db, RaldalinConfig cfg, string startTime, string endTime, string etypeId = "")
        {
            // With a blank etypeId, the method sums Total over all rows of table 0. Otherwise it
            // takes Total from the first row whose ETYPEID equals etypeId, or 0 when none matches.
            // The id is concatenated into the filter text.
            db.AddInParam("typeid", "");
            db.AddInParam("btypeid", "00000");
            db.AddInParam("etypeid", etypeId);
            db.AddInParam("szbegindate", startTime);
            db.AddInParam("szenddate", endTime);
            db.AddInParam("cmode", "E");
            db.AddInParam("operatorid", "00000");
            var ds = db.GetDataSetByProc("P_BS_QryDataBEbackMoneyStatistic");
            // A missing dataset or one with no tables gives 0.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) { return 0m; }
            decimal total = 0m;
            if (string.IsNullOrWhiteSpace(etypeId))
            {
                total = ds.Tables[0].Compute("SUM(Total)", "").ToDecimalIfNull(0m);
            }
            else
            {
                var emp = ds.Tables[0].Select("ETYPEID='" + etypeId + "'")?.FirstOrDefault();
                if (emp != null)
                {
                    total = emp["Total"].ToDecimalIfNull(0m);
                }
            }
            return total;
        }

        /// <summary>
        /// 获取本期重要资产
        /// </summary>
        /// <param name="db">HH库</param>
        /// <param name="cfg">配置</param>
        /// <returns></returns>
        public override ReportGetImportantAssetResult GetImportantAsset(IDataBase db, RaldalinConfig cfg)
        {            

            // A result with default values is returned when the balance sheet is empty. Each value
            // is looked up by account id in the flat list, so it does not depend on the tree; for
            // example, cash 100 and bank 250 give moneyBalance 350.
            ReportGetImportantAssetResult result = new ReportGetImportantAssetResult();
            // showZero is 1 and level keeps its default.
            var dto = _GetBalanceSheet(db, cfg, new ReportGetBalanceSheet { showZero = 1 });
            if (dto == null || dto.Any() == false)
            {
                return result;
            }
            var cashBasic = dto.Find(i => i.atypeId == "0000100003")?.total ?? 0m;
            var bankBasic = dto.Find(i => i.atypeId == "0000100004")?.total ?? 0m;
            result.moneyBalance = cashBasic + bankBasic;
            result.stockBalance = dto.Find(i => i.atypeId == "0000100001")?.total ?? 0m;
            result.customerOwe = dto.Find(i => i.atypeId == "0000100005")?.total ?? 0m;
            result.supplierOwe = dto.Find(i => i.atypeId == "0000200001")?.total ?? 0m;
            return result;
        }

        /// <summary>
        /// 获取资金分布
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override ReportGetMoneyDistributionResult GetMoneyDistribution(IDataBase db, RaldalinConfig cfg)
        {
            // An empty balance sheet gives a result with default values.
            ReportGetMoneyDistributionResult result = new ReportGetMoneyDistributionResult();
            var dto = _GetBalanceSheet(db, cfg, new ReportGetBalanceSheet { showZero = 1 });
            if (dto == null || dto.Any() == false)
            {
                return result;
            }
            // stockCach reads row "000010000300001", whose id extends "0000100003" by five
            // characters, the prefix relation getChildList uses. bankDeposit reads "0000100004",
            // as GetImportantAsset does.
            result.stockCach = dto.Find(i => i.atypeId == "000010000300001")?.total ?? 0m;
            result.bankDeposit = dto.Find(i => i.atypeId == "0000100004")?.total ?? 0m;
            return result;
        }
        /// <summary>
        /// Row shape that ToEntitiyList fills from the order tables of GetBusinessReport. VchType
        /// chooses the group, Rowfontcolor gates the counts, and Total, YFTotal and Tax_Total feed
        /// the sums.
        /// </summary>
        private class OrderInfo
        {
            public string Number { get; set; }
            public int VchCode { get; set; }
            public int VchType { get; set; }
            public decimal Total { get; set; }
            public decimal Tax_Total { get; set; }
            public decimal YFTotal { get; set; }
            public string Rowfontcolor { get; set; }
        }

        /// <summary>
        /// GetBusinessReport and GetAssetDistribution search rows of this shape by Item text and
        /// read Total. The other properties are filled but not read here.
        /// </summary>
        private class BossOneTable
        {
            public int OrderId { get; set; }
            public string Item { get; set; }
            public decimal Total { get; set; }
            public string AtypeId { get; set; }
            public int HasDetail { get; set; }
        }

        /// <summary>
        /// The shop's customer ids (comma separated) as the ERP customer ids the report procedures
        /// take, comma joined; read from the customer relations the sync database keeps (byCache).
        /// Empty input gives "" (no filter), ids without a relation the no-match id.
        /// </summary>
        protected string GetErpBtypeIdList(IDataBase db, RaldalinConfig cfg, string ecBTypeIds, bool byCache)
        {
            return GetErpBtypeIdList(db, cfg, null, null, ecBTypeIds, "", false);
        }
    }
}

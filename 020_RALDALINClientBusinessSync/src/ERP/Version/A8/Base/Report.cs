/*
 * Builds report results by running stored procedures and inline SQL through IDataBase and shaping
 * the returned DataSets into result models. Most public overrides follow one path: resolve
 * customer or employee ids from the request, add input parameters on db, run one query, then read
 * its tables by position into the result. Several reports run follow-up queries after the main
 * DataSet is read, such as GetReturneMoney, _GetBalanceSheet, _GetInOutStockList and
 * _GetCashBankReportList, and each adds its own full parameter set first. The class holds no
 * fields, so all state travels through the db, cfg and param arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using System.Data;
using RALDALIN.Client.Model.LANMENEX.Report;
using ReportGetEmpSalesPerformanceResult = RALDALIN.Client.Model.LANMENEX.Report.ReportGetEmpSalesPerformanceResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    /// <summary>
    /// Many methods pass cfg.shopID as shopId. The accounting-style reports (GetBusinessStatus,
    /// GetAssetDistribution, the balance sheet, the income statement and GetBusinessReport) instead
    /// pass a period taken from OrderM2.GetPeriod, and a few employee reports send neither.
    /// </summary>
    public class Report : IReport
    {
        /// <summary>
        /// 查询单据往来记录分析
        /// </summary>
        public override ReportGetBtypeAnalysisResult GetBtypeAnalysis(IDataBase db, RaldalinConfig cfg, ReportGetBtypeAnalysisParam param)
        {
            // Whatever GetErpBtypeId returns for the three identifiers is passed on as erpBtypeId
            // without a check, unlike GetProductCategoryAnalysis, which throws when the id is
            // empty.
            var erpBtypeId = GetErpBtypeId(db, cfg, param.erpCustomerId, param.erpCustomerNo, param.ecCustomerId, "");
            // A null or empty flag becomes the fallback 0. Only a value above 0 later reads the
            // statistics table.
            var showStatistics = param.showStatistics.ToInt32IfNullOrEmpty(0);
            db.AddInParam("erpBtypeId", erpBtypeId);
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("dateStart", param.startTime);
            db.AddInParam("dateEnd", param.endTime);
            db.AddInParam("showStatistics", showStatistics);
            // statisticsType defaults to month when the request leaves it null. STypeId is always
            // sent as 00000.
            db.AddInParam("statisticsType", param.statisticsType ?? "month");
            db.AddInParam("STypeId", "00000");
            var ds = db.GetDataSetByProc("Raldalin_Report_GetBtypeAnalysis");
            // Tables are read by position: 0 is the summary row, 1 the receivable and payable
            // rows, 2 the profit rows, and 3 the statistics rows. The procedure must keep that
            // order.
            if (ds != null && ds.Tables.Count > 0)
            {
                var result = ds.Tables[0].ToEntity<ReportGetBtypeAnalysisResult>();
                var ar_ap = ds.Tables[1];
                if (ar_ap.Rows.Count > 0)
                {
                    // DataTable.Compute sums each column over all rows, and its string form is
                    // stored. For example, ar_artotal values 100 and 50 give 150. When every value
                    // is null, Compute yields DBNull, which becomes an empty string.
                    result.arTotal = ar_ap.Compute("sum(ar_artotal)", "").ToString();
                    result.apTotal = ar_ap.Compute("sum(ap_aptotal)", "").ToString();
                    result.yrTotal = ar_ap.Compute("sum(ys_ystotal)", "").ToString();
                    result.ypTotal = ar_ap.Compute("sum(yf_yftotal)", "").ToString();
                    result.balanceTotal = ar_ap.Compute("sum(qmtotal)", "").ToString();
                }
                var profitTable = ds.Tables[2];
                if (profitTable != null && profitTable.Rows != null && profitTable.Rows.Count > 0)
                {
                    // Only the last row's bqtotal is taken as the profit total, so the procedure's
                    // row order decides the value.
                    result.profitTotal = profitTable.Rows[profitTable.Rows.Count - 1]["bqtotal"].ToString();
                }
                if (showStatistics>0)
                {
                    // Statistics come from the fourth table only when the flag is positive.
                    result.statistics = ds.Tables[3].ToEntitiyList<ReportGetBtypeAnalysisstatisticsResult>();
                }
                else {
                    // An empty list is set so that statistics is never null on this path.
                    result.statistics = new List<ReportGetBtypeAnalysisstatisticsResult>();
                }
                
                return result;
            }
            // A null DataSet, or one with no tables, gives null rather than an empty result.
            return null;
        }

        /// <summary>
        /// 商品销售分析
        /// </summary>
        public override ReportGetProductAnalysisPageResult GetProductAnalysis(IDataBase db, RaldalinConfig cfg, ReportGetProductAnalysisParam param)
        {
            var ecCusIdParams = new List<EcIdParam>();
            var ecSkuIdParams = new List<EcIdParam>();
            if (!string.IsNullOrWhiteSpace(param.ecCusIds))
            {
                // The comma list is split, blank entries are dropped and duplicates are removed
                // before each entry is wrapped. For example, 12,,34,12 becomes two params, with
                // ecId 12 and 34.
                ecCusIdParams = param.ecCusIds.ToStringList(',').Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().Select(i => new EcIdParam()
                {
                    ecId = i
                }).ToList();
            }
            if (!string.IsNullOrWhiteSpace(param.ecSkuIds))
            {
                ecSkuIdParams = param.ecSkuIds.ToStringList(',').Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().Select(i => new EcIdParam()
                {
                    ecId = i
                }).ToList();
            }

            // Each dictionary is keyed by a property of the list items and gives the name passed
            // for it to the table parameter. Here both sides are ecId.
            var ecCusIdDic = new Dictionary<string, string>();
            var ecSkuDic= new Dictionary<string, string>();
            ecCusIdDic["ecId"] = "ecId";
            ecSkuDic["ecId"] = "ecId";
            // Both table parameters are added even when their lists are empty, so the procedure
            // receives them on every call.
            RaldalinTableParamHelper.addRaldalinParamTable(db, ecCusIdParams, ecCusIdDic, "RaldalinTableParam_EcCusId");
            RaldalinTableParamHelper.addRaldalinParamTable(db, ecSkuIdParams, ecSkuDic, "RaldalinTableParam_EcSkuId");

            // billType falls back to the 销售出库 member when it does not convert. It is sent as the
            // member's name through Enum.ToString.
            db.AddInParam("billType", param.billType.ToEnum(ReportGetAnalysisBillType.销售出库).ToString());
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("sortType", param.sortType);
            db.AddInParam("byEcSkuIdsSort", param.byEcSkuIdsSort);
            db.AddInParam("isHideZero", param.isHideZero);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetProductAnalysis");
            // Three tables are read below: 0 holds the page rows, 1 holds a single cell with the
            // total row count, and 2 holds a single row of totals.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }
            var result = new ReportGetProductAnalysisPageResult();
            result.list = ds.Tables[0].ToEntitiyList<ReportGetProductAnalysisResult>();
            // The count is converted through its string form, with 0 as the fallback.
            result.total = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            result.pageIndex = param.pageIndex;
            result.pageSize = param.pageSize;
            // pageCount is derived by pageHelper from total and pageSize, so total must be
            // assigned first.
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            // Each total is read from the first row of the third table by column name, with 0 as
            // the fallback for null values.
            result.salesNumTotal = ds.Tables[2].Rows[0]["salesNumTotal"].ToDecimalIfNull(0.00m);
            result.billNumTotal = ds.Tables[2].Rows[0]["billNumTotal"].ToInt32IfNull(0);
            result.salesAmountTotal = ds.Tables[2].Rows[0]["salesAmountTotal"].ToDecimalIfNull(0.00m);
            result.salesAmountTaxedTotal = ds.Tables[2].Rows[0]["salesAmountTaxedTotal"].ToDecimalIfNull(0.00m);
            result.grossProfitTotal = ds.Tables[2].Rows[0]["grossProfitTotal"].ToDecimalIfNull(0.00m);
            return result;
        }

        /// <summary>
        /// 商品类销售分析
        /// </summary>
        public override ApiPageResult<ReportGetProductCategoryAnalysisResult> GetProductCategoryAnalysis(IDataBase db, RaldalinConfig cfg, ReportGetProductCategoryAnalysisParam param)
        {
            var erpBtypeId = GetErpBtypeId(db, cfg, param.erpCustomerId, param.erpCustomerNo, param.ecCustomerId, "");
            // A customer is required for this report. A missing or unmapped identifier stops the
            // call with CustomReportException before any parameter is added.
            if (string.IsNullOrEmpty(erpBtypeId))
            {
                throw new CustomReportException("无提供的客户信息，或者没有对应关系");
            }
            db.AddInParam("erpBtypeId", erpBtypeId);
            db.AddInParam("shopId", cfg.shopID);
            // parentCatgoryId is always sent empty.
            db.AddInParam("parentCatgoryId", "");
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetProductCategoryAnalysis");
            var result = new ApiPageResult<ReportGetProductCategoryAnalysisResult>();
            // Only a DataSet of exactly two tables is read. Any other shape leaves list and total
            // as a new ApiPageResult has them.
            if (ds != null && ds.Tables.Count == 2)
            {
                result.list = ds.Tables[0].ToEntitiyList<ReportGetProductCategoryAnalysisResult>();
                // total is the row count of the returned list, and pageCount is fixed at 1 because
                // the whole list comes back as a single page.
                result.total = result.list.Count;
            }
            result.pageCount = 1;
            return result;
        }

        /// <summary>
        /// 查询员工提成列表
        /// </summary>
        public override ApiPageResult<ReportGetEmpBrokerageResult> GetEmpBrokerageList(IDataBase db, RaldalinConfig cfg, ReportGetEmpBrokerageParam param)
        {
            if (param == null)
            {
                // A null request stops the call before any lookup.
                throw new CustomReportException("参数不能为空");
            }
            var config = new Config();
            // GetEmployeeForReport gets all four identifiers and may return null or an employee
            // with an empty EtypeID.
            var emp = config.GetEmployeeForReport(db, cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, param.ecEmpNo);

            // An identifier counts as supplied when erpEmpId, erpEmpNo or ecEmpNo is non-blank, or
            // when ecEmpId is non-blank and converts to a non-zero integer. An ecEmpId of 0 on its
            // own therefore counts as no filter. A failed lookup throws only when something was
            // supplied.
            if (!string.IsNullOrWhiteSpace(param.erpEmpId) || !string.IsNullOrWhiteSpace(param.erpEmpNo) || ((!string.IsNullOrWhiteSpace(param.ecEmpId) && param.ecEmpId.ToInt32IfNullOrEmpty(0) != 0) || !string.IsNullOrWhiteSpace(param.ecEmpNo)))
            {
                if (emp == null || string.IsNullOrEmpty(emp.EtypeID))
                {
                    throw new CustomReportException("未找到对应的职员信息，或者没有对应关系");
                }
            }
            // With no usable match, an empty ETypeID is sent to the list procedure.
            var empId = emp == null || string.IsNullOrEmpty(emp.EtypeID) ? "" : emp.EtypeID;

            // Only the end date goes to the list procedure. The start date is used by the
            // per-employee Web_EmployeeLift call below.
            db.AddInParam("ENDDate", param.endTime);
            db.AddInParam("PTypeID", "");
            db.AddInParam("BTypeID", "");
            db.AddInParam("ETypeID", empId);
            db.AddInParam("DTypeID", "");
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetEmpBrokerageList");
            var pageResult = new ApiPageResult<ReportGetEmpBrokerageResult>()
            {
                pageIndex = param.pageIndex,
                pageSize = param.pageSize,
            };
            // At least two tables are needed: employee rows from the first and the total count
            // from the second.
            if (ds != null && ds.Tables.Count > 1)
            {
                var result = new List<ReportGetEmpBrokerageResult>();
                DataTable empBrokerageDetailDt = null;
                var emplist = ds.Tables[0];

                // total only receives the out value of each mapping lookup. The page total is read
                // from the second table instead.
                int total = 0;
                //统计明细计数
                foreach (DataRow row in emplist.Select())
                {
                    var item = new ReportGetEmpBrokerageResult();
                    item.empId = row["TypeID"].ToString();
                    item.empNo = row["UserCode"].ToString();
                    item.empName = row["FullName"].ToString();

                    //根据ERP职员编号获取电商导购员ID
                    var erpEmpMappingRelationships = config.GetRaldalinEmployeeSalesManRelations(db, item.empNo, "", "1", cfg.shopID, 1, 1, out total);

                    // Only the first relation is used. The lookup asks for page 1 with size 1 for
                    // the row's UserCode, the fixed "1" and the shop id.
                    var mappingRelation=erpEmpMappingRelationships?.FirstOrDefault();
                    if (mappingRelation != null)
                    {
                        item.ecEmpId = mappingRelation.EcShopSalesManID.ToString();
                        item.ecEmpNo = mappingRelation.EcShopSalesManNo;
                        item.ecEmpName = mappingRelation.EcShopSalesManName;
                    }

                    // total comes from the list row's LiftTotal, while brokerage comes from a
                    // separate Web_EmployeeLift call for the same employee. unbrokerage and
                    // teamTotal are always empty strings.
                    item.total = row["LiftTotal"].ToString();
                    item.unbrokerage = "";
                    // Every parameter is added again for each row because each employee gets its
                    // own Web_EmployeeLift call, with a fixed OperatorID and bill type list.
                    // Together with the mapping lookup, this means two extra database calls per
                    // listed employee.
                    db.AddInParam("OperatorID", "00001");
                    db.AddInParam("StartDate", param.startTime);
                    db.AddInParam("ENDDate", param.endTime);
                    db.AddInParam("PTypeID", "");
                    db.AddInParam("BTypeID", "");
                    db.AddInParam("ETypeID", item.empId);
                    db.AddInParam("DTypeID", "");
                    db.AddInParam("Billtype", "11,45,305,141,160,4,215");
                    empBrokerageDetailDt = db.GetDataTableByProc("Web_EmployeeLift");
                    item.brokerage = "";
                    // brokerage is the first row's LiftTotal, or an empty string when the call
                    // returns no rows.
                    if (empBrokerageDetailDt != null && empBrokerageDetailDt.Rows.Count > 0)
                    {
                        item.brokerage = empBrokerageDetailDt.Rows[0]["LiftTotal"].ToString();
                    }
                    item.teamTotal = "";
                    result.Add(item);
                }
                pageResult.list = result;
                // The page total is the first cell of the second table, with 0 as the fallback.
                pageResult.total = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            }
            // pageCount is computed even when the DataSet was unusable, and then uses the default
            // total.
            pageResult.pageCount = pageHelper.getPageCount(pageResult.total, pageResult.pageSize);
            return pageResult;
        }

        /// <summary>
        /// 获取员工提成明细
        /// </summary>
        public override ApiPageResult<ReportGetEmpBrokerageDetailResult> GetEmpBrokerageDetail(IDataBase db, RaldalinConfig cfg, ReportGetEmpBrokerageParam param)
        {
            if (param == null)
            {
                throw new CustomReportException("参数不能为空");
            }
            var config = new Config();
            var emp = config.GetEmployeeForReport(db, cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, param.ecEmpNo);
            // Unlike the list report, an employee is always required here, whether or not any
            // identifier was supplied.
            if (emp == null || string.IsNullOrEmpty(emp.EtypeID))
            {
                throw new CustomReportException("未找到对应的职员信息，或者没有对应关系");
            }
            var empId = emp.EtypeID;


            // The start date is sent as startTime and the end date as ENDDate. These names must
            // match the procedure's parameters exactly as written.
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("ENDDate", param.endTime);
            db.AddInParam("ETypeID", empId);
            db.AddInParam("DTypeID", "");
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetEmpBrokerageDetail");
            var pageResult = new ApiPageResult<ReportGetEmpBrokerageDetailResult>()
            {
                pageIndex = param.pageIndex,
                pageSize = param.pageSize,
            };
            // As in the list report, the rows come from the first table and the count from the
            // second.
            if (ds != null && ds.Tables.Count > 1)
            {
                var result = new List<ReportGetEmpBrokerageDetailResult>();
                //统计明细计数
                var emplist = ds.Tables[0];
                int total = 0;
                foreach (DataRow row in emplist.Select())
                {
                    var item = new ReportGetEmpBrokerageDetailResult();
                    item.empId = row["TypeID"].ToString();
                    // empNo and empName come from the resolved employee, not from the row, so
                    // every row carries the same values. The mapping lookup below therefore
                    // repeats with the same number for each row.
                    item.empNo = emp.EUserCode;
                    item.empName = emp.EFullName;

                    //根据ERP职员编号获取电商导购员ID
                    var erpEmpMappingRelationships = config.GetRaldalinEmployeeSalesManRelations(db, item.empNo, "", "1", cfg.shopID, 1, 1, out total);
                    var mappingRelation = erpEmpMappingRelationships?.FirstOrDefault();
                    if (mappingRelation != null)
                    {
                        item.ecEmpId = mappingRelation.EcShopSalesManID.ToString();
                        item.ecEmpNo = mappingRelation.EcShopSalesManNo;
                        item.ecEmpName = mappingRelation.EcShopSalesManName;
                    }

                    // businessNo reads the row's UserCode, salesAmount reads Total and brokerage
                    // reads LiftTotal, each as a string.
                    item.businessNo = row["UserCode"].ToString();
                    item.salesAmount = row["Total"].ToString();
                    item.brokerage = row["LiftTotal"].ToString();
                    item.startTime = param.startTime;
                    item.endTime = param.endTime;
                    // start, end and settle times are copied from the request, not from the row,
                    // so every item shares them. settleTime equals the request's end time.
                    item.settleTime = param.endTime;
                    result.Add(item);
                }
                pageResult.list = result;
                pageResult.total = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            }
            pageResult.pageCount = pageHelper.getPageCount(pageResult.total, pageResult.pageSize);
            return pageResult;
        }

        /// <summary>
        /// 查询员工的销售业绩
        /// </summary>
        public override ReportGetEmpSalesPerformanceListPageResult GetEmpSalesPerformanceList(IDataBase db, RaldalinConfig cfg, ReportGetEmpSalesPerformanceListParam param)
        {
            // Each comma list is split separately and passed to GetEmployeeListForReport, which
            // resolves employees from any of the three lists.
            var erpEmpIds = param.erpEmpIds.ToStringList(',');
            var erpEmpNos = param.erpEmpNos.ToStringList(',');
            var ecEmpIds = param.ecEmpIds.ToStringList(',');
            var erpEmpInfo = new Config().GetEmployeeListForReport(db,cfg, erpEmpIds, erpEmpNos, ecEmpIds);
            var ecCusIdParams = new List<EcIdParam>();
            if (ecEmpIds!=null && ecEmpIds.Count>0)
            {
                // Each ecEmpId with no resolved employee is appended as a bare EtypeInfo carrying
                // only that id, so it still reaches the procedure, without an erpTypeId. Example:
                // with ids 5 and 7, where only 5 resolves, one entry for 7 is added.
                ecEmpIds.ForEach(i => {
                    if (erpEmpInfo.Find(j => j.EcShopEmployeeID == i)==null)
                    {
                        erpEmpInfo.Add(new EtypeInfo() {EcShopEmployeeID=i });
                    }
                });
            }

            if (!string.IsNullOrWhiteSpace(param.ecCusIds))
            {
                ecCusIdParams = param.ecCusIds.ToStringList(',').Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().Select(i => new EcIdParam()
                {
                    ecId = i
                }).ToList();
            }

            var ecEmpIdDic = new Dictionary<string, string>();
            var ecCusIdDic = new Dictionary<string, string>();
            // EcShopEmployeeID is passed as ecId and EtypeID as erpTypeId, so each table row pairs
            // the online id with the ERP id, when there is one.
            ecEmpIdDic["EcShopEmployeeID"] = "ecId";
            ecEmpIdDic["EtypeID"] = "erpTypeId";
            ecCusIdDic["ecId"] = "ecId";

            // Both table parameters are added before the scalar ones, in the same order as in the
            // other list reports.
            RaldalinTableParamHelper.addRaldalinParamTable(db, erpEmpInfo, ecEmpIdDic, "RaldalinTableParam_EcEmpInfo");
            RaldalinTableParamHelper.addRaldalinParamTable(db, ecCusIdParams, ecCusIdDic, "RaldalinTableParam_EcCusId");
            db.AddInParam("billType", param.billType.ToEnum(ReportGetAnalysisBillType.销售出库).ToString());
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("sortType", param.sortType);
            db.AddInParam("exceptReturnMoney", param.exceptReturnMoney);
            db.AddInParam("isHideZero", param.isHideZero);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetEmpSalesPerformanceList");
            // The result shape matches GetProductAnalysis: page rows, a count cell, and a single
            // totals row.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }
            var result = new ReportGetEmpSalesPerformanceListPageResult();
            result.list = ds.Tables[0].ToEntitiyList<ReportGetEmpSalesPerformanceListResult>();
            result.total = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            result.pageIndex = param.pageIndex;
            result.pageSize = param.pageSize;
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            result.salesNumTotal = ds.Tables[2].Rows[0]["salesNumTotal"].ToDecimalIfNull(0.00m);
            result.billNumTotal = ds.Tables[2].Rows[0]["billNumTotal"].ToInt32IfNull(0);
            result.salesAmountTotal = ds.Tables[2].Rows[0]["salesAmountTotal"].ToDecimalIfNull(0.00m);
            result.salesAmountTaxedTotal = ds.Tables[2].Rows[0]["salesAmountTaxedTotal"].ToDecimalIfNull(0.00m);
            result.grossProfitTotal = ds.Tables[2].Rows[0]["grossProfitTotal"].ToDecimalIfNull(0.00m);
            return result;
        }

        /// <summary>
        /// 查询员工销售业绩(指定员工)
        /// </summary>
        public override ReportGetEmpSalesPerformanceResult GetEmpSalesPerformance(IDataBase db, RaldalinConfig cfg, ReportGetEmpSalesPerformanceParam param)
        {
            // An unresolved employee sends an empty erpEtypeId instead of throwing, so the report
            // covers no single employee.
            var emp = new Config().GetEmployeeForReport(db, cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, param.ecEmpNo);
            db.AddInParam("erpEtypeId", emp?.EtypeID ?? "");
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            // Values outside 1..2 are replaced with 1, and the change is written back into the
            // caller's param object. For example, 0 or 3 becomes 1, while 2 stays 2.
            if (param.distributionDetailDisPlayType <= 0 || param.distributionDetailDisPlayType > 2)
            {
                param.distributionDetailDisPlayType = 1; //数量
            }
            db.AddInParam("displayType", param.distributionDetailDisPlayType);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetEmpSalesPerformance");
            // Seven tables are read by position below, so the procedure must return at least that
            // many.
            if (ds == null || ds.Tables == null)
            {
                return null;
            }
            #region 分布
            // The first table holds one summary row with online and offline totals and quantities,
            // plus customer counts.
            ReportGetEmpSalesPerformanceViewModel distributionSale = ds.Tables[0].ToEntity<ReportGetEmpSalesPerformanceViewModel>();
            // GetReturneMoney runs a second procedure while this object is built, after the main
            // DataSet has been read. It uses the same dates and employee id, or an empty id.
            var result = new ReportGetEmpSalesPerformanceResult()
            {
                distribution = new Distribution()
                {
                    saleTotal = new NumModel()
                    {
                        online = distributionSale.OnLineTotal.ToString(),
                        offline = distributionSale.OffLineTotal.ToString()
                    },
                    saleNum = new NumModel()
                    {
                        online = distributionSale.OnLineQty.ToString(),
                        offline = distributionSale.OffLineQty.ToString()
                    },
                    returneMoney = GetReturneMoney(db, cfg, param.startTime, param.endTime, emp?.EtypeID ?? ""),
                    addCustomerCount = distributionSale.addCustomerCount,
                    buyCustomerCount = distributionSale.buyCustomerCount
                }
            };
            #endregion
            #region 分布详情
            // Tables 1 to 3 give the totals per date (online, offline, both) and tables 4 to 6
            // give the quantities in the same order. Below, a null list stays null in the result
            // instead of becoming empty.
            List<TotalDate> onlineTotal = ds.Tables[1].ToEntitiyList<TotalDate>();//线上
            List<TotalDate> offlineTotal = ds.Tables[2].ToEntitiyList<TotalDate>(); //线下
            List<TotalDate> onlineOfflineAllTotal = ds.Tables[3].ToEntitiyList<TotalDate>();//总营业额
            List<QtyDate> onlineQty = ds.Tables[4].ToEntitiyList<QtyDate>();//线上
            List<QtyDate> offlineQty = ds.Tables[5].ToEntitiyList<QtyDate>(); //线下
            List<QtyDate> onlineOfflineAllQty = ds.Tables[6].ToEntitiyList<QtyDate>();//总数量
            // Each row is mapped into a string-valued total or num with its date unchanged.
            result.distributionDetail = new DistributionDetail()
            {
                saleTotal = new SaleTotal()
                {
                    online = onlineTotal == null ? null : onlineTotal.Select(i => new DateTotalModel()
                    {
                        total = i.Total.ToString(),
                        date = i.Date
                    }).ToList(),
                    offline = offlineTotal == null ? null : offlineTotal.Select(i => new DateTotalModel()
                    {
                        total = i.Total.ToString(),
                        date = i.Date
                    }).ToList(),
                    all = onlineOfflineAllTotal == null ? null : onlineOfflineAllTotal.Select(i => new DateTotalModel()
                    {
                        total = i.Total.ToString(),
                        date = i.Date
                    }).ToList(),
                },
                saleNum = new SaleNum()
                {
                    online = onlineQty == null ? null : onlineQty.Select(i => new DateNumModel()
                    {
                        num = i.Qty.ToString(),
                        date = i.Date
                    }).ToList(),
                    offline = offlineQty == null ? null : offlineQty.Select(i => new DateNumModel()
                    {
                        num = i.Qty.ToString(),
                        date = i.Date
                    }).ToList(),
                    all = onlineOfflineAllQty == null ? null : onlineOfflineAllQty.Select(i => new DateNumModel()
                    {
                        num = i.Qty.ToString(),
                        date = i.Date
                    }).ToList()
                }
            };
            #endregion
            return result;
        }

        /// <summary>
        /// 查询客户的业务信息
        /// </summary>
        public override ReportGetCustomerBizInfoListPageResult GetCustomerBizInfoList(IDataBase db, RaldalinConfig cfg, ReportGetCustomerBizInfoListParam param)
        {
            var ecCusIdParams = new List<EcIdParam>();

            // The customer ids are split, cleaned of blanks and duplicates, and passed as a table
            // parameter, as in GetProductAnalysis.
            if (!string.IsNullOrWhiteSpace(param.ecCusIds))
            {
                ecCusIdParams = param.ecCusIds.ToStringList(',').Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().Select(i => new EcIdParam()
                {
                    ecId = i
                }).ToList();
            }
            var ecCusIdDic = new Dictionary<string, string>();
            ecCusIdDic["ecId"] = "ecId";
            RaldalinTableParamHelper.addRaldalinParamTable(db, ecCusIdParams, ecCusIdDic, "RaldalinTableParam_EcCusId");
            db.AddInParam("billType", param.billType.ToEnum(ReportGetAnalysisBillType.销售出库).ToString());
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("sortType", param.sortType);
            db.AddInParam("exceptReturnMoney", param.exceptReturnMoney);
            // byEcCusIdsSort and isHideZero are passed through unchanged from the request.
            db.AddInParam("byEcCusIdsSort", param.byEcCusIdsSort);
            db.AddInParam("isHideZero", param.isHideZero);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetCustomerBizInfoList");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }
            var result = new ReportGetCustomerBizInfoListPageResult();
            result.list = ds.Tables[0].ToEntitiyList<ReportGetCustomerBizInfoListResult>();
            // The first three tables have the same layout as in GetProductAnalysis. The totals row
            // also carries month comparisons and arTotal.
            result.total = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            result.pageIndex = param.pageIndex;
            result.pageSize = param.pageSize;
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            result.salesNumTotal = ds.Tables[2].Rows[0]["salesNumTotal"].ToDecimalIfNull(0.00m);
            result.billNumTotal = ds.Tables[2].Rows[0]["billNumTotal"].ToInt32IfNull(0);
            result.salesAmountTotal = ds.Tables[2].Rows[0]["salesAmountTotal"].ToDecimalIfNull(0.00m);
            result.salesAmountTaxedTotal = ds.Tables[2].Rows[0]["salesAmountTaxedTotal"].ToDecimalIfNull(0.00m);
            result.grossProfitTotal = ds.Tables[2].Rows[0]["grossProfitTotal"].ToDecimalIfNull(0.00m);
            // The two month bill counts are read as decimals with fallback 0, not as integers like
            // billNumTotal.
            result.currentMonthBillNumTotal = ds.Tables[2].Rows[0]["currentMonthBillNumTotal"].ToDecimalIfNull(0);
            result.currentMonthBillAmountTotal = ds.Tables[2].Rows[0]["currentMonthBillAmountTotal"].ToDecimalIfNull(0.00m);
            result.pastMonthBillNumTotal = ds.Tables[2].Rows[0]["pastMonthBillNumTotal"].ToDecimalIfNull(0);
            result.pastMonthBillAmountTotal = ds.Tables[2].Rows[0]["pastMonthBillAmountTotal"].ToDecimalIfNull(0.00m);
            result.arTotal = ds.Tables[2].Rows[0]["arTotal"].ToDecimalIfNull(0.00m);
            return result;
        }

        /// <summary>
        /// 查询客户业务提示
        /// </summary>
        public override ReportGetCustomerBizWarningResult GetCustomerBizWarning(IDataBase db, RaldalinConfig cfg, ReportGetCustomerBizWarningParam param)
        {
            var config = new Config();
            var emp = config.GetEmployeeForReport(db, cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, param.ecEmpNo);
            // The rule for when a failed employee lookup throws is the same as in
            // GetEmpBrokerageList.
            if (!string.IsNullOrWhiteSpace(param.erpEmpId) || !string.IsNullOrWhiteSpace(param.erpEmpNo) || ((!string.IsNullOrWhiteSpace(param.ecEmpId) && param.ecEmpId.ToInt32IfNullOrEmpty(0) != 0) || !string.IsNullOrWhiteSpace(param.ecEmpNo)))
            {
                if (emp == null || string.IsNullOrEmpty(emp.EtypeID))
                {
                    throw new CustomReportException("未找到对应的职员信息，或者没有对应关系");
                }
            }

            // When no employee is resolved, null is passed here, not an empty string as in
            // GetEmpSalesPerformance.
            db.AddInParam("erpEtypeId", emp?.EtypeID);
            db.AddInParam("shopId", cfg.shopID);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetCustomerBizWarning");

            // The first table supplies the order warning row and the second the payment warning
            // row. Each is mapped to a single entity.
            return new ReportGetCustomerBizWarningResult()
            {
                order = ds.Tables[0].ToEntity<ReportGetCustomerBizWarningOrderResult>(),
                pay = ds.Tables[1].ToEntity<ReportGetCustomerBizWarningPayResult>()
            };
        }

        /// <summary>
        /// Pages customer order warnings for an optional employee. disPlayType defaults to 任务完成率
        /// and is sent as its integer value. Exactly two tables, rows and count, are expected.
        /// </summary>
        public override ApiPageResult<ReportGetCustomerBizWarningOrderListResult> GetCustomerBizWarningOrderList(IDataBase db, RaldalinConfig cfg, ReportGetCustomerBizWarningOrderListParam param)
        {
            var config = new Config();
            var emp = config.GetEmployeeForReport(db, cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, param.ecEmpNo);
            if (!string.IsNullOrWhiteSpace(param.erpEmpId) || !string.IsNullOrWhiteSpace(param.erpEmpNo) || ((!string.IsNullOrWhiteSpace(param.ecEmpId) && param.ecEmpId.ToInt32IfNullOrEmpty(0) != 0) || !string.IsNullOrWhiteSpace(param.ecEmpNo)))
            {
                if (emp == null || string.IsNullOrEmpty(emp.EtypeID))
                {
                    throw new CustomReportException("未找到对应的职员信息，或者没有对应关系");
                }
            }
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("erpEtypeId", emp?.EtypeID);
            db.AddInParam("disPlayType", (int)param.disPlayType.ToEnum(ReportGetCustomerBizWarningOrderListParamDisPlayType.任务完成率));
            var ds = db.GetDataSetByProc("Raldalin_Report_GetCustomerBizWarningOrderList");
            // Any shape other than two tables gives null.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2)
            {
                return null;
            }
            var list = ds.Tables[0].ToEntitiyList<ReportGetCustomerBizWarningOrderListResult>();
            var total = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);

            return new ApiPageResult<ReportGetCustomerBizWarningOrderListResult>()
            {
                pageIndex = param.pageIndex,
                pageSize = param.pageSize,
                pageCount = pageHelper.getPageCount(total, param.pageSize),
                list = list,
                total = total
            };
        }

        /// <summary>
        /// 查询客户信用提示
        /// </summary>
        public override ApiPageResult<ReportGetCustomerBizWarningPayListResult> GetCustomerBizWarningPayList(IDataBase db, RaldalinConfig cfg, ReportGetCustomerBizWarningPayListParam param)
        {
            var ecCusIdParams = new List<EcIdParam>();
            // The customer ids are cleaned and passed as a table parameter, in the same way as the
            // other customer reports.
            if (!string.IsNullOrWhiteSpace(param.ecCusIds))
            {
                ecCusIdParams = param.ecCusIds.ToStringList(',').Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().Select(i => new EcIdParam()
                {
                    ecId = i
                }).ToList();
            }
            var ecCusIdDic = new Dictionary<string, string>();
            ecCusIdDic["ecId"] = "ecId";
            RaldalinTableParamHelper.addRaldalinParamTable(db, ecCusIdParams, ecCusIdDic, "RaldalinTableParam_EcCusId");
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            // The range is always the current calendar year in local time, whatever dates the
            // request carries. It runs from January 1 of year Y to next January 1 minus one day,
            // that is Y-12-31, both formatted as yyyy-MM-dd.
            var currentDate = DateTime.Now;
            var startTime = new DateTime(currentDate.Year, 1, 1);
            var endTime = new DateTime(currentDate.Year + 1, 1, 1).AddDays(-1);
            db.AddInParam("startTime", startTime.ToString("yyyy-MM-dd"));
            db.AddInParam("endTime", endTime.ToString("yyyy-MM-dd"));
            string sortType = "";
            // The high-to-low member maps to arDesc, the low-to-high member to ar, and anything
            // else to arDesc.
            switch (param.orderBy.ToEnum(ECustomerBizWarningPayOrderBy.应收金额由高到低))
            {
                case ECustomerBizWarningPayOrderBy.应收金额由高到低:
                    sortType = "arDesc";
                    break;
                case ECustomerBizWarningPayOrderBy.应收金额由低到高:
                    sortType = "ar";
                    break;
                default:
                    sortType = "arDesc";
                    break;
            }
            db.AddInParam("sortType", sortType);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetCustomerBizWarningPayList");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }
            // Rows are read as BTypeWLZModel and mapped field by field. ecShopUserId becomes a
            // string and amountReceivable becomes cusOweTotal.
            var list = ds.Tables[0].ToEntitiyList<BTypeWLZModel>().Select(i => new ReportGetCustomerBizWarningPayListResult()
            {
                ecCusId=i.ecShopUserId.ToString(),
                cusId=i.erpBTypeId,
                cusNo=i.userCode,
                cusName=i.userName,
                cusOweTotal=i.amountReceivable
            }).ToList();
            // The total count comes from the first cell of the second table.
            var result = new ApiPageResult<ReportGetCustomerBizWarningPayListResult>()
            {
                pageIndex = param.pageIndex,
                pageSize = param.pageSize,
                list = list,
                total = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0)
            };
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            return result;
        }

        /// <summary>
        /// 查询往来单位分析(按员工查询)
        /// </summary>
        public override ReportGetBtypeAnalysisByEmpResult GetBtypeAnalysisByEmp(IDataBase db, RaldalinConfig cfg, ReportGetBtypeAnalysisByEmpParam param)
        {
            // Customer ids come only from ecCusIds, and the employee filter is always sent empty.
            var erpBtypeIds = GetErpBtypeIdList(db, cfg, null, null, param.ecCusIds, "", true);
            db.AddInParam("erpEtypeId", "");
            db.AddInParam("erpBtypeIds", erpBtypeIds);
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("STypeId", "00000");
            var ds = db.GetDataSetByProc("Raldalin_Report_GetBtypeAnalysisByEmp");
            if (ds == null || ds.Tables == null)
            {
                return null;
            }
            // The table order here differs from GetBtypeAnalysis: 0 is the summary, 1 the
            // statistics, 2 the receivable and payable rows, and 3 the per-date customer creation
            // counts.
            var result = ds.Tables[0].ToEntity<ReportGetBtypeAnalysisByEmpResult>();
            var ar_ap = ds.Tables[2];
            if (ar_ap.Rows.Count > 0)
            {
                // As in GetBtypeAnalysis, each column is summed over all rows and stored as a
                // string.
                result.arTotal = ar_ap.Compute("sum(ar_artotal)", "").ToString();
                result.apTotal = ar_ap.Compute("sum(ap_aptotal)", "").ToString();
                result.yrTotal = ar_ap.Compute("sum(ys_ystotal)", "").ToString();
                result.ypTotal = ar_ap.Compute("sum(yf_yftotal)", "").ToString();
                result.balanceTotal = ar_ap.Compute("sum(qmtotal)", "").ToString();
            }
            #region 柱状图取数
            //统计
            var items = ds.Tables[1].ToEntitiyList<ReportGetBtypeAnalysisItem>();
            // A null statistics list becomes empty, so the date merge below can add to it.
            if (items == null)
            {
                items = new List<ReportGetBtypeAnalysisItem>();
            }
            var itemsByCreateDate = ds.Tables[3].ToEntitiyList<Model.LANMENEX.BtypeCreateDateCount>();

            //处理供应商创建日期

            if (itemsByCreateDate != null && itemsByCreateDate.Any())
            {
                //供应商创建时间
                var customCreateDateArr = itemsByCreateDate.Select(i => i.CreateDate);
                //出入库日期
                var storageDateArr = items.Select(i => i.date);
                // All dates from both lists are merged without duplicates and sorted by parsed
                // date. Example: items on d1 and d3 and creations on d2 and d3 give d1, d2, d3. d2
                // gets a new zero item carrying its creation count, d3 keeps its figures and gets
                // the count, and d1 is left as it is.
                var allDate = customCreateDateArr.Union(storageDateArr).Distinct().OrderBy(i => i.ToDateTimeIfNullOrEmpty()).ToList();
                for (int j = 0; j < allDate.Count; j++)
                {
                    var currentDate = allDate[j];
                    // Matching is by exact string, so both tables must format their dates the same
                    // way.
                    var currentDateItem = items.Find((i) => i.date == currentDate);
                    var currentCreateCusCountItem = itemsByCreateDate.Find((i) => i.CreateDate == currentDate);
                    //如果当前日期没有出入库记录。但是有创建客户记录
                    if (currentDateItem == null && currentCreateCusCountItem != null)
                    {
                        // New items carry only the creation count, and every order and return
                        // figure is zero.
                        items.Add(new ReportGetBtypeAnalysisItem()
                        {
                            cusCount = currentCreateCusCountItem.CreateCusCount,
                            date = currentDate,
                            orderCount = 0,
                            orderTotal = 0,
                            returnCount = 0,
                            returnTotal = 0
                        });
                    }
                    else if (currentDateItem != null && currentCreateCusCountItem != null)
                    {
                        currentDateItem.cusCount = currentCreateCusCountItem.CreateCusCount;
                    }
                }
                // The list is sorted again because appended items land at the end.
                items = items.OrderBy(i => i.date.ToDateTimeIfNullOrEmpty()).ToList();
            }
            result.statistics = items;
            #endregion
            return result;
        }

        public override ReportGetBtypeRelationshipByEmpResult GetBtypeRelationshipByEmp(IDataBase db, RaldalinConfig cfg, ReportGetBtypeRelationshipByEmpParam param)
        {
            // The employee is looked up without ecEmpNo, and an unresolved employee sends an empty
            // erpEtypeId.
            var emp = new Config().GetEmployeeForReport(db, cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, "");
            var erpBtypeIds = GetErpBtypeIdList(db, cfg, null, null, param.ecCusIds, "", true);
            db.AddInParam("erpEtypeId", emp?.EtypeID??"");
            db.AddInParam("erpBtypeIds", erpBtypeIds);
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("STypeId", "00000");
            // dateType defaults to 按月统计 and is sent as its integer value. The same default picks
            // the merge branch below.
            db.AddInParam("dateType", (int)param.dateType.ToEnum(ReportGetBtypeRelationshipByEmpDateType.按月统计));
            var ds = db.GetDataSetByProc("Raldalin_Report_GetBtypeRelationshipByEmp");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }
            // Null is returned when the summary row cannot be mapped.
            var result = ds.Tables[0].ToEntity<ReportGetBtypeRelationshipByEmpResult>();
            if (result == null)
            {
                return null;
            }
            #region 柱状图取数
            //统计
            var items = ds.Tables[1].ToEntitiyList<ReportGetBtypeRelationshipByEmpStatistics>();
            if (items == null)
            {
                items = new List<ReportGetBtypeRelationshipByEmpStatistics>();
            }
            // The third table holds per-day customer creation counts.
            var itemsByCreateDate = ds.Tables[2].ToEntitiyList<Model.LANMENEX.BtypeCreateDateCount>();
            //处理供应商创建日期


            if (itemsByCreateDate != null && itemsByCreateDate.Any())
            {
                //供应商创建时间
                var customCreateDateArr = itemsByCreateDate.Select(i => i.CreateDate).ToList();
                //出入库日期
                var storageDateArr = items.Select(i => i.date).ToList();
                // In monthly mode, item dates are yyyy-MM strings, while creation rows are per
                // day, so creation counts are summed over each calendar month from the start month
                // to the end month.
                if (param.dateType.ToEnum(ReportGetBtypeRelationshipByEmpDateType.按月统计) == ReportGetBtypeRelationshipByEmpDateType.按月统计)
                {
                    var startDate = param.startTime.ToDateTimeIfNullOrEmpty();
                    var endDate = param.endTime.ToDateTimeIfNullOrEmpty();
                    var startMonth = startDate.ToString("yyyy-MM");
                    var endMonth = endDate.ToString("yyyy-MM");
                    var monthBegin = startMonth.ToDateTimeIfNullOrEmpty();
                    // monthEnd starts as the last day of the start month. Both bounds are
                    // recomputed at the bottom of each pass.
                    var monthEnd = startMonth.ToDateTimeIfNullOrEmpty().AddMonths(1).AddDays(-1);
                    do
                    {
                        var currentDate = monthBegin.ToString("yyyy-MM");
                        var currentDateItem = items.Find((i) => i.date == currentDate);
                        // Example: creation counts 2 and 3 on two days of one month give a
                        // cusTotalCount of 5 for that month.
                        var createCusItems = itemsByCreateDate.Where(i => i.CreateDate.ToDateTimeIfNullOrEmpty() >= monthBegin && i.CreateDate.ToDateTimeIfNullOrEmpty() <= monthEnd);
                        if (currentDateItem == null&& createCusItems!=null&& createCusItems.Any())
                        {

                            items.Add(new ReportGetBtypeRelationshipByEmpStatistics()
                            {
                                cusTotalCount = createCusItems.Sum(i=>i.CreateCusCount),
                                date = currentDate,
                                downOrderCusCount = 0,
                            });
                        }
                        else if (currentDateItem != null && createCusItems != null && createCusItems.Any())
                        {
                            currentDateItem.cusTotalCount = createCusItems.Sum(i => i.CreateCusCount);
                        }
                        //日期+一个月
                        monthBegin = monthBegin.AddMonths(1);
                        // The loop keeps going while the new month's last day is not past the last
                        // day of the end month. A range from month M to month M+2 visits M, M+1
                        // and M+2, then stops. The do-while always runs once, even when the end is
                        // before the start.
                        monthEnd = monthBegin.AddMonths(1).AddDays(-1);
                    } while (monthEnd <= endMonth.ToDateTimeIfNullOrEmpty().AddMonths(1).AddDays(-1));
                }
                else
                {
                    // Outside monthly mode, the per-date union merge is the same as in
                    // GetBtypeAnalysisByEmp.
                    var allDate = customCreateDateArr.Union(storageDateArr).Distinct().OrderBy(i => i.ToDateTimeIfNullOrEmpty()).ToList();
                    for (int j = 0; j < allDate.Count; j++)
                    {
                        var currentDate = allDate[j];
                        var currentDateItem = items.Find((i) => i.date == currentDate);
                        var currentCreateCusCountItem = itemsByCreateDate.Find((i) => i.CreateDate == currentDate);
                        //如果当前日期没有出入库记录。但是有创建客户记录
                        if (currentDateItem == null && currentCreateCusCountItem != null)
                        {
                            items.Add(new ReportGetBtypeRelationshipByEmpStatistics()
                            {
                                cusTotalCount = currentCreateCusCountItem.CreateCusCount,
                                date = currentDate,
                                downOrderCusCount = 0,
                            });
                        }
                        else if (currentDateItem != null && currentCreateCusCountItem != null)
                        {
                            currentDateItem.cusTotalCount = currentCreateCusCountItem.CreateCusCount;
                        }
                    }
                }
                // Sorting again puts appended months or dates in order.
                items = items.OrderBy(i => i.date.ToDateTimeIfNullOrEmpty()).ToList();
            }
            result.statistics = items;
            #endregion
            return result;
        }

        /// <summary>
        /// 员工销售成果列表
        /// </summary>
        public override ApiPageResult<ReportGetEmpSaleResultListResult> GetEmpSaleResultList(IDataBase db, RaldalinConfig cfg, ReportGetEmpSaleResultList param)
        {
            // The config comes from SyncFactory for this shop id, not from new Config() as in the
            // other methods.
            var config = SyncFactory.GetConfig(cfg.shopID.ToString());
            var emp = config.GetEmployeeForReport(db, cfg.shopID, null, null, param.ecEmpId, param.ecEmpNo);
            // Each ecEmpIds entry is resolved to an ERP employee, and the distinct EtypeIDs are
            // sent as one joined string through ToJoinSqlString.
            var erpEmployees = config.GetEmployeeListForReport(db, cfg, null, null, param.ecEmpIds.ToStringList(',')).Select(i => i.EtypeID).Distinct();
            db.AddInParam("erpEtypeId", emp?.EtypeID ?? "");
            db.AddInParam("ecEmpName", param.ecEmpName ?? "");
            db.AddInParam("erpEtypeIds", erpEmployees.ToJoinSqlString());
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            // checkoutState defaults to 全部 and is sent as its integer value.
            db.AddInParam("checkoutState", (int)param.checkoutState.ToEnum(ECheckoutState.全部));
            string sortType = "";
            // Each member maps to a column name and direction that is sent as text. Any other
            // value falls back to empId asc.
            switch (param.orderBy.ToEnum(EEmpSaleResultOrderBy.员工编号))
            {
                case EEmpSaleResultOrderBy.员工编号:
                    sortType = "empId asc";
                    break;
                case EEmpSaleResultOrderBy.新增客户数由低到高:
                    sortType = "addCustomerCount asc";
                    break;
                case EEmpSaleResultOrderBy.新增客户数由高到低:
                    sortType = "addCustomerCount desc";
                    break;
                case EEmpSaleResultOrderBy.有效交易客户数由低到高:
                    sortType = "buyCustomerCount asc";
                    break;
                case EEmpSaleResultOrderBy.有效交易客户数由高到低:
                    sortType = "buyCustomerCount desc";
                    break;
                case EEmpSaleResultOrderBy.销售单数由低到高:
                    sortType = "billCount asc";
                    break;
                case EEmpSaleResultOrderBy.销售单数由高到低:
                    sortType = "billCount desc";
                    break;
                case EEmpSaleResultOrderBy.销售金额由低到高:
                    sortType = "billTotal asc";
                    break;
                case EEmpSaleResultOrderBy.销售金额由高到低:
                    sortType = "billTotal desc";
                    break;
                case EEmpSaleResultOrderBy.平均单价由低到高:
                    sortType = "ABillTotal asc";
                    break;
                case EEmpSaleResultOrderBy.平均单价由高到低:
                    sortType = "ABillTotal desc";
                    break;
                default:
                    sortType = "empId asc";
                    break;
            }
            db.AddInParam("sortType", sortType);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetEmpSaleResultList");
            // The rows come from the first table and the count from the second.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }
            var result = new ApiPageResult<ReportGetEmpSaleResultListResult>()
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
        /// 查询企业经营状况
        /// </summary>
        public override ReportGetBusinessStatusResult GetBusinessStatus(IDataBase db, RaldalinConfig cfg, ReportGetBusinessStatus param)
        {
            // The customer ids come only from ecCusIds, and the period comes from
            // OrderM2.GetPeriod.
            var erpBtypeIds = GetErpBtypeIdList(db, cfg, null, null, param.ecCusIds, "", true);
            var period = new OrderM2().GetPeriod(db);//获取会计周期
            db.AddInParam("erpBtypeIds", erpBtypeIds);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("period", period);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetBusinessStatus");
            // Exactly four tables are expected. Tables 0 to 2 each give a single value in their
            // first cell.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 4)
            {
                return null;
            }
            // The fourth table is searched by typeId: 00003 feeds income and 00004 feeds outlay.
            // The Month fields read bqtotal, while the Total fields read total from the same row.
            return new ReportGetBusinessStatusResult()
            {
                buyCustomerCount = ds.Tables[0].Rows[0][0].ToInt32IfNull(0),
                billCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0),
                billTotal = ds.Tables[2].Rows[0][0].ToDecimalIfNull(0.00m),
                incomeMonth = _getBusinessMoney(ds.Tables[3], "00003", "bqtotal"),
                incomeTotal = _getBusinessMoney(ds.Tables[3], "00003", "total"),
                outlayMonth = _getBusinessMoney(ds.Tables[3], "00004", "bqtotal"),
                outlayTotal = _getBusinessMoney(ds.Tables[3], "00004", "total"),
            };
        }

        /// <summary>
        /// 获取收入支出
        /// </summary>
        private decimal _getBusinessMoney(DataTable dt, string atypeId, string col)
        {
            // Returns 0 when the table is empty or no row matches the typeId.
            decimal business = 0;
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return business;
            }
            // The id is quoted into a DataTable.Select filter, and only the first matching row is
            // used.
            DataRow[] rows = dt.Select("typeId='" + atypeId + "'");
            if (rows.Length == 0)
            {
                return business;
            }
            business = rows.FirstOrDefault()[col].ToDecimalIfNull(0);
            return business;
        }


        /// <summary>
        /// 资产分布
        /// </summary>
        public override ReportGetAssetDistributionResult GetAssetDistribution(IDataBase db, RaldalinConfig cfg, ReportGetAssetDistribution param)
        {
            // All three figures come from the first table, matched by fixed typeid values.
            var period = new OrderM2().GetPeriod(db);//获取会计周期
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("period", period);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetAssetDistribution");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }
            // A missing row for any typeid gives 0 for that figure rather than failing the call.
            return new ReportGetAssetDistributionResult()
            {
                stockAmount = _getStockAmount(ds.Tables[0]),
                ARTotal = _getARTotal(ds.Tables[0]),
                cashDeposit = _getCashDeposit(ds.Tables[0])
            };
        }

        private decimal _getStockAmount(DataTable dt)
        {
            decimal stockAmount = 0;
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return stockAmount;
            }
            // Only the first row with typeid 0000100001 is read, with total as the value.
            DataRow[] rows = dt.Select("typeid='0000100001'");
            if (rows.Length == 0)
            {
                return stockAmount;
            }
            stockAmount = rows.FirstOrDefault()["total"].ToDecimalIfNull(0);
            return stockAmount;
        }

        private decimal _getARTotal(DataTable dt)
        {
            decimal arTotal = 0;
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return arTotal;
            }
            // Only the first row with typeid 0000100005 is read, with total as the value.
            DataRow[] rows = dt.Select("typeid='0000100005'");
            if (rows.Length == 0)
            {
                return arTotal;
            }
            arTotal = rows.FirstOrDefault()["total"].ToDecimalIfNull(0.00m);
            return arTotal;
        }

        private decimal _getCashDeposit(DataTable dt)
        {
            decimal cashDeposit = 0;
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return cashDeposit;
            }
            // Both typeids are summed. For example, totals of 300 and 200 give 500, and a null
            // total adds 0.
            DataRow[] rows = dt.Select("typeid='0000100003' or typeid='0000100004'");
            if (rows.Length == 0)
            {
                return cashDeposit;
            }
            for (int i = 0; i < rows.Length; i++)
            {
                cashDeposit += rows[i]["total"].ToDecimalIfNull(0.00m);

            }
            return cashDeposit;
        }

        /// <summary>
        /// 资产负债表
        /// </summary>
        public override List<ReportGetBalanceSheetResult> GetBalanceSheet(IDataBase db, RaldalinConfig cfg, ReportGetBalanceSheet param)
        {
            // An empty or missing sheet gives null rather than an empty list.
            var list = _GetBalanceSheet(db, cfg, param);
            if (list == null || !list.Any())
            {
                return null;
            }
            // Level-1 rows become the roots, and each root's children are filled in recursively
            // from the same flat list.
            var result = list.Where(i => i.level == 1).ToList();
            result.ForEach(i =>
            {
                i.children = getChildList(list, i);
            });
            // The tree of ReportAtypeBaseTree nodes is converted into the result type with Copy.
            return result.Copy<List<ReportGetBalanceSheetResult>>();
        }

        /// <summary>
        /// 查询资产负债
        /// </summary>
        private List<ReportAtypeBaseTree> _GetBalanceSheet(IDataBase db, RaldalinConfig cfg, ReportGetBalanceSheet param)
        {
            // level and showZero are passed through from the request together with the accounting
            // period.
            var period = new OrderM2().GetPeriod(db);//获取会计周期
            db.AddInParam("level", param.level);
            db.AddInParam("showZero", param.showZero);
            db.AddInParam("period", period);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetBalanceSheet");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }
            return ds.Tables[0].ToEntitiyList<ReportAtypeBaseTree>();
        }


        /// <summary>
        /// Returns null only for a null parent or an empty list. A node without children gets an
        /// empty list.
        /// </summary>
        private List<ReportAtypeBaseTree> getChildList(List<ReportAtypeBaseTree> list, ReportAtypeBaseTree parent)
        {
            if (parent == null || list == null || !list.Any())
            {
                return null;
            }
            // A child must start with the parent's atypeId, sit exactly one level deeper and not
            // equal the parent. For example, 0000100003 at level 2 is a child of 00001 at level 1,
            // and 000010000300001 at level 3 is a child of 0000100003.
            var result = list.Where(i => !string.IsNullOrWhiteSpace(i.atypeId) && i.atypeId.StartsWith(parent.atypeId) && i.level == (parent.level + 1) && i.atypeId != parent.atypeId)?.ToList();
            if (result != null && result.Any())
            {
                result.ForEach(i =>
                {
                    i.children = getChildList(list, i);
                });
            }
            return result;
        }


        /// <summary>
        /// 利润表
        /// </summary>
        public override List<ReportGetIncomeStatementResult> GetIncomeStatement(IDataBase db, RaldalinConfig cfg, ReportGetIncomeStatement param)
        {
            var period = new OrderM2().GetPeriod(db);//获取会计周期
            db.AddInParam("level", param.level);
            db.AddInParam("showZero", param.showZero);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("period", period);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetIncomeStatement");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }
            var list = ds.Tables[0].ToEntitiyList<ReportAtypeBaseTree>();
            if (list == null || !list.Any())
            {
                return null;
            }
            // The roots are the level-1 rows plus the row with atypeId 999999999999999, whatever
            // its level. Its children follow the same prefix rule.
            var result = list.Where(i => i.level == 1 || i.atypeId == "999999999999999").ToList();
            result.ForEach(i =>
            {
                i.children = getChildList(list, i);
            });
            return result.Copy<List<ReportGetIncomeStatementResult>>();
        }

        /// <summary>
        /// 查询企业报表
        /// </summary>
        public override ReportGetBusinessReportResult GetBusinessReport(IDataBase db, RaldalinConfig cfg, ReportGetBusinessReport param)
        {
            // The employee and customer filters are sent empty, so the report covers every
            // employee and customer.
            var period = new OrderM2().GetPeriod(db);//获取会计周期
            db.AddInParam("erpEtypeIds", "");
            db.AddInParam("erpBtypeIds", "");
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("period", period);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetBusinessReport");
            // Exactly five tables are expected: the summary rows, purchase orders, purchase bills,
            // sale orders and sale bills.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 5)
            {
                return null;
            }
            var result=new ReportGetBusinessReportResult()
            {
                BusinessBoard=new BusinessBoard(),
                BuyStatistic=new BuyStatistic(),
                SaleStatistic =new SaleStatistic(),
                StockStatistic=new StockStatistic(),
                MoneyStatistic=new MoneyStatistic()
            };
            var bossOne = ds.Tables[0].ToEntitiyList<BossOneTable>();
            // Each figure is the Total of the first row whose FullName contains the label. A
            // missing label gives 0.
            var bossOneSale = bossOne.Find(i => i.FullName.Contains("本期总收入"))?.Total ?? 0;
            var bossOneBuy = bossOne.Find(i => i.FullName.Contains("本期总支出"))?.Total ?? 0;
            var bossOneSaleProfit = bossOne.Find(i => i.FullName.Contains("销售收入"))?.Total ?? 0;
            var bossOneSaleCost = bossOne.Find(i => i.FullName.Contains("销售成本"))?.Total ?? 0;
            var bossOneAllProfit = bossOne.Find(i => i.FullName.Contains("本期利润总额"))?.Total;
            //经营概况
            result.BusinessBoard.SaleIncome = bossOneSaleProfit;
            result.BusinessBoard.SaleCost = bossOneSaleCost;
            // NetProfit reduces to total income minus total expenditure. Example: income 1000,
            // sales 800, cost 500 and expenditure 700 give gross profit 300, other income 200,
            // other cost 200 and net profit 300.
            result.BusinessBoard.GrossProfit = bossOneSaleProfit - bossOneSaleCost;
            result.BusinessBoard.OtherIncome= bossOneSale- bossOneSaleProfit;
            result.BusinessBoard.OtherCost = bossOneBuy - bossOneSaleCost;
            result.BusinessBoard.NetProfit = result.BusinessBoard.SaleIncome + result.BusinessBoard.OtherIncome - result.BusinessBoard.SaleCost - result.BusinessBoard.OtherCost;
            // Receipts are summed over all employees, so the employee id is empty.
            result.BusinessBoard.ReturneMoney = GetReturneMoney(db, cfg, param.startTime, param.endTime,"");
            // A zero SaleIncome gives a rate of 0. Otherwise, with the numbers above, 300 / 800 =
            // 0.375 is passed to ToKeepDecimalPlaces(4).
            result.BusinessBoard.GrossProfitRate = result.BusinessBoard.SaleIncome == 0 ? 0 : (result.BusinessBoard.GrossProfit / result.BusinessBoard.SaleIncome).ToKeepDecimalPlaces(4);
            // Level 2 is enough to reach the top-level accounts 00001 and 00002. Their ratio,
            // 00002 over 00001, is the asset-liability ratio, and it is 0 when 00001 is 0. A null
            // sheet counts as 0 for both accounts.
            var balanceSheet = _GetBalanceSheet(db, cfg, new ReportGetBalanceSheet() { level=2, showZero=0});
            var balance0001Total = balanceSheet?.Find(i => i.atypeId == "00001")?.total ?? 0;
            var balance0002Total = balanceSheet?.Find(i => i.atypeId == "00002")?.total ?? 0;
            result.BusinessBoard.AssetLiabilityRatio = balance0001Total == 0 ? 0 : (balance0002Total / balance0001Total).ToKeepDecimalPlaces(4);

            //采购分析
            var orders = ds.Tables[1].ToEntitiyList<OrderBill>();
            var bills = ds.Tables[2].ToEntitiyList<BillIndex>();
            // Bills are split by BillType: 34 into buy, 6 into buyReturn and 161 into buySwap. The
            // sale side below uses 11, 45 and 160.
            var buy = bills?.Where(i => i.BillType == 34)?.ToList();
            var buyReturn = bills?.Where(i => i.BillType == 6)?.ToList();
            var buySwap = bills?.Where(i => i.BillType == 161)?.ToList();
            result.BuyStatistic.BuyOrder = new CountAndMoney() { Count = orders?.Count ?? 0, Total = orders != null ? orders.Sum(i => i.OrderMoney) : 0 };
            // Count includes only rows whose redword is 0, while Total sums TotalMoney minus
            // molingmoney over every row of that type.
            result.BuyStatistic.BuyInStorage = new CountAndMoney() { Count = buy?.Where(i => i.redword == 0)?.Count() ?? 0, Total = buy != null ? buy.Sum(i => i.TotalMoney-i.molingmoney) : 0 };
            result.BuyStatistic.BuyReturn = new CountAndMoney() { Count = buyReturn?.Count ?? 0, Total = buyReturn != null ? buyReturn.Sum(i => i.TotalMoney - i.molingmoney) : 0 };
            result.BuyStatistic.BuySwap = new CountAndMoney() { Count = buySwap?.Count ?? 0, Total = buySwap != null ? buySwap.Sum(i => i.TotalMoney-i.molingmoney) : 0 };

            //销售分析
            var saleOrders = ds.Tables[3].ToEntitiyList<OrderBill>();
            var saleBills = ds.Tables[4].ToEntitiyList<BillIndex>();
            var sale = saleBills?.Where(i => i.BillType == 11)?.ToList();
            var saleReturn = saleBills?.Where(i => i.BillType == 45)?.ToList();
            var saleSwap = saleBills?.Where(i => i.BillType == 160)?.ToList();
            result.SaleStatistic.SaleOrder = new CountAndMoney() { Count = saleOrders?.Count ?? 0, Total = saleOrders != null ? saleOrders.Sum(i => i.OrderMoney) : 0 };
            result.SaleStatistic.SaleOutStorage = new CountAndMoney() { Count = sale?.Where(i => i.redword == 0)?.Count() ?? 0, Total = sale != null ? sale.Sum(i => i.TotalMoney - i.molingmoney) : 0 };
            result.SaleStatistic.SaleReturn = new CountAndMoney() { Count = saleReturn?.Count ?? 0, Total = saleReturn != null ? saleReturn.Sum(i => i.TotalMoney - i.molingmoney) : 0 };
            result.SaleStatistic.SaleSwap = new CountAndMoney() { Count = saleSwap?.Count ?? 0, Total = saleSwap != null ? saleSwap.Sum(i => i.TotalMoney - i.molingmoney) : 0 };

            //库存分析
            result.StockStatistic.InStorage = new CountAndMoney();
            result.StockStatistic.OutStorage = new CountAndMoney();
            var inOutStockTable = _GetInOutStockList(db, cfg, param);
            // Stock counts are sums over the rows from _GetInOutStockList, while the money figures
            // come from the summary rows by label.
            result.StockStatistic.InStorage.Count = inOutStockTable != null ? inOutStockTable.Sum(i => i.本页仓库合计入库) : 0;
            result.StockStatistic.InStorage.Total = bossOne.Find(i => i.FullName.Contains("本期入库金额"))?.Total ?? 0;

            result.StockStatistic.OutStorage.Count = inOutStockTable != null ? inOutStockTable.Sum(i => i.本页仓库合计出库) : 0;
            result.StockStatistic.OutStorage.Total = bossOne.Find(i => i.FullName.Contains("本期出库金额"))?.Total ?? 0;


            //资金分析
            var cashBankReport = _GetCashBankReportList(db, cfg, param);
            // Receipts and payments are summed over every row of the cash and bank report. A null
            // report gives 0.
            result.MoneyStatistic.ReceiveTotal = cashBankReport != null ? cashBankReport.Sum(i => i.TotalinMoney_Ar) : 0;
            result.MoneyStatistic.PayTotal = cashBankReport != null ? cashBankReport.Sum(i => i.TotalinMoney_Ap) : 0;
            // The other income and expense figures are copied from the business board figures
            // computed above.
            result.MoneyStatistic.OtherIncome = result.BusinessBoard.OtherIncome;
            result.MoneyStatistic.OtherExpend = result.BusinessBoard.OtherCost;

            return result;
        }

        /// <summary>
        /// 查询企业报表-商品明细报表
        /// </summary>
        private List<InOutStockTable> _GetInOutStockList(IDataBase db, RaldalinConfig cfg, ReportGetBusinessReport param)
        {
            // Operator, unit conversion and bill type list are fixed, and the product, warehouse
            // and branch filters are left empty.
            db.AddInParam("OperatorID", "00001");
            db.AddInParam("Startdate", param.startTime);
            db.AddInParam("Enddate", param.endTime);
            db.AddInParam("ptypeid", "");
            db.AddInParam("ktypeid", "");
            db.AddInParam("flag", "0");
            db.AddInParam("Button", 0);
            db.AddInParam("PRINT", 0);
            // Page 1 with 10 rows per page is requested, and the caller sums whatever rows the
            // first table returns.
            db.AddInParam("intBpageNo", 1);
            db.AddInParam("intPageRow", 10);
            db.AddInParam("Stypeid", "");
            db.AddInParam("unitconvert", "3");
            db.AddInParam("billtypes", "34,45,215,14,17,21,16,126,142,144,161,160,173,188,201,11,305,6,9,-17,-21,-16,139,140,146,-161,-160,174,168,-166,-172,183,187,202,400,401,402,403");
            var ds = db.GetDataSetByProc("Web_InOutStockTotalBase");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }
            return ds.Tables[0].ToEntitiyList<InOutStockTable>();
        }

        /// <summary>
        /// 查询企业报表-资金往来统计表
        /// </summary>
        private List<CashBankReportTable> _GetCashBankReportList(IDataBase db, RaldalinConfig cfg, ReportGetBusinessReport param)
        {
            // Only the date range comes from the request. Every other filter is empty and the bill
            // type list is fixed.
            db.AddInParam("BillDateBegin", param.startTime);
            db.AddInParam("BillDateEnd", param.endTime);
            db.AddInParam("OperatorID", "00001");
            db.AddInParam("StypeID", "");
            db.AddInParam("BTypeID", "");
            db.AddInParam("ETypeID", "");
            db.AddInParam("ATypeID", "");
            db.AddInParam("DTypeID", "");
            db.AddInParam("BillType", "34,11,6,45,161,160,66,4,36,93,84,85,5,77,158,159,189,190,452,453,455,414");
            db.AddInParam("Comment", "");
            db.AddInParam("Explain", "");
            db.AddInParam("hidezero", 0);
            db.AddInParam("SortField", "");
            var ds = db.GetDataSetByProc("Web_AccountCashBankReport");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }
            return ds.Tables[0].ToEntitiyList<CashBankReportTable>();
        }

        /// <summary>
        /// 获取收款总和
        /// </summary>
        private decimal GetReturneMoney(IDataBase db, RaldalinConfig cfg,string startTime,string endTime,string etypeId="")
        {
            // The check runs before any parameter is added, and projectid is sent empty only when
            // the procedure declares it.
            var hasPram = RaldalinSettingHelper.HasParamForProc(db, "Web_QueryMoneyEtypeList", "projectid");
            db.AddInParam("OperatorID", "00001");
            db.AddInParam("StartDate", startTime);
            db.AddInParam("EndDate", endTime);
            db.AddInParam("BTypeId", "");
            db.AddInParam("STypeId", "");
            // An empty etypeId sends an empty ETypeId, which GetBusinessReport uses for its
            // all-employee figure.
            db.AddInParam("ETypeId", etypeId);
            db.AddInParam("DTypeId", "");
            db.AddInParam("szOrderBy", "");
            db.AddInParam("BillTypeId", "4,11,305,45,141,115,116,148,149,93,85,159,160,167,168,172,189,181,312,215,450,424,426,213");
            db.AddInParam("SortType", "asc");
            db.AddInParam("CID", 0);
            if (hasPram)
            {
                db.AddInParam("projectid", "");
            }
            var ds = db.GetDataSetByProc("Web_QueryMoneyEtypeList");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                // An unusable DataSet gives 0 receipts.
                return 0.00m;
            }
            var returnMoney = ds.Tables[0];
            // The hk column is summed over all rows. An empty table makes Compute yield DBNull,
            // which is passed to ToDecimalIfNull with 0 as the fallback.
            return returnMoney.Compute("SUM(hk)","").ToDecimalIfNull(0);
        }

        /// <summary>
        /// 获取查看主页重要资产分布显示信息
        /// </summary>
        public override ReportGetImportantAssetResult GetImportantAsset(IDataBase db, RaldalinConfig cfg)
        {
            var result = new ReportGetImportantAssetResult();
            // level is left unset and showZero is 1. An empty sheet returns a result with default
            // figures instead of null.
            var balanceSheet = _GetBalanceSheet(db, cfg, new ReportGetBalanceSheet() { showZero = 1 });
            if (balanceSheet == null || !balanceSheet.Any())
            {
                return result;
            }
            var cashCount = balanceSheet.Find(i => i.atypeId == "0000100003")?.total ?? 0;
            var depositCount = balanceSheet.Find(i => i.atypeId == "0000100004")?.total ?? 0;
            // moneyBalance adds two accounts, each counted as 0 when missing. For example, 300 and
            // 200 give 500.
            result.moneyBalance = cashCount + depositCount;
            result.stockBalance = balanceSheet.Find(i => i.atypeId == "0000100001")?.total ?? 0;
            result.customerOwe = balanceSheet.Find(i => i.atypeId == "0000100005")?.total ?? 0;
            result.supplierOwe = balanceSheet.Find(i => i.atypeId == "0000200001")?.total ?? 0;
            return result;
        }

        /// <summary>
        /// 获取查看主页资产分布统计信息
        /// </summary>
        public override ReportGetMoneyDistributionResult GetMoneyDistribution(IDataBase db, RaldalinConfig cfg)
        {
            var result = new ReportGetMoneyDistributionResult();
            var balanceSheet = _GetBalanceSheet(db, cfg, new ReportGetBalanceSheet() { showZero = 1 });
            if (balanceSheet == null || !balanceSheet.Any())
            {
                return result;
            }
            // stockCach reads 000010000300001, which by the prefix rule sits under 0000100003, and
            // bankDeposit reads 0000100004.
            result.stockCach = balanceSheet.Find(i => i.atypeId == "000010000300001")?.total ?? 0;
            result.bankDeposit = balanceSheet.Find(i => i.atypeId == "0000100004")?.total ?? 0;
            return result;
        }

        /// <summary>
        /// 获取往来单位活跃度统计和排名
        /// </summary>
        public override ReportGetBTypeActiveInfoResult GetBTypeActiveInfo(IDataBase db, RaldalinConfig cfg, ReportGetBTypeActiveInfoParam param)
        {
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("STypeId", "00000");
            // dateType defaults to 按日统计 and is sent as its integer value.
            db.AddInParam("dateType", (int)param.dateType.ToEnum(ReportGetBTypeActiveInfoDateType.按日统计));
            var ds = db.GetDataSetByProc("Raldalin_Report_GetBTypeActiveInfo");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }
            // A summary row that cannot be mapped gives null. Otherwise the second table fills
            // statistics.
            var result = ds.Tables[0].ToEntity<ReportGetBTypeActiveInfoResult>();
            if (result == null)
            {
                return null;
            }
            result.statistics = ds.Tables[1].ToEntitiyList<ReportGetBTypeActiveInfoDetail>();
            return result;
        }

        /// <summary>
        /// 大数据分析中的 商品的描述统计
        /// </summary>
        public override ReportGetBigDataProductInfoResult GetBigDataProductInfo(IDataBase db, RaldalinConfig cfg, ReportGetBigDataProductInfoParam param)
        {
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("unsaleDays", param.unsaleDays);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetBigDataProductInfo");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }
            // The summary comes from the first table, and brandSaleDetail is always set to an
            // empty list.
            var result = ds.Tables[0].ToEntity<ReportGetBigDataProductInfoResult>();
            result.brandSaleDetail = new List<BigDataBrandSaleDetail>();
            return result;
        }

        /// <summary>
        /// 查询大数据分析的单据金额分布
        /// </summary>
        public override ReportGetBigDataBillMoneyResult GetBigDataBillMoneyDistribution(IDataBase db, RaldalinConfig cfg, ReportGetBigDataBase param)
        {
            // Only rows with ifcheck 't', BillType 11, redword 0 and draft 0 in the date range
            // count, both here and in each bucket query below.
            string sql = @"select MAX(totalmoney) from BillIndex where ifcheck='t' and BillType=11 and redword=0 and draft=0 and BillDate between @startTime and @endTime;";
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            var maxMoney = db.GetDecimal(sql);
            // A zero maximum returns an empty result without running any bucket query.
            if (maxMoney == 0)
            {
                return new ReportGetBigDataBillMoneyResult();
            }
            var flag = 6;
            var firstSection = 0;
            // Six bucket bounds are built from a step of the maximum over five. Example: maxMoney
            // 1000 gives a step of 200, the bounds 200 through 1200, and six buckets with 1200 at
            // the top.
            var moneySection = maxMoney / (flag - 1);
            // A step below 10 would round down to 0 and make every bound 0. Scaling by 10 first
            // keeps one decimal digit: maxMoney 23 gives a step of 4.6, then 46, then 40, then 4.
            // A step whose top bound would fall below the maximum is raised to cover it.
            if (moneySection < 10)
            {
                moneySection = moneySection * 10;
                firstSection = (int)(moneySection - moneySection % 10);
                firstSection = firstSection / 10;
            }
            else
            {
                firstSection = (int)(moneySection - moneySection % 10);
            }
            // Example: maxMoney 69 gives 13.8, which becomes 10, but 60 < 69, so the step becomes
            // ceiling(69 / 6) = 12 and the bounds become 12 through 72. maxMoney 3 gives a step of
            // 0, which is raised to 1 in the same way.
            if (firstSection * flag < maxMoney)
            {
                firstSection = (int)Math.Ceiling(maxMoney / flag);
            }
            List<int> sections = new List<int>();
            List<int> nums = new List<int>();
            List<ReportGetBigDataBillMoneyResultViewModel> sectionList = new List<ReportGetBigDataBillMoneyResultViewModel>();
            for (int i = 1; i <= flag; i++)
            {
                // Bounds are whole numbers, so a fractional maximum is still covered through
                // Math.Ceiling above.
                sections.Add(firstSection * i);
            }
            for (int i = 0; i < sections.Count; i++)
            {
                // The lower bound is exclusive except for the first bucket, which starts at 0, so a
                // bill whose total equals a shared bound is counted only in the lower bucket.
                string sql2 = @"select COUNT(0) from BillIndex where ifcheck='t' and BillType=11 and redword=0 and draft=0 and BillDate between @startTime and @endTime and totalmoney between @startMoney and @endMoney and (totalmoney > @startMoney or @startMoney = 0);";
                db.AddInParam("startTime", param.startTime);
                db.AddInParam("endTime", param.endTime);
                // The dates and both bounds are added again for each of the six count queries.
                db.AddInParam("startMoney", i == 0 ? 0 : sections[i - 1]);
                db.AddInParam("endMoney", sections[i]);
                var num = db.GetInt32(sql2);
                nums.Add(num);
                sectionList.Add(new ReportGetBigDataBillMoneyResultViewModel()
                {
                    moneySection = sections[i],
                    billCountSection = num
                });
            }
            return new ReportGetBigDataBillMoneyResult()
            {
                moneySection = sections,
                billCountSection = nums,
                sectionList = sectionList
            };

        }

        /// <summary>
        /// 查询大数据分析的单据数据分布
        /// </summary>
        public override ReportGetBigDatabillQtyResult GetBigDatabillQtyDistribution(IDataBase db, RaldalinConfig cfg, ReportGetBigDataBase param)
        {
            //单张单据销售数量最高值
            string sql = @"select MAX(qty)
                            from
                            (
	                            select SUM(b.Qty) as qty
	                            from BillIndex a
	                            inner join SaleBill b on a.BillNumberId=b.BillNumberId
	                            where a.ifcheck='t' and a.BillType=11 and a.redword=0 and a.draft=0 and a.BillDate between @startTime and @endTime
	                            group by a.BillNumberId
                            )tmp";
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            var maxQty = db.GetDecimal(sql);
            // A zero maximum quantity returns an empty result.
            if (maxQty == 0)
            {
                return new ReportGetBigDatabillQtyResult();
            }
            // Uses the same six-bound rounding as the money distribution above, including raising a
            // step whose top bound would fall below maxQty. Example: maxQty 57 gives 11.4, which
            // becomes 10, so the bounds are 10 through 60.
            var flag = 6;
            var firstSection = 0;
            var qtySection = maxQty / (flag - 1);
            if (qtySection < 10)
            {
                qtySection = qtySection * 10;
                firstSection = (int)(qtySection - qtySection % 10);
                firstSection = firstSection / 10;
            }
            else
            {
                firstSection = (int)(qtySection - qtySection % 10);
            }
            if (firstSection * flag < maxQty)
            {
                firstSection = (int)Math.Ceiling(maxQty / flag);
            }
            List<int> sections = new List<int>();
            List<int> nums = new List<int>();
            // The bounds are multiples of the rounded step, for example 10, 20 … 60 for maxQty 57.
            for (int i = 1; i <= flag; i++)
            {
                sections.Add(firstSection * i);
            }
            for (int i = 0; i < sections.Count; i++)
            {
                // The lower bound is exclusive except for the first bucket, so a bill whose total
                // quantity equals a shared bound is counted only in the lower bucket.
                sql = @"select COUNT(tmp.BillNumberId)
                        from
                        (
	                        select SUM(b.Qty) as qty,a.BillNumberId
	                        from BillIndex a
	                        inner join SaleBill b on a.BillNumberId=b.BillNumberId
	                        where a.ifcheck='t' and a.BillType=11 and a.redword=0 and a.draft=0 and a.BillDate between @startTime and @endTime
	                        group by a.BillNumberId
                        ) tmp
                        where tmp.Qty between @startQty and @endQty and (tmp.Qty > @startQty or @startQty = 0)";
                db.AddInParam("startTime", param.startTime);
                db.AddInParam("endTime", param.endTime);
                // Each pass adds its own dates and bounds before the count query, as in the money
                // distribution.
                db.AddInParam("startQty", i == 0 ? 0 : sections[i - 1]);
                db.AddInParam("endQty", sections[i]);
                var num = db.GetInt32(sql);
                nums.Add(num);
            }
            return new ReportGetBigDatabillQtyResult()
            {
                QtySection = sections,
                billCountSection = nums
            };
        }

        /// <summary>
        /// 查询大数据分析的滞销商品列表
        /// </summary>
        public override ApiPageResult<ReportGetBigDataUnsaleProduct> GetBigDataUnsaleProductList(IDataBase db, RaldalinConfig cfg, ReportGetBigDataUnsaleProductParam param)
        {
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("unsaleDays", param.unsaleDays);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            string sortType = "";
            // The sort defaults to unsaleDays desc. Each enum member maps to a column name and
            // direction that is sent as text.
            switch (param.sortType.ToEnum(EGetBigDataUnsaleProductSortType.未销售天数由高到低))
            {
                case EGetBigDataUnsaleProductSortType.库存数量由低到高:
                    sortType = "stockQty asc";
                    break;
                case EGetBigDataUnsaleProductSortType.库存数量由高到低:
                    sortType = "stockQty desc";
                    break;
                case EGetBigDataUnsaleProductSortType.未销售天数由低到高:
                    sortType = "unsaleDays asc";
                    break;
                case EGetBigDataUnsaleProductSortType.未销售天数由高到低:
                     sortType = "unsaleDays desc";
                    break;
                default:
                    sortType = "unsaleDays desc";
                    break;
            }
            db.AddInParam("sortType", sortType);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetBigDataUnsaleProductList");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }
            // The rows come from the first table and the count from the second.
            var result = new ApiPageResult<ReportGetBigDataUnsaleProduct>()
            {
                pageIndex = param.pageIndex,
                pageSize = param.pageSize,
                list = ds.Tables[0].ToEntitiyList<ReportGetBigDataUnsaleProduct>(),
                total = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0)
            };
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            return result;
        }

        #region 私有类
        /// <summary>
        /// Row shape for the purchase and sale bill tables in GetBusinessReport. redword selects
        /// which rows are counted, and TotalMoney minus molingmoney is the summed amount.
        /// </summary>
        class BillIndex
        {
            public string BillCode { get; set; }
            public int BillNumberId { get; set; }
            public int BillType { get; set; }
            public int redword { get; set; }
            public decimal TotalMoney { get; set; }
            public decimal molingmoney { get; set; }

        }
        /// <summary>
        /// Row shape for the order tables in GetBusinessReport. OrderMoney is summed for each order
        /// total.
        /// </summary>
        class OrderBill
        {
            public string BillCode { get; set; }
            public int BillNumberId { get; set; }
            public int BillType { get; set; }
            public decimal OrderMoney { get; set; }
        }

        /// <summary>
        /// Row shape for the summary table in GetBusinessReport. Rows are found by label text in
        /// FullName, and Total is read from them.
        /// </summary>
        class BossOneTable {
            public string FullName { get; set; }
            public decimal Total { get; set; }
            public string AtypeId { get; set; }
        }
        /// <summary>
        /// Row shape for _GetInOutStockList. Both columns are summed into the stock counts.
        /// </summary>
        class InOutStockTable {
            public decimal 本页仓库合计入库 { get; set; }
            public decimal 本页仓库合计出库 { get; set; }
        }
        /// <summary>
        /// Row shape for _GetCashBankReportList. Both columns are summed into receipts and
        /// payments.
        /// </summary>
        class CashBankReportTable {
            public decimal TotalinMoney_Ar { get; set; }
            public decimal TotalinMoney_Ap { get; set; }
        }
        #endregion

    }
}

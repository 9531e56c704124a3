/*
 * Serves the report queries for one ERP database. It maps mall-side and ERP-side customer and
 * employee keys to ERP ids, fills named parameters on the shared IDataBase, runs a stored
 * procedure or inline SQL, and reads the result tables by position into result models. Most public
 * methods follow one order: resolve ids where needed, add every input parameter, run the query,
 * then map the tables. Many of them return null when the data set is missing or has the wrong
 * number of tables. Some do extra work in memory: merging per-date statistics with
 * customer-creation counts, building account trees from flat balance-sheet rows by id prefix and
 * level, and splitting a maximum value into six histogram buckets. The business report runs its
 * own procedure and then reuses the balance-sheet loader and a receipt query on the same database
 * object.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.LANMENEX.Report;
using ReportGetEmpSalesPerformanceResult = RALDALIN.Client.Model.LANMENEX.Report.ReportGetEmpSalesPerformanceResult;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V20
{
    /// <summary>
    /// Implements the report operations as overrides and keeps no fields, so each call works only
    /// through the IDataBase and RaldalinConfig it is given. cfg.shopID is the shop key sent to
    /// many of the procedures.
    /// </summary>
    public class Report:IReport
    {
        /// <summary>
        /// 获取客户往来统计数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ReportGetBtypeAnalysisResult GetBtypeAnalysis(IDataBase db, RaldalinConfig cfg
            , ReportGetBtypeAnalysisParam param)
        {
            //根据商城客户id和erp客户编码获取erp客户id
            var erpCustomerId = GetErpBtypeId(db, cfg, param.erpCustomerId, param.erpCustomerNo, param.ecCustomerId, "");
            // A missing or empty flag becomes 0. With 0 the fourth table is never read and
            // statistics ends up as an empty list.
            var showStatistics = param.showStatistics.ToInt32IfNullOrEmpty(0);

            db.AddInParam("erpBtypeId", erpCustomerId);
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("dateStart", param.startTime);
            db.AddInParam("dateEnd", param.endTime);
            db.AddInParam("showStatistics", showStatistics);
            // A null statisticsType is sent as "month", so the procedure always receives a value.
            db.AddInParam("statisticsType", param.statisticsType ?? "month");
            db.AddInParam("STypeId", "00000");

            // The code below reads up to four tables from this result: a header row, per-row
            // totals, profit rows and, only when statistics are requested, the statistics rows.
            var ds = db.GetDataSetByProc("Raldalin_Report_GetBtypeAnalysis");
            if (ds != null && ds.Tables.Count > 0)
            {
                //第一个表为基本信息
                var result = ds.Tables[0].ToEntity<ReportGetBtypeAnalysisResult>();

                var dtSum = ds.Tables[1];
                if (dtSum.Rows.Count > 0)
                {
                    // Each total is the DataTable sum of one column over every row of the second
                    // table, turned into text. For example, SAPTotal rows of 100 and 250 make
                    // arTotal "350".
                    result.arTotal = dtSum.Compute("sum(SAPTotal)", "").ToString();
                    result.apTotal = dtSum.Compute("sum(SARTotal)", "").ToString();
                    result.yrTotal = dtSum.Compute("sum(SPreAPTotal)", "").ToString();
                    result.ypTotal = dtSum.Compute("sum(SPreARTotal)", "").ToString();
                    result.balanceTotal = dtSum.Compute("sum(qmtotal)", "").ToString();
                }

                //利润单独计算
                var dtProfit = ds.Tables[2];
                if (dtProfit != null && dtProfit.Rows != null && dtProfit.Rows.Count > 0)
                {
                    // Only the last row of the profit table is used, so the row order the
                    // procedure returns decides which bqtotal becomes profitTotal.
                    result.profitTotal = dtProfit.Rows[dtProfit.Rows.Count - 1]["bqtotal"].ToString();
                }

                //往来统计分析表
                if (showStatistics > 0)
                {
                    result.statistics = ds.Tables[3].ToEntitiyList<ReportGetBtypeAnalysisstatisticsResult>();
                }
                else
                {
                    // An empty list rather than null is stored, so callers can always enumerate
                    // statistics.
                    result.statistics = new List<ReportGetBtypeAnalysisstatisticsResult>();
                }
                return result;
            }
            // Null means the procedure returned no tables at all.
            return null;
        }

        /// <summary>
        /// 获取商品分析
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ReportGetProductAnalysisPageResult GetProductAnalysis(IDataBase db, RaldalinConfig cfg, ReportGetProductAnalysisParam param)
        {
            var erpCustomerId = GetErpBtypeId(db, cfg, param.erpCustomerId, param.erpCustomerNo, param.ecCustomerId, "");
            // Unlike the category report, nothing is rejected here: whatever GetErpBtypeId
            // returned is passed straight to the procedure.
            db.AddInParam("erpBtypeId", erpCustomerId);
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("keyword", param.keyword);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("sortType", param.sortType);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetProductAnalysis");
            // pageCount starts at 0 and the paging values are copied in first, so a result with
            // the wrong table shape still comes back non-null with no list.
            var result = new ReportGetProductAnalysisPageResult() { pageIndex = param.pageIndex, pageSize = param.pageSize, pageCount = 0 };
            // Exactly two tables are expected: the page of rows and a one-cell total count.
            if (ds != null && ds.Tables.Count == 2)
            {
                result.list = ds.Tables[0].ToEntitiyList<ReportGetProductAnalysisResult>();
                // The first cell of the second table is converted to text and parsed as the total
                // row count, with 0 as the fallback.
                result.total = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
                // The page count is derived from the total and the page size by pageHelper; its
                // rounding rule lives there.
                result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            }
            return result;
        }

        /// <summary>
        /// 获取商品分类分析
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ApiPageResult<ReportGetProductCategoryAnalysisResult> GetProductCategoryAnalysis(IDataBase db, RaldalinConfig cfg, ReportGetProductCategoryAnalysisParam param)
        {
            var erpCustomerId = GetErpBtypeId(db, cfg, param.erpCustomerId, param.erpCustomerNo, param.ecCustomerId, "");
            // A null or empty id stops the call here, so this procedure never runs without a
            // customer filter.
            if(string.IsNullOrEmpty(erpCustomerId))
            {
                throw new CustomReportException("无提供的客户信息，或者没有对应关系");
            }
            db.AddInParam("erpBtypeId", erpCustomerId);
            db.AddInParam("shopId", cfg.shopID);
            // An empty parent category id is always sent, so the procedure receives no parent
            // filter from this caller.
            db.AddInParam("parentCatgoryId", "");
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetProductCategoryAnalysis");
            var result = new ApiPageResult<ReportGetProductCategoryAnalysisResult>();
            if (ds != null && ds.Tables.Count == 2)
            {
                result.list = ds.Tables[0].ToEntitiyList<ReportGetProductCategoryAnalysisResult>();
                // total is the number of rows returned, not a value from the second table, because
                // this report is not paged.
                result.total = result.list.Count;
            }
            // pageCount is set to 1 even when the data set is missing and list was never filled.
            result.pageCount = 1;
            return result;
        }

        /// <summary>
        /// 员工销售业绩统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ReportGetEmpSalesPerformanceListPageResult GetEmpSalesPerformanceList(IDataBase db, RaldalinConfig cfg, ReportGetEmpSalesPerformanceListParam param)
        {
            if (param == null)
            {
                // A null parameter object fails fast here, before any lookup uses its fields.
                throw new CustomReportException("参数不能为空");
            }
            // The three comma-separated strings are split into lists and passed together to
            // GetEmployeeListForReport. The employee records it returns are used twice below:
            // their EtypeID values filter the procedure, and their Erec values map result rows
            // back to mall employee ids.
            var ecEmpIds = param.erpEmpIds.ToStringList(',');
            var ecEmpNos = param.erpEmpNos.ToStringList(',');
            var ecShopEmpIds = param.ecEmpIds.ToStringList(',');
            Config config = new Config();
            var erpEmpInfo = config.GetEmployeeListForReport(db, cfg, ecEmpIds, ecEmpNos, ecShopEmpIds);
            // Distinct drops repeats when the same employee is matched through more than one key,
            // such as by id and by number.
            var erpEmpIds = erpEmpInfo.Select(i => i.EtypeID).Distinct();
            // All ids travel as one joined string in a single procedure parameter.
            string erpEmpIdString = erpEmpIds.ToJoinSqlString();
            db.AddInParam("erpEtypeIds", erpEmpIdString);
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("sortType", param.sortType);
            db.AddInParam("exceptReturnMoney", param.exceptReturnMoney);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetEmpSalesPerformanceList");
            var result = new ReportGetEmpSalesPerformanceListPageResult() { pageIndex = param.pageIndex, pageSize = param.pageSize };
            // Besides the row page and the count, the code also reads a third table of overall
            // totals.
            if(ds!=null && ds.Tables.Count > 1)
            {
                var list = ds.Tables[0].ToEntitiyList<ReportGetEmpSalesPerformanceListResult>();
                list.ForEach(delegate (ReportGetEmpSalesPerformanceListResult i) {
                    // Each row's empId is matched against Erec. A row with no matching employee
                    // keeps a null ecEmpId instead of failing.
                    i.ecEmpId = erpEmpInfo.Find(j => j.Erec == i.empId)?.EcShopEmployeeID;
                });
                result.list = list;
                result.total = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
                // The third table holds the bill count and sales amount across all pages, not just
                // the current page.
                result.billNumTotal = ds.Tables[2].Rows[0]["billNumTotal"].ToInt32IfNull(0);
                result.salesAmountTotal= ds.Tables[2].Rows[0]["salesAmountTotal"].ToDecimalIfNull(0);
            }
            // This runs after the block, so it also runs when no tables came back; in that case it
            // uses the default total.
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            return result;
        }

        /// <summary>
        /// 员工销售业绩统计详情
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ReportGetEmpSalesPerformanceResult GetEmpSalesPerformance(IDataBase db, RaldalinConfig cfg, ReportGetEmpSalesPerformanceParam param)
        {
            Config config = new Config();
            // Looks up a single employee from any of the four ERP or mall keys. When none matches,
            // erpEmp is null and a null erpEtypeId is sent.
            var erpEmp = config.GetEmployeeForReport(db, cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, param.ecEmpNo);
            db.AddInParam("erpEtypeId", erpEmp?.Erec);
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            // Only 1 and 2 are accepted. Any other value, such as 0 or 3, is replaced by 1. The
            // replacement is written back into the caller's param object.
            if (param.distributionDetailDisPlayType <= 0 || param.distributionDetailDisPlayType > 2)
            {
                param.distributionDetailDisPlayType = 1;
            }
            db.AddInParam("displayType", param.distributionDetailDisPlayType);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetEmpSalesPerformance");

            // A data set with a table collection is taken to carry all seven tables read below.
            if (ds == null || ds.Tables == null)
            {
                return null;
            }
            // The first table gives one row of online and offline totals and quantities, which
            // become the text values of the distribution summary.
            var dt0 = ds.Tables[0].ToEntity<ReportGetEmpSalesPerformanceViewModel>();

            var result = new ReportGetEmpSalesPerformanceResult()
            {
                distribution = new Distribution()
                {
                    saleTotal = new NumModel()
                    {
                        online = dt0.OnLineTotal.ToString(),
                        offline = dt0.OffLineTotal.ToString()
                    },
                    saleNum = new NumModel()
                    {
                        online = dt0.OnLineQty.ToString(),
                        offline = dt0.OffLineQty.ToString()
                    }
                }
            };
            // Tables 1 to 3 hold dated amounts for online, offline and all sales, and tables 4 to
            // 6 hold the matching dated quantities. Each list is projected to text in its own
            // branch of distributionDetail, keeping each row's date.
            var dt1 = ds.Tables[1].ToEntitiyList<TotalDate>();
            var dt2 = ds.Tables[2].ToEntitiyList<TotalDate>();
            var dt3 = ds.Tables[3].ToEntitiyList<TotalDate>();
            var dt4 = ds.Tables[4].ToEntitiyList<QtyDate>();
            var dt5 = ds.Tables[5].ToEntitiyList<QtyDate>();
            var dt6 = ds.Tables[6].ToEntitiyList<QtyDate>();
            result.distributionDetail = new DistributionDetail()
            {
                saleTotal = new SaleTotal()
                {
                    online = dt1?.Select(i => new DateTotalModel() { total = i.Total.ToString(), date = i.Date }).ToList(),
                    offline = dt2?.Select(i => new DateTotalModel() { total = i.Total.ToString(), date = i.Date }).ToList(),
                    all = dt3?.Select(i => new DateTotalModel() { total = i.Total.ToString(), date = i.Date }).ToList()
                },
                saleNum = new SaleNum()
                {
                    online = dt4?.Select(i => new DateNumModel() { num = i.Qty.ToString(), date = i.Date }).ToList(),
                    offline = dt5?.Select(i => new DateNumModel() { num = i.Qty.ToString(), date = i.Date }).ToList(),
                    all = dt6?.Select(i => new DateNumModel() { num = i.Qty.ToString(), date = i.Date }).ToList()
                }
            };
            return result;
        }

        /// <summary>
        /// 客户业务信息统计(指定员工的客户信息)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ReportGetCustomerBizInfoListPageResult GetCustomerBizInfoList(
            IDataBase db, RaldalinConfig cfg, ReportGetCustomerBizInfoListParam param)
        {
            Config config = new Config();
            var erpEmp = config.GetEmployeeForReport(db, cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, param.ecEmpNo);
            // Mall and ERP customer keys are resolved to the ERP customer ids sent as erpBTypeIds;
            // this call passes false as the last argument, where the later reports pass true.
            var erpCustomerIds = GetErpBtypeIdList(db, cfg,param.erpCusIds, param.erpCusNos, param.ecCusIds, "",false);
            // A fixed operator id of 2 is sent; GetReturneMoney passes the same value to its own
            // query.
            db.AddInParam("operatorId", 2);
            db.AddInParam("erpBTypeIds", erpCustomerIds);
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("sortType", param.sortType);
            db.AddInParam("exceptReturnMoney", param.exceptReturnMoney);

            var ds = db.GetDataSetByProc("Raldalin_Report_GetCustomerBizInfoList");
            var result = new ReportGetCustomerBizInfoListPageResult() { pageIndex = param.pageIndex, pageSize = param.pageSize };
            // A missing data set or an empty table list returns null. Otherwise two tables are
            // read: the rows and a one-cell total.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }
            result.list = ds.Tables[0].ToEntitiyList<ReportGetCustomerBizInfoListResult>();
            result.total = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            // This uses param.pageSize where some reports use result.pageSize; both hold the same
            // value here.
            result.pageCount = pageHelper.getPageCount(result.total, param.pageSize);
            return result;
        }

        /// <summary>
        /// 客户商务预警
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ReportGetCustomerBizWarningResult GetCustomerBizWarning(
            IDataBase db, RaldalinConfig cfg, ReportGetCustomerBizWarningParam param)
        {
            Config config = new Config();
            var erpEmp = config.GetEmployeeForReport(db, cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, param.ecEmpNo);
            // Throws only when at least one employee key was supplied and it did not resolve to an
            // employee with an EtypeID. An ecEmpId of "0" counts as not supplied. For example, all
            // keys blank passes with a null erpEmp, but an erpEmpNo that matches no one throws.
            if (!(string.IsNullOrWhiteSpace(param.erpEmpId) && string.IsNullOrWhiteSpace(param.erpEmpNo) &&
                (string.IsNullOrWhiteSpace(param.ecEmpId) || param.ecEmpId.ToInt32IfNullOrEmpty() == 0) &&
                string.IsNullOrWhiteSpace(param.ecEmpNo))
                && (erpEmp == null || string.IsNullOrEmpty(erpEmp.EtypeID)))
                throw new CustomReportException("未找到对应的职员信息，或者没有对应关系");
            // When no key was given, erpEmp can be null and that null id is passed through to the
            // procedure.
            db.AddInParam("erpEtypeId", erpEmp?.EtypeID);
            db.AddInParam("shopId", cfg.shopID);

            var ds = db.GetDataSetByProc("Raldalin_Report_GetCustomerBizWarning");


            // The first two tables each map to one summary entity, one for order warnings and one
            // for payment warnings.
            return new ReportGetCustomerBizWarningResult()
            {
                order = ds.Tables[0].ToEntity<ReportGetCustomerBizWarningOrderResult>(),
                pay = ds.Tables[1].ToEntity<ReportGetCustomerBizWarningPayResult>()
            };
        }

        /// <summary>
        /// 客户商务预警-订货预警详情
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ApiPageResult<ReportGetCustomerBizWarningOrderListResult> GetCustomerBizWarningOrderList(
            IDataBase db, RaldalinConfig cfg, ReportGetCustomerBizWarningOrderListParam param)
        {
            Config config = new Config();
            var erpEmp = config.GetEmployeeForReport(db, cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, param.ecEmpNo);
            // Same employee check as the warning summary: supplied keys must resolve to an
            // employee with an EtypeID.
            if (!(string.IsNullOrWhiteSpace(param.erpEmpId) && string.IsNullOrWhiteSpace(param.erpEmpNo) &&
               (string.IsNullOrWhiteSpace(param.ecEmpId) || param.ecEmpId.ToInt32IfNullOrEmpty() == 0) &&
               string.IsNullOrWhiteSpace(param.ecEmpNo))
               && (erpEmp == null || string.IsNullOrEmpty(erpEmp.EtypeID)))
                throw new CustomReportException("未找到对应的职员信息，或者没有对应关系");
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("erpEtypeId", erpEmp?.EtypeID);
            // A missing or unrecognised disPlayType falls back to the 预警时间 value of the enum,
            // which is sent as its integer.
            db.AddInParam("disPlayType", (int)param.disPlayType.ToEnum(ReportGetCustomerBizWarningOrderListParamDisPlayType.预警时间));

            var ds = db.GetDataSetByProc("Raldalin_Report_GetCustomerBizWarningOrderList");
            // Exactly two tables are required: the page of warning rows and the total count.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2)
            {
                return null;
            }
            var list = ds.Tables[0].ToEntitiyList<ReportGetCustomerBizWarningOrderListResult>();

            // The first cell of the second table is the total row count across pages, and it
            // drives pageCount below.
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
        /// 客户商务预警-付款预警详情
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ApiPageResult<ReportGetCustomerBizWarningPayListResult> GetCustomerBizWarningPayList(
            IDataBase db, RaldalinConfig cfg, ReportGetCustomerBizWarningPayListParam param)
        {
            // No employee filter is applied: an empty erpEtypeId is always sent.
            db.AddInParam("erpEtypeId", "");
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            // The range is always the current calendar year by local clock. A call made in any
            // year Y sends Y-01-01 and Y-12-31, whatever dates the caller wanted.
            var startTime = DateTime.Now;
            var fiest = new DateTime(startTime.Year, 1, 1);
            var last = new DateTime(startTime.Year + 1, 1, 1).AddDays(-1);
            db.AddInParam("startTime", fiest.ToString("yyyy-MM-dd"));
            db.AddInParam("endTime", last.ToString("yyyy-MM-dd"));
            string sortString;
            // orderBy is mapped to a fixed sort clause. A missing value, an unknown value, or the
            // customer-code value all give "cusId asc".
            switch (param.orderBy.ToEnum(ECustomerBizWarningPayOrderBy.客户编码升序))
            {
                case ECustomerBizWarningPayOrderBy.应付金额升序: sortString = "cusOweTotal asc"; break;
                case ECustomerBizWarningPayOrderBy.应付金额降序: sortString = "cusOweTotal desc"; break;
                default: sortString = "cusId asc"; break;
            }
            db.AddInParam("sortType", sortString);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetCustomerBizWarningPayList");

            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }
            // The total is parsed twice from the same cell, once for total and once for pageCount,
            // so both always agree.
            return new ApiPageResult<ReportGetCustomerBizWarningPayListResult>()
            {
                pageIndex = param.pageIndex,
                pageSize = param.pageSize,
                list = ds.Tables[0].ToEntitiyList<ReportGetCustomerBizWarningPayListResult>(),
                total = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0),
                pageCount = pageHelper.getPageCount((ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0)), param.pageSize)
            };
        }

        /// <summary>
        /// 业务员、往来分析条件下的销售、往来时间统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ReportGetBtypeAnalysisByEmpResult GetBtypeAnalysisByEmp(IDataBase db, RaldalinConfig cfg, ReportGetBtypeAnalysisByEmpParam param)
        {
            //将商城客户id转换成erp的customerid
            var erpCustomerIds = GetErpBtypeIdList(db, cfg,null, null, param.ecCusIds, "",true);
            // An empty employee id is sent, so only the customer filter and the dates narrow this
            // report.
            db.AddInParam("erpEtypeId", "");
            db.AddInParam("erpBtypeIds", erpCustomerIds);
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("STypeId", "00001");

            var ds = db.GetDataSetByProc("Raldalin_Report_GetBtypeAnalysisByEmp");
            // Only null is checked; the code then reads four tables by position.
            if (ds == null || ds.Tables == null)
            {
                return null;
            }
            //第一个表为基本信息
            var result = ds.Tables[0].ToEntity<ReportGetBtypeAnalysisByEmpResult>();

            // The same five column sums as GetBtypeAnalysis, taken over the second table.
            var dtSum = ds.Tables[1];
            if (dtSum.Rows.Count > 0)
            {
                result.arTotal = dtSum.Compute("sum(SAPTotal)", "").ToString();
                result.apTotal = dtSum.Compute("sum(SARTotal)", "").ToString();
                result.yrTotal = dtSum.Compute("sum(SPreAPTotal)", "").ToString();
                result.ypTotal = dtSum.Compute("sum(SPreARTotal)", "").ToString();
                result.balanceTotal = dtSum.Compute("sum(qmtotal)", "").ToString();
            }

            // A null list is replaced with an empty one, so the merge below can add rows to it.
            var billValueCountList = ds.Tables[2].ToEntitiyList<ReportGetBtypeAnalysisItem>();
            if (billValueCountList == null)
            {
                billValueCountList = new List<ReportGetBtypeAnalysisItem>();
            }

            var cusCountList = ds.Tables[3].ToEntitiyList<BtypeCreateDateCount>();

            // The merge runs only when creation counts exist; otherwise the bill statistics keep
            // the order the procedure returned.
            if (cusCountList != null && cusCountList.Any())
            {
                var cusCountDateList = cusCountList.Select(i => i.CreateDate);
                var billValueDateList = billValueCountList.Select(i => i.date);
                // Dates are matched as strings, so both tables must write the same day
                // identically. Sorting parses them, so the sequence follows time order rather than
                // text order.
                var allDateList = cusCountDateList.Union(billValueDateList).Distinct().OrderBy(i => i.ToDateTimeIfNullOrEmpty()).ToList();
                for (var index = 0; index < allDateList.Count; index++)
                {
                    var currentDate = allDateList[index];

                    var itemS = billValueCountList.Find(i => i.date == currentDate);
                    var itemC = cusCountList.Find(i => i.CreateDate == currentDate);

                    // A date found only among creation counts adds a row with zero orders and
                    // returns and the created-customer count. A date in both lists copies the
                    // count onto the existing row. A date found only in the bill list is left
                    // unchanged.
                    if (itemS == null && itemC != null)
                    {
                        billValueCountList.Add(new ReportGetBtypeAnalysisItem()
                        {
                            cusCount = itemC.CreateCusCount,
                            date = currentDate,
                            orderCount = 0,
                            orderTotal = 0.0M,
                            returnCount = 0,
                            returnTotal = 0.0M,
                        });
                    }
                    else if (itemS != null && itemC != null)
                    {
                        itemS.cusCount = itemC.CreateCusCount;
                    }
                }
                // The list is sorted again because rows added for creation-only dates were
                // appended at the end.
                billValueCountList = billValueCountList.OrderBy(i => i.date.ToDateTimeIfNullOrEmpty()).ToList();
            }

            result.statistics = billValueCountList;
            return result;
        }

        /// <summary>
        /// 员工客户往来统计
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ReportGetBtypeRelationshipByEmpResult GetBtypeRelationshipByEmp(IDataBase db, RaldalinConfig cfg, ReportGetBtypeRelationshipByEmpParam param)
        {
            Config config = new Config();
            // The employee is found by ERP id, ERP number or mall id; the mall number is passed
            // empty.
            var erpEmp = config.GetEmployeeForReport(db, cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, "");

            var erpCustomerIds = GetErpBtypeIdList(db, cfg,null, null, param.ecCusIds, "",true);
            // When no employee matched, an empty string is sent rather than null.
            db.AddInParam("erpEtypeId", erpEmp?.Erec??"");
            db.AddInParam("erpBtypeIds", erpCustomerIds);
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("STypeId", "00001");
            // A missing or unknown dateType falls back to monthly, and the chosen mode is sent as
            // its integer.
            db.AddInParam("dateType",(int)param.dateType.ToEnum(ReportGetBtypeRelationshipByEmpDateType.按月统计));

            var ds = db.GetDataSetByProc("Raldalin_Report_GetBtypeRelationshipByEmp");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }
            var result = ds.Tables[0].ToEntity<ReportGetBtypeRelationshipByEmpResult>();
            // A first table with no header row also returns null, before the statistics tables are
            // read.
            if (result == null)
            {
                return null;
            }

            // A null list becomes empty, so both merge branches below can append to it.
            var downOrderCountList = ds.Tables[1].ToEntitiyList<ReportGetBtypeRelationshipByEmpStatistics>();
            if (downOrderCountList == null)
            {
                downOrderCountList = new List<ReportGetBtypeRelationshipByEmpStatistics>();
            }

            var cusCountList = ds.Tables[2].ToEntitiyList<BtypeCreateDateCount>();
            if (cusCountList != null && cusCountList.Any())
            {
                var cusCountDateList = cusCountList.Select(i => i.CreateDate).ToList();
                var downOrderCountDateList = downOrderCountList.Select(i => i.date).ToList();
                // The monthly branch walks every month between start and end instead of only the
                // months present in the data. This fills months that have creation counts but no
                // order row.
                if (param.dateType.ToEnum(ReportGetBtypeRelationshipByEmpDateType.按月统计) == ReportGetBtypeRelationshipByEmpDateType.按月统计)
                {
                    // Start and end are cut to year-month text and parsed back, which moves both
                    // to the first day of their months.
                    var yearMonthStartTime = param.startTime.ToDateTimeIfNullOrEmpty().ToString("yyyy-MM");
                    var yearMonthEndTime = param.endTime.ToDateTimeIfNullOrEmpty().ToString("yyyy-MM");
                    var monthBegin = yearMonthStartTime.ToDateTimeIfNullOrEmpty();
                    // monthEnd is the last day of the start month, found by adding one month to
                    // the month's first day and stepping back one day.
                    var monthEnd = yearMonthStartTime.ToDateTimeIfNullOrEmpty().AddMonths(1).AddDays(-1);
                    // The do-while loop always makes at least one pass. With a start in month M
                    // and an end in month M+2 it makes three passes, and it stops when monthEnd
                    // moves past the last day of month M+2.
                    do
                    {
                        var currentDate = monthBegin.ToString("yyyy-MM");
                        // Order rows are keyed by year-month text. Creation counts carry full
                        // dates and are summed over every date from monthBegin to monthEnd.
                        var itemD = downOrderCountList.Find(i => i.date == currentDate);
                        var itemC = cusCountList.Where(i => i.CreateDate.ToDateTimeIfNullOrEmpty() >= monthBegin
                            && i.CreateDate.ToDateTimeIfNullOrEmpty() <= monthEnd);
                        // Same cases as the daily merge, except that the count is the month's sum
                        // of creation counts. A month with neither order rows nor creation counts
                        // adds nothing.
                        if (itemD == null && itemC != null && itemC.Any())
                        {
                            downOrderCountList.Add(new ReportGetBtypeRelationshipByEmpStatistics()
                            {
                                cusTotalCount = itemC.Sum(i => i.CreateCusCount),
                                date = currentDate,
                                downOrderCusCount = 0
                            });
                        }
                        else if (itemD != null && itemC != null && itemC.Any())
                        {
                            itemD.cusTotalCount = itemC.Sum(i => i.CreateCusCount);
                        }

                        //开始时间加一个月
                        monthBegin = monthBegin.AddMonths(1);
                        // monthEnd is taken again from the new monthBegin, so it stays on the last
                        // day of each month whatever the month's length.
                        monthEnd = monthBegin.AddMonths(1).AddDays(-1);

                    } while (monthEnd <= yearMonthEndTime.ToDateTimeIfNullOrEmpty().AddMonths(1).AddDays(-1));

                }
                else
                {
                    // Daily mode merges only the dates present in either list and sets each row's
                    // count from the single creation entry for that date.
                    var allDateList = cusCountDateList.Union(downOrderCountDateList).Distinct().OrderBy(i => i.ToDateTimeIfNullOrEmpty()).ToList();
                    for (var index = 0; index < allDateList.Count; index++)
                    {
                        var currentDate = allDateList[index];
                        //在日期中间，做补全

                        var itemD = downOrderCountList.Find(i => i.date == currentDate);
                        var itemC = cusCountList.Find(i => i.CreateDate == currentDate);

                        // A date with only a creation entry adds a row with zero ordering
                        // customers. A date in both lists copies the count onto the order row.
                        if (itemD == null && itemC != null)
                        {
                            downOrderCountList.Add(new ReportGetBtypeRelationshipByEmpStatistics()
                            {
                                cusTotalCount = itemC.CreateCusCount,
                                date = currentDate,
                                downOrderCusCount = 0
                            });
                        }
                        else if (itemD != null && itemC != null)
                        {
                            itemD.cusTotalCount = itemC.CreateCusCount;
                        }
                    }
                }
                // The list is sorted again after the additions, by parsed date. For monthly rows
                // this parses the year-month text.
                downOrderCountList = downOrderCountList.OrderBy(i => i.date.ToDateTimeIfNullOrEmpty()).ToList();
            }

            result.statistics = downOrderCountList;
            return result;
        }


        /// <summary>
        /// 销售统计报表
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ApiPageResult<ReportGetEmpSaleResultListResult> GetEmpSaleResultList(IDataBase db, RaldalinConfig cfg, ReportGetEmpSaleResultList param)
        {
            // The Config used here comes from SyncFactory keyed by the shop id as text, not from a
            // new Config as in the other reports.
            var config = SyncFactory.GetConfig(cfg.shopID.ToString());
            // The single employee filter uses only the mall id and mall number.
            var erpEmp = config.GetEmployeeForReport(db, cfg.shopID, null, null, param.ecEmpId, param.ecEmpNo);
            var ecEmpIds = param.ecEmpIds.ToStringList(',');
            // The list filter resolves mall ids only and joins the distinct Erec values, not
            // EtypeID as in GetEmpSalesPerformanceList.
            var erpEmpIds = config.GetEmployeeListForReport(db, cfg, null, null, ecEmpIds).Select(i => i.Erec).Distinct();
            string erpEmpIdString = erpEmpIds.ToJoinSqlString();
            db.AddInParam("erpEtypeId", erpEmp?.Erec??"");
            db.AddInParam("ecEmpName", param.ecEmpName ?? "");
            db.AddInParam("erpEtypeIds", erpEmpIdString);
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            // A missing or unknown checkoutState falls back to 全部, which is sent as its integer.
            db.AddInParam("checkoutState", (int)param.checkoutState.ToEnum(ECheckoutState.全部));
            string sortString;
            // Each enum value maps to a fixed column and direction. Anything unmapped, including
            // the default empId_asc, gives "empId asc".
            switch (param.orderBy.ToEnum(EEmpSaleResultOrderBy.empId_asc))
            {
                case EEmpSaleResultOrderBy.addCustomerCount_asc: sortString = "addCustomerCount asc"; break;
                case EEmpSaleResultOrderBy.addCustomerCount_desc: sortString = "addCustomerCount desc"; break;
                case EEmpSaleResultOrderBy.buyCustomerCount_asc: sortString = "buyCustomerCount asc"; break;
                case EEmpSaleResultOrderBy.buyCustomerCount_desc: sortString = "buyCustomerCount desc"; break;
                case EEmpSaleResultOrderBy.billCount_asc: sortString = "billCount asc"; break;
                case EEmpSaleResultOrderBy.billCount_desc: sortString = "billCount desc"; break;
                case EEmpSaleResultOrderBy.billTotal_asc: sortString = "billTotal asc"; break;
                case EEmpSaleResultOrderBy.billTotal_desc: sortString = "billTotal desc"; break;
                case EEmpSaleResultOrderBy.ABillTotal_asc: sortString = "ABillTotal asc"; break;
                case EEmpSaleResultOrderBy.ABillTotal_desc: sortString = "ABillTotal desc"; break;
                default: sortString = "empId asc"; break;
            }
            db.AddInParam("sortType", sortString);

            var ds = db.GetDataSetByProc("Raldalin_Report_GetEmpSaleResultList");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }
          
            // As in the pay-warning list, the total cell is parsed once for total and once for
            // pageCount.
            return new ApiPageResult<ReportGetEmpSaleResultListResult>()
            {
                pageIndex = param.pageIndex,
                pageSize = param.pageSize,
                list = ds.Tables[0].ToEntitiyList<ReportGetEmpSaleResultListResult>(),
                total = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0),
                pageCount = pageHelper.getPageCount((ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0)), param.pageSize)
            };
        }

        /// <summary>
        /// 经营情况概览
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ReportGetBusinessStatusResult GetBusinessStatus(IDataBase db, RaldalinConfig cfg, ReportGetBusinessStatus param)
        {
            // Only mall customer ids are resolved for this report.
            var erpCustomerIds = GetErpBtypeIdList(db, cfg,null, null, param.ecCusIds, "",true);
            // GetPeriod on OrderM2 supplies the period value the procedure expects; it runs on the
            // same db before this method adds its parameters.
            var year = new OrderM2().GetPeriod(db);
            db.AddInParam("erpBtypeIds", erpCustomerIds);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("period", year);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetBusinessStatus");
            // Exactly four tables are required; the first three are read as single scalar cells.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 4)
            {
                return null;
            }
            // Income and outlay come from the fourth table: the row with the given typeId, read
            // from the bqtotal column for the month figures and from TOTAL for the overall
            // figures.
            return new ReportGetBusinessStatusResult()
            {
                buyCustomerCount = ds.Tables[0].Rows[0][0].ToInt32IfNull(0),
                billCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0),
                billTotal = ds.Tables[2].Rows[0][0].ToDecimalIfNull(),
                incomeMonth = _getBusinessMoney(ds.Tables[3], "00003", "bqtotal"),
                incomeTotal = _getBusinessMoney(ds.Tables[3], "00003", "TOTAL"),
                outlayMonth = _getBusinessMoney(ds.Tables[3], "00004", "bqtotal"),
                outlayTotal = _getBusinessMoney(ds.Tables[3], "00004", "TOTAL")
            };
        }

        /// <summary>
        /// 经营情况-获取收入支出数据
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        private decimal _getBusinessMoney(System.Data.DataTable dt, string atypeId, string col)
        {
            // Returns 0 for a missing or empty table, and also when no row has the requested
            // typeId.
            var result = 0.0M;
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return result;
            }
            // The id is placed in single quotes inside a DataTable.Select filter; the callers here
            // pass only fixed ids.
            var rows = dt.Select($"typeId='{atypeId}'");
            if (rows.Length == 0)
            {
                return result;
            }
            // Only the first matching row is used, even if several rows share the typeId.
            result = rows[0][col].ToDecimalIfNull();
            return result;
        }

        /// <summary>
        /// 获取重要资产
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ReportGetAssetDistributionResult GetAssetDistribution(IDataBase db, RaldalinConfig cfg, ReportGetAssetDistribution param)
        {
            // Only the period and the dates are sent; no shop or customer filter applies.
            var period = new OrderM2().GetPeriod(db);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("period", period);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetAssetDistribution");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }
            // All three figures are read from the same first table by typeid, and each falls back
            // to 0 on its own.
            return new ReportGetAssetDistributionResult()
            {
                stockAmount = _getStockAmount(ds.Tables[0]),
                ARTotal = _getARTotal(ds.Tables[0]),
                cashDeposit = _getCashDeposit(ds.Tables[0])
            };
        }

        /// <summary>
        /// 获取库存金额
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private decimal _getStockAmount(System.Data.DataTable dt)
        {
            decimal result = 0.0M;
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return result;
            }
            // Takes the total of the first row with this typeid, or 0 when there is none.
            var rows = dt.Select($"typeid='0000100001'");
            if (rows.Length == 0)
            {
                return result;
            }
            result = rows.FirstOrDefault()["total"].ToDecimalIfNull();
            return result;
        }

        /// <summary>
        /// 获取应收账款
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private decimal _getARTotal(System.Data.DataTable dt)
        {
            decimal result = 0.0M;
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return result;
            }
            // Same lookup as _getStockAmount, for a different typeid.
            var rows = dt.Select($"typeid='0000100005'");
            if (rows.Length == 0)
            {
                return result;
            }
            result = rows.FirstOrDefault()["total"].ToDecimalIfNull();
            return result;
        }

        /// <summary>
        /// 获取现金存款
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private decimal _getCashDeposit(System.Data.DataTable dt)
        {
            decimal result = 0.0M;
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return result;
            }
            // Unlike the other two helpers, this adds up every row matching either id. For
            // example, totals of 100 and 250 give 350.
            var rows = dt.Select($"typeid='0000100003' or typeid='0000100004'");
            if (rows.Length == 0)
            {
                return result;
            }
            for (int i = 0; i < rows.Length; i++)
            {
                result += rows[i]["total"].ToDecimalIfNull();
            }
            return result;
        }

        /// <summary>
        /// 获取资产负债表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override List<ReportGetBalanceSheetResult> GetBalanceSheet(IDataBase db, RaldalinConfig cfg, ReportGetBalanceSheet param)
        {
            // Flat account rows come back with level and atypeId; the tree is built in memory from
            // them.
            var list = _GetBalanceSheet(db, cfg, param);
            if (list == null || !list.Any())
            {
                return null;
            }

            //第一步，获取一级科目列表
            var root = list.Where(i => i.level == 1).ToList();

            // Each level-1 row gets its subtree from getChildList. Rows are linked in place, so
            // the same objects appear both in the flat list and in the tree.
            root.ForEach(delegate (ReportAtypeBaseTree i)
            {
                i.children = getChildList(list, i);
            });

            // Copy converts the tree of base rows into the public result type.
            return root.Copy<List<ReportGetBalanceSheetResult>>();
        }

        /// <summary>
        /// 获取资产负债表-原始数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        private List<ReportAtypeBaseTree> _GetBalanceSheet(IDataBase db, RaldalinConfig cfg, ReportGetBalanceSheet param)
        {
            // The caller's level and showZero go to the procedure together with the current
            // period.
            var period = new OrderM2().GetPeriod(db);
            db.AddInParam("level", param.level);
            db.AddInParam("showZero", param.showZero);
            db.AddInParam("period", period);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetBalanceSheet");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }
            // Null when nothing came back; otherwise the flat rows of the first table.
            return ds.Tables[0].ToEntitiyList<ReportAtypeBaseTree>();
        }

        /// <summary>
        /// Builds a subtree by recursion. A row is a child when its non-blank atypeId starts with
        /// the parent's id, its level is exactly one more than the parent's, and the ids differ.
        /// For example, under "00001" at level 1, "0000100003" at level 2 is a child, and
        /// "000010000300001" at level 3 comes in only through that child.
        /// </summary>
        private List<ReportAtypeBaseTree> getChildList(List<ReportAtypeBaseTree> list, ReportAtypeBaseTree parent)
        {
            // Null for a null parent or an empty list.
            if (parent == null || list == null || !list.Any())
            {
                return null;
            }
            var child = list.Where(i => !String.IsNullOrWhiteSpace(i.atypeId) &&
            (i.atypeId.StartsWith(parent.atypeId))
            && i.level == (parent.level + 1)
            && i.atypeId != parent.atypeId)
                .ToList();
            if (child != null && child.Any())
            {
                child.ForEach(delegate (ReportAtypeBaseTree i)
                {
                    // Each child recurses with the full list. Depth is bounded because every step
                    // requires the level to rise by one.
                    i.children = getChildList(list, i);
                });
            }
            // An empty list, not null, is returned when a row has no children.
            return child;
        }

        /// <summary>
        /// 获取利润表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override List<ReportGetIncomeStatementResult> GetIncomeStatement(IDataBase db, RaldalinConfig cfg, ReportGetIncomeStatement param)
        {
            // Unlike the balance sheet, this also sends the caller's start and end dates.
            var period = new OrderM2().GetPeriod(db);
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
            // Null when the first table is empty, matching the balance-sheet behaviour.
            var list = ds.Tables[0].ToEntitiyList<ReportAtypeBaseTree>();
            if (list == null || !list.Any())
            {
                return null;
            }

            //第一步，获取一级科目列表
            var root = list.Where(i => i.level == 1 || i.atypeId == "999999999999999").ToList();

            // Roots are the level-1 rows plus the row with the fixed all-nines id, whatever level
            // that row has. Each root receives its children by the same prefix-and-level rule.
            root.ForEach(delegate (ReportAtypeBaseTree i)
            {
                i.children = getChildList(list, i);
            });

            // Copy turns the tree into the income-statement result type.
            return root.Copy<List<ReportGetIncomeStatementResult>>();
        }

        /// <summary>
        /// 商务概览
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ReportGetBusinessReportResult GetBusinessReport(IDataBase db, RaldalinConfig cfg, ReportGetBusinessReport param)
        {
            // Empty employee and customer filters are sent, so the report covers the whole period.
            var period = new OrderM2().GetPeriod(db);
            db.AddInParam("erpEtypeIds", "");
            db.AddInParam("erpBtypeIds", "");
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("period", period);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetBusinessReport");


            // Exactly seven tables are required, because each block below reads a fixed table
            // index.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 7)
            {
                return null;
            }
            var result = new ReportGetBusinessReportResult()
            {
                BusinessBoard = new BusinessBoard(),
                BuyStatistic = new BuyStatistic(),
                SaleStatistic = new SaleStatistic(),
                StockStatistic = new StockStatistic(),
                MoneyStatistic = new MoneyStatistic()
            };
            //经营概览
            var dtLst_businessBoard = ds.Tables[0].ToEntitiyList<BossOneTable>();
            // Board figures are found by a substring of the account's full name in the first
            // table. A name that is not found gives 0 rather than an error.
            result.BusinessBoard.SaleIncome = dtLst_businessBoard.Find(i => i.FullName.Contains("销售收入"))?.Total ?? 0;
            result.BusinessBoard.SaleCost = dtLst_businessBoard.Find(i => i.FullName.Contains("销售成本"))?.Total ?? 0;
            // Example: a sales income of 200 and a sales cost of 150 give a gross profit of 50.
            result.BusinessBoard.GrossProfit = result.BusinessBoard.SaleIncome - result.BusinessBoard.SaleCost;
            result.BusinessBoard.OtherIncome = dtLst_businessBoard.Find(i => i.FullName.Contains("本期总收入"))?.Total ?? 0;
            result.BusinessBoard.OtherCost = dtLst_businessBoard.Find(i => i.FullName.Contains("本期总支出"))?.Total ?? 0;
            result.BusinessBoard.NetProfit = dtLst_businessBoard.Find(i => i.FullName.Contains("本期利润总额"))?.Total ?? 0;
            // Adds its own parameters to the same db and runs a second procedure after the main
            // one.
            result.BusinessBoard.ReturneMoney = this.GetReturneMoney(db, cfg, param);
            // With the numbers above, 50 / 200 gives a rate of 0.25, kept to four decimal places.
            // An income of 0 gives 0 instead of dividing by zero.
            result.BusinessBoard.GrossProfitRate = result.BusinessBoard.SaleIncome == 0 ? 0 : (result.BusinessBoard.GrossProfit / result.BusinessBoard.SaleIncome).ToKeepDecimalPlaces(4); //毛利润率
            // The level-2 balance sheet without zero rows is loaded once and reused for the
            // asset-liability ratio and for PayTotal.
            var currentYearDataLst = this._GetBalanceSheet(
                db: db,
                cfg: cfg,
                new ReportGetBalanceSheet { level = 2, showZero = 0 }
               );
            var totalAssets = (currentYearDataLst.Find(i => i.atypeId == "00001")?.total ?? 0);  // 资产总计
            var totalLiabilities = (currentYearDataLst.Find(i => i.atypeId == "00002")?.total ?? 0);  // 负债总计
            // Example: liabilities of 30 against assets of 120 give 0.25. Assets of 0 give 0.
            result.BusinessBoard.AssetLiabilityRatio = totalAssets == 0 ? 0 : (totalLiabilities / totalAssets).ToKeepDecimalPlaces(4); //资产负债率


            //业务统计
            var dtLst_orderbill = ds.Tables[1].ToEntitiyList<OrderBill>();
            // Tables 1 to 4 feed the purchase block. Each Count is a row count and each Total is
            // the sum of a money column.
            var dtLst_b1 = ds.Tables[2].ToEntitiyList<BillIndex>();
            var dtLst_b2 = ds.Tables[3].ToEntitiyList<BillIndex>();
            var dtLst_b3 = ds.Tables[4].ToEntitiyList<BillIndex>();

            result.BuyStatistic.BuyOrder = new CountAndMoney
            {
                Count = dtLst_orderbill?.Count ?? 0,
                Total = dtLst_orderbill != null ? dtLst_orderbill.Sum(i => i.total) : 0
            };
            result.BuyStatistic.BuyInStorage = new CountAndMoney
            {
                Count = dtLst_b1?.Count ?? 0,
                Total = dtLst_b1 != null ? dtLst_b1.Sum(i => i.Sum_total) : 0
            };
            result.BuyStatistic.BuyReturn = new CountAndMoney
            {
                Count = dtLst_b2?.Count ?? 0,
                Total = dtLst_b2 != null ? dtLst_b2.Sum(i => i.Sum_total) : 0
            };
            result.BuyStatistic.BuySwap = new CountAndMoney
            {
                Count = dtLst_b3?.Count ?? 0,
                Total = dtLst_b3 != null ? dtLst_b3.Sum(i => i.Sum_total) : 0
            };

            var dtlst_orderbill = ds.Tables[5].ToEntitiyList<OrderBill>();
            var dtlst_saleorder = ds.Tables[6].ToEntitiyList<SaleOrder>();
            // Rows of the seventh table are split into three groups by BillType. Rows of other
            // types are left out of the sale statistics.
            var dtlst_s1 = dtlst_saleorder?.Where(i => i.BillType == 11).ToList();
            var dtlst_s2 = dtlst_saleorder?.Where(i => i.BillType == 45).ToList();
            var dtlst_s3 = dtlst_saleorder?.Where(i => i.BillType == 160).ToList();

            // Sale orders come from the sixth table and are counted and summed the same way as
            // purchase orders.
            result.SaleStatistic.SaleOrder = new CountAndMoney
            {
                Count = dtlst_orderbill?.Count ?? 0,
                Total = dtlst_orderbill != null ? dtlst_orderbill.Sum(i => i.total) : 0
            };
            result.SaleStatistic.SaleOutStorage = new CountAndMoney
            {
                Count = dtlst_s1?.Count ?? 0,
                Total = dtlst_s1?.Sum(i => i.total) ?? 0
            };
            result.SaleStatistic.SaleReturn = new CountAndMoney
            {
                Count = dtlst_s2?.Count ?? 0,
                Total = dtlst_s2?.Sum(i => i.total) ?? 0
            };
            result.SaleStatistic.SaleSwap = new CountAndMoney
            {
                Count = dtlst_s3?.Count ?? 0,
                Total = dtlst_s3?.Sum(i => i.total) ?? 0
            };

            //库存统计
            result.StockStatistic.InStorage = new CountAndMoney();
            // Count here is the summed quantity of the table-2 rows, not the number of rows as in
            // BuyInStorage.
            if (dtLst_b1 != null && dtLst_b1.Any())
            {
                result.StockStatistic.InStorage.Count = dtLst_b1.Sum(i => i.Sum_qty);
                result.StockStatistic.InStorage.Total = dtLst_b1.Sum(i => i.Sum_total);
            }
            result.StockStatistic.OutStorage = new CountAndMoney();
            if (dtlst_s1 != null && dtlst_s1.Any())
            {
                // Bill ids of the first sale group are joined into a comma list for an IN clause
                // over their line items.
                var idList = dtlst_s1.Select(i => i.BillNumberId);
                var strSql = $"select SUM(qty) from Bill_SaleBill where BillNumberId in ({idList.ToJoinString<int?>(',')})";

                var qty = db.GetDecimal(strSql);
                // The summed line quantity is taken as an absolute value, so a negative sum is
                // reported as positive.
                result.StockStatistic.OutStorage.Count = Math.Abs(qty);
                result.StockStatistic.OutStorage.Total = dtlst_s1.Sum(i => i.total ?? 0);
            }

            //资金统计
            result.MoneyStatistic.ReceiveTotal = result.BusinessBoard.ReturneMoney;
            // PayTotal is the total of one level-2 row of the balance sheet loaded above, or 0
            // when that row is missing.
            result.MoneyStatistic.PayTotal = currentYearDataLst.Find(i => i.atypeId == "0000200001")?.total ?? 0;
            // Other income and expense repeat the board's figures instead of being queried again.
            result.MoneyStatistic.OtherIncome = result.BusinessBoard.OtherIncome;
            result.MoneyStatistic.OtherExpend = result.BusinessBoard.OtherCost;

            return result;
        }

        private decimal GetReturneMoney(IDataBase db, RaldalinConfig cfg, ReportGetBusinessReport param)
        {
            // Every filter is sent as a fixed value: no customer, employee or parent filter, only
            // the report's start and end dates.
            db.AddInParam("OperatorID", 2);
            db.AddInParam("StartDate", param.startTime);
            db.AddInParam("EndDate", param.endTime);
            db.AddInParam("BIDS", "");
            db.AddInParam("SIDS", "");
            db.AddInParam("EID", "0");
            db.AddInParam("ParID", "");
            //现款销售（115）现款退货（116）销售收款（36）借项单（11）出库单（305）销售换货（4）贷项单（45）
            //收银单（189）销售结算（159）
            db.AddInParam("BillTypes", "305,215,11,45,160,116,115,189,4,450,36,93,159,181,312");
            db.AddInParam("CID", 0);
            // A separate procedure; its first table carries the hk column that is summed below.
            var ds = db.GetDataSetByProc("Web_QueryMoneyEtypeList");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return 0.0M;
            }
            // The sum of hk over every row is the money figure. A result with no tables gives 0.
            return ds.Tables[0].Compute("SUM(hk)", "").ToDecimalIfNull();
        }

        /// <summary>
        /// 获取重要资产
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override ReportGetImportantAssetResult GetImportantAsset(IDataBase db, RaldalinConfig cfg)
        {
            // An empty result object, not null, is returned when there is no data, unlike most
            // reports here.
            var result = new ReportGetImportantAssetResult();
            // Only showZero is set; level keeps the default of the parameter type.
            var list = _GetBalanceSheet(db, cfg, new ReportGetBalanceSheet
            {
                showZero = 1
            });
            if (list == null || !list.Any())
            {
                return result;
            }
            // Each figure is looked up by atypeId in the flat rows, and a missing row gives 0.
            var xjTotal = list.Find(i => i.atypeId == "0000100003")?.total ?? 0;
            var yhTotal = list.Find(i => i.atypeId == "0000100004")?.total ?? 0;
            // The two looked-up totals are added, so 80 and 20 give 100.
            result.moneyBalance = xjTotal + yhTotal;
            result.stockBalance = list.Find(i => i.atypeId == "0000100001")?.total ?? 0;
            result.customerOwe = list.Find(i => i.atypeId == "0000100005")?.total ?? 0;
            result.supplierOwe = list.Find(i => i.atypeId == "0000200001")?.total ?? 0;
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
            // Returns an empty result, not null, when the balance sheet gives no rows.
            var result = new ReportGetMoneyDistributionResult();
            var list = _GetBalanceSheet(db, cfg, new ReportGetBalanceSheet
            {
                showZero = 1
            });
            if (list == null || !list.Any())
            {
                return result;
            }
            // stockCach reads a deeper, level-3 style id, while bankDeposit reads a level-2 id.
            result.stockCach = list.Find(i => i.atypeId == "000010000300001")?.total ?? 0;
            result.bankDeposit = list.Find(i => i.atypeId == "0000100004")?.total ?? 0;
            return result;
        }

        /// <summary>
        /// 获取往来活跃度分析
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ReportGetBTypeActiveInfoResult GetBTypeActiveInfo(IDataBase db, RaldalinConfig cfg, ReportGetBTypeActiveInfoParam param)
        {
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("STypeId", "00000");
            // A missing or unknown dateType falls back to monthly, sent as its integer.
            db.AddInParam("dateType", (int)param.dateType.ToEnum(ReportGetBTypeActiveInfoDateType.按月统计));
            var ds = db.GetDataSetByProc("Raldalin_Report_GetBTypeActiveInfo");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }
            var result = ds.Tables[0].ToEntity<ReportGetBTypeActiveInfoResult>();
            // A first table with no row returns null before the detail table is read.
            if (result == null)
            {
                return null;
            }
            // The second table supplies the per-period activity rows.
            result.statistics = ds.Tables[1].ToEntitiyList<ReportGetBTypeActiveInfoDetail>();
            return result;
        }

        /// <summary>
        /// 获取大数据商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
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
            var result = ds.Tables[0].ToEntity<ReportGetBigDataProductInfoResult>();
            // brandSaleDetail is always an empty list; nothing from the data set fills it.
            result.brandSaleDetail = new List<BigDataBrandSaleDetail>();
            return result;
        }

        /// <summary>
        /// 获取单据金额分布
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ReportGetBigDataBillMoneyResult GetBigDataBillMoneyDistribution(IDataBase db, RaldalinConfig cfg, ReportGetBigDataBase param)
        {
            // Finds the largest bill amount in the date range; it sets the scale of the six
            // buckets.
            var strSql = "select MAX(TotalMoney) from Bill_SaleIndex where  BillType=11 and redword=0 and draft=0 and BillDate between @startTime and @endTime;";
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            var final = db.GetDecimal(strSql);
            // A maximum of 0, whether from no bills or only zero amounts, returns an empty result
            // with no buckets.
            if (final == 0)
            {
                return new ReportGetBigDataBillMoneyResult();
            }
            // Six buckets, with a starting step of the maximum divided by five.
            var section = 6;
            int interval;
            var avg = final / (section - 1);
            // A step under 10 is scaled up, rounded down to a multiple of 10, then scaled back,
            // which keeps it whole. Example: a maximum of 37 gives 7.4, then 74, then 70, then 7.
            // A step whose top bound would fall below the maximum is raised to cover it.
            if (avg < 10)
            {
                avg = avg * 10;
                interval = (int)(avg - avg % 10);
                interval = interval / 10;
            }
            else
            {
                // Steps of 10 or more are rounded down to a multiple of 10. For example, a maximum
                // of 1234 gives 246.8 and then 240, and the top bound of 1440 already covers 1234.
                interval = (int)(avg - avg % 10);
            }
            // Example: a maximum of 2 gives a step of 0.4, which the small-step path rounds to 0.
            // Since 0 × 6 is below 2, the step becomes the ceiling of 2 / 6, which is 1, and the
            // bounds run from 1 to 6.
            if (interval * section < final)
            {
                interval = (int)Math.Ceiling(final / section);
            }
            List<int> moneySection = new List<int>();
            List<int> billCountSection = new List<int>();
            List<ReportGetBigDataBillMoneyResultViewModel> sectionList = new List<ReportGetBigDataBillMoneyResultViewModel>();
            // Bounds are the step times 1 to 6, so the last bound is never below the maximum.
            // Every bill from 0 up to the maximum falls into some bucket; negative amounts fall in
            // none.
            for (int i = 1; i <= section; i++)
            {
                moneySection.Add(interval * i);
            }
            for (int i = 0; i < moneySection.Count; i++)
            {
                // The lower bound is exclusive except for the first bucket, so a bill that falls
                // exactly on a shared bound is counted only in the lower bucket.
                strSql = "select COUNT(0) from Bill_SaleIndex where  BillType=11 and redword=0 and draft=0 and BillDate between @startTime and @endTime and totalmoney between @startMoney and @endMoney and (totalmoney > @startMoney or @startMoney = 0);";
                db.AddInParam("startTime", param.startTime);
                db.AddInParam("endTime", param.endTime);
                // The first bucket starts at 0 inclusive, so zero-amount bills are counted there.
                db.AddInParam("startMoney", i == 0 ? 0 : moneySection[i - 1]);
                db.AddInParam("endMoney", moneySection[i]);
                // One COUNT query runs per bucket, six in all, each with its own parameters added
                // just before it.
                var q = db.GetInt32(strSql);
                billCountSection.Add(q);
                // sectionList pairs each upper bound with its count; the two parallel lists hold
                // the same values in the same order.
                sectionList.Add(new ReportGetBigDataBillMoneyResultViewModel() { moneySection = moneySection[i], billCountSection = q });
            }
            return new ReportGetBigDataBillMoneyResult()
            {
                moneySection = moneySection,
                billCountSection = billCountSection,
                sectionList = sectionList
            };
        }

        /// <summary>
        /// 获取单据商品数量分布
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ReportGetBigDatabillQtyResult GetBigDatabillQtyDistribution(IDataBase db, RaldalinConfig cfg, ReportGetBigDataBase param)
        {
            // Quantities are summed per bill first, so the maximum is that of the per-bill totals
            // rather than of single line items.
            var strSql = @"select MAX(qty)
                            from
                            (
	                            select SUM(b.Qty) as qty
	                            from Bill_SaleIndex a
	                            inner join Bill_SaleBill b on a.BillNumberId=b.BillNumberId
	                            where  a.BillType=11 and a.redword=0 and a.draft=0 and a.BillDate between @startTime and @endTime
	                            group by a.BillNumberId
                            )tmp";
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            // As with amounts, a maximum of 0 returns an empty result.
            var final = db.GetDecimal(strSql);
            if (final == 0)
            {
                return new ReportGetBigDatabillQtyResult();
            }
            // Uses the same step rules as the money histogram, including raising a step whose top
            // bound would fall below the largest per-bill quantity.
            var section = 6;
            int interval;
            var avg = final / (section - 1);
            if (avg < 10)
            {
                avg = avg * 10;
                interval = (int)(avg - avg % 10);
                interval = interval / 10;
            }
            else
            {
                interval = (int)(avg - avg % 10);
            }
            if (interval * section < final)
            {
                interval = (int)Math.Ceiling(final / section);
            }
            // Upper bounds are the step times 1 to 6, so the last one is never below the largest
            // per-bill quantity.
            List<int> QtySection = new List<int>();
            List<int> billCountSection = new List<int>();
            for (int i = 1; i <= section; i++)
            {
                QtySection.Add(interval * i);
            }
            for (int i = 0; i < QtySection.Count; i++)
            {
                // Each bucket query rebuilds the per-bill sums and counts the bills whose sum
                // falls in the range.
                strSql = @"select COUNT(tmp.BillNumberId)
                        from
                        (
	                        select SUM(b.Qty) as qty,a.BillNumberId
	                        from Bill_SaleIndex a
	                        inner join Bill_SaleBill b on a.BillNumberId=b.BillNumberId
	                        where a.BillType=11 and a.redword=0 and a.draft=0 and a.BillDate between @startTime and @endTime
	                        group by a.BillNumberId
                        ) tmp
                        where tmp.Qty between @startQty and @endQty and (tmp.Qty > @startQty or @startQty = 0)";
                db.AddInParam("startTime", param.startTime);
                db.AddInParam("endTime", param.endTime);
                // The lower bound is exclusive except for the first bucket, so a bill whose
                // quantity equals a shared bound is counted only in the lower bucket.
                db.AddInParam("startQty", i == 0 ? 0 : QtySection[i - 1]);
                db.AddInParam("endQty", QtySection[i]);
                // One query runs per bucket; the counts line up with QtySection by index.
                var q = db.GetInt32(strSql);
                billCountSection.Add(q);
            }
            return new ReportGetBigDatabillQtyResult()
            {
                QtySection = QtySection,
                billCountSection = billCountSection
            };
        }

        /// <summary>
        /// 获取滞销商品列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override ApiPageResult<ReportGetBigDataUnsaleProduct> GetBigDataUnsaleProductList(IDataBase db, RaldalinConfig cfg
            , ReportGetBigDataUnsaleProductParam param)
        {
            // unsaleDays is forwarded unchanged for the procedure to apply.
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("unsaleDays", param.unsaleDays);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            string orderType;
            // A missing or unknown sortType falls back to unsaleDaysDesc, which gives "unsaleDays
            // desc".
            switch (param.sortType.ToEnum(EGetBigDataUnsaleProductSortType.unsaleDaysDesc))
            {
                case EGetBigDataUnsaleProductSortType.stockQtyAsc: orderType = "stockQty asc"; break;
                case EGetBigDataUnsaleProductSortType.stockQtyDesc: orderType = "stockQty desc"; break;
                case EGetBigDataUnsaleProductSortType.unsaleDaysAsc: orderType = "unsaleDays asc"; break;
                default: orderType = "unsaleDays desc"; break;
            }
            db.AddInParam("sortType", orderType);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetBigDataUnsaleProductList");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }
            // The total cell of the second table is parsed for both total and pageCount.
            return new ApiPageResult<ReportGetBigDataUnsaleProduct>()
            {
                pageIndex = param.pageIndex,
                pageSize = param.pageSize,
                list = ds.Tables[0].ToEntitiyList<ReportGetBigDataUnsaleProduct>(),
                total = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0),
                pageCount = pageHelper.getPageCount(ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0), param.pageSize)
            };
        }

        /// <summary>
        /// 采购单据汇总
        /// </summary>
        private class BillIndex
        {
            public string BillCode { get; set; }
            public int BillNumberId { get; set; }
            public int BillType { get; set; }
            /// <summary>
            /// Summed into purchase Totals and into the stock-in money total.
            /// </summary>
            public decimal Sum_total { get; set; }
            /// <summary>
            /// Summed as the stock-in Count, so that Count is a quantity rather than a number of
            /// bills.
            /// </summary>
            public decimal Sum_qty { get; set; }
        }

        /// <summary>
        /// 订单
        /// </summary>
        private class OrderBill
        {
            public string BillCode { get; set; }
            public int BillNumberId { get; set; }
            /// <summary>
            /// Summed into the purchase-order and sale-order Totals.
            /// </summary>
            public decimal total { get; set; }
        }

        /// <summary>
        /// 销售单据
        /// </summary>
        private class SaleOrder
        {
            public string BillCode { get; set; }
            /// <summary>
            /// Used to build the IN list for the stock-out quantity query.
            /// </summary>
            public int? BillNumberId { get; set; }
            /// <summary>
            /// Compared with 11, 45 and 160 to split rows into sale groups; a null type matches
            /// none of them.
            /// </summary>
            public int? BillType { get; set; }
            /// <summary>
            /// Nullable, so sums use the nullable overloads and ?? 0 where a plain decimal is
            /// needed.
            /// </summary>
            public decimal? total { get; set; }
        }

        /// <summary>
        /// 经营概览科目
        /// </summary>
        private class BossOneTable
        {
            /// <summary>
            /// Searched by substring to pick the board figures, so a name that contains another's
            /// search text can match first.
            /// </summary>
            public string FullName { get; set; }
            /// <summary>
            /// Copied into the board fields, with 0 used when no name matched.
            /// </summary>
            public decimal Total { get; set; }
            public string AtypeId { get; set; }
        }
    }
}

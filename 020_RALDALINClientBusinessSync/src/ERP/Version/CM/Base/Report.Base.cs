/*
 * Builds ERP report results from the caller's parameters by registering named inputs on the shared
 * IDataBase, running one stored procedure and mapping the returned DataSet tables by position into
 * the API result models. Most report methods first resolve the caller's employee or customer
 * identifiers into an ERP type id, through Config, SyncFactory.GetConfig or the inherited
 * GetErpBtypeId helpers, and then pass that id on as a procedure parameter. The financial reports
 * all go through _GetBalanceSheet, which returns a flat list of account rows keyed by atypeId and
 * level; callers either pick single accounts by code or rebuild a tree with getChildList by prefix
 * matching. The private helpers that register an output parameter read it right after the
 * procedure runs and then call ClearParam. Parameters must always be added before GetDataSetByProc
 * is called.
 */
using System.Data.SqlClient;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.Utils;
using System.Linq;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;
using System.Data;
using ReportModel = RALDALIN.Client.Model.LANMENEX.Report;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.Base
{
	/// <summary>
	/// 报表接口
	/// </summary>
	public class Report : Interface.IReport
	{
        /// <summary>
        /// Resolves one ERP customer id from whichever of the ERP id, ERP number or ec customer id
        /// the caller gave. It passes that id with the shop, date range and chart settings to the
        /// procedure, which must return exactly three tables: a summary row, a receivable and
        /// balance row, and a statistics series.
        /// </summary>
        public override ReportGetBtypeAnalysisResult GetBtypeAnalysis(IDataBase db, Model.RaldalinConfig cfg, ReportGetBtypeAnalysisParam param)
        {
            // The resolved id is not checked here, so an empty result from GetErpBtypeId is passed
            // to the procedure as it is. GetProductCategoryAnalysis throws in the same situation.
            var erpBtypeId = this.GetErpBtypeId(db, cfg, param.erpCustomerId, param.erpCustomerNo, param.ecCustomerId, "");
            
            //是否展示折线统计 0：不展示 1：展示
            var showStatistics = param.showStatistics.ToInt32IfNullOrEmpty(0);

            db.AddInParam("erpBtypeId", erpBtypeId);
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("dateStart", param.startTime);
            db.AddInParam("dateEnd", param.endTime);

            db.AddInParam("showStatistics", showStatistics);

            // Only a null statisticsType becomes "month". An empty string is passed through
            // unchanged, because ?? replaces only null.
            db.AddInParam("statisticsType", param.statisticsType ?? "month");
            var ds = db.GetDataSetByProc("Raldalin_Report_GetBtypeAnalysis");
            // Any table count other than three returns null instead of a partly filled result.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 3)
            {
                return null;
            }
            // The first table supplies the base fields through ToEntity. The totals below are then
            // written over that object.
            var main = ds.Tables[0].ToEntity<ReportGetBtypeAnalysisResult>();
            var arAndApAndBalance = ds.Tables[1];
            // When the second table has no rows, the total fields keep whatever ToEntity put in
            // them from the first table.
            if (arAndApAndBalance.Rows.Count > 0)
            {
                // Only the ArTotal and PreTotal columns are read. PreTotal goes into balanceTotal,
                // and apTotal, yrTotal and ypTotal are set to the string "0".
                main.arTotal = arAndApAndBalance.Rows[0]["ArTotal"].ToString();
                main.apTotal = "0";
				main.yrTotal = "0";
				main.ypTotal = "0";
                main.balanceTotal = arAndApAndBalance.Rows[0]["PreTotal"].ToString();
            }
            // The third table becomes the statistics list that backs the line chart.
            main.statistics = ds.Tables[2].ToEntitiyList<ReportGetBtypeAnalysisstatisticsResult>();
            return main;
        }


        /// <summary>
        /// Sends the ec customer ids and SKU ids as table-valued parameters, along with the filter,
        /// paging and sort inputs. The procedure's first three tables are then read as the page
        /// rows, a single totals row and a single total-count cell.
        /// </summary>
        public override ReportGetProductAnalysisPageResult GetProductAnalysis(IDataBase db, Model.RaldalinConfig cfg, ReportGetProductAnalysisParam param)
        {
            var ecCusIds = new List<EcIdParam>();
            var ecSkuIds = new List<EcIdParam>();
            // A null or blank ecCusIds leaves an empty list, and the table parameter below is
            // still registered with that empty list.
            if (!string.IsNullOrWhiteSpace(param.ecCusIds))
            {
                // Entries that are empty or only whitespace are dropped, and exact duplicates are
                // removed. Entries are not trimmed, so "12,,12, 7" yields "12" and " 7", with the
                // leading space kept.
                ecCusIds = param.ecCusIds.ToStringList(',').Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().Select(i => new EcIdParam() { ecId = i }).ToList();
            }
            if (!string.IsNullOrWhiteSpace(param.ecSkuIds))
            {
                ecSkuIds = param.ecSkuIds.ToStringList(',').Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().Select(i => new EcIdParam() { ecId = i }).ToList();
            }


            // Each map links a property of EcIdParam to a column of the named table type. Both
            // maps link ecId to itself.
            var ecCusIdsFieldMappings = new Dictionary<string, string>();
            var ecSkuIdsFieldMappings = new Dictionary<string, string>();
            ecCusIdsFieldMappings["ecId"] = "ecId";
            ecSkuIdsFieldMappings["ecId"] = "ecId";

            // Both table parameters are added even when their lists are empty. This gives the
            // procedure the same parameter set on every call.
            RaldalinTableParamHelper.addRaldalinParamTable<EcIdParam>(db, ecCusIds, ecCusIdsFieldMappings, "RaldalinTableParam_EcCusId");
            RaldalinTableParamHelper.addRaldalinParamTable<EcIdParam>(db, ecSkuIds, ecSkuIdsFieldMappings, "RaldalinTableParam_EcSkuId");

            // billType is parsed into ReportGetAnalysisBillType, with 所有开单_进销存单据明细 as the
            // fallback. Calling ToString on the enum sends the member's name, not its numeric
            // value.
            db.AddInParam("billType", param.billType.ToEnum(ReportGetAnalysisBillType.所有开单_进销存单据明细).ToString());
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("sortType", param.sortType);
            db.AddInParam("byEcSkuIdsSort", param.byEcSkuIdsSort);
            db.AddInParam("isHideZero", param.isHideZero);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetProductAnalysis");
            // This check only rules out zero tables. The lines below read Tables[0], Tables[1] and
            // Tables[2], and the first row of the last two.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }

            var result = new ReportGetProductAnalysisPageResult();
            result.list = ds.Tables[0].ToEntitiyList<ReportGetProductAnalysisResult>();
            // The row count is the first cell of the third table. pageHelper.getPageCount turns it
            // and pageSize into the page count.
            result.total = ds.Tables[2].Rows[0][0].ToString().ToInt32IfNull(0);
            result.pageIndex = param.pageIndex;
            result.pageSize = param.pageSize;
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);

            // The second table's single row holds the grand totals across all pages. Each column
            // falls back to 0 through ToDecimalIfNull or ToInt32IfNull.
            result.salesNumTotal = ds.Tables[1].Rows[0]["skuSalesNum"].ToDecimalIfNull(0);
            result.billNumTotal = ds.Tables[1].Rows[0]["skuBillNum"].ToInt32IfNull(0);
            result.salesAmountTotal = ds.Tables[1].Rows[0]["skuSalesTotal"].ToDecimalIfNull(0);
            result.salesAmountTaxedTotal = ds.Tables[1].Rows[0]["skuSalesTaxedTotal"].ToDecimalIfNull(0);
			result.grossProfitTotal = ds.Tables[1].Rows[0]["grossProfit"].ToDecimalIfNull(0);
            return result;
        }

        /// <summary>
        /// Returns every category row for one customer as a single page, with an empty parent
        /// category id. A customer id is required here.
        /// </summary>
        public override ApiPageResult<ReportGetProductCategoryAnalysisResult> GetProductCategoryAnalysis(IDataBase db, Model.RaldalinConfig cfg, ReportGetProductCategoryAnalysisParam param)
        {
            var erpBtypeId = this.GetErpBtypeId(db, cfg, param.erpCustomerId, param.erpCustomerNo, param.ecCustomerId, "");
            // When no customer id can be resolved, a CustomReportException is thrown instead of
            // running an unfiltered report.
            if (string.IsNullOrEmpty(erpBtypeId)) { throw new CustomReportException("无提供的客户信息，或者没有对应关系"); }

            db.AddInParam("erpBtypeId", erpBtypeId);
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("parentCatgoryId", "");
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetProductCategoryAnalysis");
            var result = new ApiPageResult<ReportGetProductCategoryAnalysisResult>()
            {
                list = ds.Tables[0].ToEntitiyList<ReportGetProductCategoryAnalysisResult>()
            };
            // total is set to the number of rows returned and pageCount is fixed at 1. pageIndex
            // and pageSize are not set.
            result.total = result.list.Count;
            result.pageCount = 1;
            return result;
        }

        /// <summary>
        /// Lists commission totals per employee. The procedure supplies one page of employee rows
        /// plus a count table. For each row the code looks up the employee's number and name, the
        /// first linked ec salesman, and a brokerage sum from a direct SQL query over the same date
        /// range.
        /// </summary>
        public override ApiPageResult<ReportGetEmpBrokerageResult> GetEmpBrokerageList(IDataBase db, Model.RaldalinConfig cfg, ReportGetEmpBrokerageParam param)
        {
            // A null param is rejected before any lookup so that the property reads below cannot
            // fail.
            if (param == null) { throw new CustomReportException("参数不能为空"); }

            var config = new Config();
            var erpEmpInfo = config.GetEmployeeForReport(db,cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, param.ecEmpNo);
            // The lookup must succeed only when the caller named an employee. An ecEmpId counts
            // only if it is not blank and does not convert to 0, so "0" is treated as not given.
            if (!string.IsNullOrWhiteSpace(param.erpEmpId) ||
               !string.IsNullOrWhiteSpace(param.erpEmpNo) ||
               (!string.IsNullOrWhiteSpace(param.ecEmpId) && param.ecEmpId.ToInt32IfNullOrEmpty(0) != 0) ||
               !string.IsNullOrWhiteSpace(param.ecEmpNo)
            )
            {
                if (erpEmpInfo == null || string.IsNullOrEmpty(erpEmpInfo.EtypeID)) { throw new CustomReportException("未找到对应的职员信息，或者没有对应关系"); }
            }

            // When no employee filter applies, "00000" is sent as ETypeID. The brokerage query
            // below treats that value as "no employee filter".
            var erpEtypeId = erpEmpInfo == null || string.IsNullOrEmpty(erpEmpInfo.EtypeID) ? "00000" : erpEmpInfo.EtypeID;
            db.AddInParam("ENDDate", param.endTime);
            db.AddInParam("ETypeID", erpEtypeId);
            db.AddInParam("DTypeID", "00000");
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetEmpBrokerageList");

            var result = new ApiPageResult<ReportGetEmpBrokerageResult>
            {
                pageIndex = param.pageIndex,
                pageSize = param.pageSize
            };
            // At least two tables are needed, one for the rows and one for the count. Otherwise
            // list and total keep their initial values, and pageCount is still computed from
            // total.
            if (ds != null && ds.Tables.Count > 1)
            {
                var resultList = new List<ReportGetEmpBrokerageResult>();
                DataTable tblPrice = null;
                DataTable tbl = ds.Tables[0];

                int total = 0;
                // Template with placeholders {0} start date, {1} end date and {2} employee id.
                // '00000' skips the employee filter; any other id is matched as a LIKE prefix. The
                // department clause compares two equal constants, so it never filters. Only groups
                // with a nonzero summed CommTotal are returned, ordered by EtypeID.
                string selectSalesCommissionNdx = "SELECT dly.EtypeID,e.Department as DtypeID,SUM(CommTotal) as CommTotal " +
                    " FROM T_Inf_SaleCommission_Ndx_21211 ndx " +
                    " INNER JOIN T_Inf_SaleCommission_Dly_21211 dly ON ndx.Vchcode = dly.Vchcode " +
                    " INNER JOIN Employee e ON dly.EtypeID = e.TypeID" +
                    " INNER JOIN T_Inf_SaleCommission_Project_21211 p ON dly.ProjectRec = p.Rec " +
                    " WHERE IsSum = 0 " +
                    " AND(Date Between '{0}' and '{1}') AND('{2}' = '00000' or dly.EtypeID like '{2}%') AND('00000' = '00000' or e.Department like '00000%') GROUP BY dly.EtypeID,e.Department HAVING SUM(CommTotal) <> 0 " +
                    " ORDER BY dly.EtypeID";

				// Select with no filter returns every row of the first table, in table order.
				foreach (DataRow dr in tbl.Select())
				{
                    var item = new ReportGetEmpBrokerageResult();
                    item.empId = dr["EtypeID"].ToString();
                    // If no employee matches the row's EtypeID, empNo and empName stay null. The
                    // relation lookup below then runs with a null number.
                    var erpEmpInfo2 = config.GetEmployeeInfoByETypeID(db, item.empId);
                    if (erpEmpInfo2 != null)
                    {
                        item.empNo = erpEmpInfo2.EUserCode;
                        item.empName = erpEmpInfo2.EFullName;
                    }
                    // Asks for page 1 with page size 1, and only the first relation found fills
                    // the ec fields. The out total is overwritten on each loop and is not read
                    // afterwards.
                    var leftrelationtypels = config.GetRaldalinEmployeeSalesManRelations(db, item.empNo, "", "1", cfg.shopID, 1, 1, out total);
                    var leftrelationtype = leftrelationtypels?.FirstOrDefault();
                    if (leftrelationtype != null)
                    {
                        item.ecEmpId = leftrelationtype.EcShopSalesManID.ToString();
                        item.ecEmpNo = leftrelationtype.EcShopSalesManNo;
                        item.ecEmpName = leftrelationtype.EcShopSalesManName;
                    }
                    // total comes from the procedure's CommTotal column. unbrokerage and teamTotal
                    // are always empty strings in this result.
                    item.total = dr["CommTotal"].ToString();
                    item.unbrokerage = "";

                    // Runs one extra query per row. Each value has its single quotes doubled by
                    // EscapeSqlLiteral before Format places it inside the quoted literals of the
                    // template.
                    tblPrice = db.GetDataTable(selectSalesCommissionNdx.Format(EscapeSqlLiteral(param.startTime), EscapeSqlLiteral(param.endTime), EscapeSqlLiteral(item.empId)));
                    item.brokerage = "";
                    // brokerage stays "" when the query returns nothing. Otherwise it takes
                    // CommTotal from the first row, which is the lowest EtypeID among the matches.
                    if (tblPrice != null && tblPrice.Rows.Count > 0)
                    {
                        item.brokerage = tblPrice.Rows[0]["CommTotal"].ToString();
                    }
                    item.teamTotal = "";

                    
					resultList.Add(item);
				}

                result.list = resultList;
                // The count cell of the second table gives the full row count used for paging.
                result.total = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            }
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            return result;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
        /// "a'b" becomes "a''b". A null input returns null through the ?. operator.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Lists the individual commission records for one employee. Here the employee is required,
        /// and ETypeID is always the resolved id, never the "00000" fallback.
        /// </summary>
        public override ApiPageResult<ReportGetEmpBrokerageDetailResult> GetEmpBrokerageDetail(IDataBase db, Model.RaldalinConfig cfg, ReportGetEmpBrokerageParam param)
        {
            if (param == null) { throw new CustomReportException("参数不能为空"); }

            var config = new Config();
            var erpEmpInfo = config.GetEmployeeForReport(db,cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, param.ecEmpNo);

            // Unlike GetEmpBrokerageList, any failure to resolve an employee throws, even when the
            // caller gave no identifying field.
            if (erpEmpInfo == null || string.IsNullOrEmpty(erpEmpInfo.EtypeID)) { throw new CustomReportException("未找到对应的职员信息，或者没有对应关系"); }

            var erpEtypeId = erpEmpInfo.EtypeID;
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("ENDDate", param.endTime);
            db.AddInParam("ETypeID", erpEtypeId);
            db.AddInParam("DTypeID", "00000");
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetEmpBrokerageDetail");

            var result = new ApiPageResult<ReportGetEmpBrokerageDetailResult>
            {
                pageIndex = param.pageIndex,
                pageSize = param.pageSize
            };
            // The same two-table rule as the list report applies. With fewer tables, list and
            // total keep their initial values.
            if (ds != null && ds.Tables.Count > 1)
            {
                var resultList = new List<ReportGetEmpBrokerageDetailResult>();
                DataTable tbl = ds.Tables[0];

                int total = 0;
                foreach (DataRow dr in tbl.Select())
                {
                    var item = new ReportGetEmpBrokerageDetailResult();
                    item.empId = dr["EtypeID"].ToString();
                    // Number and name come from the single resolved employee, not from the row, so
                    // every row shows the same values.
                    item.empNo = erpEmpInfo.EUserCode;
                    item.empName = erpEmpInfo.EFullName;
                    // The relation lookup uses the same employee number on every loop, so each row
                    // gets the same ec salesman fields.
                    var leftrelationtypels = config.GetRaldalinEmployeeSalesManRelations(db, item.empNo, "", "1", cfg.shopID, 1, 1, out total);
                    var leftrelationtype = leftrelationtypels?.FirstOrDefault();
                    if (leftrelationtype != null)
                    {
                        item.ecEmpId = leftrelationtype.EcShopSalesManID.ToString();
                        item.ecEmpNo = leftrelationtype.EcShopSalesManNo;
                        item.ecEmpName = leftrelationtype.EcShopSalesManName;
                    }
                    // The remaining fields are copied from the row's columns as strings: UserCode
                    // as the business number, Total, CommTotal, BeginDate, EndDate and Date.
                    item.businessNo = dr["UserCode"].ToString();
                    item.salesAmount = dr["Total"].ToString();
                    item.brokerage = dr["CommTotal"].ToString();
                    item.startTime = dr["BeginDate"].ToString();
                    item.endTime = dr["EndDate"].ToString();
                    item.settleTime = dr["Date"].ToString();

					resultList.Add(item);
				}

                result.list = resultList;
                result.total = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            }
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            return result;
        }

        /// <summary>
        /// Builds two table-valued parameters, one pairing ec employee ids with ERP employee ids
        /// and one listing ec customer ids. It then runs the paged sales-performance procedure and
        /// reads page rows, a totals row and a count cell, in the same layout as
        /// GetProductAnalysis.
        /// </summary>
        public override ReportGetEmpSalesPerformanceListPageResult GetEmpSalesPerformanceList(IDataBase db, Model.RaldalinConfig cfg, ReportGetEmpSalesPerformanceListParam param)
        {
            //------erp职员数据整理
            var ecEmpIds = param.ecEmpIds.ToStringList(',');
            // Together with the ec id list above, these lists are the three ways the caller can
            // select employees. GetEmployeeListForReport matches them to ERP employees.
            var erpEmpIds = param.erpEmpIds.ToStringList(',');
            var erpEmpNos = param.erpEmpNos.ToStringList(',');

            // The returned list is extended below, so it ends up holding both matched employees
            // and placeholder entries.
            var erpEmpInfo = new Config().GetEmployeeListForReport(db, cfg, erpEmpIds, erpEmpNos, ecEmpIds);
            var ecIds = new List<EcIdParam>();
            if (ecEmpIds != null && ecEmpIds.Count > 0)
            {
                ecEmpIds.ForEach(i =>
                {
                    // Each requested ec id that matched no employee gets a placeholder with only
                    // EcShopEmployeeID set, which then goes to the procedure with an empty ERP id.
                    // A repeated unmatched id is added once, because the second pass finds the
                    // first placeholder. These ids are not filtered for blanks.
                    var erpEmp1 = erpEmpInfo.Find(j => j.EcShopEmployeeID == i);
                    if (erpEmp1 == null)
                    {
                        erpEmpInfo.Add(new Model.EtypeInfo()
                        {
                            EcShopEmployeeID = i,
                        });
                    }
                });
            }
            //------客户id整理
            if (!string.IsNullOrWhiteSpace(param.ecCusIds))
            {
                // Customer ids go through the same blank filter and de-duplication as in
                // GetProductAnalysis.
                ecIds = param.ecCusIds.ToStringList(',').Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().Select(i => new EcIdParam() { ecId = i }).ToList();
            }

            var erpEmpInfoFieldMappings = new Dictionary<string, string>();
            var ecFieldMappings = new Dictionary<string, string>();
            // The property-to-column mapping must match the columns of the
            // RaldalinTableParam_EcEmpInfo table type.
            erpEmpInfoFieldMappings["EcShopEmployeeID"] = "ecId";
            // EcShopEmployeeID fills the ecId column and EtypeID fills erpTypeId. Together they
            // form the employee-pairing table.
            erpEmpInfoFieldMappings["EtypeID"] = "erpTypeId";
            ecFieldMappings["ecId"] = "ecId";

            // Both table parameters are registered before the scalar inputs. They are part of the
            // same pending parameter set for the procedure call below.
            RaldalinTableParamHelper.addRaldalinParamTable<Model.EtypeInfo>(db, erpEmpInfo, erpEmpInfoFieldMappings, "RaldalinTableParam_EcEmpInfo");
            RaldalinTableParamHelper.addRaldalinParamTable<EcIdParam>(db, ecIds, ecFieldMappings, "RaldalinTableParam_EcCusId");

            //------查询
            db.AddInParam("billType", param.billType.ToEnum(ReportGetAnalysisBillType.所有开单_进销存单据明细).ToString());
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("sortType", param.sortType);
            db.AddInParam("isHideZero", param.isHideZero);

            var ds = db.GetDataSetByProc("Raldalin_Report_GetEmpSalesPerformanceList");
            // As in GetProductAnalysis, only zero tables is rejected. The second and third tables
            // are read without a count check.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }

            var result = new ReportGetEmpSalesPerformanceListPageResult();
            result.list = ds.Tables[0].ToEntitiyList<ReportGetEmpSalesPerformanceListResult>();
            // The total-count cell comes from the third table and drives pageCount.
            result.total = ds.Tables[2].Rows[0][0].ToString().ToInt32IfNull(0);
            result.pageIndex = param.pageIndex;
            result.pageSize = param.pageSize;
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);

            // Grand totals come from the single row of the second table, with the emp-prefixed
            // column names.
            result.salesNumTotal = ds.Tables[1].Rows[0]["empSalesNum"].ToDecimalIfNull(0);
            result.billNumTotal = ds.Tables[1].Rows[0]["empBillNum"].ToInt32IfNull(0);
            result.salesAmountTotal = ds.Tables[1].Rows[0]["empSalesTotal"].ToDecimalIfNull(0);
            result.salesAmountTaxedTotal = ds.Tables[1].Rows[0]["empSalesTaxedTotal"].ToDecimalIfNull(0);
            result.grossProfitTotal = ds.Tables[1].Rows[0]["grossProfit"].ToDecimalIfNull(0);
            return result;
        }


        /// <summary>
        /// Reports one employee's sales split into online and offline parts, plus date series for
        /// each. A missing employee is not an error: a null ERP id is sent, and the procedure
        /// decides the scope.
        /// </summary>
        public override ReportModel.ReportGetEmpSalesPerformanceResult GetEmpSalesPerformance(IDataBase db, Model.RaldalinConfig cfg, ReportGetEmpSalesPerformanceParam param)
        {
            var erpEmpInfo = new Config().GetEmployeeForReport(db,cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, param.ecEmpNo);

            db.AddInParam("erpEtypeId", erpEmpInfo?.EtypeID);
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            // distributionDetailDisPlayType is limited to 1 or 2. For example, 0 or 3 becomes 1
            // and 2 stays 2. The caller's param object is changed in place.
            if (param.distributionDetailDisPlayType <= 0 || param.distributionDetailDisPlayType > 2) { param.distributionDetailDisPlayType = 1; }
            db.AddInParam("displayType", param.distributionDetailDisPlayType);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetEmpSalesPerformance");
            // Only a null DataSet or table collection returns null. The seven tables below are
            // read by index without a count check.
            if (ds == null || ds.Tables == null) { return null; }

            // Table 0 holds the summary figures. Tables 1 to 3 hold the online, offline and
            // combined amount series, and tables 4 to 6 the matching quantity series.
            var target = ds.Tables[0].ToEntity<ReportGetEmpSalesPerformanceViewModel>();
            var saleTotalOnLine = ds.Tables[1].ToEntitiyList<TotalDate>();
            var saleTotalOffLine = ds.Tables[2].ToEntitiyList<TotalDate>();
            var saleTotalAll = ds.Tables[3].ToEntitiyList<TotalDate>();
            var saleNumOnLine = ds.Tables[4].ToEntitiyList<QtyDate>();
            var saleNumOffLine = ds.Tables[5].ToEntitiyList<QtyDate>();
            var saleNumAll = ds.Tables[6].ToEntitiyList<QtyDate>();

            // returneMoney runs the employee-performance procedure. With an ERP id it uses that
            // employee's row; without one it uses the overall total row; with no match it is 0.
            // Each series list is converted to date and string-value pairs, and stays null when
            // its source list is null.
            var result = new ReportModel.ReportGetEmpSalesPerformanceResult()
            {
                distribution = new ReportModel.Distribution()
                {
                    saleTotal = new ReportModel.NumModel()
                    {
                        online = target.OnLineTotal.ToString(),
                        offline = target.OffLineTotal.ToString()
                    },
                    saleNum = new ReportModel.NumModel()
                    {
                        online = target.OnLineQty.ToString(),
                        offline = target.OffLineQty.ToString()
                    },
                    returneMoney = _GetEmployeeYJ(db, param.startTime, param.endTime, erpEmpInfo?.EtypeID)?.gathertotal ?? 0,
                    addCustomerCount = target.addCustomerCount,
                    buyCustomerCount = target.buyCustomerCount
                },
                distributionDetail = new ReportModel.DistributionDetail()
                {
                    saleTotal = new ReportModel.SaleTotal()
                    {
                        //TotalDate -  DateTotalModel
                        online = saleTotalOnLine !=null? saleTotalOnLine.Select(i => new ReportModel.DateTotalModel() { total = i.Total.ToString(), date = i.Date }).ToList():null,
                        offline = saleTotalOffLine != null ? saleTotalOffLine.Select(i => new ReportModel.DateTotalModel() { total = i.Total.ToString(), date = i.Date }).ToList():null,
                        all = saleTotalAll !=null? saleTotalAll.Select(i => new ReportModel.DateTotalModel() { total = i.Total.ToString(), date = i.Date }).ToList():null
                    },
                    saleNum = new ReportModel.SaleNum()
                    {
                        //QtyDate -  DateNumModel
                        online = saleNumOnLine != null ? saleNumOnLine.Select(i => new ReportModel.DateNumModel() { num = i.Qty.ToString(), date = i.Date }).ToList() : null,
                        offline = saleNumOffLine != null ? saleNumOffLine.Select(i => new ReportModel.DateNumModel() { num = i.Qty.ToString(), date = i.Date }).ToList() : null,
                        all = saleNumAll != null ? saleNumAll.Select(i => new ReportModel.DateNumModel() { num = i.Qty.ToString(), date = i.Date }).ToList() : null
                    }
                }
            };

            return result;
        }

        /// <summary>
        /// Reports business figures per customer for the given ec customer ids, bill type and date
        /// range. The result is paged, with grand totals that include current-month and past-month
        /// bill counts and amounts and the receivable total.
        /// </summary>
        public override ReportGetCustomerBizInfoListPageResult GetCustomerBizInfoList(IDataBase db, Model.RaldalinConfig cfg, ReportGetCustomerBizInfoListParam param)
        {
            //------客户id整理
            var ecIds = new List<EcIdParam>();
            // A blank ecCusIds gives an empty customer table, and the table parameter is still
            // added below.
            if (!string.IsNullOrWhiteSpace(param.ecCusIds))
            {
                ecIds = param.ecCusIds.ToStringList(',').Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().Select(i => new EcIdParam() { ecId = i }).ToList();
            }

            var ecCusIdsFieldMappings = new Dictionary<string, string>();
            ecCusIdsFieldMappings["ecId"] = "ecId";

            // The table type name must match the one the procedure expects. The same name is used
            // in the other customer-filtered reports.
            RaldalinTableParamHelper.addRaldalinParamTable<EcIdParam>(db, ecIds, ecCusIdsFieldMappings, "RaldalinTableParam_EcCusId");

            //------查询
            db.AddInParam("billType", param.billType.ToEnum(ReportGetAnalysisBillType.所有开单_进销存单据明细).ToString());
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("sortType", param.sortType);
            db.AddInParam("byEcCusIdsSort", param.byEcCusIdsSort);
            db.AddInParam("isHideZero", param.isHideZero);

            var ds = db.GetDataSetByProc("Raldalin_Report_GetCustomerBizInfoList");
            // Only zero tables is rejected. The count and totals tables are read by index below.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }

            var result = new ReportGetCustomerBizInfoListPageResult();
            result.list = ds.Tables[0].ToEntitiyList<ReportGetCustomerBizInfoListResult>();
            // Total rows for paging come from the third table's first cell.
            result.total = ds.Tables[2].Rows[0][0].ToString().ToInt32IfNull(0);
            result.pageIndex = param.pageIndex;
            result.pageSize = param.pageSize;
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);

            // All of these totals come from the second table's single row. The month figures are
            // read as decimals, including the bill counts.
            result.salesNumTotal = ds.Tables[1].Rows[0]["cusSalesNum"].ToDecimalIfNull(0);
            result.billNumTotal = ds.Tables[1].Rows[0]["cusBillNum"].ToInt32IfNull(0);
            result.salesAmountTotal = ds.Tables[1].Rows[0]["cusSalesTotal"].ToDecimalIfNull(0);
            result.salesAmountTaxedTotal = ds.Tables[1].Rows[0]["cusSalesTaxedTotal"].ToDecimalIfNull(0);
            result.grossProfitTotal = ds.Tables[1].Rows[0]["grossProfit"].ToDecimalIfNull(0);
            result.currentMonthBillNumTotal = ds.Tables[1].Rows[0]["currentMonthBillNum"].ToDecimalIfNull(0);
            result.currentMonthBillAmountTotal = ds.Tables[1].Rows[0]["currentMonthBillTotal"].ToDecimalIfNull(0);
            result.pastMonthBillNumTotal = ds.Tables[1].Rows[0]["pastMonthBillNum"].ToDecimalIfNull(0);
            result.pastMonthBillAmountTotal = ds.Tables[1].Rows[0]["pastMonthBillTotal"].ToDecimalIfNull(0);
            result.arTotal = ds.Tables[1].Rows[0]["arTotal"].ToDecimalIfNull(0);
            return result;
        }


        /// <summary>
        /// Returns two warning summaries, one for orders and one for payments, each built from the
        /// first row of its own table, for one employee or for everyone when no employee was given.
        /// </summary>
        public override ReportGetCustomerBizWarningResult GetCustomerBizWarning(IDataBase db, Model.RaldalinConfig cfg, ReportGetCustomerBizWarningParam param)
        {
            var erpEmpInfo = new Config().GetEmployeeForReport(db,cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, param.ecEmpNo);
            // Same identification rule as GetEmpBrokerageList: the employee must resolve only when
            // the caller supplied an ERP id, an ERP number, a nonzero ec id or an ec number.
            if (!string.IsNullOrWhiteSpace(param.erpEmpId) ||
               !string.IsNullOrWhiteSpace(param.erpEmpNo) ||
               (!string.IsNullOrWhiteSpace(param.ecEmpId) && param.ecEmpId.ToInt32IfNullOrEmpty(0) != 0) ||
               !string.IsNullOrWhiteSpace(param.ecEmpNo)
            )
            {
                if (erpEmpInfo == null || string.IsNullOrEmpty(erpEmpInfo.EtypeID)) { throw new CustomReportException("未找到对应的职员信息，或者没有对应关系"); }
            }

            db.AddInParam("erpEtypeId", erpEmpInfo?.EtypeID);
            db.AddInParam("shopId", cfg.shopID);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetCustomerBizWarning");
            // Any table count other than two returns null.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2) { return null; }

            return new ReportGetCustomerBizWarningResult()
            {
                order = ds.Tables[0].ToEntity<ReportGetCustomerBizWarningOrderResult>(),
                pay = ds.Tables[1].ToEntity<ReportGetCustomerBizWarningPayResult>()
            };
        }


        /// <summary>
        /// Lists the orders behind one order warning type for one employee, or for all employees
        /// when none was named. No shop id is passed to this procedure.
        /// </summary>
        public override ApiPageResult<ReportGetCustomerBizWarningOrderListResult> GetCustomerBizWarningOrderList(IDataBase db, Model.RaldalinConfig cfg, ReportGetCustomerBizWarningOrderListParam param)
        {
            var erpEmpInfo = new Config().GetEmployeeForReport(db,cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, param.ecEmpNo);
            if (!string.IsNullOrWhiteSpace(param.erpEmpId) ||
               !string.IsNullOrWhiteSpace(param.erpEmpNo) ||
               (!string.IsNullOrWhiteSpace(param.ecEmpId) && param.ecEmpId.ToInt32IfNullOrEmpty(0) != 0) ||
               !string.IsNullOrWhiteSpace(param.ecEmpNo)
            )
            {
                if (erpEmpInfo == null || string.IsNullOrEmpty(erpEmpInfo.EtypeID)) { throw new CustomReportException("未找到对应的职员信息，或者没有对应关系"); }
            }

            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);

            db.AddInParam("erpEtypeId", erpEmpInfo?.EtypeID);
            // disPlayType is parsed with 下单未发货 as the fallback, and its numeric value is sent.
            db.AddInParam("disPlayType", (int)param.disPlayType.ToEnum<ReportGetCustomerBizWarningOrderListParamDisPlayType>(ReportGetCustomerBizWarningOrderListParamDisPlayType.下单未发货));
            var ds = db.GetDataSetByProc("Raldalin_Report_GetCustomerBizWarningOrderList");
            // Exactly two tables are required: the page rows and the total count.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2) { return null; }

            var list = ds.Tables[0].ToEntitiyList<ReportGetCustomerBizWarningOrderListResult>();
            // The count is the first cell of the second table. It sets both total and pageCount.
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
        /// Lists customers with payment warnings for the given ec customer ids, with a sort chosen
        /// by orderBy. The date range is always the current calendar year, no matter what dates the
        /// caller sent.
        /// </summary>
        public override ApiPageResult<ReportGetCustomerBizWarningPayListResult> GetCustomerBizWarningPayList(IDataBase db, Model.RaldalinConfig cfg, ReportGetCustomerBizWarningPayListParam param)
        {
            //------客户id整理
            var ecIds = new List<EcIdParam>();
            if (!string.IsNullOrWhiteSpace(param.ecCusIds))
            {
                ecIds = param.ecCusIds.ToStringList(',').Where(i => !string.IsNullOrWhiteSpace(i)).Distinct().Select(i => new EcIdParam() { ecId = i }).ToList();
            }

            var ecCusIdsFieldMappings = new Dictionary<string, string>();
            ecCusIdsFieldMappings["ecId"] = "ecId";
            RaldalinTableParamHelper.addRaldalinParamTable<EcIdParam>(db, ecIds, ecCusIdsFieldMappings, "RaldalinTableParam_EcCusId");
            //------查询
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);

            // For a current year Y the range sent is Y-01-01 to Y-12-31. Subtracting one day from
            // January 1 of the next year lands on December 31.
            var nowTime = DateTime.Now;
            var startTime = new DateTime(nowTime.Year, 01, 01);
            var endTime = new DateTime(nowTime.Year + 1, 01, 01).AddDays(-1);
            db.AddInParam("startTime", startTime.ToString("yyyy-MM-dd"));
            db.AddInParam("endTime", endTime.ToString("yyyy-MM-dd"));

            var sortTypeStr = "cusId asc";
            // The default label shares its branch with 按客户ID升序, so an unrecognised or unparsable
            // orderBy also sorts by "cusId asc".
            switch (param.orderBy.ToEnum(ECustomerBizWarningPayOrderBy.按客户ID升序))
            {
                case ECustomerBizWarningPayOrderBy.按欠款升序: sortTypeStr = "cusOweTotal asc"; break;
                case ECustomerBizWarningPayOrderBy.按欠款降序: sortTypeStr = "cusOweTotal desc"; break;
                default:
                case ECustomerBizWarningPayOrderBy.按客户ID升序: sortTypeStr = "cusId asc"; break;
            }

            // The sort is passed as an ORDER BY fragment in text, using a column name and
            // direction.
            db.AddInParam("sortType", sortTypeStr);

            var ds = db.GetDataSetByProc("Raldalin_Report_GetCustomerBizWarningPayList");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) { return null; }
            var result = new ApiPageResult<ReportGetCustomerBizWarningPayListResult>()
            {
                pageIndex = param.pageIndex,
                pageSize = param.pageSize,
                list = ds.Tables[0].ToEntitiyList<ReportGetCustomerBizWarningPayListResult>(),
                total = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0),
            };
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            return result;
        }

        /// <summary>
        /// Analyses a set of customers given by ec customer ids. GetErpBtypeIdList turns them into
        /// a single ERP id value for the procedure, and erpEtypeId is sent as an empty string.
        /// </summary>
        public override ReportGetBtypeAnalysisByEmpResult GetBtypeAnalysisByEmp(IDataBase db, Model.RaldalinConfig cfg, ReportGetBtypeAnalysisByEmpParam param)
        {
            var btypeIds = GetErpBtypeIdList(db, cfg, null, null, param.ecCusIds, "", true);

            db.AddInParam("erpEtypeId", "");
            db.AddInParam("erpBtypeIds", btypeIds);
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("STypeId", "00000");
            var ds = db.GetDataSetByProc("Raldalin_Report_GetBtypeAnalysisByEmp");
            // Only a null DataSet or table collection returns null. Tables 0, 1 and 2 are read by
            // index.
            if (ds == null || ds.Tables == null) { return null; }

            var target = ds.Tables[0].ToEntity<ReportGetBtypeAnalysisByEmpResult>();
            var balanceTotal = ds.Tables[2];
            if (balanceTotal.Rows.Count > 0)
            {
                // DataTable.Compute sums each column over every row. For example, ArTotal values
                // 100 and 50 give "150". A column holding only nulls sums to DBNull, whose
                // ToString is "". Here PreTotal feeds yrTotal and balance feeds balanceTotal.
                target.arTotal = balanceTotal.Compute("sum(ArTotal)", "").ToString();
                target.apTotal = "0";
                target.yrTotal = balanceTotal.Compute("sum(PreTotal)", "").ToString();
                target.ypTotal = "0";
                target.balanceTotal = balanceTotal.Compute("sum(balance)", "").ToString();
            }
            // The second table supplies the per-item statistics list.
            target.statistics = ds.Tables[1].ToEntitiyList<ReportGetBtypeAnalysisItem>();

            return target;
        }

        /// <summary>
        /// Shows customer relationship figures over time for one employee, or for all employees
        /// when none was named. Only ERP id, ERP number and ec id identify the employee here, and
        /// the ec number is passed as "".
        /// </summary>
        public override ReportGetBtypeRelationshipByEmpResult GetBtypeRelationshipByEmp(IDataBase db, Model.RaldalinConfig cfg, ReportGetBtypeRelationshipByEmpParam param)
        {
            var erpEmpInfo = new Config().GetEmployeeForReport(db,cfg.shopID, param.erpEmpId, param.erpEmpNo, param.ecEmpId, "" );
            if (!string.IsNullOrWhiteSpace(param.erpEmpId) ||
               !string.IsNullOrWhiteSpace(param.erpEmpNo) ||
               (!string.IsNullOrWhiteSpace(param.ecEmpId) && param.ecEmpId.ToInt32IfNullOrEmpty(0) != 0)
            )
            {
                // Same rule as the other employee reports, minus the ec number: a named employee
                // must resolve, or an exception is thrown.
                if (erpEmpInfo == null || string.IsNullOrEmpty(erpEmpInfo.EtypeID)) { throw new CustomReportException("未找到对应的职员信息，或者没有对应关系"); }
            }

            // Without an employee, an empty string is sent instead of null.
            db.AddInParam("erpEtypeId", erpEmpInfo?.EtypeID??"");
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            db.AddInParam("STypeId", "00000");
            // dateType falls back to 日 when it cannot be parsed, and its numeric value is sent.
            db.AddInParam("dateType", (int)param.dateType.ToEnum<ReportGetBtypeRelationshipByEmpDateType>(ReportGetBtypeRelationshipByEmpDateType.日));
            var ds = db.GetDataSetByProc("Raldalin_Report_GetBtypeRelationshipByEmp");
            // Exactly two tables are required: the summary and the statistics series.
            if (ds == null || ds.Tables == null || ds.Tables.Count !=2 ) { return null; }

            var target = ds.Tables[0].ToEntity<ReportGetBtypeRelationshipByEmpResult>();
            if(target == null) { return null; }
            target.statistics = ds.Tables[1].ToEntitiyList<ReportGetBtypeRelationshipByEmpStatistics>();

            // Each statistics entry receives the summary's cusTotalCount, so every point in the
            // series carries the same overall customer count.
            for (int i = 0; i < target.statistics.Count; i++)
            {
                target.statistics[i].cusTotalCount = target.cusTotalCount;
            }
            return target;
        }

        /// <summary>
        /// Lists sales results per employee. The config object comes from SyncFactory for this
        /// shop, not from new Config() as in the other reports. It resolves one optional employee
        /// from the ec id or ec number and a set of ERP ids from ecEmpIds, then runs the paged
        /// procedure with a sort chosen by orderBy.
        /// </summary>
        public override ApiPageResult<ReportGetEmpSaleResultListResult> GetEmpSaleResultList(IDataBase db, Model.RaldalinConfig cfg, ReportGetEmpSaleResultList param)
        {
            var sm = SyncFactory.GetConfig(cfg.shopID.ToString());
            // No exception is raised here when the lookup fails. The single employee filter just
            // becomes "".
            var erpEmpInfo = sm.GetEmployeeForReport(db,cfg.shopID, null, null, param.ecEmpId, param.ecEmpNo);
            var erpEmpIds = param.ecEmpIds.ToStringList(',');
            // Duplicate ERP ids are removed before ToJoinSqlString joins them into one string
            // parameter.
            var erpEmpIds2 = sm.GetEmployeeListForReport(db, cfg, null, null, erpEmpIds).Select(i => i.EtypeID).Distinct();

            db.AddInParam("erpEtypeId", erpEmpInfo?.EtypeID ?? "");
            db.AddInParam("ecEmpName", param.ecEmpName ?? "");
            db.AddInParam("erpEtypeIds", erpEmpIds2.ToJoinSqlString());

            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);

            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            // checkoutState falls back to 未结清 when it cannot be parsed, and its numeric value is
            // sent.
            db.AddInParam("checkoutState", (int)param.checkoutState.ToEnum<ECheckoutState>(ECheckoutState.未结清));
            var sortTypeStr = "empId asc";
            // 按员工ID升序 has no case of its own and goes to default. Any unrecognised value does the
            // same, and both keep "empId asc".
            switch (param.orderBy.ToEnum(EEmpSaleResultOrderBy.按员工ID升序))
            {
                case EEmpSaleResultOrderBy.按加新客户数升序: sortTypeStr = "addCustomerCount asc"; break;
                case EEmpSaleResultOrderBy.按加新客户数降序: sortTypeStr = "addCustomerCount desc"; break;
                case EEmpSaleResultOrderBy.按下单客户数升序: sortTypeStr = "buyCustomerCount asc"; break;
                case EEmpSaleResultOrderBy.按下单客户数降序: sortTypeStr = "buyCustomerCount desc"; break;
                case EEmpSaleResultOrderBy.按单据笔数升序: sortTypeStr = "billCount asc"; break;
                case EEmpSaleResultOrderBy.按单据笔数降序: sortTypeStr = "billCount desc"; break;
                case EEmpSaleResultOrderBy.按单据实际金额升序: sortTypeStr = "billTotal asc"; break;
                case EEmpSaleResultOrderBy.按单据实际金额降序: sortTypeStr = "billTotal desc"; break;
                case EEmpSaleResultOrderBy.按应收金额升序: sortTypeStr = "ABillTotal asc"; break;
                case EEmpSaleResultOrderBy.按应收金额降序: sortTypeStr = "ABillTotal desc"; break;
                default:
                    break;
            }

            db.AddInParam("sortType", sortTypeStr);

            var ds = db.GetDataSetByProc("Raldalin_Report_GetEmpSaleResultList");
            // Only zero tables is rejected. The count cell is read from the second table.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) { return null; }

            var result = new ApiPageResult<ReportGetEmpSaleResultListResult>()
            {
                pageIndex = param.pageIndex,
                pageSize = param.pageSize,
                list = ds.Tables[0].ToEntitiyList<ReportGetEmpSaleResultListResult>(),
                total = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0),
            };
            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            return result;
        }


        /// <summary>
        /// Combines three one-cell tables from the status procedure with income and outlay figures
        /// from two balance-sheet runs. One run covers the current month and the other runs from a
        /// fixed early date up to now.
        /// </summary>
        public override ReportGetBusinessStatusResult GetBusinessStatus(IDataBase db, Model.RaldalinConfig cfg, ReportGetBusinessStatus param)
        {
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetBusinessStatus");
            // Exactly three tables are required, each giving one value: buying customers, bill
            // count and bill total.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 3) { return null; }

            var now = System.DateTime.Now;
            // The current month runs from its first day to its last day. That last day is found by
            // adding a month to the first day and subtracting one day, so a 30-day month ends on
            // day 30.
            var list1 = this._GetBalanceSheet(db, cfg, 0, 0, new DateTime(now.Year, now.Month, 1), new DateTime(now.Year, now.Month, 1).AddMonths(1).AddDays(-1));
            // Only codes that are exactly 10 characters long and start with the given prefix are
            // summed. For example, with "00006", "0000600001" and "000060000100001", only the
            // middle code counts. A null list gives 0.
            var incomeMonth = list1?.Where(i => i.atypeId.StartsWith("00006") && i.atypeId.Length == 10).Sum(i => i.total) ?? 0;
            var outlayMonth = list1?.Where(i => i.atypeId.StartsWith("00007") && i.atypeId.Length == 10).Sum(i => i.total) ?? 0;

            var list2 = _GetBalanceSheet(db, cfg, 0, 0, new DateTime(2001, 1, 1), System.DateTime.Now);
            var incomeTotal = list2?.Where(i => i.atypeId.StartsWith("00006") && i.atypeId.Length == 10).Sum(i => i.total) ?? 0;
            var outlayTotal = list2?.Where(i => i.atypeId.StartsWith("00007") && i.atypeId.Length == 10).Sum(i => i.total) ?? 0;

            var result = new ReportGetBusinessStatusResult()
            {
                buyCustomerCount = ds.Tables[0].Rows[0][0].ToInt32IfNull(0),
                billCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0),
                billTotal = ds.Tables[2].Rows[0][0].ToDecimalIfNull(0),
                incomeMonth = incomeMonth,
                incomeTotal = incomeTotal,
                outlayMonth = outlayMonth,
                outlayTotal = outlayTotal,
            };
            return result;
        }

        /// <summary>
        /// Splits total assets into stock, receivables and the remainder, using one balance-sheet
        /// run that includes zero rows. The dates come from param. When they carry no value,
        /// _GetBalanceSheet falls back to the current month.
        /// </summary>
        public override ReportGetAssetDistributionResult GetAssetDistribution(IDataBase db, Model.RaldalinConfig cfg, ReportGetAssetDistribution param)
        {
            //本期日期
            var list = _GetBalanceSheet(db, cfg, 0, 1, param.startTime.ToDateTimeIfNullOrEmpty(),param.endTime.ToDateTimeIfNullOrEmpty());
            var stockAmount = this._getStockAmount(list);
            var ARTotal = this._getARTotal(list);
            var totalAssets = this._getTotalAssets(list);
            // The cash figure is whatever is left after stock and receivables. For example, 1000 -
            // 300 - 200 = 500. It can go negative if the parts are larger than the total.
            var cashDeposit = totalAssets - stockAmount - ARTotal;

            var result = new ReportGetAssetDistributionResult()
            {
                stockAmount = stockAmount,
                ARTotal = ARTotal,
                cashDeposit = cashDeposit,
            };
            return result;
        }

        /// <summary>库存信息</summary>
        private decimal _getStockAmount(List<ReportAtypeBaseTree> list)
        {
            // A null or empty list gives 0 instead of an exception.
            decimal result = 0;
            if (list == null || !list.Any()) { return result; }
            // Where and Sum add every row with this exact code. The two helpers below use Find and
            // take only the first match.
            result =
                 list.Where(i => i.atypeId == "0000100405").Sum(i => i.total)
                ;
            return result;
        }

        /// <summary>应收账款</summary>
        private decimal _getARTotal(List<ReportAtypeBaseTree> list)
        {
            decimal result = 0;
            if (list == null || !list.Any()) { return result; }
            // Find returns the first matching row. When no row matches, ?. and ?? give 0.
            result = list.Find(i => i.atypeId == "0000100122")?.total ?? 0;
            return result;
        }

        /// <summary>资产总计</summary>
        private decimal _getTotalAssets(List<ReportAtypeBaseTree> list)
        {
            decimal result = 0;
            if (list == null || !list.Any()) { return result; }
            // The row with this five-character root code carries the total that this helper
            // reports as total assets.
            result = list.Find(i => i.atypeId == "00001")?.total ?? 0;
            return result;
        }

        /// <summary>资产负债表</summary>
        public override List<ReportGetBalanceSheetResult> GetBalanceSheet(IDataBase db, Model.RaldalinConfig cfg, ReportGetBalanceSheet param)
        {
            // Runs with no dates, so _GetBalanceSheet uses the current month. Level-1 rows become
            // the roots, and getChildList attaches each root's descendants. The tree is then
            // converted to the result type through Copy.
            var list = this._GetBalanceSheet(db, cfg, param.level, param.showZero);
            if (list == null || !list.Any()) { return null; }

            // Returns null, not an empty list, when the balance sheet has no rows.
            var tree = list.Where(i => i.level == 1).ToList();
            tree.ForEach(i =>
            {
                i.children = this.getChildList(list, i);
            });
            return tree.Copy<List<ReportGetBalanceSheetResult>>();
        }

        /// <summary>
        /// Runs the balance-sheet procedure and flattens its first table into account rows with
        /// name, level, code and balance. start and end each override the current-month default on
        /// their own, so giving only end still starts on the first of the current month.
        /// </summary>
        protected virtual List<ReportAtypeBaseTree> _GetBalanceSheet(IDataBase db, Model.RaldalinConfig cfg, int level, int showZero, DateTime? start = null, DateTime? end = null)
        {
            var now = System.DateTime.Now;
            var startDate = new DateTime(now.Year, now.Month, 1);
            var endDate = new DateTime(now.Year, now.Month, 1).AddMonths(1).AddDays(-1);
            if (start.HasValue) { startDate = start.Value; }
            if (end.HasValue) { endDate = end.Value; }
            //资产负债表
            db.AddInParam("showZero", showZero);
            db.AddInParam("startTime", startDate.ToString("yyyy-MM-dd"));
            db.AddInParam("endTime", endDate.ToString("yyyy-MM-dd"));
            
            var ds = db.GetDataSetByProc("Raldalin_Report_GetBalanceSheet");
            // Returns null when there is no table or the first table is empty. If rows exist but
            // none pass the level filter, an empty list is returned.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) { return null; }

            var tbl = ds.Tables[0];
            if (tbl == null || tbl.Rows == null || tbl.Rows.Count == 0) { return null; }

            // Rows with level 0 or lower are always left out. A level of 2, for example, gives the
            // filter "leveal>0 and leveal<=2".
            DataRow[] rows = tbl.Select("leveal>0");
            if (level > 0)
            {
                rows = tbl.Select(string.Format("leveal>0 and leveal<={0}", level));
            }
            var list = new List<ReportAtypeBaseTree>();
            foreach (DataRow dr in rows)
            {
                if (dr != null)
                {
                    // The display name is FullName, or UserCode when FullName is blank.
                    var userCode = dr["FullName"].ToString();
                    if(string.IsNullOrWhiteSpace(userCode))
                    {
                        userCode = dr["UserCode"].ToString();
                    }
                    list.Add(new ReportAtypeBaseTree()
                    {
                        name = userCode,
                        level = dr["Leveal"].ToInt32IfNull(0),
                        atypeId = dr["TypeId"].ToString(),
                        total = dr["Balance"].ToDecimalIfNull(0),
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// Finds the direct children of parent: codes that start with the parent's code, sit
        /// exactly one level deeper and are not the parent's own code. It recurses into each child.
        /// For example, "0000100001" at level 2 is a child of "00001" at level 1. The returned
        /// nodes are the same objects as in list, so their children are set in place.
        /// </summary>
        private List<ReportAtypeBaseTree> getChildList(List<ReportAtypeBaseTree> list, ReportAtypeBaseTree parent)
        {
            // Returns null only when the parent or list is missing. A parent with no matches gets
            // an empty list, which ends the recursion.
            if (parent == null || list == null || !list.Any()) { return null; }
            var childs = list.Where(i => i.atypeId.StartsWith(parent.atypeId) && i.level == (parent.level + 1) && i.atypeId != parent.atypeId)?.ToList();
            if (childs != null && childs.Any())
            {
                childs.ForEach(i =>
                {
                    i.children = this.getChildList(list, i);
                });
            }
            return childs;
        }

        /// <summary>
        /// Builds an income statement from one balance-sheet run that includes zero rows. It keeps
        /// the 00006 and 00007 branches, except the 00007 root row itself. It then makes two new
        /// root nodes whose totals are recomputed from their 10-character codes and attaches the
        /// kept rows beneath them.
        /// </summary>
        public override List<ReportGetIncomeStatementResult> GetIncomeStatement(IDataBase db, Model.RaldalinConfig cfg, ReportGetIncomeStatement param)
        {
            var data = _GetBalanceSheet(db, cfg, 0, 1,param.startTime.ToDateTimeIfNullOrEmpty(),param.endTime.ToDateTimeIfNullOrEmpty());
            var list = data?.Where(i => (i.atypeId.StartsWith("00006") || i.atypeId.StartsWith("00007")) && i.atypeId != "00007")?.ToList() ?? new List<ReportAtypeBaseTree>();
            // Zero rows are fetched and only removed here when showZero is 0. This removal happens
            // before the root totals are summed.
            if (param.showZero == 0)
            {
                list.RemoveAll(i => i.total == 0);
            }

            var result = new List<ReportAtypeBaseTree>();
            //-----重新生成目录树
            var incomeTotal = list.Where(i => i.atypeId.StartsWith("00006") && i.atypeId.Length == 10).Sum(i => i.total);
            var outlayTotal = list.Where(i => i.atypeId.StartsWith("00007") && i.atypeId.Length == 10).Sum(i => i.total);
            result.Add(new ReportAtypeBaseTree() { atypeId = "00006", level = 1, name = "收入类", total = incomeTotal });
            result.Add(new ReportAtypeBaseTree() { atypeId = "00007", level = 1, name = "支出类", total = outlayTotal });

            // For example, a level of 2 removes rows at level 3 and deeper, so each root shows
            // only its level-2 children.
            if (param.level > 0) { list.RemoveAll(i => i.level > param.level); }
            result.ForEach(i =>
            {
                i.children = this.getChildList(list, i);
            });
            return result.Copy<List<ReportGetIncomeStatementResult>>();
        }

        /// <summary>
        /// Builds the business dashboard from the business-report procedure plus five helpers. The
        /// balance sheet gives the asset-liability ratio, _GetOtherInOut is called with 1 for other
        /// income and 2 for other costs, and the employee performance total gives money returned.
        /// Stock and cash movements come from their own procedures.
        /// </summary>
        public override ReportGetBusinessReportResult GetBusinessReport(IDataBase db, Model.RaldalinConfig cfg, ReportGetBusinessReport param)
        {
            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetBusinessReport");
            // Only zero tables is rejected. Tables 1 through 9 are read by index below.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) { return null; }

            var result = new ReportGetBusinessReportResult()
            {
                BusinessBoard = new BusinessBoard(),
                BuyStatistic = new BuyStatistic(),
                SaleStatistic = new SaleStatistic(),
                StockStatistic = new StockStatistic(),
                MoneyStatistic = new MoneyStatistic()
            };

            // The balance sheet is fetched without zero rows. Only the two root totals used for
            // the ratio are read from it.
            var balanceList = this._GetBalanceSheet(db, cfg, 0,0, param.startTime.ToDateTimeIfNullOrEmpty(), param.endTime.ToDateTimeIfNullOrEmpty());

            var otherIncome = this._GetOtherInOut(db, param.startTime, param.endTime, 1);
            var otherCosts = this._GetOtherInOut(db, param.startTime, param.endTime, 2);
            var _employeeYJ = this._GetEmployeeYJTotal(db, param.startTime, param.endTime);

            // Table 1 holds one row with the sales income, cost and profit totals.
            var item = ds.Tables[1];
            var salesOrder = ds.Tables[2].ToEntitiyList<OrderInfo>();//单据
            var purchaseOrder = ds.Tables[3].ToEntitiyList<OrderInfo>();

            result.BusinessBoard.SaleIncome = item.Rows[0]["totalfact"].ToDecimalIfNull(0);
            result.BusinessBoard.SaleCost = item.Rows[0]["costtotal"].ToDecimalIfNull(0);
            result.BusinessBoard.GrossProfit = item.Rows[0]["profittotal"].ToDecimalIfNull(0);
            result.BusinessBoard.OtherIncome = otherIncome.total;
            result.BusinessBoard.OtherCost = otherCosts.total;
            // For example, income 1000 + other income 50 - cost 600 - other cost 30 gives a net
            // profit of 420.
            result.BusinessBoard.NetProfit = result.BusinessBoard.SaleIncome + result.BusinessBoard.OtherIncome - result.BusinessBoard.SaleCost - result.BusinessBoard.OtherCost;
            result.BusinessBoard.ReturneMoney = _employeeYJ?.Total?.gathertotal ?? 0;
            // A zero sales income gives a rate of 0 instead of a division by zero. Otherwise 400 /
            // 1000 gives 0.4, kept to four decimal places.
            result.BusinessBoard.GrossProfitRate = result.BusinessBoard.SaleIncome == 0 ? 0 : (result.BusinessBoard.GrossProfit / result.BusinessBoard.SaleIncome).ToKeepDecimalPlaces(4);
            var totalAssets = balanceList?.Find(i => i.atypeId == "00001")?.total ?? 0;
            var totalLiabilities = balanceList?.Find(i => i.atypeId == "00002")?.total ?? 0;
            // The ratio is liabilities over assets, from the 00002 and 00001 root rows. A zero or
            // missing asset total gives 0.
            result.BusinessBoard.AssetLiabilityRatio = totalAssets == 0 ? 0 : (totalLiabilities / totalAssets).ToKeepDecimalPlaces(4);

            var buyOrders = ds.Tables[4].ToEntitiyList<OrderInfo>();
            var purchaseGoods = ds.Tables[5].ToEntitiyList<OrderInfo>();
            var buyReturn = ds.Tables[6].ToEntitiyList<OrderInfo>();
            // Each purchase figure is the row count and Total sum of its table. A null list counts
            // as 0. Swaps are always reported as zero.
            result.BuyStatistic.BuyOrder = new CountAndMoney() { Count = buyOrders?.Count ?? 0, Total = buyOrders == null ? 0 : buyOrders.Sum(i => i.Total) };
            result.BuyStatistic.BuyInStorage = new CountAndMoney() { Count = purchaseGoods?.Count ?? 0, Total = purchaseGoods == null ? 0 : purchaseGoods.Sum(i => i.Total) };
            result.BuyStatistic.BuyReturn = new CountAndMoney() { Count = buyReturn?.Count ?? 0, Total = buyReturn == null ? 0 : buyReturn.Sum(i => i.Total) };
            result.BuyStatistic.BuySwap = new CountAndMoney() { Count = 0, Total = 0 };


            var saleOrders = ds.Tables[7].ToEntitiyList<OrderInfo>();
            var saleOut = ds.Tables[8].ToEntitiyList<OrderInfo>();
            var saleReturn = ds.Tables[9].ToEntitiyList<OrderInfo>();
            // Sales orders, outbound stock and returns come from tables 7, 8 and 9 and are handled
            // the same way as the purchase figures.
            result.SaleStatistic.SaleOrder = new CountAndMoney() { Count = saleOrders?.Count ?? 0, Total = saleOrders == null ? 0 : saleOrders.Sum(i => i.Total) };
            result.SaleStatistic.SaleOutStorage = new CountAndMoney() { Count = saleOut?.Count ?? 0, Total = saleOut == null ? 0 : saleOut.Sum(i => i.Total) };
            result.SaleStatistic.SaleReturn = new CountAndMoney() { Count = saleReturn?.Count ?? 0, Total = saleReturn == null ? 0 : saleReturn.Sum(i => i.Total) };
            result.SaleStatistic.SaleSwap = new CountAndMoney() { Count = 0, Total = 0 };


            result.StockStatistic.InStorage = new CountAndMoney();
            result.StockStatistic.OutStorage = new CountAndMoney();
            // The stock helper clears all pending parameters after its call. The cash-report call
            // below is then built from its own parameters only.
            var inOutStockList = _GetInOutStockList(db, param.startTime, param.endTime);
            result.StockStatistic.InStorage.Count = inOutStockList.inQty;
            result.StockStatistic.InStorage.Total = inOutStockList.inTotal;
            result.StockStatistic.OutStorage.Count = inOutStockList.outQty;
            result.StockStatistic.OutStorage.Total = inOutStockList.outTotal;

            // Only the receipt and payment totals are read from the cash report. The other income
            // and expense figures reuse the values computed above.
            var cashReprot = this._GetCashReprot(db, param.startTime, param.endTime);
            result.MoneyStatistic.ReceiveTotal = cashReprot.Debittotal;
            result.MoneyStatistic.PayTotal = cashReprot.Lendtotal;
            result.MoneyStatistic.OtherIncome = otherIncome.total;
            result.MoneyStatistic.OtherExpend = otherCosts.total;
            return result;
        }

        /// <summary>
        /// Reads inbound and outbound stock totals from the second table of the stock-gather
        /// procedure. Missing or unparsable dates fall back to the current calendar year. It asks
        /// for page 0 of size 10 and reads the PageTotal output, then clears the parameters so they
        /// do not carry into the next call.
        /// </summary>
        private InOutStockTable _GetInOutStockList(IDataBase db, string startTime, string endTime)
        {
            var now = System.DateTime.Now;
            var startDate = new DateTime(now.Year, 1, 1);
            var endDate = new DateTime(now.Year, 12, 31);

            db.AddInParam("PTypeID", "00000");
            db.AddInParam("Ktypeid", "00000");
            db.AddInParam("szBeginDate", startTime.ToDateTimeIfNullOrEmpty(startDate).ToString("yyyy-MM-dd"));
            db.AddInParam("szEndDate", endTime.ToDateTimeIfNullOrEmpty(endDate).ToString("yyyy-MM-dd"));
            db.AddInParam("Filter", 1);
            db.AddInParam("OperatorID", "00001");
            db.AddInParam("IncludeNotAudit", 0);
            db.AddInParam("IsPaging", 1);
            db.AddInParam("PageSize", 10);
            db.AddInParam("PageIndex", 0);
            db.AddInParam("PageFilter", "");
            db.AddOutParam("PageTotal", DbType.Int32, 1000);
            var ds = db.GetDataSetByProc("P_XIWA_StockGatherByGroup");
            var total = db.GetOutParamValue<int>("PageTotal");
            db.ClearParam();
            // An empty InOutStockTable, with all values 0, is returned when the procedure returns
            // no tables.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) { return new InOutStockTable(); }
            var tbl = ds.Tables[1];
            return tbl.ToEntity<InOutStockTable>();
        }

        /// <summary>
        /// Receives the totals row through ToEntity. GetBusinessReport only uses the inbound and
        /// outbound quantity and amount values.
        /// </summary>
        private class InOutStockTable
        {
            public decimal inQty { get; set; }
            public decimal inTotal { get; set; }
            public decimal outQty { get; set; }
            public decimal outTotal { get; set; }
            public decimal qty { get; set; }
            public decimal total { get; set; }
        }

        /// <summary>
        /// Reads cash and bank totals from the second table of the cash report procedure. It
        /// follows the same pattern as the stock helper: current-year fallback dates, a pageTotal
        /// output read after the call, and ClearParam before returning.
        /// </summary>
        private CashReprot _GetCashReprot(IDataBase db, string startTime, string endTime)
        {
            var now = System.DateTime.Now;
            var startDate = new DateTime(now.Year, 1, 1);
            var endDate = new DateTime(now.Year, 12, 31);

            db.AddInParam("startTime", startTime.ToDateTimeIfNullOrEmpty(startDate).ToString("yyyy-MM-dd"));
            db.AddInParam("endTime", endTime.ToDateTimeIfNullOrEmpty(endDate).ToString("yyyy-MM-dd"));
            db.AddInParam("dataType", 0);
            db.AddInParam("pageIndex", 1);
            db.AddInParam("pageSize", 10);
            db.AddInParam("pageFilter", "");
            db.AddOutParam("pageTotal", DbType.Int32, 1000);
            var ds = db.GetDataSetByProc("RALDALIN_P_Inf_CashBankDayAccount_CashBanReport");
            var total = db.GetOutParamValue<int>("pageTotal");
            db.ClearParam();
            // With no tables, a CashReprot with all amounts 0 is returned, so the caller can read
            // its fields without a null check.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) { return new CashReprot(); }
            var tbl = ds.Tables[1];
            return tbl.ToEntity<CashReprot>();
        }

        /// <summary>
        /// Holds the totals row of the cash report. GetBusinessReport reads only the receipt and
        /// payment amounts.
        /// </summary>
        private class CashReprot
        {
            //期初余额
            public decimal IniTotal { get; set; }

            //收款金额
            public decimal Debittotal { get; set; }

            //付款金额
            public decimal Lendtotal { get; set; }

            //余额
            public decimal Total { get; set; }
        }

        /// <summary>
        /// Sums other income or other costs, depending on CMode: GetBusinessReport passes 1 for
        /// income and 2 for costs. Missing or unparsable dates fall back to the current calendar
        /// year, the PageTotal output is read, and the parameters are cleared before returning.
        /// </summary>
        private OtherInOut _GetOtherInOut(IDataBase db, string startTime, string endTime, int CMode)
        {
            var now = System.DateTime.Now;
            var startDate = new DateTime(now.Year, 1, 1);
            var endDate = new DateTime(now.Year, 12, 31);

            db.AddInParam("BeginDate", startTime.ToDateTimeIfNullOrEmpty(startDate).ToString("yyyy-MM-dd"));
            db.AddInParam("EndDate", endTime.ToDateTimeIfNullOrEmpty(endDate).ToString("yyyy-MM-dd"));
            db.AddInParam("CMode", CMode);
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
            var ds = db.GetDataSetByProc("P_XIWA_OtherInOutDetail");
            var total = db.GetOutParamValue<int>("PageTotal");
            db.ClearParam();
            // With no tables, an OtherInOut with all values 0 is returned, so total is 0.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) { return new OtherInOut(); }
            var tbl = ds.Tables[1];
            return tbl.ToEntity<OtherInOut>();
        }

        /// <summary>
        /// Holds the summary row of the other-income-or-costs procedure. Only total is read by the
        /// callers.
        /// </summary>
        private class OtherInOut
        {
            public decimal total { get; set; }
            public decimal taxtotal { get; set; }
            public decimal tax_total { get; set; }
        }

        /// <summary>获取员工业绩(退回的金额)</summary>
        private EmployeeYJ _GetEmployeeYJ(IDataBase db, string startTime, string endTime, string etypeId)
        {
            // Runs the full performance query on every call. A blank etypeId returns the overall
            // total row. Otherwise it returns the list row whose ETypeID matches exactly, or null
            // when there is no match or no list.
            var r = _GetEmployeeYJTotal(db, startTime, endTime);
            if (string.IsNullOrWhiteSpace(etypeId)) { return r.Total; }
            return r.List?.Find(i => i.ETypeID == etypeId);
        }

        /// <summary>获取员工业绩</summary>
        private EmployeeYJTotal _GetEmployeeYJTotal(IDataBase db, string startTime, string endTime)
        {
            // Returns the per-employee rows and the overall total row of the performance
            // procedure. It asks for page 0 with size 1000, so the per-employee list holds only
            // the rows returned for that page. When no tables come back, both List and Total stay
            // null.
            var result = new EmployeeYJTotal();
            var now = System.DateTime.Now;
            var startDate = new DateTime(now.Year, 1, 1);
            var endDate = new DateTime(now.Year, 12, 31);

            db.AddInParam("LMode", 0);
            db.AddInParam("szBeginDate", startTime.ToDateTimeIfNullOrEmpty(startDate).ToString("yyyy-MM-dd"));
            db.AddInParam("szEndDate", endTime.ToDateTimeIfNullOrEmpty(endDate).ToString("yyyy-MM-dd"));
            db.AddInParam("szEtypeId", "00000");
            db.AddInParam("szDtypeId", "00000");
            db.AddInParam("szBtypeId", "00000");
            db.AddInParam("szJSBtypeId", "00000");
            db.AddInParam("szParId", "00000");
            db.AddInParam("cMode", "L");
            db.AddInParam("OperatorID", "00001");
            db.AddInParam("IsPaging", 1);
            db.AddInParam("PageSize", 1000);
            db.AddInParam("PageIndex", 0);
            db.AddInParam("PageFilter", "");
            db.AddOutParam("PageTotal", DbType.Int32, 1000);
            var ds = db.GetDataSetByProc("P_XIWA_EmployeeYJ");
            var total = db.GetOutParamValue<int>("PageTotal");
            db.ClearParam();
            // The parameters were already cleared above, so an early return here leaves nothing
            // pending on db.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) { return result; }
            result.List = ds.Tables[0].ToEntitiyList<EmployeeYJ>();
            result.Total = ds.Tables[1].ToEntity<EmployeeYJ>();
            return result;
        }

        /// <summary>
        /// Holds one performance row: an employee id and the gathered amount that callers report as
        /// money returned.
        /// </summary>
        private class EmployeeYJ
        {
            public string ETypeID { get; set; }
            public decimal gathertotal { get; set; }
        }

        /// <summary>
        /// Pairs the overall total row with the per-employee rows from the same procedure call.
        /// </summary>
        private class EmployeeYJTotal
        {
            public EmployeeYJ Total { get; set; } 
            public List<EmployeeYJ> List { get; set; } 
        }
        /// <summary>
        /// Holds one bill row. GetBusinessReport uses only Total and the number of rows.
        /// </summary>
        private class OrderInfo
        {
            public string Number { get; set; }
            public int VchCode { get; set; }
            public int VchType { get; set; }
            public decimal Total { get; set; }
        }

        /// <summary>
        /// Reads four account balances from a current-month balance sheet without zero rows. When
        /// no data comes back, an empty result object is returned instead of null. Each balance
        /// that is not found is 0.
        /// </summary>
        public override ReportGetImportantAssetResult GetImportantAsset(IDataBase db, Model.RaldalinConfig cfg)
        {
            var result = new ReportGetImportantAssetResult();
            var data = this._GetBalanceSheet(db, cfg, 0, 0);
            if (data == null || !data.Any()) { return result; }

            result.moneyBalance = data.Find(i => i.atypeId == "0000100001")?.total ?? 0;
            result.stockBalance = data.Find(i => i.atypeId == "0000100405")?.total ?? 0;
            result.customerOwe = data.Find(i => i.atypeId == "0000100122")?.total ?? 0;
            result.supplierOwe = data.Find(i => i.atypeId == "0000200202")?.total ?? 0;
            return result;
        }

        /// <summary>
        /// Reads the two cash accounts from the same current-month balance sheet. Codes that are
        /// not found give 0, and empty data gives an empty result object.
        /// </summary>
        public override ReportGetMoneyDistributionResult GetMoneyDistribution(IDataBase db, Model.RaldalinConfig cfg)
        {
            var result = new ReportGetMoneyDistributionResult();

            var data = this._GetBalanceSheet(db, cfg, 0, 0);
            if (data == null || !data.Any()) { return result; }

            result.stockCach = data.Find(i => i.atypeId == "0000100001")?.total ?? 0;
            result.bankDeposit = data.Find(i => i.atypeId == "0000100002")?.total ?? 0;
            return result;
        }


        /// <summary>
        /// Returns a paged sales summary for one employee chosen by ec id or ec number, or for all
        /// employees when neither is given. It adds the quantity and amount grand totals from a
        /// third table.
        /// </summary>
        public override ReportGetEmployeeSaleSummaryResult<ReportGetEmployeeSaleSummary> GetEmployeeSaleSummary(IDataBase db, Model.RaldalinConfig cfg, ReportGetEmployeeSaleSummaryParam param)
        {
            var erpEmpInfo = new Config().GetEmployeeForReport(db,cfg.shopID, null, null, param.ecEmpId, param.ecEmpNo);

            // && binds tighter than ||, so the lookup must succeed when the ec id is given and
            // nonzero, or when an ec number is given.
            if (!string.IsNullOrWhiteSpace(param.ecEmpId) && param.ecEmpId.ToInt32IfNullOrEmpty(0) != 0 ||
               !string.IsNullOrWhiteSpace(param.ecEmpNo)
            )
            {
                if (erpEmpInfo == null || string.IsNullOrEmpty(erpEmpInfo.EtypeID)) { throw new CustomReportException("未找到对应的职员信息，或者没有对应关系"); }
            }

            // Without a resolved employee, "%" is sent as the employee id instead of null or an
            // empty string.
            db.AddInParam("erpEtypeId", erpEmpInfo?.EtypeID ?? "%");
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);

            db.AddInParam("startTime", param.startTime);
            db.AddInParam("endTime", param.endTime);
            var ds = db.GetDataSetByProc("Raldalin_Report_GetEmployeeSaleSummary");

            // Only zero tables is rejected. The count table and the totals table are read by index
            // below.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) { return null; }

            var result = new ReportGetEmployeeSaleSummaryResult<ReportGetEmployeeSaleSummary>();
            result.pageIndex = param.pageIndex;
            result.pageSize = param.pageSize;
            result.list = ds.Tables[0].ToEntitiyList<ReportGetEmployeeSaleSummary>();
            result.total = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);

            // The grand totals come from the single row of the third table and fall back to 0 when
            // they are null.
            result.qtyFactSum = ds.Tables[2].Rows[0]["qtyFactSum"].ToDecimalIfNull(0);
            result.totalFactSum = ds.Tables[2].Rows[0]["totalFactSum"].ToDecimalIfNull(0);
            result.taxTotalFactSum = ds.Tables[2].Rows[0]["taxTotalFactSum"].ToDecimalIfNull(0);

            result.pageCount = pageHelper.getPageCount(result.total, result.pageSize);
            return result;
        }
    }


}

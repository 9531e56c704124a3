/*
 * Base class for report queries, where each report method throws NotImplementedException by
 * default. A version subclass overrides only the reports it supports. Two protected helpers turn
 * customer identifiers into ERP Btype IDs through CustomerMemberRouter so that those overrides can
 * filter by customer. GetErpBtypeId handles one customer and stops at the first usable input.
 * GetErpBtypeIdList handles lists and returns either a SQL-ready list or a plain comma-separated
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.LANMENEX.Report;
using ReportGetEmpSalesPerformanceResult = RALDALIN.Client.Model.LANMENEX.Report.ReportGetEmpSalesPerformanceResult;


namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    /// <summary>
    /// 报表模块接口
    /// </summary>
    /// <remarks>
    /// <example>
    /// 新的版本只是继承该接口进行取值的自定义 
    /// </example>
    /// </remarks>
    public abstract class IReport
    {
        /// <summary>
        /// Inputs are tried in a fixed order: ERP id, then EC id, then ERP code, then EC code. Only
        /// the first usable input is looked up, even if that lookup finds nothing. Example:
        /// erpCustomerId "0" with ecCustomerId "15" skips the ERP id because it converts to 0 and
        /// looks up EC user 15; if no relation is found the result is "" and the codes are never
        /// tried.
        /// </summary>
        protected string GetErpBtypeId(IDataBase db, RaldalinConfig cfg, string erpCustomerId, string erpCustomerNo, string ecCustomerId, string ecCustomerNo = "")
        {
            // An empty string is returned when no identifier at all is given.
            if ((string.IsNullOrEmpty(erpCustomerId)) && (string.IsNullOrEmpty(erpCustomerNo)) && (string.IsNullOrEmpty(ecCustomerId)) && (string.IsNullOrEmpty(ecCustomerNo)))
            {
                return "";


            }
            // A nonzero ERP id is returned as it is, with no lookup to confirm it exists.
            if ((!string.IsNullOrEmpty(erpCustomerId)) && (erpCustomerId.ToInt32IfNullOrEmpty(0) != 0))
            {

                return erpCustomerId;
            }

            if ((!string.IsNullOrEmpty(ecCustomerId)) && (ecCustomerId.ToInt32IfNullOrEmpty(0) != 0))
            {
                // A missing relation turns into "" rather than null, so callers always get a
                // string back.
                return CustomerMemberRouter.GetErpBtypeByEcShopUserId(db, cfg, ecCustomerId)?.BtypeID ?? "";
            }

            if ((!string.IsNullOrEmpty(erpCustomerNo)))
            {
                // The ERP customer code goes through the same code lookup that the EC code uses
                // below.
                return CustomerMemberRouter.GetErpBtypeByEcShopUserCode(db, cfg, erpCustomerNo)?.BtypeID ?? "";
            }

            if ((!string.IsNullOrEmpty(ecCustomerNo)))
            {
                // This is reached only when both ids are empty or convert to 0 and the ERP code is
                // empty.
                return CustomerMemberRouter.GetErpBtypeByEcShopUserCode(db, cfg, ecCustomerNo)?.BtypeID ?? "";
            }


            // Reached when the ids are present but convert to 0 and both codes are empty.
            return "";
        }

        /// <summary>
        /// 传入ERP的客户 返回查询参数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpCustomerIds"></param>
        /// <param name="erpCustomerNos"></param>
        /// <param name="ecCustomerIds"></param>
        /// <param name="ecCustomerNos"></param>
        /// <param name="isReturnSqlString">true=返回sql  false=返回codeId字符串(目的适配 url 类似 563391411,563391412...)</param>
        /// <returns>如果查询不到 返回-9990000999的erpId</returns>
        protected string GetErpBtypeIdList(IDataBase db, RaldalinConfig cfg, string erpCustomerIds, string erpCustomerNos, string ecCustomerIds, string ecCustomerNos = "", bool isReturnSqlString = true)
        {
            // Sentinel returned when a lookup finds nothing. It is already in single quotes and is
            // returned the same way whatever isReturnSqlString says.
            string nullRet = "'-9990000999'";
            // With no filter at all the result is "", which callers can tell apart from the
            // sentinel.
            if ((string.IsNullOrEmpty(erpCustomerIds)) && (string.IsNullOrEmpty(erpCustomerNos)) && (string.IsNullOrEmpty(ecCustomerIds)) && (string.IsNullOrEmpty(ecCustomerNos)))
            {
                return "";
            }

            // ERP ids are returned raw, without the SQL or comma formatting applied at the end.
            if ((!string.IsNullOrEmpty(erpCustomerIds)))
            {
                return erpCustomerIds;
            }

            // At least one of the three remaining inputs is non-empty here, so each path either
            // sets ids or returns the sentinel before ids is used.
            IEnumerable<string> ids = null;

            // Unlike GetErpBtypeId, a successful lookup does not return early. Each later
            // non-empty input replaces ids, so ecCustomerNos wins over erpCustomerNos, which wins
            // over ecCustomerIds. Any one lookup that finds nothing returns the sentinel at once,
            // even if an earlier one succeeded.
            if ((!string.IsNullOrEmpty(ecCustomerIds)))
            {
                List<BtypeRelations> btypeRelations = CustomerMemberRouter.GetErpBtypeByEcShopUserIds(db, cfg, ecCustomerIds);
                if ((btypeRelations == null) || (btypeRelations.Count == 0))
                {
                    return nullRet;
                }

                // The Select runs lazily; it is read only when the join at the end formats ids.
                ids = btypeRelations.Select(i => i.BtypeID);

            }
            if ((!string.IsNullOrEmpty(erpCustomerNos)))
            {
                // ERP and EC codes share the same router method, so only their position in the
                // override order tells them apart.
                List<BtypeInfo> btypeRelations = CustomerMemberRouter.GetErpBtypeByEcShopUserCodes(db, cfg, erpCustomerNos);
                if ((btypeRelations == null) || (btypeRelations.Count == 0))
                {
                    return nullRet;
                }

                ids = btypeRelations.Select(i => i.BtypeID);
            }

            if ((!string.IsNullOrEmpty(ecCustomerNos)))
            {
                List<BtypeInfo> btypeRelations = CustomerMemberRouter.GetErpBtypeByEcShopUserCodes(db, cfg, ecCustomerNos);
                if ((btypeRelations == null) || (btypeRelations.Count == 0))
                {
                    return nullRet;
                }

                ids = btypeRelations.Select(i => i.BtypeID);
            }

            // When false, IDs 563391411 and 563391412 become "563391411,563391412" for use in a
            // URL; when true, ToJoinSqlString formats the same IDs for SQL.
            if (isReturnSqlString)
            {
                return ids.ToJoinSqlString();
            }
            return ids.ToJoinString(',');


        }
        //获取客户分析
        public virtual ReportGetBtypeAnalysisResult GetBtypeAnalysis(IDataBase db, RaldalinConfig cfg, ReportGetBtypeAnalysisParam param)
        {
            // Each report method from here down throws "本版本不支持" until a version subclass overrides
            // it, so a caller on an unsupported version gets an exception, not an empty report.
            throw new NotImplementedException("本版本不支持");
        }
        //获取商品销售分析
        public virtual ReportGetProductAnalysisPageResult GetProductAnalysis(IDataBase db, RaldalinConfig cfg, ReportGetProductAnalysisParam param)
        {
            throw new NotImplementedException("本版本不支持");
        }
        //获取商品类别销售分析
        public virtual ApiPageResult<ReportGetProductCategoryAnalysisResult> GetProductCategoryAnalysis(IDataBase db, RaldalinConfig cfg, ReportGetProductCategoryAnalysisParam param)
        {
            throw new NotImplementedException("本版本不支持");
        }
        //获取员工提成
        public virtual ApiPageResult<ReportGetEmpBrokerageResult> GetEmpBrokerageList(IDataBase db, RaldalinConfig cfg, ReportGetEmpBrokerageParam param)
        {
            throw new NotImplementedException("本版本不支持");
        }
        //获取员工提成明细
        public virtual ApiPageResult<ReportGetEmpBrokerageDetailResult> GetEmpBrokerageDetail(IDataBase db, RaldalinConfig cfg, ReportGetEmpBrokerageParam param)
        {
            // Brokerage detail takes the same parameter type as the brokerage list, so an override
            // receives the same filter fields for both.
            throw new NotImplementedException("本版本不支持");
        }

        /// <summary>
        /// [北京销售人部门业绩汇总]
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual ReportGetEmpSalesPerformanceListPageResult GetEmpSalesPerformanceList(IDataBase db, RaldalinConfig cfg, ReportGetEmpSalesPerformanceListParam param)
        {
            throw new NotImplementedException("本版本不支持");
        }

        /// <summary>
        /// 获得员工销售业绩 
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual ReportGetEmpSalesPerformanceResult GetEmpSalesPerformance(IDataBase db, RaldalinConfig cfg, ReportGetEmpSalesPerformanceParam param)
        {
            // The return type refers to the Report namespace class through the alias in the using
            // list, not to any other class with the same name.
            throw new NotImplementedException("本版本不支持");
        }

        //快速查客户业务信息(理想状态)
        public virtual ReportGetCustomerBizInfoListPageResult GetCustomerBizInfoList(IDataBase db, RaldalinConfig cfg, ReportGetCustomerBizInfoListParam param)
        {
            // The customer business reports below each take their own parameter type; overrides
            // can use GetErpBtypeId or GetErpBtypeIdList to turn customer filters into ERP IDs.
            throw new NotImplementedException("本版本不支持");
        }

        //客户异常业务信息统计(理想状态)
        public virtual ReportGetCustomerBizWarningResult GetCustomerBizWarning(IDataBase db, RaldalinConfig cfg, ReportGetCustomerBizWarningParam param)
        {
            throw new NotImplementedException("本版本不支持");
        }

        //客户异常业务信息统计-订单未结案(理想状态)
        public virtual ApiPageResult<ReportGetCustomerBizWarningOrderListResult> GetCustomerBizWarningOrderList(IDataBase db, RaldalinConfig cfg, ReportGetCustomerBizWarningOrderListParam param)
        {
            throw new NotImplementedException("本版本不支持");
        }

        //客户异常业务信息统计-应收未结清(理想状态)
        public virtual ApiPageResult<ReportGetCustomerBizWarningPayListResult> GetCustomerBizWarningPayList(IDataBase db, RaldalinConfig cfg, ReportGetCustomerBizWarningPayListParam param)
        {
            throw new NotImplementedException("本版本不支持");
        }
        //销售员跟进客户情况(理想状态)
        public virtual ReportGetBtypeAnalysisByEmpResult GetBtypeAnalysisByEmp(IDataBase db, RaldalinConfig cfg, ReportGetBtypeAnalysisByEmpParam param)
        {
            throw new NotImplementedException("本版本不支持");
        }

        //客户对比(理想状态)
        public virtual ReportGetBtypeRelationshipByEmpResult GetBtypeRelationshipByEmp(IDataBase db, RaldalinConfig cfg, ReportGetBtypeRelationshipByEmpParam param)
        {
            throw new NotImplementedException("本版本不支持");
        }

        //销售总结(理想状态)
        public virtual ApiPageResult<ReportGetEmpSaleResultListResult> GetEmpSaleResultList(IDataBase db, RaldalinConfig cfg, ReportGetEmpSaleResultList param)
        {
            throw new NotImplementedException("本版本不支持");
        }

        /// <summary>
        /// 经营情况
        /// </summary>
        public virtual ReportGetBusinessStatusResult GetBusinessStatus(IDataBase db, RaldalinConfig cfg, ReportGetBusinessStatus param)
        {
            // The financial statements below are also unsupported by default; balance sheet and
            // income statement return plain lists, while the others return a single result object.
            throw new NotImplementedException("本版本不支持");
        }

        /// <summary>
        /// 资产分布
        /// </summary>
        public virtual ReportGetAssetDistributionResult GetAssetDistribution(IDataBase db, RaldalinConfig cfg, ReportGetAssetDistribution param)
        {
            throw new NotImplementedException("本版本不支持");
        }

        /// <summary>
        /// 资产负债
        /// </summary>
        public virtual List<ReportGetBalanceSheetResult> GetBalanceSheet(IDataBase db, RaldalinConfig cfg, ReportGetBalanceSheet param)
        {
            throw new NotImplementedException("本版本不支持");
        }

        /// <summary>
        /// 损益表
        /// </summary>
        public virtual List<ReportGetIncomeStatementResult> GetIncomeStatement(IDataBase db, RaldalinConfig cfg, ReportGetIncomeStatement param)
        {
            throw new NotImplementedException("本版本不支持");
        }

        /// <summary>
        /// 经营报表
        /// </summary>
        public virtual ReportGetBusinessReportResult GetBusinessReport(IDataBase db, RaldalinConfig cfg, ReportGetBusinessReport param)
        {
            throw new NotImplementedException("本版本不支持");
        }

        //重要资产(理想状态)
        public virtual ReportGetImportantAssetResult GetImportantAsset(IDataBase db, RaldalinConfig cfg)
        {
            // GetImportantAsset and GetMoneyDistribution take no parameter object, so an override
            // has only db and cfg to work with.
            throw new NotImplementedException("本版本不支持");
        }

        //资金分布(理想状态)
        public virtual ReportGetMoneyDistributionResult GetMoneyDistribution(IDataBase db, RaldalinConfig cfg)
        {
            throw new NotImplementedException("本版本不支持");
        }

        //销售业绩统计[右侧统计] 
        public virtual ReportGetEmployeeSaleSummaryResult<ReportGetEmployeeSaleSummary> GetEmployeeSaleSummary(IDataBase db, RaldalinConfig cfg, ReportGetEmployeeSaleSummaryParam param)
        {
            // The result is generic over ReportGetEmployeeSaleSummary, so an override must build
            // that wrapper type.
            throw new NotImplementedException("本版本不支持");
        }

        /// <summary>
        ///  获取客户活跃度情况
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual ReportGetBTypeActiveInfoResult GetBTypeActiveInfo(IDataBase db, RaldalinConfig cfg, ReportGetBTypeActiveInfoParam param)
        {

            throw new NotImplementedException("本版本不支持");
        }

        /// <summary>
        /// 数据图表(商品)
        /// </summary>
        public virtual ReportGetBigDataProductInfoResult GetBigDataProductInfo(IDataBase db, RaldalinConfig cfg, ReportGetBigDataProductInfoParam param)
        {

            throw new NotImplementedException("本版本不支持");
        }

        /// <summary>
        /// 数据图表(销售开票金额)
        /// </summary>
        public virtual ReportGetBigDataBillMoneyResult GetBigDataBillMoneyDistribution(IDataBase db, RaldalinConfig cfg, ReportGetBigDataBase param)
        {
            // The bill-money and top-five quantity charts share the ReportGetBigDataBase parameter
            // type, so both get the same base filter fields.
            throw new NotImplementedException("本版本不支持");
        }

        /// <summary>
        /// 数据图表(TOP5销售数量)
        /// </summary>
        public virtual ReportGetBigDatabillQtyResult GetBigDatabillQtyDistribution(IDataBase db, RaldalinConfig cfg, ReportGetBigDataBase param)
        {

            throw new NotImplementedException("本版本不支持");
        }

        /// <summary>
        /// 数据图表(呆滞)
        /// </summary>
        public virtual ApiPageResult<ReportGetBigDataUnsaleProduct> GetBigDataUnsaleProductList(IDataBase db, RaldalinConfig cfg, ReportGetBigDataUnsaleProductParam param)
        {

            // The unsold-product chart is paged through ApiPageResult, unlike the other chart
            // methods, which return single result objects.
            throw new NotImplementedException("本版本不支持");
        }
        #region private
        #endregion

    }

}

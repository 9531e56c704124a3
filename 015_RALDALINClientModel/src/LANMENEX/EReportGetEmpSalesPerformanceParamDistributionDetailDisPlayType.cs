namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 店员业绩-销售明细展示方式 (ReportGetEmpSalesPerformanceParam.distributionDetailDisPlayType, 1..2)
    /// </summary>
    public enum EReportGetEmpSalesPerformanceParamDistributionDetailDisPlayType
    {
        /// <summary>
        /// 按日序列 (the default the adapters put in for a value outside 1..2)
        /// </summary>
        daySeries = 1
    }
}

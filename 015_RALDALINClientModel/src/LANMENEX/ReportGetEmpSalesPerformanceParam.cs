namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 业务员销售完成情况参数对象
    /// </summary>
    public class ReportGetEmpSalesPerformanceParam
    {
        /// <summary>
        /// ERP 业务员Id 多个，隔开
        /// </summary>
        public string erpEmpId { get; set; }

        /// <summary>
        /// ERP 业务员编号 多个，隔开
        /// </summary>
        public string erpEmpNo { get; set; }

        /// <summary>
        /// 分销版员工id  
        /// </summary>
        public string ecEmpId { get; set; }

        /// <summary>
        /// 分销版员工编号  
        /// </summary>
        public string ecEmpNo { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public string startTime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public string endTime { get; set; }

        /// <summary>
        /// 销售明细展示方式 0 全部 1 线上单 2线下单
        /// </summary>
        public int distributionDetailDisPlayType { get; set; }
    }
}

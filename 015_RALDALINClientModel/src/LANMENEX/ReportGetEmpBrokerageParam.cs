namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// Commission query filter. Paging fields are declared directly here instead of being
    /// inherited.
    /// </summary>
    public class ReportGetEmpBrokerageParam
    {
        /// <summary>
        /// erp业务员ID
        /// </summary>
        public string erpEmpId { get; set; }

        /// <summary>
        /// erp业务员编号
        /// </summary>
        public string erpEmpNo { get; set; }

        /// <summary>
        /// EC 员工ID
        /// </summary>
        public string ecEmpId { get; set; }

        /// <summary>
        /// EC 员工编号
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
        /// pageIndex and pageSize are sent as given, with no defaults or bounds applied here.
        /// </summary>
        public int pageIndex { get; set; }
        public int pageSize { get; set; }
    }
}

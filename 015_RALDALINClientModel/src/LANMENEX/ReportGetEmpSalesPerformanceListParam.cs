namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 业务员销售完成情况列表参数对象
    /// </summary>
    public class ReportGetEmpSalesPerformanceListParam : BasePageRequest
    {
        /// <summary>
        /// erp业务员ID集合
        /// </summary>
        public string erpEmpIds { get; set; }

        /// <summary>
        /// erp业务员编号集合
        /// </summary>
        public string erpEmpNos { get; set; }

        /// <summary>
        /// EC 员工Id
        /// </summary>
        public string ecEmpIds { get; set; }

        /// <summary>
        /// EC 员工名下客户Id
        /// </summary>
        public string ecCusIds { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public string startTime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public string endTime { get; set; }

        /// <summary>
        /// 销售单类型
        /// </summary>
        public string billType { get; set; }
        /// <summary>
        /// 排序方式
        /// sortNum:按业务员工号排序 byAmount:按业务单金额排序
        /// </summary>
        public string sortType { get; set; }
        /// <summary>
        /// 排除退单 1是 0否
        /// </summary>
        public int exceptReturnMoney { get; set; }

        /// <summary>
        /// 隐藏销售额为零的员工
        /// </summary>
        public int isHideZero { get; set; }

    }
}

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 往来单位业务相关 查询条件
    /// </summary>
    public class ReportGetBtypeRelationshipByEmpParam
    {
        /// <summary>
        /// 业务员
        /// </summary>
        public string erpEmpId { get; set; }

        /// <summary>
        /// 业务员编号
        /// </summary>
        public string erpEmpNo { get; set; }

        /// <summary>
        /// EC 员工ID
        /// </summary>
        public string ecEmpId { get; set; }

        /// <summary>
        /// 分销版员工名下客户id
        /// </summary>
        public string ecCusIds { get; set; }

        /// <summary>
        /// 开始日期
        /// </summary>
        public string startTime { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public string endTime { get; set; }

        /// <summary>
        /// 统计方式(day月，month年)
        /// </summary>
        public string dateType { get; set; }
    }
}

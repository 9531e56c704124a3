namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 客户营业情况统计参数对象
    /// </summary>
    public class ReportGetCustomerBizInfoListParam : BasePageRequest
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
        /// EC 员工Id
        /// </summary>
        public string ecEmpId { get; set; }

        /// <summary>
        /// EC 员工编号
        /// </summary>
        public string ecEmpNo { get; set; }

        /// <summary>
        /// ERP客户Id 多个，隔开
        /// </summary>
        public string erpCusIds { get; set; }

        /// <summary>
        /// ERP客户编号 多个，隔开
        /// </summary>
        public string erpCusNos { get; set; }

        /// <summary>
        /// EC 分销版客户ID 多个，隔开
        /// </summary>
        public string ecCusIds { get; set; }

        /// <summary>
        /// EC 分销版客户编号 多个，隔开
        /// </summary>
        public string ecCusNos { get; set; }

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
        /// sortNum:客户顺序 byAmount:按订单金额排序
        /// </summary>
        public string sortType { get; set; }
        /// <summary>
        /// 排除退单 1是 0否
        /// </summary>
        public int exceptReturnMoney { get; set; }

        /// <summary>
        /// 按电商客户Id排序  1电商客户Id排序
        /// </summary>
        public int byEcCusIdsSort { get; set; }

        /// <summary>
        /// 隐藏统计数据为0的客户
        /// </summary>
        public int isHideZero { get; set; }
    }
}

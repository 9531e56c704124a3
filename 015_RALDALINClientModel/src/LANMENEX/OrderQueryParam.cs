namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// Order list filter. The erp, EC and number variants of customer and employee are separate
    /// fields, and nothing here combines them.
    /// </summary>
    public class OrderQueryParam
    {
        /// <summary>
        /// 客户erp Id
        /// </summary>
        public string erpCustomerId { get; set; }

        /// <summary>
        /// 客户erp 编号
        /// </summary>
        public string erpCustomerNo { get; set; }

        /// <summary>
        /// 客户EC Id
        /// </summary>
        public string ecCustomerId { get; set; }

        /// <summary>
        /// 业务员erp Id
        /// </summary>
        public string erpEmployeeId { get; set; }

        /// <summary>
        /// 业务员erp 编号
        /// </summary>
        public string erpEmployeeNo { get; set; }

        /// <summary>
        /// 业务员EC Id
        /// </summary>
        public string ecEmployeeId { get; set; }

        /// <summary>
        /// 线下单号
        /// </summary>
        public string erpBillNo { get; set; }

        /// <summary>
        /// 线下单号查询方式
        /// </summary>
        public int erpBillNoSearchType { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public string startDate { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public string endDate { get; set; }

        /// <summary>
        /// 是否仅查询草稿单
        /// </summary>
        public string isDraft { get; set; }

        /// <summary>
        /// Integer filter matching OrderPageResult.RedWord. It defaults to 0 when not set.
        /// </summary>
        public int RedWord { get; set; }

        public string shopId { get; set; }

        /// <summary>
        /// Page index sent as given. No base or range is enforced here.
        /// </summary>
        public int pageIndex { get; set; }

        /// <summary>
        /// Page size sent as given. A value of 0 is not replaced with a default here.
        /// </summary>
        public int pageSize { get; set; }
    }
}

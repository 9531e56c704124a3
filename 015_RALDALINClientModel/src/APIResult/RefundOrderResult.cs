using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// One page of refund orders, with int paging counters.
    /// </summary>
    public class RefundOrderResult
    {
        /// <summary>
        /// 记录总数
        /// </summary>
        public int total { get; set; }
        /// <summary>
        /// 每页记录数
        /// </summary>
        public int pageSize { get; set; }
        /// <summary>
        /// 总页数
        /// </summary>
        public int pageCount { get; set; }
        /// <summary>
        /// 当前页
        /// </summary>
        public int currentPage { get; set; }
        /// <summary>
        /// 销售退单列表
        /// </summary>
        public List<RefundOrderIndex> refundOrderList { get; set; }
    }

    /// <summary>
    /// 销售退单列表
    /// </summary>
    public class RefundOrderIndex
    {
        /// <summary>
        /// 退款单ID
        /// </summary>
        public string refundOrderID { get; set; }
        /// <summary>
        /// 订单ID
        /// </summary>
        public string orderID { get; set; }
        /// <summary>
        /// 派单运营机构所属类型（0-总部 1-门店）
        /// </summary>
        public string ownerType { get; set; }
        /// <summary>
        /// 派单运营机构ID
        /// </summary>
        public string ownerID { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public string userID { get; set; }
        /// <summary>
        /// 客户编码
        /// </summary>
        public string userCode { get; set; }
        /// <summary>
        /// 客户昵称
        /// </summary>
        public string userName { get; set; }
        /// <summary>
        /// 审核人
        /// </summary>
        public string examinant { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string createTime { get; set; }
        /// <summary>
        /// 审核时间
        /// </summary>
        public string examineTime { get; set; }
        /// <summary>
        /// 退款金额
        /// </summary>
        public string refundFee { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string refundOrderStatus { get; set; }
        /// <summary>
        /// 摘要
        /// </summary>
        public string description { get; set; }
    }
}

using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 结算API返回对象
    /// </summary>
    public class PaymentListResult
    {
        /// <summary>
        /// 总数量
        /// </summary>
        public int total { get; set; }
        /// <summary>
        /// 当前页
        /// </summary>
        public int currentPage { get; set; }
        /// <summary>
        /// 每页大小
        /// </summary>
        public int pageSize { get; set; }
        /// <summary>
        /// 总页数
        /// </summary>
        public int pageCount { get; set; }
        /// <summary>
        /// 结算单实体
        /// </summary>
        public List<PaymentsListItemResult> pays { get; set; }
    }

    /// <summary>
    /// 结算API返回对象结算单实体
    /// </summary>
    public class PaymentsListItemResult
    {
        /// <summary>
        /// 结算单标识
        /// </summary>
        public string payId { get; set; }
        /// <summary>
        /// 单据号
        /// </summary>
        public string payNo { get; set; }
        /// <summary>
        /// 收款单位标识
        /// </summary>
        public string userID { get; set; }
        /// <summary>
        /// 收款单位编号
        /// </summary>
        public string userCode { get; set; }
        /// <summary>
        /// 收款单位名称
        /// </summary>
        public string userName { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string createTime { get; set; }
        /// <summary>
        /// 修改时间
        /// </summary>
        public string modifyTime { get; set; }
        /// <summary>
        /// 收款时间
        /// </summary>
        public string payTime { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public string money { get; set; }
        /// <summary>
        /// 状态，BillEndStatus之一
        /// </summary>
        public string payStatus { get; set; }
        /// <summary>
        /// 收付款方式，PayEnum之一
        /// </summary>
        public string payMent { get; set; }
        /// <summary>
        /// 支付管理表主键标识
        /// </summary>
        public string payMannerID { get; set; }
        /// <summary>
        /// 收付款方式名称
        /// </summary>
		public string payName { get; set; }
        /// <summary>
        /// 外部回调单据号
        /// </summary>
		public string payCallbackNumber { get; set; }
        /// <summary>
        /// 业务类别名称
        /// </summary>
		public string bizTypeName { get; set; }
        /// <summary>
        /// 业务类别，BizType之一
        /// </summary>
		public string bizType { get; set; }
        /// <summary>
        /// 关联单据号列表
        /// </summary>
		public List<string> bizNo { get; set; }
        /// <summary>
        /// 卡号
        /// </summary>
        public string cardNo { get; set; }
        /// <summary>
        /// 银行名称
        /// </summary>
        public string bankName { get; set; }
        /// <summary>
        /// 银行账户
        /// </summary>
        public string bankNo { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
		public string remark { get; set; }
    }
}

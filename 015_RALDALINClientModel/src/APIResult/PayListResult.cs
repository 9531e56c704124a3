/*
 * Holds a paged list of sales receipts. PayListResult carries int paging counters and a list of
 * PayListItemResult entries, each describing one payment with its payer, amount, payment manner,
 * business type and card data. Money values are strings, while payTarget and isPass are ints.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    public class PayListResult
    {
        public int total { get; set; }
        public int currentPage { get; set; }
        public int pageSize { get; set; }
        public int pageCount { get; set; }
        public List<PayListItemResult> pays { get; set; }
    }

    /// <summary>
    /// 销售收款单列表
    /// </summary>
    public class PayListItemResult
    {
        public string payId { get; set; }

        public string payNo { get; set; }

        public string userID { get; set; }

        public string userCode { get; set; }

        public string userName { get; set; }

        public string createTime { get; set; }

        public string modifyTime { get; set; }

        public string payTime { get; set; }

        public string money { get; set; }

        public string payStatus { get; set; }

        public string payMent { get; set; }

        public string payMannerID { get; set; }

        public string payName { get; set; }

        public string payCallbackNumber { get; set; }

        public string bizTypeName { get; set; }

        public string bizType { get; set; }

        /// <summary>
        /// payTarget and isPass are ints while payStatus and bizType are strings; the allowed
        /// values of all four are not defined in this type.
        /// </summary>
        public int payTarget { get; set; }

        /// <summary>
        /// A list, so one receipt can carry several business numbers; null when not assigned.
        /// </summary>
        public List<string> bizNo { get; set; }

        public string cardId { get; set; }

        public string cardNo { get; set; }

        public string cardMoney { get; set; }

        public int isPass { get; set; }

        public string remark { get; set; }

        /// <summary>
        /// 支付渠道  例如微信
        /// </summary>
        public string bankName { get; set; }

        /// <summary>
        /// 支付渠道编号
        /// </summary>
        public string bankNo { get; set; }

        /// <summary>
        /// 业务员ID
        /// </summary>
        public string ClerkId { get; set; }

        /// <summary>
        /// 收银机构ID
        /// </summary>
        public string DepotId { get; set; }
    }
}

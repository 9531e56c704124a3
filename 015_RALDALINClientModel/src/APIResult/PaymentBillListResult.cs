/*
 * Models a payment bill split into detail lines, plus the result type ImportPaymentBillIResult.
 * PaymentBillListItemResult holds the payer, the times and a list of PaymentBilltemResult lines.
 * Each line has its own money, payment manner, business type and bank fields.
 * ImportPaymentBillIResult reports success, a message and an ERP bill id and number.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    public class PaymentBillListItemResult
    {

        public string payId { get; set; }

        public string payNo { get; set; }

        public string userID { get; set; }

        public string userCode { get; set; }

        public string userName { get; set; }

        public string createTime { get; set; }

        public string modifyTime { get; set; }

        /// <summary>
        /// No bill-level amount field exists here, so any bill total must be summed from the parsed
        /// money strings of the details.
        /// </summary>
        public List<PaymentBilltemResult> details { get; set; }
        public int isPass { get; set; }

        public string remark { get; set; }

        /// <summary>
        /// 业务员ID
        /// </summary>
        public string ClerkId { get; set; }

    }

    public class PaymentBilltemResult
    {
        public string money { get; set; }

        public string payMent { get; set; }

        public string payMannerID { get; set; }

        public string payName { get; set; }

        public string payCallbackNumber { get; set; }

        public string bizTypeName { get; set; }

        public string bizType { get; set; }

        /// <summary>
        /// 支付渠道  例如微信
        /// </summary>
        public string bankName { get; set; }

        /// <summary>
        /// 支付渠道编号
        /// </summary>
        public string bankNo { get; set; }

        public string remark { get; set; }
    }
    

    public class ImportPaymentBillIResult
    {
        /// <summary>
        /// A bool here, while erpBillId and erpBillNo are strings that stay null unless assigned.
        /// </summary>
        public bool success { get; set; }

        public string message { get; set; }
        public string erpBillId { get; set; }

        public string erpBillNo { get; set; }
    }

}

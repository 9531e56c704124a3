/*
 * Models a fee bill and the result type ImportUtilityBillIResult. UtilityBillRequest holds the
 * bill header and a list of UtilityBillItem lines. ImportUtilityBillIResult reports success, a
 * message and an ERP bill id and number.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    public class UtilityBillRequest
    {
        public string utilityId { get; set; }

        public string utilityNo { get; set; }

        public string userID { get; set; }

        public string userNo { get; set; }

        public string userName { get; set; }

        public string createTime { get; set; }

        public string modifyTime { get; set; }
        /// <summary>
        /// 费用单的日期 
        /// </summary>
        public string ternTime { get; set; }

        public string utilityType { get; set; }

        public string remark { get; set; }

        public int isPass { get; set; }

        public List<UtilityBillItem> details { get; set; }

        /// <summary>
        /// typeName and payName get fixed default texts when an instance is created and keep them
        /// unless overwritten.
        /// </summary>
        public string typeName { get; set; } = "费用单";

        public string payName { get; set; } = "线下付款";
    }
    public class UtilityBillItem
    {
        public string utilityItemId { get; set; }

        public string utilityTyepeName { get; set; }

        public string remark { get; set; }

        /// <summary>
        /// A decimal, unlike the string amounts in the other result types, so line amounts can be
        /// summed without parsing.
        /// </summary>
        public decimal money { get; set; }
    }

    public class ImportUtilityBillIResult
    {
        public bool success { get; set; }

        public string message { get; set; }
        public string erpBillId { get; set; }

        public string erpBillNo { get; set; }
    }
}

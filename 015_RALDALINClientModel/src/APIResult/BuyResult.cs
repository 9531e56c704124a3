/*
 * Holds a paged set of buy bills in three nested levels. BuyResult carries the paging counters and
 * a list of BuyIndexResult bills, and each bill carries its own list of buyItemResult lines.
 * Almost every bill and line field is a string, money and quantities included, so callers must
 * parse values before doing any arithmetic.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    public class BuyResult
    {
        public int total { get; set; }
        public int pageSize { get; set; }
        public int pageCount { get; set; }
        public int currentPage { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null unless a value is assigned; check for null before
        /// enumerating.
        /// </summary>
        public List<BuyIndexResult> buys { get; set; }
    }

    /// <summary>
    /// One bill in the page. Owner, storage, employee and creator are each held as an id plus
    /// display fields, with no object links between them.
    /// </summary>
    public class BuyIndexResult
    {
        public string buyID { get; set; }

        public string ownerType { get; set; }

        public string ownerID { get; set; }

        public string ownerName { get; set; }

        public string ownerCode { get; set; }

        /// <summary>
        /// 仓库
        /// </summary>
        public string storageID { get; set; }

        public string storageNo { get; set; }

        public string storageName { get; set; }

        public string billDate { get; set; }

        /// <summary>
        /// The money fields from totalMoney to dlyFee are strings with no fixed number format.
        /// Parse them under a chosen culture before summing, since "1,234.50" reads differently
        /// under different cultures.
        /// </summary>
        public string totalMoney { get; set; }

        public string discount { get; set; }

        public string discountMoney { get; set; }

        /// <summary>
        /// ipad 中的数量
        /// </summary>
        public string qty { get; set; }

        public string cutOffMoney { get; set; }

        public string tax { get; set; }

        public string taxedMoney { get; set; }

        public string taxMoney { get; set; }

        public string finalFee { get; set; }

        /// <summary>
        /// 运费
        /// </summary>
        public string dlyFee { get; set; }

        public string createTime { get; set; }

        /// <summary>
        /// employeeID/employeeName and empId/empName are two separate pairs, and nothing here ties
        /// one pair to the other.
        /// </summary>
        public string employeeID { get; set; }

        public string employeeName { get; set; }

        public string empId { get; set; }

        public string empName { get; set; }

        public string createrId { get; set; }

        public string createrName { get; set; }

        public string modifyTime { get; set; }

        public string status { get; set; }

        public string memo { get; set; }

        /// <summary>
        /// The lines of this bill; null when not assigned, like buys.
        /// </summary>
        public List<buyItemResult> buyItems { get; set; }
    }

    /// <summary>
    /// A line carries its own storageID and SKU and product keys beside the parent bill's
    /// storageID, and nothing here checks that they agree.
    /// </summary>
    public class buyItemResult
    {
        public string storageID { get; set; }

        public string buyItemID { get; set; }

        public string skuId { get; set; }

        public string skuNo { get; set; }

        public string skuOwnerID { get; set; }

        public string skuOwnerType { get; set; }

        public string skuName { get; set; }

        /// <summary>
        /// 最大单位
        /// </summary>
        public string skuUnit { get; set; }

        public string baseUnit { get; set; }

        public string productID { get; set; }

        public string productNo { get; set; }

        public string productName { get; set; }

        public string productType { get; set; }

        public string price { get; set; }

        public string qty { get; set; }

        /// <summary>
        /// A second price and quantity pair beside price and qty; neither pair is derived from the
        /// other in this type.
        /// </summary>
        public string maxPrice { get; set; }

        public string maxQty { get; set; }

        public string total { get; set; }

        public string discount { get; set; }

        public string discountPrice { get; set; }

        public string discountTotal { get; set; }

        public string tax { get; set; }

        public string taxedPrice { get; set; }

        public string taxedMoney { get; set; }

        public string taxMoney { get; set; }

        public string remark { get; set; }
    }
}

/*
 * Holds a paged list of bills that move stock between an out warehouse and an in warehouse.
 * MoveBillResult carries int paging counters and a list of MoveBillIndexResult bills, and each
 * bill carries MoveBillDetailResult lines. Both bills and lines repeat the out and in warehouse
 * ids and names. Quantities and prices are strings that callers parse before use.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    public class MoveBillResult
    {
        public int total { get; set; }
        public int pageSize { get; set; }
        public int pageCount { get; set; }
        public int currentPage { get; set; }
        public List<MoveBillIndexResult> moveBillList { get; set; }
    }

    public class MoveBillIndexResult
    {
        public string moveBillID { get; set; }

        public string moveBillNo { get; set; }

        public string moveBillDate { get; set; }

        /// <summary>
        /// 调出仓库
        /// </summary>
        public string outWareHouseID { get; set; }

        public string outWareHouseName { get; set; }

        /// <summary>
        /// 调入仓库
        /// </summary>
        public string inWareHouseID { get; set; }

        public string inWareHouseName { get; set; }

        public string customerID { get; set; }

        public string customerCode { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        public string customerName { get; set; }

        public string customerType { get; set; }

        public string custAddress { get; set; }

        public string remark { get; set; }

        /// <summary>
        /// 状态 2 已审核 1：作废，0：已做废
        /// </summary>
        public string billState { get; set; }

        public string createrId { get; set; }

        public string createrName { get; set; }

        public string createTime { get; set; }

        public string modifyTime { get; set; }

        /// <summary>
        /// The lines of this bill; null when not assigned. itemsQty below is a separate string and
        /// is not counted from this list.
        /// </summary>
        public List<MoveBillDetailResult> moveBillItems { get; set; }

        public string ownerType { get; set; }

        public string ownerID { get; set; }

        public string itemsQty { get; set; }
    }

    /// <summary>
    /// Each line repeats moveBillNo and both warehouses from its bill, and nothing here checks that
    /// they match the parent.
    /// </summary>
    public class MoveBillDetailResult
    {
        public string moveBillItemID { get; set; }

        public string moveBillNo { get; set; }

        public string outWareHouseID { get; set; }

        public string outWareHouseName { get; set; }

        public string inWareHouseID { get; set; }

        public string inWareHouseName { get; set; }

        public string skuID { get; set; }

        public string skuNo { get; set; }

        public string skuName { get; set; }

        public string skuOwnerID { get; set; }

        public string skuOwnerType { get; set; }

        public string productID { get; set; }

        public string productNo { get; set; }

        public string productName { get; set; }

        /// <summary>
        /// 基本单位
        /// </summary>
        public string unit { get; set; }

        public string qty { get; set; }

        public string price { get; set; }

        public string total { get; set; }

        /// <summary>
        /// 辅助单位
        /// </summary>
        public string maxUnit { get; set; }

        /// <summary>
        /// maxQty, maxPrice and maxUnitRate go with maxUnit as a second unit, quantity and price
        /// set. No conversion between unit and maxUnit happens in this type.
        /// </summary>
        public string maxQty { get; set; }

        public string maxPrice { get; set; }

        public string maxUnitRate { get; set; }

        public string remark { get; set; }
    }
}

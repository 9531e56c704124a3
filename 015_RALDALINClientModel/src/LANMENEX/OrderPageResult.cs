/*
 * Describes one order as plain data: an OrderPageResult holds header fields for the customer,
 * employee, department, warehouse, carrier, money totals and delivery address, and its OrderItems
 * list holds the order lines. Nothing is computed here, and every amount and quantity is kept as a
 * string, so callers parse them before any arithmetic.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model.LANMENEX
{
    public class OrderPageResult
    {
        public string OrderId { get; set; }
        public string OrderDate { get; set; }
        public string OrderCode { get; set; }
        public string ErpOrderCode { get; set; }
        public string CustomerId { get; set; }
        public string CustomerNo { get; set; }
        public string CustomerName { get; set; }
        public string EmployeeId { get; set; }
        public string EmployeeNo { get; set; }
        public string EmployeeName { get; set; }
        public string DepartmentId { get; set; }
        public string DepartmentNo { get; set; }
        public string DepartmentName { get; set; }
        public string WarehouseId { get; set; }
        public string WarehouseNo { get; set; }
        public string WarehouseName { get; set; }
        public string Comment { get; set; }
        public string Waybillcode { get; set; }
        public string DlyCorpCode { get; set; }
        public string DlyCorpName { get; set; }
        public string TotalMoney { get; set; }
        public string DlyFee { get; set; }
        public string PmtFee { get; set; }
        public string ItemsMoney { get; set; }
        public string ItemsQty { get; set; }
        public string AddName { get; set; }
        public string AddProvince { get; set; }
        public string AddCity { get; set; }
        public string AddDistrict { get; set; }
        public string AddAddr { get; set; }
        /// <summary>
        /// RedWord is the only int on the header, and OrderQueryParam has a RedWord field of the
        /// same name and type.
        /// </summary>
        public int RedWord { get; set; }

        /// <summary>
        /// This list stays null unless it is assigned, so check it before iterating.
        /// </summary>
        public List<OrderItems> OrderItems { get; set; }
    }

    /// <summary>
    /// Each line carries its own OrderId, named the same as the header field, and keeps two
    /// separate groups: Unit, Price and Qty, and MUnit, MPrice and MQty.
    /// </summary>
    public class OrderItems
    {
        public string OrderId { get; set; }
        public string ItemId { get; set; }
        public string ProductId { get; set; }
        public string ProductNo { get; set; }
        public string ProductName { get; set; }
        public string CostPrice { get; set; }
        public string CostTotal { get; set; }
        public string TaxPrice { get; set; }
        public string TaxTotal { get; set; }
        public string Discount { get; set; }
        public string DiscountPrice { get; set; }
        public string DiscountTotal { get; set; }
        public string Unit { get; set; }
        public string Price { get; set; }
        public string Qty { get; set; }
        public string MUnit { get; set; }
        public string MPrice { get; set; }
        public string MQty { get; set; }
    }
}

/*
 * Describes an order as uploaded: the shared header, a red-word field and totals, two warehouse
 * sets, five extended fields and its line items. Copy turns it into the stored
 * RaldalinExtractOrder through an extension from the infrastructure library. Each item repeats the
 * order's ErpOrderId, OrderTypeCode and ErpOrderNo.
 */
using System.Collections.Generic;

using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Model
{
    public class RaldalinUploadExtractOrder : RaldalinExtractOrderBase
    {
        /// <summary>
        /// The row as the RaldalinExtractOrder that the ERP's extract keeps, copied member by member
        /// through JSON.
        /// </summary>
        public RaldalinExtractOrder Copy()
        {
            // The header members inherited from RaldalinExtractOrderBase exist on both types under
            // the same names; RedWord, the order totals, the warehouses, the extended fields and
            // OrderDetail have no counterpart on RaldalinExtractOrder.
            return this.Copy<RaldalinExtractOrder>();
        }

        public string RedWord { get; set; }
        public decimal OrderTradeTotal { get; set; }
        public decimal OrderTotal { get; set; }
        public decimal OrderPreferentialTotal { get; set; }
        public decimal OrderFreight { get; set; }
        public decimal OrderTaxTotal { get; set; }
        /// <summary>
        /// OrderItems is a decimal, not a list; the lines themselves are in OrderDetail.
        /// </summary>
        public decimal OrderItems { get; set; }
        public string WarehouseId { get; set; }
        public string WarehouseNo { get; set; }
        public string WarehouseName { get; set; }
        /// <summary>
        /// The second warehouse set defaults to "" while the first starts null, so only the second
        /// is non-null on a fresh object.
        /// </summary>
        public string WarehouseId2 { get; set; } = "";
        public string WarehouseNo2 { get; set; } = "";
        public string WarehouseName2 { get; set; } = "";
        public string ExtendedField01 { get; set; }
        public string ExtendedField02 { get; set; }
        public string ExtendedField03 { get; set; }
        public string ExtendedField04 { get; set; }
        public string ExtendedField05 { get; set; }

        /// <summary>
        /// Null until assigned; nothing here keeps it in step with OrderItems or the totals.
        /// </summary>
        public List<RaldalinUploadExtractOrderItem> OrderDetail { get; set; }
    }

    public class RaldalinUploadExtractOrderItem
    {
        public string ErpOrderId { get; set; }
        public string OrderTypeCode { get; set; }
        public string ErpOrderNo { get; set; }
        public string ErpProductId { get; set; }
        public string ErpProductNo { get; set; }
        public string ErpProductName { get; set; }
        public string ErpProductBrandName { get; set; }
        /// <summary>
        /// Base and sale units, quantities and prices are separate members, with UnitRate between
        /// them; none is derived here, and each holds exactly what was set.
        /// </summary>
        public string UnitId { get; set; } = "";
        public string UnitName { get; set; }
        public string UnitBarCode { get; set; }
        public string SaleUnitId { get; set; } = "";
        public string SaleUnitName { get; set; }
        public string SaleUnitBarCode { get; set; } = "";
        public string EcProductId { get; set; } = "";
        public string EcProductNo { get; set; } = "";
        public string EcProductName { get; set; } = "";
        public decimal Qty { get; set; }
        public decimal SaleQty { get; set; }
        public decimal UnitRate { get; set; }
        public decimal BasePrice { get; set; }
        public decimal Price { get; set; }
        public decimal Money { get; set; }
        public decimal Discount { get; set; }
        public decimal BaseDisPrice { get; set; }
        public decimal DisPrice { get; set; }
        public decimal DisMoney { get; set; }
        /// <summary>
        /// Tax rate, tax, taxed prices and tax money are plain stored decimals that are 0 when
        /// unset.
        /// </summary>
        public decimal TaxRate { get; set; }
        public decimal Tax { get; set; }
        public decimal BaseTaxedPrice { get; set; }
        public decimal TaxedPrice { get; set; }
        public decimal TaxMoney { get; set; }
        public string WarehouseId { get; set; }
        public string WarehouseNo { get; set; }
        public string WarehouseName { get; set; }
        public string WarehouseId2 { get; set; } = "";
        public string WarehouseNo2 { get; set; } = "";
        public string WarehouseName2 { get; set; } = "";
        public string RedWord { get; set; }
        public int UsedType { get; set; }
        public string ProductType { get; set; } = "";
        public string Standard { get; set; } = "";
        public string Model { get; set; } = "";
        public string JobNumber { get; set; } = "";
        public string OutFactoryDate { get; set; } = "";
        public string UsefulEndDate { get; set; } = "";
        public string ExtendedField01 { get; set; }
        public string ExtendedField02 { get; set; }
        public string ExtendedField03 { get; set; }
        public string ExtendedField04 { get; set; }
        public string ExtendedField05 { get; set; }
        /// <summary>
        /// The line's ErpOrderType is separate from the header's OrderTypeCode and OrderType, and
        /// from this line's own OrderTypeCode.
        /// </summary>
        public string ErpOrderType { get; set; }
        public string ErpProductCategoryId { get; set; } = "";
        /// <summary>
        /// Defaults to false, so a line is not marked for sharing unless set.
        /// </summary>
        public bool IsNeedShare { get; set; }
    }
}

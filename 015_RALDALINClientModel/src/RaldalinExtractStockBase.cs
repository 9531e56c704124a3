/*
 * Stock line fields shared by extract stock records: warehouse, ERP product, unit, batch and price
 * data, plus five spare extended fields.
 */
using RALDALIN.Client.Infrastructure;
using System;

namespace RALDALIN.Client.Model
{
    public class RaldalinExtractStockBase
    {
        public string WarehouseId { get; set; }

        public string WarehouseNo { get; set; }

        public string WarehouseName { get; set; }

        public string ErpProductId { get; set; }

        public string ErpProductNo { get; set; }

        public string ErpProductName { get; set; }

        /// <summary>
        /// Several text fields start as "" so they are not null unless set so; WarehouseId, the
        /// product IDs and names, and UnitName have no default and start null.
        /// </summary>
        public string ErpProductBrandName { get; set; } = "";

        public string UnitId { get; set; } = "";

        public string UnitName { get; set; }

        public string JobNumber { get; set; } = "";

        public decimal Qty { get; set; }

        public decimal Price { get; set; }

        /// <summary>
        /// Stamped once at construction from the local clock through
        /// DateTimeHelper.ToMilliTimeStamp, not when the object is sent, so a reused instance keeps
        /// its first stamp.
        /// </summary>
        public long requestTimestamp { get; set; } = DateTimeHelper.ToMilliTimeStamp(DateTime.Now);
        public string OutFactoryDate { get; set; } = "";
        public string UsefulEndDate { get; set; } = "";
        public string ExtendedField01 { get; set; } = "";
        public string ExtendedField02 { get; set; } = "";
        public string ExtendedField03 { get; set; } = "";
        public string ExtendedField04 { get; set; } = "";
        public string ExtendedField05 { get; set; } = "";
    }
}

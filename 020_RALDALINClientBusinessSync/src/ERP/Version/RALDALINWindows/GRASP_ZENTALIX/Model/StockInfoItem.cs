/*
 * One row of a stock-status spreadsheet, holding product, unit, quantity and average-cost price as
 * text for ExtractStock to convert.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.GRASP_ZENTALIX.Model
{
    internal class StockInfoItem
    {
        [System.ComponentModel.Description("商品编号")]
        public string ProductCode { get; set; }

        [System.ComponentModel.Description("商品名称")]
        public string ProductName { get; set; }

        [System.ComponentModel.Description("单位")]
        public string UnitName { get; set; }

        [System.ComponentModel.Description("库存数量")]
        public string Qty { get; set; }
        /// <summary>
        /// Carries no Description label; ReadDataHelper sets it from the sheet's title cell after
        /// the rows are read.
        /// </summary>
        public string warehouseName { get; set; }

        [System.ComponentModel.Description("成本均价")]
        public string Price { get; set; }
    }
}

/*
 * Holds one goods stock row. Each property's Description attribute carries the header text for its
 * column, and StockType has a fixed default value.
 */
using System.ComponentModel;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.YT
{
    public class YTGoodsStock
    {
        [Description("货品编码")]
        public string ProdCode { get; set; }

        [Description("货品名称")]
        public string ProdName { get; set; }

        [Description("期末结存数量|实际(基)")]
        public string ProdQuantity { get; set; }

        [Description("基本单位")]
        public string ProdUnit { get; set; }

        [Description("属性")]
        public string StockType { get; set; } = "全部仓库";
    }
}

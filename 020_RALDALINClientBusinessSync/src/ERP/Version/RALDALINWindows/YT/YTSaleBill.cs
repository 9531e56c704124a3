/*
 * Holds one sales bill line, with Description attributes carrying the header texts for the bill,
 * customer, goods, price, quantity, amount, spec and warehouse columns. StockType has a fixed
 * default value.
 */
using System.ComponentModel;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.YT
{
    public class YTSaleBill
    {
        [Description("单据编号")]
        public string BillCode { get; set; }

        [Description("单据日期")]
        public string BillDate { get; set; }

        [Description("类型")]
        public string BillType { get; set; }

        [Description("结算单位")]
        public string StoreName { get; set; }

        /// <summary>
        /// StoreCode carries the same Description text as StoreName, so the two cannot be told
        /// apart by that attribute alone.
        /// </summary>
        [Description("结算单位")]
        public string StoreCode { get; set; }

        [Description("货品编码")]
        public string ProdCode { get; set; }

        [Description("货品名称")]
        public string ProdName { get; set; }

        [Description("业务单位")]
        public string ProdUnit { get; set; }

        [Description("业务单位单价")]
        public string ProdPrice { get; set; }

        [Description("业务单位数量")]
        public string ProdQuantity { get; set; }

        [Description("销售货款")]
        public string ProdAmount { get; set; }

        /// <summary>
        /// OrderDate, DeliveryDate, DeliveryQty, DeliveryAddr, BillState, Remark and Type have no
        /// Description attribute.
        /// </summary>
        public string OrderDate { get; set; }

        public string DeliveryDate { get; set; }

        public string DeliveryQty { get; set; }

        public string DeliveryAddr { get; set; }

        public string BillState { get; set; }

        public string Remark { get; set; }

        public string Type { get; set; }

        [Description("规格")]
        public string ProdSpec { get; set; }

        [Description("出库仓库")]
        public string StockType { get; set; } = "总仓库";
    }
}

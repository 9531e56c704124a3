namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 对接erp的订单详情
    /// </summary>
    public class RaldalinNewBuyItems
    {
        /// <summary>
        /// Empty constructor. The nullable qty, price, total and goodsType stay null until they are
        /// set, while erpQty and goodsOwnerID start at 0.
        /// </summary>
        public RaldalinNewBuyItems()
        {
        }

        /// <summary>
        /// 表记录Id
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 店铺识别码
        /// </summary>
        public int shopID { get; set; }

        /// <summary>
        /// 交易订单号
        /// </summary>
        public string orderID { get; set; }

        /// <summary>
        /// 交易订单详情Id
        /// </summary>
        public string itemID { get; set; }

        /// <summary>
        /// 商品编号
        /// </summary>
        public string productNo { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string productName { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public int? qty { get; set; }

        /// <summary>
        /// ERP数量
        /// </summary>
        public int erpQty { get; set; }

        /// <summary>
        /// 商品价格
        /// </summary>
        public decimal? price { get; set; }
        /// <summary>
        /// 子单金额
        /// </summary>
        public decimal? total { get; set; }
        /// <summary>
        /// 条目的名称（对应着erp中的条码ID
        /// </summary>
        public string goodsID { get; set; }


        /// <summary>
        /// 发货类型（1=下联仓库2=电商）
        /// </summary>
        public int? goodsType { get; set; }

        /// <summary>
        /// 发货者ID
        /// </summary>
        public int goodsOwnerID { get; set; }


    }
}

/*
 * Holds one detail line of a FxERPS3OrderIndex order. Most identifiers are strings; CostingMethod,
 * ItemId, FloatUID and FloatUnitRate are int; quantities, prices and amounts are decimal. Only
 * OrderBillID and OrderBillNumberID use explicit backing fields, which give them a starting value
 * of -1. Nothing is derived: the plain, N and M variants of price, discount and tax are stored
 * independently and must be kept consistent by whoever fills them.
 */
namespace RALDALIN.SDK.FxS3.ModelParam
{
    public class FxERPS3OrderDetail
    {
        /// <summary>
        /// __RowIndex is an int here but a string in the buy detail classes.
        /// </summary>
        public int __RowIndex { get; set; }

        //单据内码
        public string BillNumberId { get; set; }
        //明细内码
        public string Id { get; set; }
        //仓库内码
        public string KID { get; set; }
        public string KFullName { get; set; }
        //商品内码
        public string PID { get; set; }
        //使用计价方式
        public int CostingMethod { get; set; }
        public string UserCode { get; set; }
        public string FullName { get; set; }
        //是否是服务类商品
        public bool IsService { get; set; }
        public string CargoID { get; set; }

        /// <summary>
        /// Qty and MQty are independent decimals. MUnitRate is stored separately, and no code here
        /// computes one quantity from the other.
        /// </summary>
        public decimal Qty { get; set; }//主计量商品数量
        public decimal MQty { get; set; }//辅助计量商品数量


        public decimal Tax { get; set; }
        public decimal Discount { get; set; }
        public decimal DiscountTotal { get; set; }
        public decimal NDiscountTotal { get; set; }
        //税额
        public decimal TaxTotal { get; set; }
        //未税税额
        public decimal NTaxTotal { get; set; }
        public decimal Total { get; set; }
        public decimal NTotal { get; set; }
        public decimal TaxMoney { get; set; }
        public decimal NTaxMoney { get; set; }

        public decimal Price { get; set; }//税后价 = 单价
        public decimal NPrice { get; set; }// = 未税价
        public decimal MPrice { get; set; }
        public decimal NMPrice { get; set; }

        /// <summary>
        /// The discounted unit prices come in four forms: plain, M, N and NM. Each is set on its
        /// own, and all default to 0.
        /// </summary>
        public decimal DiscountPrice { get; set; }//折后单价
        public decimal MDiscountPrice { get; set; }//折后单价
        public decimal NDiscountPrice { get; set; }//未税折后单价
        public decimal NMDiscountPrice { get; set; }//未税折后单价

        public decimal TaxPrice { get; set; }
        public decimal MTaxPrice { get; set; }
        public decimal NTaxPrice { get; set; }
        public decimal NMTaxPrice { get; set; }


        /// <summary>
        /// MUID is text here, while MUnitRate below is decimal.
        /// </summary>
        public string MUID { get; set; }
        //辅助计量换算率
        public decimal MUnitRate { get; set; }
        //换算方法说明
        public string MUnitMsg { get; set; }

        //商品条码内码
        public int ItemId { get; set; }
        /// <summary>
        /// GoodsNumber, ProduceDate and ValidDate have no initializer and start null. The buy and
        /// sale-back detail classes start them as "".
        /// </summary>
        public string GoodsNumber { get; set; }//批次号
        public string ProduceDate { get; set; }//生产日期
        public string ValidDate { get; set; }//有效期至

        public string Remarks { get; set; }

        //多计量单位相关字段
        public string UID { get; set; }
        /// <summary>
        /// FloatUID and FloatUnitRate are int and FloatQty is decimal. The buy detail classes keep
        /// all three as strings.
        /// </summary>
        public int FloatUID { get; set; }
        public string FloatUnitMsg { get; set; }
        public string FloatUnit { get; set; }
        public decimal FloatQty { get; set; }
        public int FloatUnitRate { get; set; }
        /// <summary>
        /// IsInputCostPrice is a bool and InputCostPrice and GoodsCostPrice are decimals here. The
        /// buy detail classes hold them as strings.
        /// </summary>
        public bool IsInputCostPrice { get; set; }
        public decimal InputCostPrice { get; set; }//输入成本价
        public decimal GoodsCostPrice { get; set; }
        /// <summary>
        /// The three Ini fields are strings with no default, so they are null until assigned.
        /// </summary>
        public string IniCompleteQTY { get; set; }
        public string IniCompleteTotal { get; set; }
        public string IniNCompleteTotal { get; set; }
        public bool IsGift { get; set; }
        public string PriceSource { get; set; }

        /// <summary>
        /// These backing fields start OrderBillID and OrderBillNumberID at -1. The properties below
        /// only read and write them, with no extra logic.
        /// </summary>
        private int _OrderBillID = -1;
        private int _OrderBillNumberID = -1;
        public int OrderBillID
        {
            get { return _OrderBillID; }
            set { _OrderBillID = value; }
        }
        public int OrderBillNumberID
        {
            get { return _OrderBillNumberID; }
            set { _OrderBillNumberID = value; }
        }
        /// <summary>
        /// OrderBillType is a string with no initializer and starts null, unlike the "0" default in
        /// FxERPS3BuyDetail.
        /// </summary>
        public string OrderBillType { get; set; }
        public string EntryCode { get; set; }
        /// <summary>
        /// PromotionIDs holds text and IfPromotion is a separate bool defaulting to false. No code
        /// here keeps the two in step.
        /// </summary>
        public string PromotionIDs { get; set; }
        public bool IfPromotion { get; set; }
        public decimal  ReferCostPrice { get; set; }
        public string PriceStyle { get; set; }

        public string EID { get; set; }
        public string EUserCode { get; set; }
        public string EFullName { get; set; }
        public string CargoFullName { get; set; }
        public string Remarks1 { get; set; }
        public string Remarks2 { get; set; }
        //价格策略来源的规则ID
        public string PriceRuleID { get; set; }
        //价格策略来源的详细ID
        public string PriceDetailID { get; set; }
    }
}

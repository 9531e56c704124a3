/*
 * Holds one line of the Details list carried by FxERPS3BuyIndex, as plain auto-properties with no
 * logic. Unlike FxERPS3BuyBackDetail, its discount and tax fields are decimal and default to 0.
 * Draft and IsIni are strings initialised to "true" and "false", so any text can be stored in
 * them. Price, tax and total values are stored independently and are not derived from each other
 * here.
 */
namespace RALDALIN.SDK.FxS3.ModelParam
{
    public class FxERPS3BuyDetail
    {
        public string __RowIndex { get; set; }
        /// <summary>
        /// BillNumberId defaults to "0" here but to "-1" in FxERPS3BuyBackDetail, so an unset row
        /// of each kind carries different text. The "0" matches the FxERPS3BuyIndex header default.
        /// </summary>
        public string BillNumberId { get; set; } = "0";
        public string ID { get; set; } = "0";
        public string GoodsNumber { get; set; } = "";
        public string ProduceDate { get; set; } = "";
        public string ValidDate { get; set; } = "";
        public string PID { get; set; }
        public string CostingMethod { get; set; }
        public string UserCode { get; set; }
        public string FullName { get; set; }
        public string ItemID { get; set; } = "0";
        public string IsService { get; set; }
        /// <summary>
        /// Draft is text initialised to "true". Assigning any other string, including one that is
        /// not a boolean word, is accepted without a check.
        /// </summary>
        public string Draft { get; set; } = "true";
        public string Remarks { get; set; }
        public string InputCostPrice { get; set; }//输入成本价
        public string GoodsCostPrice { get; set; }
        public string IsInputCostPrice { get; set; }
        public string KID { get; set; }
        public string KFullName { get; set; }
        public string IsIni { get; set; } = "false";
        public string Serial { get; set; } = "";
        public string SID { get; set; }
        public string UID { get; set; }
        /// <summary>
        /// These decimals default to 0, so an unset quantity or price reads as zero rather than as
        /// missing.
        /// </summary>
        public decimal Qty { get; set; }
        public decimal Price { get; set; }//税后价 = 单价
        public decimal NPrice { get; set; }// = 未税价
        public decimal Total { get; set; }//税后金额 = 总计
        public decimal NTotal { get; set; }//未税金额 = 未税总款
        /// <summary>
        /// Discount and the tax fields are decimal here and default to 0. The same names are
        /// strings in FxERPS3BuyBackDetail.
        /// </summary>
        public decimal Discount { get; set; }
        public decimal DiscountPrice { get; set; }
        public decimal NDiscountPrice { get; set; }
        public decimal DiscountTotal { get; set; }
        public decimal NDiscountTotal { get; set; }
        public decimal Tax { get; set; }
        public decimal TaxPrice { get; set; }
        public decimal NTaxPrice { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal NTaxTotal { get; set; }
        public decimal TaxMoney { get; set; }
        public decimal NTaxMoney { get; set; }
        

        //单位换算相关字段
        public string MUID { get; set; }
        public bool IsBaseUnitID { get; set; }
        public decimal MQty { get; set; }
        public decimal MUnitRate { get; set; }
        public string MUnitMsg { get; set; }
        public decimal MPrice { get; set; }
        public decimal NMPrice { get; set; }
        public decimal MDiscountPrice { get; set; }
        public decimal NMDiscountPrice { get; set; }
        public decimal MTaxPrice { get; set; }
        public decimal NMTaxPrice { get; set; }

        //浮动计量相关字段
        //多计量单位相关字段
        public string FloatUID { get; set; }
        public string FloatUnitRate { get; set; }
        public string FloatUnitMsg { get; set; }
        public string FloatUnit { get; set; }
        public string FloatQty { get; set; }

        public string CargoID { get; set; }
        public string CargoFullName { get; set; }

        /// <summary>
        /// OrderBillID and OrderBillNumberID start as "-1" and OrderBillType as "0". These are the
        /// same values FxERPS3BuyIndex uses for its order fields. FxERPS3OrderDetail keeps the two
        /// IDs as int -1 instead.
        /// </summary>
        public string OrderBillID { get; set; } = "-1";
        public string OrderBillType { get; set; } = "0";
        public string OrderBillNumberID { get; set; } = "-1";
        /// <summary>
        /// IsGift is a bool defaulting to false, the same as in FxERPS3BuyBackDetail.
        /// </summary>
        public bool IsGift { get; set; }
        public string Remarks1 { get; set; } = "";
        public string Remarks2 { get; set; } = "";
        public string PriceSource { get; set; }
    }
}

/*
 * Holds one buy-back detail row as a flat set of auto-properties with no behaviour, so values are
 * only stored and never validated or computed here. Quantities, main prices, totals and tax money
 * are decimal. Discount, most discount and tax price fields, cost fields and all Float fields are
 * strings and keep whatever text the caller assigns. Initializers give a few identifiers and text
 * fields non-null starting values; every other string starts as null.
 */
namespace RALDALIN.SDK.FxS3.ModelParam
{
    public class FxERPS3BuyBackDetail
    {
        public string __RowIndex { get; set; }
        /// <summary>
        /// BillNumberId starts as "-1", while ID and ItemID start as "0". They are strings, so code
        /// testing for these defaults must compare text, not numbers.
        /// </summary>
        public string BillNumberId { get; set; } = "-1";
        public string ID { get; set; } = "0";
        public string GoodsNumber { get; set; } = "";
        public string BillDate { get; set; }
        public string InOrOut { get; set; }
        public string ProduceDate { get; set; } = "";
        public string ValidDate { get; set; } = "";
        public string PID { get; set; }
        public string CostingMethod { get; set; }
        public string UserCode { get; set; }
        public string FullName { get; set; }
        public string ItemID { get; set; } = "0";
        public string IsService { get; set; }
        /// <summary>
        /// Draft is a bool that defaults to true. FxERPS3BuyDetail declares the same name as the
        /// string "true", so copying between the two classes needs a type conversion.
        /// </summary>
        public bool Draft { get; set; } = true;
        public string Remarks { get; set; }
        public string InputCostPrice { get; set; }//输入成本价
        public string GoodsCostPrice { get; set; }
        public string IsInputCostPrice { get; set; }
        public string KID { get; set; }
        public string KFullName { get; set; }
        public string Serial { get; set; } = "";
        public string SID { get; set; }
        public string CostPrice { get; set; }
        public string UID { get; set; }
        public decimal Qty { get; set; }
        public decimal Price { get; set; }
        public decimal NPrice { get; set; }
        public decimal Total { get; set; }
        public decimal NTotal { get; set; }
        /// <summary>
        /// Discount, DiscountPrice, NDiscountPrice and Tax through NTaxTotal are strings here but
        /// decimal in FxERPS3BuyDetail. Mapping one class to the other needs parsing, which fails
        /// on empty or non-numeric text. DiscountTotal and NDiscountTotal are already decimal.
        /// </summary>
        public string Discount { get; set; }
        public string DiscountPrice { get; set; }
        public string NDiscountPrice { get; set; }
        public decimal DiscountTotal { get; set; }
        public decimal NDiscountTotal { get; set; }
        public string Tax { get; set; }
        public string TaxPrice { get; set; }
        public string NTaxPrice { get; set; }
        public string TaxTotal { get; set; }
        public string NTaxTotal { get; set; }
        public decimal TaxMoney { get; set; }
        public decimal NTaxMoney { get; set; }

        //单位换算相关字段
        public string MUID { get; set; }
        /// <summary>
        /// MUID and MUnitMsg are text, while the other unit-conversion values are decimal and
        /// default to 0.
        /// </summary>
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
        /// <summary>
        /// Every Float field is a string, including the rate and the quantity. Unlike the decimal M
        /// fields, none of them has a numeric default.
        /// </summary>
        public string FloatUnitRate { get; set; }
        public string FloatUnitMsg { get; set; }
        public string FloatUnit { get; set; }
        public string FloatQty { get; set; }
        public string CargoID { get; set; }
        public string CargoFullName { get; set; }
        /// <summary>
        /// Remarks1 and Remarks2 start as "" and stay non-null unless null is assigned explicitly.
        /// </summary>
        public string Remarks1 { get; set; } = "";
        public string Remarks2 { get; set; } = "";

        public bool IsGift { get; set; }
        /// <summary>
        /// IsIni is a bool defaulting to false, whereas FxERPS3BuyDetail keeps it as the string
        /// "false".
        /// </summary>
        public bool IsIni { get; set; }
        public string PriceSource { get; set; }
    }
}

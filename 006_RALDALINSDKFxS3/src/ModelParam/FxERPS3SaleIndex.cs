using System.Collections.Generic;

namespace RALDALIN.SDK.FxS3.ModelParam
{
    /// <summary>
    /// Header of a sale bill for the 2.0 API (FxApi.SaleBill.Save / Pass); IDs and flags are sent
    /// as text. It inherits the product-update flags from FxERPS3IndexBast.
    /// </summary>
    public class FxERPS3SaleIndex : FxERPS3IndexBast
    {
        //单据内码
        public string BillNumberId { get; set; }
        public string BillCode { get; set; }
        public string BillType { get; set; }
        public string BillDate { get; set; }
        public bool IsIni { get; set; }
        public bool Draft { get; set; }
        public int CheckIndex { get; set; }
        //经手人
        public string EID { get; set; }
        public string EFullName { get; set; }
        //分支机构
        public string SID { get; set; }
        public string SFullName { get; set; }
        //出库仓库
        public string KOutID { get; set; }
        public string KOutFullName { get; set; }
        public string Maker { get; set; }
        public string MakerName { get; set; }
        public string DID { get; set; }
        public string DFullName { get; set; }
        public string Comment { get; set; }
        public string Explain { get; set; }
        public string BID { get; set; }
        public string BFullName { get; set; }
        public string DealBID { get; set; }
        public string DealBName { get; set; }
        public string AID { get; set; }
        public string CID { get; set; }
        public string CFullName { get; set; }
        /// <summary>
        /// Spelled TotalInMoney here but TotalinMoney on FxERPS3SaleOrderIndex.
        /// </summary>
        public decimal TotalInMoney { get; set; }
        public decimal NTotalInMoney { get; set; }
        public decimal IniCompleteTotal { get; set; }
        public decimal IniNCompleteTotal { get; set; }
        public decimal TotalMoney { get; set; }
        public decimal NTotalMoney { get; set; }
        public decimal PreferenceMoney { get; set; }
        public decimal NPreferenceMoney { get; set; }
        public decimal Tax { get; set; }
        public decimal Discount { get; set; }
        /// <summary>
        /// Rate and IfMulAccount are text here but decimal and bool on FxERPS3SaleOrderIndex.
        /// </summary>
        public string Rate { get; set; }
        public decimal TotalQty { get; set; }
        public string IfMulAccount { get; set; }
        /// <summary>
        /// MultAType is one string here but a List&lt;string&gt; on FxERPS3SaleOrderIndex.
        /// </summary>
        public string MultAType { get; set; }
        public bool IsStockAlarmCheckPass { get; set; }
        public string VipId { get; set; }
        public decimal DiscountMoney { get; set; }
        public decimal NDiscountMoney { get; set; }
        public decimal ServiceDiscountMoney { get; set; }
        public decimal NServiceDiscountMoney { get; set; }
        public decimal TaxMoney { get; set; }
        public decimal NTaxMoney { get; set; }
        public bool CostSale { get; set; }
        public string AlertDay { get; set; }
        public string PrePriceNum { get; set; }
        //源订单，未关联订单时为 "0" / "-1"
        public string OrderBillType { get; set; } = "0";
        public string OrderBillNumberID { get; set; } = "-1";
        /// <summary>
        /// Null until assigned, so the caller must create the list before adding lines.
        /// </summary>
        public List<FxERPS3SaleDetail> Details { get; set; }
        public bool SkipVirtualStock { get; set; }//跳过虚拟库存检查
        public bool SkipCostPrice { get; set; }//跳过成本价格检查
    }

    /// <summary>
    /// Line of a 2.0 sale bill; most IDs are text, amounts are decimal.
    /// </summary>
    public class FxERPS3SaleDetail
    {
        /// <summary>
        /// Text here but int on FxERPS3SaleOrderDetailsItem.
        /// </summary>
        public string __RowIndex { get; set; }
        //单据内码
        public string BillNumberId { get; set; }
        //明细内码
        public string Id { get; set; }
        public string KID { get; set; }
        public string KFullName { get; set; }
        public string CargoID { get; set; }
        public string CargoFullName { get; set; }
        public string PID { get; set; }
        public string CostingMethod { get; set; }
        public string UserCode { get; set; }
        public string FullName { get; set; }
        public string IsService { get; set; }
        public decimal Qty { get; set; }
        public decimal MQty { get; set; }
        public decimal Tax { get; set; }
        /// <summary>
        /// Discount is text on this line but decimal on the header and on sales order lines.
        /// </summary>
        public string Discount { get; set; }
        public decimal DiscountTotal { get; set; }
        public decimal NDiscountTotal { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal NTaxTotal { get; set; }
        public decimal Total { get; set; }
        public decimal NTotal { get; set; }
        public decimal TaxMoney { get; set; }
        public decimal NTaxMoney { get; set; }
        public decimal Price { get; set; }
        public decimal NPrice { get; set; }
        public decimal MPrice { get; set; }
        public decimal NMPrice { get; set; }
        public decimal DiscountPrice { get; set; }
        public decimal MDiscountPrice { get; set; }
        public decimal NDiscountPrice { get; set; }
        public decimal NMDiscountPrice { get; set; }
        public decimal TaxPrice { get; set; }
        public decimal MTaxPrice { get; set; }
        public decimal NTaxPrice { get; set; }
        public decimal NMTaxPrice { get; set; }
        public string MUID { get; set; }
        public decimal MUnitRate { get; set; }
        public string MUnitMsg { get; set; }
        //商品条码内码
        public string ItemId { get; set; }
        /// <summary>
        /// Dates are plain text, so no format is enforced.
        /// </summary>
        public string GoodsNumber { get; set; }//批次号
        public string ProduceDate { get; set; }//生产日期
        public string ValidDate { get; set; }//有效期至
        public string Remarks { get; set; }
        public string UID { get; set; }
        public string FloatUID { get; set; }
        public string FloatUnitMsg { get; set; }
        public string FloatUnit { get; set; }
        /// <summary>
        /// The float-unit quantity and rate are text here but numeric on sales order lines.
        /// </summary>
        public string FloatQty { get; set; }
        public string FloatUnitRate { get; set; }
        public bool IsInputCostPrice { get; set; }
        public string InputCostPrice { get; set; }//输入成本价
        /// <summary>
        /// GoodsCostPrice is text here but int on sales order lines.
        /// </summary>
        public string GoodsCostPrice { get; set; }
        public bool IsGift { get; set; }
        public string PriceSource { get; set; }
        public string EntryCode { get; set; }
        public string PromotionIDs { get; set; }
        public bool IfPromotion { get; set; }
        public decimal ReferCostPrice { get; set; }
        /// <summary>
        /// PriceRuleID is int but PriceDetailID is text here; both are int on sales order lines.
        /// </summary>
        public int PriceRuleID { get; set; }
        public string PriceDetailID { get; set; }
        /// <summary>
        /// IfSerial is int, while IfPromotion is bool.
        /// </summary>
        public int IfSerial { get; set; }
        //源订单，未关联订单时为 -1
        public int OrderBillID { get; set; } = -1;
        public int OrderBillNumberID { get; set; } = -1;
        public int OrderBillType { get; set; }
    }
}

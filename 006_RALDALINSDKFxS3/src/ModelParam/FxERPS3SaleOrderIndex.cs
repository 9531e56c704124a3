using System.Collections.Generic;

namespace RALDALIN.SDK.FxS3.ModelParam
{
    /// <summary>
    /// Header of a sales order (FxApi.SaleOrderBill.Save); IDs and flags are typed.
    /// </summary>
    public class FxERPS3SaleOrderIndex
    {
        public string BillCode { get; set; }
        //单据内码
        public int BillNumberId { get; set; }
        public int BillType { get; set; }
        public string BillDate { get; set; }
        public int SID { get; set; }
        public string SFullName { get; set; }
        public int EID { get; set; }
        public string EFullName { get; set; }
        //出货仓库
        public int KID { get; set; }
        public string KFullName { get; set; }
        public int AID { get; set; }
        public int Maker { get; set; }
        public string MakerName { get; set; }
        public int DID { get; set; }
        public string DFullName { get; set; }
        public string Comment { get; set; }
        public string Explain { get; set; }
        public int CheckIndex { get; set; }
        public int BID { get; set; }
        public string BFullName { get; set; }
        public int DealBID { get; set; }
        public string DealBName { get; set; }
        public int CID { get; set; }
        public string CFullName { get; set; }
        public decimal Tax { get; set; }
        public decimal Discount { get; set; }
        public decimal Rate { get; set; }
        public decimal TotalQty { get; set; }
        public decimal TotalMoney { get; set; }
        public decimal NTotalMoney { get; set; }
        /// <summary>
        /// Spelled TotalinMoney here but TotalInMoney on FxERPS3SaleIndex.
        /// </summary>
        public decimal TotalinMoney { get; set; }
        public decimal NTotalinMoney { get; set; }
        /// <summary>
        /// Null until assigned.
        /// </summary>
        public List<string> MultAType { get; set; }
        public int PrePriceNum { get; set; }
        public int VipId { get; set; }
        public bool SkipVirtualStock { get; set; }//跳过虚拟库存检查
        public decimal Deposit { get; set; }
        public decimal NDeposit { get; set; }
        /// <summary>
        /// ReachDate and BillDate are plain text, so no format is enforced.
        /// </summary>
        public string ReachDate { get; set; }
        public bool IfMulAccount { get; set; }
        /// <summary>
        /// Null until assigned, so the caller must create the list before adding lines.
        /// </summary>
        public List<FxERPS3SaleOrderDetailsItem> Details { get; set; }
    }

    /// <summary>
    /// Line of a sales order.
    /// </summary>
    public class FxERPS3SaleOrderDetailsItem
    {
        public int __RowIndex { get; set; }
        public int BillType { get; set; }
        public string BillDate { get; set; }
        //单据内码
        public int BillNumberID { get; set; }
        public int KID { get; set; }
        public string KFullName { get; set; }
        public int CargoID { get; set; }
        /// <summary>
        /// CargofullName has a lower-case f, unlike CargoFullName on sale lines.
        /// </summary>
        public string CargofullName { get; set; }
        //商品内码
        public int PID { get; set; }
        public int CostingMethod { get; set; }
        public string UserCode { get; set; }
        public string FullName { get; set; }
        public bool IsService { get; set; }
        public bool IsGift { get; set; }
        public int UID { get; set; }
        public int MUID { get; set; }
        public bool IsBaseUnitID { get; set; }
        public decimal Qty { get; set; }
        public decimal MQty { get; set; }
        public decimal MUnitRate { get; set; }
        public string MUnitMsg { get; set; }
        /// <summary>
        /// Tax is int on these lines but decimal on the order header.
        /// </summary>
        public int Tax { get; set; }
        public decimal Discount { get; set; }
        /// <summary>
        /// GoodsCostPrice and ReferCostPrice are int here, while sale lines use text and decimal.
        /// </summary>
        public int GoodsCostPrice { get; set; }
        public string GoodsNumber { get; set; }//批次号
        public string ProduceDate { get; set; }//生产日期
        public string ValidDate { get; set; }//有效期至
        public decimal Price { get; set; }
        public decimal NPrice { get; set; }
        public decimal MPrice { get; set; }
        public decimal NMPrice { get; set; }
        public decimal Total { get; set; }
        public decimal NTotal { get; set; }
        public decimal DiscountPrice { get; set; }
        public decimal MDiscountPrice { get; set; }
        public decimal NDiscountPrice { get; set; }
        public decimal NMDiscountPrice { get; set; }
        public decimal DiscountTotal { get; set; }
        public decimal NDiscountTotal { get; set; }
        public decimal TaxPrice { get; set; }
        public decimal NTaxPrice { get; set; }
        public decimal MTaxPrice { get; set; }
        public decimal NMTaxPrice { get; set; }
        public decimal TaxMoney { get; set; }
        public decimal NTaxMoney { get; set; }
        public decimal TaxTotal { get; set; }
        public decimal NTaxTotal { get; set; }
        public int FloatUID { get; set; }
        public decimal FloatQty { get; set; }
        public string FloatUnit { get; set; }
        public string FloatUnitMsg { get; set; }
        /// <summary>
        /// FloatUnitRate is int but MUnitRate is decimal.
        /// </summary>
        public int FloatUnitRate { get; set; }
        public int ReferCostPrice { get; set; }
        public string PriceSource { get; set; }
        public int PriceRuleID { get; set; }
        public int PriceDetailID { get; set; }
        //商品条码内码
        public int ItemID { get; set; }
        public string Remarks { get; set; }
    }
}

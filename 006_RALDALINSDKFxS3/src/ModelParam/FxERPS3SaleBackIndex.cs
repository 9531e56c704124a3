/*
 * Defines a sale-return bill. FxERPS3SaleBackIndex is the header, FxERPS3SaleBackDetailsItem is
 * one row of its Details list, and MultATypeItem is one entry of its MultAType list.
 * FxERPS3IndexBast is the base for this header and for FxERPS3BuyIndex and adds two non-serialized
 * fields for product-update status. Most identifiers here are int, so unset ones read 0 rather
 * than null or "-1". Neither header list has an initializer, so both are null until assigned.
 */
using System;
using System.Collections.Generic;

namespace RALDALIN.SDK.FxS3.ModelParam
{
    /// <summary>
    /// One entry of the MultAType list. AID is an int and ATypeID a string, and both are kept side
    /// by side.
    /// </summary>
    public class MultATypeItem
    {
        public int AID { get; set; }
        public string ATypeID { get; set; }
        public string AFullName { get; set; }
        /// <summary>
        /// Total is an int, while TotalInMoney and NTotalInMoney are decimal. Putting a decimal
        /// into Total needs an explicit cast, which truncates: (int)12.75m gives 12.
        /// </summary>
        public int Total { get; set; }
        public decimal NTotalInMoney { get; set; }
        public decimal TotalInMoney { get; set; }

        public int VipId { get; set; }
        public int VipTotal { get; set; }
        public string VipCardCode { get; set; }
        public string Comment { get; set; }
        public int BillType { get; set; }
        public string ParID { get; set; }

    }

    /// <summary>
    /// One sale-return row. Most identifiers are int, while the batch and date fields and the
    /// remark fields start as "".
    /// </summary>
    public class FxERPS3SaleBackDetailsItem
    {
        public int __RowIndex { get; set; }

        //单据内码
        public int BillNumberID { get; set; }
        public string BillDate { get; set; }
        //商品内码
        public int PID { get; set; }
        //商品该使用的计价方式
        public int CostingMethod { get; set; }
        public string UserCode { get; set; }
        public string FullName { get; set; }
        public bool IsService { get; set; }
        public string Remarks { get; set; }
        //明细内码
        public int ID { get; set; }
        /// <summary>
        /// CostPrice and InputCostPrice are strings, while GoodsCostPrice and ReferCostPrice are
        /// ints. Copying a decimal cost into one of the int fields truncates it: (int)5.6m gives 5.
        /// </summary>
        public string CostPrice { get; set; }
        public string InputCostPrice { get; set; }//输入成本价
        public bool IsInputCostPrice { get; set; }
        public int GoodsCostPrice { get; set; }
        public string IniCompleteQTY { get; set; }
        public string IniCompleteTotal { get; set; }
        public string IniNCompleteTotal { get; set; }
        //仓库内码
        public int KID { get; set; }
        public string KFullName { get; set; }

        public int UID { get; set; }
        //主计量商品数
        public decimal Qty { get; set; }
        public decimal Price { get; set; }
        public decimal NPrice { get; set; }
        //主计量商品总计
        public decimal Total { get; set; }
        //主计量商品未税总计
        public decimal NTotal { get; set; }
        public decimal Discount { get; set; }
        public decimal DiscountPrice { get; set; }
        public decimal NDiscountPrice { get; set; }
        public decimal DiscountTotal { get; set; }
        public decimal NDiscountTotal { get; set; }

        public decimal Tax { get; set; }
        public decimal TaxPrice { get; set; }
        public decimal NTaxPrice { get; set; }
        //主计量折后金额
        public decimal TaxTotal { get; set; }
        //主计量未税折后金额
        public decimal NTaxTotal { get; set; }
        //主计量商品税额
        public decimal TaxMoney { get; set; }
        //主计量未税税额
        public decimal NTaxMoney { get; set; }

        public int MUID { get; set; }
        public bool IsBaseUnitID { get; set; }
        //辅助计量商品数
        public decimal MQty { get; set; }
        /// <summary>
        /// MUnitRate is decimal, but FloatUnitRate below is an int. A float-unit rate assigned from
        /// a decimal therefore loses its fraction.
        /// </summary>
        public decimal MUnitRate { get; set; }
        public string MUnitMsg { get; set; }
        public decimal MPrice { get; set; }
        public decimal NMPrice { get; set; }
        public decimal MDiscountPrice { get; set; }
        public decimal NMDiscountPrice { get; set; }
        public decimal MTaxPrice { get; set; }
        public decimal NMTaxPrice { get; set; }


        //多计量单位相关字段
        public int FloatUID { get; set; }
        public int FloatUnitRate { get; set; }
        public string FloatUnitMsg { get; set; }
        public string FloatUnit { get; set; }
        public decimal FloatQty { get; set; }

        public int CargoID { get; set; }
        /// <summary>
        /// CargofullName uses a lowercase f, unlike CargoFullName in the other detail classes.
        /// Case-sensitive name matching treats the two spellings as different keys.
        /// </summary>
        public string CargofullName { get; set; }
        public int ItemID { get; set; }//商品条码内码
        public bool IsGift { get; set; }
        /// <summary>
        /// GoodsNumber, ProduceDate and ValidDate start as "", so they are empty text rather than
        /// null on a new row.
        /// </summary>
        public string GoodsNumber { get; set; } = "";//批次号

        public string ProduceDate { get; set; } = "";//生产日期
        public string ValidDate { get; set; } = "";//有效期至
        /// <summary>
        /// Draft defaults to true, the same as on the FxERPS3SaleBackIndex header.
        /// </summary>
        public bool Draft { get; set; } = true;
        public string Remarks1 { get; set; } = "";
        public string Remarks2 { get; set; } = "";
        public int ReferCostPrice { get; set; }
        public string PriceSource { get; set; }
        public string PriceStyle { get; set; }
        public string PriceDetailID { get; set; }
        public string PromotionIDs { get; set; }
        public bool IfPromotion { get; set; }
        /// <summary>
        /// IsIni is an int on rows, while the header declares IsIni as a bool.
        /// </summary>
        public int IsIni { get; set; }
        public string CostPriceSource { get; set; }
        /// <summary>
        /// PriceRuleID is an int here but a string in FxERPS3OrderDetail.
        /// </summary>
        public int PriceRuleID { get; set; }
        /// <summary>
        /// OldBillNumberID, OldBillType and OldBillID are ints with no initializer, so they read 0
        /// until set.
        /// </summary>
        public int OldBillNumberID { get; set; }
        public int OldBillType { get; set; }
        public int OldBillID { get; set; }

    }
    /// <summary>
    /// Sale-return header. Details and MultAType are null until assigned, and Draft starts true.
    /// The inherited FxERPS3IndexBast fields start as false and "".
    /// </summary>
    public class FxERPS3SaleBackIndex : FxERPS3IndexBast
    {
        public string BillCode { get; set; }
        /// <summary>
        /// EID is an int here, whereas FxERPS3OrderIndex declares EID as a string.
        /// </summary>
        public int EID { get; set; }
        public int BillNumberId { get; set; }
        public bool IsIni { get; set; }
        public int BillType { get; set; }
        public int SID { get; set; }
        public string SFullName { get; set; }
        public int KInID { get; set; }
        public string BillDate { get; set; }
        public string EFullName { get; set; }
        public string KInFullName { get; set; }
        public int Maker { get; set; }
        public string MakerName { get; set; }
        public int DID { get; set; }
        public string DFullName { get; set; }
        public string Comment { get; set; }
        public string Explain { get; set; }
        public int CheckIndex { get; set; }
        public bool Draft { get; set; } = true;
        public int BID { get; set; }
        public string BFullName { get; set; }
        public int DealBID { get; set; }
        public string DealBName { get; set; }
        public int AID { get; set; }
        public int CID { get; set; }
        public string CFullName { get; set; }

        /// <summary>
        /// TotalInMoney is a non-nullable decimal, but NTotalInMoney is nullable. An unset
        /// TotalInMoney reads 0 while an unset NTotalInMoney stays null.
        /// </summary>
        public decimal TotalInMoney { get; set; }
        public decimal? NTotalInMoney { get; set; }
        public string IniCompleteTotal { get; set; }
        public string IniNCompleteTotal { get; set; }
        public decimal TotalMoney { get; set; }

        public decimal NTotalMoney { get; set; }
        /// <summary>
        /// PreferenceMoney and NPreferenceMoney are nullable here but plain decimals in
        /// FxERPS3OrderIndex.
        /// </summary>
        public decimal? PreferenceMoney { get; set; }
        public decimal? NPreferenceMoney { get; set; }
        /// <summary>
        /// Tax and Rate are ints, so they hold whole numbers only, while Discount is a decimal.
        /// </summary>
        public int Tax { get; set; }
        public decimal Discount { get; set; }
        public int Rate { get; set; }
        public bool IfMulAccount { get; set; }
        public List<MultATypeItem> MultAType { get; set; }
        public int VipId { get; set; }
        public decimal DiscountMoney { get; set; }
        public decimal NDiscountMoney { get; set; }
        /// <summary>
        /// ServiceDiscountMoney and NServiceDiscountMoney are strings here, though
        /// FxERPS3OrderIndex keeps them as decimals.
        /// </summary>
        public string ServiceDiscountMoney { get; set; }
        public string NServiceDiscountMoney { get; set; }
        public decimal TaxMoney { get; set; }
        public decimal NTaxMoney { get; set; }
        public bool CostSale { get; set; }
        /// <summary>
        /// AlertDay is a settable int defaulting to 0, unlike the fixed 9999 returned by
        /// FxERPS3OrderIndex.
        /// </summary>
        public int AlertDay { get; set; }
        public List<FxERPS3SaleBackDetailsItem> Details { get; set; }
        public bool SkipCostPrice { get; set; }
        public decimal TotalQty { get; set; }
        /// <summary>
        /// IsStockAlarmCheckPass is a bool with no initializer and starts false.
        /// </summary>
        public bool IsStockAlarmCheckPass { get; set; }
        public int PrePriceNum { get; set; }
    }
    /// <summary>
    /// Base for FxERPS3BuyIndex and FxERPS3SaleBackIndex, carrying a product-update flag and
    /// message as public fields rather than properties.
    /// </summary>
    public class FxERPS3IndexBast
    {
        /// <summary>
        /// NonSerialized applies to fields, and formatters that honour it skip productIsUpdate. The
        /// flag starts false.
        /// </summary>
        [NonSerialized]
        public bool productIsUpdate;
        /// <summary>
        /// productUpdateMessage starts as "" and stays non-null unless null is assigned.
        /// </summary>
        [NonSerialized]
        public string productUpdateMessage = "";
    }
}

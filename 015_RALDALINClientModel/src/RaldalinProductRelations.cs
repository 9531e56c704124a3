/*
 * Maps one ERP product to its Ecshop product and SKU, carrying units, barcodes, prices, approval
 * and GSP fields, attributes and sync bookkeeping. RaldalinProductRelationsDetail derives from it
 * for a single SKU row and adds colour, size and attribute values. The parent lists those rows in
 * items, so each row repeats the whole parent shape. copy() makes a shallow clone. The small
 * classes at the end hold SKU attributes and their values, wrapped bar codes and detail attribute
 * pairs.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 商品SPU
    /// </summary>
    public class RaldalinProductRelations
    {
        public int ID { get; set; }

        public string EcShopProductID { get; set; }

        public string EcShopSkuID { get; set; }

        public string EcShopSkuNo { get; set; }

        public string EcShopSkuName { get; set; }

        public string EcShopSpecification { get; set; }

        public int OwnerID { get; set; }

        public string OwnerNo { get; set; }

        public string OwnerName { get; set; }

        public string ErpProductID { get; set; }

        public string ErpCategoryId { get; set; }
        public string ErpCategoryName { get; set; }

        public string ERPType { get; set; }

        public string ErpProductNo { get; set; }

        public string ErpProductName { get; set; }

        public string package { get; set; }

        public string modelType { get; set; }

        /// <summary>
        /// CreateTime and UpdateTime are strings here, while ProductUpdateTime and PriceUpdateTime
        /// further down are longs, so they need different handling.
        /// </summary>
        public string CreateTime { get; set; }

        public int shopID { get; set; }

        public string barCode { get; set; }

        public string MultEntryCode { get; set; }

        public string message { get; set; } = "";

        /// <summary>
        /// Each BarCodeList entry wraps one barCode string; barCode above holds a single value on
        /// its own, and this list is null until assigned.
        /// </summary>
        public List<BarCodeList> barCodeList { get; set; }

        public string unit { get; set; }

        public int unitId { get; set; }

        /// <summary>
        /// Three parallel big-unit slots, each with a name, an id, RateType, UnitRate and bar
        /// codes; unset slots stay at null and zero.
        /// </summary>
        public string bigUnit1 { get; set; }

        public int bigUnitId1 { get; set; }

        public int RateType1 { get; set; }

        public decimal UnitRate1 { get; set; }

        public string bigBarCode1 { get; set; }

        public List<BarCodeList> bigBarCode1List { get; set; }

        public string bigUnit2 { get; set; }

        public int bigUnitId2 { get; set; }

        public int RateType2 { get; set; }

        public decimal UnitRate2 { get; set; }

        public string bigBarCode2 { get; set; }

        public List<BarCodeList> bigBarCode2List { get; set; }

        public string bigUnit3 { get; set; }

        public int bigUnitId3 { get; set; }

        public int RateType3 { get; set; }

        public decimal UnitRate3 { get; set; }

        public string bigBarCode3 { get; set; }

        public List<BarCodeList> bigBarCode3List { get; set; }

        public string SaleUnit { get; set; }

        public string BuyUnit { get; set; }

        public decimal MktPrice { get; set; }

        public decimal CostPrice { get; set; }

        public decimal Price { get; set; }

        public decimal TraceSalePrice { get; set; }

        public decimal MinSalePrice { get; set; }

        public string UpdateTime { get; set; }

        public string state { get; set; }

        public string Reason { get; set; } = "";

        public string GeneralName { get; set; }

        public string ApprovalNumber { get; set; }

        public string ApprovalNumberExpire { get; set; }

        public int ExpireMonth { get; set; }

        public string Factory { get; set; }

        public int IsFactoryDate { get; set; }

        public string GSPAttr { get; set; }

        public string PackSpec { get; set; }

        public string MedType { get; set; }

        /// <summary>
        /// The batch and serial flags are strings defaulting to "0", not bools, so checks must
        /// compare the text.
        /// </summary>
        public string IsEnableBatch { get; set; } = "0";

        public string IsEnableSerial { get; set; } = "0";

        public string ErpColorIds { get; set; }

        public string ErpSizeIds { get; set; }

        public long ProductUpdateTime { get; set; }

        public string ErpUpdateTag { get; set; }

        public long PriceUpdateTime { get; set; }

        /// <summary>
        /// SKU rows of this product; each row is itself a full RaldalinProductRelations.
        /// </summary>
        public List<RaldalinProductRelationsDetail> items { get; set; }

        /// <summary>
        /// IsSpec is an int flag, and SpecJson holds the specification as raw JSON text that this
        /// class does not parse.
        /// </summary>
        public int IsSpec { get; set; }

        public string SpecJson { get; set; }

        public int IsStop { get; set; }

        public string remark { get; set; }

        //原属性1  颜色属性
        public string ktypeid { get; set; }
        //原属性2 尺寸属性
        public string Volume { get; set; }

        public string Weight { get; set; }

        public string BrandName { get; set; }

        public string SupplierCode { get; set; }

        public string SupplierName { get; set; }

        public int IsJobNumber { get; set; }

        public int CostMode { get; set; }

        public decimal Tax { get; set; }

        //有效期
        public string ValidityDay { get; set; }
        //临近有效期预警天数
        public string nearValidityDay { get; set; }

        /// <summary>
        /// Each attribute lists its values in vals; both list levels are null until assigned.
        /// </summary>
        public List<RaldalinProductskuAttributes> skuAttributes { get; set; }

        /// <summary>
        /// MemberwiseClone keeps the runtime type, so copy() on a RaldalinProductRelationsDetail
        /// yields a detail instance that can be cast back. Reassigning a member on the copy leaves
        /// the original alone, but editing a list it shares changes both.
        /// </summary>
        public RaldalinProductRelations copy()
        {
            return (RaldalinProductRelations)this.MemberwiseClone();
        }
        /// <summary>
        /// 电商是否被删除
        /// </summary>
        public int IsEcDelete { get; set; }
        public int HasNotEqualsECChildSPUId { get; set; }

        public bool IsMutiRelation { get; set; }

        public string KUserCode { get; set; }

        public string KFullName { get; set; }

        public string dbName { get; set; }

        public List<string> OFullName { get; set; }
        /// <summary>
        /// 是否劳务
        /// </summary>
        public string IsService { get; set; }

        public string ItemTypeId { get; set; }
        public int ItemId { get; set; }
        public string itemFullName { get; set; }
        public string itemUserCode { get; set; }
        public string ErpPtypeId { get; set; }
    }

    /// <summary>
    /// An attribute with its id, its name and its list of values, as held in skuAttributes.
    /// </summary>
    public class RaldalinProductskuAttributes
    {
        public string attrId { get; set; }
        public string attrName { get; set; }
        public List<RaldalinProductskuAttributesVal> vals { get; set; }

    }
    public class RaldalinProductskuAttributesVal
    {
        public string valId { get; set; }
        public string valName { get; set; }

    }


    /// <summary>
    /// Wraps one bar code, so lists of bar codes serialise as objects with a barCode member.
    /// </summary>
    public class BarCodeList
    {
        public string barCode { get; set; }
    }

    /// <summary>
    /// 商品Sku
    /// </summary>
    public class RaldalinProductRelationsDetail : RaldalinProductRelations
    {
        /// <summary>
        /// Colour and size appear on each SKU row as an id, a code and a name, in the same shape as
        /// the Color and Size classes; the parent holds ErpColorIds and ErpSizeIds as strings
        /// instead.
        /// </summary>
        public int ErpColorId { get; set; }

        public string ErpColorCode { get; set; }

        public string ErpColorName { get; set; }

        public int ErpSizeId { get; set; }

        public string ErpSizeCode { get; set; }

        public string ErpSizeName { get; set; }

        /// <summary>
        /// The attribute values of this SKU row, each pairing an attribute name and id with a
        /// value, its id and its code.
        /// </summary>
        public List<RaldalinProductDetailAttrs> attr { get; set; }
        /// <summary>
        /// 是否原有的中间的SPU
        /// </summary>
        public string ErpKWId { get; set; }

        public string ErpKWCode { get; set; }

        public string ErpKWName { get; set; }

        public string ErpKwBarCode { get; set; }

        /// <summary>
        /// Detail adds HasNotEqualsECMianSPUId while the base has HasNotEqualsECChildSPUId, so a
        /// detail row carries both flags.
        /// </summary>
        public int HasNotEqualsECMianSPUId { get; set; }

        public decimal RetailPrice { get; set; }
    }
    public class RaldalinProductDetailAttrs
    {
        public string attrValId { get; set; }
        public string attrVal { get; set; }
        public string attrValCode { get; set; }

        public string attrNameId { get; set; }
        public string attrName { get; set; }
    }
}

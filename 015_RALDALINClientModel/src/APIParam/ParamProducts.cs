/*
 * Describes products for an API request. ParamProducts carries product-level fields as strings, a
 * list of specification names and a list of ParamGoods. Each ParamGoods is a SKU with its own
 * codes, prices, sale flag and ParamSpecValue name/value pairs. ParamPriceTrace is a separate flat
 * record of one price keyed by product, SKU, owner and store, with an integer success field. No
 * type here checks or converts its values, so callers write and read them as text.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIParam
{
    /// <summary>
    /// Prices, cost and isOnsale are strings, so their format is whatever the caller writes.
    /// IsEnableBatch and IsEnableSerial start as "0" rather than null, so a product built without
    /// setting them still sends both flags.
    /// </summary>
    public class ParamProducts
    {
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string OFullName { get; set; }

        /// <summary>
        /// 类型名称
        /// </summary>
        public string CategoryName { get; set; }

        public string SupplierCode { get; set; }
        public string SupplierName { get; set; }

        public string productID { get; set; }
        public string productNo { get; set; }
        public string productName { get; set; }
        public string barCode { get; set; }
        public string unit { get; set; }
        public string bigUnit1 { get; set; }
        public string bigUnit2 { get; set; }
        public string bigUnit3 { get; set; }
        public string mktPrice { get; set; }
        public string price { get; set; }
        public string cost { get; set; }
        public string isOnsale { get; set; }
        /// <summary>
        /// Only names are held at product level; each ParamGoods carries its own name/value pairs
        /// in SpecValue.
        /// </summary>
        public List<ParamSpecification> Specification { get; set; }
        /// <summary>
        /// One entry per SKU. Nothing here creates the list, so it stays null unless the caller
        /// assigns it.
        /// </summary>
        public List<ParamGoods> goods { get; set; }
        public string packageSpec { get; set; }
        public string model { get; set; }
        public string Factory { get; set; }
        public string BrandName { get; set; }

        /// <summary>
        /// 有效期天数
        /// </summary>
        public string ValidityDay { get; set; }

        /// <summary>
        /// 是否开启批次管理
        /// </summary>
        public string IsEnableBatch { get; set; } = "0";

        /// <summary>
        /// 是否开启序列号管理
        /// </summary>
        public string IsEnableSerial { get; set; } = "0";

        public string Remark { get; set; }
    }

    public class ParamSpecification
    {
        public string Name { get; set; }
    }

    public class ParamGoods
    {
        /// <summary>
        /// 说明：唯一值(一般为：id)
        /// </summary>
        public string outID { get; set; }
        /// <summary>
        /// 说明：商家商品ID
        /// </summary>
        public string goodsID { get; set; }
        /// <summary>
        /// 说明：商家商品名称(可为空)
        /// </summary>
        public string goodsName { get; set; }
        /// <summary>
        /// 说明：商品编码（SKU编码）
        /// </summary>
        public string goodsNo { get; set; }
        /// <summary>
        /// 说明：商品条码（SKU条码）
        /// </summary>
        public string barCode { get; set; }
        /// <summary>
        /// 说明：市场价
        /// </summary>
        public string mktPrice { get; set; }
        /// <summary>
        /// 说明：成本价
        /// </summary>
        public string Cost { get; set; }
        /// <summary>
        /// 说明：销售价（SKU售价）
        /// </summary>
        public string price { get; set; }
        /// <summary>
        /// 说明：是否上架
        /// 0-no 1-yes
        /// </summary>
        public string isOnsale { get; set; }
        /// <summary>
        /// Name/value spec pairs for this SKU only; this property is null unless the caller assigns
        /// a list.
        /// </summary>
        public List<ParamSpecValue> SpecValue { get; set; }
    }

    public class ParamSpecValue
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Independent of the product types above and referencing none of them. Its IDs, price and unit
    /// are strings, while success is an int that defaults to 0 when unset.
    /// </summary>
    public class ParamPriceTrace
    {
        /// <summary>
        /// 说明：唯一值(一般为：id)
        /// </summary>
        public string procutId { get; set; }
        /// <summary>
        /// 说明：唯一值(一般为：id)
        /// </summary>
        public string skuId { get; set; }
        /// <summary>
        /// 说明：唯一值(一般为：id)
        /// </summary>
        public string skuOwnerID { get; set; }
        public string storeId { get; set; }
        public string price { get; set; }
        public string unit { get; set; }
        ///成功
        public int success { get; set; }
    }
}

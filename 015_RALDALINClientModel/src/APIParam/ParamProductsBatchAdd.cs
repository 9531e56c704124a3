using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIParam
{
    /// <summary>
    /// Payload for adding one product in a batch. It carries identity, prices, validity and
    /// multi-unit data.
    /// </summary>
    public class ParamProductsBatchAdd
    {
        /// <summary>
        /// 商品外部id
        /// </summary>
        public string outID { get; set; }
        /// <summary>
        /// 运营商 商品id
        /// </summary>
        public string productID { get; set; }
        /// <summary>
        /// 类型id
        /// </summary>
        public string categoryId { get; set; }
        /// <summary>
        /// 品牌id
        /// </summary>
        public string brandId { get; set; }
        public string skuID { get; set; }
        /// <summary>
        /// 商品编号
        /// </summary>
        public string productNo { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string productName { get; set; }
        /// <summary>
        /// 	条形码
        /// </summary>
        public string barCode { get; set; }
        /// <summary>
        /// 装箱数
        /// </summary>
        public string PackageSpec { get; set; }
        /// <summary>
        /// 规格型号
        /// </summary>
        public string model { get; set; }
        /// <summary>
        /// 生产厂家
        /// </summary>
        public string Factory { get; set; }
        /// <summary>
        /// 多单位信息
        /// </summary>
        public List<ProductsAddUnitParam> units { get; set; }
        /// <summary>
        /// 市场价
        /// </summary>
        public string mktPrice { get; set; }
        /// <summary>
        /// 说明：销售价（SKU售价）
        /// </summary>
        public string price { get; set; }
        /// <summary>
        /// 成本价
        /// </summary>
        public string cost { get; set; }
        /// <summary>
        /// 上下架
        /// 1.上架
        /// 0.下架
        /// </summary>
        public string isOnSale { get; set; }
        /// <summary>
        ///  重量
        /// </summary>
        public string weight { get; set; }
        /// <summary>
        /// 保质期天数
        /// </summary>
        public string validityDay { get; set; }
        /// <summary>
        /// 近效期天数
        /// </summary>
        public string nearValidityDay { get; set; }
        /// <summary>
        /// 所有者id
        /// </summary>
        public string ownerID { get; set; }
        public string ownerType { get; set; }
        /// <summary>
        /// 是否开启批次管理
        /// </summary>
        public string IsEnableBatch { get; set; } = "0";

        /// <summary>
        /// 是否开启序列号管理
        /// </summary>
        public string IsEnableSerial { get; set; } = "0";

    }

    public class ProductsAddUnitParam
    {
        /// <summary>
        /// 单位名称
        /// </summary>
        public string unitName { get; set; }
        /// <summary>
        /// 换算率 (基本单位数量=换算率*当前单位数量)
        /// </summary>
        public string unitRate { get; set; }
        /// <summary>
        /// 价格
        /// </summary>
        public string unitPrice { get; set; }
        /// <summary>
        /// 条码
        /// </summary>
        public string barCode { get; set; }

    }




}

using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 商品查询结果
    /// </summary>
    public class ProductListResult
    {
        /// <summary>
        /// Paging numbers are strings in this reply.
        /// </summary>
        public string total { get; set; }
        public string pageSize { get; set; }
        public string pageCount { get; set; }
        public string currentPage { get; set; }
        /// <summary>
        /// Each product carries its own units and skuList, and each sku repeats units.
        /// </summary>
        public List<Product> productsList { get; set; }
    }

    #region //商品详细

    /// <summary>
    /// 商品单位
    /// </summary>
    public class Unit
    {
        public string name { get; set; }

        /// <summary>
        /// Conversion from this unit to baseUnit, held as text and parsed by callers.
        /// </summary>
        public string rate { get; set; }

        public string baseUnit { get; set; }

        /// <summary>
        /// 价格
        /// </summary>
        public string price { get; set; }

        /// <summary>
        /// barCode
        /// </summary>
        public string barCode { get; set; }

        /// <summary>
        /// 单位Id
        /// </summary>
        public string ErpUnitId { get; set; }
    }

    /// <summary>
    /// sku的库存
    /// </summary>
    public class SkuStock
    {
        /// <summary>
        /// One entry per storage; a sku with stock in several storages has several entries.
        /// </summary>
        public string storageID { get; set; }

        /// <summary>
        /// 数量
        /// </summary>

        public string qty { get; set; }
    }

    /// <summary>
    /// 单规格商品规格对象
    /// </summary>
    public class Sku
    {
        /// <summary>
        /// skuID
        /// </summary>
        public string skuID { get; set; }

        /// <summary>
        /// productID
        /// </summary>
        public string productID { get; set; }


        /// <summary>
        /// skuNo
        /// </summary>
        public string skuNo { get; set; }

        /// <summary>
        /// skuName
        /// </summary>
        public string skuName { get; set; }

        /// <summary>
        /// 价格
        /// </summary>
        public string price { get; set; }

        /// <summary>
        /// 市场价
        /// </summary>
        public string mktPrice { get; set; }

        /// <summary>
        /// 成本
        /// </summary>
        public string cost { get; set; }

        /// <summary>
        /// barCode
        /// </summary>
        public string barCode { get; set; }

        /// <summary>
        /// Free text describing the sku spec.
        /// </summary>
        public string specification { get; set; }

        /// <summary>
        /// 图片
        /// </summary>
        public string skuPicture { get; set; }

        /// <summary>
        /// 归正归属(0,公司自营，1，个人商户)
        /// </summary>
        public string ownerType { get; set; }

        /// <summary>
        /// 归属ID
        /// </summary>
        public string ownerID { get; set; }

        /// <summary>
        /// 归属编号
        /// </summary>
        public string ownerNo { get; set; }

        /// <summary>
        /// 归属名称
        /// </summary>
        public string ownerName { get; set; }

        /// <summary>
        /// 单位列表
        /// </summary>
        public List<Unit> units { get; set; }

        /// <summary>
        /// skuStockList
        /// </summary>
        public List<SkuStock> skuStockList { get; set; }

        /// <summary>
        /// 包装方式
        /// </summary>
        public string packageSpec { get; set; }

        /// <summary>
        /// 产地
        /// </summary>
        public string productArea { get; set; }
    }

    /// <summary>
    /// 商品对象
    /// </summary>
    public class Product
    {
        /// <summary>
        /// productID
        /// </summary>
        public string productID { get; set; }
        /// <summary>
        /// productNo
        /// </summary>
        public string productNo { get; set; }

        /// <summary>
        /// barCode
        /// </summary>
        public string barCode { get; set; }

        /// <summary>
        /// productName
        /// </summary>
        public string productName { get; set; }
        /// <summary>
        /// 归正归属(0,公司自营，1，个人商户)
        /// </summary>
        public string ownerType { get; set; }
        /// <summary>
        /// 归属ID
        /// </summary>
        public string ownerID { get; set; }    /// <summary>
        /// 基本单位
        /// </summary>
        public string unit { get; set; }

        /// <summary>
        /// 商品类型
        /// </summary>
        public string productType { get; set; }
        /// <summary>
        /// 分类ID
        /// </summary>
        public string productClass { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public string productBrand { get; set; }
        /// <summary>
        /// 产地
        /// </summary>
        public string productArea { get; set; }
        /// <summary>
        /// 是否上架
        /// </summary>
        public string isonsale { get; set; }
        /// <summary>
        /// 是否在回收站，0，否，1，是
        /// </summary>
        public string inrecycled { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string created { get; set; }
        /// <summary>
        /// 修改时间
        /// </summary>
        public string modified { get; set; }
        /// <summary>
        /// 图片
        /// </summary>
        public string productPicture { get; set; }
        /// <summary>
        /// 包装方式
        /// </summary>
        public string packageSpec { get; set; }

        /// <summary>
        /// 规格商品列表
        /// </summary>
        public List<Sku> skuList { get; set; }
        /// <summary>
        /// 单位列表
        /// </summary>
        public List<Unit> units { get; set; }
    }
    #endregion

}

using System.Collections.Generic;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 大数据查询商品相关返回
    /// </summary>
    public class ReportGetBigDataProductInfoResult
    {
        /// <summary>
        /// 商品数量
        /// </summary>
        public int productCount { get; set; }

        /// <summary>
        /// 上架数量
        /// </summary>
        public int upProductCount { get; set; }

        /// <summary>
        /// 品牌数量
        /// </summary>
        public int brandCount { get; set; }

        /// <summary>
        /// 上架品牌
        /// </summary>
        public int upBrandCount { get; set; }

        /// <summary>
        /// 空货号数量
        /// </summary>
        public int emptyProductCount { get; set; }

        /// <summary>
        /// 滞销商品数量
        /// </summary>
        public int unsaleProductCount { get; set; }

        /// <summary>
        /// 商品销售额
        /// </summary>
        public decimal productSaleTotal { get; set; }

        /// <summary>
        /// 品牌销售情况
        /// </summary>
        public List<BigDataBrandSaleDetail> brandSaleDetail { get; set; }

        /// <summary>
        /// 库存总数量
        /// </summary>
        public int storageCount { get; set; }

        /// <summary>
        /// 商品库存总金额
        /// </summary>
        public decimal storageGoodsCount { get; set; }
    }

    /// <summary>
    /// 品牌销售明细
    /// </summary>
    public class BigDataBrandSaleDetail
    {
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string brandName { get; set; }

        /// <summary>
        /// 销售额
        /// </summary>
        public decimal saleTotal { get; set; }
    }
}

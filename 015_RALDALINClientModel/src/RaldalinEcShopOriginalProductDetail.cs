using System;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 终端店铺商品条码原始信息
    /// </summary>
    public class RaldalinEcShopOriginalProductDetail: RaldalinTableBase
    {
        /// <summary>
        /// 商品ID
        /// </summary>
        public string EcShopProductId { get; set; }
        /// <summary>
        /// 商品编号
        /// </summary>
        public string EcShopProductNo { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string EcShopProductName { get; set; }

        /// <summary>
        /// 商品在商城的状态字段
        /// </summary>
        public int IsEcDeleted { get; set; }

        /// <summary>
        /// 条码ID
        /// </summary>
        public string EcShopSkuId { get; set; }

        /// <summary>
        /// 条码编号
        /// </summary>
        public string EcShopSkuNo { get; set; }

        /// <summary>
        /// 条码表格
        /// </summary>
        public string EcShopSkuName { get; set; }

        /// <summary>
        /// 商品规格
        /// </summary>
        public string Specification { get; set; }

        /// <summary>
        /// 商品对接品牌
        /// </summary>
        public string OwnerId { get; set; }
        /// <summary>
        /// 商品对接品牌编号
        /// </summary>
        public string OwnerNo { get; set; }
        /// <summary>
        /// 商品对接品牌名称
        /// </summary>
        public string OwnerName { get; set; }

        /// <summary>
        /// UpdateTime and CreateTime have no default, so they are DateTime.MinValue until assigned.
        /// </summary>
        public DateTime UpdateTime { get; set; }

        public DateTime CreateTime { get; set; }
    }

    
}

/*
 * Holds a terminal-shop product's ID, number and name with its raw info text, its timestamps and
 * the list of its SKU detail records, on top of RaldalinTableBase. The SKU list has no
 * initializer, so it is null until it is assigned.
 */
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 终端店铺商品原始信息
    /// </summary>
    public class RaldalinEcShopOriginalProduct: RaldalinTableBase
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
        
        public string OriginalInfo { get; set; }

        public DateTime UpdateTime { get; set; }

        public DateTime CreateTime { get; set; }
        
        /// <summary>
        /// 商品的sku列表
        /// RaldalinEcShopOriginalProductDetail
        /// </summary>
        public List<RaldalinEcShopOriginalProductDetail> EcShopSkuList { get; set; }
    }
}

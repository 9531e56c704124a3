using System;

namespace RALDALIN.SDK.BelvaLix.Enum
{
    /// <summary>
    /// Enum InterfaceType
    /// </summary>
    [Serializable]
    public enum InterfaceType
    {
        /// <summary> 网上销售订单. </summary>
        网上销售订单 = 0,

        /// <summary> 网上销售退货. </summary>
        网上销售退货 = 1,

        /// <summary> 网上销售订单取消. </summary>
        网上销售订单取消 = 2,

        /// <summary> 网上销售订单状态. </summary>
        网上销售订单状态 = 3,

        /// <summary> 网上销售订单退货状态. </summary>
        网上销售订单退货状态 = 4,

        /// <summary> 网上销售订单实际发货量. </summary>
        网上销售订单实际发货量 = 5,

        /// <summary> 获取商品实时库存. </summary>
        商品实时库存 = 6,

        /// <summary> 商品价格信息. </summary>
        商品价格信息 = 7,

        /// <summary> 客商信息增量. </summary>
        客商信息增量 = 8,

        /// <summary> 商品信息增量. </summary>
        商品信息增量 = 9,

        /// <summary> 商品价格信息增量. </summary>
        商品价格信息增量 = 10,
    }

}

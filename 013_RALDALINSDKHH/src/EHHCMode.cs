using System.ComponentModel;

namespace RALDALIN.SDK.HH
{
    /// <summary>
    /// 资料分类
    /// </summary>
    public enum EHHCMode
    {
        /// <summary>
        /// 未知
        /// </summary>
        [Description("未知")]
        Unknown = 0,

        /// <summary>
        /// 商品
        /// </summary>
        [Description("商品")]
        P,

        /// <summary>
        /// 往来单位
        /// </summary>
        [Description("往来单位")]
        B,

        /// <summary>
        /// 仓库
        /// </summary>
        [Description("仓库")]
        K,

        /// <summary>
        /// 部门
        /// </summary>
        [Description("部门")]
        D,

        /// <summary>
        /// 职员
        /// </summary>
        [Description("职员")]
        E,

        /// <summary>
        /// 库存
        /// </summary>
        [Description("库存")]
        S,

        /// <summary>
        /// 价格
        /// </summary>
        [Description("价格")]
        PRICE
    }
}

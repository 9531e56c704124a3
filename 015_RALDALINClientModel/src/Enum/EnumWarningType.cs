/*
 * Lists product warning flags as int values 0 through 6, with no gaps.
 */
using System;
using System.ComponentModel;

namespace RALDALIN.Client.Model.Enum
{
    /// <summary>
    /// 商品告警标记类型描述：0=无，1=疑似品牌商的商品但未分享，2=疑似非品牌商的商品已分享
    /// </summary>
    public enum EnumWarningType
    {
        [Description("")]
        None = 0,
        [Description("疑似品牌商的商品但未分享")]
        IsBrandProductButNotShare = 1,
        [Description("疑似非品牌商的商品已分享")]
        IsNotBrandProductButShare = 2,
        /// <summary>
        /// Values 3 to 6 carry no Description attribute, unlike 0 to 2 above.
        /// </summary>
        Doubtful = 3,
        Overflow = 4,
        UnBand = 5,
        BandWarning = 6,
    }
}

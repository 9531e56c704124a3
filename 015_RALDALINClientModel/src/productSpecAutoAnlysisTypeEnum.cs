/*
 * Lists rules for parsing downloaded product specs as values 0 to 4; only the first two carry
 * Description text.
 */
namespace RALDALIN.Client.Model
{
    using System.ComponentModel;

    /// <summary>
    /// 下载商品自动解析规则
    /// </summary>
    public enum productSpecAutoAnlysisTypeEnum
    {
        [Description("根据名称一致")]
        productName=0,
        [Description("根据产品名称相似度")]
        productNameSimilarity=1,
        AnlysisName = 2,
        Level_3 = 3,
        faHuoDanWei = 4,
    }
}

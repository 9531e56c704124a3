/*
 * Gives three maintenance levels the values 0 to 2, each with a Chinese Description.
 */
namespace RALDALIN.Client.Model.CustomField
{
    using System.ComponentModel;

    /// <summary>
    /// 养护级别
    /// </summary>
    public enum QFConserveState
    {
        [Description("常规养护")]
        Normal = 0,

        [Description("重点养护")]
        Important = 1,

        [Description("不需要养护")]
        NoNeed = 2,
    }
}

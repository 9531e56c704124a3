/*
 * Three choices for base-data sync in the guide, none, all or part, each with a display
 * description.
 */
using System.ComponentModel;

namespace RALDALIN.Client.UI.Models.Guide
{
    /// <summary>
    /// 基础同步的设置
    /// </summary>
    public enum EnumGuideSyncSetting
    {
        [Description("不同步")]
        NotSync = 0,
        [Description("全部")]
        AllSync = 1,
        [Description("部分")]
        PartSync = 2
    }
}

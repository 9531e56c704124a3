using System.ComponentModel;

namespace RALDALIN.Client.Model.QueryParam
{
    /// <summary>
    /// 同步原因类型
    /// </summary>
    public enum EUnSyncReasonType
    {
        /// <summary>
        /// 所有
        /// </summary>
        [Description("所有")]
        All = 0,

        /// <summary>
        /// 新增
        /// </summary>
        [Description("新增")]
        Add = 1,

        /// <summary>
        /// 修改
        /// </summary>
        [Description("修改")]
        Update = 2,

        /// <summary>
        /// 删除
        /// </summary>
        [Description("删除")]
        Delete = 3,

        /// <summary>
        /// 编号重复
        /// </summary>
        [Description("编号重复")]
        Repeat = 4,

        /// <summary>
        /// 同步失败
        /// </summary>
        [Description("同步失败")]
        SyncFailed = 5,
    }
}

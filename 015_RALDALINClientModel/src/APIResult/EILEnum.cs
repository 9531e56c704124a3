using System.ComponentModel;

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// #### 创建同步任务类型
    /// </summary>
    public enum EILCode
    {
        /// <summary>
        /// 更新站点
        /// </summary>
        [Description("更新站点")]
        UpdateSite = 0
    }

    /// <summary>
    /// #### 同步任务执行状态
    /// </summary>
    public enum EILState
    {
        /// <summary>
        /// 等待
        /// </summary>
        [Description("等待执行")]
        Waiting = 0,

        /// <summary>
        /// 执行中
        /// </summary>
        [Description("执行中")]
        Running = 1,

        /// <summary>
        /// 成功
        /// </summary>
        [Description("执行成功")]
        Success = 2,

        /// <summary>
        /// 失败
        /// </summary>
        [Description("执行失败")]
        Failed = 3
    }
}

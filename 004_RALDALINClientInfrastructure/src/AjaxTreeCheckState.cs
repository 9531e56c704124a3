namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 树控件 节点Check状态
    /// </summary>
    public enum AjaxTreeCheckState
    {
        /// <summary>
        /// The stored values are the integers shown, so keep them stable.
        /// </summary>
        NoCheck = 0,
        Check = 1,
        HalfCheck = 2
    }
}

namespace RALDALIN.Client.Model.Enum
{
    /// <summary>
    /// Error codes the adapters raise with WMSException (outside its reserved -1..-4 range).
    /// </summary>
    public enum ExceptionErrType
    {
        /// <summary>
        /// 单据查询出错
        /// </summary>
        OrderQueryError = 1
    }
}

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 上载出库单的同步状态（IsSync）：小于0为失败，大于等于0为已上载
    /// </summary>
    public enum ResultStatus
    {
        /// <summary>
        /// Unknow, Fail and ExpCancel are negative, so they count as failures.
        /// </summary>
        Unknow = -2,
        Fail = -1,
        Success = 1,
        Cancel = 2,
        ExpCancel = -3,
    }
}

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 资料同步方式（isSyncProduct、isSyncCustomer）：0为不同步
    /// </summary>
    public enum SyncResourceMode
    {
        /// <summary>
        /// Casting any other stored number succeeds but matches no member.
        /// </summary>
        OFF = 0,
    }
}

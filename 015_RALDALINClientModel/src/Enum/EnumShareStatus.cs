namespace RALDALIN.Client.Model.Enum
{
    /// <summary>
    /// 抽取单据/明细的分享状态（ShareStatus，1为已分享）
    /// </summary>
    public enum EnumShareStatus
    {
        None = 0,
        Share = 1,
        UnShare = 2,
        HaveBands = 3,
        /// <summary>
        /// NoShare is an alias of UnShare, so both equal 2.
        /// </summary>
        NoShare = UnShare,
    }
}

namespace RALDALIN.Client.Model.Enum
{
    /// <summary>
    /// 是否通知（忽略/通知代理商/通知品牌商）
    /// </summary>
    public enum EnumIsNoticeAgent
    {
        /// <summary>
        /// Zero is the ignore choice and also this enum's default value.
        /// </summary>
        IsNoticeNo = 0,
    }
}

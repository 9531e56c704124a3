namespace RALDALIN.Client.Model.Enum
{
    /// <summary>
    /// 上载单据的上载状态（IsSync）
    /// </summary>
    public enum EnumUpState
    {
        /// <summary>
        /// Values are stored in IsSync; zero means not yet uploaded.
        /// </summary>
        EnumNoLoad = 0,
        EnumOnLoaded = 1,
    }
}

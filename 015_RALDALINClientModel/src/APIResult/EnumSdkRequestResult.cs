namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 接口返回码（code）：0为成功
    /// </summary>
    public enum EnumSdkRequestResult
    {
        /// <summary>
        /// Non-zero codes have no member, so Enum.IsDefined returns false for them.
        /// </summary>
        Success = 0,
    }
}

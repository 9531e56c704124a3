namespace RALDALIN.Client.Model.Enum
{
    /// <summary>
    /// WMS回传异常编码
    /// </summary>
    public enum EnumErrorWMSCode
    {
        /// <summary>
        /// Codes start at 1, and ToString returns the Chinese member name.
        /// </summary>
        参数不合法 = 1,
        接口调用出错 = 2,
        系统错误 = 3,
    }
}

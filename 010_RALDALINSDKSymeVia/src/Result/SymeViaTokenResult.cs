namespace RALDALIN.SDK.SymeVia.Result
{
    /// <summary>
    /// 专版Token调用结果
    /// </summary>
    public class SymeViaTokenResult
    {
        /// <summary>
        /// 用户令牌
        /// </summary>
        public string Token { get; set; }
        /// <summary>
        /// 用户令牌到期时间
        /// </summary>
        public string ExpireTime { get; set; }
    }
}

namespace RALDALIN.SDK.BelvaLix.Param
{
    /// <summary>
    /// 接口基础参数
    /// </summary>
    public interface IBaseApiRequest
    {
        /// <summary>
        /// 访问密钥
        /// </summary>
        string Appkey { get; set; }

        /// <summary>
        /// 时间戳
        /// </summary>
        string TimeStamp { get; set; }

        /// <summary>
        /// 参数
        /// </summary>
        string Data { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        string Sign { get; set; }
    }
}

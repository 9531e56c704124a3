namespace RALDALIN.Client.Model.LANMENEX
{
 /// <summary>
    /// 结算方式参数
    /// </summary>
    public class STypeQueryParam : BaseQueryParam
    {
        /// <summary>
        /// 业务员
        /// </summary>
        public string stypeName { get; set; }

    }
}

namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    /// <summary>
    /// Base data lookup that can match on code or on name.
    /// </summary>
    public class ParamBasicDataQuery : RENMETRAParamQueryBase
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string UserCode { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string FullName { get; set; }
    }
}

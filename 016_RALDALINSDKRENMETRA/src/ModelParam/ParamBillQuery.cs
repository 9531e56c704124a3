namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    /// <summary>
    /// Bill lookup by type, code or number. Vchcode is a string here, though it is int elsewhere.
    /// </summary>
    public class ParamBillQuery : RENMETRAParamQueryBase
    {
        /// <summary>
        /// 单据类型
        /// </summary>
        public int VchType { get; set; }
        /// <summary>
        /// 单据代码
        /// </summary>
        public string Vchcode { get; set; }
        /// <summary>
        /// 单据编号
        /// </summary>
        public string Number { get; set; }
    }
}

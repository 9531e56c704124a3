namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    /// <summary>
    /// 出库单序列号信息
    /// </summary>
    public class ParamOutOrderAddDetailSerialno
    {
        /// <summary>
        /// 序列号
        /// </summary>
        public string sn { get; set; }

        /// <summary>
        /// 备注信息
        /// </summary>        
        public string comment { get; set; }
    }
}

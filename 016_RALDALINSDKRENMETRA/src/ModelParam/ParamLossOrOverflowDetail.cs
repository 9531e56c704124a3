using System.Collections.Generic;

namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    /// <summary>
    /// Loss or overflow detail line. kusercode and kfullname are local only.
    /// </summary>
    public class ParamLossOrOverflowDetail : RENMETRAParamBillDetailBase
    {
        /// <summary>
        /// 未写数据库使用
        /// </summary>
        public string kusercode { get; set; }
        /// <summary>
        /// 未写数据库使用
        /// </summary>
        public string kfullname { get; set; }
        /// <summary>
        /// 计量编码
        /// </summary>
        public string billunit { get; set; }
        /// <summary>
        /// 计量名称
        /// </summary>
        public string unitname { get; set; }
        /// <summary>
        /// 串号
        /// </summary>
        public List<ParamSerialNo> serialno { get; set; }
    }
}

using System.Collections.Generic;

namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    /// <summary>
    /// Outbound detail line. It has no unitname, unlike the other detail types.
    /// </summary>
    public class ParamOutOrderAddDetail : RENMETRAParamBillDetailBase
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
        /// 串号
        /// </summary>
        public List<ParamSerialNo> serialno { get; set; }
    }
}

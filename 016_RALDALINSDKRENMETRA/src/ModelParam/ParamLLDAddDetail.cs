using System.Collections.Generic;

namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    /// <summary>
    /// Requisition detail line. sourcedlyorder3 refers to a row of the consolidated source bill.
    /// </summary>
    public class ParamLLDAddDetail : RENMETRAParamBillDetailBase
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
        /// 使用部门编码
        /// </summary>
        public string kusercode2 { get; set; }
        /// <summary>
        /// 使用部门名称
        /// </summary>
        public string kfullname2 { get; set; }
        /// <summary>
        /// 计量编码
        /// </summary>
        public string billunit { get; set; }
        /// <summary>
        /// 统领单明细代码
        /// </summary>
        public int sourcedlyorder3 { get; set; }
        /// <summary>
        /// 串号
        /// </summary>
        public List<ParamSerialNo> serialno { get; set; }
    }
}

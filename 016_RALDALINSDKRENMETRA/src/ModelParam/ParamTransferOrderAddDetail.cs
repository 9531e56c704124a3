using System.Collections.Generic;

namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    /// <summary>
    /// Transfer detail line. kusercode2 names the outgoing warehouse when the associated-product
    /// mode is on.
    /// </summary>
    public class ParamTransferOrderAddDetail : RENMETRAParamBillDetailBase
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
        /// 供应商仓库编码
        /// 用于关联商品模式 调出仓库
        /// </summary>
        public string kusercode2 { get; set; }
        /// <summary>
        /// 供应商仓库名称
        /// </summary>
        public string kfullname2 { get; set; }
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

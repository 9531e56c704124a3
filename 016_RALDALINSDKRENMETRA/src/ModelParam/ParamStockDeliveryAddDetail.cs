using System.Collections.Generic;

namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    /// <summary>
    /// Delivery detail line. psusercode and psfullname name the outgoing warehouse.
    /// </summary>
    public class ParamStockDeliveryAddDetail : RENMETRAParamBillDetailBase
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
        /// 调出仓库编码
        /// </summary>
        public string psusercode { get; set; }
        /// <summary>
        /// 调出仓库名称
        /// </summary>
        public string psfullname { get; set; }
        /// <summary>
        /// 串号
        /// </summary>
        public List<ParamSerialNo> serialno { get; set; }
    }
}

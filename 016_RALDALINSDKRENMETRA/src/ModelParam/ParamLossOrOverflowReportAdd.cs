/*
 * Loss or overflow report request: adds difatypename and item lines to the bill base, and has no
 * settle list.
 */
using System.Collections.Generic;

namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    public class ParamLossOrOverflowReportAdd: RENMETRAParamBillBase
    {
        /// <summary>
        /// 出库类型名称
        /// </summary>
        public string difatypename { get; set; }
        /// <summary>
        /// 明细
        /// </summary>
        public List<ParamLossOrOverflowDetail> detail { get; set; }
        
    }
}

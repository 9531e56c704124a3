/*
 * Other inbound bill request: difatypename, detail lines and settle payment rows on the bill base.
 * settlebusercode and settlebfullname hide the base's "" defaults, so they start null.
 */
using System.Collections.Generic;

namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    public class ParamOtherInOrder: RENMETRAParamBillBase
    {
        public string settlebusercode { get; set; }
        public string settlebfullname { get; set; }
        public string difatypename { get; set; }
        /// <summary>
        /// 明细
        /// </summary>
        public List<ParamOtherInOrderDetail> detail { get; set; }
        /// <summary>
        /// 付款明细
        /// </summary>
        public List<ParamSetle> settle { get; set; }
    }
}

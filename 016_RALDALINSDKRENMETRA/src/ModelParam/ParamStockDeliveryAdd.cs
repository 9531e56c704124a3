/*
 * Stock delivery request: item lines on the bill base, with no settle rows and no extra header
 * fields.
 */
using System.Collections.Generic;

namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    public class ParamStockDeliveryAdd : RENMETRAParamBillBase
    {
        /// <summary>
        /// 明细
        /// </summary>
        public List<ParamStockDeliveryAddDetail> detail { get; set; }


    }
}

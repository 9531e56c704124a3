/*
 * Sales return request: item lines and settle payment rows on the bill base, and nothing else.
 */
using System.Collections.Generic;

namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    public class ParamSaleOrderReturn: RENMETRAParamBillBase
    {
        public List<ParamSaleOrderReturnDetail> detail { get; set; }
        public List<ParamSetle> settle { get; set; }

    }
}

/*
 * Purchase bill request (采购单) on the bill base: detail holds the item lines and settle holds the
 * payment rows.
 */
using System.Collections.Generic;

namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    /// <summary>
    /// 采购单
    /// </summary>
    public class ParamBuyAdd:RENMETRAParamBillBase
    {
        /// <summary>
        /// These two hide the base properties of the same name, so they start null instead of "",
        /// and a reference typed as the base reads the base copies.
        /// </summary>
        public string settlebusercode { get; set; }
        public string settlebfullname { get; set; }
        /// <summary>
        /// 明细
        /// </summary>
        public List<ParamBuyAddDetail> detail { get; set; }
        /// <summary>
        /// 付款明细
        /// </summary>
        public List<ParamSetle> settle { get; set; }

    }
}

/*
 * Sale order input: bill-level fields come from RENMETRAParamBillBase, with a list of detail lines
 * and a dictionary of user-defined strings keyed by int.
 */
using System.Collections.Generic;

namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    public class ParamSaleOrderAdd : RENMETRAParamBillBase
    {
        public List<ParamSaleOrderAddDetail> detail { get; set; }
        public Dictionary<int, string> userdefine { get; set; }
    }
    /// <summary>
    /// 添加销货单明细
    /// </summary>
    public class ParamSaleOrderAddDetail : RENMETRAParamBillDetailBase
    {
        public string bomtype { get; set; }
        public string kusercode { get; set; }
        public string kfullname { get; set; }
    }
}

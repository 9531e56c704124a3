using System.Collections.Generic;

namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    /// <summary>
    /// Other-outbound bill. nsetcost 1 computes the outbound cost, 0 does not; the documented
    /// default is to compute.
    /// </summary>
    public class ParamOtherOutOrder: RENMETRAParamBillBase
    {
        public string difatypename { get; set; }
        /// <summary>
        /// 出库金额是否按照成本出
        /// 此单是否计算成本  0 不计算 1  计算       
        /// 其他入库：计算也没用。默认不计算
        /// 其他出库：默认计算
        /// </summary>
        public int nsetcost { get; set; } = 1;
        /// <summary>
        /// 明细
        /// </summary>
        public List<ParamOtherOutOrderDetail> detail { get; set; }

        /// <summary>
        /// 付款明细
        /// </summary>
        public List<ParamSetle> settle { get; set; }
        
    }
}

using System.Collections.Generic;
namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    /// <summary>
    /// Requisition bill. kusercode2 is the using department. nsetcost takes only 0 or 1 and
    /// defaults to not costing.
    /// </summary>
    public class ParamLLDAdd : RENMETRAParamBillBase
    {
        /// <summary>
        /// 出库类型名称
        /// </summary>
        public string difatypename { get; set; }
        /// <summary>
        /// 使用部门编码
        /// </summary>
        public string kusercode2 { get; set; }
        /// <summary>
        /// 使用部门名称
        /// </summary>
        public string kfullname2 { get; set; }
        /// <summary>
        /// 此单是否计算成本  0 不计算 1  计算   
        /// 默认不算成本。取值 0或1。
        /// </summary>
        public int nsetcost { get; set; }
        /// <summary>
        /// 明细
        /// </summary>
        public List<ParamLLDAddDetail> detail { get; set; }
        /// <summary>
        /// 付款明细
        /// </summary>
        public List<ParamSetle> settle { get; set; }
    }
}

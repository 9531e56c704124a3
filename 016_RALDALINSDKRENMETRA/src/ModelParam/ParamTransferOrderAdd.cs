using System.Collections.Generic;
namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    /// <summary>
    /// Transfer bill. kusercode2 is the supplier warehouse. userdefine maps a slot number to a
    /// value, for example {21: "order date"}.
    /// </summary>
    public class ParamTransferOrderAdd: RENMETRAParamBillBase
    {
        /// <summary>
        /// 结算对象编码
        /// </summary>
        public string settlebusercode { get; set; }
        /// <summary>
        /// 结算对象编码
        /// </summary>
        public string settlebfullname { get; set; }
        /// <summary>
        /// 出库类型名称
        /// </summary>
        public string difatypename { get; set; }
        /// <summary>
        /// 出库金额是否按照成本出
        /// 此单是否算成本  0 不算 1  算   
        /// </summary>
        public int nsetcost { get; set; }
        /// <summary>
        /// 供应商仓库
        /// </summary>
        public string kusercode2 { get; set; }
        /// <summary>
        /// 供应商仓库名称
        /// </summary>
        public string kfullname2 { get; set; }
        /// <summary>
        /// 明细
        /// </summary>
        public List<ParamTransferOrderAddDetail> detail { get; set; }
        /// <summary>
        /// 付款明细
        /// </summary>
        public List<ParamSetle> settle { get; set; }
        /// <summary>
        /// 用户自定义
        ///   传参格式{"自定义字段号":"值"} 如 传自定义21 {"21":"订单日期"}
        /// </summary>
        public Dictionary<int, string> userdefine { get; set; }
    }
}

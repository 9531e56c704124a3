/*
 * Outbound bill request on the bill base with detail lines, settle rows and userdefine, which maps
 * a custom field number to its value; difatypename starts as "" rather than null.
 */
using System.Collections.Generic;

namespace RALDALIN.SDK.RENMETRA.ModelParam
{
    public class ParamOutOrderAdd: RENMETRAParamBillBase
    {
        public string difatypename {get;set;} = "";

        /// <summary>
        /// 明细
        /// </summary>
        public List<ParamOutOrderAddDetail> detail { get; set; }
        /// <summary>
        /// 付款明细
        /// </summary>
        public List<ParamSetle> settle { get; set; }
        /// <summary>
        /// 用户自定义
        /// {1：U10,2：U11}传参格式举例：{"自定义字段号":"值"}
        ///  传自定义21：{"21":"订单日期"}
        /// </summary>
        public Dictionary<int, string> userdefine { get; set; }
    }
}

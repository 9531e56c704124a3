/*
 * Holds a single string option for automatically downloading new customers.
 */
using Newtonsoft.Json;

namespace RALDALIN.Client.Model.ExtCfg.ExtendConfig
{
    /// <summary>
    /// Its Description gives the matching rule: equal name, number or mobile.
    /// </summary>
    public class HYSWExtendConfig : BaseExtendedConfig
    {
        /// <summary>
        ///  (客户名称相同、编号相同、手机号相同）自动设置对应关系
        /// </summary>
        [System.ComponentModel.Description("(客户名称相同、编号相同、手机号相同）自动设置对应关系")]
        [Name("自动下载新客户")]
        public string autoDownLoadCustomer { set; get; }
    }
}

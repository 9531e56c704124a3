using System.ComponentModel;

namespace RALDALIN.Client.Business.Sync.ERP.Version
{
    /// <summary>
    /// 订单是否计算税额枚举
    /// </summary>
    public enum OrderTaxType
    {
        /// <summary>
        /// 不计算税额
        /// </summary>
        [Description("不计算税额")]
        none = 0,
        /// <summary>
        /// ERP税额=商城结算金额*ERP税率
        /// </summary>
        [Description("ERP税额=商城结算金额*ERP税率，ERP含税金额=商城结算金额+(商城结算金额*ERP税率)")]
        Positive = 1,

        /// <summary>
        /// ERP税额=商城结算金额-{商城结算金额/(1+ERP税率)}
        /// </summary>
        [Description("ERP税额=商城结算金额-{商城结算金额/(1+ERP税率)}，ERP含税金额=商城结算金额")]
        Counter = 2
    }
}

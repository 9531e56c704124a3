using System.ComponentModel;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 往来账款-经营异常预警-收款相关客户排序方式
    /// </summary>
    public enum ECustomerBizWarningPayOrderBy
    {
        /// <summary>
        /// 默认
        /// </summary>
        [Description("默认")]
        cusId = 0,
        /// <summary>
        /// 欠收金额
        /// </summary>
        [Description("欠收金额")]
        cusOweTotal = 1,
        /// <summary>
        /// 欠收金额降序
        /// </summary>
        [Description("欠收金额降序")]
        cusOweTotalDesc = 2,
    }
}

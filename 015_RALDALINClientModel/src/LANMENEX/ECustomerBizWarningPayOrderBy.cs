/*
 * Lists customer sort orders for the business warning report as int codes 0 to 17.
 */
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
        /// <summary>
        /// Values 3 to 10 add orders with no Description attribute.
        /// </summary>
        应收金额由高到低 = 3,
        应收金额由低到高 = 4,
        按客户ID升序 = 5,
        按欠款升序 = 6,
        按欠款降序 = 7,
        客户编码正序 = 8,
        欠款金额正序 = 9,
        欠款金额倒序 = 10,
        /// <summary>
        /// Default aliases cusId, so both are 0; no member takes 11, and numbering resumes at 12.
        /// </summary>
        Default = cusId,
        ListAsc = 12,
        ListDesc = 13,
        cpm = 14,
        客户编码升序 = 15,
        应付金额升序 = 16,
        应付金额降序 = 17,
    }
}

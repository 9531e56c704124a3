/*
 * Lists salesperson sort orders as int codes from 0 to 60, where several spellings of one sort key
 * hold different numbers; only 0 to 10 carry Description text.
 */
using System.ComponentModel;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 往来账款-业务员表现-业务员排序方式
    /// </summary>
    public enum EEmpSaleResultOrderBy
    {
        /// <summary>
        /// 默认
        /// </summary>
        [Description("默认")]
        empId = 0,
        /// <summary>
        /// 新增客户数
        /// </summary>
        [Description("新增客户数")]
        addCustomerCount = 1,
        /// <summary>
        /// 新增客户数降序
        /// </summary>
        [Description("新增客户数降序")]
        addCustomerCountDesc = 2,
        /// <summary>
        /// 下单客户数
        /// </summary>
        [Description("下单客户数")]
        buyCustomerCount = 3,
        /// <summary>
        /// 下单客户数降序
        /// </summary>
        [Description("下单客户数降序")]
        buyCustomerCountDesc = 4,
        /// <summary>
        /// 下单笔数
        /// </summary>
        [Description("下单笔数")]
        billCount = 5,
        /// <summary>
        /// 下单笔数降序
        /// </summary>
        [Description("下单笔数降序")]
        billCountDesc = 6,
        /// <summary>
        /// 下单金额
        /// </summary>
        [Description("下单金额")]
        billTotal = 7,
        /// <summary>
        /// 下单金额降序
        /// </summary>
        [Description("下单金额降序")]
        billTotalDesc = 8,
        /// <summary>
        /// 回款金额
        /// </summary>
        [Description("回款金额")]
        ABillTotal = 9,
        /// <summary>
        /// 回款金额降序
        /// </summary>
        [Description("回款金额降序")]
        ABillTotalDesc = 10,
        /// <summary>
        /// Chinese-named orders take 11 to 32 in sequence; none aliases an earlier member, so each
        /// is a separate code.
        /// </summary>
        员工编号 = 11,
        新增客户数由低到高 = 12,
        新增客户数由高到低 = 13,
        有效交易客户数由低到高 = 14,
        有效交易客户数由高到低 = 15,
        销售单数由低到高 = 16,
        销售单数由高到低 = 17,
        销售金额由低到高 = 18,
        销售金额由高到低 = 19,
        平均单价由低到高 = 20,
        平均单价由高到低 = 21,
        按员工ID升序 = 22,
        按加新客户数升序 = 23,
        按加新客户数降序 = 24,
        按下单客户数升序 = 25,
        按下单客户数降序 = 26,
        按单据笔数升序 = 27,
        按单据笔数降序 = 28,
        按单据实际金额升序 = 29,
        按单据实际金额降序 = 30,
        按应收金额升序 = 31,
        按应收金额降序 = 32,
        /// <summary>
        /// Default aliases empId and equals 0, so no member has 33 and numbering resumes at 34.
        /// </summary>
        Default = empId,
        AddCustomerCountAsc = 34,
        /// <summary>
        /// AddCustomerCountDesc differs from addCustomerCountDesc only by letter case, yet is 35,
        /// not 2, so a case-sensitive Enum.Parse of either name gives a different code.
        /// </summary>
        AddCustomerCountDesc = 35,
        buyCustomerCountAsc = 36,
        billCountAsc = 37,
        billTotalAsc = 38,
        ABillTotalAsc = 39,
        /// <summary>
        /// Prefix forms repeat the same sort keys with new codes, so descBillCount is 45 while
        /// billCountDesc above is 6; callers must send the exact number they mean.
        /// </summary>
        ascAddCustomerCount = 40,
        descAddCustomerCount = 41,
        ascBuyCustomerCount = 42,
        descBuyCustomerCount = 43,
        ascBillCount = 44,
        descBillCount = 45,
        ascBillTotal = 46,
        descBillTotal = 47,
        ascABillTotal = 48,
        descABillTotal = 49,
        /// <summary>
        /// Underscore forms are a third numbering, 50 to 60; billCount_desc is 56, distinct from 6
        /// and 45.
        /// </summary>
        empId_asc = 50,
        addCustomerCount_asc = 51,
        addCustomerCount_desc = 52,
        buyCustomerCount_asc = 53,
        buyCustomerCount_desc = 54,
        billCount_asc = 55,
        billCount_desc = 56,
        billTotal_asc = 57,
        billTotal_desc = 58,
        ABillTotal_asc = 59,
        ABillTotal_desc = 60,
    }
}

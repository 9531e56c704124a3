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
    }
}

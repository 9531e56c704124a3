/*
 * Names date groupings: day 0, month 1, with aliases and two extra codes.
 */
using System.ComponentModel;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 往来账款-业务关系统计-日期类型
    /// </summary>
    public enum ReportGetBtypeRelationshipByEmpDateType
    {
        /// <summary>
        /// 每天
        /// </summary>
        [Description("每日")]
        day = 0,
        /// <summary>
        /// 每月
        /// </summary>
        [Description("每月")]
        month = 1,
        /// <summary>
        /// These aliases share day's or month's value and add no codes.
        /// </summary>
        按月统计 = month,
        日 = day,
        /// <summary>
        /// No member uses 2 or 3.
        /// </summary>
        EmpLastMonthSale = 4,
        order = 5,
        按月 = month,
        按日 = day,
    }
}

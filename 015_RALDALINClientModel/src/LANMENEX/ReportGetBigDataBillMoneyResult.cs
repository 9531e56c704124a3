using System.Collections.Generic;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 销售额度分布结果
    /// </summary>
    public class ReportGetBigDataBillMoneyResult
    {
        /// <summary>
        /// 销售额区间(区间起始值)
        /// </summary>
        public List<int> moneySection { get; set; }

        /// <summary>
        /// 单据数量区间(区间起始值)
        /// </summary>
        public List<int> billCountSection { get; set; }

        /// <summary>
        /// 详细数据
        /// </summary>
        public List<ReportGetBigDataBillMoneyResultViewModel> sectionList { get; set; }
    }

    /// <summary>
    /// 销售额度分布结果详情
    /// </summary>
    public class ReportGetBigDataBillMoneyResultViewModel
    {
        /// <summary>
        /// 销售额区间
        /// </summary>
        public int moneySection { get; set; }

        /// <summary>
        /// 单据数量区间
        /// </summary>
        public int billCountSection { get; set; }
    }
}

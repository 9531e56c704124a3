using System.Collections.Generic;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 客户单笔销售数量结果
    /// </summary>
    public class ReportGetBigDatabillQtyResult
    {
        /// <summary>
        /// 数量区间(起始数量)
        /// </summary>
        public List<int> QtySection { get; set; }

        /// <summary>
        /// 销售客户数量统计(根据数量区间统计对应客户数量,销售额区间和单据数量区间与数量区间一一对应)
        /// </summary>
        public List<int> billCountSection { get; set; }
    }
}

using RALDALIN.Client.Model.LANMENEX;
using System;

namespace RALDALIN.Client.Model.QueryParam
{
    /// <summary>
    /// 统计订单数量
    /// </summary>
    public class QueryOrderBillParam
    {
        /// <summary>
        /// Shop whose orders are counted between BeginDate and EndDate.
        /// </summary>
        public int ShopId { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime BeginDate { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime EndDate { get; set; }

    }

}

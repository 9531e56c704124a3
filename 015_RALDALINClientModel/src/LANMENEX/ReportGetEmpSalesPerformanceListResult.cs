using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 业务员客户营业统计返回参数统计对象
    /// </summary>
    public class ReportGetEmpSalesPerformanceListResult
    {
        /// <summary>
        /// EC 员工Id
        /// </summary>
        public string ecEmpId { get; set; }

        /// <summary>
        /// ERP 业务员ID
        /// </summary>
        public string empId { get; set; }

        /// <summary>
        /// ERP 业务员编号
        /// </summary>
        public string empNo { get; set; }

        /// <summary>
        /// ERP 业务员名称
        /// </summary>
        public string empName { get; set; }

        /// <summary>
        /// EC 员工业务单笔数
        /// </summary>
        public string empBillNum { get; set; }

        /// <summary>
        /// EC 员工累计销售数量
        /// </summary>
        public string empSalesNum { get; set; }

        /// <summary>
        /// EC 员工销售单金额
        /// </summary>
        public decimal empSalesTotal { get; set; }

        /// <summary>
        /// EC 员工销售单未税金额
        /// </summary>
        public decimal empSalesUNTotal { get; set; }

        /// <summary>
        /// EC 员工销售折后总额
        /// </summary>
        public decimal empSalesDiscountTotal { get; set; }

        /// <summary>
        /// EC 员工销售单税额
        /// </summary>
        public decimal empSalesTaxedTotal { get; set; }

        /// <summary>
        /// 按员工工号排序号
        /// </summary>
        public string sortNum { get; set; }

        /// <summary>
        /// 销售成本
        /// </summary>
        public decimal costAmount { get; set; }

        /// <summary>
        /// 毛利
        /// </summary>
        public decimal grossProfit { get; set; }

        /// <summary>
        /// Backing field. A value of 0 is treated as unset and triggers computation in the getter.
        /// </summary>
        private decimal _grossProfitRate;

        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal grossProfitRate
        {
            // Computes grossProfit / empSalesDiscountTotal, kept to 4 decimal places, when no rate
            // was set. For example, 30 / 120 = 0.25.
            get
            {
                // A rate that really is 0 is recomputed on each read, because 0 doubles as the
                // "unset" marker.
                if (_grossProfitRate == 0)
                {
                    // A zero discounted total returns 0 without dividing and without caching.
                    if (empSalesDiscountTotal == 0)
                        return 0;
                    // The result is cached, so later changes to grossProfit or
                    // empSalesDiscountTotal are not reflected after the first non-zero read.
                    _grossProfitRate = (grossProfit / empSalesDiscountTotal).ToKeepDecimalPlaces(4, true);

                }
                return _grossProfitRate;
            }
            // An assigned non-zero rate overrides the computed one.
            set
            {
                _grossProfitRate = value; 
            }
        }
    }
}

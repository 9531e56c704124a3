using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 客户营业统计返回参数对象
    /// </summary>
    public class ReportGetCustomerBizInfoListResult
    {
        /// <summary>
        /// EC 客户Id
        /// </summary>
        public string cusId { get; set; }

        /// <summary>
        /// EC 分销版客户ID
        /// </summary>
        public string ecCusId { get; set; }

        /// <summary>
        /// 客户顺序
        /// </summary>
        public string cusNo { get; set; }

        /// <summary>
        /// EC 客户名称
        /// </summary>
        public string cusName { get; set; }

        /// <summary>
        /// EC 客户销售额
        /// </summary>
        public string cusSalesNum { get; set; }

        /// <summary>
        /// EC 客户下单单据数
        /// </summary>
        public string cusBillNum { get; set; }

        /// <summary>
        /// EC 客户销售总额
        /// </summary>
        public decimal cusSalesTotal { get; set; }

        /// <summary>
        /// EC 客户销售未税额
        /// </summary>
        public decimal cusSalesUNTotal { get; set; }

        /// <summary>
        /// EC 客户销售折后总额
        /// </summary>
        public decimal cusSalesDiscountTotal { get; set; }

        /// <summary>
        /// EC 客户销售税额
        /// </summary>
        public decimal cusSalesTaxedTotal { get; set; }

        /// <summary>
        /// 销售成本
        /// </summary> 
        public decimal costAmount { get; set; }

        /// <summary>
        /// 毛利
        /// </summary>
        public decimal grossProfit { get; set; }

        /// <summary>
        /// Backing field. A value of 0 means "not yet set", and the getter then computes the rate.
        /// </summary>
        private decimal _grossProfitRate;

        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal grossProfitRate
        {
            // Returns a rate that was assigned, or computes grossProfit / cusSalesDiscountTotal
            // kept to 4 decimal places. For example, 25 / 200 = 0.1250.
            get
            {
                // A rate that is legitimately 0 looks the same as "unset", so it is recomputed on
                // each read instead of being cached.
                if (_grossProfitRate == 0)
                {
                    // Guards against division by zero. With no discounted sales the rate is 0, and
                    // nothing is cached.
                    if (cusSalesDiscountTotal == 0)
                        return 0;
                    // The divisor is the discounted sales total, not cusSalesTotal. Changing the
                    // divisor changes every reported rate.
                    _grossProfitRate = (grossProfit / cusSalesDiscountTotal).ToKeepDecimalPlaces(4, true);

                }
                // Later reads return this cached value even if grossProfit or
                // cusSalesDiscountTotal change after the first read.
                return _grossProfitRate;
            }
            // A deserialized or assigned non-zero value takes precedence over the computed rate.
            set
            {
                _grossProfitRate = value;
            }
        }

        /// <summary>
        /// 按顾客要求排序号
        /// </summary>
        public string sortNum { get; set; }
        /// <summary>
        /// 客户购买单金额
        /// </summary>
        public decimal lastBillTotal { get; set; }
        /// <summary>
        /// 客户购买日期
        /// </summary>
        public string lastBillDateTime { get; set; }

        /// <summary>
        /// 当月订单金额
        /// </summary>
        public decimal currentMonthBillTotal { get; set; }

        /// <summary>
        /// 当月订单数
        /// </summary>
        public decimal currentMonthBillNum { get; set; }

        /// <summary>
        /// 上月订单金额
        /// </summary>
        public decimal pastMonthBillTotal { get; set; }

        /// <summary>
        /// 上月订单数
        /// </summary>
        public decimal pastMonthBillNum { get; set; }

        /// <summary>
        /// 上上月订单金额
        /// </summary>
        public decimal last2MonthBillTotal { get; set; }

        /// <summary>
        /// 上上月订单数
        /// </summary>
        public decimal last2MonthBillNum { get; set; }
                
        /// <summary>
        /// 订单金额
        /// </summary>
        public decimal billTotal { get; set; }

        /// <summary>
        /// 订单数
        /// </summary>
        public decimal billNum { get; set; }

        /// <summary>
        /// 应收账款
        /// </summary>
        public decimal arTotal { get; set; }

        /// <summary>
        /// 应付账款
        /// </summary>
        public decimal apTotal { get; set; }

        /// <summary>
        /// 预收账款
        /// </summary>
        public decimal yrTotal { get; set; }

        /// <summary>
        /// 预存款
        /// </summary>
        public decimal ypTotal { get; set; }
    }
}

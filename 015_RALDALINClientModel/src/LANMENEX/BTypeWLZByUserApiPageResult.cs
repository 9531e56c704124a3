using Newtonsoft.Json;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 往来账信息返回实体
    /// </summary>
    public class BTypeWLZByUserApiPageResult<T> : ApiPageResult<T>
    {
        /// <summary>
        /// 发生金额合计
        /// </summary>
        public decimal currentMoney { get; set; }

        /// <summary>
        /// 未核销合计
        /// </summary>
        public decimal noCompleteTotal { get; set; }

        /// <summary>
        /// 余额合计
        /// </summary>
        public decimal balance { get; set; }

        /// <summary>
        /// Tells whether the result holds a party category.
        /// </summary>
        public bool hasStype { get; set; }

        /// <summary>
        /// 应收额度
        /// </summary>
        public decimal arlimit { get; set; }
    }
}

using Newtonsoft.Json;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 往来账信息返回实体
    /// </summary>
    public class BTypeWLZApiPageResult<T> : ApiPageResult<T>
    {
        /// <summary>
        /// 应收金额
        /// </summary>
        public decimal arTotal { get; set; }

        /// <summary>
        /// 应付金额
        /// </summary>
        public decimal apTotal { get; set; }

        /// <summary>
        /// 已收金额
        /// </summary>
        public decimal yrTotal { get; set; }

        /// <summary>
        /// 已付金额
        /// </summary>
        public decimal ypTotal { get; set; }

        /// <summary>
        /// 余额
        /// </summary>
        public decimal? balanceTotal { get; set; }

        /// <summary>
        /// 仅供数据从sql转换时使用
        /// </summary>
        [DapperIgnore]
        public string listShowField { get; set; }

    }
}

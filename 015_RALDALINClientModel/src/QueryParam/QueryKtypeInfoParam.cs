/*
 * Paged warehouse query filter: a comma-separated ID list and a flag that excludes those IDs
 * instead of including them.
 */
namespace RALDALIN.Client.Model.QueryParam
{
    public class QueryKtypeInfoParam : QueryPageParam
    {
        /// <summary>
        /// 仓库ID组合逗号分隔
        /// </summary>
        public string KIds { get; set; }
        /// <summary>
        /// 排除KIds，默认包含
        /// </summary>
        public bool excludeKIds { get; set; }
    }
}

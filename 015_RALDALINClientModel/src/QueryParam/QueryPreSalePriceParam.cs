using System.Collections.Generic;

namespace RALDALIN.Client.Model.QueryParam
{
    /// <summary>
    /// Pre-sale price query; its own PageIndex and PageSize are separate from any paging fields in
    /// QueryBaseParam.
    /// </summary>
    public class QueryPreSalePriceParam : QueryBaseParam
    {

        /// <summary>
        /// Price relations used to narrow the query; null and empty are not told apart here.
        /// </summary>
        public List<RaldalinPriceRelations> RaldalinPriceRelations { get; set; }

        /// <summary>
        /// 货品编码 
        /// </summary>
        public string ErpProductNo { get; set; }

        /// <summary>
        /// 货品名称 
        /// </summary>
        public string ErpProductName { get; set; }
        /// <summary>
        /// 查询页数
        /// </summary>
        public int PageIndex { get; set; }
        /// <summary>
        /// 每页行数
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// 单位标识（0否，1是）
        /// </summary>
        public int IsDefaultUnit { get; set; }
        /// <summary>
        /// 页总数
        /// </summary>
        public int PageCount { get; set; }
    }
}

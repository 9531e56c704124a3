/*
 * Paged warehouse query that adds a single warehouse code filter to QueryPageParam.
 */
using RALDALIN.Client.Model.QueryParam;


namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 掌上进销存仓库查询参数
    /// </summary>
    public class ErpWarehouseQueryParam : QueryPageParam
    {
        public string  warehouseCode { get; set; }
    }
}

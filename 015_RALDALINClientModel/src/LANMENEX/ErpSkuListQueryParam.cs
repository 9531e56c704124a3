using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 根据EC的skuId或erpSkuId查询单位信息列表参数
    /// </summary>
    public class ErpSkuListQueryParam : QueryPageParam
    {
        /// <summary>
        /// EC的skuId或erpSkuId,多个以"|"分割
        /// </summary>
        public string skus { get; set; }
    }
}

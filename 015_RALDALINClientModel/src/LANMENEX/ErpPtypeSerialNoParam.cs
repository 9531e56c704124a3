using RALDALIN.Client.Model.QueryParam;
using System.Collections.Generic;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 根据EC的skuId或erpSkuId查询条码集合
    /// </summary>
    public class ErpPtypeSerialNoParam : QueryPageParam
    {
        /// <summary>
        /// EC的skuId列表
        /// </summary>
        public List<string> ecSkus { get; set; }

        /// <summary>
        /// Erp的skuId列表
        /// </summary>
        public List<string> skus { get; set; }

        /// <summary>
        /// Ec仓库编码
        /// </summary>
        public string ecStockNo { get; set; }

        /// <summary>
        /// Erp仓库编码
        /// </summary>
        public string stockNo { get; set; }
    }
}

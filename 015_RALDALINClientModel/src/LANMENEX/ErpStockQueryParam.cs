using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// Erp库存参数
    /// </summary>
    public class ErpStockQueryParam : QueryPageParam
    {
        /// <summary>
        /// Ec货品Id列表 多个用“|”分隔
        /// </summary>
        public string ecSkus { get; set; }

        /// <summary>
        /// Erp货品Id列表 多个用“|”分隔
        /// </summary>
        public string skus { get; set; }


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

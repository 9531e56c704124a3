using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 更新sku 库存信息返回结果
    /// </summary>
    public class UpdateSkuStockResult
    {
        /// <summary>
        /// 更新的库存
        /// </summary>
        public List<skuStockModel> skuStockList { get; set; }
    }

    /// <summary>
    /// 库存信息
    /// </summary>
    public class skuStockModel
    {
        /// <summary>
        /// 库存Id
        /// </summary>
        public string skuId { get; set; }
        /// <summary>
        /// 仓库ID
        /// </summary>
        public string storageID { get; set; }
        /// <summary>
        /// 机构ID
        /// </summary>
        public string ownerID { get; set; }
        /// <summary>
        /// 更新前的库存量
        /// </summary>
        public string oldQty { get; set; }
        /// <summary>
        /// 更新后的库存量
        /// </summary>
        public string newQty { get; set; }
        /// <summary>
        /// 状态码
        /// </summary>
        public string state { get; set; }
        /// <summary>
        /// 说明信息
        /// </summary>
        public string msg { get; set; }
    }
}

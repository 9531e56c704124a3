namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// Erp仓库信息返回实体
    /// </summary>
    public class ErpWarehouseInfo
    {
        /// <summary>
        ///erp仓库Id
        /// </summary>
        public string warehouseId { get; set; }

        /// <summary>
        ///erp仓库编码
        /// </summary>
        public string warehouseCode { get; set; }

        /// <summary>
        ///erp仓库名称
        /// </summary>
        public string warehouseName { get; set; }

        /// <summary>
        ///ec仓库Id
        /// </summary>
        public string ecWarehouseId { get; set; }

        /// <summary>
        ///ec仓库编码
        /// </summary>
        public string ecWarehouseCode { get; set; }

        /// <summary>
        ///ec仓库名称
        /// </summary>
        public string ecWarehouseName { get; set; }
    }
}

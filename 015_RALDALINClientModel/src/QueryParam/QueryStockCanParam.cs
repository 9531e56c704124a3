namespace RALDALIN.Client.Model.QueryParam
{
    /// <summary>
    /// 查询参数实体
    /// </summary>
    public class QueryStockCanParam
    {
        /// <summary>
        /// ERP货品编码
        /// </summary>
        public string ErpProductNo { get; set; }

        /// <summary>
        /// ERP货品名称
        /// </summary>
        public string ErpProductName { get; set; }

        /// <summary>
        /// ERP仓库编码
        /// </summary>
        public string ErpStorageNo { get; set; }

        /// <summary>
        /// ERP仓库名称
        /// </summary>
        public string ErpStorageName { get; set; }



        /// <summary>
        /// ERP查询时间
        /// 格式 yyyy-MM-dd
        /// </summary>
        public string StorageTime { get; set; }

        /// <summary>
        /// 电商数据库ID
        /// </summary>
        public int shopID { get; set; }

        /// <summary>
        /// 当前第几页
        /// </summary>
        public int pageCurrent { get; set; }

        /// <summary>
        /// 每页条数
        /// </summary>
        public int pageSize { get; set; }

        /// <summary>
        /// 查询库存EC上的sku 
        /// 货品编码;分割
        /// </summary>
        public string EcshopSkuIds { get; set; }

        /// <summary>
        /// 是否同步调用
        /// </summary>
        public bool isSyncTask { get; set; }
    }
}

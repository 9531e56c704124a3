using RALDALIN.Client.Model.QueryParam;


namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 招商资料同步 货品信息列表查询实体
    /// </summary>
    public class ErpPtypeSyncInfoList : QueryPageParam
    {
        /// <summary>
        /// 货品分类名称
        /// </summary>
        public string ParName { get; set; } = "";

        /// <summary>
        /// ERP货品编码
        /// </summary>
        public string ErpProductNo { get; set; } = "";

        /// <summary>
        /// ERP货品名称
        /// </summary>
        public string ErpProductName { get; set; } = "";

        /// <summary>
        /// EC货品编码
        /// </summary>
        public string EcProductNo { get; set; } = "";

        /// <summary>
        /// EC货品名称
        /// </summary>
        public string EcProductName { get; set; } = "";


        /// <summary>
        /// 货品原因
        /// </summary>
        public int ReasonType { get; set; }
    }
}

namespace RALDALIN.Client.Model.QueryParam
{
    /// <summary>
    /// Product list query; ParId picks the parent category whose children are listed.
    /// </summary>
    public class QueryPtypeInfoListParam
    {
        /// <summary>
        /// 电商数据库ID
        /// </summary>
        public int ShopId { get; set; }

        /// <summary>
        /// 店铺是否多账套
        /// </summary>
        public int? MultiDbId { get; set; }

        /// <summary>
        /// ERP父级分类ID
        /// </summary>
        public string ParId { get; set; }
        /// <summary>
        /// 只取分类
        /// </summary>
        public bool OnlyType { get; set; }

    }
}

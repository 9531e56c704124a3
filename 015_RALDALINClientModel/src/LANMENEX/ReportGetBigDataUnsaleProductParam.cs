namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 滞销商品列表查询条件
    /// </summary>
    public class ReportGetBigDataUnsaleProductParam : BasePageRequest
    {
        /// <summary>
        /// 滞销天数
        /// </summary>
        public int unsaleDays { get; set; }

        /// <summary>
        /// 排序类型 gdts:滞销天数 kc:库存数量
        /// </summary>
        public string sortType { get; set; }
    }
}

using System.ComponentModel;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 长期滞销排序类型
    /// </summary>
    public enum EGetBigDataUnsaleProductSortType
    {
        /// <summary>
        /// 库存数量升序
        /// </summary>
        [Description("库存数量升序")]
        stockQty = 0,

        /// <summary>
        /// 库存数量降序
        /// </summary>
        [Description("库存数量降序")]
        stockQtyDesc = 1,

        /// <summary>
        /// 滞销天数升序
        /// </summary>
        [Description("滞销天数升序")]
        unsaleDays = 2,

        /// <summary>
        /// 滞销天数降序
        /// </summary>
        [Description("滞销天数降序")]
        unsaleDaysDesc = 3,
        未销售天数由高到低 = 4,
        库存数量由低到高 = 5,
        库存数量由高到低 = 6,
        未销售天数由低到高 = 7,
        stockQtyAsc = 8,
        unsaleDaysAsc = 9,
    }
}

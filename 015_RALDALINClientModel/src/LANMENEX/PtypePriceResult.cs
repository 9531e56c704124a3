using Newtonsoft.Json;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 查询结果
    /// </summary>
    public class PtypePriceResult
    {
        /// <summary>
        /// 计量单位
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// 价格
        /// </summary>
        public decimal Price { get; set; }

        /// <summary>
        /// 是不是基本单位 1是0不是
        /// </summary>
        public int IsBaseUnit { set; get; }
        /// <summary>
        /// 单位比例
        /// </summary>
        public decimal UnitRate { set; get; }
    }
}

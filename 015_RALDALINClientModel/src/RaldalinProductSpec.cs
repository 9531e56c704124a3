namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 商品属性
    /// </summary>
    public class RALDALINProductSpec
    {
        /// <summary>
        /// 属性ID
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// 属性名称
        /// </summary>
        public string SpecName { get; set; }
        /// <summary>
        /// 属性值
        /// </summary>
        public string SpecValue { get; set; }
    }
}

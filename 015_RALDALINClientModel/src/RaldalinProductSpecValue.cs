namespace RALDALIN.Client.Model
{
    /// <summary>
    /// One value of a product attribute, tied to its attribute by SpecId.
    /// </summary>
    public class RALDALINProductSpecValue
    {
        /// <summary>
        /// 值ID
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// 属性id
        /// </summary>
        public int SpecId { get; set; }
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

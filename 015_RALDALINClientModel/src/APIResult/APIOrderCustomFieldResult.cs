namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 返回订单自定义字段
    /// </summary>
    public class APIOrderCustomFieldResult
    {
        /// <summary>
        /// 自定义字段编码
        /// </summary>
        public string fieldCode { get; set; }
        /// <summary>
        /// 自定义字段名称
        /// </summary>
        public string fieldName { get; set; }
        /// <summary>
        /// 自定义字段类型
        /// </summary>
        public string fieldType { get; set; }
        /// <summary>
        /// 是否只读
        /// </summary>
        public int fieldFixed { get; set; } 
    }
}

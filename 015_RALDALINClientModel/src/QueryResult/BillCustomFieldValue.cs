namespace RALDALIN.Client.Model.QueryResult
{
    /// <summary>
    /// 单据自定义字段的值
    /// </summary>
    public class BillCustomFieldValue
    {
        /// <summary>
        /// K3中的字段名称
        /// </summary>
        public string erpColumnName { get; set; }

        /// <summary>
        /// 自定义字段的值
        /// </summary>
        public string erpColumnValue { get; set; }

    }
}

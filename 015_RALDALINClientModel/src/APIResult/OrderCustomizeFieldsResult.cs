/*
 * Holds one custom order field as a code, name and value, all strings.
 */
namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 订单自定义字段
    /// </summary>
    public class OrderCustomizeFieldsResult
    {
        public string fieldCode { get; set; }

        public string fieldName { get; set; }

        public string fieldValue { get; set; }
    }
}

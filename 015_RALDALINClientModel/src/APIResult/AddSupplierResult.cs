/*
 * Mirrors AddEmployeeResult and AddStoreResult field for field, with supplierId as the second
 * identifier.
 */
namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 供应商添加返回对象实体
    /// </summary>
    public class AddSupplierResult
    {
        public string outId { set; get; }

        public string supplierId { set; get; }

        /// <summary>
        /// state is an int, while message carries the text.
        /// </summary>
        public int state { set; get; }

        public string message { set; get; }
    }
}

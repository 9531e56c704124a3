/*
 * Request that removes a department's default warehouse link by department ID.
 */
namespace RALDALIN.Client.Model.Request
{
    public class DeleteRaldalinStypeDefaultStockRequest : BaseRequest
    {
        /// <summary>
        /// ERP部门Id
        /// </summary>
        public string STypeId { get; set; }
    }
}

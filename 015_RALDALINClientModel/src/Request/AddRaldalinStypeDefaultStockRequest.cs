/*
 * Request that links an ERP department to its default ERP warehouse, given as a department ID and
 * a stock ID.
 */
using RALDALIN.Client.Model.Request;

namespace RALDALIN.Client.Model.Request
{
    public class AddRaldalinStypeDefaultStockRequest : BaseRequest
    {
        /// <summary>
        /// ERP部门Id
        /// </summary>
        public string STypeId { get; set; }
        /// <summary>
        /// ERP默认仓库Id
        /// </summary>
        public string StockId { get; set; }
    }
}

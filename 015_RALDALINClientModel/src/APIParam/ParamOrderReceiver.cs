/*
 * Request parameter carrying a single order ID string.
 */
namespace RALDALIN.Client.Model.APIParam
{
    public class ParamOrderReceiver
    {
        /// <summary>
        /// 订单Id
        /// </summary>
        public string orderID { get; set; }

    }
}

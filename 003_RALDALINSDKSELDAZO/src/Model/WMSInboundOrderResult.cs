/*
 * Data payload of InboundOrderAdd replies: order id and code, both strings.
 */
namespace RALDALIN.SDK.SELDAZO.Model
{
    public class WMSInboundOrderResult
    {
        public string orderId { get; set; }
        public string orderCode { get; set; }
    }
}

/*
 * Logs one attempt to update a shop order: the order and ERP numbers, an update tag, the original
 * info sent, the response and an int status.
 */
namespace RALDALIN.Client.Model
{
    public class RaldalinUpdateEcOrderLog
    {
        public int Id { get; set; }
        public int ShopId { get; set; }
        public string OrderId { get; set; }
        public string ErpOrderNo { get; set; }
        public string UpdateTag { get; set; }
        public string OriginalInfo { get; set; }
        public string Response { get; set; }

        public int Status { get; set; }
    }
}

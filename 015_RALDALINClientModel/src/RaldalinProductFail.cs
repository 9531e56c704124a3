/*
 * Records an ERP product that failed for a shop, with a state, a message and a creation time kept
 * as text.
 */
namespace RALDALIN.Client.Model
{
    public class RaldalinProductFail
    {
        public int ID { get; set; }

        public string ErpProductID { get; set; }

        public int shopID { get; set; }

        public string CreateTime { get; set; }

        public string state { get; set; }

        public string message { get; set; }
    }
}

/*
 * Carries a shop id, an mth value and a body, all as plain strings.
 */
namespace RALDALIN.Client.Model.IMParam
{
    public class ServericeParam
    {
        public string shopId { get; set; }

        public string mth { get; set; }


        public string body { get; set; }
    }
}

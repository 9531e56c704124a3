/*
 * A long Id and an int ShopId, with no other members.
 */
namespace RALDALIN.Client.Model
{
    public class RaldalinTableBase
    {
        public long Id { get; set; }

        public int ShopId { get; set; }
    }
}

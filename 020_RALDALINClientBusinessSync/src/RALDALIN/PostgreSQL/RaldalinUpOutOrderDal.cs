/*
 * The PostgreSQL RaldalinUpOutOrderDal adds nothing to its base class.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
    public class RaldalinUpOutOrderDal : global::RALDALIN.Client.Business.Sync.RALDALIN.InterFace.RaldalinUpOutOrderDal
    {
    }
}

/*
 * Adds nothing to InterFace.RaldalinOriginalOrderDal; every member is inherited as is.
 */
namespace RALDALIN.Client.Business.Sync.RALDALIN.TypeIdERP
{
    public class RaldalinOriginalOrderDal : InterFace.RaldalinOriginalOrderDal
    {

    }
}

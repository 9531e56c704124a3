/*
 * Inherits everything from the InterFace RaldalinProductSpecDal and adds nothing.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinProductSpecDal:InterFace.RaldalinProductSpecDal
    {
    }
}

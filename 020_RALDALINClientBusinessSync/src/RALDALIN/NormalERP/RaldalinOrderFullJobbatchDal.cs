/*
 * Adds no members and uses InterFace.RaldalinOrderFullJobbatchDal unchanged.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

namespace RALDALIN.Client.Business.Sync.RALDALIN.NormalERP
{
    public class RaldalinOrderFullJobbatchDal : InterFace.RaldalinOrderFullJobbatchDal
    {
    }
}

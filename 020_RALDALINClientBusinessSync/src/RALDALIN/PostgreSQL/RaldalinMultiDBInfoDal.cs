using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
    /// <summary>
    /// PostgreSQL implementation of the RaldalinMultiDBInfoDal base; it adds no members of its own.
    /// </summary>
    public class RaldalinMultiDBInfoDal: InterFace.RaldalinMultiDBInfoDal
    {
    }
}

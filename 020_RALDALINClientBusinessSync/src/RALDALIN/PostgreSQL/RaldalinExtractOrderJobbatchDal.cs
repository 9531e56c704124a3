using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
    /// <summary>
    /// PostgreSQL implementation of the RaldalinExtractOrderJobbatchDal base; it adds no members of
    /// its own.
    /// </summary>
    public class RaldalinExtractOrderJobbatchDal: InterFace.RaldalinExtractOrderJobbatchDal
    {
    }
}

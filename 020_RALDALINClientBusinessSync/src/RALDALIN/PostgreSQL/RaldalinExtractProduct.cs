using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
    /// <summary>
    /// PostgreSQL implementation of IRaldalinExtractProduct; it adds no members of its own.
    /// </summary>
    public class RaldalinExtractProduct : IRaldalinExtractProduct
    {
    }
}

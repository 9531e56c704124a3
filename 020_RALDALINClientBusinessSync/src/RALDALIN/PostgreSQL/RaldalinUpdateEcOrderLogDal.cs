/*
 * The PostgreSQL form of RaldalinUpdateEcOrderLogDal has no members of its own, so every call runs
 * the base class code.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
    public class RaldalinUpdateEcOrderLogDal : global::RALDALIN.Client.Business.Sync.RALDALIN.InterFace.RaldalinUpdateEcOrderLogDal
    {
    }

}

/*
 * The PostgreSQL form of RaldalinUpInOrderDal adds no members and uses the base class behaviour
 * unchanged.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
    public class RaldalinUpInOrderDal : global::RALDALIN.Client.Business.Sync.RALDALIN.InterFace.RaldalinUpInOrderDal
    {

    }
}

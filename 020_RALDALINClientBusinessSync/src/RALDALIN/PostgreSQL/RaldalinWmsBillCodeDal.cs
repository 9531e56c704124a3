/*
 * The PostgreSQL RaldalinWmsBillCodeDal declares no members and keeps all of the base class
 * behaviour unchanged.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
    public class RaldalinWmsBillCodeDal : global::RALDALIN.Client.Business.Sync.RALDALIN.InterFace.RaldalinWmsBillCodeDal
    {

    }
}

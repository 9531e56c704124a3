/*
 * Declares RaldalinProductShareLogDal on IRaldalinProductShareLogDal, adding no members of its
 * own.
 */
namespace RALDALIN.Client.Business.Sync.RALDALIN.SkuERP
{
    using System.Data.Common;
    using global::RALDALIN.Client.Model;

    using global::RALDALIN.Client.Infrastructure.DataBase;

    public class RaldalinProductShareLogDal : RALDALIN.InterFace.IRaldalinProductShareLogDal
    {
        
    }
}

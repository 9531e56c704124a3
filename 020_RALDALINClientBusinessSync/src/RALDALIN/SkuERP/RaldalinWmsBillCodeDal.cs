/*
 * Declares RaldalinWmsBillCodeDal in the SkuERP namespace with no members, leaving all behaviour
 * to its base class.
 */
using System.Data.Common;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

namespace RALDALIN.Client.Business.Sync.RALDALIN.SkuERP
{
    public class RaldalinWmsBillCodeDal : InterFace.RaldalinWmsBillCodeDal
    {
       
    }
}

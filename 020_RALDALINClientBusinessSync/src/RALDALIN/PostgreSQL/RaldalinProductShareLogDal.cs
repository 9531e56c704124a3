/*
 * Declares a class with no members of its own, based on InterFace.IRaldalinProductShareLogDal.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
    public class RaldalinProductShareLogDal : InterFace.IRaldalinProductShareLogDal
    {
    }
} 

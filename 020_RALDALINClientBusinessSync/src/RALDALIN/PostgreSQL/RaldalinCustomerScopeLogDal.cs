/*
 * Declares the PostgreSQL customer scope log DAL, which adds no members of its own and inherits
 * everything from its InterFace base.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
    public class RaldalinCustomerScopeLogDal : InterFace.RaldalinCustomerScopeLogDal
    {
    }
}

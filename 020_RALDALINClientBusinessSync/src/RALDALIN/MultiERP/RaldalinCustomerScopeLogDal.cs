/*
 * Adds nothing, so it works exactly like InterFace.RaldalinCustomerScopeLogDal.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.RALDALIN.MultiERP
{
    public class RaldalinCustomerScopeLogDal : InterFace.RaldalinCustomerScopeLogDal
    {

    }
}

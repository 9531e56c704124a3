/*
 * Reuses the V99 OrderM2 behaviour unchanged as the V991 OrderM2.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V99;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V991
{
    public class OrderM2 : V99.OrderM2
    {
    }
}

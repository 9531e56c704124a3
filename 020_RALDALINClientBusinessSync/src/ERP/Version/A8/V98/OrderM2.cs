/*
 * Reuses the V97 OrderM2 behaviour unchanged as the V98 OrderM2.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V97;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V98
{
    public class OrderM2 : V97.OrderM2
    {
    }
}

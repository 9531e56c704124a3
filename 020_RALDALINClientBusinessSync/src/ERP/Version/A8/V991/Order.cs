/*
 * Reuses the V99 Order behaviour unchanged as the V991 Order.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V99;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V991
{
    public class Order : V99.Order
    {
    }
}

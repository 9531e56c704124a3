/*
 * Reuses the V99 Price behaviour unchanged as the V991 Price.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V99;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V991
{
    public class Price : V99.Price
    {
    }
}

/*
 * Reuses the V99 Price2 behaviour unchanged as the V991 Price2.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V99;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V991
{
    public class Price2 : V99.Price2
    {
    }
}

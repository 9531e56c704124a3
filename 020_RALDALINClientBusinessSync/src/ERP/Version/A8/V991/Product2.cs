/*
 * Reuses the V99 Product2 behaviour unchanged as the V991 Product2.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V99;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V991
{
    public class Product2 : V99.Product2
    {
    }
}

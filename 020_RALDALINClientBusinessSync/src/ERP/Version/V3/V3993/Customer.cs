/*
 * Inherits the A8 V993 Customer class unchanged, with no overrides.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V993;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3993
{
    public class Customer : ERP.Version.A8.V993.Customer
    {
    }
}

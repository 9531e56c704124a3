/*
 * Declares the customer type for this ERP version, with no members of its own.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;


namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.Base
{
    public class Customer : ICustomer
    {
    }
}

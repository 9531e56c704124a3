/*
 * Empty subclass; all Customer SQL comes from CMSQIIV175 and CMSQIIV170.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV175;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV180
{
    public class Customer : CMSQIIV175.Customer
    {

    }
}

/*
 * Empty subclass; every Price member comes from CMSQIIV175.Price.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV175;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV180
{
    public class Price : CMSQIIV175.Price
    {

    }
}

/*
 * Empty subclass; every Buy member, including getPeriod, comes from CMSQIIV175.Buy.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV175;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV180
{
    public class Buy : CMSQIIV175.Buy
    {

    }
}

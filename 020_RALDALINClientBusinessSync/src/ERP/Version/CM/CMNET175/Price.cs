/*
 * Empty subclass of CMSQIIV175.Price, which itself adds nothing to CMSQIIV170.Price; every member
 * here is inherited unchanged.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.Utils;
namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMNET175
{
    public class Price : CMSQIIV175.Price
    {
    
    }
}

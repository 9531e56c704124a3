/*
 * Empty subclass of CMSQIIV170.Price, which itself adds nothing to Base.Price, so every member
 * here is inherited unchanged.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.Utils;
namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV175
{
    public class Price : CMSQIIV170.Price
    {

    }
}

/*
 * Reuses the CMSQIIV215 purchase logic unchanged and only gives this variant its own type.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;


namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215Multi
{
    public class Buy : CMSQIIV215.Buy
    {
    }
}

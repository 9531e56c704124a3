/*
 * Declares Buy for CMSQIIV208 as an empty subclass of CMSQIIV205.Buy, inheriting all behaviour.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208
{
    public class Buy : CMSQIIV205.Buy
    {
    }
}

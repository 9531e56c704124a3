/*
 * Empty subclass of CMSQIIV185.Price3; nothing is added or overridden, so every Price3 call here
 * runs the inherited base code.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Model.APIParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMNET185
{
    public class Price3 : CMSQIIV185.Price3
    {
     

    }
}

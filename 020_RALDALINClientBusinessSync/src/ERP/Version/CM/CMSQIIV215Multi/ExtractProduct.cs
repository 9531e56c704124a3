using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210.ExtractData;
using RALDALIN.SDK.CM.SQIIV210.Base;
using RALDALIN.SDK.CM.SQIIV210.Request;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.Base;
using RALDALIN.SDK.CM.SQIIV210.Model;
using RALDALIN.SDK.CM.SQIIV210.BLL;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215Multi
{
    /// <summary>
    /// Derives from the shared base product extraction rather than from a version-specific one.
    /// </summary>
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Version.CM.Base.ExtractProduct
    {
       
    }
}

/*
 * Declares no members and uses the CMSQIIV185 WLZ behaviour unchanged here.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.RALDALINClientResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV190
{
    public class WLZ : CMSQIIV185.WLZ
    {
    }
}

/*
 * Declares no members and keeps the CMSQIIV185.Customer2 behaviour as is under the CMSQIIV190
 * namespace.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV180;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV190
{
    public class Customer2 : CMSQIIV185.Customer2
    {
    }
}

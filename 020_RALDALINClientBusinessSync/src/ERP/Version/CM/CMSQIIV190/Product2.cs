/*
 * Declares no members, so Product2 in this namespace runs the inherited CMSQIIV185 Product2 code
 * unchanged.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.RALDALINClientResult;
using RALDALIN.Client.Business.Sync.Utils;
using System;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV190
{
    public class Product2 : CMSQIIV185.Product2
    {
    }
}

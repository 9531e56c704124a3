/*
 * Inherits CMSQIIV205.Product2 without overriding anything, so the 9205 variant uses the base
 * class's Product2 behaviour exactly as it is.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK.RENMETRA.ModelParam;
using System;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9205
{
    public class Product2 : CMSQIIV205.Product2
    {

    }
}

/*
 * Inherits CMSQIIV205.Stock without overriding anything, so stock handling for the 9205 variant
 * follows the base class exactly.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9205
{
    public class Stock : CMSQIIV205.Stock
    {

    }
}

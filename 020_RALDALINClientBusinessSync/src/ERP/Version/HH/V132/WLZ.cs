/*
 * Makes V131.WLZ available as the V132 WLZ, with no added or overridden members, so its behaviour
 * is exactly that class's.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;
using RALDALIN.Client.Model.QueryParam;
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V132
{
    public class WLZ : V131.WLZ
    {
    }
}

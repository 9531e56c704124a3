/*
 * Online128 WLZ sync is an empty subclass of V127 WLZ, so it behaves exactly as that class does.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V127;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Online128
{
    public class WLZ : V127.WLZ
    {
    }
}

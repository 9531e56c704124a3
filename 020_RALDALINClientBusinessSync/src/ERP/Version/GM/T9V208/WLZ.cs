/*
 * WLZ for this version defines nothing new, so every method called on it resolves to T9V205.WLZ or
 * to what that class inherits.
 */
using Newtonsoft.Json;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V208
{
    public class WLZ : T9V205.WLZ
    {
        
    }
}

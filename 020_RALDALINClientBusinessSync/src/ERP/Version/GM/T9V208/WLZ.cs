using Dos.ORM;
using Newtonsoft.Json;
using RALDALIN.Client.Business.Sync.Common;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.RaldalinAction;
using RALDALIN.Client.Model.RaldalinAction.Push;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.Sync.XW;
using RALDALIN.SDK.Base;
using RALDALIN.SDK.XW;
using RALDALIN.SDK.XW.ModelParam;
using RALDALIN.SDK.XW.ModelResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V208
{
    /// <summary>
    /// Account statements for T9V208 behave exactly like T9V205.
    /// </summary>
    public class WLZ : T9V205.WLZ
    {
        
    }
}

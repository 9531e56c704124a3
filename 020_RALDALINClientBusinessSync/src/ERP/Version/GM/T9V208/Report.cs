using Dos.ORM;
using RALDALIN.Client.Business.Sync.Common;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enums;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.Sync.Base;
using RALDALIN.Client.Model.Sync.GM;
using RALDALIN.SDK.XW;
using RALDALIN.SDK.XW.ModelParam;
using RALDALIN.SDK.XW.ModelResult;
using System;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.ERP.Version.CM;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Xml;
using RALDALIN.Client.Model.RaldalinAction;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V208
{
    /// <summary>
    /// Report behaviour for T9V208 is identical to T9V205. New overrides go here when this
    /// version's report queries differ.
    /// </summary>
    public class Report : T9V205.Report
    {
    }
}

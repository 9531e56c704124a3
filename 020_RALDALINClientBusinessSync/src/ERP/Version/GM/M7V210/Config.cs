/*
 * Configuration for this version is T9V210.Config unchanged. Unlike the M7V208 Config, it declares
 * no GetAccounting override.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Web.UI.WebControls;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.M7V210

{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210.Config
    {

    }
}

using System;
using RALDALIN.SDK.XW.ModelResult;
using RALDALIN.SDK.XW.ModelParam;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.RaldalinAction;
using RALDALIN.Client.Model.Sync;
using RALDALIN.SDK.XW;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.Common;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V208
{
    /// <summary>
    /// Purchase bill upload for T9V208 reuses T9V205 unchanged.
    /// </summary>
    public class UploadBuyBill : T9V205.UploadBuyBill
    {
    }
}

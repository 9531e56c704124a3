using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.SDK.JKTPlus;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Helper;
using RALDALIN.Client.Business.Utils;
using RALDALIN.SDK.Alert.Email;
using RALDALIN.SDK.Entities.MyIShopPlus;
using RALDALIN.SDK.Log;
using System;
using System.Data.SqlClient;
using RALDALIN.Client.Model.APIResult;
using NGQuery.Bpm;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.BillItem;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Model.APIParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.M7V210
{
    /// <summary>
    /// M7V210 purchase orders come from the T9V210 type without overrides; base changes apply here
    /// too.
    /// </summary>
    public class Buy : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210.Buy
    {
       
    }
}

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data.OleDb;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// Uses T9V180.Buy unchanged for this version (base class in WLZ.AccountStatements.cs).
    /// </summary>
    public partial class Buy
    {
    }
}

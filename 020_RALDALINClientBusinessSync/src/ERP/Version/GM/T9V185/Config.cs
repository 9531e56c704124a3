using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// T9V180.Config with this version's "18.5" account lookup (both in WLZ.AccountStatements.cs).
    /// </summary>
    public partial class Config
    {
    }
}

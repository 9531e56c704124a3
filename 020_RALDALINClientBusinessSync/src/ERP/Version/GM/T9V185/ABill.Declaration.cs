using System;
using System.Data.SqlClient;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V185
{
    /// <summary>
    /// Uses the base ABill behaviour unchanged for this version.
    /// </summary>
    public partial class ABill : Base.ABill
    {
    }
}

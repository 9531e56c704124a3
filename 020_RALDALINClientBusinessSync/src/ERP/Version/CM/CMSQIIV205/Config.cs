/*
 * Settings class inheriting CMSQIIV200.Config; its one override, GetAccounting, forwards the
 * server, user and password to the base four-argument overload with the fixed string "20.5" and
 * returns that list as is.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.DataBase;
using Newtonsoft.Json;
using System.Data.Odbc;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205
{
    /// <summary>
    /// 参数设置
    /// </summary>
    public class Config : CMSQIIV200.Config
    {

        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            return GetAccounting(dbServer, dbUser, dbPsw, "20.5");
        }

    }
}

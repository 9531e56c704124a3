/*
 * Overrides the three-argument GetAccounting so that it hands the server, user and password to the
 * four-argument overload with "20.5".
 */
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data.OleDb;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V205
{
    public class Config : T9V200.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            return GetAccounting(dbServer, dbUser, dbPsw, "20.5");
        }
    }
}

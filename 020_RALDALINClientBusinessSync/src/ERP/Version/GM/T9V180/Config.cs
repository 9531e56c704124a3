/*
 * Gives this version its account-set lookup. The three-argument GetAccounting override passes the
 * server, user and password on to the base four-argument overload, with "18.0" as the fourth
 * argument.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V180
{
    public class Config : Base.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            return GetAccounting(dbServer, dbUser, dbPsw, "18.0");
        }
    }
}

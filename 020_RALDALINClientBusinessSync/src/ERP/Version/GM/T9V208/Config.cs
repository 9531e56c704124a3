/*
 * Keeps the T9V205 configuration behaviour except that the three-argument GetAccounting passes the
 * fixed version string "20.8" to its four-argument overload.
 */
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V208
{
    public class Config : T9V205.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            return GetAccounting(dbServer, dbUser, dbPsw, "20.8");
        }
    }
}

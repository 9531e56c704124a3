/*
 * Returns the account sets for this edition by calling the inherited four-argument GetAccounting
 * with the version text "18.5" and the given server and credentials.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV180;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV185
{
    public class Config : CMSQIIV180.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            return GetAccounting(dbServer, dbUser, dbPsw, "18.5");
        }
    }
}

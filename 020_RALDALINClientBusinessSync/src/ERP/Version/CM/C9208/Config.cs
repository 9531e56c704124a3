/*
 * Lists accounting sets for this ERP version by calling the inherited lookup with the version
 * string 20.8.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9208
{
    public class Config : CM.CMSQIIV208.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Only the version argument differs from the base overload.
            return GetAccounting(dbServer, dbUser, dbPsw,"20.8");
        }
    }
}

/*
 * Overrides GetAccounting to always return an empty list, whatever server, user and password are
 * given; everything else comes from H7V150Multi Config.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V150Multi
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150Multi.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            return new List<ZTModel>();
        }
    }
}

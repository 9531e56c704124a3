/*
 * Passes the fixed version string "20.5" to the four-argument GetAccounting overload, which does
 * the actual lookup.
 */
using CMSQIIV205 = RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9205
{
    public class Config: CMSQIIV205.Config
    {
        public override System.Collections.Generic.List<Model.ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            return GetAccounting(dbServer, dbUser, dbPsw, "20.5");
        }
    }
}

/*
 * Version 3200 (direct-shipping account set) system parameters: inherits the 9200 logic but always
 * requests the accounting list with "20.0".
 */
using System.Collections.Generic;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C3200
{
    /// <summary>
    /// 3200版本(直运账套)
    /// 系统参数
    /// </summary>
    public class Config : C9200.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            return GetAccounting(dbServer, dbUser, dbPsw, "20.0");

        }
    }
}

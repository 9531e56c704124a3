/*
 * Base configuration with the accounting lookup redirected to the inherited four-argument
 * overload, fixing its last argument to "17.0".
 */
using RALDALIN.Client.Model;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170
{
    /// <summary>
    /// 配置（企业的ERP表数据转换）
    /// </summary>
    public class Config
        : Base.Config
    {

        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            return GetAccounting(dbServer, dbUser, dbPsw, "17.0");
        }

    }
}

/*
 * Keeps the CMSQIIV170 configuration and changes only the accounting lookup.
 */
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV175
{
    /// <summary>
    /// 配置（企业的ERP表数据转换）
    /// </summary>
    public class Config
        : CMSQIIV170.Config
    {

        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Forwards the server, user and password to the inherited overload with "17.5" as the
            // fixed last argument.
            return GetAccounting(dbServer, dbUser, dbPsw, "17.5");
        }

    }
}

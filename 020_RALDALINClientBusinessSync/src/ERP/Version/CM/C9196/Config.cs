/*
 * Keeps the CMSQIIV185 configuration and changes only the accounting lookup.
 */
using System.Collections.Generic;
using RALDALIN.Client.Model;
using System;
using System.Security.Cryptography;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9196
{
    /// <summary>
    /// 配置（企业的ERP表数据转换）
    /// </summary>
    public class Config
        : CMSQIIV185.Config
    {

        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Delegates to the inherited four-argument overload with the same server, user and
            // password, fixing its last argument to "19.6".
            return GetAccounting(dbServer, dbUser, dbPsw, "19.6");
        }

    }
}

/*
 * Keeps the CMSQIIV200 configuration and changes only the accounting lookup, which forwards a
 * fixed string to the inherited overload.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170;
using System.Collections.Generic;
using RALDALIN.Client.Model;
using System;
using System.Security.Cryptography;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9200
{
    /// <summary>
    /// 配置（企业的ERP表数据转换）
    /// </summary>
    public class Config
        : CMSQIIV200.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // The server, user and password pass through unchanged; only the last argument,
            // "20.0", is set here.
            return GetAccounting(dbServer, dbUser, dbPsw, "20.0");
        }
    }
}

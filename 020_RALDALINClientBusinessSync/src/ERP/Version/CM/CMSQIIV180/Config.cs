/*
 * Keeps the CMSQIIV175 configuration and changes only the accounting lookup to pass a different
 * fixed string.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV175;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV180
{
    /// <summary>
    /// 配置（企业的ERP表数据转换）
    /// </summary>
    public class Config
        : CMSQIIV175.Config
    {

        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Same forwarding as the base overrides, with "18.0" as the fourth argument to the
            // inherited overload.
            return GetAccounting(dbServer, dbUser, dbPsw, "18.0");
        }




    }
}

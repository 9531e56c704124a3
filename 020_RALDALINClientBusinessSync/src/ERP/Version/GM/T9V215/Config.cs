/*
 * Overrides the T9V210 accounting lookup so that the ERP version is taken from the request's
 * erpversion parameter, with 21.5 as the default, before calling the version-aware GetAccounting
 * overload.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210;
using RALDALIN.Client.Model;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure;
namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V215
{

    public class Config : T9V210.Config
    {
        /// <summary>
        /// 获取完成的会计科目（包括一级科目和二级科目）
        /// </summary>
        /// <returns></returns>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            var version = "21.5";//默认21.5
            var retVersion = WebHelper.GetRequestParam("erpversion");//agetcfg接口请求时带的erp版本号
            if (!string.IsNullOrEmpty(retVersion) && retVersion.Length > 3)
            {
                retVersion = retVersion.Replace("Multi", "");
                // Example: "T9V215Multi" loses "Multi" and becomes "T9V215"; its last three
                // characters, "215", become "21.5" on the next line.
                retVersion = retVersion.Trim().Substring(retVersion.Length - 3, 3);
                version = retVersion.Substring(0, 2) + "." + retVersion.Substring(2, 1);
            }
            return GetAccounting(dbServer, dbUser, dbPsw, version);
        }
    }
}

/*
 * Overrides the accounting lookup to build a version string from the erpversion request parameter,
 * defaulting to "21.5", and passes it to the base overload.
 */
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure;

using RALDALIN.Client.Model;

//Ver 2.15
namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215
{
    public class Config : Version.CM.CMSQIIV210.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            string ver = "21.5";
            string stringver = WebHelper.GetRequestParam("erpversion"); //CM版本号由插件传入
            if (!string.IsNullOrEmpty(stringver) && stringver.Length > 3)
            {
                stringver = stringver.Replace("Multi", "");
                // For erpversion "CMMulti215", removing Multi gives "CM215", the last three
                // characters are "215", and ver becomes "21.5".
                stringver = stringver.Trim().Substring(stringver.Length - 3, 3);
                ver = stringver.Substring(0, 2) + "." + stringver.Substring(2, 1);
            }

            return GetAccounting(dbServer, dbUser, dbPsw, ver);
        }
    }
}

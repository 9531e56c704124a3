/*
 * Returns the logged-in shop's VersionName and dbname app settings, plus a version string taken
 * from the name field in ~/UI/JS/v.js.
 */
using RALDALIN.Client.UI.Models.MiniApi;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryResult;
using System.Text.RegularExpressions;
using System.IO;

namespace RALDALIN.Client.UI.MiniAPI
{
    [CheckLogin]
    public class Config
    {
        /// <summary>
        /// 获取配置信息
        /// </summary>
        /// <returns></returns>
        public object GetUserConfigInfo()
        {
            var shopId = LoginUser.getLoginShopId.ToString();
            var enterprise = WebConfigHelper.GetappSettings(shopId, "VersionName");
            var erpType = WebConfigHelper.GetappSettings(shopId, "dbname");
            var version = this.getVersionCode();
            return new
            {
                enterprise = enterprise,
                version = version,
                erpType = erpType
            };

        }
        /// <summary>
        /// 小程序的 erp 版本
        /// </summary>
        /// <returns></returns>
        private string getVersionCode()
        {
            //获取版本号
            var str = File.ReadAllText(System.Web.HttpContext.Current.Server.MapPath("~/UI/JS/v.js"));
            // .* is greedy and stops only at a line break, so name: "a", x: "b" captures
            // everything from a up to b, while name: "a" captures just a; File.ReadAllText throws
            // if the file is missing.
            var regexStr = "name:\\s{0,}\\\"(?<VERSION>.*)\\\"";
            var match = Regex.Match(str, regexStr);
            // With no name match, the version is an empty string.
            if (!match.Success)
                return "";
            return match.Groups["VERSION"].Value;
        }
    }
}

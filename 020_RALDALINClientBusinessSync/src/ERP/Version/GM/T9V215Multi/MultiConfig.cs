/*
 * Lists the account databases a shop can switch between, reading them from the Account table on
 * the master account's server. It works out a version number from the shop settings and decrypts
 * the stored password to open the server's master database. It returns one RaldalinMultiDBInfo per
 * visible account of that version, each copying the master's server, user and encrypted password,
 * with the master's own database flagged.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V215Multi
{
    public class MultiConfig : IMultiConfig
    {
        /// <summary>
        /// 获取账套列表
        /// </summary>
        /// <param name="masterDb">主账套信息Id，shopId，数据库主机，端口，用户，密码，子账套名称</param>
        /// <returns></returns>
        public override List<RaldalinMultiDBInfo> GetMultiDbList(RaldalinMultiDBInfo masterDb)
        {
            // A null argument or a shopId of zero or less is rejected before any settings are
            // read.
            if (masterDb == null || masterDb.shopId <= 0)
            {
                throw new BusinessException("主账套信息不能为空", -1);
            }
            string versionNo = "21.5";//账套管理版本固定

            string adAppVersion = WebConfigHelper.GetShopAppSettings(masterDb.shopId.ToString(), "Version");
            // A configured version longer than three characters overrides the default: "Multi" is
            // removed, the last three characters are kept and a dot goes before the last digit,
            // e.g. "V230Multi" → "V230" → "230" → "23.0". A value that leaves fewer than three
            // characters after the removal makes Substring throw.
            if (!string.IsNullOrEmpty(adAppVersion) && adAppVersion.Length > 3)
            {
                adAppVersion = adAppVersion.Replace("Multi", "").Trim();
                adAppVersion = adAppVersion.Trim().Substring(adAppVersion.Length - 3, 3);
                versionNo = adAppVersion.Substring(0, 2) + "." + adAppVersion.Substring(2, 1);
            }
            string sql =
                       @"select 
                                @shopId as shopId,
                                0 as IsMaster,
                                dbname as dbName,
                                AccountName as dbShowName,
                                @dbServer as dbServer,
                                @dbType as dbType,
                                @port as port,
                                @dbUser as dbUser,
                                @dbPsw as dbPsw
                            from [IndustryTradeSystem].[dbo].[Account]
                            where HideAccount=0 and [Version]=@v";
            // The decrypted password is used only for this connection; the returned rows carry
            // masterDb.dbPsw as stored.
            string psw = EncryptHelper.DecryptAES(masterDb.dbPsw, WebConfigHelper.GetShopAppSettings(masterDb.shopId.ToString(), "appsercet"), WebConfigHelper.GetShopAppSettings(masterDb.shopId.ToString(), "appid"));
            var db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(masterDb.dbServer, masterDb.dbUser, psw, "master", 30));
            db.AddInParam("shopId", masterDb.shopId);
            db.AddInParam("dbServer", string.Format("{0}", masterDb.dbServer));
            db.AddInParam("dbType", string.Format("{0}", masterDb.dbType));
            db.AddInParam("port", string.Format("{0}", masterDb.port));
            db.AddInParam("dbUser", string.Format("{0}", masterDb.dbUser));
            db.AddInParam("dbPsw", string.Format("{0}", masterDb.dbPsw));
            db.AddInParam("v", versionNo);
            List<RaldalinMultiDBInfo> rtn = db.GetDataTable(sql).ToEntitiyList<RaldalinMultiDBInfo>();
            foreach (var info in rtn)
            {
                // Names are compared after ToLower, so the master's row is found regardless of
                // case; all other rows keep IsMaster 0 from the query.
                if (info.dbName.ToLower() == masterDb.dbName.ToLower())
                {
                    info.IsMaster = 1;
                }
            }
            return rtn;

        }
    }
}

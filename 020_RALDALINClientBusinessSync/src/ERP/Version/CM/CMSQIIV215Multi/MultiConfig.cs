/*
 * Builds a shop's list of account databases by reading the account table through the master
 * server's master database. The version filter is derived from the shop's Version setting. The
 * connection password is decrypted with the shop's appsercet and appid settings. Every row reuses
 * the master record's server, type, port, user and password value. The row whose name equals the
 * master's, ignoring case, is flagged as the master.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215Multi
{
    public class MultiConfig : IMultiConfig
    {
        public override List<RaldalinMultiDBInfo> GetMultiDbList(RaldalinMultiDBInfo masterDb)
        {
            // A null record, or a shopId of zero or less, stops the call here.
            if (masterDb == null || masterDb.shopId <= 0)
                throw new BusinessException("主账套信息不能为空");
            // This default applies when the Version setting is empty or three characters or
            // shorter.
            string version = "21.5";
            string versionOrg = WebConfigHelper.GetShopAppSettings(masterDb.shopId.ToString(), "Version");
            if (!string.IsNullOrEmpty(versionOrg) && versionOrg.Length > 3)
            {
                // Worked example: 'X215Multi' loses 'Multi' and becomes 'X215'. Its last three
                // characters '215' are kept and turned into '21.5'.
                versionOrg = versionOrg.Replace("Multi", "").Trim();
                versionOrg = versionOrg.Trim().Substring(versionOrg.Length - 3, 3);
                version = versionOrg.Substring(0, 2) + "." + versionOrg.Substring(2, 1);
            }
            // Connection fields are spliced in as quoted literals after escaping, while the
            // version filter goes in as parameter @v. The password column carries masterDb.dbPsw,
            // the value given to DecryptAES, not the decrypted text.
            var sql = string.Format(@"select 
                                {0} as shopId,
                                0 as IsMaster,
                                dbname as dbName,
                                AccountName as dbShowName,
                                '{1}' as dbServer,
                                '{2}' as dbType,
                                '{3}' as port,
                                '{4}' as dbUser,
                                '{5}' as dbPsw
                            from [IndustryTradeSystem].[dbo].[Account]
                            where HideAccount=0 and [Version]=@v",
                                masterDb.shopId, EscapeSqlText(masterDb.dbServer), EscapeSqlText(masterDb.dbType), EscapeSqlText(masterDb.port), EscapeSqlText(masterDb.dbUser), EscapeSqlText(masterDb.dbPsw));

            var pwd = masterDb.dbPsw;
            var passSecret = WebConfigHelper.GetShopAppSettings(masterDb.shopId.ToString(), "appsercet");
            var passAppid = WebConfigHelper.GetShopAppSettings(masterDb.shopId.ToString(), "appid");
            pwd = EncryptHelper.DecryptAES(masterDb.dbPsw, passSecret, passAppid);
            // The connection opens the server's master database with the decrypted password. The
            // query then names the account table by its full path.
            var sqlDb = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(masterDb.dbServer, masterDb.dbUser, pwd, "master"));
            sqlDb.AddInParam("v", version);
            var list = sqlDb.GetDataTable(sql).ToEntitiyList<RaldalinMultiDBInfo>();
            foreach (var item in list)
            {
                // Rows start with IsMaster 0 from the SQL, and only a case-insensitive name match
                // sets 1, so 'Shop1' matches 'SHOP1'.
                if (item.dbName.ToLower() == masterDb.dbName.ToLower())
                    item.IsMaster = 1;
            }
            return list;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its quoted literal: O'Neil becomes
        /// O''Neil.
        /// </summary>
        private static string EscapeSqlText(object value)
        {
            string text = Convert.ToString(value);
            return text == null ? "" : text.Replace("'", "''");
        }
    }
}

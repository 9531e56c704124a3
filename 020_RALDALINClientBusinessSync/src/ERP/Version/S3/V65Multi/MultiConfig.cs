/*
 * Lists every active ledger on the master database's server as RaldalinMultiDBInfo rows. It
 * decrypts the stored password with the shop's configured keys, connects to the "master" database
 * and reads FxMasterDB.dbo.FMD_AccountList. Each returned row copies the connection settings of
 * masterDb.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using System.Data;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65Multi
{
    public class MultiConfig : global::RALDALIN.Client.Business.Sync.ERP.Interface.IMultiConfig
    {
        /// <summary>
        /// 获取多账套信息
        /// </summary>
        /// <returns>多账套信息</returns>
        public override List<RaldalinMultiDBInfo> GetMultiDbList(RaldalinMultiDBInfo masterDb)
        {
            // A missing masterDb or a shopId of zero or less is rejected before any setting is
            // read.
            if (masterDb == null || masterDb.shopId <= 0)
            {
                throw new BusinessException("主账套信息不能为空");
            }
            // The decrypted password is used only to open this connection. The rows below carry
            // the still-encrypted dbPsw.
            string dbPassword = EncryptHelper.DecryptAES(masterDb.dbPsw, WebConfigHelper.GetShopAppSettings(masterDb.shopId.ToString(), "appsercet"), WebConfigHelper.GetShopAppSettings(masterDb.shopId.ToString(), "appid"));
            IDataBase db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(masterDb.dbServer, masterDb.dbUser, dbPassword, "master", 30));
            //返回账套信息
            string sql = string.Format(@"select 
                                {0} as shopId,
                                0 as IsMaster,
                                DBName as dbName,
                                AName as dbShowName,
                                '{1}' as dbServer,
                                '{2}' as dbType,
                                '{3}' as port,
                                '{4}' as dbUser,
                                '{5}' as dbPsw
                            from FxMasterDB.dbo.FMD_AccountList where Actived = 1", masterDb.shopId,
                                                                                    SqlLiteral(masterDb.dbServer),
                                                                                    SqlLiteral(masterDb.dbType),
                                                                                    SqlLiteral(masterDb.port),
                                                                                    SqlLiteral(masterDb.dbUser),
                                                                                    SqlLiteral(masterDb.dbPsw));
            DataTable dt = db.GetDataTable(sql);
            List<RaldalinMultiDBInfo> directorDb = dt.ToEntitiyList<RaldalinMultiDBInfo>();
            return directorDb;
        }

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        private static string SqlLiteral(object value)
        {
            // Quotes are doubled so a value such as O'Brien stays inside its literal as O''Brien.
            // Convert.ToString turns a null object into an empty string.
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}

/*
 * Lists the active account sets that share a branch number with the given database, on the
 * master's server. The stored password is decrypted with the shop's appsercet and appid settings.
 * The code then connects to hherpmaster if that database validates, and to master otherwise. Each
 * returned row carries the master's connection settings, with the password still encrypted.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;

using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Base
{
    /// <summary>
    /// 多账套配置接口
    /// </summary>
    public class MultiConfig : IMultiConfig
    {
        #region 多账套处理
        /// <summary>
        /// 获取多账套列表
        /// </summary>
        /// <param name="masterDb"></param>
        /// <returns></returns>
        public override List<RaldalinMultiDBInfo> GetMultiDbList(RaldalinMultiDBInfo masterDb)
        {
            // A null master, or a shopId of zero or less, raises a BusinessException with code -1.
            if (masterDb == null || masterDb.shopId <= 0)
                throw new BusinessException("主账套信息不能为空", -1);

            string psw = EncryptHelper.DecryptAES(masterDb.dbPsw, WebConfigHelper.GetShopAppSettings(masterDb.shopId.ToString(), "appsercet"), WebConfigHelper.GetShopAppSettings(masterDb.shopId.ToString(), "appid"));

            // Validation is tried against hherpmaster first, and any failure falls back to the
            // master database with the same credentials.
            string connStr = DataBaseHelper.ValidateConn(masterDb.dbServer, masterDb.dbUser, psw, "hherpmaster") ? DataBaseHelper.GetConnStr(masterDb.dbServer, masterDb.dbUser, psw, "hherpmaster", 30) : DataBaseHelper.GetConnStr(masterDb.dbServer, masterDb.dbUser, psw, "master", 30);
            IDataBase db = DataBaseHelper.GetDataBase(connStr);

            // The BranchNumber filter uses the [order] value of the row whose dbname equals the
            // master's dbName. If no such row exists, the subquery yields NULL and nothing is
            // returned. IsMaster is 1 only for rows where IsSubBranch is 0. shopId is inlined as a
            // number, while every other value is passed as a parameter.
            string sql = $@"select 
                                {masterDb.shopId} as shopId,
                                case when IsSubBranch=0 then 1 else 0 end as IsMaster,
                                dbname as dbName,
                                fullname as dbShowName,
                                @dbServer as dbServer,
                                @dbType as dbType,
                                @port as port,
                                @dbUser as dbUser,
                                @dbPsw as dbPsw
                            from dbo.GraspcwZt where IsActive=1 and BranchNumber=(
                                select top 1 [order] from dbo.GraspcwZt where dbname=@dbname
                            )";
            db.AddInParam("dbServer", Convert.ToString(masterDb.dbServer));
            db.AddInParam("dbType", Convert.ToString(masterDb.dbType));
            db.AddInParam("port", Convert.ToString(masterDb.port));
            db.AddInParam("dbUser", Convert.ToString(masterDb.dbUser));
            // The original encrypted dbPsw is returned, not the decrypted psw.
            db.AddInParam("dbPsw", Convert.ToString(masterDb.dbPsw));
            db.AddInParam("dbname", masterDb.dbName);
            return db.GetDataTable(sql).ToEntitiyList<RaldalinMultiDBInfo>();
        }
        #endregion
    }
}

/*
 * Lists the accounting sets available for the Online128 HH edition. It reads them from the master
 * database and returns each one as a ZTModel holding its database name and full name.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using System.Data;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V127;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Online128
{
    /// <summary>
    /// HH Config
    /// </summary>
public class Config : V127.Config
    {
        #region GetAccounting
        /// <summary>
        /// 获取帐套
        /// </summary>
        /// <param name="dbServer">数据库</param>
        /// <param name="dbUser">用户</param>
        /// <param name="dbPsw">密码</param>
        /// <returns></returns>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Connects to master rather than to an accounting database, because the set registry
            // table and the sysdatabases catalog are both read from master.
            IDataBase db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30));
            // Joining on sysdatabases keeps only registered sets whose database exists on the
            // server, and the iisname condition limits them to hhonline entries.
            string sSql = @"SELECT  a.dbname ,  a.fullname , a.[order],a.[GraspHHVersion] 
                    FROM    master.dbo.graspcwzt a , master.dbo.[sysdatabases] b 
                    WHERE   a.dbname = b.[name]  and iisname='hhonline'";
            DataTable dt = db.GetDataTable(sSql);
            List<ZTModel> zts = new List<ZTModel>();
            ZTModel info;
            // An empty result gives an empty list rather than null.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                info = new ZTModel();
                info.ZT = dt.Rows[i]["dbname"].ToString();
                info.ZTName = dt.Rows[i]["fullname"].ToString();
                zts.Add(info);
            }
            return zts;
        }
        #endregion
    }
}

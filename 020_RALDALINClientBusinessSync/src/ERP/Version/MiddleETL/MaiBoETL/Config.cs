/*
 * Supplies MaiBoETL settings to the shared MiddleETL Config base; account sets are listed from the
 * server's database catalogue over a connection to master.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.MaiBoETL
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Every database on the server except system/sample databases and raldalin_sys_data
            // counts as an account set, named by the database itself.
            var sql = @"
                       SELECT name ZT,name ZTName FROM master..sysdatabases WHERE name NOT IN ('master', 'model', 'pubs','Northwind','msdb', 'tempdb','raldalin_sys_data')";

            // The connection opens master, and the query names master..sysdatabases explicitly, so
            // it lists every database on the server regardless of which account set is current.
            return DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30)).GetEntityList<ZTModel>(sql);
        }

        protected override string _BtypeSql
        {
            get
            {
                throw new NotImplementedException("当前版本不支持往来单位抽取");
            }
        }
    }
}

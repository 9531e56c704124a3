/*
 * Gives the KangRen version of the base Config: an account-set listing taken from the server's
 * database catalogue, and a partner query over dm_kh.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.KangRen
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.Config
    {
        /// <summary>
        /// 查询会计账套
        /// </summary>
        /// <returns></returns>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            //账套保存在master数据库的master.生产数据库(erp数据库)的名称，需要排除这张
            // 使用master数据库为连接
            var sql = @"
                       SELECT name ZT,name ZTName FROM master..sysdatabases WHERE name NOT IN ('master', 'model', 'pubs','Northwind','msdb', 'tempdb','raldalin_sys_data') ";
            // Connects to master explicitly. The query also excludes raldalin_sys_data along with
            // the system and sample databases, so that database is not offered as an account set.
            IDataBase db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw,"master"));
            return db.GetEntityList<ZTModel>(sql);
        }

        /// <summary>
        /// Has no WHERE clause, so every dm_kh row is returned. dm, khno and mc fill the id, number
        /// and name columns, and unlike the HaoKuaiJi query no time columns are produced.
        /// </summary>
        protected override string _BtypeSql
        {
            get
            {
                return @"		 
            SELECT 
           0 ID,
           0  EcShopStoreID,
           ''  EcShopStoreNo,
           ''  EcShopStoreName,
           0  IsEcDelete,
           a.dm as ErpBtypeID,
           a.khno as ErpBtypeNo,
           a.mc as ErpBtypeName,
           a.addr address
           FROM dm_kh a (NOLOCK)  ";
            }
        }
    }
}

/*
 * Overrides two Base.Config members for one ERP source: GetAccounting lists the databases on a SQL
 * Server that can be chosen as accounts, and _BtypeSql reads customers from dm_kh as Btype
 * records.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.XiaoCong
{
    /// <summary>
    /// ERP配置对接
    /// </summary>
    public class Config: Base.Config
    {
        /// <summary>
        /// 获取ERP账套
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Excludes the system and sample databases and raldalin_sys_data itself, so the
            // platform's own database is never offered as an account.
            string _query = @"
                       SELECT name ZT,name ZTName FROM master..sysdatabases WHERE name NOT IN ('master', 'model', 'pubs','Northwind','msdb', 'tempdb','raldalin_sys_data') ";
            
            // Connects to master with the given credentials and returns one ZTModel per remaining
            // database, using its name as both ZT and ZTName.
            return DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30)).GetEntityList<ZTModel>(_query);   
        }

        protected override string _BtypeSql
        {
            get
            {
                // dm is ErpBtypeID while khno is ErpBtypeNo, so the id and the number can differ.
                // mc is the name, and every dm_kh row is returned.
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

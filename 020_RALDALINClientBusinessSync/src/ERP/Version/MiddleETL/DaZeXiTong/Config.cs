/*
 * Overrides two Base.Config members for one ERP source: GetAccounting lists the databases on a SQL
 * Server that can be chosen as accounts, and _BtypeSql reads the Btype rows that are not deleted
 * from the Customers table.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.DaZeXiTong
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
            // Also skips databases whose names end in "bak", besides the system, sample and
            // raldalin_sys_data databases.
            string _query = @"
                       SELECT name ZT,name ZTName FROM master..sysdatabases WHERE name NOT IN ('master', 'model', 'pubs','Northwind','msdb', 'tempdb','raldalin_sys_data') and right(name,3) <> 'bak'";
            
            // Connects to master and returns one ZTModel per remaining database name, with the
            // same name used as both ZT and ZTName; a database named sales_bak is dropped, while
            // backup2 is kept.
            return DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30)).GetEntityList<ZTModel>(_query);   
        }

        protected override string _BtypeSql
        {
            get
            {
                // Uses id as both ErpBtypeID and ErpBtypeNo, company as the name and addr as the
                // address. Rows with IsDelete other than 0 are left out.
                return @"
		 SELECT 
           0 ID,
           0  EcShopStoreID,
           '' EcShopStoreNo,
           '' EcShopStoreName,
           0  IsEcDelete,
           id as ErpBtypeID,
           id as ErpBtypeNo,
           company as ErpBtypeName,
           addr address
           FROM Customers where IsDelete=0";
            }
        }


    }
}

/*
 * Overrides two Base.Config members for one ERP source: GetAccounting lists the databases on a SQL
 * Server that can be chosen as accounts, and _BtypeSql reads customers from t_customer together
 * with their addresses.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.JSMRJJY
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
            // Excludes the system and sample databases and raldalin_sys_data, so the platform's own
            // database is never offered.
            string _query = @"
                       SELECT name ZT,name ZTName FROM master..sysdatabases WHERE name NOT IN ('master', 'model', 'pubs','Northwind','msdb', 'tempdb','raldalin_sys_data') ";
            
            // Connects to master with the given credentials and maps each remaining database name
            // onto a ZTModel as both ZT and ZTName.
            return DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30)).GetEntityList<ZTModel>(_query);   
        }

        protected override string _BtypeSql
        {
            get
            {
                // c_id is both ErpBtypeID and ErpBtypeNo. The left join keeps customers with no
                // address row, giving them a NULL address, while a customer with two address rows
                // appears twice.
                return @"
		  SELECT 
           0 ID,
           0  EcShopStoreID,
           ''  EcShopStoreNo,
           ''  EcShopStoreName,
           0  IsEcDelete,
           a.c_id as ErpBtypeID,
           a.c_id as ErpBtypeNo,
           a.c_name as ErpBtypeName,
           b.c_addr address
           FROM t_customer a (nolock) left join t_customer_addr b (nolock) on a.c_id = b.c_id  ";
            }
        }
    }
}

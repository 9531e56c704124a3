/*
 * Supplies KmYdPfw SQL to the shared MiddleETL Config base: account sets are the databases found
 * on the server, reached through a connection to master, and business units come from
 * bi_t_supcust_info.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.KmYdPfw
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Every non-system database except raldalin_sys_data is offered as an account set.
            var sql = @"
                       SELECT name ZT,name ZTName FROM master..sysdatabases WHERE name NOT IN ('master', 'model', 'pubs','Northwind','msdb', 'tempdb','raldalin_sys_data')";

            return DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30)).GetEntityList<ZTModel>(sql);
        }

        protected override string _BtypeSql
        {
            get
            {
                // Only rows with display_flag=1 are returned, and supcust_no fills both ErpBtypeID
                // and ErpBtypeNo. ISNULL turns a missing sup_addr into an empty string, so address
                // is never NULL. The EC columns are fixed placeholders.
                return @"
               SELECT 
                         0 ID,
                         0  EcShopStoreID,
                         ''  EcShopStoreNo,
                         ''  EcShopStoreName,
                         0  IsEcDelete,
                         b.supcust_no as ErpBtypeID,
                         b.supcust_no as ErpBtypeNo,
                         b.sup_name as ErpBtypeName,
                         ISNULL(sup_addr,'') AS address
                         FROM bi_t_supcust_info b (NOLOCK)   WHERE display_flag=1
        ";
            }
        }
    }
}

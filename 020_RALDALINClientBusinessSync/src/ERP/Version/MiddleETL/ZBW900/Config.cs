/*
 * Supplies the ZBW900 ledger list and trading-partner query. The ledger list treats each
 * non-system database on the server as a ledger, except raldalin_sys_data and names ending in bak.
 */
using RALDALIN.Client.Infrastructure;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.ZBW900
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.Config
    {
        /// <summary>
        /// Lists all user databases as ledgers, excluding system databases, raldalin_sys_data and
        /// names ending in "bak".
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            string query;
            query = @"
                       SELECT name ZT,name ZTName FROM master..sysdatabases WHERE name NOT IN ('master', 'model', 'pubs','Northwind','msdb', 'tempdb','raldalin_sys_data') and right(name,3) <> 'bak'";

            var db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw));
            return db.GetEntityList<ZTModel>(query);
        }


        /// <summary>
        /// Customers and suppliers come from the single table bi_t_supcust_info, so no UNION is
        /// used. The address is a fixed '', and every row is returned, with no code filter.
        /// </summary>
        protected override string _BtypeSql => @"
		 SELECT 
           0 ID,
           0  EcShopStoreID,
           '' EcShopStoreNo,
           '' EcShopStoreName,
           0  IsEcDelete,
           supcust_no as ErpBtypeID,
           supcust_no as ErpBtypeNo,
           sup_name as ErpBtypeName,
           '' address
           FROM bi_t_supcust_info";
    }
}

/*
 * Supplies the BW8000 ledger list and trading-partner query to the shared MiddleETL Config base
 * class. GetAccounting connects to the server with the given credentials and reads database names
 * from master..sysdatabases. _BtypeSql passes a query string to the base class through the
 * override.
 */
using RALDALIN.Client.Infrastructure;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.BW8000
{
    public  class Config:global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.Config
    {
        /// <summary>
        /// Every user database on the server counts as a ledger, so ZT and ZTName are both the
        /// database name. System databases, raldalin_sys_data and names ending in "bak" are left out.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            string query;
            query = @"
                       SELECT name ZT,name ZTName FROM master..sysdatabases WHERE name NOT IN ('master', 'model', 'pubs','Northwind','msdb', 'tempdb','raldalin_sys_data') and right(name,3) <> 'bak'";

            // The connection is built only from server, user and password. The master.. prefix in
            // the query chooses the catalog, so no ledger database has to be named here.
            var  db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw));
            return db.GetEntityList<ZTModel>(query);
        }


        /// <summary>
        /// Customers and suppliers are merged into one list with UNION ALL, so a code found in both
        /// tables gives two rows with the same ErpBtypeID. Code '0' is dropped from each table, and
        /// the e-commerce columns are fixed at 0 or ''.
        /// </summary>
        protected override string _BtypeSql => @"
		 SELECT 
           0 ID,
           0  EcShopStoreID,
           '' EcShopStoreNo,
           '' EcShopStoreName,
           0  IsEcDelete,
           cust_no as ErpBtypeID,
           cust_no as ErpBtypeNo,
           cust_name as ErpBtypeName,
           cust_address address
           FROM bi_t_customer_info  where cust_no<>'0'
         union all
          SELECT 
           0 ID,
           0  EcShopStoreID,
           '' EcShopStoreNo,
           '' EcShopStoreName,
           0  IsEcDelete,
           sup_no as ErpBtypeID,
           sup_no as ErpBtypeNo,
           sup_name as ErpBtypeName,
           sup_address address
           FROM bi_t_supplier_info  where sup_no<>'0'  ";
    }
}

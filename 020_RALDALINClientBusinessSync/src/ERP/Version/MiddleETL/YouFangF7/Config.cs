/*
 * Supplies the YouFangF7 ledger list and the trading-partner query over dwInfo. The ledger list is
 * every non-system database on the server except raldalin_sys_data and names ending in bak.
 */
using RALDALIN.Client.Infrastructure;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.YouFangF7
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

            var  db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw));
            return db.GetEntityList<ZTModel>(query);
        }


        /// <summary>
        /// dwBh becomes the partner id and spZbm its number, so the id and the number can differ.
        /// Every dwInfo row is returned, with no filter.
        /// </summary>
        protected override string _BtypeSql => @"
		 SELECT 
           0 ID,
           0  EcShopStoreID,
           '' EcShopStoreNo,
           '' EcShopStoreName,
           0  IsEcDelete,
           dwBh as ErpBtypeID,
           spZbm as ErpBtypeNo,
           dwQc as ErpBtypeName,
           dwDz address
           FROM dwInfo ";
    }
}

/*
 * Gives the Kingdee YXK version of the base configuration: how it lists candidate account
 * databases on a server, and the customer query used as the Btype source.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.KingdeeYXK
{
    public class Config : Base.Config
    {
        /// <summary>
        /// Opens master on the given server and treats each database not in the excluded list as an
        /// account set. Its name is used for both ZT and ZTName.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            string sql = @"
                       SELECT name ZT,name ZTName FROM master..sysdatabases WHERE name NOT IN ('master', 'model', 'pubs','Northwind','msdb', 'tempdb','raldalin_sys_data') ";

           return DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30)).GetEntityList<ZTModel>(sql);
        }

        protected override string _BtypeSql

        {
            get {
                // One row per customer with its name. The left join to T_BD_CUSTLOCATION keeps
                // customers that have no location, with a null address, and repeats a customer
                // once per location. The Ec columns are constant placeholders.
                return $@"
		 select 
            0 ID,
            0  EcShopStoreID,
            ''  EcShopStoreNo,
            ''  EcShopStoreName,
            0  IsEcDelete,
            a.FCUSTID as ErpBtypeID,
            a.FNUMBER as ErpBtypeNo,
            b.FNAME as ErpBtypeName,
            c.FADDRESS as address 
            from T_BD_CUSTOMER a (NOLOCK) inner join T_BD_CUSTOMER_L b (NOLOCK) on a.FCUSTID = b.FCUSTID 
            left join T_BD_CUSTLOCATION c (NOLOCK) on a.FCUSTID = c.FCUSTID  ";
            }
        }
    }
}

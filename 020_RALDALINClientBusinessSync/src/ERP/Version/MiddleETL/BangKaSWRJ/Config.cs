using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.BangKaSWRJ
{
    public class Config : Base.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            #region sql
            // Every database on the server counts as an account set. System and sample databases,
            // the raldalin_sys_data sync database and names ending in "bak" are left out, so backups
            // are never offered.
            string sql = @"
                       SELECT name ZT,name ZTName FROM master..sysdatabases WHERE name NOT IN ('master', 'model', 'pubs','Northwind','msdb', 'tempdb','raldalin_sys_data') and right(name,3) <> 'bak'";
            #endregion

            // Connects to master with a timeout of 30. ZT and ZTName both take the database name.
            return DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master", 30)).GetEntityList<ZTModel>(sql);
        }

        #region 往来单位
        /// <summary>
        /// 往来单位
        /// </summary>
        protected override string _BtypeSql
        {
            get
            {
                // Customers come from 销售商表. 代码 serves as both ID and number, so it has to be
                // unique there.
                return @"
		 SELECT 
	        0 ID,
	        0  EcShopStoreID,
	        '' EcShopStoreNo,
	        '' EcShopStoreName,
	        0  IsEcDelete,
	        代码 as ErpBtypeID,
	        代码 as ErpBtypeNo,
	        名称 as ErpBtypeName,
	        地址 address
        FROM 销售商表";
            }
        }
        #endregion 往来单位
    }
}

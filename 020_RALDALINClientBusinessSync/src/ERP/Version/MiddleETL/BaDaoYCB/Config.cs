/*
 * Overrides the base configuration for this ERP with an account-set list and a trading-unit query.
 * GetAccounting lists candidate databases from the server's master catalog, and _BtypeSql reads
 * trading units from the kehu table.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.BaDaoYCB
{
    public class Config : Base.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            #region sql
            // Every database except system and sample ones, raldalin_sys_data and names ending in
            // "bak" is offered as an account set.
            string sql = @"
                       SELECT name ZT,name ZTName FROM master..sysdatabases WHERE name NOT IN ('master', 'model', 'pubs','Northwind','msdb', 'tempdb','raldalin_sys_data') and right(name,3) <> 'bak'";
            #endregion

            // Connects to the master database with the supplied credentials and maps each row into
            // ZTModel, so a database name serves as both ZT and ZTName.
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
                // kehu_no fills both ErpBtypeID and ErpBtypeNo; the store fields are zeros or
                // empty strings and address is always empty.
                return @"
		 SELECT 
           0 ID,
           0  EcShopStoreID,
           '' EcShopStoreNo,
           '' EcShopStoreName,
           0  IsEcDelete,
           kehu_no as ErpBtypeID,
           kehu_no as ErpBtypeNo,
           kehu_mc as ErpBtypeName,
           '' address
           FROM kehu ";
            }
        }
        #endregion 往来单位
    }
}

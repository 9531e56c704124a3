/*
 * Supplies this ERP's setup queries: GetAccounting lists the account-set databases on a SQL Server
 * instance, and _BtypeSql reads customers from t_Cus as trading partners.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.JSMRJ
{
    public class Config : Base.Config
    {
        #region Public Methods

        /// <summary>
        /// 获取帐套信息
        /// </summary>
        /// <param name="dbServer"></param>
        /// <param name="dbUser"></param>
        /// <param name="dbPsw"></param>
        /// <returns></returns>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            // Each remaining database name serves as both ZT and ZTName. System and sample
            // databases and raldalin_sys_data are excluded.
            string sql = @"
                       SELECT name ZT,name ZTName FROM master..sysdatabases WHERE name NOT IN ('master', 'model', 'pubs','Northwind','msdb', 'tempdb','raldalin_sys_data') ";

            // The connection opens on master with the caller's credentials.
            var strConn = DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master");

            return DataBaseHelper.GetDataBase(strConn).GetEntityList<ZTModel>(sql);
        }

        #endregion

        #region Protected
        /// <summary>
        /// 往来单位查询sql
        /// </summary>
        protected override string _BtypeSql
        {
            get
            {
                // cid gives ErpBtypeID and cCode gives ErpBtypeNo, so the id and the number can
                // differ. cname and cAddress give the name and address, and the ec-side columns
                // are 0 or empty.
                return @"
		 SELECT 
           0 ID,
           0  EcShopStoreID,
           ''  EcShopStoreNo,
           ''  EcShopStoreName,
           0  IsEcDelete,
           a.cid as ErpBtypeID,
           a.cCode as ErpBtypeNo,
           a.cname as ErpBtypeName,
           a.cAddress address
           FROM t_Cus a (NOLOCK) ";
            }
        }
        #endregion
    }
}

/*
 * Supplies this ERP's setup queries: GetAccounting lists the account-set databases on a SQL Server
 * instance, and _BtypeSql reads customers with their names and addresses as trading partners.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.KingdeeK3Cloud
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
                // The customer's FCUSTID and FNUMBER give the id and number, and its
                // T_BD_CUSTOMER_L row gives the name. The left join keeps customers with no
                // location, whose address is null, and yields one row per location for customers
                // that have several.
                return @"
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
        #endregion

    }

}

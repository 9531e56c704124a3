/*
 * Supplies this ERP's setup queries: GetAccounting lists the account-set databases on a SQL Server
 * instance, and _BtypeSql reads customers from c_kh as trading partners.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.HBRJ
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
            //过滤掉系统数据库
            string sql = @"
                       SELECT name ZT,name ZTName FROM master..sysdatabases WHERE name NOT IN ('master', 'model', 'pubs','Northwind','msdb','ReportServer','ReportServerTempDB', 'tempdb','raldalin_sys_data') ";

            // Besides the system and sample databases, the filter above also drops both
            // ReportServer databases and raldalin_sys_data. The connection opens on master.
            var strConn = DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master");

            // Each database name comes back as both ZT and ZTName.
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
                // bh fills both ErpBtypeID and ErpBtypeNo, mc_long gives the name and dz the
                // address. The ID and ec-side columns are returned as 0 or empty.
                return @"
		  SELECT 
           0 ID,
           0  EcShopStoreID,
           ''  EcShopStoreNo,
           ''  EcShopStoreName,
           0  IsEcDelete,
           a.bh as ErpBtypeID,
           a.bh as ErpBtypeNo,
           a.mc_long as ErpBtypeName,
           a.dz address
           FROM c_kh a (NOLOCK) ";
            }
        }
        #endregion
    }
}

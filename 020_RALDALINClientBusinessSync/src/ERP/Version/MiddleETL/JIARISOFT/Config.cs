/*
 * Adapts the base configuration to the JIARISOFT database layout. Databases are listed by name,
 * and customers are read from table kh.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.JIARISOFT
{
    public class Config : Base.Config
    {
        /// <summary>
        /// The same name-based exclusion applies, so the sync database raldalin_sys_data is not
        /// offered as an accounting set.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            string sql = @"
                       SELECT name ZT,name ZTName FROM master..sysdatabases WHERE name NOT IN ('master', 'model', 'pubs','Northwind','msdb', 'tempdb','raldalin_sys_data')";
            return DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw, "master")).GetEntityList<ZTModel>(sql);
        }

        protected override string _BtypeSql
        {
            get
            {
                // kh_bh fills both ErpBtypeID and ErpBtypeNo, so the ErpNo filter and the paging
                // key use the same column. The customer with number '00' is excluded, and the
                // modification time xgsj is returned as column Create.
                return @"
                            SELECT 
                                0 ID,
                                0  EcShopStoreID,
                                ''  EcShopStoreNo,
                                ''  EcShopStoreName,
                                0  IsEcDelete,
                                b.kh_bh as ErpBtypeID,
                                b.kh_bh as ErpBtypeNo,
                                b.kh_mc as ErpBtypeName,
                                b.kh_xxdz AS address, 
                                b.xgsj [Create]
                                FROM kh b (NOLOCK) WHERE  b.kh_bh<>'00'  
            ";
            }
        }


    }
}

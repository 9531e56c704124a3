/*
 * Supplies the FKSWGLXT ledger list and customer query. Ledgers are not found by scanning the
 * server's databases. They are read from the SYSTEMSET table in the FOXKINGSET database. The
 * customer query reads KHZL inside the chosen ledger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.FKSWGLXT
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.Config
    {
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            var db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw));
            // Only rows with SYSTYPE 'SWGL' count. DATANAME becomes the ledger key ZT and SYSNAME
            // its display name.
            string sql = @"SELECT SYSNAME AS ZTName,DATANAME AS ZT FROM FOXKINGSET.dbo.SYSTEMSET (nolock) where SYSTYPE='SWGL'";
            return db.GetDataTable(sql).ToEntitiyList<ZTModel>();
        }

        /// <summary>
        /// Rows are skipped when the code is empty or '---', or when the name is empty. The single
        /// DT column fills all three time fields, and a null address becomes ''.
        /// </summary>
        protected override string _BtypeSql => @"
                        select 0                        as   ID,
                               0                        as   EcShopStoreID,
                               ''                       as   EcShopStoreNo,
                               ''                       as   EcShopStoreName,
                               0                        as   IsEcDelete,
                               b.KHBH                   as   ErpBtypeID,
                               b.KHBH                   as   ErpBtypeNo,
                               b.KHMC                   as   ErpBtypeName,
                               b.DT                     as   CreateTime,
                               b.DT                     as   ErpCreateTime,
                               b.DT                     as   ErpUpdateTime,
                               ISNULL(b.KHDZ, '') AS address
                        from KHZL b with (NOLOCK) WHERE KHBH NOT IN ('','---')  and  b.KHMC!=''
                    ";
    }
}

/*
 * Supplies the YingTongA5 ledger list and customer query. Ledgers come from the t_database table
 * in the YTMaster database, not from the server's database catalog. Customers come from
 * t_cust_info in the chosen ledger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.YingTongA5
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.Config
    {
        
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            var db = DataBaseHelper.GetDataBase(DataBaseHelper.GetConnStr(dbServer, dbUser, dbPsw));
            // dbname becomes the ledger key ZT and cnname its display name. Every row of
            // t_database is returned.
            string sql = @"select dbname ZT,cnname ZTName from YTMaster..t_database";
            return  db.GetDataTable(sql).ToEntitiyList<ZTModel>();
           
        }

        /// <summary>
        /// Only customers with display_flag 1 and a code other than '0' are kept. create_date fills
        /// both creation times, modify_date fills the update time, and a null address becomes ''.
        /// </summary>
        protected override string _BtypeSql => @"
                        select 0                             ID,
                               0                             EcShopStoreID,
                               ''                            EcShopStoreNo,
                               ''                            EcShopStoreName,
                               0                             IsEcDelete,
                               b.cust_no                     ErpBtypeID,
                               b.cust_no                   as ErpBtypeNo,
                               b.cust_name                 as ErpBtypeName,
                               b.create_date                 CreateTime,
                               b.create_date                 ErpCreateTime,
                               b.modify_date                 ErpUpdateTime,
                               ISNULL(b.cust_address, '') AS address
                        from t_cust_info b with (NOLOCK)
                        where display_flag = 1
                          and b.cust_no != '0'
                    ";
    }
}

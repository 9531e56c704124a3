/*
 * Maintains the per-shop rows of raldalin_sys_data..RaldalinCustomerRelations that link customers
 * to EC shop store IDs. It builds SQL text and runs it through the supplied IDataBase. One method
 * reads a shop's distinct store IDs. One clears every IsEcDelete flag for the shop. The last
 * clears those flags and then sets IsEcDelete=1 for a given list of store IDs, so afterwards only
 * the listed stores are flagged.
 */
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.WBDRP.Base
{
    public class Customer : ICustomer
    {
        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {
            string sql = string.Format(@"select distinct EcShopStoreID from {0}RaldalinCustomerRelations where shopId={1};", "raldalin_sys_data..", shopId);
            return db.GetDataTable(sql).ToIntList();
        }
        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
            string sql = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Returns false without touching the database when the list is null, empty or holds only
        /// zeros. Zeros are removed from the caller's own list, not from a copy.
        /// </summary>
        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            if (storeIdList == null || !storeIdList.Any()) return false;

            bool result = false;

            storeIdList.RemoveAll(i => i == 0);
            storeIdList = storeIdList.Distinct().ToList();
            if (!storeIdList.Any()) return false;
            string sql = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
            db.ExecSQL(sql);
            // Fewer than 100 IDs go in one statement. Otherwise statements of 100 IDs each are
            // concatenated and sent in a single ExecSQL call: 250 IDs give batches of 100, 100 and
            // 50, and the fourth Skip(300) is empty and ends the loop. Only the marking call's
            // result is returned.
            if (storeIdList.Count < 100)
            {
                sql = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", "raldalin_sys_data..", shopId, storeIdList.ToJoinString(','));
                result = db.ExecSQL(sql);

            }
            else
            {
                //分批处理
                System.Text.StringBuilder sb = new System.Text.StringBuilder(1000);
                int count = 1;
                int perCount = 100;
                while (true)
                {
                    List<int> newStoreIdList = storeIdList.Skip((count - 1) * perCount).Take(perCount).ToList();
                    if (newStoreIdList == null || !newStoreIdList.Any()) break;

                    sb.Append(string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", "raldalin_sys_data..", shopId, newStoreIdList.ToJoinString(',')));
                    count++;
                }
                result = db.ExecSQL(sb.ToString());
            }

            return result;
        }
    }
}

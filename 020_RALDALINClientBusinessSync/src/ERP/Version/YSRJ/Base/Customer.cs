/*
 * Reads and updates the store-relation table in the raldalin_sys_data database for one shop.
 * GetAllEcShopStoreId lists the distinct store IDs, and ResetAllIsEcDeleteRaldalinCustomerRelation
 * clears every set IsEcDelete flag. LogicDeleteRaldalinCustomerRelationByEcShopStoreId first
 * clears those flags, then sets IsEcDelete=1 for the given store IDs, splitting large lists into
 * several UPDATE statements that are sent in one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base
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
        /// Returns false without touching the table when the list is null, empty or holds only
        /// zeros. RemoveAll changes the caller's list in place before Distinct builds a new one.
        /// </summary>
        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            if (storeIdList == null || !storeIdList.Any())
                return false;
            bool flag = false;
            storeIdList.RemoveAll(i => i == 0);
            storeIdList = storeIdList.Distinct().ToList();
            if (!storeIdList.Any())
                return false;

            #region 先清空
            // The reset runs first and its result is ignored, so afterwards only rows for this
            // call's IDs stay flagged.
            string sql = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
            db.ExecSQL(sql);
            #endregion

            if (storeIdList.Count < 100)
            {
                string sql2 = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", "raldalin_sys_data..", shopId, storeIdList.ToJoinString(','));
                flag = db.ExecSQL(sql2);
            }
            else
            {
                StringBuilder sb = new StringBuilder(1000);
                // Lists of 100 or more go in pages of 100. For example, 250 IDs give statements
                // with 100, 100 and 50 IDs, the empty fourth page ends the loop, and all three
                // statements run in one ExecSQL.
                int pageindex = 1, pagesize = 100;
                while (true)
                {
                    List<int> temp = storeIdList.Skip((pageindex - 1) * pagesize).Take(pagesize).ToList();
                    if (temp == null || !temp.Any()) break;
                    sb.Append(string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", "raldalin_sys_data..", shopId, temp.ToJoinString(',')));
                    pageindex++;
                }
                flag = db.ExecSQL(sb.ToString());
            }
            return flag;
        }
    }
}

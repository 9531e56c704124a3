/*
 * Keeps the IsEcDelete soft-delete flag on a shop's RaldalinCustomerRelations rows and lists the
 * store ids linked to a shop. Each query formats the shop id and store ids into SQL text and runs
 * it through the passed IDataBase, with no state kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V120
{
    public class Customer : global::RALDALIN.Client.Business.Sync.ERP.Interface.ICustomer
    {
        /// <summary>
        /// Ends in '..' so that appending a table name gives a database-qualified name using the
        /// default schema.
        /// </summary>
        private const string SysBaseDataName = "raldalin_sys_data..";

        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {
            // Distinct means a store linked to several ERP customers appears only once.
            string sqlAllEcShopStoreId = string.Format("select distinct EcShopStoreID from {0}RaldalinCustomerRelations where shopId={1};", SysBaseDataName, shopId);
            return db.GetDataTable(sqlAllEcShopStoreId).ToIntList();
        }

        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
            string sqlresetAllIsEcDelete = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", SysBaseDataName, shopId); 
            return db.ExecSQL(sqlresetAllIsEcDelete);
        }

        /// <summary>
        /// Zeros and duplicates are dropped first; RemoveAll edits the caller's list in place.
        /// False is returned if nothing remains. The shop's earlier flags are cleared before the
        /// new ones are set, so only this call's stores stay flagged. The return value is that of
        /// the marking update.
        /// </summary>
        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            if (storeIdList == null || !storeIdList.Any())
            {
                return false;
            }
            bool result = false;
            storeIdList.RemoveAll(i => i == 0);
            storeIdList = storeIdList.Distinct().ToList();
            if (!storeIdList.Any())
            {
                return false;
            }
            string sqlresetAllIsEcDelete = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", SysBaseDataName, shopId);
            db.ExecSQL(sqlresetAllIsEcDelete);
            // From 100 ids upward, one update per page of 100 is appended to a single batch sent
            // in one ExecSQL call. For 250 ids, pages 1 to 3 hold 100, 100 and 50, and the empty
            // page 4 ends the loop.
            if (storeIdList.Count < 100)
            {
                string sqlDelete = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", SysBaseDataName, shopId, storeIdList.ToJoinString(','));
                result = db.ExecSQL(sqlDelete);
            }
            else
            {
                //存在大量数据时,分页处理，防止单条sql长度过长，执行非常慢
                System.Text.StringBuilder singleSB = new System.Text.StringBuilder(1000);
                int pageIndex = 1;
                int pageSize = 100;
                while (true)
                {
                    var singleList = storeIdList.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                    if (singleList == null || !singleList.Any()) { break; }
                    singleSB.Append(string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", SysBaseDataName, shopId, singleList.ToJoinString(',')));
                    pageIndex += 1;
                }
                result = db.ExecSQL(singleSB.ToString());
            }
            return result;
        }
    }
}

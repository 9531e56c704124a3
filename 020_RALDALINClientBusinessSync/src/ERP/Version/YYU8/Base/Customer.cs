/*
 * Flags customer-relation rows of one shop by EC shop store id, using SQL text built with
 * string.Format on the database-qualified table RaldalinCustomerRelations and run through the
 * IDataBase passed in. It can read a shop's distinct store ids, clear the shop's IsEcDelete flags,
 * or mark a list of store ids as deleted. Marking first clears every flagged row of the shop, so
 * only the latest list stays flagged.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YYU8.Base
{
    public class Customer : ICustomer
    {
        /// <summary>
        /// The distinct EcShopStoreID values for the shop come back as ints, converted from the
        /// result table.
        /// </summary>
        public override List<int> GetAllEcShopStoreId(IDataBase db,int shopId)
        {
            string sql = string.Format(@"select distinct EcShopStoreID from {0}RaldalinCustomerRelations where shopId={1};", "raldalin_sys_data..", shopId);
            return db.GetDataTable(sql).ToIntList();
        }

        /// <summary>
        /// Only rows already flagged are updated, and the result is whatever ExecSQL reports.
        /// </summary>
        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db,int shopId)
        {
            string sql = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
            return db.ExecSQL(sql);
        }

        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db,int shopId, List<int> storeIdList)
        {
             // Null or empty input returns false without touching the table, so existing flags
             // stay as they are.
             if (storeIdList == null || !storeIdList.Any())
                {
                    return false;
                }
            bool flag = false;
            // Zero ids are dropped and duplicates removed before building the IN list; a list of
            // only zeros returns false before the reset.
            storeIdList.RemoveAll(i => i == default(int));
            storeIdList = storeIdList.Distinct().ToList();
            if (!storeIdList.Any())
            {
                return false;
            }

            //先把QctCustomerRelations IsEcDelete设置为0
            string resetSql = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
            // The reset's result is ignored, so flag reflects only the marking update.
            db.ExecSQL(resetSql);

            // Fewer than 100 ids go into a single UPDATE; larger lists are split into batches of
            // 100 ids each.
            if (storeIdList.Count < 100)
            {
                string sql = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", "raldalin_sys_data..", shopId, storeIdList.ToJoinString(','));
                flag = db.ExecSQL(sql);
            }
            else
            {
                StringBuilder sb = new StringBuilder(1000);
                int pageIndex = 1;
                int pageSize = 100;
                while (true)
                {
                    // For example, 250 ids give pages 1 to 3 with 100, 100 and 50 ids, and the
                    // empty page 4 ends the loop.
                    List<int> tmpList = storeIdList.Skip((pageIndex - 1) * pageSize).Take(pageSize)?.ToList();
                    if (tmpList == null || !tmpList.Any())
                    {
                        break;
                    }

                    sb.Append(string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", "raldalin_sys_data..", shopId, tmpList.ToJoinString(',')));
                    pageIndex++;
                }
                // All batch statements are joined into one text and sent in a single ExecSQL call.
                flag = db.ExecSQL(sb.ToString());
            }
            return flag;
        }
    }
}

/*
 * Reads and updates the IsEcDelete flag on one shop's RaldalinCustomerRelations rows, formatting
 * shop and store ids directly into the SQL text. Marking works as reset-then-set: each marking
 * call first clears every flag for the shop, so afterwards only the store ids passed in that call
 * stay flagged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JALLAREX.Base
{
    /// <summary>
    /// Keeps the customer store links in RaldalinCustomerRelations for one shop up to date with
    /// stores the shop has deleted.
    /// </summary>
    public class Customer : Interface.ICustomer
    {
        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {
            // Returns each distinct store id linked to the shop, converted to integers by
            // ToIntList.
            string cmdText = string.Format("select distinct EcShopStoreID from RaldalinCustomerRelations where shopId={0};", shopId);
            var dt = db.GetDataTable(cmdText);
            return dt.ToIntList();
        }

        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
            // Returns the ExecSQL result and touches only rows that are currently flagged.
            string sqlReset = string.Format("update RaldalinCustomerRelations set IsEcDelete=0 where ShopId={0} and IsEcDelete=1;", shopId);
            return db.ExecSQL(sqlReset);
        }

        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            if (storeIdList == null || !storeIdList.Any())
            {
                return false;
            }
            bool isOk = false;

            //去重，去0
            storeIdList.RemoveAll(i => i == 0);
            // The RemoveAll above works on the caller's list, so zeros are removed from it too,
            // while Distinct builds a new local list. A list holding only zeros ends below with
            // false.
            storeIdList = storeIdList.Distinct().ToList();
            if (!storeIdList.Any())
            {
                return false;
            }

            // Runs the same reset as ResetAllIsEcDeleteRaldalinCustomerRelation, but its result is
            // ignored, so the method reports only the marking statement's result.
            string sqlReset = string.Format("update RaldalinCustomerRelations set IsEcDelete=0 where ShopId={0} and IsEcDelete=1;", shopId);
            db.ExecSQL(sqlReset);

            if (storeIdList.Count < 100)
            {
                string cmdText = string.Format("update RaldalinCustomerRelations set IsEcDelete=1 where ShopId={0} and EcShopStoreID in ({1});", shopId, storeIdList.ToJoinString(','));
                isOk = db.ExecSQL(cmdText);
                return isOk;
            }
            else
            {
                // Ids are batched 100 per IN list, and all batches go to the database as one
                // script. Example: 250 ids give pages 1 to 3 holding 100, 100 and 50 ids; page 4
                // is empty and ends the loop.
                StringBuilder sqlSb = new StringBuilder(1000);

                int currentPage = 1;
                int pageSize = 100;
                while (true)
                {
                    var list = storeIdList.Skip((currentPage - 1) * pageSize).Take(pageSize).ToList();
                    if (list == null || !list.Any())
                    {
                        break;
                    }
                    sqlSb.Append(string.Format("update RaldalinCustomerRelations set IsEcDelete=1 where ShopId={0} and EcShopStoreID in ({1});", shopId, list.ToJoinString(',')));
                    currentPage++;
                }
                isOk = db.ExecSQL(sqlSb.ToString());
                return isOk;
            }

        }
    }
}

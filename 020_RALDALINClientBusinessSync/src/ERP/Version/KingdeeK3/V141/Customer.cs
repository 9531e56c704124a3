/*
 * Lists, clears and sets delete flags on one shop's customer-to-store relation rows, held in a
 * table reached through the fixed "raldalin_sys_data.." prefix. One method reads the shop's
 * distinct store ids and one clears every flag for the shop. The third clears the flags and then
 * sets them for a given list of store ids, so afterwards only the listed stores stay flagged.
 * Every statement is built with string.Format and run through the IDataBase the caller passes in.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V141
{
    public class Customer : ICustomer
    {
        #region ICustomer 成员 


        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {


            string sql = string.Format(@"select distinct EcShopStoreID from {0}RaldalinCustomerRelations where shopId={1};", "raldalin_sys_data..", shopId);
            return db.GetDataTable(sql).ToIntList();
        }


        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {

            // Only rows that are currently flagged are touched, and the result is whatever ExecSQL
            // reports.
            string sql = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
            return db.ExecSQL(sql);
        }

        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        { 
            // Null or empty input returns false before any SQL runs, so existing flags stay as
            // they are.
            if (storeIdList == null || !storeIdList.Any())
            {
                return false;
            }

            bool r = false;

                // Zeros are removed and duplicates dropped. RemoveAll changes the caller's own
                // list. If only zeros were given, the method returns false before the reset and
                // leaves the flags untouched.
                storeIdList.RemoveAll(i => i == 0);
                storeIdList = storeIdList.Distinct().ToList();
                if (!storeIdList.Any())
                {
                    return false;
                }

                // The reset runs first so that stores missing from the new list lose their flag.
                // Its result is ignored, and r reflects only the flagging statements.
                string deleteSql1 = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
                db.ExecSQL(deleteSql1);

                // Fewer than 100 ids go into one IN list. Larger lists become one UPDATE per page
                // of 100, sent as a single batch. For example, 250 ids give pages of 100, 100 and
                // 50, page 4 is empty and ends the loop, and three statements go to one ExecSQL
                // call.
                if (storeIdList.Count < 100)
                {
                    string deleteSql = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", "raldalin_sys_data..", shopId, storeIdList.ToJoinString(','));
                    r = db.ExecSQL(deleteSql);

                }
                else
                {
                    StringBuilder sbSql = new StringBuilder(1000);
                    int index = 1; int total = 100;
                    // The loop stops on the first empty page.
                    while (true)
                    {
                        // index is 1-based, so page n skips (n-1)*100 ids.
                        var cstids = storeIdList.Skip(((index - 1) * total)).Take(total)?.ToList();
                        if (cstids != null && cstids.Any())
                        {
                            sbSql.Append(string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", "raldalin_sys_data..", shopId, cstids.ToJoinString(',')));
                        }
                        else
                        {
                            break;
                        }
                        index++;
                    }
                    r = db.ExecSQL(sbSql.ToString());
                }

            return r;
        }

        #endregion
    }
}

/*
 * Maintains the IsEcDelete flag on a shop's RaldalinCustomerRelations rows.
 * LogicDeleteRaldalinCustomerRelationByEcShopStoreId clears the flag for the whole shop and then
 * sets it only on the given stores. After it succeeds, the flag marks exactly that list.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CALDERIX.Base
{
    public class Customer : ICustomer
    {
        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {
            string sql = string.Format(@"select distinct EcShopStoreID from RaldalinCustomerRelations where shopId={0};", shopId);
            return db.GetDataTable(sql).ToIntList();
        }

        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
            string sql = string.Format(@"update RaldalinCustomerRelations set IsEcDelete=0 where ShopId={0} and IsEcDelete=1;", shopId);
            return db.ExecSQL(sql);
        }

        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            // Null or empty input returns false before any reset, so existing flags stay as they
            // were.
            if (storeIdList == null || !storeIdList.Any()) return false;
            bool flag = false;
            //eop除去id=0的
            storeIdList.RemoveAll(i => i == 0); storeIdList = storeIdList.Distinct().ToList();
            if (!storeIdList.Any()) return false;
            // Clearing first means stores missing from the new list lose their flag. This result
            // is ignored: the return value reflects only the setting step.
            string sql = string.Format(@"update RaldalinCustomerRelations set IsEcDelete=0 where ShopId={0} and IsEcDelete=1;", shopId);
            db.ExecSQL(sql);
            if (storeIdList.Count < 100)
            {
                string sql2 = string.Format(@"update RaldalinCustomerRelations set IsEcDelete=1 where ShopId={0} and EcShopStoreID in ({1});", shopId, storeIdList.ToJoinString());
                flag = db.ExecSQL(sql2);
            }
            else
            {
                StringBuilder sb = new StringBuilder(1000);
                int i = 1;
                int pageSize = 100; //每页显示数量
                while (true)
                {
                    // Each pass takes the next 100 ids, e.g. 250 ids give statements for 100, 100
                    // and 50 ids, and the empty fourth slice ends the loop. All statements run in
                    // one ExecSQL call.
                    var list = storeIdList.Skip((i - 1) * pageSize).Take(pageSize).ToList();
                    if (list == null || !list.Any()) break;
                    sb.Append(string.Format(@"update RaldalinCustomerRelations set IsEcDelete=1 where ShopId={0} and EcShopStoreID in ({1});", shopId, list.ToJoinString()));
                    i++;
                }
                flag = db.ExecSQL(sb.ToString());
            }
            return flag;
        }
    }
}

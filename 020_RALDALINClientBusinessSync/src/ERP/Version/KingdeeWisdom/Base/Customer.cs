/*
 * Maintains the IsEcDelete flag on the customer relations stored in raldalin_sys_data for one
 * shop. It can list the shop's distinct store ids, clear every set flag, or clear the flags and
 * then set them for a given list of store ids.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeWisdom.Base
{
    public class Customer : ICustomer
    {
        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {
            string sql = $@"select distinct EcShopStoreID from raldalin_sys_data..RaldalinCustomerRelations where shopId={shopId};";
            return db.GetDataTable(sql).ToIntList();
        }

        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
            string sql = $@"update raldalin_sys_data..RaldalinCustomerRelations set IsEcDelete=0 where ShopId={shopId} and IsEcDelete=1;";

            return db.ExecSQL(sql);
        }
        /// <summary>
        /// Zeros and duplicates are dropped first, and RemoveAll runs on the caller's own list, so
        /// the zeros disappear from it too. Flags are cleared before marking, so afterwards only
        /// the given ids are flagged, and the return value reflects only the marking step. From 100
        /// ids upward the updates go in chunks of 100 joined into one batch: 250 ids give three
        /// statements, covering 100, 100 and 50 ids.
        /// </summary>
        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            // Returns false without touching the table when no usable id is given, including a
            // list that holds only zeros.
            if (storeIdList == null || !storeIdList.Any())
            {
                return false;
            }
            var isSuccess = false;
            storeIdList.RemoveAll(i => i == 0);
            storeIdList = storeIdList.Distinct().ToList();
            if (!storeIdList.Any())
            {
                return false;
            }
            string reSetSql = $@"update raldalin_sys_data..RaldalinCustomerRelations set IsEcDelete=0 where ShopId={shopId} and IsEcDelete=1;";
            db.ExecSQL(reSetSql);
            if (storeIdList.Count < 100)
            {
                string sql = $@"update raldalin_sys_data..RaldalinCustomerRelations set IsEcDelete=1 where ShopId={shopId} and EcShopStoreID in ({string.Join(",", storeIdList)});";

                isSuccess = db.ExecSQL(sql);
            }
            else
            {
                StringBuilder sb = new StringBuilder(1000);
                var p = 1;
                var pSize = 100;
                while (true)
                {
                    var groupList = storeIdList.Skip((p - 1) * pSize)
                            .Take(pSize).ToList();
                    if (groupList == null || !groupList.Any())
                    {
                        break;
                    }
                    sb.Append($@"update raldalin_sys_data..RaldalinCustomerRelations set IsEcDelete=1 where ShopId={shopId} and EcShopStoreID in ({string.Join(",", groupList)});");
                    p++;
                }

                isSuccess = db.ExecSQL(sb.ToString());
            }
            return isSuccess;
        }
    }
}

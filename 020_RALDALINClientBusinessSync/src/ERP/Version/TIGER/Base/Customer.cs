/*
 * Maintains per-shop EC flags in raldalin_sys_data..RaldalinCustomerRelations: listing the store
 * ids recorded for a shop, clearing every IsEcDelete mark, and marking a given set of stores as
 * deleted by EC. The marking method clears all of the shop's marks first, so the flags follow the
 * list passed in rather than adding to marks from earlier calls.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.TIGER.Base
{
    public class Customer : ICustomer
    {

        /// <summary>
        /// 获取所有门店Id
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {
            // distinct gives one id per store even when a store has several relation rows.
            string sql = $@"select distinct EcShopStoreID from raldalin_sys_data..RaldalinCustomerRelations where shopId={shopId};";
            return db.GetDataTable(sql).ToIntList();
        }

        /// <summary>
        /// 重置 是否被Ec删除
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
            // Only rows currently flagged are touched; the return value is whatever ExecSQL
            // reports.
            string sql = $@"update raldalin_sys_data..RaldalinCustomerRelations set IsEcDelete=0 where ShopId={shopId} and IsEcDelete=1;";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 逻辑删除  是否被Ec删除
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="storeIdList"></param>
        /// <returns></returns>
        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            if (storeIdList == null || !storeIdList.Any())
            {
                return false;
            }
            bool flag = false;
            // Zero ids are removed from the caller's own list before deduplication; if only zeros
            // were passed, false is returned and no flag changes.
            storeIdList.RemoveAll(i => i == 0);
            storeIdList = storeIdList.Distinct().ToList();
            if (!storeIdList.Any())
            {
                return false;
            }

            //重置 枚举关系表 是否被Ec删除
            string sql_delete = $@"update raldalin_sys_data..RaldalinCustomerRelations set IsEcDelete=0 where ShopId={shopId} and IsEcDelete=1;";
            // Clearing runs before marking so stores no longer listed lose their mark; its result
            // is not checked, and the return value reflects only the marking statements.
            db.ExecSQL(sql_delete);
            // Up to 99 ids use one UPDATE; larger lists are cut into chunks of 100. For 250 ids,
            // pages 1 to 3 take 100, 100 and 50 ids, page 4 is empty and ends the loop, and the
            // three UPDATE statements go out in one ExecSQL call.
            if (storeIdList.Count() < 100)
            {
                string sql = $@"update raldalin_sys_data..RaldalinCustomerRelations set IsEcDelete=1 where ShopId={shopId} and EcShopStoreID in ({storeIdList.ToJoinString(',')});";
                flag = db.ExecSQL(sql);
            }
            else
            {
                StringBuilder sb = new StringBuilder(1000);
                int i = 1;
                const int length = 100;
                while (true)
                {
                    List<int> rows = storeIdList.Skip((i - 1) * length).Take(length).ToList();
                    if (rows == null || !rows.Any())
                    {
                        break;
                    }
                    sb.Append($@"update raldalin_sys_data..RaldalinCustomerRelations set IsEcDelete=1 where ShopId={shopId} and EcShopStoreID in ({rows.ToJoinString(',')});");
                    i++;
                }
                flag = db.ExecSQL(sb.ToString());
            }
            return flag;
        }
    }
}

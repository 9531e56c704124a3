/*
 * Reads and flags the per-shop rows in the RaldalinCustomerRelations table in the
 * raldalin_sys_data database. One method lists the distinct linked store ids, one clears every
 * IsEcDelete flag for a shop, and one clears them and then sets the flag again for a given set of
 * store ids. Each statement is built as text with the database prefix and shop id filled in, and
 * run through the passed IDataBase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.SDK;
using RALDALIN.Msg.Push;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YY.T1
{
    /// <summary>
    /// 2.客户数据
    /// </summary>
    public class Customer : ICustomer
    {
        /// <summary>
        /// 得到已关联的电商店铺ID
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {
            // DISTINCT collapses the many relation rows that share a store into one id per store.
            // The resulting table is converted to a list of ints.
            string sql = string.Format("select distinct EcShopStoreID from {0}RaldalinCustomerRelations where shopId={1};", "raldalin_sys_data..", shopId);
            return db.GetDataTable(sql).ToIntList();
        }


        /// <summary>
        /// 清除关联的标记
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
            // Only rows whose flag is currently 1 are touched. The method returns whatever ExecSQL
            // reports for the update.
            string sql = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 逻辑删除QctCustomerRelations
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="storeIdList"></param>
        /// <returns></returns>
        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            // A null or empty list returns false without running any SQL, so the existing flags
            // stay as they are.
            if (storeIdList == null || !storeIdList.Any())
            {
                return false;
            }

            var flag = false;
            //移除无用的
            storeIdList.RemoveAll(i => i == 0);
            // After zeros are removed and duplicates collapsed, a list such as {0, 0} becomes
            // empty and also returns false. In that case the reset below does not run.
            storeIdList = storeIdList.Distinct().ToList();
            if (!storeIdList.Any())
            {
                return false;
            }
            // The reset runs before the marking, so afterwards only the stores in this call are
            // flagged. Its result is ignored; only the marking statement decides the return value.
            string sql = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
            db.ExecSQL(sql);//先清空
            // Up to 99 ids fit in one IN list. From 100 ids on, the list is split into blocks of
            // 100. For 250 ids, the loop builds statements for ids 1–100, 101–200 and 201–250,
            // then stops at i=4 when Skip(300) yields nothing. All three statements go to ExecSQL
            // as one batch.
            if (storeIdList.Count < 100)
            {
                string sqlDel = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", "raldalin_sys_data..", shopId, storeIdList.ToJoinString(','));
                flag = db.ExecSQL(sqlDel);
            }
            else
            {
                System.Text.StringBuilder sqlDelete = new System.Text.StringBuilder(1000);
                //分批生成更新语句
                int i = 1, blockLength = 100;
                while (true)
                {
                    var notLinkedCodes = storeIdList.Skip((i - 1) * blockLength).Take(blockLength)?.ToList();

                    if (notLinkedCodes == null || !notLinkedCodes.Any())
                    {
                        break;
                    }
                    sqlDelete.Append(string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", "raldalin_sys_data..", shopId, notLinkedCodes.ToJoinString(',')));
                    i++;
                }
                // The flag reflects the single batched call, not each statement in it.
                flag = db.ExecSQL(sqlDelete.ToString());

            }
            return flag;
        }
    }
}

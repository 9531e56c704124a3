/*
 * Maintains the IsEcDelete flag on rows of RaldalinCustomerRelations in the system database, one
 * shop at a time. GetAllEcShopStoreId reads the distinct store ids recorded for a shop, and the
 * reset method clears all of that shop's flags. LogicDeleteRaldalinCustomerRelationByEcShopStoreId
 * clears the flags and then sets IsEcDelete=1 for the given store ids. After a successful call,
 * only the listed stores of that shop are flagged.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SSS4.Base
{
    public class Customer : ICustomer
    {
        #region 客户关系更新到日志
        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {
            // The ConStr.sysdb prefix points the table at the system database. The int shopId is
            // formatted straight into the SQL.
            var sql = string.Format("select distinct EcShopStoreID from {0}RaldalinCustomerRelations where shopId={1};", ConStr.sysdb, shopId);
            return db.GetDataTable(sql).ToIntList();
        }

        /// <summary>
        ///  先重置部分数据为正常，以免单次更新儿戏不能处理好的问题。
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
            var sql = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", ConStr.sysdb, shopId);
            return db.ExecSQL(sql);

        }

        /// <summary>
        /// Returns false without touching the table when no usable id remains after cleaning.
        /// </summary>
        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            if (storeIdList == null || !storeIdList.Any())
            {
                return false;
            }
            bool re = false;
            // RemoveAll changes the caller's list by dropping zero ids. Distinct then builds a new
            // list, so duplicates are removed only locally.
            storeIdList.RemoveAll(i => i == 0);
            storeIdList = storeIdList.Distinct().ToList();
            if (!storeIdList.Any())
            {
                return false;
            }
            //尝试重置一下
            var sql0 = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", ConStr.sysdb, shopId);
            // Clearing every flag first makes the flags reflect only this call's list. Its result
            // is ignored.
            db.ExecSQL(sql0);

            // Fewer than 100 ids are handled with one UPDATE statement.
            if (storeIdList.Count < 100)
            {
                var sql = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", ConStr.sysdb, shopId, storeIdList.ToJoinString(','));
                re = db.ExecSQL(sql);
            }
            else
            {
                // Larger lists are split into UPDATEs of 100 ids each and sent as one batch. For
                // example, 250 ids give statements of 100, 100 and 50, and the loop stops at count
                // 4 when Skip returns nothing.
                var sb = new StringBuilder(1000);
                int count = 1;
                int onece = 100;
                while (true)
                {
                    var idsod = storeIdList.Skip((count - 1) * onece).Take(onece)?.ToList();
                    if (idsod == null || !idsod.Any())
                    {
                        break;
                    }
                    sb.Append(string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", ConStr.sysdb, shopId, idsod.ToJoinString(',')));
                    count++;
                }

                re = db.ExecSQL(sb.ToString());
            }
            // The result reflects only the flagging update, not the reset.
            return re;
        }
        #endregion
    }
}

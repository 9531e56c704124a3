/*
 * Maintains the shop's customer relation rows in the raldalin_sys_data database for the old
 * customer sync. Callers can list the shop's store IDs, reset every logical-delete flag, or flag a
 * given set of store IDs as deleted. The flagging method clears the shop's existing flags before
 * marking, so afterwards only the listed stores stay flagged.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK.JalveVan.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V190
{
    /// <summary>
    /// 客户信息表--业务层
    /// </summary>
    public class Customer : V120.Customer
    {
        /// <summary>
        ///  【旧客户同步】根据店铺ID，获取本店铺已做对接的所有IEC子系统的顾客ID，若非空则判断是否已经下载了最新的中间表记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {
            // Returns the distinct store IDs across the shop's relation rows as plain integers.
            string sql = string.Format(@"select distinct EcShopStoreID from {0}RaldalinCustomerRelations where shopId={1};", "raldalin_sys_data..", shopId);
            return db.GetDataTable(sql).ToIntList();

        }
        /// <summary>
        /// 【旧客户同步】根据时间戳更新的记录條數，重置所有店铺指定身份对接的QctCustomerRelations表对应记录的IsEcDelete为最初状态0
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
            // Only rows currently flagged 1 are touched, and the ExecSQL result is returned as is.
            string sql = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;",
                "raldalin_sys_data..", shopId);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 【旧客户同步】根据EcShopStoreID列表，做客户纳管的邏輯刪除，对QctCustomerRelations表IsEcDelete批量逻辑刪除
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="storeIdList"></param>
        /// <returns></returns>
        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            // A null or empty list is rejected before any row is changed.
            if (storeIdList == null || !storeIdList.Any())
            {
                return false;
            }
            var flag = false;
            //逻辑刪除 值為0和重复数据，防止记录归零
            storeIdList.RemoveAll(i => i == 0);
            storeIdList = storeIdList.Distinct().ToList();
            if (!storeIdList.Any())
            {
                return false;
            }
            //1、先重置所有记录的逻辑删除标志
            var sql = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;",
                "raldalin_sys_data..", shopId);
            // The reset's outcome is not checked; the method's result comes only from the marking
            // statement or statements below.
            db.ExecSQL(sql);
            //2、SQL IN操作值小于100才可执行
            if (storeIdList.Count < 100)
            {
                string sqlExcute = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});",
                "raldalin_sys_data..", shopId, storeIdList.ToJoinString(','));
                flag = db.ExecSQL(sqlExcute);
            }
            else
            {
                StringBuilder builder = new StringBuilder(1000);
                int index = 1;
                int pageSize = 100;
                while (true)
                {
                    // Pages are taken by position. With 250 IDs, index 1 to 3 give 100, 100 and 50
                    // IDs, and index 4 yields none and ends the loop.
                    List<int> results = storeIdList.Skip((index - 1) * pageSize).Take(pageSize)?.ToList();
                    if (results == null || !results.Any())
                    {
                        break;
                    }
                    builder.Append(string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});",
                "raldalin_sys_data..", shopId, results.ToJoinString(',')));
                    index++;
                }
                // All batched updates are sent as one SQL text in a single call.
                flag = db.ExecSQL(builder.ToString());
            }
            return flag;
        }
    }
}

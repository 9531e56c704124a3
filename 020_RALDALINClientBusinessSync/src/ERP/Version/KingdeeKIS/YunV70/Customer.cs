/*
 * Keeps a shop's rows in RaldalinCustomerRelations (in the raldalin_sys_data database) in step
 * with the mall, using the IsEcDelete flag. GetAllEcShopStoreId reads the shop's distinct mall
 * store ids. ResetAllIsEcDeleteRaldalinCustomerRelation clears the flag.
 * LogicDeleteRaldalinCustomerRelationByEcShopStoreId does its own reset first and then sets the
 * flag on the listed ids, so each call replaces the previous mark set.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunV70
{
	public class Customer : ICustomer
	{
        /// <summary>
        /// 获取该商店所有绑定的有效商城客户id
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {
            // DISTINCT collapses repeated store ids, so each id appears once in the returned list.
            string sql = string.Format("select distinct EcShopStoreID from {0}RaldalinCustomerRelations where shopId={1};", "raldalin_sys_data..", shopId);
            return db.GetDataTable(sql).ToIntList();
        }

        /// <summary>
        /// 初始化所有本次同步的时候不需要删除的QctCustomerRelations
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
            string sql = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 根据实际同步得到的客户id列表，去更新QctCustomerRelations中的IsEcDelete字段为1
        /// </summary>
        /// <param name="db"></param>
        /// <param name="storeIdList"></param>
        /// <returns></returns>
        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            // A null or empty list returns false before any SQL runs, so flags from an earlier run
            // stay as they were.
            if (storeIdList == null || !storeIdList.Any()) { return false; }

            bool boolRet = false;
            // RemoveAll works in place, so zero ids are also removed from the caller's list.
            // Distinct then builds a new local list.
            storeIdList.RemoveAll(i => i == 0);
            storeIdList = storeIdList.Distinct().ToList();
            // A list that held only zeros ends here, also without resetting.
            if (!storeIdList.Any()) { return false; }
            //清空所有客户映射表的IsEcDelete字段，准备删除
            string sql = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);//当前这次有效的属于历史数据要清空掉状态
            // The reset's return value is not kept, so the method's result reflects only the
            // marking update.
            db.ExecSQL(sql);

            //商城存在的客户映射表数据，就要去修改IsEcDelete字段为1
            if (storeIdList.Count < 100)
            {
                sql = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", "raldalin_sys_data..", shopId, storeIdList.ToJoinString(','));
                boolRet = db.ExecSQL(sql);
            }
            else
            {
                // The ids are cut into pages of 100, with one UPDATE per page, and all statements
                // are sent in one ExecSQL call. For example, 250 ids give pages of 100, 100 and
                // 50, and page 4 is empty, which ends the loop.
                StringBuilder strsql = new StringBuilder(1000);
                int pageIndex = 1;
                int pageSize = 100;
                // Skip((pageIndex - 1) * pageSize) gives the page start; for pageIndex 3 it skips
                // 200 ids.
                while (storeIdList.Skip((pageIndex - 1) * pageSize).Take(pageSize)?.ToList() is List<int> list && list.Any())
                {
                    strsql.Append(string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", "raldalin_sys_data..", shopId, list.ToJoinString(',')));
                    ++pageIndex;
                }
                boolRet = db.ExecSQL(strsql.ToString());
            }
            return boolRet;
        }
    }
}

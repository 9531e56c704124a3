/*
 * Reads and flags one shop's rows in the RaldalinCustomerRelations table of the raldalin_sys_data
 * database. The table is named with the "raldalin_sys_data.." prefix, so it resolves in that
 * database's default schema. GetAllEcShopStoreId lists the store ids. The other two methods clear
 * the IsEcDelete flag, and LogicDeleteRaldalinCustomerRelationByEcShopStoreId then sets it again
 * for a given list of store ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JIEZUO.Base
{
    /// <summary>
    /// Customer-store relation handling for one shop; every query targets RaldalinCustomerRelations
    /// in the raldalin_sys_data database, scoped by shopId.
    /// </summary>
    public class Customer : ICustomer
    {
        #region 本地数据处理
        /// <summary>
        /// 获取店铺Id下所有关系表中的EcShopStoreId
        /// </summary>
        /// <param name="db">数据库操作</param>
        /// <param name="shopId">店铺ID</param>
        /// <returns></returns>
        public override List<int> GetAllEcShopStoreId(IDataBase db,int shopId)
        {
            // Distinct keeps each store id once even when it has several relation rows, and the
            // rows are converted with ToIntList.
            string sql = string.Format("select distinct EcShopStoreID from {0}RaldalinCustomerRelations where shopId={1};", "raldalin_sys_data..",shopId);
            return db.GetDataTable(sql).ToIntList();
        }
        /// <summary>
        /// 把淘宝关系表中IsEcDelete=1的数据设置为IsEcDelete=0
        /// </summary>
        /// <param name="db">数据库操作</param>
        /// <param name="shopId">店铺Id</param>
        /// <returns></returns>
        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db,int shopId)
        {
            // Only rows with IsEcDelete=1 are touched, and the return value is whatever ExecSQL
            // reports for the statement.
            string sql = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;","raldalin_sys_data..",shopId);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 给传入列表中的数据设置EC同步，并输出本地数据给接口然后进行比对找出被删除的数据
        ///  //思路：本地A类数据，接口返回B类数据，找出B多A=删除掉的数据，因为A数据有，有新增和删除的分为4种情况：
        /// 1.A有B无=拿A去找本地有没有，有则删除，由于删除已经更改标识，所以这里无需理会。   
        /// 2.A无B有=新增，新增直接导入
        /// 3.A无B无=不用理会
        /// 4.A有B有=更新
        /// </summary>
        /// <param name="db">数据库操作</param>
        /// <param name="shopId">店铺Id</param>
        /// <param name="storeIdList">进行标识EC同步的列表</param>
        /// <returns></returns>
        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
          
            // A null or empty list returns false before any SQL runs, so existing flags stay as
            // they are.
            if (storeIdList == null || !storeIdList.Any())
            {
                return false;
            }
            var flag = false;
            // RemoveAll works on the caller's list, so zero ids are also gone from it afterwards;
            // Distinct then builds a new local list.
            storeIdList.RemoveAll(i => i == 0);
            storeIdList = storeIdList.Distinct().ToList();
            // A list holding only zeros, such as {0, 0}, ends up empty here and returns false
            // without any update.
            if (!storeIdList.Any())
            {
                return false;
            }
            //先全部更新为0
            string resetSql = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;","raldalin_sys_data..", shopId);
            // Clearing first means stores flagged by an earlier call but missing from this list
            // end up back at 0; the result of this reset is not checked.
            db.ExecSQL(resetSql);
            // Fewer than 100 ids go into a single IN list, and flag takes the result of that one
            // update.
            if (storeIdList.Count < 100)
            {
                string sql = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});","raldalin_sys_data..",shopId, storeIdList.ToJoinString(','));
                flag = db.ExecSQL(sql);
            }
            else
            {
                // Larger lists are split into batches of 100 ids. For example, 250 ids give pages
                // 1 to 3 with 100, 100 and 50 ids, and page 4 is empty and ends the loop. All the
                // statements run in one ExecSQL call.
                StringBuilder builder = new StringBuilder(1000);
                int index = 1;  //页数
                int size = 100;//取出条数
                while (true)
                {
                    var tempList = storeIdList.Skip((index - 1) * size).Take(size).ToList();
                    if (tempList == null || !tempList.Any())
                    {
                        break;
                    }
                    builder.Append(string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});","raldalin_sys_data..", shopId, tempList.ToJoinString(',')));
                    index++;
                }
                flag = db.ExecSQL(builder.ToString());
            }
            return flag;
        }
        #endregion
    }


}

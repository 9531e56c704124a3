/*
 * Reads and updates the IsEcDelete flag in raldalin_sys_data..RaldalinCustomerRelations for one
 * shop. Each statement is built with string.Format, inlining the integer shop ID and store IDs.
 * LogicDeleteRaldalinCustomerRelationByEcShopStoreId first clears every flag for the shop, which
 * is the same statement ResetAllIsEcDeleteRaldalinCustomerRelation runs. It then sets the flag for
 * the given stores, splitting large lists into batches of 100.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JJSMB.Base
{
    /// <summary>
    /// 金蝶SMB数据标准接口类：往来单位接口方法集合
    /// </summary>
    public class Customer : ICustomer
    {
        /// <summary>
        /// 根据电商ID，获取该电商所映射的所有电商门店EcShopStoreID。
        /// </summary>
        /// <param name="shopId">电商ID</param>
        /// <returns></returns>
        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {
            // distinct returns each mapped store ID once, even if several relation rows share it.
            string strSql = string.Format("select distinct EcShopStoreID from {0}RaldalinCustomerRelations where shopId={1};", "raldalin_sys_data..", shopId);
            return db.GetDataTable(strSql).ToIntList();
        }

        /// <summary>
        /// 重置所有客户IsEcDelete="0"
        /// </summary>
        /// <param name="shopId"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
            string strSql = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
            return db.ExecSQL(strSql);
        }
        /// <summary>
        /// 修改本地客户表IsEcDelete="1"
        /// </summary>
        /// <param name="storeIdList"></param>
        /// <param name="shopId"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            // A null or empty list returns false without running any SQL, so the existing flags
            // stay unchanged.
            if (storeIdList == null || !storeIdList.Any())
            {
                return false;
            }

            bool result = false;

            // RemoveAll changes the caller's list in place, removing its zero IDs. The Distinct on
            // the next line builds a new list, so the caller's list keeps its duplicates.
            storeIdList.RemoveAll(i => i == 0);
            storeIdList = storeIdList.Distinct().ToList();
            if (!storeIdList.Any())
            {
                return false;
            }

            // Clearing first means that afterwards only the stores in this call remain flagged.
            // This statement's result is ignored, so the return value reflects only the flagging
            // statements.
            string strSql = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
            db.ExecSQL(strSql);

            // For example, 99 IDs give one statement. 250 IDs give batches of 100, 100 and 50,
            // which makes three UPDATE statements.
            if (storeIdList.Count < 100)
            {
                strSql = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", "raldalin_sys_data..", shopId, storeIdList.ToJoinString(','));
                result = db.ExecSQL(strSql);
            }
            else
            {
                StringBuilder sbsql = new StringBuilder(1000);
                int pageIndex = 1;
                int pageSize = 100;
                List<int> selectIdList;
                // ToList never returns null. The loop ends when Skip moves past the last ID and
                // the batch comes back empty.
                while ((selectIdList = storeIdList.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList()) != null && selectIdList.Any())
                {
                    sbsql.Append(string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", "raldalin_sys_data..", shopId, selectIdList.ToJoinString(',')));
                    pageIndex++;
                }

                // All batch statements are sent together in one ExecSQL call.
                result = db.ExecSQL(sbsql.ToString());
            }

            return result;
        }
    }
}

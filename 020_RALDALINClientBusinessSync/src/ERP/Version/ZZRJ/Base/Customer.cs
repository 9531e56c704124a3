/*
 * Reads, clears and sets the IsEcDelete mark on a shop's customer relation rows.
 * GetAllEcShopStoreId reads the distinct linked store IDs.
 * ResetAllIsEcDeleteRaldalinCustomerRelation clears every mark for the shop.
 * LogicDeleteRaldalinCustomerRelationByEcShopStoreId first clears the shop's marks in the same way
 * and then sets them for the given stores, so afterwards only those stores stay marked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
namespace RALDALIN.Client.Business.Sync.ERP.Version.ZZRJ.Base
{
    /// <summary>
    /// Customer-store link bookkeeping for this back-office version; every statement targets the
    /// RaldalinCustomerRelations table in the raldalin_sys_data database, scoped by shop.
    /// </summary>
    public class Customer : global::RALDALIN.Client.Business.Sync.ERP.Interface.ICustomer
    {
        /// <summary>
        /// Returns each store ID linked to the shop once, because the SQL uses distinct, and
        /// ToIntList turns the rows into integers.
        /// </summary>
        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {
            string sql = string.Format(@"select distinct EcShopStoreID from {0}RaldalinCustomerRelations where shopId={1};", "raldalin_sys_data..", shopId);
            return db.GetDataTable(sql).ToIntList();
        }

        /// <summary>
        /// Clears the mark on the shop's marked rows and returns what ExecSQL reports; the
        /// IsEcDelete=1 filter limits the update to rows already marked.
        /// </summary>
        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
            string sql = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
            return db.ExecSQL(sql);
        }

        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            //数据清洗，去掉重复的门店id,0值
            if (storeIdList == null || !storeIdList.Any())
            {
                return false;
            }
            bool is_del = false;
            // Zeros are removed from the caller's own list before Distinct builds a new one, so
            // the caller sees its zeros gone but keeps its duplicates; for example [5,0,5,7]
            // leaves the caller with [5,5,7] and this method with [5,7].
            storeIdList.RemoveAll(s => s == 0);
            storeIdList = storeIdList.Distinct().ToList();
            if (!storeIdList.Any())
            {
                // If only zeros were passed, nothing is reset or marked and the method returns
                // false.
                return false;
            }
            //每个店铺只能有一个标记删除的档案
            string resetEcDeleteSQL = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;",
                                          "raldalin_sys_data..", shopId);
            // The reset's result is not checked, so the return value reflects only the marking
            // statements.
            db.ExecSQL(resetEcDeleteSQL);
            // Fewer than 100 IDs go into one IN list; exactly 100 IDs take the batched path, which
            // also produces a single statement.
            if (storeIdList.Count < 100)//只有一批
            {
                string updateRaldalinCRSql = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", "raldalin_sys_data..", shopId, storeIdList.ToJoinString(','));
                is_del = db.ExecSQL(updateRaldalinCRSql);
            }
            else//分批  100个一批
            {
                StringBuilder builder = new StringBuilder(1000);
                int index = 1;
                int size = 100;
                while (true)
                {
                    // The index starts at 1, so 250 IDs give the slices 0-99, 100-199 and 200-249,
                    // and the empty fourth slice ends the loop.
                    var items = storeIdList.Skip((index - 1) * size).Take(size).ToList();
                    if (items == null || !items.Any()) break;
                    builder.Append(string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", "raldalin_sys_data..", shopId, items.ToJoinString(',')));
                    index += 1;
                }
                // All batch statements are joined and sent in one ExecSQL call, so is_del is the
                // result of that single call.
                is_del = db.ExecSQL(builder.ToString());
            }
            return is_del;
        }
    }
}

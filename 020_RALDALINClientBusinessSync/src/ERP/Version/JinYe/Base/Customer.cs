/*
 * Maintains the customer relation rows of one shop in raldalin_sys_data's
 * RaldalinCustomerRelations table. It can read the distinct store ids, clear the IsEcDelete flag,
 * or flag a set of store ids as deleted. Each method formats SQL text and runs it through the
 * supplied IDataBase. The flagging method clears the shop's existing flags before setting new
 * ones, so the flags it leaves come from the list it was given.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JinYe.Base
{
    public class Customer : ICustomer
    {
        /// <summary>
        /// Each store id comes back once because of the distinct, and the result table is converted
        /// to a list of ints.
        /// </summary>
        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {
            var sql = string.Format("select distinct EcShopStoreID from {0}RaldalinCustomerRelations where shopId={1};", "raldalin_sys_data..", shopId);
            return db.GetDataTable(sql).ToIntList();
        }

        /// <summary>
        /// Only rows whose flag is currently set are touched, and the result of ExecSQL is returned
        /// as is.
        /// </summary>
        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
            var sql = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
            return db.ExecSQL(sql);
        }


        /// <summary>
        /// Returns false without touching the database when the list is null or empty, or holds
        /// nothing but zeros.
        /// </summary>
        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            if (storeIdList == null || !storeIdList.Any())
            {
                return false;
            }
            var result = false;
            // RemoveAll changes the caller's list in place, while Distinct then builds a new list
            // that the caller does not see.
            storeIdList.RemoveAll(i => i == 0);
            storeIdList = storeIdList.Distinct().ToList();
            if (!storeIdList.Any())
            {
                return false;
            }
            // This reset runs first and its return value is not kept, so the method's result
            // reflects only the flagging statement.
            var sql1 = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
            db.ExecSQL(sql1);
            // Fewer than 100 ids go in a single IN list, and larger lists are split into batches
            // of 100.
            if (storeIdList.Count < 100)
            {
                var sql = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", "raldalin_sys_data..", shopId, storeIdList.ToJoinString(','));
                result = db.ExecSQL(sql);
            }
            else
            {
                var sb = new System.Text.StringBuilder(1000);
                int pageCurrent = 1;
                int pageSize = 100;
                while (true)
                {
                    // With 250 ids, pages 1 to 3 take 100, 100 and 50 ids and page 4 is empty, so
                    // three statements are joined and sent in one ExecSQL call.
                    var pageStoreIdList = storeIdList.Skip((pageCurrent - 1) * pageSize).Take(pageSize).ToList();
                    if (pageStoreIdList == null || !pageStoreIdList.Any())
                        break;
                    sb.Append(string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});",
                        "raldalin_sys_data..", shopId, pageStoreIdList.ToJoinString(',')));
                    pageCurrent++;
                }
                result = db.ExecSQL(sb.ToString());
            }
            return result;
        }
    }
}

/*
 * Maintains the IsEcDelete flag on RaldalinCustomerRelations in the raldalin_sys_data database,
 * one shop at a time. It can list the distinct store IDs a shop has relations for and clear every
 * flag the shop has set. It can also mark a given set of store IDs as deleted. Marking always
 * clears the shop's flags first, so afterwards only the stores just passed stay flagged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base
{
    public class Customer : ICustomer
    {
        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {
            // DISTINCT returns each store ID once even when several relation rows share it; the
            // "raldalin_sys_data.." prefix names that database with its default schema.
            string sql =string.Format( @"select distinct EcShopStoreID from {0}RaldalinCustomerRelations where shopId={1};" , "raldalin_sys_data.." ,shopId);
            return db.GetDataTable(sql).ToIntList();
        }

        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
            // Only rows that currently have the flag set are updated; a shop with no flagged rows
            // changes nothing.
            string sql = string.Format( @"update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;" , "raldalin_sys_data.." , shopId);
            return db.ExecSQL(sql);
        }

        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            // A null or empty list returns false before any SQL runs, so existing flags are left
            // as they are.
            if (storeIdList == null || !storeIdList.Any())
            {
                return false;
            }
            bool result = false;
            // RemoveAll changes the caller's own list by dropping zero IDs; the Distinct copy that
            // follows is local. A list holding only zeros returns false without resetting
            // anything.
            storeIdList.RemoveAll(i => i == 0);
            storeIdList = storeIdList.Distinct().ToList();
            if (!storeIdList.Any())
            {
                return false;
            }
            // The shop's flags are reset before marking, so flags from an earlier call do not
            // remain. The result of this reset is not part of the returned value.
            string sqlReset = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
            db.ExecSQL(sqlReset);
            // Fewer than 100 IDs go into one UPDATE. Larger sets are split into UPDATEs of 100 IDs
            // each, which are sent together in one batch. For example, 250 IDs give pages of 100,
            // 100 and 50; page 4 is empty and ends the loop, leaving three statements.
            if (storeIdList.Count < 100)
            {
                string sql = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", "raldalin_sys_data..", shopId, storeIdList.ToJoinString(','));
                result = db.ExecSQL(sql);
            }
            else
            {
                StringBuilder sqls = new StringBuilder(1000);
                int pageIndex = 1;
                int pageSize = 100;
                while (true)
                {
                    List<int> list = storeIdList.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                    if (list == null || !list.Any())
                    {
                        break;
                    }
                    sqls.Append(string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", "raldalin_sys_data..", shopId, list.ToJoinString(',')));
                    pageIndex++;
                }
                // The returned value reflects only this marking call.
                result = db.ExecSQL(sqls.ToString());
            }
            return result;
        }


    }
}

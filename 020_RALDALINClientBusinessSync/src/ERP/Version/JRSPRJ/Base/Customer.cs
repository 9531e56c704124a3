/*
 * Reads and updates the customer-relation table in the raldalin_sys_data database for one shop. It
 * can list the distinct EC store ids linked to the shop, clear every IsEcDelete flag, or mark
 * chosen store ids as logically deleted. Each method formats the shop id and ids straight into its
 * SQL text and runs it through the IDataBase the caller passes in. Because the marking method
 * clears the flags first, only the store ids it was given carry IsEcDelete=1 after it runs.
 */
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JRSPRJ.Base
{
    public class Customer : ICustomer
    {
        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {
            // The prefix 'raldalin_sys_data..' names the database with the default schema, so the
            // table is found whichever database db is connected to.
            string sqlWhere = string.Format("select distinct EcShopStoreID from {0}RaldalinCustomerRelations where shopId={1};", "raldalin_sys_data..", shopId);
            return db.GetDataTable(sqlWhere).ToIntList();
        }

        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
            // Only this shop's rows that are currently flagged are touched, and the result is
            // whatever ExecSQL reports.
            string sqlWhere = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
            return db.ExecSQL(sqlWhere);
        }


        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            if (storeIdList == null || !storeIdList.Any())
                return false;
            var ret = false;
            // RemoveAll drops zero ids from the caller's own list, while Distinct builds a new
            // local list. If nothing is left, for example with input [0, 0], the method returns
            // false and runs no SQL.
            storeIdList.RemoveAll(i => i == 0);
            storeIdList = storeIdList.Distinct().ToList();
            if (!storeIdList.Any())
                return false;
            // Clearing all of the shop's flags first turns the call into a replacement: stores
            // flagged by an earlier call but missing from this list come back undeleted. The
            // result of this step is not checked.
            string sqlWhere = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
            db.ExecSQL(sqlWhere);
            if (storeIdList.Count < 100)
            {
                sqlWhere = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", "raldalin_sys_data..", shopId, storeIdList.ToJoinString(','));
                ret = db.ExecSQL(sqlWhere);
            }
            else
            {
                // From 100 ids on, the ids are cut into pages of 100 and one UPDATE per page is
                // appended, all sent in one ExecSQL batch. With 250 ids the pages hold 100, 100
                // and 50, then Skip(300) yields an empty list and the loop ends.
                StringBuilder sql_str = new StringBuilder(1000);
                var pageindex = 1;
                int pagesize = 100;
                while (true)
                {
                    var list = storeIdList.Skip((pageindex - 1) * pagesize).Take(pagesize)?.ToList();
                    if (list == null || !list.Any())
                    {
                        break;
                    }
                    sql_str.Append(string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", "raldalin_sys_data..", shopId, list.ToJoinString(',')));
                    pageindex = pageindex + 1;
                }
                ret = db.ExecSQL(sql_str.ToString());
            }
            return ret;
        }

    }
}

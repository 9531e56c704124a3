/*
 * Maintains the IsEcDelete flag on RaldalinCustomerRelations rows for one shop, in the database
 * named by the ComVar.SysDataDBName prefix. It can read the shop's distinct store ids, clear every
 * set flag, or mark a list of store ids. The marking method clears the shop's flags first and then
 * sets them for the given ids, so afterwards only the listed stores stay flagged.
 */
using RALDALIN.Client.Infrastructure.Helper;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SINBA.Base
{
    public class Customer : ICustomer
    {
        /// <summary>
        /// Each distinct EcShopStoreID for the shop is returned, converted to an int list.
        /// </summary>
        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {
            string strSQL = string.Format(@"select distinct EcShopStoreID from {0}RaldalinCustomerRelations where shopId={1};",ComVar.SysDataDBName,shopId);
            return db.GetDataTable(strSQL).ToIntList();
        }
        /// <summary>
        /// Clears the flag on every flagged row of the shop; the return value is whatever ExecSQL
        /// reports.
        /// </summary>
        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
            string sql = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;"
                , ComVar.SysDataDBName
                , shopId);
                
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// Returns false without touching the database when the list is null, empty, or holds only
        /// zeros.
        /// </summary>
        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            if (storeIdList == null || storeIdList.Any() == false)
            {
                return false;
            }
            bool result = false;
            // RemoveAll changes the caller's list; Distinct then builds a new local list. Example:
            // [0,5,5,7] leaves the caller with [5,5,7] and the method with [5,7].
            storeIdList.RemoveAll(new Predicate<int>(i => i == 0));
            storeIdList = storeIdList.Distinct().ToList();
            if (storeIdList.Any() == false)
            {
                return false;
            }
            // Clearing first means stores left out of the list lose any earlier flag.
            string sql = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;"
                , ComVar.SysDataDBName
                , shopId);

            // This result is overwritten by the marking step below, so the returned value reflects
            // only that step.
            result = db.ExecSQL(sql);

            // Fewer than 100 ids use one UPDATE. Otherwise the ids are split into batches of 100,
            // and all the UPDATE statements are joined into one text sent in a single ExecSQL
            // call.
            if (storeIdList.Count < 100)
            {
                sql = string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});"
                            , ComVar.SysDataDBName
                            , shopId
                            , storeIdList.ToJoinString(','));
                result = db.ExecSQL(sql);
            }
            else
            {
                StringBuilder sb = new StringBuilder(1000);
                int index = 1;
                int pageSize = 100;
                while (true)
                {
                    // Page index starts at 1. For 250 ids the pages take 100, 100 and 50; page 4
                    // is empty and ends the loop, giving three statements.
                    var list = storeIdList.Skip((index - 1) * pageSize).Take(pageSize).ToList();
                    if (list == null || list.Any() == false)
                    {
                        break;
                    }
                    sb.Append(string.Format(@"update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});"
                        , ComVar.SysDataDBName
                        , shopId
                        , list.ToJoinString(',')));
                    index++;
                }
                result = db.ExecSQL(sb.ToString());
            }

            return result;
        }

    }
}

/*
 * Reads and updates the RaldalinCustomerRelations table in raldalin_sys_data for one shop, using
 * ShopId in every statement. It lists the distinct online store ids, clears the IsEcDelete flag,
 * and sets the flag for a given set of store ids. The marking method clears the shop's flags
 * before it sets new ones, so after a call only the stores just passed remain flagged.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using cus = RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SiXun.Base
{
    /// <summary>
    /// Tracks, per shop, which online store relations are marked removed through the IsEcDelete
    /// flag in RaldalinCustomerRelations.
    /// </summary>
    public class Customer : cus.ICustomer
    {
        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {
            // The result holds each store id once; ToIntList turns the single returned column into
            // integers.
            string sql = string.Format("select distinct EcShopStoreID from {0}RaldalinCustomerRelations where shopId={1};", "raldalin_sys_data..", shopId);
            return db.GetDataTable(sql).ToIntList();
        }

        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
            // Only rows whose flag is currently 1 are touched; the return value is whatever
            // ExecSQL reports.
            string sql = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
            return db.ExecSQL(sql);
        }

        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            // A null or empty list returns false without running any SQL.
            if (storeIdList == null || !storeIdList.Any()) { return false; }
            bool result = false;
            // List.RemoveAll changes the caller's list in place before the copy is made; for
            // example [0,5,5,7] becomes [5,7].
            storeIdList.RemoveAll(i => i == 0); storeIdList = storeIdList.Distinct().ToList();
            if (!storeIdList.Any()) { return false; }
            // The reset runs before any new marks, so stores left out of this list lose their old
            // flag; its own result is not checked.
            string sqlReset = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
            db.ExecSQL(sqlReset);

            // With fewer than 100 ids, a single IN clause carries them all.
            if (storeIdList.Count < 100)
            {
                string sql = string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", "raldalin_sys_data..", shopId, storeIdList.ToJoinString(','));
                result = db.ExecSQL(sql);
            }
            else
            {
                var sb = new StringBuilder(1000);
                // Ids go into statements of 100 each, all sent in one ExecSQL call; for example
                // 250 ids give pages of 100, 100 and 50, and the fourth, empty page ends the loop.
                int pageIndex = 1; int pageSize = 100;
                while (true)
                {
                    var skuIdList = storeIdList.Skip((pageIndex - 1) * pageSize).Take(pageSize)?.ToList();
                    if (skuIdList == null || !skuIdList.Any()) { break; }
                    sb.Append(string.Format("update {0}RaldalinCustomerRelations set IsEcDelete=1 where ShopId={1} and EcShopStoreID in ({2});", "raldalin_sys_data..", shopId, skuIdList.ToJoinString(',')));
                    pageIndex++;
                }
                result = db.ExecSQL(sb.ToString());
            }
            return result;
        }
    }
}

/*
 * Keeps the store links and deletion flags of one shop's customer relation rows. It can list each
 * store ID already linked and clear every IsEcDelete flag. It can also flag given store IDs as
 * deleted. LogicDeleteRaldalinCustomerRelationByEcShopStoreId clears all flags before setting new
 * ones, so after a successful call only the listed store IDs are flagged.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP;
using System.Collections.Generic;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.Macola.Base
{
    public class Customer : ICustomer
    {
        #region 营销

        /// <summary>
        /// 获取会员管理 已选择的客户信息（电商店铺门店处理相关接口IEcShopFilter）
        /// </summary>
        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {
            // Distinct returns each store ID once even when several ERP customers link to it.
            string sql = $"select distinct EcShopStoreID from raldalin_sys_data..RaldalinCustomerRelations where shopId={shopId};";
            return db.GetDataTable(sql).ToIntList();
        }

        /// <summary>
        /// 先全部数据重置删除标志
        /// </summary>
        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
            var sql = $@"update raldalin_sys_data..RaldalinCustomerRelations set IsEcDelete=0 where ShopId={shopId} and IsEcDelete=1;";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 根据客户的EcShopStoreId同步删除数据
        /// </summary>
        /// <param name="storeIdList">关系处理储存门店ID</param>
        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            // A null or empty list returns false without running any SQL.
            if (storeIdList == null || !storeIdList.Any())
            {
                return false;
            }
            bool ret = false;
            // This mutates the caller's list, dropping zero IDs; duplicates are then removed, and
            // a list left empty returns false.
            storeIdList.RemoveAll(i => i == 0);
            storeIdList = storeIdList.Distinct().ToList();
            if (!storeIdList.Any())
            {
                return false;
            }

            //更新所有相关数据的删除标志为未删除
            string sql = $@"update raldalin_sys_data..RaldalinCustomerRelations set IsEcDelete=0 where ShopId={shopId} and IsEcDelete=1;";
            db.ExecSQL(sql);

            //更新相关对应关系的删除标志
            if (storeIdList.Count < 100)
            {
                sql = $@"update raldalin_sys_data..RaldalinCustomerRelations set IsEcDelete=1 where ShopId={shopId} and EcShopStoreID in ({storeIdList.ToJoinString(',')});";
                ret = db.ExecSQL(sql);
            }
            else
            {
                // IDs go in pages of 100, so 250 IDs give pages of 100, 100 and 50, and page 4 is
                // empty and ends the loop.
                var sb = new System.Text.StringBuilder(1000);
                int currentIndex = 1;
                int countPage = 100;
                while (true)
                {
                    var currentStoreIdList = storeIdList.Skip((currentIndex - 1) * countPage).Take(countPage)?.ToList();
                    if (currentStoreIdList == null || !currentStoreIdList.Any())
                    {
                        break;
                    }
                    sb.Append($@"update raldalin_sys_data..RaldalinCustomerRelations set IsEcDelete=1 where ShopId={shopId} and EcShopStoreID in ({currentStoreIdList.ToJoinString(',')});");
                    currentIndex += 1;
                }
                // All batch statements run in one call, and ret reflects only that call.
                ret = db.ExecSQL(sb.ToString());
            }

            return ret;
        }

        #endregion
    }
}

/*
 * Runs the T9V210 customer synchronisation bookkeeping against the selected child account instead
 * of the connection passed in. Each of the three overrides rejects a db with no MultiDb or
 * MultiDb.DB by throwing BusinessException code -1. It then forwards its arguments unchanged to
 * the base method with db.MultiDb.DB.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V215Multi
{
    public class Customer : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210.Customer
    {
        #region 获取所有已同步的商城业务员客户储存编号
        /// <summary>
        /// 获取所有已同步的商城业务员客户储存编号
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<int> GetAllEcShopStoreId(IDataBase db, int shopId)
        {

            // There is no fallback to db here: a connection without a child account cannot read
            // the store ids at all.
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }

            return base.GetAllEcShopStoreId(db.MultiDb.DB, shopId);
        }
        #endregion

        #region 重置同步的客户为未删除
        /// <summary>
        /// 重置同步的客户为未删除
        /// </summary>
        /// <param name="db">数据库操作</param>
        /// <param name="shopId">店铺Id</param>
        /// <returns></returns>
        public override bool ResetAllIsEcDeleteRaldalinCustomerRelation(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            // The reset and the logical delete below both hand the child database to the base, so
            // the base call runs against the child connection, not db.
            return base.ResetAllIsEcDeleteRaldalinCustomerRelation(db.MultiDb.DB, shopId);
        }
        #endregion

        #region 根据商城储存编号修改客户逻辑删除
        /// <summary>
        /// 根据商城储存编号修改客户逻辑删除
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="shopId">店铺Id</param>
        /// <param name="storeIdList">要修改的客户储存编号</param>
        /// <returns></returns>
        public override bool LogicDeleteRaldalinCustomerRelationByEcShopStoreId(IDataBase db, int shopId, List<int> storeIdList)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            // storeIdList passes through untouched; its null or empty handling is that of the base
            // method.
            return base.LogicDeleteRaldalinCustomerRelationByEcShopStoreId(db.MultiDb.DB, shopId, storeIdList);
        }
        #endregion
    }
}

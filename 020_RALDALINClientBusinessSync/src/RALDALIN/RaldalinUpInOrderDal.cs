/*
 * Handles upload "in" orders for each shop: adds orders with or without item lines, reads success
 * and failure pages, reloads orders, reads overview data, finds cancelled bills and updates cancel
 * counts. Each call is routed by shop id through FactoryQCTDB. Writes that take an order first
 * reject a null order or a ShopId of 0 and return false. Reads are not checked; all members are
 * virtual.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinUpInOrderDal
    {
        public virtual bool AddRaldalinUpInOrder(IDataBase db, RaldalinUpInOrder order)
        {
            if (order == null || order.ShopId == 0)
            {
                return false;
            }

            return FactoryQCTDB.GetRaldalinUpInOrderDal(order.ShopId).AddRaldalinUpInOrder(db, order);
        }

        /// <summary>
        /// Passes the order and its item lines together in one backend call, so the backend can
        /// store both in one step.
        /// </summary>
        public virtual bool AddRaldalinUpInOrder(IDataBase db, RaldalinUpInOrder order, List<RaldalinUpOrderItem> raldalinUpOrderItems)
        {
            if (order == null || order.ShopId == 0)
            {
                return false;
            }

            return FactoryQCTDB.GetRaldalinUpInOrderDal(order.ShopId).AddRaldalinUpInOrder(db, order, raldalinUpOrderItems);
        }

        /// <summary>
        /// The shop is taken from param.shopId, so a null param throws before any backend is
        /// reached.
        /// </summary>
        public virtual PageResult<List<RaldalinUpInOrder>> GetSuccessList(IDataBase db, QueryPageParam param)
        {
            return FactoryQCTDB.GetRaldalinUpInOrderDal(param.shopId).GetSuccessList(db, param);
        }

        public virtual PageResult<List<RaldalinUpInOrder>> GetFailList(IDataBase db, QueryPageParam param)
        {
            return FactoryQCTDB.GetRaldalinUpInOrderDal(param.shopId).GetFailList(db, param);
        }

        /// <summary>
        /// isAll defaults to 0 and is passed through as is; how the backend reads it is decided
        /// there.
        /// </summary>
        public virtual bool ReloadInOrder(IDataBase db, int shopId, string orderNo, int isAll = 0)
        {
            return FactoryQCTDB.GetRaldalinUpInOrderDal(shopId).ReloadInOrder(db, shopId, orderNo, isAll);
        }

        public virtual RaldalinUpInOrder GetRaldalinUpInOrder(IDataBase db, int shopId, string erpOrderNo, string erpOrderType)
        {
            return FactoryQCTDB.GetRaldalinUpInOrderDal(shopId).GetRaldalinUpInOrder(db, shopId, erpOrderNo, erpOrderType);
        }

        /// <summary>
        /// Returns the backend's DataTable as given, with no shaping here.
        /// </summary>
        public virtual DataTable GetOverviewInfo(IDataBase db, int shopId)
        {
            return FactoryQCTDB.GetRaldalinUpInOrderDal(shopId).GetOverviewInfo(db, shopId);
        }
        /// <summary>
        /// The erpBillCode and upOrderType filters default to empty strings; bgeinTime is passed on
        /// as the start of the search.
        /// </summary>
        public virtual List<RaldalinUpInOrder> GetCancelBill(IDataBase db, int shopId, DateTime bgeinTime, string erpBillCode = "", string upOrderType = "")
        {
            return FactoryQCTDB.GetRaldalinUpInOrderDal(shopId).GetCancelBill(db, shopId, bgeinTime, erpBillCode, upOrderType);
        }

        /// <summary>
        /// Guarded like the Add methods, so a null order or ShopId 0 returns false instead of
        /// updating.
        /// </summary>
        public virtual bool UpdateCancelCount(IDataBase db, RaldalinUpInOrder order)
        {
            if (order == null || order.ShopId == 0)
            {
                return false;
            }

            return FactoryQCTDB.GetRaldalinUpInOrderDal(order.ShopId).UpdateCancelCount(db, order);
        }
    }
}

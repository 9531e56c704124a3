/*
 * Handles upload "out" orders for each shop in the same way as the in-order class. Each method
 * routes through FactoryQCTDB by shop id, writes reject a null order or ShopId 0, and all members
 * are virtual. Beyond that class, it adds a lookup of successful orders by lists of ERP bill and
 * order codes, and a DataSet read of uploaded orders.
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
    public class RaldalinUpOutOrderDal
    {
        /// <summary>
        /// A null order or ShopId 0 returns false before any backend is picked.
        /// </summary>
        public virtual bool AddRaldalinUpOutOrder(IDataBase db, RaldalinUpOutOrder order)
        {
            if (order == null || order.ShopId == 0)
            {
                return false;
            }

            return FactoryQCTDB.GetRaldalinUpOutOrderDal(order.ShopId).AddRaldalinUpOutOrder(db, order);
        }

        /// <summary>
        /// Sends the order and its item lines to the backend in a single call.
        /// </summary>
        public virtual bool AddRaldalinUpOutOrder(IDataBase db, RaldalinUpOutOrder order, List<RaldalinUpOrderItem> raldalinUpOrderItems)
        {
            if (order == null || order.ShopId == 0)
            {
                return false;
            }

            return FactoryQCTDB.GetRaldalinUpOutOrderDal(order.ShopId).AddRaldalinUpOutOrder(db, order, raldalinUpOrderItems);
        }

        /// <summary>
        /// The paged overload reads the shop from param.shopId, so param must not be null.
        /// </summary>
        public virtual PageResult<List<RaldalinUpOutOrder>> GetSuccessList(IDataBase db, QueryPageParam param)
        {
            return FactoryQCTDB.GetRaldalinUpOutOrderDal(param.shopId).GetSuccessList(db, param);
        }

        /// <summary>
        /// The shop id only picks the backend and is not passed on; filtering uses erpBillCode and,
        /// when supplied, erpOrderCode, which defaults to null.
        /// </summary>
        public virtual List<RaldalinUpOutOrder> GetSuccessList(IDataBase db, int shopId, List<string> erpBillCode, List<string> erpOrderCode = null)
        {
            return FactoryQCTDB.GetRaldalinUpOutOrderDal(shopId).GetSuccessList(db, erpBillCode, erpOrderCode);
        }

        public virtual PageResult<List<RaldalinUpOutOrder>> GetFailList(IDataBase db, QueryPageParam param)
        {
            return FactoryQCTDB.GetRaldalinUpOutOrderDal(param.shopId).GetFailList(db, param);
        }

        /// <summary>
        /// isAll defaults to 0 and is forwarded unchanged together with the order number.
        /// </summary>
        public virtual bool ReloadOutOrder(IDataBase db, int shopId, string orderNo, int isAll = 0)
        {
            return FactoryQCTDB.GetRaldalinUpOutOrderDal(shopId).ReloadOutOrder(db, shopId, orderNo, isAll);
        }

        public virtual DataTable GetOverviewInfo(IDataBase db, int shopId)
        {
            return FactoryQCTDB.GetRaldalinUpOutOrderDal(shopId).GetOverviewInfo(db, shopId);
        }

        /// <summary>
        /// Both code filters default to empty strings, and bgeinTime is forwarded as the start
        /// time.
        /// </summary>
        public virtual List<RaldalinUpOutOrder> GetCancelBill(IDataBase db, int shopId, DateTime bgeinTime, string erpBillCode = "", string upOrderType = "")
        {
            return FactoryQCTDB.GetRaldalinUpOutOrderDal(shopId).GetCancelBill(db, shopId, bgeinTime, erpBillCode, upOrderType);
        }

        /// <summary>
        /// Returns false for a null order or ShopId 0, so no update is attempted.
        /// </summary>
        public virtual bool UpdateCancelCount(IDataBase db, RaldalinUpOutOrder order)
        {
            if (order == null || order.ShopId == 0)
            {
                return false;
            }

            return FactoryQCTDB.GetRaldalinUpOutOrderDal(order.ShopId).UpdateCancelCount(db, order);
        }

        public virtual RaldalinUpOutOrder GetRaldalinUpOutOrder(IDataBase db, int shopId, string erpOrderNo, string erpOrderType)
        {
            return FactoryQCTDB.GetRaldalinUpOutOrderDal(shopId).GetRaldalinUpOutOrder(db, shopId, erpOrderNo, erpOrderType);
        }

        /// <summary>
        /// Forwards the ERP bill number, the order type as an int and the IsSync flag, and returns
        /// the backend's DataSet untouched.
        /// </summary>
        public virtual DataSet GetUpOrderDataSet(IDataBase db, int shopId, string ERPBillNo, int ErpOrderType, int IsSync)
        {
            return FactoryQCTDB.GetRaldalinUpOutOrderDal(shopId).GetUpOrderDataSet(db, shopId, ERPBillNo, ErpOrderType, IsSync);
        }
    }
}

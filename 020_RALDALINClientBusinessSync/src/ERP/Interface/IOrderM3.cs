/*
 * Declares a second order-sync base in which import, unsynced-list, delete and single-goods detail
 * lookup are abstract, so every subclass must implement them. The remaining members are virtual
 * defaults that throw NotImplementedException or return null or an empty list. Import outcomes go
 * to subscribers through its own importOrderEvent, raised via callEvent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    /// <summary>
    /// Does not derive from IOrder, so the two bases share no members, state or event
    /// subscriptions.
    /// </summary>
    public abstract class IOrderM3
    {
        #region 下单
        /// <summary>
        /// 下单
        /// </summary>
        /// <param name="cfg">配置信息</param>
        /// <param name="JobbatchId">日志ID</param>
        /// <param name="orders">订单</param>
        /// <returns></returns>
        public abstract ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders);

        public abstract List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId);
        #endregion


        /// <summary>
        /// 删除已下载的订单
        /// </summary>
        /// <param name="db">数据库连接对象</param>
        /// <param name="cfg">配置信息</param>
        /// <param name="order">订单实体</param>
        /// <returns></returns>
        public abstract bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order);

        public abstract DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder);
        /// <summary>
        /// Virtual with a throwing default, unlike the abstract members above, so a subclass may
        /// leave it out.
        /// </summary>
        public virtual DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            throw new NotImplementedException();
        }
        public virtual string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Separate from IOrder's event; subscribers to one are not notified by the other.
        /// </summary>
        public event writeOrderHandler importOrderEvent;

        /// <summary>
        /// 波次下单导单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public virtual ImportOrderResult ImportWaveOrder(RaldalinConfig cfg, OrderIndexResult order)
        {
            // The default returns null instead of throwing as IOrder's version does, so callers
            // must handle a null result.
            return null;
        }
        /// <summary>
        /// Subclasses raise the event through this method, because C# only lets the declaring class
        /// invoke it; the call is skipped when nobody has subscribed.
        /// </summary>
        public void callEvent(RaldalinConfig cfg, OrderIndexResult order, bool isSuccess)
        {
            if (importOrderEvent != null)
            {
                importOrderEvent(cfg, order, isSuccess);
            }
        }

        /// <summary>
        /// 返回所有不存在本地系统的订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="orderIds"></param>
        /// <returns></returns>
        public virtual List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // The default is an empty list, whereas IOrder's version throws.
            return new List<RaldalinNewOrder>();
        }

        /// <summary>
        /// 按日期获取所有单据的数量
        /// </summary>
        /// <param name="db"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public virtual Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            throw new NotImplementedException();
        }

        public virtual List<ParamUpdateEcOrderIndex> GetEcOrderIndexResult(IDataBase db, RaldalinConfig cfg, List<string> erpOrderIds)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 写订单表头，返回表头ID
        /// </summary>
        protected virtual int AddOrderIndex(IDataBase db, RaldalinConfig cfg, OrderIndexResult index, RaldalinConfigErp erpcfg, string ErpOrderNo = "")
        {
            // Protected hook that writes the order header and returns an int; the default throws.
            throw new NotImplementedException();
        }
        /// <summary>
        /// 写订单明细
        /// </summary>
        protected virtual string AddOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index)
        {
            // Protected hook that writes detail rows for the header given by indexId; the default
            // throws.
            throw new NotImplementedException();
        }
    }
}

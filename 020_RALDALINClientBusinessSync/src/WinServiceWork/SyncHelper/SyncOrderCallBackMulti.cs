/*
 * Extends SyncOrderCallBack for a main database with several sub-account databases. Each tick, if
 * order callback sync is enabled, multiDoSync runs the base doSync against every sub database in
 * parallel and waits for all of them. While that runs, the callback's MultiSyncOrderEvent handler
 * reloads the reported orders with their items from the reporting sub database. It stores them in
 * MultiCallBackOrderDic keyed by that database's CurrentDbInfoId. RefreshMultiOrder must run after
 * multiDoSync because it reads that dictionary and hands each non-empty list to
 * RaldalinMultiNewOrderDal against the main database.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using System;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 多账套订单回传同步
    /// </summary>
    public class SyncOrderCallBackMulti : SyncOrderCallBack
    {
        public static object locker = new object();
        /// <summary>
        /// Concurrent because event handlers run on the parallel sync tasks; a later report for the
        /// same sub-account replaces the earlier list.
        /// </summary>
        private ConcurrentDictionary<int, List<RaldalinNewOrder>> MultiCallBackOrderDic;
        #region 构造

        public SyncOrderCallBackMulti(object _data)
            : base(_data)
        {
            MultiCallBackOrderDic = new ConcurrentDictionary<int, List<RaldalinNewOrder>>();
        }
        #endregion

        #region TimeCallBack
        public override void TimeCallBack(object obj)
        {
            var raldalinConfig = (RaldalinConfig)obj;

            try
            {
                // When order callback sync is off, neither sub-account sync nor refresh runs.
                if (raldalinConfig.isSyncOrderCallBack)
                {
                    var currentMain = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
                    multiDoSync(currentMain, raldalinConfig);
                    RefreshMultiOrder(currentMain, raldalinConfig);
                }
            }
            catch (Exception ex)
            {
                // Catches the exception thrown when the sub-account list is empty, along with
                // failures from the tasks.
                LogHelperFactory.WriteLog(raldalinConfig.shopID, "多账套同步客户", ex);
            }
        }

        #endregion

        #region private
        /// <summary>
        /// 多实例 执行同步
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        private void multiDoSync(IDataBase db, RaldalinConfig raldalinConfig)
        {
            // The main database must list at least one sub-account, or the tick ends with a
            // BusinessException.
            if (db.MultiDbList == null || db.MultiDbList.Count == 0)
                throw new BusinessException("子账套数据为空");

            // The callback field is inherited from SyncOrderCallBack and is created the first time
            // it is needed.
            if (callback == null)
            {
                callback = new OrderCallBack();
            }

            callback.MultiSyncOrderEvent += Callback_MultiSyncOrderEvent;

            var taskList = new List<Task>();
            var dbInfos = db.MultiDbList;
            for (int i = 0; i < dbInfos.Count; i++)
            {
                // Each sub-account gets a copy of its database info and its own IDataBase built
                // from it.
                var tempDbInfo = dbInfos[i].Copy<RaldalinMultiDBInfo>();
                var disDB = RaldalinMultiXMLHelper.Instance.GetDataBase(tempDbInfo);

                // The database is passed as task state, so each task syncs its own sub-account.
                var task = ThreadHelper.StartNew((o) =>
                {
                    doSync((IDataBase)o, raldalinConfig);
                }, disDB);
                taskList.Add(task);
            }
            // Blocks until every sub-account finishes; a failure in any task surfaces as an
            // AggregateException caught in TimeCallBack.
            Task.WaitAll(taskList.ToArray());
        }

        /// <summary>
        /// 事件 拦截多账套发送数据
        /// </summary>
        /// <param name="multiDb"></param>
        /// <param name="cfg"></param>
        /// <param name="list"></param>
        private void Callback_MultiSyncOrderEvent(IDataBase multiDb, RaldalinConfig cfg, List<RaldalinNewOrder> list)
        {
            // An empty report is ignored, but a report from a database with no CurrentDbInfoId
            // throws.
            if (list == null || list.Count == 0)
            {
                return;
            }
            if (multiDb == null || multiDb.CurrentDbInfoId == 0)
            {
                throw new BusinessException("多账套订阅事件，当前账套信息为空");
            }

            List<RaldalinNewOrder> multiList = new List<RaldalinNewOrder>();
            list.ForEach(i =>
            {
                // Parameters are added again before each query; orders missing from the sub
                // database or having no items are left out, because return only leaves the lambda.
                var selectOrder = "select * from RaldalinNewOrder where ShopId=@ShopId and OrderID=@OrderID";
                multiDb.AddInParam("ShopId", cfg.shopID);
                multiDb.AddInParam("OrderID", i.orderID);
                var resultOrder = multiDb.GetEntity<RaldalinNewOrder>(selectOrder);
                if (resultOrder == null)
                    return;
                var selectOrderItem = "select * from RaldalinNewOrderItems where ShopId=@ShopId and OrderID=@OrderID";
                multiDb.AddInParam("ShopId", cfg.shopID);
                multiDb.AddInParam("OrderID", i.orderID);
                var resultOrderItems = multiDb.GetEntityList<RaldalinNewOrderItems>(selectOrderItem);
                if (resultOrderItems == null || resultOrderItems.Count == 0)
                    return;

                resultOrder.OrderItemList = resultOrderItems;
                multiList.Add(resultOrder);
            });
            // Stores this report's list for the sub-account, replacing any list already there.
            MultiCallBackOrderDic.AddOrUpdate(multiDb.CurrentDbInfoId, multiList, (key, valueList) => multiList);
        }

        /// <summary>
        /// 刷新多账套订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        private void RefreshMultiOrder(IDataBase db, RaldalinConfig raldalinConfig)
        {
            if (MultiCallBackOrderDic.Count == 0)
                return;

            var multiDal = new RaldalinMultiNewOrderDal();
            foreach (var dbInfoId in MultiCallBackOrderDic.Keys)
            {
                List<RaldalinNewOrder> multiList;
                // TryGetValue guards against a key that is no longer present; empty lists are
                // skipped.
                if (MultiCallBackOrderDic.TryGetValue(dbInfoId,out multiList))
                {
                    if (multiList == null || multiList.Count == 0)
                        continue;
                    multiDal.RefreshMultiOrder(db, raldalinConfig, dbInfoId, multiList);
                }
            }
        }
        #endregion
    }
}

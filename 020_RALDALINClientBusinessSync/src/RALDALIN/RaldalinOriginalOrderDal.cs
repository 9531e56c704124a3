/*
 * Stores the raw orders fetched for a shop and skips orders whose content has not changed. Each
 * save builds a RaldalinNewOrder from an OrderIndexResult, hashes its JSON as the data version,
 * and looks up the stored order by id through the shop's implementation from FactoryQCTDB. A
 * matching hash stops early, a known order is updated and UpdateOriginalEvent is raised, and a new
 * order is added. SaveOriginal stops a batch at the first failure, while RepairSaveOriginal counts
 * every order; the other public methods forward reads and single updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.Log;

namespace RALDALIN.Client.Business.Sync.RALDALIN
{
    public class RaldalinOriginalOrderDal
    {
        #region 接口
        /// <summary>
        /// Raised after each update of an existing order, whether or not the update succeeded, and
        /// given both the new model and the stored one; having no handler is allowed.
        /// </summary>
        public event UpdateOriginalHandler UpdateOriginalEvent;

        /// <summary>
        /// 获取订单最大更新时间
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual DateTime GetLastUpdateTime(IDataBase db, int shopId)
        {
            return FactoryQCTDB.GetRaldalinOriginalOrderDal(shopId).GetLastUpdateTime(db, shopId);
        }
        /// <summary>
        /// 获取未同步的取消订单
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual List<RaldalinNewOrder> GetUnSyncErpCancelList(IDataBase db, int shopId) 
        {
            return FactoryQCTDB.GetRaldalinOriginalOrderDal(shopId).GetUnSyncErpCancelList(db, shopId);
        }
        /// <summary>
        /// 获取订单原始记录
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinNewOrder>> GetOriginOrderList(IDataBase db, QueryPageParam param)
        {
            return FactoryQCTDB.GetRaldalinOriginalOrderDal(param.shopId).GetOriginOrderList(db, param);
        }

        public virtual PageResult<List<RaldalinNewOrder>> GetOrderModifyList(IDataBase db, QueryPageParam param)
        {
            return FactoryQCTDB.GetRaldalinOriginalOrderDal(param.shopId).GetOrderModifyList(db, param);
        }
        /// <summary>
        /// 设置数据版本
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual bool SetDataVersion(IDataBase db, RaldalinNewOrder param)
        {
            return FactoryQCTDB.GetRaldalinOriginalOrderDal(param.shopID).SetDataVersion(db, param);
        }
        /// <summary>
        /// 查询订单原始记录
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual RaldalinNewOrder GetOriginOrderByOrderId(IDataBase db, int shopId, string orderId)
        {
            // Forwards to Exists, which returns the stored order rather than a flag; it takes
            // orderId before shopId.
            return FactoryQCTDB.GetRaldalinOriginalOrderDal(shopId).Exists(db, orderId, shopId);
        }
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual bool DeleteOriginOrder(IDataBase db, int shopId, int originId)
        {
            return FactoryQCTDB.GetRaldalinOriginalOrderDal(shopId).DeleteOriginOrder(db, originId);
        }
        #endregion

        public void SaveOriginal(IDataBase db, List<OrderIndexResult> orders, RaldalinConfig cfg)
        {
            // Null or empty input returns at once.
            if (orders == null || orders.Count < 1) return;

            var dal = FactoryQCTDB.GetRaldalinOriginalOrderDal(cfg.shopID);

            foreach (var item in orders)
            {
                bool result = SaveOriginal(db, cfg, dal, item);
                // Stops at the first order that fails to save, and the caller is not told; if the
                // second of five fails, the last three are never tried. Unchanged orders count as
                // success and do not stop the loop.
                if (!result) return;
            }
        }


        /// <summary>
        /// 保存订单信息(返回统计)
        /// 修复订单功能专用
        /// </summary>
        /// <param name="db"></param>
        /// <param name="orders"></param>
        /// <returns></returns>
        public ImportOrderResult RepairSaveOriginal(IDataBase db, List<OrderIndexResult> orders, RaldalinConfig cfg)
        {
            ImportOrderResult result = new ImportOrderResult();
            if (orders == null || orders.Count < 1) return result;

            var dal = FactoryQCTDB.GetRaldalinOriginalOrderDal(cfg.shopID);

            foreach (var item in orders)
            {
                // Passes false, so updates made here do not update the bill date, unlike the batch
                // and single-order paths.
                switch (SaveOriginal(db, cfg, dal, item, false))
                {
                    // 1 is a new insert and 2 is an update of a changed order; both count as
                    // success.
                    case 1:
                    case 2:
                        result.successCount++;
                        break;
                    // 3 means the stored content hash matched, so nothing was written.
                    case 3:
                        result.existCount++;
                        break;
                    default:
                        //更新失败与插入失败
                        result.failCount++;
                        break;
                }
            }
            return result;
        }

        public bool updateOrInsert(IDataBase db, OrderIndexResult item, RaldalinConfig cfg)
        {
            var dal = FactoryQCTDB.GetRaldalinOriginalOrderDal(cfg.shopID);
            // True on insert, on update and on unchanged content; false only when the write
            // returns false.
            bool result = SaveOriginal(db, cfg, dal, item);
            return result;
        }
        public bool UpdateContent(IDataBase db, OrderIndexResult item, RaldalinConfig cfg)
        {
            var dal = FactoryQCTDB.GetRaldalinOriginalOrderDal(cfg.shopID);
            int shopId = cfg.shopID;
             

            // Builds the same fields as SaveOriginal, but sets no dataVersion, checks for no
            // existing row and raises no event.
            var model = new RaldalinNewOrder()
            {
                createTime = DateTime.Parse(item.createTime),
                updateTime = DateTime.Parse(item.modifyTime),
                OriginalInfo = item.GetJsonByObj(),
                finalFee = item.finalFee.ToDecimalIfNull(decimal.Zero),
                dlyFee = item.dlyFee.ToDecimalIfNull(decimal.Zero),
                shopID = shopId,
                orderID = item.orderID,
                storageID = item.StorageId,
                OrderState = item.tradeStatus,
                userCode = item.userCode,
                userName = item.userName
            };
            return dal.UpdateContent(db, model);
        }

        private bool SaveOriginal(IDataBase db, RaldalinConfig cfg, InterFace.RaldalinOriginalOrderDal dal, OrderIndexResult item)
        {
            // Turns the result code into a bool: 1, 2 and 3 give true and 0 gives false. This path
            // passes true, so updates also update the bill date.
            return (SaveOriginal(db, cfg, dal, item, true) > 0);
        }


        /// <summary>
        /// 保存订单原始信息
        /// </summary>
        /// <param name="order"></param>
        private int SaveOriginal(IDataBase db, RaldalinConfig cfg, InterFace.RaldalinOriginalOrderDal dal, OrderIndexResult item, bool isUpdateBillDate)
        {
            int shopId = cfg.shopID;

            // finalFee and dlyFee fall back to zero through ToDecimalIfNull; createTime and
            // modifyTime must parse as dates, or DateTime.Parse throws before any database call.
            var model = new RaldalinNewOrder()
            {
                createTime = DateTime.Parse(item.createTime),
                updateTime = DateTime.Parse(item.modifyTime),
                OriginalInfo = item.GetJsonByObj(),
                finalFee = item.finalFee.ToDecimalIfNull(decimal.Zero),
                dlyFee = item.dlyFee.ToDecimalIfNull(decimal.Zero),
                shopID = shopId,
                orderID = item.orderID,
                storageID = item.StorageId,
                OrderState = item.tradeStatus,
                userCode = item.userCode,
                userName = item.userName,
            };
            // The version is the 32-character MD5 of the serialized order, so any change in the
            // JSON text counts as a change.
            model.dataVersion = EncryptHelper.MD5By32(model.OriginalInfo);
            var orderModel = dal.Exists(db, item.orderID, shopId);

            // A returned record with an empty orderID is treated as not found and leads to an
            // insert.
            if (orderModel != null && !string.IsNullOrEmpty(orderModel.orderID))
            {
                //订单数据没发生变化
                if (model.dataVersion == EncryptHelper.MD5By32(orderModel.OriginalInfo)) { return 3; }
                bool result = dal.Update(db, model, isUpdateBillDate);
                if (UpdateOriginalEvent != null)
                {
                    UpdateOriginalEvent(db, cfg, item, model, orderModel);
                }
                // 0 if the update failed, 2 otherwise; the event has already fired in both cases.
                return (result == false ? 0 : 2);
            }
            else
            {
                bool result = dal.Add(db, model);
                // 0 if the insert failed, 1 otherwise.
                return (result == false ? 0 : 1);
            }
        }
    }
}

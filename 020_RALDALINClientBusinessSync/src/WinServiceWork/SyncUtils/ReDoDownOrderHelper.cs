/*
 * Undoes downloaded online orders so they can be fetched again. For each child order under a
 * parent order id, it deletes the ERP order, the order relation rows and any purchase bill
 * generated from the order, then writes an operation log. All child orders share one database
 * transaction, committed only if every one succeeds. An empty string means success or nothing to
 * do; otherwise the text describes the first failure.
 */
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils
{
    public class ReDoDownOrderHelper
    {
        public string ReDoByParenOrderId(IDataBase db,RaldalinConfig cfg, string parenOrderId)
        {
            RaldalinOrderDal dal = new RaldalinOrderDal();
            //1、根据parenOrderId获取线上订单号
            List<RaldalinNewOrder> itemlist = dal.GetListByparentOrderId(db, cfg.shopID, parenOrderId);

            // A null or empty list returns the same empty string as success, and no transaction is
            // opened.
            if (itemlist == null) 
            {
                return "";
            }
            if (itemlist.Count() <= 0)
            {
                return "";
            }

            // Every item's deletions share this transaction; the first non-empty message or
            // exception rolls back all earlier items and stops the loop.
            db.BeginTransaction();
            //2、根据订单号清楚相关数据：
            foreach (var item in itemlist) 
            {
                try
                {
                    string errormsg = ReDoOrderId(db, cfg, item);
                    if (!string.IsNullOrEmpty(errormsg))
                    {
                        db.RollbackTransaction();
                        return errormsg;
                    }
                }
                catch (Exception ex)
                {
                    db.RollbackTransaction();
                    return "重新下载订单异常，异常信息：" + ex.Message;
                }
            }

            db.CommitTransaction();
            return "";
        }
        /// <summary>
        /// Opens no transaction itself. A failed ERP delete returns before relations or purchase
        /// bills are touched, and later failures rely on the caller's rollback.
        /// </summary>
        public string ReDoOrderId(IDataBase db, RaldalinConfig cfg, RaldalinNewOrder itemRetions)
        {
            string orderId = itemRetions.orderID;
            RaldalinOrderDal dal = new RaldalinOrderDal();
            RaldalinOperationLogDal qdal = new RaldalinOperationLogDal();
            SyncCancelOrder cancel = new SyncCancelOrder(cfg);
            //2.1:删除ERP订单
            //2.2.1:删除对应ERP采购单
            //2.2.5:删除QCT_Relations_Order_Ids关联表对应关系

            //2.1:删除ERP订单
            OrderIndexResult order = new OrderIndexResult() 
            { 
                orderID=orderId
            };
            //订单不是草稿状态 无法通过删除
            if (!cancel.deleteErpOrder(db, cfg, order))
            {
                return "订单" + orderId + " 在ERP删除失败，请确定是否草稿状态!";
            }

            //2.1、删除订单同时删除了发货单

            //2.2.5:删除QCT_Relations_Order_Ids关联表对应关系
            dal.DeleteRelations(db, cfg.shopID, orderId);

            //2.2.1:删除对应ERP采购单
            if (!deleteBuyBill(db, cfg, itemRetions.ErpBuyBillNo))
            {
                return "采购单" + itemRetions.ErpBuyBillNo + " 在ERP删除失败，请确定是否草稿状态!";
            }

            //2.3:删除线上baby_new_order表记录 => 添加日志
            //E9此处未删除 线下更新时 会自动删除旧订单 主要解决删除后 线上订单无解决方法
            RaldalinOperationLog log = new RaldalinOperationLog();
            // The log is keyed by order id under module "order"; if it cannot be written, the
            // whole item fails.
            log.keyword = orderId;
            log.module = "order";
            log.OperationInfo = "删除下载订单 " + orderId;
            log.shopId = cfg.shopID;
            log.IP = this.GetIP;
            if (!qdal.AddLog(db, log))
            {
                return "写入删除日志失败";
            }

            return "";
        }

        /// <summary>
        /// 删除根据线上销售订单生成的采购单
        /// </summary>
        /// <param name="erpBuyBillNo"></param>
        /// <returns></returns>
        private bool deleteBuyBill(IDataBase db, RaldalinConfig cfg, string erpBuyBillNo)
        {
            // An empty bill number counts as success, so orders without a generated purchase bill
            // pass this step.
            if (string.IsNullOrEmpty(erpBuyBillNo)) { return true; }
            // The purchase data access is chosen per shop by SyncFactory from the shop id string.
            var buydal = SyncFactory.GetBuy(cfg.shopID.ToString());
            if (!buydal.DeleteBuyByErpBillNo(db, erpBuyBillNo))
            {
                return false;
            }
            buydal.DeleteBuyByErpBillNo(db, erpBuyBillNo);

            //添加日志
            RaldalinOperationLog log = new RaldalinOperationLog();
            log.keyword = erpBuyBillNo;
            log.module = "buy";
            log.OperationInfo = "删除根据线上销售订单生成的采购单 " + erpBuyBillNo;
            log.shopId = cfg.shopID;
            log.IP = this.GetIP;
            var dal = new RaldalinOperationLogDal();
            return dal.AddLog(db, log);
        }
        public string GetIP
        {
            get
            {
                try
                {
                    return WebHelper.ClientIP;
                }
                catch
                {
                    return "0.0.0.0";
                }
            }
        }
    }
}

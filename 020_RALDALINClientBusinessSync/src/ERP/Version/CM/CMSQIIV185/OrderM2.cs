/*
 * Imports an order into the ERP much like the CMSQIIV185 Order import, but without a caller-chosen
 * bill number: addOrderIndex and addRelation are called without one, and the success log gets an
 * empty number. Settings and customer lookups run first. One transaction then wraps the header,
 * detail, fee and relation inserts, and every failure branch rolls back before logging. It returns
 * "1" on success, "" when the bill already exists and "0" otherwise.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV185
{
    /// <summary>
    /// Only AddErpOrder is overridden; addOrderIndex, the detail and fee inserts, ExistsBill and
    /// billtype are inherited.
    /// </summary>
    public class OrderM2 : CMSQIIV180.OrderM2
    {
        /// <summary>
        /// 导入ERP订单
        /// </summary>
        public override string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            RALDALINOrderLogDal olDal = new RALDALINOrderLogDal();
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                var erpBase = SyncFactory.GetConfig(cfg.shopID.ToString());
                RaldalinConfigErp erpcfg = erpBase.GetErpType(db, cfg);
                // With no settings, the result is "" when a bill with the default number exists,
                // otherwise a logged configuration error and "0".
                if (erpcfg == null)
                {
                    //已经存在此单
                    string erpNumber = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                    var exitsDt = ExistsBill(db, erpNumber, billtype);
                    if (exitsDt != null && exitsDt.Rows.Count > 0)
                    {
                        return "";
                    }

                    olDal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return "0";
                }
                var Customer = SyncFactory.GetCustomer(cfg.shopID.ToString());
                BtypeInfo Fx = Customer.GetErpBtypeByEcShopUserId(db, cfg, order);
                if (Fx != null)
                {
                    erpcfg.BTypeId = Fx.BtypeID;
                    erpcfg.BTypeId2 = Fx.BtypeID2;
                }
                erpcfg = OrderImportUtil.GetOrderErpCfg(db, erpcfg, Fx, cfg, order);
                db.BeginTransaction();
                // Without a number argument, the bill number is left to the addOrderIndex overload
                // that runs here.
                var Index = addOrderIndex(db, cfg, erpcfg, order);
                // -1 means the bill number already exists; it is returned as "" with no log entry.
                if (Index == -1)
                {
                    db.RollbackTransaction();
                    //已经存在此单
                    return "";
                }
                if (Index < 1)
                {
                    db.RollbackTransaction();
                    olDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }
                else
                {

                    //商品详情
                    string msgx = addOrderDetail(db, cfg, erpcfg, Index, order.orderItems,
                        order.createTime.ToDateTimeIfNull());
                    if (!string.IsNullOrEmpty(msgx))

                    {
                        db.RollbackTransaction();
                        olDal.addLog(cfg.shopID, JobbatchId, order, msgx, 2, "0");
                        return "0";
                    }
                    msgx = addOrderDetailDlyFee(db, cfg, erpcfg, Index, order, order.createTime.ToDateTimeIfNull());
                    if (!string.IsNullOrEmpty(msgx))

                    {
                        db.RollbackTransaction();
                        olDal.addLog(cfg.shopID, JobbatchId, order, msgx, 2, "0");
                        return "0";
                    }
                    else
                    {
                        if (!new RaldalinOrderDal().addRelation(db, cfg, order))
                        {
                            db.RollbackTransaction();
                            olDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0");
                            return "0";
                        }
                        // The success log gets an empty bill number and is passed db, so it is
                        // written before the commit.
                        olDal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", 1, "",db);
                        db.CommitTransaction();
                        return "1";
                    }
                }
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                olDal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0");
            }
            return "0";
        }



    }
}

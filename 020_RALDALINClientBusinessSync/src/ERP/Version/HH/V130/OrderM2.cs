/*
 * Imports one online order into the ERP voucher tables as a single database transaction, and lists
 * orders waiting on a stop-shipment sync. AddErpOrder resolves the ERP settings and customer and
 * opens the transaction. It then writes, in this order, the order index, the item details in
 * batches, fees, the down-payment row, the delivery fee and the order relation. The first failure
 * rolls back, logs, and returns "0". A committed import returns "1", while "" means a matching
 * bill already existed or the index step returned -1. addOrderPayInfo shares the db parameter list
 * and clears it after its stored procedure call.
 */
using System;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.Extension;
using System.Linq;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V130
{
    public class OrderM2 : V129.OrderM2
    {

        /// <summary>
        /// Reuses the db object carried on cfg when the caller set one, so the import runs on the
        /// caller's db. Otherwise it gets one from DataBaseHelper by shop ID.
        /// </summary>
        protected virtual IDataBase getCurrentDB(RaldalinConfig cfg)
        {
            if (cfg.currentDB != null)
            {
                return (IDataBase)cfg.currentDB;
            }
            return DataBaseHelper.GetDB(cfg.shopID.ToString());
        }
        

        public override string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            RALDALIN.RALDALINOrderLogDal raldalinLogDal = new RALDALIN.RALDALINOrderLogDal();
            IDataBase db = getCurrentDB(cfg);
            try
            {
                // Settings and customer lookups run before BeginTransaction, so they are outside
                // the import transaction.
                RaldalinConfigErp erpctg = ERP.Version.SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                // Without ERP settings, the order still counts as done if a type 8 bill with its
                // computed ERP number exists: the method returns "" with no log. Otherwise it logs
                // status 2 and returns "0".
                if (erpctg == null)
                {
                    //订单编号
                    string erpNumber = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                    //检查订单是否存在
                    DataTable orderdata = ExistsBill(db, erpNumber, "8");
                    if (orderdata != null && orderdata.Rows.Count > 0)
                    {

                        return "";
                    }
                    raldalinLogDal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0", db);
                    return "0";
                }
                var btypeInfo = ERP.Version.SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg, order);
                //客户信息(主表)
                string btypeID = (btypeInfo == null || string.IsNullOrEmpty(btypeInfo.BtypeID)) ? erpctg.BTypeId : btypeInfo.BtypeID;
                // With no matched customer, the configured default customer stays. The chosen ID
                // is written back before GetOrderErpCfg so that the later steps see it.
                erpctg.BTypeId = btypeID;
                //获取订单中各项的取值
                erpctg = OrderImportUtil.GetOrderErpCfg(db, erpctg, btypeInfo, cfg, order);
                // Everything from here to CommitTransaction is one unit, and every failure path
                // below rolls back before logging.
                db.BeginTransaction();
                string period = GetPeriod(db);
                //订单索引信息(主表)
                var indexId = addOrderIndex(db, cfg, erpctg, order, period, "");
                // -1 rolls back silently and returns "". Zero or any other value below 1 logs a
                // failure and returns "0".
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    raldalinLogDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0", db);
                    return "0";
                }
                // This check runs after the index insert, so the rollback also removes the index
                // row. addOrderPayInfo relies on there being at least one item.
                if (order.orderItems == null || !order.orderItems.Any())
                {
                    db.RollbackTransaction();
                    raldalinLogDal.addLog(cfg.shopID, JobbatchId, order, "订单明细不能为空", 2, "0", db);
                    return "0";
                }

                //订单明细
                string error_detail = null;
                // Orders with more than 50 items are written in pages of 50, and each call gets
                // the page's starting offset. For 120 items the calls cover items 0 to 49, 50 to
                // 99 and 100 to 119 with offsets 0, 50 and 100. The loop ends after the third call
                // because 150 is not below 120. The first page that returns an error stops the
                // loop. Exactly 50 items go through the single call.
                if (order.orderItems.Count > 50)
                {
                    int j = order.orderItems.Count;
                    int i = 1;
                    int pagesize = 50;
                    do
                    {
                        var orderDetailList = order.orderItems.Skip((i - 1) * pagesize).Take(pagesize)?.ToList();
                        if (orderDetailList == null || !orderDetailList.Any())
                            break;
                        //订单明细表
                        error_detail = addOrderDetail(db, cfg, erpctg, indexId, period, orderDetailList, order.createTime.ToDateTimeIfNull(), (i - 1) * pagesize);
                        if (!string.IsNullOrWhiteSpace(error_detail))
                        {
                            break;
                        }
                        i++;
                    } while ((i - 1) * pagesize < j);
                }
                else
                {
                    error_detail = addOrderDetail(db, cfg, erpctg, indexId, period, order.orderItems, order.createTime.ToDateTimeIfNull(), 0);
                }
                // error_detail holds the message of whichever batch failed, and that message is
                // logged with status 2.
                if (!string.IsNullOrEmpty(error_detail))
                {
                    db.RollbackTransaction();
                    raldalinLogDal.addLog(cfg.shopID, JobbatchId, order, error_detail, 2, "0", db);
                    return "0";
                }
                //订单收款费用
                var orderfeeResult = addOrderFee(db, cfg, erpctg, indexId, order);
                if (!string.IsNullOrEmpty(orderfeeResult))
                {
                    db.RollbackTransaction();
                    raldalinLogDal.addLog(cfg.shopID, JobbatchId, order, orderfeeResult, 2, "0", db);
                    return "0";
                }
                // Returns null when the order needs no down-payment row, so the import continues.
                var downPayResult = addOrderPayInfo(db, cfg, erpctg, indexId, order);
                if (!string.IsNullOrEmpty(downPayResult))
                {
                    db.RollbackTransaction();
                    raldalinLogDal.addLog(cfg.shopID, JobbatchId, order, downPayResult, 2, "0", db);
                    return "0";
                }
                //订单物流费用
                error_detail = addOrderDetailDlyFee(db, cfg, erpctg, indexId, period, order, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(error_detail))
                {
                    db.RollbackTransaction();
                    raldalinLogDal.addLog(cfg.shopID, JobbatchId, order, error_detail, 2, "0", db);
                    return "0";
                }
                //创建商城订单和erp订单的对应关系
                RaldalinOrderDal orderDal = new RaldalinOrderDal();
                // The relation row is written inside the transaction, so it persists only if the
                // commit below runs.
                if (!orderDal.addRelation(db, cfg, order))
                {
                    db.RollbackTransaction();
                    raldalinLogDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0", db);
                    return "0";
                }
                //记录成功日志
                raldalinLogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", 1, "", db);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // Exceptions log status 3 with a null db, unlike the status 2 failures above, and
                // then fall through to return "0".
                db.RollbackTransaction();
                raldalinLogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0", null);
            }
            finally
            {
                // DestroyTransaction is called on every path, including each early return and the
                // successful commit.
                db.DestroyTransaction();
            }
            return "0";
        }

        /// <summary>
        /// 导入订单收款金额
        /// </summary>
        public virtual string addOrderPayInfo(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult order)
        {
            // Returns null, which AddErpOrder treats as success, when the business settings do not
            // call for a down-payment row.
            if (!ABillImportUtil.ValidateIsDownPayByBiz(cfg, order))
            {
                return null;
            }
            //根据线上下单方式名称初始化erp收款类型
            HHABillHelper.InitAtypeIdByEcName(db, cfg, erpcfg, order.payName);
            //订单使用部门
            string deptId = string.IsNullOrEmpty(erpcfg.DTypeId) ? "" : erpcfg.DTypeId;
            //插入订单使用表信息
            db.AddInParam("vchcode", indexId);
            // These names must match the parameters of detailSql, which this class inherits. The
            // row is voucher type 8 with usedtype 2, carries finalFee as its total, and has zeros
            // for quantity, price and tax.
            db.AddInParam("atypeid", erpcfg.AtypeId);
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("PtypeId", "");
            db.AddInParam("Qty", 0);
            db.AddInParam("discount", 0);
            db.AddInParam("DiscountPrice", 0);
            db.AddInParam("CostTotal", 0);
            db.AddInParam("CostPrice", 0);
            db.AddInParam("Blockno", "");
            db.AddInParam("goodsno", 0);
            db.AddInParam("Price", 0);
            db.AddInParam("total", order.finalFee);
            db.AddInParam("Prodate", "");
            db.AddInParam("DeptID", deptId);
            db.AddInParam("TaxPrice", 0);
            db.AddInParam("TaxTotal", 0);
            db.AddInParam("Tax_total", 0);
            db.AddInParam("tax", 0);//税率
            db.AddInParam("Comment", "");
            // createTime is formatted as yyyy-MM-dd, with new DateTime() passed as the fallback
            // for a missing value.
            db.AddInParam("date", order.createTime.ToDateTimeIfNull(new DateTime()).ToString("yyyy-MM-dd"));
            //到货日期
            db.AddInParam("jhdate", "");
            //用途
            db.AddInParam("usedtype", 2);
            db.AddInParam("period", 0);
            db.AddInParam("discounttotal", 0);
            //主辅计量
            db.AddInParam("dAssQty", 0);
            db.AddInParam("dAssPrice", 0);
            db.AddInParam("dAssDiscountPrice", 0);
            db.AddInParam("dAssTaxPrice", 0);
            db.AddInParam("dUnitRate", 1);
            db.AddInParam("vchtype", "8");
            //计价方式
            db.AddInParam("nCostMode", 0);
            db.AddInParam("unit", 0);
            db.AddInParam("nPstatus", 0);
            db.AddInParam("nYearPeriod", 0);
            db.AddInParam("SideQty", 0);
            //框
            db.AddInParam("pgholqty", 0);
            db.AddInParam("dpgholInqty", 0);
            //外币
            db.AddInParam("fcrate", 1);
            db.AddInParam("fctotal", 0);
            db.AddInParam("fctypeid", "");
            //商城订单的订单号
            db.AddInParam("goodsorderID", 0);
            //商品有效期
            db.AddInParam("UsefulEndDate", "");
            db.AddInParam("GoodsBatchID", "");
            //商品条码
            db.AddInParam("UBarCode", "");
            // A failed insert returns the error at once, before the RedWord update and the
            // procedure call.
            if (!db.ExecSQL(detailSql))
                return "导入订单收款金额出错";
            //更新副表样式状态给助手提供  2316才有的
            db.ExecSQL(" UPDATE dlyndxorder SET RedWord = 'T' WHERE vchcode =" + indexId);
            //存储过程2309新增参数
            var productN = ERP.Version.SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, new List<OrderDetailResult>() { order.orderItems.LastOrDefault() });
            // Only the last order item is looked up, and the first returned ptypeid is used, or ""
            // when none matches. AddErpOrder has already rejected empty item lists.
            string ptypeid = productN.ptype == null || productN.ptype.Rows.Count == 0 ? "" : productN.ptype.Rows[0]["ptypeid"].ToString();

            // The procedure parameters are added after the insert. The in-out strings are 100
            // characters long and are seeded with the configured BTypeId and ETypeId and the
            // ptypeid found above.
            db.AddInParam("oldVchcode", 0);
            db.AddInParam("newvchcode", indexId);
            db.AddInParam("nhightauditstatus", 0);
            db.AddInOutParam("szBTypeID", DbType.String, 100, erpcfg.BTypeId);
            db.AddInOutParam("szKTypeID", DbType.String, 100, "");
            db.AddInOutParam("szETypeID", DbType.String, 100, erpcfg.ETypeId);
            db.AddInOutParam("SzPtypeid", DbType.String, 100, ptypeid);
            db.AddInOutParam("szATypeID", DbType.String, 100, "");
            db.AddInOutParam("SzKWtypeid", DbType.String, 100, "");
            db.AddInOutParam("SzSLtypeid", DbType.String, 100, "");
            db.AddInOutParam("RetMsg", DbType.String, 100, "");
            // A failed procedure call, or a message the procedure leaves in RetMsg, is reported as
            // an error so the order is rolled back.
            db.AddReturnParam();
            bool done = db.ExecProc("Z_createOrderDly");
            // RetMsg is read before ClearParam, and ClearParam runs whether or not the call
            // succeeded.
            string retMsg = db.GetOutParamValue<string>("RetMsg");
            db.ClearParam();
            if (!done)
                return "导入订单收款金额出错";
            // A null RetMsg becomes "", which AddErpOrder treats as success. Any text is returned
            // as the error.
            return retMsg ?? "";
        }


        /// <summary>
        /// 获取停发货订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>

#region [停发货订单]
        public override PageResult<List<RaldalinNewOrder>> GetUnSyncOrderStopList(IDataBase db, QueryOrderParam param)
        {
            // Selects this shop's order IDs whose ERP order, a type 8 voucher matched on
            // erpOrderNo, has UserOver 8, and that are not synced, not cancelled and still have
            // SyncOrderStopOutStorage at 0. The {"8"} interpolation inserts an unquoted 8.
            string subQtypeSql = $@"select a.orderID
                            from RaldalinNewOrder a
                            inner join DlyNdxorder b on a.erpOrderNo=b.Number and b.VchType={"8"}
                            where a.shopID={param.ShopId} and b.UserOver=8 and a.issync!=1 and a.isCancel=0 and a.SyncOrderStopOutStorage=0 ";
            db.AddSelect($"({subQtypeSql}) y", "y.orderID");
            db.PageSize = param.PageSize;
            // Rows are paged on orderID and mapped directly to RaldalinNewOrder, with the row and
            // page counts returned.
            var orderList = db.GetResultToList<RaldalinNewOrder>(param.PageIndex, out int totalRecord, out int totalPages);
            return new PageResult<List<RaldalinNewOrder>>()
            {
                data = orderList,
                pageCount = totalPages,
                pageSize = param.PageSize,
                rowCount = totalRecord
            };
        }
#endregion

    }
}

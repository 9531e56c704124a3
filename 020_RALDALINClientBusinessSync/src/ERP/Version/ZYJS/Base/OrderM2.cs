/*
 * Turns shop orders into draft ERP order bills of type 14 and supports the later sync steps.
 * ImportOrder runs AddErpOrder once per order under MutexHelper, keyed by order ID. AddErpOrder
 * resolves the ERP and customer settings, then opens a transaction and inserts, in this order, the
 * bill index, the item lines, an optional freight line and the shop-to-ERP relation; any failure
 * rolls the whole bill back. All SQL parameters are collected on the shared IDataBase object, so
 * each stored-procedure call clears them afterwards. Other methods delete draft bills, list orders
 * whose derived sales bills (type 10) have no callback yet, build callback detail data and
 * re-import an order from a log entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using RALDALIN.SDK;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base
{
    /// <summary>
    /// Most steps are virtual, so a subclass can replace one step, such as the index or detail
    /// insert, and keep the rest of the import flow.
    /// </summary>
    public class OrderM2 : Interface.IOrderM2
    {
        /// <summary>
        /// Bill type for the order index rows this class writes and queries. The sales bills it
        /// checks use type 10, which is written directly into the SQL.
        /// </summary>
        public const string Billtype = "14";
        /// <summary>
        /// Table tag passed to both draft stored procedures, Ts_b_InsertBillIndexDraft and
        /// Ts_b_InsertBillDetailDraft.
        /// </summary>
        public const int nTableTag = 4;

        /// <summary>
        /// Returns true when there is nothing to delete: no uncancelled relation row for this shop
        /// and order whose index is still in state 2 or has no index row. It returns false only
        /// when the delete statement itself fails.
        /// </summary>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            string strsql = @"select a.orderID,a.erpOrderNo,a.issync,b.billstates,b.billid
                            from RaldalinNewOrder a
                            left join orderidx b on a.erpOrderNo = b.billnumber
                            where a.isCancel = 0  and (b.billstates=2 or b.billstates is null) and a.shopId = @shopId and a.orderID=@orderID";
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("orderID", order.orderID);
            db.AddInWhere("b.billtype", Billtype);
            DataRow dr = db.GetDataRow(strsql);
            if (dr == null)
            {
                return true;
            }
            // A row found only through the left join has a null billstates. In that case the
            // delete is skipped and the method still reports success.
            if (dr["billstates"].ToBoolean())
            {
                // OrderBill rows are deleted first because their subquery looks up the bill ID
                // through orderidx. If the index row went first, the subquery would find nothing
                // and the detail rows would be left behind.
                strsql = @"delete from OrderBill where bill_id in (select billid from orderidx where billid=@billid and (billstates=2 or billstates is null) and billtype=@billtype);
                        delete from orderidx where billid=@billid and billtype=@billtype";

                db.AddInParam("billid", dr["billid"].ToString());
                db.AddInParam("billtype", Billtype);
                bool b = db.ExecSQL(strsql);
                if (!b)
                    return b;
            }
            return true;
        }

        /// <summary>
        /// Builds the data for the ERP-to-shop callback. It does so by finding the lines of the
        /// sales bills (type 10, state 0) that were derived from the order bill numbered erpOrder
        /// and have no RaldalinOrderM2CallBack row yet. Only products mapped to SKUs whose shop
        /// items still have erpQty less than qty are taken.
        /// </summary>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            string strSql = @"select 
                            a.p_id as PtypeId,
                            a.quantity as Qty,
                            a.p_id as Pid,
                            q.EcShopSkuID,
                            0 AS IsGift,
                            q.OwnerID,
                            0 as itemID,
                            bill.billnumber as ErpOrderId
                        from salemanagebill a
                        left JOIN Billidx bill on  a.bill_id=bill.billid and bill.billtype=10
                        left join Products b on  a.p_id=b.product_id
                        left join RaldalinProductRelations q on b.product_id=q.ErpProductID  and q.shopID=@shopID
                        where  b.product_id=q.ErpProductID  
                        and  q.EcShopSkuID  in(select  goodsID  from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID)
                        and  a.bill_id in(
                            select a1.bill_id
                            from salemanagebill  a1
                            inner JOIN Billidx b1 on  a1.bill_id=b1.billid and b1.billtype=10
                            inner JOIN OrderBill o2 on  o2.smb_id=a1.order_id
                            inner join orderidx o1 on o1.billid=o2.bill_id and o1.billtype=14
                            where b1.billtype=10 and b1.billstates=0
                            and Not EXISTS(select id from RaldalinOrderM2CallBack where erpOrderNo=b1.billnumber)
                            and o1.billnumber=@erpBillcode
                        );";

            // Both statements run in one batch. Tables[0] holds the ERP sales lines and Tables[1]
            // holds the shop order items that are still unfilled, ordered by itemID and goodsType.
            strSql += " select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";

            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);

            DataSet ds = db.GetDataSet(strSql);

            OrderCallBackParam param = new OrderCallBackParam()
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]
            };

            // The ERP table is copied before OrderCallBackUtil.GetOrderItems gets the parameter.
            // The copy is put back as ErpDt afterwards, so callers receive the rows as the query
            // returned them, whatever the helper does to the table it was given.
            DataTable dt1 = ds.Tables[0].Copy();
            param.ecdt = OrderCallBackUtil.GetOrderItems(param);
            param.ErpDt = dt1;
            return param;
        }

        /// <summary>
        /// Lists orders for the shop that are not cancelled, have issync 0 or 2, and have a bill-14
        /// index with at least one linked type-10 sales bill in state 0 that has no callback row
        /// for this shop. storageID comes from the index's sout_id; the waybill and phone columns
        /// are returned empty.
        /// </summary>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {

            // The values are placed into the SQL with string.Format. They are only the Billtype
            // constant and the integer shopId.
            string strSql = string.Format(@"select a.orderID,a.erpOrderNo,a.issync,'' as erpWaybillcode,'' as erpTEL,b.sout_id as storageID
                            from  RaldalinNewOrder a 
                            inner join orderidx b on a.erpOrderNo=b.billnumber and b.BillType={0}
                            where (a.issync=0 or a.issync=2) and a.isCancel=0
                            AND a.shopId='{1}'
                            AND EXISTS(select a1.bill_id
                                from salemanagebill  a1
                                inner JOIN Billidx b1 on  a1.bill_id=b1.billid and b1.BillType=10 and b1.billstates=0
                                inner join OrderBill d1 on a1.order_id=d1.smb_id
                                left join RaldalinOrderM2CallBack c1 on c1.erpOrderNo=b1.billnumber and c1.ShopId='{2}'
                                where d1.bill_id=b.billid and c1.ID is null
                            )", Billtype, shopId, shopId);

            return db.GetEntityList<RaldalinNewOrder>(strSql);

        }

        #region 推单

        /// <summary>
        /// Each order gets its own cloned config, and the event fires for that order with that
        /// clone. An empty or null list returns all-zero counts.
        /// </summary>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            ImportOrderResult result = new ImportOrderResult()
            {
                successCount = 0,
                failCount = 0
            };

            if (orders == null || orders.Count == 0) return result;

            for (int i = 0, j = orders.Count; i < j; i++)
            {
                RaldalinConfig cfg1 = (RaldalinConfig)cfg.Clone();
                
                MutexHelperAction execMethod = AddErpOrder;
                // AddErpOrder returns "1" when it imported the order, "" when the bill already
                // exists, and "0" otherwise. Any value other than "1" or "" is counted as a
                // failure.
                string sr = MutexHelper.GetMutexExec(orders[i].orderID, execMethod, cfg1, JobbatchId, orders[i]);
                switch (sr)
                {
                    case "1":
                        result.successCount++;
                        break;
                    case "":
                        result.existCount++;
                        break;
                    default:
                        result.failCount++;
                        break;
                }
                // An order that already exists is reported to callEvent as a success, in the same
                // way as a new import.
                bool issuccess = (sr == "1" || sr == "");

                callEvent(cfg1, orders[i], issuccess);
            }

            return result;
        }

        /// <summary>
        /// Passes an empty ERP number, so both the index and the relation generate their number
        /// from the order ID.
        /// </summary>
        public virtual string AddErpOrder(RaldalinConfig cfg, int jobbatchId, OrderIndexResult order)
        {
            return AddErpOrder(cfg, jobbatchId, order, "");
        }

        /// <summary>
        /// Returns "1" on commit, "" when the bill number already exists in orderidx (no log is
        /// written), and "0" with an order log entry on any other failure or exception.
        /// </summary>
        public virtual string AddErpOrder(RaldalinConfig cfg, int jobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            var orderlog = new RALDALINOrderLogDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                // The settings lookups run before the transaction starts, so a configuration
                // failure leaves no open transaction to roll back.
                var erpCfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpCfg == null)
                {
                    orderlog.addLog(cfg.shopID, jobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return "0";
                }

                // A customer mapped from the shop user replaces the default customer IDs in the
                // ERP config. OrderImportUtil.GetOrderErpCfg then gets a final chance to adjust
                // it.
                BtypeInfo btype = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg, order);
                if (btype != null && !string.IsNullOrEmpty(btype.BtypeID))
                {
                    erpCfg.BTypeId = btype.BtypeID;
                    erpCfg.BTypeId2 = btype.BtypeID2;
                }
                erpCfg = OrderImportUtil.GetOrderErpCfg(db, erpCfg, btype, cfg, order);
                // The time of day is dropped, and only the date with 00:00:00.000 is kept. That
                // value becomes the bill date for the index.
                order.createTime = order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd 00:00:00.000");
                db.BeginTransaction();
                //插入订单索引
                int indexId = AddOrderIndex(db, cfg, order, erpCfg, ErpOrderNo);
                // -1 comes only from the duplicate check in AddOrderIndex. Returning "" makes
                // ImportOrder count the order as existing rather than failed.
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    orderlog.addLog(cfg.shopID, jobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }

                // A missing product mapping or a failed line insert returns a message. Rolling
                // back then also removes the index row and any lines inserted earlier.
                string itemResult = AddOrderDetail(db, cfg, erpCfg, indexId, order.orderItems, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(itemResult))
                {
                    db.RollbackTransaction();
                    orderlog.addLog(cfg.shopID, jobbatchId, order, itemResult, 2, "0");
                    return "0";
                }

                itemResult = AddOrderDetailDlyFee(db, cfg, erpCfg, indexId, order, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(itemResult))
                {
                    db.RollbackTransaction();
                    orderlog.addLog(cfg.shopID, jobbatchId, order, itemResult, 2, "0");
                    return "0";
                }


                bool hasErpOrderNo = false;
                if (!string.IsNullOrWhiteSpace(ErpOrderNo))
                {
                    hasErpOrderNo = true;
                }
                else
                {
                    // When no number was supplied, this is the same BillNumberHelper call
                    // AddOrderIndex used with the same order ID, so the relation points at the
                    // bill just created.
                    ErpOrderNo = BillNumberHelper.GetErpNumber(order.orderID);
                }

                RaldalinOrderDal orderDal = new RaldalinOrderDal();
                // The relation is written inside the same transaction, so a bill is never
                // committed without its shop-order link.
                bool isadd = orderDal.addRelation(db, cfg, order, ErpOrderNo, hasErpOrderNo, 0, "-", 0);
                if (isadd == false)
                {
                    db.RollbackTransaction();
                    orderlog.addLog(cfg.shopID, jobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }
                else
                {
                    // The success log gets the db object and is written before the commit.
                    orderlog.addLog(cfg.shopID, jobbatchId, order, "导入订单成功", 1, ErpOrderNo, db);
                    db.CommitTransaction();
                    return "1";
                }
            }
            catch (Exception ex)
            {
                // Any exception from the lookups or the inserts rolls back and is logged with
                // level 3 and the exception message.
                db.RollbackTransaction();
                orderlog.addLog(cfg.shopID, jobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0");
                return "0";
            }
            finally
            {
                // Runs on every return path, including the early "0" returns before
                // BeginTransaction.
                db.DestroyTransaction();
            }
        }

        /// <summary>
        /// 插入订单索引
        /// </summary>
        protected virtual int AddOrderIndex(IDataBase db, RaldalinConfig cfg, OrderIndexResult order, RaldalinConfigErp raldalinConfigErp, string ErpOrderNo = "")
        {
            // Creates the draft order index through a stored procedure. It returns the new bill
            // ID, -1 if the number is already used, or a value below 1 if the procedure fails.
            string voucherno = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                voucherno = BillNumberHelper.GetErpNumber(order.orderID);
            }
            //检查订单是否存在
            DataTable dt = ExistsBillIndex(db, voucherno, Billtype);
            // The lookup matches either billnumber or note1. note1 is also set to the voucher
            // number below, so both columns guard against importing the same order twice.
            if (dt != null && dt.Rows.Count != 0)
            {
                return -1;
            }
            string strSql = "Ts_b_InsertBillIndexDraft";

            // The customer's Brec is used when BtypeInfo is present; otherwise the configured
            // BTypeId is used. That customer's price mode and receivable total feed PriceMode and
            // ArApTotal.
            string BtypeId = raldalinConfigErp.BtypeInfo?.Brec.ToString() ?? raldalinConfigErp.BTypeId;
            BtypeInfo btypeinfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetBtypeInfoByBrec(db, BtypeId);
            string comment = OrderImportUtil.GetCommentStr(order, cfg, 100);
            decimal ysMoney = 0;
            // ysMoney and jsye stay 0 for an order with no items.
            if (order.orderItems != null && order.orderItems.Count > 0)
            {
                ysMoney = GetPtypeMoney(db, cfg.shopID, order);
            }


            // The procedure writes the new bill ID into nRET.
            db.AddOutParam("nRET", DbType.Int32, 1000);
            db.AddInParam("nVchCode", 0);
            db.AddInParam("nTableTag", nTableTag);

            db.AddInParam("billid", 0);
            db.AddInParam("billdate", order.createTime);
            db.AddInParam("billnumber", voucherno);
            db.AddInParam("billtype", Billtype);
            db.AddInParam("a_id", 0);
            db.AddInParam("c_id", BtypeId);
            db.AddInParam("e_id", raldalinConfigErp.ETypeId);
            db.AddInParam("sout_id", raldalinConfigErp.KTypeId);
            db.AddInParam("sin_id", raldalinConfigErp.KTypeId);
            db.AddInParam("auditman", 0);
            if (!string.IsNullOrEmpty(raldalinConfigErp.EtypeId2))
                db.AddInParam("inputman", raldalinConfigErp.EtypeId2);
            else
                db.AddInParam("inputman", raldalinConfigErp.ETypeId);
            db.AddInParam("ysmoney", ysMoney);
            db.AddInParam("ssmoney", 0);

            db.AddInParam("quantity", order.itemsQty);
            db.AddInParam("taxrate", 0);
            // State 2 marks the bill as a draft. delErpOrder only deletes index rows in this state
            // or with no index row at all.
            db.AddInParam("billstates", 2);
            db.AddInParam("order_id", 0);

            db.AddInParam("department_id", raldalinConfigErp.DTypeId);
            db.AddInParam("posid", "");
            db.AddInParam("region_id", "");
            db.AddInParam("auditdate", "1899-12-30 00:00:00");
            db.AddInParam("skdate", "1899-12-30 00:00:00");
            db.AddInParam("jsye", ysMoney);
            db.AddInParam("jsflag", "");
            db.AddInParam("note", comment);
            db.AddInParam("summary", "");
            db.AddInParam("invoice", 0);
            db.AddInParam("invoiceNO", "");
            db.AddInParam("invoiceTotal", 0);
            db.AddInParam("businesstype", 0);
            db.AddInParam("m_id", 0);
            db.AddInParam("note1", voucherno);
            db.AddInParam("note2", "");
            db.AddInParam("note3", "");
            db.AddInParam("OldHisBill_ID", 0);
            db.AddInParam("TranType", "");
            db.AddInParam("GetProductType", "");
            db.AddInParam("PayType", "");
            db.AddInParam("PriceMode", btypeinfo?.PriceMode ?? 0);
            // The customer's ApTotal is passed negated as a string. For example, "350" becomes
            // "-350", and an empty or missing value becomes "0".
            db.AddInParam("ArApTotal", string.IsNullOrEmpty(btypeinfo?.ApTotal) ? "0" : "-" + btypeinfo.ApTotal);
            db.AddInParam("VIPCardID", 0);
            db.AddInParam("hyc_id", 0);
            db.AddInParam("hya_id", 0);
            db.AddInParam("hytotal", 0);

            db.AddReturnParam();//返回参数
            db.ExecScalarByProc(strSql);

            // ClearParam must run before the next procedure call, because parameters accumulate on
            // the shared db object. A null or non-numeric result becomes an ID below 1 and is
            // treated as a failure.
            string nRET = db.GetOutParamValue<string>("nRET");
            db.ClearParam();

            return nRET.ToInt32IfNull();
        }

        /// <summary>
        /// 插入索引商品
        /// </summary>
        protected virtual string AddOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            // Calls the detail procedure once per item. It stops at the first unmapped SKU or
            // failed insert and returns a message naming the item; an empty list inserts nothing
            // and returns "". Lines already inserted are removed by the caller's rollback.
            string strSql = "Ts_b_InsertBillDetailDraft";

            for (int i = 0, j = details.Count; i < j; i++)
            {
                string prec = SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeTypeIDBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                // An empty result, "-1" or "-2" from the SKU lookup all mean the SKU has no mapped
                // ERP product.
                if (string.IsNullOrEmpty(prec) || prec == "-1" || prec == "-2")
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                //获取商品售价信息数据
                DataTable dataTable = GetPtypePriceInfo(db, prec);

                // The unit is chosen from the item's largest unit name and its rate.
                string UnitID = GetCurrentPtypeUnitId(db, cfg, prec, details[i].maxUnit, details[i].maxUnitRate.ToDecimalIfNull());

                decimal price = details[i].price.ToDecimal(0);//单价
                decimal total = details[i].total.ToDecimal(0);//合计

                db.AddOutParam("nRET", DbType.Int32, 10000);
                db.AddInParam("nTableTAG", nTableTag);
                db.AddInParam("nID", 0);
                db.AddInParam("bill_id", indexId);
                db.AddInParam("a_id", 0);
                db.AddInParam("p_id", prec);
                db.AddInParam("batchno", "");
                db.AddInParam("quantity", details[i].qty);//数量
                db.AddInParam("costprice", details[i].maxMktPrice);//成本价
                db.AddInParam("costtotal", total); //成本金额
                db.AddInParam("price", details[i].price);//售价
                db.AddInParam("total", total); //金额
                db.AddInParam("discount", 1); //折扣
                decimal discountprice = price;
                decimal TaxRate = 0;
                // When price info exists, its first row supplies the retail price and the tax
                // rate. Without it, the retail price falls back to the order price and the tax
                // rate is 0.
                if (dataTable != null)
                {
                    discountprice = dataTable.Rows[0]["retailprice"].ToDecimalIfNull();
                    // The tax rate is stored as a percentage, so 13 becomes 0.13.
                    TaxRate = dataTable.Rows[0]["TaxRate"].ToDecimalIfNull() / 100;
                }
                // Example: price 100, quantity 2, total 200 and rate 0.13 give taxmoney 26.00,
                // taxprice 113 and taxtotal 226. The tax money is rounded to 2 decimals; the tax
                // price is not rounded.
                decimal taxmoney = Math.Round(total * TaxRate, 2);//税额
                decimal taxprice = price * TaxRate + price;//含税单价                

                // The discounted price parameter takes the order price. The local discountprice
                // variable holds the retail price and is sent as retailprice instead.
                db.AddInParam("discountprice", price); //折后单价
                db.AddInParam("totalmoney", total);//折后金额
                db.AddInParam("taxprice", taxprice);//含税单价
                db.AddInParam("taxtotal", total + taxmoney);//含税金额                               
                db.AddInParam("taxmoney", taxmoney);//税额 
                db.AddInParam("retailprice", discountprice);//零售价
                // Retail total is quantity times the retail price, e.g. 2 × 59 = 118.
                db.AddInParam("retailtotal", details[i].qty.ToDecimalIfNull() * discountprice);//门店零售金额
                //生产日期
                db.AddInParam("makedate", "1899-12-30 00:00:00");
                //有效日期
                db.AddInParam("validdate", "1899-12-30 00:00:00");
                //质量状态
                db.AddInParam("qualitystatus", "");
                //价格体系
                db.AddInParam("price_id", "");
                db.AddInParam("ss_id", erpcfg.KTypeId);
                db.AddInParam("sd_id", 0);
                db.AddInParam("order_id", 0);
                db.AddInParam("location_id", 0);
                db.AddInParam("b_id", 0);
                db.AddInParam("commissionflag", 0);
                db.AddInParam("comment", "");
                db.AddInParam("unitid", UnitID);
                db.AddInParam("taxrate", TaxRate);
                db.AddInParam("location_id2", 0);
                db.AddInParam("iotag", 0);
                db.AddInParam("invoiceno", "");
                db.AddInParam("invoice", 0);
                db.AddInParam("invoiceTotal", 0);
                db.AddInParam("OrgBillID", 0);
                db.AddInParam("ColorID", 0);
                db.AddInParam("SizeID", 0);
                db.AddInParam("Status", 0);
                db.AddInParam("aoid", 0);
                db.AddInParam("businessType", 0);
                db.AddInParam("jsPrice", 0);
                db.AddInParam("ComeQty", 0);
                db.AddInParam("RowTag", 0);
                db.AddInParam("history", "");
                db.AddInParam("pricetype", "");
                db.AddInParam("field1", "");
                db.AddInParam("field2", "");
                db.AddInParam("field3", "");
                db.AddInParam("field4", "");
                db.AddReturnParam();//返回参数

                db.ExecScalarByProc(strSql);

                int nRET = db.GetOutParamValue<int>("nRET");
                db.ClearParam();
                if (nRET < 1)
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }
            }
            return "";
        }

        /// <summary>
        /// 插入运费商品
        /// </summary>
        protected virtual string AddOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            // No freight line is added, and "" is returned, when there is no extended config, no
            // freight product setting, or a freight fee of zero or less.
            decimal price = index.dlyFee.ToDecimalIfNull();
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || price <= 0)
            {
                return "";
            }
            string strSql = "Ts_b_InsertBillDetailDraft";

            // The check above uses extCfg.dlyFeePrec, but the product written on the line comes
            // from the ERP config's DlyFeePTypeId.
            string prec = erpcfg.DlyFeePTypeId; ;
            // The freight line uses no unit name and a rate of 1.
            string UnitId = GetCurrentPtypeUnitId(db, cfg, prec, "", 1);

            // Freight is always one unit, so the total equals the fee.
            decimal total = price * 1; //合计

            //获取商品售价信息数据
            DataTable dataTable = GetPtypePriceInfo(db, prec);
            db.AddOutParam("nRET", DbType.Int32, 10000);
            db.AddInParam("nTableTAG", nTableTag);
            db.AddInParam("nID", 0);
            db.AddInParam("bill_id", indexId);
            db.AddInParam("a_id", 0);
            db.AddInParam("p_id", prec);
            db.AddInParam("batchno", "");
            db.AddInParam("quantity", 1);//数量
            db.AddInParam("costprice", price);//成本价
            db.AddInParam("costtotal", total); //成本金额
            db.AddInParam("price", price);//售价
            db.AddInParam("total", total); //金额
            db.AddInParam("discount", 1); //折扣
            decimal discountprice = price;
            decimal TaxRate = 0;
            if (dataTable != null)
            {
                discountprice = dataTable.Rows[0]["retailprice"].ToDecimalIfNull();
                TaxRate = dataTable.Rows[0]["TaxRate"].ToDecimalIfNull() / 100;
            }
            decimal taxmoney = Math.Round(total * TaxRate, 2);//税额
            decimal taxprice = price * TaxRate + price;//含税单价      


            db.AddInParam("discountprice", price); //折后单价
            db.AddInParam("totalmoney", total);//折后金额
            db.AddInParam("taxprice", taxprice);//含税单价
            db.AddInParam("taxtotal", total + taxmoney);//含税金额                               
            db.AddInParam("taxmoney", taxmoney);//税额 
            db.AddInParam("retailprice", discountprice);//零售价
            // With a quantity of 1, the retail total equals the retail price.
            db.AddInParam("retailtotal", discountprice);//门店零售金额
            //生产日期
            db.AddInParam("makedate", "1899-12-30 00:00:00");
            //有效日期
            db.AddInParam("validdate", "1899-12-30 00:00:00");
            //质量状态
            db.AddInParam("qualitystatus", "");
            //价格体系
            db.AddInParam("price_id", "");
            db.AddInParam("ss_id", erpcfg.KTypeId);
            db.AddInParam("sd_id", 0);
            db.AddInParam("order_id", 0);
            db.AddInParam("location_id", 0);
            db.AddInParam("b_id", 0);
            db.AddInParam("commissionflag", 0);
            db.AddInParam("comment", "");
            db.AddInParam("unitid", UnitId);
            db.AddInParam("taxrate", TaxRate);
            db.AddInParam("location_id2", 0);
            db.AddInParam("iotag", 0);
            db.AddInParam("invoiceno", "");
            db.AddInParam("invoice", 0);
            db.AddInParam("invoiceTotal", 0);
            db.AddInParam("OrgBillID", 0);
            db.AddInParam("ColorID", 0);
            db.AddInParam("SizeID", 0);
            db.AddInParam("Status", 0);
            db.AddInParam("aoid", 0);
            db.AddInParam("businessType", 0);
            db.AddInParam("jsPrice", 0);
            db.AddInParam("ComeQty", 0);
            db.AddInParam("RowTag", 0);
            db.AddInParam("history", "");
            db.AddInParam("pricetype", "");
            db.AddInParam("field1", "");
            db.AddInParam("field2", "");
            db.AddInParam("field3", "");
            db.AddInParam("field4", "");
            db.AddReturnParam();//返回参数

            db.ExecScalarByProc(strSql);

            int nRET = db.GetOutParamValue<int>("nRET");
            db.ClearParam();
            if (nRET < 1)
            {
                return "导入订单明细运费失败";
            }
            return "";
        }

        #endregion

        #region 补单

        /// <summary>
        /// Re-imports the order behind an order-log entry by fetching it again from the shop API,
        /// with time type 2. It returns "0" on success or when the order already exists in the ERP;
        /// otherwise it returns a message.
        /// </summary>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());

            RALDALINOrderLogDal logDal = new RALDALINOrderLogDal();
            RALDALINOrderLog log = logDal.GetModel(db, logId, cfg.shopID);
            if (log == null)
            {
                return "日志不存在";
            }
            RaldalinServiceAPI raldalinClient = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);

            var reqs = new Dictionary<string, string>();
            reqs.Add("orderID", log.OrderId);
            //newOrder/info参数：接口允许获取订单的时间类型，0：支付时间，1：发货时间，2：交易创建时间,
            reqs.Add("timeType", "2");//默认为2
            CoreAPIResult<OrdersListResult> rst = raldalinClient.OrderGetAll(reqs);
            // A null response, a non-zero code or an empty order list all count as "order no
            // longer exists". The failure event can only fire when an order was actually returned.
            if (rst == null || rst.code != 0 || rst.result.orders.Count == 0)
            {
                if (rst != null && rst.result != null && rst.result.orders != null && rst.result.orders.Count > 0)
                    callEvent(cfg, rst.result.orders[0], false);
                return "商城订单已不存在";
            }

            // Uses job batch 0 and lets AddErpOrder generate the ERP number.
            string reStr = AddErpOrder(cfg, 0, rst.result.orders[0]);
            // "" means the bill already exists, so it is handled as a success: the log is marked
            // with state 1 and the success event fires.
            if (reStr != "1" && reStr != "")
            {
                callEvent(cfg, rst.result.orders[0], false);
                // The generic "0" is replaced by a readable failure message. Any other value is
                // passed through unchanged.
                return (reStr == "0") ? "同步失败" : reStr;
            }
            else
            {
                logDal.UpdateState(db, logId, 1, log.OrderId, cfg.shopID.ToString());
                callEvent(cfg, rst.result.orders[0], true);
                return "0";
            }

        }

        #endregion

        #region Other

        /// <summary>
        /// 根据单号查询订单是否存在E云中
        /// </summary>
        public virtual DataTable ExistsBillIndex(IDataBase db, string billCode, string billType)
        {
            // The code is trimmed and compared with both billnumber and note1, within the given
            // bill type.
            db.AddInParam("billcode", billCode.Trim());
            db.AddInParam("BillType", billType);
            return db.GetDataTable(@"select billnumber from orderidx where (billnumber=@billcode or note1=@billcode) and BillType=@BillType");
        }

        /// <summary>
        /// 订单总金额
        /// </summary>
        public decimal GetPtypeMoney(IDataBase db, int shopId, OrderIndexResult index)
        {
            // Delegates to Order, as the price, unit and count helpers below also do, so both
            // order types share this logic.
            return new Order().GetPtypeMoney(db, shopId, index);
        }

        /// <summary>
        /// 获取商品售价信息
        /// </summary>
        public virtual DataTable GetPtypePriceInfo(IDataBase db, string prec)
        {
            return new Order().GetPtypePriceInfo(db, prec);
        }

        /// <summary>
        /// 获取商品当前单位ID
        /// </summary>
        public virtual string GetCurrentPtypeUnitId(IDataBase db, RaldalinConfig cfg, string ptypeid, string MaxUnitName, decimal rate)
        {
            return new Order().GetCurrentPtypeUnitId(db, cfg, ptypeid, MaxUnitName, rate);
        }

        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            // Delegates the count of orders by date range to Order.
            return new Order().GetAllOrderCountByDateTime(db, start, end);
        }

        #endregion

    }
}

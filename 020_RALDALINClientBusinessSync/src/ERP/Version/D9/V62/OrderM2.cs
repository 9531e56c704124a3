/*
 * Imports shop orders into the ERP's sales-order header and detail tables, and reads them back for
 * later sync steps. ImportOrder runs AddErpOrder once per order under a mutex keyed by order id.
 * AddErpOrder opens a transaction, resolves the ERP settings, writes a header through
 * AddOrderIndex and lines through AddOrderDetail, records the order relation and commits; any
 * failure rolls the whole order back. Its string result ("1" imported, "" already present,
 * anything else failed) is what ImportOrder and ImportOrderByLog branch on. The remaining queries
 * pick orders ready for callback, build callback detail data, delete or list imported orders and
 * count bills per month, each binding parameters with AddInParam on the same db object right
 * before executing.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.D9.V62
{
    /// <summary>
    /// Works against the PD_SellOrdBill header and PD_SellOrdDetail line tables, which most queries
    /// here join to RaldalinNewOrder through erpOrderNo = BillCode.
    /// </summary>
    public class OrderM2 : IOrderM2
    {
        /// <summary>
        /// Returns counts only. Per-order errors are written to the order log by AddErpOrder rather
        /// than surfaced here. Null or empty input returns zero counts without touching the
        /// database.
        /// </summary>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            var result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            if (orders == null || orders.Count == 0)
            {
                return result;
            }
            for (int i = 0, c = orders.Count; i < c; i++)
            {
                // The mutex keyed by orderID keeps two runs from importing the same order at once,
                // and AddErpOrder's return string comes back as exec.
                MutexHelperAction mutexAction = new MutexHelperAction(AddErpOrder);
                string exec = MutexHelper.GetMutexExec(orders[i].orderID, mutexAction, cfg, JobbatchId, orders[i]);
                switch (exec)
                {
                    case "1":
                        result.successCount++;
                        break;
                    case ""://订单已导入
                        result.existCount++;
                        break;
                    // Any other value, including "0", counts as a failure.
                    default:
                        result.failCount++;
                        break;
                }
                // An order already in the ERP is reported to callEvent as successful, the same as
                // a fresh import, so only real failures get a false flag.
                bool flag = (exec == "1" || exec == "");
                callEvent(cfg, orders[i], flag);
            }
            return result;
        }



        /// <summary>
        /// Returns "1" when the order was imported and committed, "" when a header with the same
        /// bill code already exists, and "0" on failure after logging it. Every early exit rolls
        /// back first, exceptions are logged with level 3, and the finally block destroys the
        /// transaction on every path.
        /// </summary>
        public virtual string AddErpOrder(RaldalinConfig cfg, int jobbatchId, OrderIndexResult order)
        {
            RALDALINOrderLogDal log = new RALDALINOrderLogDal();
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                db.BeginTransaction();
                //查询下该新店铺对应的ERP单据配置
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                // Without ERP settings nothing can be written, so the order is logged as failed
                // with level 2 and the transaction is undone.
                if (erpcfg == null)
                {
                    db.RollbackTransaction();
                    log.addLog(cfg.shopID, jobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return "0";
                }
                var btypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg, cfg.shopID, order);
                // A customer matched to the buyer's shop user overrides the configured BTypeId; a
                // null match or an empty BtypeID keeps the configured one.
                if (btypeInfo != null && !string.IsNullOrEmpty(btypeInfo.BtypeID))
                {
                    erpcfg.BTypeId = btypeInfo.BtypeID;
                }

                // GetOrderErpCfg receives the possibly overridden settings together with
                // btypeInfo, and its result replaces erpcfg. The header later reads BTypeId2,
                // DTypeId, ETypeId, KTypeId and EtypeId2 from it.
                erpcfg = OrderImportUtil.GetOrderErpCfg(db, erpcfg, btypeInfo, cfg, order);
                // CargoID is the default position of the configured warehouse, or "1" when none is
                // found (see GetCurrentKTypePtId).
                erpcfg.CargoID = GetCurrentKTypePtId(db, erpcfg.KTypeId);

                //下单时间只保留日期部分
                order.createTime = order.createTime.ToDateTimeIfNull(new DateTime()).ToString("yyyy-MM-dd 00:00:00.000");
                //生成销售订单表头,返回新单据的Id
                int _indexId = AddOrderIndex(db, cfg, order, erpcfg);
                // -1 comes from AddOrderIndex's duplicate check. Returning "" lets ImportOrder
                // count the order as existing while still reporting it as successful.
                if (_indexId == -1)//存在
                {
                    db.RollbackTransaction();
                    return "";
                }
                // 0 means the insert produced no usable identity value.
                if (_indexId < 1)
                {
                    db.RollbackTransaction();
                    log.addLog(cfg.shopID, jobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }
                //增加子表记录
                string _otherResult = AddOrderDetail(db, cfg, erpcfg, _indexId, order.orderItems, order.createTime.ToDateTimeIfNull(new DateTime()));

                // AddOrderDetail stops at the first bad line and returns its message. Rolling back
                // here also drops the header and any lines already inserted.
                if (!string.IsNullOrEmpty(_otherResult))
                {
                    db.RollbackTransaction();
                    log.addLog(cfg.shopID, jobbatchId, order, _otherResult, 2, "0");
                    return "0";
                }
                //添加订单关系
                var orderDal = new RaldalinOrderDal();
                // If the relation cannot be saved, the header and lines are undone as well, so no
                // bill is left without its link to the shop order.
                if (!orderDal.addRelation(db, cfg.shopID, order))
                {
                    db.RollbackTransaction();
                    log.addLog(cfg.shopID, jobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }
                // Only this success log is passed db, and it is written before the commit.
                log.addLog(cfg.shopID, jobbatchId, order, "导入订单成功", 1, "", db);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // After logging, control falls through to the final return "0".
                db.RollbackTransaction();
                log.addLog(cfg.shopID, jobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0");
            }
            finally
            {
                db.DestroyTransaction();
            }
            return "0";
        }
        /// <summary>
        /// 增加销售订单表头
        /// </summary>
        protected virtual int AddOrderIndex(IDataBase db, RaldalinConfig cfg, OrderIndexResult order, RaldalinConfigErp raldalinConfigErp, string ErpOrderNo = "")
        {
            // A caller-supplied ErpOrderNo is used as the bill code unchanged; otherwise the code
            // is derived from the order id and shop id.
            var BillCode = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                BillCode = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
            }
            var info = ExistsBillIndex(db, BillCode);
            // If a bill with this code already exists, -1 is returned without inserting, which
            // AddErpOrder turns into its "" result.
            if (info != null && info.Rows.Count != 0)
            {
                return -1;
            }
            // The trailing select @@IDENTITY makes the batch return the identity value produced by
            // the insert. AddErpOrder passes it to AddOrderDetail, which stores it as each line's
            // BillNo.
            string strSql = @"  INSERT INTO [PD_SellOrdBill]  (
                                             [BillCode]
                                            ,[BillDate]
                                            ,[DlvDate]
                                            ,[BTypeID]
                                            ,[DeptID]
                                            ,[ElyID]
                                            ,[WhsID]
                                            ,[BillQty]
                                            ,[BTDTotal]
                                            ,[Total]
                                            ,[Creator]
                                            ,[CreateTime]
                                            ,[Summary]
                                            ,[Description]
                                            ,[Stt]
                                            ,[StopTag]
                                            ,[IsDraft]
                                            ,[AuditStatus]
                                    ) VALUES  ( 
                                             @BillCode
                                            ,@BillDate
                                            ,@DlvDate
                                            ,@BTypeID
                                            ,@DeptID
                                            ,@ElyID
                                            ,@WhsID
                                            ,@BillQty
                                            ,@BTDTotal
                                            ,@Total
                                            ,@Creator
                                            ,@CreateTime
                                            ,@Summary
                                            ,@Description
                                            ,@Stt
                                            ,@StopTag
                                            ,@IsDraft
                                            ,@AuditStatus
                                        );select @@IDENTITY;";
            db.AddInParam("BillCode", BillCode);//单据编号
            // BillDate takes the order date and falls back to today only when createTime is null;
            // DlvDate is always today.
            db.AddInParam("BillDate", order.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));//日期
            db.AddInParam("DlvDate", DateTime.Now.ToString("yyyy-MM-dd"));//交货日期
            db.AddInParam("BTypeID", raldalinConfigErp.BTypeId2);//往来单位
            db.AddInParam("DeptID", raldalinConfigErp.DTypeId);//部门
            db.AddInParam("ElyID", raldalinConfigErp.ETypeId);//业务员
            db.AddInParam("WhsID", raldalinConfigErp.KTypeId);//仓库
            db.AddInParam("BillQty", order.itemsQty.ToDecimalIfNull(0));//数量
            // BTDTotal starts at 0, while Total carries the order's itemsFee and BillQty its
            // itemsQty, each 0 when missing.
            db.AddInParam("BTDTotal", 0);//本次金额
            db.AddInParam("Total", order.itemsFee.ToDecimalIfNull(0));//扣款金额
            db.AddInParam("Creator", raldalinConfigErp.EtypeId2);//制单人
            db.AddInParam("CreateTime", DateTime.Now);//制单时间
            db.AddInParam("Summary", OrderImportUtil.GetCommentStr(order, cfg, 255));//备注 
            // The buyer memo takes precedence. The seller memo is used only when buyerMemo is
            // null, not when it is an empty string.
            var Description = order.buyerMemo ?? order.sellerMemo;
            //这里做个限制 截取到100个字符
            Description = OrderImportUtil.SubOrderCommentLength(Description, 100);
            db.AddInParam("Description", Description);//摘要
            db.AddInParam("Stt", 0);//单据类型
            db.AddInParam("StopTag", 0);//作废标记
            // Headers are inserted as drafts (IsDraft 1), with AuditStatus 0 and StopTag 0.
            db.AddInParam("IsDraft", 1);//从草稿导入的单据标记
            db.AddInParam("AuditStatus", 0);//复核状态
            // A null or non-numeric identity becomes 0, which AddErpOrder treats as a failure.
            return db.ExecSQLReturnObj(strSql).ToInt32IfNull(0);
        }

        /// <summary>
        /// 增加订单子表
        /// </summary>
        protected virtual string AddOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            // Returns "" when every line was inserted, otherwise the message for the first line
            // that failed; lines inserted before it remain until the caller rolls back. The
            // warehouse mapping, product mapping and unit-match setting are loaded once for all
            // lines.
            var ktypeList = OrderImportUtil.GetKTypeList(db, cfg, details);
            var ptys = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details).ptype.ToEntitiyList<PtypeInfo>();
            var isMatch = OrderImportUtil.isMatchUnit(cfg);
            foreach (var item in details)
            {
                // Lines are matched to ERP products by skuId. A missing mapping or an empty
                // PtypeID stops the whole order.
                PtypeInfo info = ptys.Find(x => x.EcShopSkuID == item.skuId);
                if (info == null)
                {
                    return "商品：【" + item.skuName + "】未设置商品对应关系";
                }
                string ptypeid = info.PtypeID;
                if (string.IsNullOrEmpty(ptypeid))
                {
                    return "商品：【" + item.skuName + "】未在erp中查询到";
                }

                //获取当前商品单位信息
                var ptypemUnit = new Order().GetCurrentPtypeMUnitID(db, ptypeid, item.maxUnit, item.maxUnitRate.ToDecimalIfNull(0), isMatch);
                // The unit row is chosen from the line's maxUnit, maxUnitRate and the isMatch
                // setting; without one the line cannot be written.
                if (ptypemUnit == null)
                {
                    return "商品：【" + item.skuName + "】单位不存在";
                }
                var unitBarcode = ptypemUnit["BarCode"].ToString();
                var unitId = ptypemUnit["UnitID"].ToInt32IfNull(0);
                // Convfactor converts the chosen unit to the base unit and is used below to
                // compute BSQty.
                var convfactor = ptypemUnit["Convfactor"].ToDecimalIfNull(0);

                var ptypeprice = item.price.ToDecimalIfNull(0);
                var ptypeqty = item.qty.ToDecimalIfNull(0);
                //获取位置的货位Id
                string whsid = erpcfg.KTypeId;
                if (ktypeList != null && ktypeList.Any())
                {
                    // A line whose StorageId maps to an ERP warehouse uses that warehouse's
                    // position id, and WhsID is that warehouse as well.
                    var ktype = ktypeList.Find(i => i.EcShopStorageID == item.StorageId);
                    if (ktype != null)
                    {
                        whsid = ktype.ErpStorageID.ToString();
                    }
                }
                // The position id is looked up per line from the final warehouse, and falls back
                // to 1 when none is found.
                int whsPtId = GetCurrentKTypePtId(db, whsid).ToInt32IfNull(0);
                // With isMatch on, price and quantity come from the large-unit fields, and BSQty
                // is that quantity times Convfactor: maxQty 2 with Convfactor 12 gives Qty 2 and
                // BSQty 24. With isMatch off, Qty and BSQty are both item.qty and the price is
                // item.price.
                decimal _ptypeprice = isMatch ? item.maxPrice.ToDecimalIfNull(0) : ptypeprice;
                decimal _ptypeqty = isMatch ? item.maxQty.ToDecimalIfNull(0) : ptypeqty;

                ptypeqty = isMatch ? _ptypeqty * convfactor : ptypeqty;

                // Gift lines get zero unit prices, but Total, DiscTotal and TaxTotal still take
                // item.total.
                bool IsGift = item.productType == "1";
                db.AddInParam("BillNo", indexId);//单据编号
                db.AddInParam("BillDate", BillDate.ToString("yyyy-MM-dd"));//日期
                db.AddInParam("BarCode", unitBarcode);//商品条码
                db.AddInParam("GoodsID", ptypeid);//商品ID
                db.AddInParam("Ppt1ID", 0);//批次1
                db.AddInParam("Ppt2ID", 0);//批次2
                // whsid is held as a string and converted to an int here, becoming 0 if empty.
                db.AddInParam("WhsID", whsid.ToInt32IfNullOrEmpty(0));//货位
                db.AddInParam("WhsPtID", whsPtId);//货位Id
                db.AddInParam("UnitID", unitId);//单位Id
                db.AddInParam("Convfactor", convfactor);//单位换算系数
                db.AddInParam("Price", IsGift ? 0 : _ptypeprice);//
                db.AddInParam("DiscPrice", IsGift ? 0 : _ptypeprice);//
                db.AddInParam("TaxPrice", IsGift ? 0 : _ptypeprice);//
                db.AddInParam("Qty", _ptypeqty);//数量
                db.AddInParam("BSQty", ptypeqty);//转换为基本单位数量
                db.AddInParam("Total", item.total.ToDecimalIfNull(0));//金额
                db.AddInParam("DiscTotal", item.total.ToDecimalIfNull(0));//
                db.AddInParam("TaxTotal", item.total.ToDecimalIfNull(0));//
                db.AddInParam("Discount", 1);//
                db.AddInParam("TaxRate", 0);//
                db.AddInParam("Tax", 0);//
                db.AddInParam("ComQty", 0);//
                db.AddInParam("ComTotal", 0);//
                db.AddInParam("Stt", 0);//单据类型-为以后扩充单据类型留有余地
                db.AddInParam("Gift", item.productType);//是否赠品 1是 0 不是
                db.AddInParam("StopTag", 0);//作废标记
                db.AddInParam("Remark", string.Empty);//摘要
                db.AddInParam("PriceID", 21);//核价方式
                db.AddInParam("GoodsNO", string.Empty);//原始要货单号

                var strsql = @"INSERT INTO PD_SellOrdDetail(
                                            [BillNo]
                                            ,[BillDate]
                                            ,[BarCode]
                                            ,[GoodsID]
                                            ,[Ppt1ID]
                                            ,[Ppt2ID]
                                            ,[WhsID]
                                            ,[WhsPtID]
                                            ,[UnitID]
                                            ,[Convfactor]
                                            ,[Price]
                                            ,[DiscPrice]
                                            ,[TaxPrice]
                                            ,[Qty]
                                            ,[BSQty]
                                            ,[Total]
                                            ,[DiscTotal]
                                            ,[TaxTotal]
                                            ,[Discount]
                                            ,[TaxRate]
                                            ,[Tax]
                                            ,[ComQty]
                                            ,[ComTotal]
                                            ,[Stt]
                                            ,[Gift]
                                            ,[StopTag]
                                            ,[Remark]
                                            ,[PriceID]
                                            ,[GoodsNO]
                                ) values (
                                             @BillNo
                                            ,@BillDate
                                            ,@BarCode
                                            ,@GoodsID
                                            ,@Ppt1ID
                                            ,@Ppt2ID
                                            ,@WhsID
                                            ,@WhsPtID
                                            ,@UnitID
                                            ,@Convfactor
                                            ,@Price
                                            ,@DiscPrice
                                            ,@TaxPrice
                                            ,@Qty
                                            ,@BSQty
                                            ,@Total
                                            ,@DiscTotal
                                            ,@TaxTotal
                                            ,@Discount
                                            ,@TaxRate
                                            ,@Tax
                                            ,@ComQty
                                            ,@ComTotal
                                            ,@Stt
                                            ,@Gift
                                            ,@StopTag
                                            ,@Remark
                                            ,@PriceID
                                            ,@GoodsNO
                                     )";
                // Parameters are added afresh on each iteration before the SQL runs. A failed
                // insert returns its message at once and leaves the remaining lines unprocessed.
                if (!db.ExecSQL(strsql))
                {
                    return "导入订单明细失败【" + item.skuName + "】";
                }

            }
            return "";
        }

        /// <summary>
        /// 从订单日志栏导入
        /// </summary>
        /// <returns></returns>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINOrderLogDal log = new RALDALINOrderLogDal();
            var logmodel = log.GetModel(db, logId, cfg.shopID);
            if (logmodel == null)
            {
                return "日志不存在";
            }
            RaldalinServiceAPI api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            var dict = new System.Collections.Generic.Dictionary<string, string>();
            dict["orderID"] = logmodel.OrderId;
            dict["timeType"] = "2";//范围类型
            CoreAPIResult<OrdersListResult> order = api.OrderGetAll(dict);
            // A failed or empty API answer ends the retry. callEvent(false) is raised only when
            // orders were still returned, which in this branch means the code was non-zero.
            if (order == null || order.code != 0 || order.result.orders.Count == 0)
            {
                if (order != null && order.result != null && order.result.orders != null && order.result.orders.Count > 0)
                {
                    callEvent(cfg, order.result.orders[0], false);
                }
                return "商城订单已不存在";
            }

            string ret = AddErpOrder(cfg, 0, order.result.orders[0]);
            // An order already present ("") counts as synced, so the log is still updated and the
            // event reports success.
            if (ret != "1" && ret != "")
            {
                callEvent(cfg, order.result.orders[0], false);
                return "同步失败";
            }

            //改状态
            log.UpdateState(db, logId, 1, logmodel.OrderId, cfg.shopID.ToString());
            callEvent(cfg, order.result.orders[0], true);
            return "0";
        }

        //检查原始订单单号是否有重复
        public virtual DataTable ExistsBillIndex(IDataBase db, string billCode)
        {
            // Only the lookup value is trimmed; the stored BillCode is compared as it is.
            db.AddInParam("Billcode", billCode.Trim());
            return db.GetDataTable("select Billcode from PD_SellOrdBill where BillCode=@billcode");
        }
        /// <summary>
        /// 获取当前库位ID
        /// </summary>
        /// <param name="ktypeid"></param>
        /// <returns></returns>
        protected virtual string GetCurrentKTypePtId(IDataBase db, string ktypeid)
        {
            db.AddInParam("WhsID", ktypeid);
            string strSql = "select WhsPtID from BD_Whs_Position where WhsID=@WhsID and Stt=1 and WhsPtType=1";
            // Takes the warehouse position with Stt=1 and WhsPtType=1. When the query yields null,
            // "1" is returned, so callers never receive null.
            return db.GetString(strSql) ?? "1";
        }
        /// <summary>
        /// 获取回传订单列表
        /// </summary>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // Selects orders still waiting for callback (issync 0 or 2, not cancelled) that meet
            // three conditions: a non-draft sales bill is linked to the order bill through the
            // detail OrdDID, the order bill is not stopped, and the sales bill's code has no
            // RaldalinOrderM2CallBack row. distinct collapses duplicates created by the detail
            // joins, but an order with several sales bills still yields one row per waybill.
            // EcShopStorageID is 0 when the warehouse has no shop mapping.
            string sqlOrder = string.Format(@" select distinct a.orderID,a.erpOrderNo,a.issync,sb.LogistBillNo as erpWaybillcode,'' as erpTEL,b.WhsID as storageID,
                            isnull((select top 1 EcShopStorageID from RaldalinStorageRelations where ErpStorageID=k.WhsID and shopID=a.shopID),0) as EcShopStorageID
                            from  RaldalinNewOrder a 
                            left join PD_SellOrdBill b on a.erpOrderNo=b.BillCode
                            left join BD_Whs  k  on k.WhsID=b.WhsID
                            left join PD_SellOrdDetail sod on sod.BillNo=b.BillNo
                            left join PD_SellDetail sd on sd.OrdDID=sod.DID
                            left join PD_SellBill sb on sb.BillNo=sd.BillNo
                            where (a.issync=0 or a.issync=2)  and a.isCancel=0 and sb.BIllNo is not null and sb.IsDraft=0
                            AND EXISTS(select a1.BillNo
                                        from PD_SellOrdBill  a1
                                        where a1.StopTag=0 and a1.BillNo=b.BillNo
                                        and Not EXISTS(select id from RaldalinOrderM2CallBack where erpOrderNo=sb.BillCode))
                            AND a.shopId='{0}'", shopId);

            return db.GetEntityList<RaldalinNewOrder>(sqlOrder);
        }

        #region 删除
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // Finds the header through the relation's erpOrderNo. With no non-cancelled relation
            // row there is nothing to delete, and true is returned. Otherwise header and detail
            // are deleted in one batch, and true is returned whatever ExecSQL reports.
            string orderSql = string.Format(@"select a.orderID,a.erpOrderNo,a.issync,b.BillNo
                            from RaldalinNewOrder a
                            left join PD_SellOrdBill b on a.erpOrderNo = b.BillCode
                            where a.isCancel =0  and a.shopId = '{0}' and a.orderID=@orderID", cfg.shopID);

            db.AddInParam("orderID", order.orderID);
            var drOrder = db.GetDataRow(orderSql);
            if (drOrder == null) return true;
            orderSql = @"DELETE FROM PD_SellOrdBill WHERE BillNo=@BillNo;
                    DELETE FROM PD_SellOrdDetail WHERE BillNo=@BillNo";
            db.AddInParam("BillNo", drOrder["BillNo"].ToString());
            db.ExecSQL(orderSql);
            return true;

        }
        #region 订单签收临时id
        /// <summary>
        /// 获取订单签收
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="orderId"></param>
        /// <param name="erpOrder"></param>
        /// <returns></returns>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {

            /*获取单据列表*/
            string insql = @"select 
                            a.GoodsID as PtypeId,a.BSQty as Qty,a.Gift as IsGift,
                            b.GoodsID as Pid,
                            q.EcShopSkuID,q.OwnerID,
                            0 as itemID,
                            d.BillCode as ErpOrderId
                        from PD_SellDetail a
                        left join PD_SellBill d on a.BillNo=d.BillNo
                        left join BD_Goods b on  a.GoodsID=b.GoodsID
                        left join RaldalinProductRelations q on b.GoodsID=q.ErpProductID  and q.shopID=@shopID
                        where  b.GoodsID=q.ErpProductID
                        and  q.EcShopSkuID  in(select  goodsID  from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID)  and 
                        a.BillNo in(
                            select distinct a1.BillNo
                            from PD_SellBill a1
                            inner join PD_SellDetail  b1 on a1.BillNo=b1.BillNo
                            inner join PD_SellOrdDetail c1 on c1.DID=b1.OrdDID
                            inner join PD_SellOrdBill d1 on d1.BillNo=c1.BillNo
                            where NOT EXISTS(select Id from RaldalinOrderM2CallBack where ErpOrderNo=a1.BillCode)
                            and d1.Billcode=@erpBillcode
                        );
                        select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            // The first result set lists ERP sales-bill lines, with the base quantity as Qty, for
            // products mapped to SKUs that still have erpQty below qty on this order. It is
            // limited to sales bills made from the given order bill that have not been called back
            // yet. The second set lists those outstanding order items, sorted by itemID and then
            // goodsType.
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            db.AddInParam("shopID", cfg.shopID);
            var ds = db.GetDataSet(insql);
            OrderCallBackParam  tempResult = new OrderCallBackParam()
            {
                ErpDt = ds.Tables[0],//本地erp。1个erp订单明细可对应1个商城订单明细
                ecdt = ds.Tables[1]
            };
            // The copy is taken before GetOrderItems runs and put back afterwards, so the returned
            // ErpDt holds the rows as queried, whatever that call does to the table it is given.
            var _temp_dt = ds.Tables[0].Copy();
            tempResult.ecdt = OrderCallBackUtil.GetOrderItems(tempResult);
            tempResult.ErpDt = _temp_dt;
            return tempResult;


        }
        #endregion
        /// <summary>
        /// 获取所有已同步的未取消的网单信息
        /// </summary>
        public override System.Data.DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            // Lists every non-cancelled order of the shop. Because the join is left, BillNumberId
            // is DBNull when no header with that erpOrderNo exists.
            string orderSql = string.Format(@"select a.orderID,a.erpOrderNo,a.issync,b.BillNo as BillNumberId
                            from RaldalinNewOrder a
                            left join PD_SellOrdBill b on a.erpOrderNo = b.Billcode
                            where  a.isCancel=0  and a.shopId = '{0}'", cfg.shopID);
            return db.GetDataTable(orderSql);
        }
        #endregion

        /// <summary>
        /// 获取新店铺里已存储的订单
        /// </summary>
        /// <param name="shopId">店铺ID</param>
        /// <param name="orderIds">订单编号列表</param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            String wheresql = orderIds.ToJoinSqlString();
            // The where clause keeps only orders whose header exists, so the left join behaves as
            // an inner join. Requested orderIDs missing from the result have no ERP bill.
            string orderSql = string.Format(@"select a.orderID,a.erpOrderNo 
                            from RaldalinNewOrder a 
                            LEFT JOIN  PD_SellOrdBill b on a.erpOrderNo=b.BillCode
                            where a.erpOrderNo=b.BillCode
                            and a.orderID in ({0}) and a.shopID='{1}';", wheresql, shopId);
            return db.GetDataTable(orderSql).ToEntitiyList<RaldalinNewOrder>();
        }



        /// <summary>
        /// 获取按年月分组获取统计
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            // Bills whose BillCode appears as an erpOrderNo in RaldalinNewOrder are left out of the
            // counts.
            string sql = @"select CONVERT(varchar(7),[BillDate], 23) as [date],count(1) as [count] 
                            from PD_SellOrdBill a
                            where CONVERT(date, [BillDate]) >= '" + start.ToString("yyyy-MM-dd") + @"' and CONVERT(date, [BillDate]) <= '" + end.ToString("yyyy-MM-dd") + @"'
                            and not exists(select 1 from RaldalinNewOrder where erpOrderNo = a.BillCode )
                            group by CONVERT(varchar(7),[BillDate], 23); ";
            // Style 23 yields yyyy-MM-dd and varchar(7) keeps only yyyy-MM, so bills from
            // different days of one month share a key. Both range ends are inclusive on the date
            // part, and months without bills have no entry.
            return db.GetDataTable(sql).ToDictionary(
                k => k["date"].ToString(),
                v => v["count"].ToInt32IfNull(0)
            );
        }
    }
}

/*
 * Imports mall orders into the ERP's sales-order tables for this version, and also deletes
 * imported orders and reads back stock-out data for callbacks. ImportOrder passes each order
 * through MutexHelper into AddErpOrder. AddErpOrder checks the configuration, builds a header
 * table in GetAddOrderIndex and two detail tables in GetAddOrderDetail and GetaddOrderDetail2, all
 * keyed by one timestamp-based vchcode, then sends them to the SaveOrderBill procedure inside a
 * single transaction. AddErpOrder's string result drives the counts: "1" means imported, "" means
 * the bill already exists, and anything else is a failure. delErpOrder, GetEshopOrderDetailItem
 * and GetUnSyncList find the imported bill by joining the order's erpOrderNo to
 * DlyNdxOrder.Number.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10
{
    /// <summary>
    /// Replaces the base version's order import with this version's table layout, using VchType "8"
    /// when checking, writing, deleting and listing order bills.
    /// </summary>
    public class OrderM2 : ERP.Version.FZ.FZNET97.OrderM2
    {
        /// <summary>
        /// Because a const is hidden with new rather than overridden, only code compiled in this
        /// class sees "8"; inherited base methods that read VchType still get the base constant.
        /// </summary>
        public new const string VchType = "8";
        /// <summary>
        /// Imports orders one at a time and tallies them, so one failing order does not stop the
        /// rest of the batch.
        /// </summary>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            //返回订单数
            if (orders == null || orders.Count == 0)
            {
                // A null or empty list returns all counts at zero without touching the database.
                return result;
            }
            //步入订单导入判断
            for (int i = 0, len = orders.Count; i < len; i++)
            {
                //迭代传参
                RaldalinConfig cfg_t = (RaldalinConfig)cfg.Clone();
                //订单锁
                MutexHelperAction bill = new MutexHelperAction(AddErpOrder);
                // Each order runs AddErpOrder on its own clone of cfg through
                // MutexHelper.GetMutexExec, keyed by the order's orderID. The returned string is
                // AddErpOrder's result and is used below both to count the order and to decide the
                // success flag for callEvent.
                string msg = MutexHelper.GetMutexExec<RaldalinConfig>(orders[i].orderID, bill, cfg_t, JobbatchId, orders[i]);
                //计算订单成功数
                switch (msg)
                {
                    case "1":
                        result.successCount++;
                        break;
                    // An empty string comes back when the ERP bill number already exists, either
                    // from the check in AddErpOrder or from a null header in GetAddOrderIndex. It
                    // is counted as existing, not as failed.
                    case "":
                        result.existCount++;
                        break;
                    // This covers "0" and every error text AddErpOrder returns, such as an
                    // unmapped product message or the procedure's ErrorMessage.
                    default:
                        result.failCount++;
                        break;
                }
                //写入订单信息到erp
                callEvent(cfg_t, orders[i], msg == "1");
            }
            return result;
        }

        /// <summary>
        /// Re-imports the single order recorded in an order log. It returns "0" on success and a
        /// message string otherwise.
        /// </summary>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINOrderLogDal order_log = new RALDALINOrderLogDal();
            RALDALINOrderLog log = order_log.GetModel(db, logId, cfg.shopID);
            if (log == null)
            {
                return "日志不存在";
            }
            else
            {
                // The order is fetched again from the mall API by the log's OrderId, so the import
                // uses current mall data rather than the data stored in the log.
                RaldalinServiceAPI raldalin = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
                Dictionary<string, string> pdic = new Dictionary<string, string>();
                pdic.Add("orderID", log.OrderId);
                var result = raldalin.OrderGetAll(pdic);
                // The first order of the result is used below; an empty order list ends the replay
                // with a message.
                if (result == null || result.result.orders.Count == 0)
                {
                    return "商城订单已不存在";
                }
                else
                {
                    // A batch id of 0 is passed because a replay does not belong to an import
                    // batch.
                    string msg = AddErpOrder(cfg, 0, result.result.orders[0]);
                    // An empty result, meaning the bill already exists, is treated as done just
                    // like "1", so the log is marked state 1 in both cases.
                    if (msg != "1" && msg != "")
                    {
                        return "同步失败";
                    }
                    else
                    {
                        order_log.UpdateState(db, logId, 1, log.OrderId, cfg.shopID.ToString());
                        return "0";
                    }
                }
            }

        }
        /// <summary>
        /// 添加订单
        /// </summary>
        /// <param name="cfg">对接配置</param>
        /// <param name="JobbatchId">批次号</param>
        /// <param name="order">订单对象</param>
        /// <returns></returns>
        public virtual string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {

            // Returns "1" when the order is imported and "" when its ERP bill already exists. Any
            // other value is a failure: "0" or an error message, which is also written to the
            // order log.
            RALDALINOrderLogDal log = new RALDALINOrderLogDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                #region 参数数据获取及业务判断
                //得到基本信息配置和客户信息
                RaldalinConfigErp erp_cfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                // Without an ERP base configuration the order cannot be built. An order whose bill
                // number is already in DlyNdxOrder still reports "" so it counts as existing;
                // otherwise the missing configuration is logged and "0" is returned.
                if (erp_cfg == null)
                {
                    string number = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                    //通过订单号判断订单是否已经存在
                    DataTable table = ExistsBill(db, number, VchType);
                    if (table != null && table.Rows.Count != 0)
                    {
                        //订单存在
                        return "";
                    }
                    else
                    {
                        log.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置",
                        (int)ImportOrderState.Error, "0");
                        return "0";
                    }
                }
                //批发客户获取
                BtypeInfo btype = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg, order);
                // Falls back to the configured default customer when no customer matches the shop
                // user or the match has an empty BtypeID.
                string btypeid = btype == null || string.IsNullOrEmpty(btype.BtypeID) ? erp_cfg.BTypeId : btype.BtypeID;
                erp_cfg.BTypeId = btypeid;
                erp_cfg = OrderImportUtil.GetOrderErpCfg(db, erp_cfg, btype, cfg, order);
                // VipCardID is 0 when no customer was found, and it is copied into the header and
                // every detail row.
                erp_cfg.VipCardID = btype == null ? 0 : btype.VipCardID.ToInt32IfNull(0);
                DateTime datetime = DateTime.Now;
                // The format yyyyMMddHHmmssffff gives an 18-digit number, which still fits in a
                // long (maximum about 9.22e18). The same vchcode ties the header row to every
                // detail row.
                long vchcode = datetime.ToString("yyyyMMddHHmmssffff").ToLong(0);
                #endregion

                //启用事务
                db.BeginTransaction();


                //单据头表
                DataTable index_table = GetAddOrderIndex(db, vchcode, cfg, erp_cfg, order);
                // A null header means the bill number already exists, so the opened transaction is
                // rolled back and "" reports the order as existing.
                if (index_table == null)
                {
                    db.RollbackTransaction();
                    return "";
                }
                string msg;
                // A null list means an order line has no product mapping. msg carries the reason,
                // which is logged and returned as the failure text.
                List<DataTable> list = this.GetAddOrderDetail(db, cfg, erp_cfg, vchcode, order, order.createTime.ToDateTimeIfNull(), out msg);
                if (list == null)
                {
                    db.RollbackTransaction();
                    log.addLog(cfg.shopID, JobbatchId, order, msg,
                  (int)ImportOrderState.Error, "0");
                    return msg;
                }

                // The three tables go to SaveOrderBill as table-valued parameters. AddErpOrder
                // relies on GetAddOrderDetail returning the main rows at index 0 and the
                // size/colour rows at index 1.
                db.AddInParam("tvpDlyNdxOrder", System.Data.SqlDbType.Structured, "tvpDlyNdxOrder", index_table);
                db.AddInParam("tvpBakdlyOrder", System.Data.SqlDbType.Structured, "tvpBakdlyOrder", list[0]);
                db.AddInParam("tvpBakDlyOrderDetail", System.Data.SqlDbType.Structured, "tvpBakDlyOrderDetail", list[1]);
                db.AddInParam("Operator", "00000");
                db.AddReturnParam();
                // Any row returned by the procedure is treated as a rejection, and its
                // ErrorMessage column becomes the logged and returned text.
                DataTable table2 = db.GetDataTableByProc("SaveOrderBill");
                if (table2 != null && table2.Rows != null && table2.Rows.Count > 0)
                {
                    db.RollbackTransaction();
                    string msg2 = table2.Rows[0]["ErrorMessage"].ToString();
                    log.addLog(cfg.shopID, JobbatchId, order, msg2,
                 (int)ImportOrderState.Error, "0");
                    return msg2;
                }

                // A negative return value from SaveOrderBill is a failure even when no error rows
                // came back.
                int result = db.GetReturnValue<int>();
                if (result < 0)
                {
                    db.RollbackTransaction();
                    log.addLog(cfg.shopID, JobbatchId, order, "订单导入失败",
                    (int)ImportOrderState.Error, "0");
                    return "订单导入失败";
                }
                else
                {
                    //关系数据表存储
                    if (!new RaldalinOrderDal().addRelation(db, cfg, order))
                    {
                        // If the mall-to-ERP order relation cannot be stored, the saved bill is
                        // rolled back as well, so no ERP bill is left without its relation record.
                        db.RollbackTransaction();
                        log.addLog(cfg.shopID, JobbatchId, order, "订单导入失败",
                   (int)ImportOrderState.Error, "0");
                        return "0";
                    }
                    else
                    {
                        // The success log is given db, unlike the failure logs, so it is written
                        // on the same connection before the commit.
                        log.addLog(cfg.shopID, JobbatchId, order, "导入订单成功",
                 (int)ImportOrderState.Success, "", db);
                        db.CommitTransaction();
                        return "1";
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception rolls back, is logged with the Exception state, and falls through
                // to return "0".
                db.RollbackTransaction();
                log.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message,
                   (int)ImportOrderState.Exception, "0");
            }
            finally
            {
                // Runs on every path, including the early returns inside try, after those paths
                // have rolled back or committed.
                db.DestroyTransaction();
            }
            return "0";
        }

        /// <summary>
        /// 单据头数据组装
        /// </summary>
        /// <param name="db"></param>
        /// <param name="vchcode">单据号(时间戳)</param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <param name="ErpOrderNo">erp单据号（订单合并拆分时使用，正常插入单据传空)</param>
        public virtual DataTable GetAddOrderIndex(IDataBase db, long vchcode, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            // An explicit ErpOrderNo is used as the bill number; when it is empty the number is
            // derived from the order ID and shop ID, as in AddErpOrder's existence check.
            string number = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                number = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            OrderSqlResult sqlResult = new OrderSqlResult();
            sqlResult.IsSuccess = false;
            // Returns null when a bill with this number and VchType exists, which AddErpOrder
            // reports as "" (already present).
            DataTable dataTable = ExistsBill(db, number, VchType);
            if (dataTable != null && dataTable.Rows.Count != 0)
            {
                //订单存在
                return null;
            }
            else
            {
                OrderFZHelper instance = OrderFZHelper.Instance;
                DataTable tvpDlyndxOrder = instance.GetTvpDlyndxOrder();
                DataRow dataRow = tvpDlyndxOrder.NewRow();
                // This writes a fixed branch id into the caller's erpcfg object, and
                // GetAddOrderDetail sets the same value again for the detail rows.
                erpcfg.STypeId = "0000100001";
                dataRow["BillType"] = 0;
                dataRow["Vchcode"] = vchcode;
                // The bill date is the order's creation date, or today when createTime cannot be
                // read; ToDate uses the same rule.
                dataRow["Date"] = index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                dataRow["Number"] = number;
                dataRow["VchType"] = VchType;
                dataRow["BtypeId"] = erpcfg.BTypeId;
                dataRow["BranchId"] = erpcfg.STypeId;
                dataRow["BranchId2"] = "";
                dataRow["EtypeId"] = erpcfg.ETypeId;
                dataRow["KtypeId"] = erpcfg.KTypeId;
                dataRow["KtypeId2"] = "";
                dataRow["DtypeId"] = erpcfg.DTypeId;
                dataRow["IfCheck"] = '0';
                dataRow["Checke"] = "";
                dataRow["Period"] = 0;
                dataRow["Account"] = "";
                dataRow["InputNo"] = "00000";
                dataRow["ToDate"] = index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                dataRow["IsOver"] = 0;
                dataRow["TransferNumber"] = 0;
                dataRow["UserOver"] = 0;
                dataRow["VipCardId"] = erpcfg.VipCardID;
                dataRow["VipDiscount"] = 100m;
                dataRow["CardNo"] = "";
                dataRow["ForeignVchcode"] = 0;
                dataRow["SiteId"] = 0;
                // Summary and buyer comment are each cut to at most 255 characters before they are
                // stored.
                dataRow["Summary"] = OrderImportUtil.GetCommentStr(index, cfg, 255);
                dataRow["Comment"] = OrderImportUtil.SubOrderCommentLength(index.buyerMemo, 255);
                dataRow["IfAudit"] = 2;
                dataRow["Xw_Vsf1"] = "";
                dataRow["Xw_Vsf2"] = "";
                dataRow["Xw_Vsf3"] = "";
                dataRow["Xw_Vsf4"] = "";
                dataRow["Xw_Vsf5"] = "";
                dataRow["PHID"] = 0;
                dataRow["Subscription"] = 0m;
                dataRow["BranchId3"] = "";
                dataRow["PosUpLoad"] = 0;
                // The header quantity is the order's itemsQty, or 0 when it is missing, not a sum
                // of the detail rows.
                dataRow["Qty"] = index.itemsQty.ToDecimalIfNull(0.0m);
                dataRow["ToQty"] = 0m;
                dataRow["NtfQty"] = 0m;
                dataRow["BackQty"] = 0m;
                dataRow["TypeItem"] = 0;
                dataRow["SourceVchType"] = 0;
                dataRow["BillSource"] = "";
                dataRow["OgnVchCode"] = "0";
                dataRow["Transit"] = "";
                dataRow["Address"] = index.addAddr;
                dataRow["LinkMan"] = index.addName;
                dataRow["LinkTel"] = index.addMobile;
                // CreateDate records the time of import, while Date and ToDate carry the order's
                // own date.
                dataRow["CreateDate"] = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                tvpDlyndxOrder.Rows.Add(dataRow);
                return tvpDlyndxOrder;
            }
        }

        /// <summary>
        /// 订单商品详情数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg">对接信息配置</param>
        /// <param name="erpcfg">erp基本信息</param>
        /// <param name="indexId">单据头id</param>
        /// <param name="order">单据信息</param>
        /// <param name="BillDate">单据日期</param>
        /// <returns></returns>
        public virtual List<DataTable> GetAddOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, long indexId, OrderIndexResult order, DateTime BillDate, out string ErrorMsg)
        {
            // Builds the two detail tables for one order. Lines with the same product, colour, tax
            // price and gift flag are merged into one tvpBakDlyOrder row, while every order line
            // still gets its own size/colour row in tvpBakDlyOrderDetail.
            List<DataTable> tables = new List<DataTable>();
            ErrorMsg = "";
            List<OrderDetailResult> list = order.orderItems;
            //仓库
            List<RaldalinStorageRelations> kTypelist = OrderImportUtil.GetKTypeList(db, cfg, list);
            // The accounting period is read once and stamped on every main detail row.
            string period = GetPeriod(db);
            decimal amount_more = order.pmtFee.ToDecimalIfNull(0.0m) + order.couponFaceValue.ToDecimalIfNull(0.0m);
            DataTable tvpBakDlyOrder = OrderFZHelper.Instance.GetTvpBakDlyOrder();
            DataTable tvpBakDlyOrderDetail = OrderFZHelper.Instance.GetTvpBakDlyOrderDetail();
            //添加订单明细档
            //处理订单明细档数据
            Dictionary<string, int> rowIndexes = new Dictionary<string, int>(); //合并行索引
            int rowCount = 0;
            for (int j = 0, len = list.Count; j < len; j++)
            {
                // Each SKU must have an ERP product mapping. The first unmapped line stops the
                // whole order by returning null, with ErrorMsg naming that SKU.
                DataRow row = new Product().GetPtypeBySkuID(db, cfg.shopID, list[j].skuId, list[j].skuOwnerID);
                if (row == null)
                {
                    ErrorMsg = "商品：【" + list[j].skuName + "】" + "未设置商品对应关系";
                    return null;
                }
                var typeid = row["typeId"].ToString();
                var erpColorId = row["ErpColorId"].ToString();
                var erpSizeId = row["ErpSizeId"].ToString();
                string c3_cspz = row["cspz"].ToString();
                string retailPrice = row["RetailPrice"].ToString();

                decimal taxRate = 0m;
                // With taxRate fixed at 0 the ratio is 0, so for price 12.5 and total 25 the code
                // gives taxPrice 12.5, taxAmount 0 and taxTotal 25.
                decimal taxRatio = taxRate / 100m;
                decimal taxPrice = list[j].price.ToDecimal(decimal.Zero) * (1m + taxRatio);
                decimal taxAmount = list[j].price.ToDecimal(decimal.Zero) * taxRatio;
                decimal taxTotal = list[j].total.ToDecimal(decimal.Zero) * (1m + taxRatio);
                // A line counts as a gift when productType is "1" or its price is zero, so gift
                // and paid lines of the same item never merge.
                int isGift = (list[j].productType == "1" || list[j].price.ToDecimal(decimal.Zero) == decimal.Zero) ? 1 : 0;
                // Size is not part of the key. For example, the same product in the same colour at
                // price 10, in sizes M and L with qty 1 each, becomes one main row with Qty 2 and
                // total 20, plus two size rows that both have PHRows "1".
                var old_key = string.Format("{0}_{1}_{2}_{3}", typeid, erpColorId, taxPrice, isGift);

                DataRow dataRow;
                if (rowIndexes.ContainsKey(old_key))
                {
                    int row_index = rowIndexes[old_key];
                    // Merged values are read back as strings, parsed as decimals (0 if unreadable)
                    // and added to. Qty, total, discounttotal, BargainTotal and Tax_total
                    // accumulate; price fields keep the first line's values.
                    tvpBakDlyOrder.Rows[row_index]["Qty"] = tvpBakDlyOrder.Rows[row_index]["Qty"].ToString().ToDecimalIfNull(0.0m) + list[j].qty.ToDecimal();
                    tvpBakDlyOrder.Rows[row_index]["total"] = tvpBakDlyOrder.Rows[row_index]["total"].ToString().ToDecimalIfNull(0.0m) + list[j].total.ToDecimal();
                    tvpBakDlyOrder.Rows[row_index]["discounttotal"] = tvpBakDlyOrder.Rows[row_index]["discounttotal"].ToString().ToDecimalIfNull(0.0m) + list[j].total.ToDecimal();
                    tvpBakDlyOrder.Rows[row_index]["BargainTotal"] = tvpBakDlyOrder.Rows[row_index]["BargainTotal"].ToString().ToDecimalIfNull(0.0m) + taxTotal;
                    tvpBakDlyOrder.Rows[row_index]["Tax_total"] = tvpBakDlyOrder.Rows[row_index]["Tax_total"].ToString().ToDecimalIfNull(0.0m) + taxTotal;
                    // The size row of a merged line points at the existing main row through
                    // row_index, not at a new one.
                    GetaddOrderDetail2(row_index, indexId, list[j], erpSizeId, erpColorId, taxTotal, taxAmount, tvpBakDlyOrderDetail);
                    continue;
                }

                #region 组装详情数据
                dataRow = tvpBakDlyOrder.NewRow();
                // The same fixed branch id as the header is used for both BranchId and AtypeId on
                // the main rows.
                erpcfg.STypeId = "0000100001";
                dataRow["BillType"] = 0;
                dataRow["DlyOrder"] = 0;
                dataRow["Vchcode"] = indexId;
                dataRow["Vchtype"] = VchType;
                dataRow["BranchId"] = erpcfg.STypeId;
                dataRow["AtypeId"] = erpcfg.STypeId;
                dataRow["BtypeId"] = erpcfg.BTypeId;
                dataRow["EtypeId"] = erpcfg.ETypeId;
                // The warehouse is chosen per line from its StorageId through the storage
                // relations loaded above, so lines of one order can go to different warehouses.
                string ktypeid = OrderImportUtil.GetKType(cfg, erpcfg, kTypelist, list[j].StorageId);
                dataRow["KtypeId"] = ktypeid;
                dataRow["Dtypeid"] = erpcfg.DTypeId;
                dataRow["PtypeId"] = typeid;
                dataRow["Qty"] = list[j].qty.ToDecimal();
                dataRow["Discount"] = 100;
                dataRow["DiscountPrice"] = list[j].price;
                dataRow["Qty"] = list[j].qty.ToDecimal();
                dataRow["Discount"] = 100;
                dataRow["DiscountPrice"] = list[j].price;
                dataRow["VipCardId"] = erpcfg.VipCardID;
                dataRow["VipDiscount"] = 100;
                dataRow["CostPrice"] = "0";
                dataRow["CostTotal"] = "0";
                dataRow["RetailPrice"] = retailPrice;
                dataRow["Price"] = list[j].price;
                dataRow["Total"] = list[j].total.ToDecimal();
                dataRow["Date"] = BillDate.ToString("yyyy-MM-dd");
                dataRow["Period"] = period;
                dataRow["Tax"] = taxRate;
                dataRow["TaxPrice"] = taxPrice;
                dataRow["TaxTotal"] = "0";
                dataRow["Tax_total"] = taxTotal;
                dataRow["discounttotal"] = list[j].total.ToDecimal();
                dataRow["CostMode"] = 0;
                dataRow["unit"] = 0;
                dataRow["ToQty"] = 0;
                dataRow["IsOver"] = 0;
                dataRow["Colorid"] = erpColorId;
                dataRow["IfSupply"] = 0;
                dataRow["Convert"] = taxAmount;
                dataRow["BargainTotal"] = taxTotal;
                dataRow["SaleTrait"] = "";
                dataRow["PackCode"] = "";
                dataRow["PackRate"] = 0;
                dataRow["PackQty"] = 0;
                dataRow["Comment"] = list[j].buyerMemo;
                dataRow["RowOrderNew"] = 0;
                dataRow["RowOrder"] = 0;
                dataRow["CustValue1"] = "";
                dataRow["CustValue2"] = "";
                dataRow["CustValue3"] = "";
                dataRow["CustValue4"] = "";
                dataRow["CustValue5"] = "";
                dataRow["CustValue6"] = "";
                dataRow["OpID"] = 1;
                dataRow["UnitRate"] = 1;
                dataRow["SingleUnit"] = 0;
                // phRows is the 1-based position of this main row and matches the PHRows value
                // written on its size rows. rowCount only grows when a new main row is added, not
                // when a line is merged.
                dataRow["phRows"] = (rowCount + 1).ToString();
                dataRow["NtfQty"] = 0;
                dataRow["BackQty"] = 0;
                dataRow["Tax_Price"] = taxPrice;
                dataRow["DUQTY"] = 0;
                tvpBakDlyOrder.Rows.Add(dataRow);
                GetaddOrderDetail2(rowCount, indexId, list[j], erpSizeId, erpColorId, taxTotal, taxAmount, tvpBakDlyOrderDetail);
                // The key is recorded only after the row is added, so later lines with the same
                // key merge into it.
                rowIndexes[old_key] = rowCount;

                rowCount++;
                #endregion
            }

            // The order of adding matters: AddErpOrder reads index 0 as tvpBakDlyOrder and index 1
            // as tvpBakDlyOrderDetail.
            tables.Add(tvpBakDlyOrder);
            tables.Add(tvpBakDlyOrderDetail);
            return tables;
        }

        /// <summary>
        /// Adds one size/colour row for a single order line. Its PHRows is rowIndex + 1, which
        /// links it to the main row whose phRows has the same value.
        /// </summary>
        public virtual void GetaddOrderDetail2(int rowIndex, long billIndexId, OrderDetailResult details, string sizeid,
           string colorid, decimal tax_total, decimal convert, DataTable dt)
        {
            DataRow dr = dt.NewRow();
            dr["DlyOrder"] = 0;
            dr["VchCode"] = billIndexId;
            dr["SizeID"] = sizeid;
            dr["ColorID"] = colorid;
            // Quantity and total come from this order line alone, even when its main row holds
            // merged totals.
            dr["Qty"] = details.qty;
            dr["ToQty"] = 0;
            dr["CostTotal"] = 0;
            dr["DiscountTotal"] = 0;
            dr["Convert"] = convert;
            dr["bargaintotal"] = tax_total;
            dr["Tax_Total"] = tax_total;
            dr["TaxTotal"] = 0;
            dr["Total"] = details.total;
            dr["PHRows"] = (rowIndex + 1).ToString();
            dr["NtfQty"] = 0;
            dr["BackQty"] = 0;
            dr["DUQTY"] = 0;
            dt.Rows.Add(dr);
        }

        /// <summary>
        /// 订单是否已存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode">单号</param>
        /// <param name="billType">类型</param>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            // The bill number and type are passed as parameters. Any returned row means the bill
            // exists; callers test for a non-empty table.
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);
            return db.GetDataTable("select number from DlyNdxOrder where number=@billcode and VchType=@BillType");
        }
        /// <summary>
        /// 获取当前期间
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual string GetPeriod(IDataBase db)
        {
            // Reads the current period from sysdata and returns "0" when no row is found.
            string commandText = "select top 1 SubValue from sysdata where SubName='period'";
            DataTable dataTable = db.GetDataTable(commandText);
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                return "0";
            }
            return dataTable.Rows[0]["SubValue"].ToString();
        }

        /// <summary>
        /// Deletes the ERP order bill of a mall order. Returns true when there is nothing to delete
        /// (no matching uncancelled order with a bill of this VchType) and false when either
        /// procedure returns a negative value.
        /// </summary>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            string sql_v = @"select a.orderID,a.erpOrderNo,issync,b.vchcode
                            from RaldalinNewOrder a
                            inner join DlyNdxOrder b on a.erpOrderNo = b.Number
                            where a.isCancel=0 and b.Vchtype=@Vchtype and a.shopId=@ShopId and a.orderID=@orderID";
            db.AddInParam("ShopId", cfg.shopID);
            db.AddInParam("orderID", order.orderID);
            db.AddInParam("Vchtype", VchType);
            DataRow dr_v = db.GetDataRow(sql_v);
            if (dr_v == null)
                return true;
            long vchcode = dr_v["vchcode"].ToInt64IfNull(0);
            db.AddInParam("TbName", "DlyNdxOrder");
            db.AddInParam("vchcode", vchcode);
            db.AddInParam("Operater", "00000");
            db.AddReturnParam();
            // DeleteAllBill removes the bill identified by table name and vchcode. A negative
            // return stops the method before the quantity update.
            db.ExecProc("DeleteAllBill");
            int result = db.GetReturnValue<int>();
            // Clears the parameters from the delete call so they are not sent to the next
            // procedure.
            db.ClearParam();
            if (result < 0)
                return false;

            db.AddInParam("Vchcode", vchcode);
            // Sign -1 tells BillOrderMergeUpdateVirtualQty to reverse the deleted bill's effect on
            // quantities for this vchcode.
            db.AddInParam("sign", -1);
            db.AddReturnParam();
            db.ExecProc("BillOrderMergeUpdateVirtualQty");
            if (db.GetReturnValue<int>() < 0)
                return false;
            return true;
        }

        /// <summary>
        /// 获取出入库数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="orderId"></param>
        /// <param name="erpOrder"></param>
        /// <returns></returns>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // The first result set lists ERP stock-out lines (vchtype 11, draft 2, redword 'F')
            // that come from this order bill (vchtype 8, matched by number) and have no callback
            // recorded yet. It keeps only SKUs whose mall item still has erpQty below qty. The
            // second set lists those mall items in itemID and goodsType order.
            string sql = @"select 
                                a.PtypeId,
                                ad.Qty,
                                p.rec as Pid,
                                q.EcShopSkuID,
                                a.Ptypestate AS IsGift,
                                q.OwnerID,
                                ad.SizeID,
                                ad.ColorID,
                                bill.Number as ErpOrderId
                            from dlydata a
                            inner join dlydatadetail ad on a.DlyOrder=ad.DlyOrder
                            inner JOIN dlyndx bill on  a.vchcode=bill.vchcode and bill.vchtype=11
                            inner join ptype p on  a.PtypeId=p.typeid
                            inner join RaldalinProductRelationsDetail q on p.rec=q.ErpProductID  and q.shopID=@shopID and ad.ColorId=q.ErpColorId and ad.SizeID=q.ErpSizeId
                            where q.EcShopSkuID  in(select  goodsID  from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID)
                            and  a.vchcode in(
                                select a1.vchcode
                                from dlydata  a1
                                inner JOIN dlyndx b1 on  a1.vchcode=b1.vchcode and b1.vchtype=11
                                inner join DlyNdxOrder o1 on a1.OrdVchcode=o1.Vchcode and o1.vchtype=8
                                where b1.vchtype=11 and b1.draft=2 and a1.redword='F'
                                and Not EXISTS(select id from RaldalinOrderM2CallBack where erpOrderNo=b1.number)
                                and o1.Number=@erpBillcode
                            );";
            sql += " select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            DataSet ds = db.GetDataSet(sql);
            OrderCallBackParam param = new OrderCallBackParam
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1],
            };
            // ErpDt is copied before GetOrderItems runs and put back afterwards, so the returned
            // ErpDt holds the rows as queried whatever GetOrderItems does to param.ErpDt.
            DataTable dt1 = ds.Tables[0].Copy();
            param.ecdt = OrderCallBackUtil.GetOrderItems(param);
            param.ErpDt = dt1;
            return param;
        }

        /// <summary>
        /// 获取非同步订单（进入砍单环节）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // Lists orders to sync: issync 0 or 2, fewer than 6 failures, NextSyncTime not later
            // than now, and at least one stock-out (vchtype 11, draft 2) made from the order bill
            // with no callback recorded yet. Newest orders come first. shopId is an int and
            // VchType a constant when they are formatted into the SQL.
            string times = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string sql = string.Format(@"select orderID,erpOrderNo,issync,b.ktypeid as storageID,a.AssignId,a.parentOrderId
                            from  RaldalinNewOrder a 
                            inner join DlyNdxOrder b on a.erpOrderNo=b.Number 
                            where (a.issync=0 or a.issync=2)  
                            and a.shopId={0} and b.vchtype={1} 
                            AND EXISTS(select a1.vchcode
                                       from dlydata  a1
                                       inner JOIN dlyndx b1 on  a1.vchcode=b1.vchcode and b1.vchtype=11 and b1.draft=2
                                       where a1.OrdVchcode=b.Vchcode
                                       and Not EXISTS(select id from RaldalinOrderM2CallBack where erpOrderNo=b1.number))
                            and a.faileCount<6 and a.NextSyncTime<='{2}' 
                            order by id desc", shopId, VchType, times);
            List<RaldalinNewOrder> list = db.GetEntityList<RaldalinNewOrder>(sql);
            return list;
        }
    }
}

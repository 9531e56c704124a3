/*
 * Imports shop orders into the ERP as draft sales bills. ImportOrder runs addErpOrder once per
 * order under a mutex keyed by the order ID, and ImportOrderByLog fetches one logged order again
 * from the shop API and sends it down the same path. addErpOrder reads the ERP settings through
 * the shop's config, picks the customer and the employee, and then in one transaction writes the
 * header (addOrderIndex), the item lines (addOrderDetail), an optional freight line
 * (addOrderDetailDlyFee) and the order relation. Any failure rolls the whole bill back. Results
 * travel as strings: "1" means imported, "" means the bill already exists, and anything else means
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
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

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.Base
{
    /// <summary>
    /// Imports shop orders as draft sales bills (vchtype 11): a header row in DlyNdx and detail
    /// rows in BakDly. The version classes override the header, detail and period writers.
    /// </summary>
    public class Order : IOrder
    {
        /// <summary>
        /// 单据类型为 销售单（11）
        /// </summary>
        public virtual string billtype => "11";

        /// <summary>
        /// 下单: one mutex-guarded import per order, counted as success ("1"), existing ("") or failure.
        /// </summary>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            // A null or empty list returns a result with every count at zero.
            ImportOrderResult result = new ImportOrderResult();
            if (orders == null || orders.Count == 0)
            {
                return result;
            }
            foreach (var order in orders)
            {
                // Each order gets its own copy of the config, and that copy is what addErpOrder
                // and callEvent see for this order.
                var cloneCfg = (RaldalinConfig)cfg.Clone();
                // The mutex is keyed by order ID, so two runs on the same order run one after the
                // other. The second run then finds the bill through ExistsBill and reports "".
                string msg = MutexHelper.GetMutexExec(order.orderID, new MutexHelperAction(addErpOrder), cloneCfg, JobbatchId, order);
                // Example: a batch returns "1", "" and "0". That gives successCount 1, existCount
                // 1 and failCount 1.
                switch (msg)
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
                // Orders that already existed are reported to callEvent as successful, the same as
                // new imports.
                callEvent(cloneCfg, order, msg == "1" || msg == "");
            }
            return result;
        }

        /// <summary>
        /// 通过日志导入订单
        /// </summary>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var logDal = new RALDALINOrderLogDal();
            // The log is looked up by both its ID and the shop, so a log ID from another shop
            // gives "日志不存在".
            var log = logDal.GetModel(db, logId, cfg.shopID);
            if (log == null)
            {
                return "日志不存在";
            }
            var sdk = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            var pair = new Dictionary<string, string>();
            pair["orderID"] = log.OrderId;
            // The order is fetched again by its shop order ID, so the import uses the shop's
            // current data, not data stored in the log.
            var orders = sdk.OrderGetAll(pair);
            if (orders == null || orders.result.orders.Count == 0)
            {
                return "商城订单已不存在";
            }
            // Batch ID 0 marks a single retry. The two-argument overload derives the ERP number
            // from the order ID, the same as a batch import does.
            var result = addErpOrder(cfg, 0, orders.result.orders[0]);
            // An existing bill ("") counts as done, so the log is still marked with state 1.
            if (result != "1" && result != "")
            {
                return "同步失败";
            }
            logDal.UpdateState(db, logId, 1, log.OrderId, cfg.shopID.ToString());
            // Here "0" means success, unlike addErpOrder, where "0" means failure.
            return "0";
        }

        /// <summary>
        /// 导入ERP订单, numbered from the shop order ID.
        /// </summary>
        public override string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            // The number depends only on the order ID and the shop ID. A re-import therefore
            // produces the same number, and ExistsBill can catch it.
            return addErpOrder(cfg, JobbatchId, order, OrderImportUtil.getErpNumber(order.orderID, cfg.shopID));
        }

        /// <summary>
        /// 导入ERP订单: header, details, freight line and order relation in one transaction.
        /// Returns "1" imported, "" the bill already exists, "0" failed (logged).
        /// </summary>
        public override string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            var logDal = new RALDALINOrderLogDal();
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                var erpBase = SyncFactory.GetConfig(cfg.shopID.ToString());
                // GetErpType returns null when the configured customer, warehouse or employee is
                // missing or is not a leaf record.
                RaldalinConfigErp erpcfg = erpBase.GetErpType(db, cfg);
                if (erpcfg == null)
                {
                    // Even when the settings are not usable, a bill that already exists is
                    // reported as existing rather than as a failure.
                    var exists = ExistsBill(db, ErpOrderNo, billtype);
                    if (exists != null && exists.Rows.Count > 0)
                    {
                        return "";
                    }
                    logDal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return "0";
                }
                // A customer linked to the shop user replaces the configured default, including
                // the settlement customer BTypeId2.
                var btype = erpBase.GetErpBtypeByEcShopUserId(db, cfg.shopID, order.userID);
                if (btype != null && !string.IsNullOrEmpty(btype.BtypeID))
                {
                    erpcfg.BTypeId = btype.BtypeID;
                    erpcfg.BTypeId2 = btype.BtypeID2;
                }
                // The employee is resolved before the transaction starts, from the settings, the
                // linked customer and the order.
                erpcfg.ETypeId = OrderImportUtil.GetEtypeID(db, erpcfg, btype, cfg, order);
                // The transaction starts only after all the lookups. Every write after this point
                // is undone on any failure.
                db.BeginTransaction();
                int indexId = addOrderIndex(db, cfg, erpcfg, order, ErpOrderNo);
                // -1 comes from addOrderIndex when the number already exists. The attempt is
                // rolled back and reported as existing.
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                // 0 means the insert produced no identity value.
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }
                // Item lines are written first. The freight line is only attempted when every item
                // line succeeded, so the first failure message stops the chain.
                string msg = addOrderDetail(db, cfg, erpcfg, indexId, order.orderItems, order.createTime.ToDateTimeIfNull());
                if (string.IsNullOrEmpty(msg))
                {
                    msg = addOrderDetailDlyFee(db, cfg, erpcfg, indexId, order, order.createTime.ToDateTimeIfNull());
                }
                if (!string.IsNullOrEmpty(msg))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, msg, 2, "0");
                    return "0";
                }
                // The relation ties the shop order to ErpOrderNo. If it fails, the header and the
                // lines already written are undone as well.
                if (!new RaldalinOrderDal().addRelation(db, cfg, order, ErpOrderNo))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }
                // The success log receives db and is written before the commit.
                logDal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功，ERP单据编号：" + ErpOrderNo, 1, ErpOrderNo, db);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception undoes the transaction and is logged with level 3. The method then
                // falls through and returns "0".
                db.RollbackTransaction();
                logDal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0");
            }
            return "0";
        }

        /// <summary>
        /// 会计期间: the month number, for example "6".
        /// </summary>
        public virtual string getPeriod()
        {
            // The month comes from the import time, not from the bill date. An order created in
            // May but imported in June gets "6".
            return DateTime.Now.Month.ToString();
        }

        /// <summary>
        /// 获取订单税率: the system-wide rate from T_GBL_SysDataCW (0 when not set), read as the
        /// order bill (OrderM2) reads it.
        /// </summary>
        public virtual decimal GetOrderTax(IDataBase db, string typeId)
        {
            // The typeId argument is passed on to OrderM2.
            return new OrderM2().GetOrderTax(db, typeId);
        }

        /// <summary>
        /// 商品税率: rate (percent) of each product, keyed by the product's rec.
        /// </summary>
        public virtual Dictionary<string, decimal> GetOrderTaxByRecs(IDataBase db, IEnumerable<string> recs)
        {
            var result = new Dictionary<string, decimal>();
            // A null input is treated as empty. Blank recs are dropped and duplicates removed, so
            // each rec gets exactly one parameter.
            var list = (recs ?? Enumerable.Empty<string>()).Where(r => !string.IsNullOrEmpty(r)).Distinct().ToList();
            if (list.Count == 0)
            {
                return result;
            }
            var names = new List<string>();
            // Each rec becomes a named parameter (@rec0, @rec1, …), and only these names are
            // joined into the IN list. For example, ["12","12",""] gives only @rec0.
            for (int i = 0; i < list.Count; i++)
            {
                db.AddInParam("rec" + i, list[i]);
                names.Add("@rec" + i);
            }
            var dt = db.GetDataTable("select rec, isnull(tax,0) as tax from ptype where rec in (" + string.Join(",", names) + ")");
            foreach (DataRow row in dt.Rows)
            {
                // A null tax is read as 0. A rec with no ptype row is simply absent from the
                // dictionary.
                result[row["rec"].ToString()] = row["tax"].ToDecimalIfNull(0);
            }
            return result;
        }

        /// <summary>
        /// 获取订单单位ID (1 base unit) unless unit matching is on.
        /// </summary>
        public virtual int GetUnitID(RaldalinConfig cfg, RaldalinProductRelations ptype, string MaxUnitName, decimal rate)
        {
            // Unit 1 is used whenever unit matching is off, whatever the unit name and rate are.
            return OrderImportUtil.isMatchUnit(cfg) ? GetUnitID(ptype, MaxUnitName, rate) : 1;
        }

        /// <summary>
        /// 获取订单单位ID: 3 when the second big unit matches name and rate, 2 for the first, else 1
        /// (the order bill's rule).
        /// </summary>
        public virtual int GetUnitID(RaldalinProductRelations ptype, string MaxUnitName, decimal rate)
        {
            return new OrderM2().GetUnitID(ptype, MaxUnitName, rate);
        }

        /// <summary>
        /// 判断单据是否存在 (by Number or UserDefined03): sale and purchase bills both stand in
        /// DlyNdx, so this is the purchase bill's lookup.
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            return new Buy().ExistsBill(db, billCode, billType);
        }

        /// <summary>
        /// 通过ID获取ERP单据编号 (DlyNdx, as for the purchase bill)
        /// </summary>
        public virtual string GetErpOrderNoById(IDataBase db, int vchcode)
        {
            return new Buy().GetErpOrderNoById(db, vchcode);
        }

        /// <summary>
        /// 添加订单主表: returns the new vchcode, -1 when the bill exists, 0 when the insert fails.
        /// </summary>
        public virtual int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            // An empty ErpOrderNo falls back to the same number addErpOrder would derive.
            string number = string.IsNullOrEmpty(ErpOrderNo) ? OrderImportUtil.getErpNumber(index.orderID, cfg.shopID) : ErpOrderNo;
            // The existence check runs again inside the transaction, just before the insert.
            var exists = ExistsBill(db, number, billtype);
            if (exists != null && exists.Rows.Count > 0)
            {
                return -1;
            }
            string sql = @"INSERT INTO [DlyNdx] ([Date],[number],[VchType],[summary],[btypeid],[etypeid],[ktypeid],[ktypeid2],[ifcheck],[period],
                                [inputno],[draft],[redword],[redold],[BillTotal],[Total],[Acc],[UserDefined01],[UserDefined03],[AuditLeveal],
                                [DifAtype],[settlebtypeid],[ParVchtype],[UserDefined06],[UserDefined07])
                           VALUES (@Date,@number,@VchType,@summary,@btypeid,@etypeid,@ktypeid,@ktypeid2,@ifcheck,@Period,
                                @inputno,@draft,@redword,@redold,@BillTotal,@Total,@Acc,@UserDefined01,@UserDefined03,@AuditLeveal,
                                @DifAtype,@settlebtypeid,@ParVchtype,@UserDefined06,@UserDefined07);select @@IDENTITY;";
            // The comment is built with a limit of 255 and then shortened to 250.
            string summary = OrderImportUtil.SubOrderCommentLength(OrderImportUtil.GetCommentStr(index, cfg, 255), 250);
            var helper = new CMOrderIndexHelper(cfg, erpcfg, index);
            // The bill date is the order's creation day, or today when createTime is empty. Only
            // the date part is kept.
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("number", number);
            db.AddInParam("VchType", billtype);
            db.AddInParam("summary", summary);
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            // The header period is the current year and month as six digits. The detail rows use
            // getPeriod, which gives the month alone.
            db.AddInParam("Period", DateTime.Now.ToString("yyyyMM"));
            db.AddInParam("inputno", erpcfg.EtypeInfo?.EFullName);
            // draft 1 saves the bill as a draft.
            db.AddInParam("draft", 1);
            db.AddInParam("redword", "F");
            db.AddInParam("redold", "F");
            db.AddInParam("BillTotal", helper.BillTotal);
            db.AddInParam("Total", helper.total);
            db.AddInParam("Acc", 1);
            db.AddInParam("UserDefined01", index.dlyCorpName);
            // The number is also stored in UserDefined03, which is the second field ExistsBill
            // matches on.
            db.AddInParam("UserDefined03", number);
            db.AddInParam("AuditLeveal", 0);
            // With a fee above 0, the difference account comes from the helper. Fixed defaults are
            // used when its Atype is null or its Rec is not above 0. With no fee, both fields are
            // left empty or "0".
            if (helper.fee > 0)
            {
                db.AddInParam("ifcheck", helper.difatype.Atype ?? "0000400006");
                db.AddInParam("DifAtype", helper.difatype.Rec > 0 ? helper.difatype.Rec : 25);
            }
            else
            {
                db.AddInParam("ifcheck", "");
                db.AddInParam("DifAtype", "0");
            }
            db.AddInParam("settlebtypeid", erpcfg.BTypeId2);
            db.AddInParam("ParVchtype", billtype);
            string addAddr = "收货地址：" + index.addAddr;
            // The prefixed address is cut to 50 characters, and the prefix counts toward that
            // limit.
            db.AddInParam("UserDefined06", addAddr.Length > 50 ? addAddr.Substring(0, 50) : addAddr);
            db.AddInParam("UserDefined07", "支付方式：" + index.payName);
            // select @@IDENTITY returns the new vchcode. A null or unreadable result becomes 0,
            // which the caller treats as failure.
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
        }

        /// <summary>
        /// 详情插入sql: the BakDly row the order bill (OrderM2) writes too.
        /// </summary>
        public virtual string detailSql => new OrderM2().detailSql;

        /// <summary>
        /// 添加订单详细: one BakDly row per item; returns "" or the message of the first failure.
        /// </summary>
        public override string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            // Warehouse and product relations are loaded once for all items. The loop then only
            // searches these lists.
            List<RaldalinStorageRelations> ktypeList = OrderImportUtil.GetKTypeList(db, cfg, details);
            var productList = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details)
                .ptype.ToEntitiyList<RaldalinProductRelations>();
            foreach (var detail in details)
            {
                // The match compares the relation's EcShopSkuID, as text, with the item's skuId.
                var ptype = productList.Find(x => x.EcShopSkuID.ToString() == detail.skuId);
                // A single unmapped SKU fails the whole order. Lines already inserted are undone
                // by the caller's rollback.
                if (ptype == null || string.IsNullOrEmpty(ptype.ERPType))
                {
                    return "商品：【" + detail.skuName + "】未设置商品对应关系";
                }
                var ptypeInfo = new PtypeInfo { traceSalePrice = ptype.TraceSalePrice };
                // A rate is looked up only when OrderTaxType is above 0. Otherwise ptypeInfo.tax
                // keeps its default value.
                if (cfg.OrderTaxType > 0)
                {
                    ptypeInfo.tax = GetOrderTax(db, ptype.ERPType);
                }
                // CMOrderTaxHelper supplies the quantity, prices, discount, tax amounts and unit
                // used in the line below.
                var tax = new CMOrderTaxHelper(detail, ptypeInfo, cfg, ptype);
                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                // The warehouse is chosen per item, from the storage relations, the product and
                // the configured default.
                db.AddInParam("ktypeid", CMOrderImportUtil.GetMatchWarehouse(cfg, erpcfg, ptype, ktypeList, detail));
                db.AddInParam("ptypeId", ptype.ERPType);
                db.AddInParam("Qty", tax.qty);
                db.AddInParam("discount", tax.disCount);
                db.AddInParam("DiscountPrice", tax.disPrice);
                db.AddInParam("Discounttotal", tax.disMoney);
                db.AddInParam("CostTotal", tax.Money);
                db.AddInParam("CostPrice", tax.Price);
                db.AddInParam("Blockno", "");
                db.AddInParam("goodsno", 0);
                db.AddInParam("Price", tax.Price);
                db.AddInParam("total", tax.Money);
                db.AddInParam("tax", tax.tax.ToString());
                db.AddInParam("TaxPrice", tax.TaxedPrice);
                db.AddInParam("TaxTotal", tax.TaxMoney);
                db.AddInParam("Tax_total", tax.TaxedMoney);
                db.AddInParam("Comment", detail.buyerMemo);
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("usedtype", 1);
                db.AddInParam("period", getPeriod());
                db.AddInParam("vchtype", billtype);
                db.AddInParam("Projectid", "00001");
                db.AddInParam("Costmode", 0);
                db.AddInParam("Redword", "F");
                db.AddInParam("unit", tax.unitId);
                // DetailSign is 1 only when productType is 1. A missing or unreadable productType
                // gives 0.
                db.AddInParam("DetailSign", detail.productType.ToInt32IfNull(0) == 1 ? 1 : 0);
                // Insertion stops at the first failed row and names its SKU.
                if (!db.ExecSQL(detailSql))
                {
                    return "导入订单明细失败【" + detail.skuName + "】";
                }
            }
            return "";
        }

        /// <summary>
        /// 添加订单运费明细: one untaxed line of quantity 1 when a freight product is set and the fee is above 0.
        /// </summary>
        public override string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            // An empty or unreadable freight fee is treated as 0.
            decimal dlyFee = index.dlyFee.ToDecimalIfNull(0);
            // With no freight product configured, or a fee of 0 or less, no line is written and ""
            // is returned, meaning no error.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0)
            {
                return "";
            }
            db.AddInParam("vchcode", indexId);
            // The freight line uses a fixed account ID, while item lines leave atypeid empty.
            db.AddInParam("atypeid", "0000100001");
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            // DlyFeePTypeId is "" when GetErpType could not find the configured freight product,
            // and the line is still written with it.
            db.AddInParam("ptypeId", erpcfg.DlyFeePTypeId);
            db.AddInParam("Qty", 1);
            // With discount 1 and no tax, every amount equals the fee. For example, a fee of 8
            // gives Price, total and Tax_total of 8 and TaxTotal 0.
            db.AddInParam("discount", 1);
            db.AddInParam("DiscountPrice", dlyFee);
            db.AddInParam("Discounttotal", dlyFee);
            db.AddInParam("CostTotal", dlyFee);
            db.AddInParam("CostPrice", dlyFee);
            db.AddInParam("Blockno", "");
            db.AddInParam("goodsno", 0);
            db.AddInParam("Price", dlyFee);
            db.AddInParam("total", dlyFee);
            db.AddInParam("tax", "0");
            db.AddInParam("TaxPrice", dlyFee);
            db.AddInParam("TaxTotal", 0);
            db.AddInParam("Tax_total", dlyFee);
            db.AddInParam("Comment", "");
            db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
            db.AddInParam("usedtype", 1);
            db.AddInParam("period", getPeriod());
            db.AddInParam("vchtype", billtype);
            db.AddInParam("Projectid", "00001");
            db.AddInParam("Costmode", 0);
            db.AddInParam("Redword", "F");
            db.AddInParam("unit", 1);
            db.AddInParam("DetailSign", 0);
            // The freight line uses the same detailSql as the item lines.
            return db.ExecSQL(detailSql) ? "" : "导入订单明细运费失败";
        }
    }
}

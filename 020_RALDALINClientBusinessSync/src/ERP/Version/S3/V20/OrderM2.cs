/*
 * Imports online-store orders into the ERP as sale-order bills through the S3 SDK, and answers the
 * sync jobs' ERP-side queries. ImportOrder runs AddErpOrder once per order, passing the order ID
 * to MutexHelper. AddErpOrder resolves the ERP settings and skips orders whose bill number is
 * already in Bill_OrderIndex. It then builds the bill header, the product lines and an optional
 * freight line, and sends the bill through toS3API. Only after the remote save succeeds does it
 * store the order relation and the log entry in one local transaction. The remaining members query
 * or change the ERP tables directly: orders still to sync back, orders to cancel, bill deletion,
 * callback line items and monthly bill counts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.SDK.FxS3.ModelResult;
using RALDALIN.SDK.Utility;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V20
{
    /// <summary>
    /// Every query and detail line here is tied to the Billtype constant, so a derived class with
    /// another bill type must override it consistently.
    /// </summary>
    public class OrderM2 : IOrderM2
    {
        /// <summary>
        /// Bill type written into each header and detail line and used to filter every
        /// Bill_OrderIndex query in this class.
        /// </summary>
        public const int Billtype = 300;

        /// <summary>
        /// Counts the outcome of each order from AddErpOrder's return string: "1" counts as a
        /// success, an empty string as an existing order, and anything else as a failure. Every
        /// order, whatever its outcome, is passed to callEvent.
        /// </summary>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            var result = new ImportOrderResult() { successCount = 0, failCount = 0 };
            // A null or empty list returns the zeroed counters without any database or SDK work.
            if (orders == null || orders.Count == 0)
            {
                return result;
            }
            for (int i = 0, j = orders.Count; i < j; i++)
            {
                var fun = new MutexHelperAction(AddErpOrder);
                // AddErpOrder runs through MutexHelper with the order ID as the key and cfg,
                // JobbatchId and the order as its arguments. Its string result drives the switch
                // below.
                var addres = MutexHelper.GetMutexExec(orders[i].orderID, fun, cfg, JobbatchId, orders[i]);
                switch (addres)
                {
                    case "1":
                        result.successCount++;
                        break;
                    // An empty string comes from AddErpOrder when AddOrderIndex found a bill with
                    // the same number, so the order was already imported.
                    case "":
                        result.existCount++;
                        break;
                    default:
                        result.failCount++;
                        break;
                }
                // Both a new import and an already-imported order count as skip; only failures go
                // to callEvent with false.
                var isSkip = addres == "1" || addres == "";
                callEvent(cfg, orders[i], isSkip);
            }
            return result;
        }
        /// <summary>
        /// Prefers a database object already attached to the config and falls back to one looked up
        /// by shop ID. AddErpOrder uses this, but ImportOrderByLog always calls DataBaseHelper
        /// directly.
        /// </summary>
        protected virtual IDataBase getCurrentDB(RaldalinConfig cfg)
        {
            if (cfg.currentDB != null)
            {
                return (IDataBase)cfg.currentDB;
            }
            return DataBaseHelper.GetDB(cfg.shopID.ToString());
        }
        /// <summary>
        /// Returns "1" on success, "" when the bill already exists, and "0" on any failure. Each
        /// "0" path writes a log entry through RALDALINOrderLogDal, with LogResult.Fail for rule
        /// failures and LogResult.Exception for thrown errors.
        /// </summary>
        public virtual string AddErpOrder(RaldalinConfig cfg, int jobbatchId, OrderIndexResult order)
        {
            var log = new RALDALINOrderLogDal();
            // 电商订单跟进那些值去更新erp配置
            var mydb = getCurrentDB(cfg);
            try
            {
                // 更新基础erp配置信息
                var erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(mydb, cfg);
                // Without base ERP settings no bill can be built, so the order is logged as failed
                // and stops here.
                if (erpcfg == null)
                {
                    log.addLog(cfg.shopID, jobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", (int)LogResult.Fail, "0", mydb);
                    return "0";
                }

                var orderbtypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(mydb, cfg, cfg.shopID, order);

                // The settlement unit mapped to the shop user replaces both BTypeId and BTypeId2,
                // but only when the mapping has a non-empty BtypeID; otherwise the base settings
                // stay.
                if (orderbtypeInfo != null && !string.IsNullOrEmpty(orderbtypeInfo.BtypeID))
                {
                    erpcfg.BTypeId = orderbtypeInfo.BtypeID;
                    erpcfg.BTypeId2 = orderbtypeInfo.BtypeID2;
                }

                // Loads employee details only when the mapping names an employee. AddOrderIndex
                // later prefers EtypeInfo.Erec over ETypeId for the header's EID.
                if (orderbtypeInfo != null && !string.IsNullOrWhiteSpace(orderbtypeInfo.EtypeID))
                {
                    orderbtypeInfo.EtypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetEmployeeInfoByErec(mydb, orderbtypeInfo.EtypeID);
                }

                // OrderImportUtil may replace erpcfg entirely, so CargoID is set afterwards on the
                // returned object, from the first cargo slot of the chosen warehouse.
                erpcfg = OrderImportUtil.GetOrderErpCfg(mydb, erpcfg, orderbtypeInfo, cfg, order);
                erpcfg.CargoID = GetCurrentCargoID(mydb, erpcfg.KTypeId);
                // 重新设置一下时间吧
                order.createTime = order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd 00:00:00.000");
                var ErpOrderNo = "";
                // 业务层重写该方法--验证是否存在
                var index = AddOrderIndex(mydb, cfg, order, erpcfg, ErpOrderNo);
                if (index == null)
                {
                    // 订单已经存在
                    return "";
                }
                // The out parameter here carries an error message, not a bill number. A non-empty
                // value means some line could not be mapped, and details is null in that case.
                var details = AddOrderDetail(mydb, cfg, erpcfg, order.orderItems, order.createTime.ToDateTimeIfNull(), out ErpOrderNo);
                if (!string.IsNullOrEmpty(ErpOrderNo))
                {
                    log.addLog(cfg.shopID, jobbatchId, order, ErpOrderNo, (int)LogResult.Fail, "0", mydb);
                    return "0";
                }
                // 添加运费明细
                var feeDetailItem = AddOrderDetailDlyFee(mydb, cfg, erpcfg, order, order.createTime.ToDateTimeIfNull());
                // The freight line exists only when a freight product is configured and the
                // order's delivery fee is positive.
                if (feeDetailItem != null)
                {
                    details.Add(feeDetailItem);
                }

                index.Details = details;

                // The bill is saved remotely by the SDK; nothing has been written to the local
                // database for this order before this call.
                var reuslt = toS3API(mydb, cfg, index);
                // A missing Result means the SDK call failed. The first reported error message is
                // logged, or a generic failure text when none is given.
                if (reuslt.Result == null)
                {
                    string message = "订单导入失败";
                    if (reuslt.Errors != null && reuslt.Errors.Count > 0)
                    {
                        message = reuslt.Errors.First().ErrorMessage;
                    }
                    log.addLog(cfg.shopID, jobbatchId, order, message, (int)LogResult.Fail, "0", mydb);
                    return "0";
                }

                // A Result with BillNumberid below 1 means the ERP did not create the bill, and
                // its Message is logged as the failure reason.
                if (reuslt.Result.BillNumberid < 1)
                {
                    string message = reuslt.Result.Message;
                    log.addLog(cfg.shopID, jobbatchId, order, message, (int)LogResult.Fail, "0", mydb);

                    return "0";
                }
                // The transaction covers only the local relation record and the success log, so
                // both are committed together or the relation is rolled back.
                mydb.BeginTransaction();

                var logic = new RaldalinOrderDal();
                // A failed relation insert rolls back, then writes a failure log and returns "0".
                if (!logic.addRelation(mydb, cfg.shopID, order))
                {
                    mydb.RollbackTransaction();
                    log.addLog(cfg.shopID, jobbatchId, order, "订单导入失败", (int)LogResult.Fail, "0", mydb);
                    return "0";
                }
                log.addLog(cfg.shopID, jobbatchId, order, "导入订单成功", (int)LogResult.Success, "", mydb);

                mydb.CommitTransaction();

                return "1";
            }
            catch (Exception ex)
            {
                // Any exception in the steps above is turned into a rollback plus an exception log
                // entry, and the method falls through to return "0".
                mydb.RollbackTransaction();
                log.addLog(cfg.shopID, jobbatchId, order, "导入订单引发异常:" + ex.Message, (int)LogResult.Exception, "0", mydb);
            }
            finally
            {
                // Runs on every path, including the early returns, after any commit or rollback.
                mydb.DestroyTransaction();
            }

            return "0";
        }

        /// <summary>
        /// 转化为天工接口实体
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="fxS3Order"></param>
        /// <returns></returns>

        protected virtual FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> toS3API(IDataBase db, RaldalinConfig cfg, FxERPS3SaleOrderIndex fxS3Order)
        {
            // When the Sys_Userconfig flag equals 1, CheckIndex is set to the number of lines
            // (products plus freight); otherwise it keeps the 0 set in AddOrderIndex.
            if (Alertsalepriceundergoodsstocks(db))
            {
                fxS3Order.CheckIndex = fxS3Order.Details.Count;
            }

            // Builds the SDK from the shop's stored connection settings on each call, then submits
            // the whole bill with SaleOrderBillSave.
            IxsaVanS3SDK api = new IxsaVanS3SDK(new IxsaVanS3Helper().GetFxSDKCfgInfo(db, cfg.shopID));

            var resultModel = api.SaleOrderBillSave(fxS3Order);

            return resultModel;
        }

        /// <summary>
        /// Builds the bill header or returns null when the bill already exists. When ErpOrderNo is
        /// empty, the number comes from OrderImportUtil.getErpNumber using the order ID and shop
        /// ID.
        /// </summary>
        protected virtual FxERPS3SaleOrderIndex AddOrderIndex(IDataBase db, RaldalinConfig cfg, OrderIndexResult index, RaldalinConfigErp erpcfg, string ErpOrderNo = "")
        {
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                ErpOrderNo = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }

            //先检测是否已经插入
            var billTable = ExistsBillIndex(db, ErpOrderNo, Billtype.ToString());

            if (billTable != null && billTable.Rows.Count != 0)
            {
                return null;
            }
            string Comment;
            Comment = OrderImportUtil.GetCommentStr(index, cfg, 255);
            // ID fields parse the configured strings with 0 as the fallback. EID and DID prefer
            // the looked-up employee Erec and department Drec over the raw type IDs. BillDate
            // falls back to now when createTime is empty. Totals come from the order's itemsQty
            // and itemsFee, and BillNumberId -1 leaves the ERP to assign the real number.
            var billInfo = new FxERPS3SaleOrderIndex
            {
                BillCode = ErpOrderNo,
                SID = erpcfg.STypeId.ToInt32IfNull(0),
                SFullName = "默认分支机构",
                EID = (erpcfg.EtypeInfo?.Erec ?? erpcfg.ETypeId).ToInt32IfNullOrEmpty(0), //因为需求改成业务员取导购员
                EFullName = "经手人",
                BillNumberId = -1,
                BillType = Billtype,
                KID = erpcfg.KTypeId.ToInt32IfNull(0),
                KFullName = "出货仓库",
                BillDate = index.createTime.ToDateTimeIfNullOrEmpty(DateTime.Now).ToString("yyyy-MM-dd"),
                AID = 0,
                Maker = 0,
                MakerName = "超级用户",
                DID = (erpcfg.DtypeInfo?.Drec ?? erpcfg.DTypeId).ToInt32IfNullOrEmpty(0), //因为需求改成部门取渠道 4209  
                DFullName = "部门",
                Comment = Comment,
                Explain = ErpOrderNo,
                CheckIndex = 0,
                BID = erpcfg.BTypeId.ToInt32IfNullOrEmpty(0),
                DealBID = erpcfg.BTypeId2.ToInt32IfNullOrEmpty(0),
                DealBName = "结算单位:" + index.userName,
                BFullName = index.userName,
                CID = 1,
                CFullName = "人民币",
                Tax = 0,
                Discount = 1,
                Rate = 1,
                TotalQty = index.itemsQty.ToDecimalIfNull(0),
                TotalMoney = index.itemsFee.ToDecimalIfNull(0),
                NTotalMoney = index.itemsFee.ToDecimalIfNull(0),
                TotalinMoney = 0,
                NTotalinMoney = 0,
                MultAType = new List<string>(),
                PrePriceNum = 1,
                VipId = -1,
                SkipVirtualStock = true,
                Deposit = 0,
                NDeposit = 0,
                ReachDate = "",
                IfMulAccount = false
            };

            return billInfo;
        }

        /// <summary>
        /// Turns each online order line into an ERP detail line, in the same order. It returns null
        /// with errorMsg set on the first line that has no product mapping, no ERP product ID, or a
        /// unit rate of 0. The lines built before that point are then discarded.
        /// </summary>
        protected virtual List<FxERPS3SaleOrderDetailsItem> AddOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, List<OrderDetailResult> details, DateTime BillDate, out string errorMsg)
        {
            // Storage relations and product mappings are loaded once for all lines, then looked up
            // per line by storage ID and SKU ID.
            List<RaldalinStorageRelations> storageInfo = OrderImportUtil.GetKTypeList(db, cfg, details);
            var productDt = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);

            var productInfos = productDt.ptype.ToEntitiyList<PtypeInfo>();
            var stock = SyncFactory.GetStock(cfg.shopID.ToString());
            var itemList = new List<FxERPS3SaleOrderDetailsItem>();
            errorMsg = "";
            // This Order instance is used only for its unit helpers, which pick the stock unit and
            // the line's unit data.
            var orderTax = new Order();
            for (int i = 0, j = details.Count; i < j; i++)
            {
                // Matches the line's skuId to EcShopSkuID; the first match wins.
                var syncPtypeInfo = productInfos.Find(x => x.EcShopSkuID == details[i].skuId);
                if (syncPtypeInfo == null)
                {
                    errorMsg = "商品：【" + details[i].skuName + "】未设置商品对应关系";

                    return null;
                }
                var erp_product_id = syncPtypeInfo.PtypeID;
                if (string.IsNullOrEmpty(erp_product_id))
                {
                    errorMsg = "商品：【" + details[i].skuName + "】未在erp中查询到";

                    return null;
                }

                var item = new FxERPS3SaleOrderDetailsItem();
                // Filters the unit and extension tables in memory by the mapped ERP product ID, so
                // these steps add no further database queries per line.
                var ptypeUnits = productDt.ptypeUnits.FilterDataTable("ptypeid='" + erp_product_id + "'");
                var goodsExtTable = productDt.Ext1.FilterDataTable("ptypeid='" + erp_product_id + "'");
                var StockUnitId = orderTax.GetCurrentPtypeUnitID(goodsExtTable);

                var unitInfos = orderTax.GetPtypeUnit(db, cfg, ptypeUnits, StockUnitId, details[i]);
                var MUID = "0";
                var MQty = "1";

                decimal QueryRate = 1;
                QueryRate = unitInfos.Rate;
                // A rate of 0 cannot convert quantities between units, so the whole order is
                // rejected with the product name in the message.
                if (QueryRate == 0)
                {
                    errorMsg = "商品：【" + details[i].skuName + "】的单位换算关系为0";

                    return null;
                }
                MUID = unitInfos.unitId;
                // The unit quantity is kept as text with two decimals and parsed back to decimal
                // when the item is filled.
                MQty = unitInfos.maxQty.ToString("0.00");
                // The warehouse comes from the line's own StorageId through the storage relations,
                // so lines of one order can go to different warehouses.
                var ktype = OrderImportUtil.GetKType(cfg, erpcfg, storageInfo, details[i].StorageId);
                var itemQuery = new QueryGoodsBatchParam
                {
                    cfg = cfg,
                    ptypeId = erp_product_id,
                    ktypeId = ktype,
                    stypeid = erpcfg.STypeId
                };
                var Tax = "0";
                // 计算商品金额
                OrderTaxHelper ordertax = new OrderTaxHelper(details[i], syncPtypeInfo, cfg, unitInfos);
                Tax = ordertax.tax.ToString();
                {
                    item.BillType = Billtype;
                    item.BillDate = BillDate.ToString("yyyy-MM-dd");
                    item.Tax = Tax.ToInt32IfNull(0); //税收类别

                    // Row indexes are 1-based in line order. The freight line uses
                    // orderItems.Count + 1, so it follows the product lines.
                    item.__RowIndex = i + 1;
                    item.KID = ktype.ToInt32IfNullOrEmpty(0);
                    item.KFullName = "仓库";
                    item.UID = unitInfos.baseUnitId.ToInt32IfNullOrEmpty(0);
                    item.CargoID = erpcfg.CargoID.ToInt32IfNullOrEmpty(0);
                    item.CargofullName = "默认货位";
                    item.MUID = MUID.ToInt32IfNullOrEmpty(0);
                    item.MQty = MQty.ToDecimalIfNull(0);
                    item.MUnitRate = QueryRate;
                    item.MUnitMsg = ""; ;
                    item.BillNumberID = 0;
                    item.PID = erp_product_id.ToInt32IfNullOrEmpty(0);
                    item.UserCode = details[i].skuNo;
                    item.FullName = details[i].skuName;
                    item.CostingMethod = syncPtypeInfo.ext1.ToInt32IfNullOrEmpty(0);
                    item.IsBaseUnitID = true;
                    item.Qty = details[i].qty.ToDecimalIfNull(0);
                    item.Discount = ordertax.disCount;
                    item.GoodsCostPrice = -1;
                    // Batch number, valid date and production date come from the stock module's
                    // batch lookup for the same product, warehouse and branch.
                    var goodsBatchNumber = stock.GetGoodsBatchInfo(db, itemQuery);
                    item.GoodsNumber = goodsBatchNumber.JobNumber;
                    item.ValidDate = goodsBatchNumber.UsefulEndDate;
                    item.ProduceDate = goodsBatchNumber.OutFactoryDate;
                    item.Price = ordertax.Price;
                    item.NPrice = ordertax.Price;
                    item.MPrice = ordertax.MPrice;
                    item.NMPrice = ordertax.MPrice;
                    item.Total = ordertax.Money;
                    item.NTotal = ordertax.Money;
                    item.DiscountPrice = ordertax.disPrice;
                    item.MDiscountPrice = ordertax.MdisPrice;
                    item.NDiscountPrice = ordertax.disPrice;
                    item.NMDiscountPrice = ordertax.MdisPrice;
                    item.DiscountTotal = ordertax.disMoney;
                    item.NDiscountTotal = ordertax.disMoney;
                    item.TaxPrice = ordertax.TaxedPrice;
                    item.NTaxPrice = ordertax.TaxedPrice;
                    item.MTaxPrice = ordertax.MTaxedPrice;
                    item.NMTaxPrice = ordertax.MTaxedPrice;
                    item.TaxMoney = ordertax.TaxMoney;
                    item.NTaxMoney = ordertax.TaxMoney;
                    item.TaxTotal = ordertax.TaxedMoney;
                    item.NTaxTotal = ordertax.TaxedMoney;
                    // Only a productType of "1" marks the line as a gift.
                    item.IsGift = details[i].productType == "1";

                    item.IsService = false;

                    item.FloatUID = -1;
                    item.FloatQty = 0;
                    item.ReferCostPrice = 0;

                    // 订单定价来源为销售定价
                    item.PriceSource = "线上销售";

                    item.PriceRuleID = 0;
                    item.PriceDetailID = 0;
                    item.ItemID = 0;
                    item.Remarks = "";
                    item.FloatUnit = null;
                    item.FloatUnitMsg = "";
                    item.FloatUnitRate = 0;
                }

                itemList.Add(item);
            }

            return itemList;
        }

        /// <summary>
        /// Builds the freight line or returns null. It needs extCfg with a non-empty dlyFeePrec and
        /// a delivery fee above 0; a fee that cannot be parsed becomes 0 and is skipped.
        /// </summary>
        protected virtual FxERPS3SaleOrderDetailsItem AddOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, DateTime BillDate)
        {
            decimal feePrice = index.dlyFee.ToDecimalIfNull(0);
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || feePrice <= 0)
            {
                return null;
            }
            // The configured value is used directly as the ERP product ID, with no SKU mapping
            // lookup.
            string erp_product_id = cfg.extCfg.dlyFeePrec;//运费商品不需要转换
            decimal QueryRate = 1;
            var MUID = GetCurrentPtypeUnitID(db, erp_product_id);
            DataTable ptypeMunitInfo = GetCurrentPtypeMUnitID(db, erp_product_id);
            string MUidValue, MQtyValue, MUnitRateValue;
            // Without active extra units, the line uses the base unit with quantity 1 and rate 1.
            if (ptypeMunitInfo == null || ptypeMunitInfo.Rows.Count == 0)
            {
                MUidValue = MUID;
                MQtyValue = "1";
                MUnitRateValue = "1";
            }
            else
            {
                // Otherwise it takes the first active unit row; the "unitsid" and "rate" lookups
                // match the UnitsId and Rate columns because DataRow column names are
                // case-insensitive. MQty is 1 divided by the rate, so a rate of 4 gives "0.25" and
                // a rate of 3 gives "0.33".
                MUidValue = ptypeMunitInfo.Rows[0]["unitsid"].ToString();
                QueryRate = decimal.Parse(ptypeMunitInfo.Rows[0]["rate"].ToString());
                MQtyValue = (1 / QueryRate).ToString("0.00");
                MUnitRateValue = ptypeMunitInfo.Rows[0]["rate"].ToString();
            }
            // Freight is one unit at the fee amount. Every price and total field equals the fee,
            // tax money is 0, and the taxed total equals the fee, so the line adds exactly the fee
            // to the bill.
            var item = new FxERPS3SaleOrderDetailsItem  //之前本地配置的 ImportedSaleOrderDetail   目前整理到和底层一致
            {
                __RowIndex = (index.orderItems.Count + 1),
                KID = erpcfg.KTypeId.ToInt32IfNull(0),
                KFullName = "仓库",
                UID = MUID.ToInt32IfNull(0),
                CargoID = erpcfg.CargoID.ToInt32IfNull(0),
                CargofullName = "默认货位",
                MUID = (MUidValue).ToInt32IfNull(0),
                MQty = MQtyValue.ToDecimalIfNull(0),
                MUnitRate = MUnitRateValue.ToDecimalIfNull(0),
                PID = erp_product_id.ToInt32IfNull(0),
                UserCode = "a8911sp001",
                FullName = "运费商品",
                CostingMethod = 0,
                Qty = 1,
                //没赋值的话，为Qty*Discount ,相当于默认点折
                Discount = 1,
                //订单成本价   如果即改商品，也改商品批次的情况，要赋值 GoodsCostPrice ,在底层拿出来成本价给明细成本
                GoodsCostPrice = -1,//如果有传值GoodsNumber，ValidDate，ProduceDate ，site需要看能不能强制取传递过来的值，如果没有 传 -1
                GoodsNumber = "",
                ValidDate = "",
                ProduceDate = "",

                Price = feePrice,
                NPrice = feePrice,
                MPrice = feePrice,
                NMPrice = feePrice,
                Total = feePrice,
                NTotal = feePrice,

                DiscountPrice = feePrice,//实际成交价
                MDiscountPrice = feePrice,
                NDiscountPrice = feePrice,
                NMDiscountPrice = feePrice,
                DiscountTotal = feePrice,
                NDiscountTotal = feePrice,

                TaxPrice = feePrice,
                NTaxPrice = feePrice,
                MTaxPrice = feePrice,
                NMTaxPrice = feePrice,
                TaxMoney = 0m,
                NTaxMoney = 0m,
                TaxTotal = feePrice,
                NTaxTotal = feePrice,
                IsGift = false,

                IsService = false,

                FloatQty = 0,
                FloatUID=-1,
                ReferCostPrice = 0,

                PriceSource = "线上销售",//订单定价来源为销售定价

                Tax = 0,//按照抓包的来赋值
                BillType = Billtype,
                BillDate = BillDate.ToString("yyyy-MM-dd"),
                BillNumberID = 0,
                Remarks = "",
                PriceRuleID = 0,
                FloatUnit = null,
                FloatUnitMsg = "",
                FloatUnitRate = 0,
                IsBaseUnitID = true,
                ItemID = 0,
                MUnitMsg = "",
                PriceDetailID = 0
            };
            return item;
        }

        /// <summary>
        /// Returns the product's base unit ID from the unit assist table; only a unit that is also
        /// the product's baseUnitId qualifies. Returns "0" when there is none, and the freight
        /// line's UID then parses to 0.
        /// </summary>
        public virtual string GetCurrentPtypeUnitID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            string sql = @"select p1.UId as UnitsId,p1.UnitRate as Rate,p2.baseUnitId 
                            from Bas_PType_Unit_Assist p1
                            inner join  Bas_ptype p2 on p1.PID=p2.PID and p2.baseUnitId=p1.UId
                            where p1.PID=@ptypeid";
            var dt = db.GetDataTable(sql);

            if (dt == null || dt.Rows.Count == 0)
            {
                return "0";
            }

            return dt.Rows[0]["UnitsId"].ToString();
        }
        /// <summary>
        /// Returns every active unit row (IsUse=1) of the product, or null when there are none. The
        /// query has no ORDER BY, and the freight line reads only the first row returned.
        /// </summary>
        public virtual DataTable GetCurrentPtypeMUnitID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            var dt = db.GetDataTable(@"select  p1.UId as UnitsId,p1.UnitRate as Rate,Pu.FullName as unit,p1.IsBaseUnit as IsDefaultUnit,p1.IsUse
                        from Bas_PType_Unit_Assist p1
                        inner JOIN Bas_PType_Unit pu on p1.UId=pu.UId
                        where p1.IsUse=1 and p1.PID=@ptypeid");

            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return dt;
        }

        /// <summary>
        /// Trims the number before comparing and matches it against BillCode or explain for the
        /// given bill type. A non-empty result is what AddOrderIndex treats as an existing order.
        /// </summary>
        public virtual DataTable ExistsBillIndex(IDataBase db, string billCode, string billType)
        {
            db.AddInParam("billcode", billCode.Trim());
            db.AddInParam("BillType", billType);
            return db.GetDataTable("select billcode from Bill_OrderIndex where (BillCode=@billcode or explain=@billcode) and BillType=@BillType");
        }



        /// <summary>
        /// Reads the base unit from PType_Units_Ext and ptype, returning "0" when no unit row
        /// matches the product's baseUnitId.
        /// </summary>
        protected virtual string GetCurrentPtypeUnitId(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            var dt = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.baseUnitId from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.baseUnitId=p1.UnitsId");

            if (dt == null || dt.Rows.Count == 0)
            {
                return "0";
            }

            return dt.Rows[0]["UnitsId"].ToString();
        }
        /// <summary>
        /// Reads the unit rows that match the product's SaleUnitId, returning null when there are
        /// none.
        /// </summary>
        protected virtual DataTable GetCurrentPtypeMUnitId(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            var dt = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.saleunitid from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.SaleUnitId=p1.UnitsId");

            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return dt;
        }
        /// <summary>
        /// Returns the AtypeId of the first BillAtype row for the bill type and branch, or an empty
        /// string when none exists.
        /// </summary>
        public virtual string GetAtypeid(IDataBase db, string _stypeid, string billtype)
        {
            db.AddInParam("_stypeid", _stypeid);
            db.AddInParam("billtype", billtype);
            var dt = db.GetDataTable("select top 1 * from BillAtype where BillTypeId=@billtype and StypeId=@_stypeid ");

            if (dt == null || dt.Rows.Count == 0)
            {
                return "";
            }
            return dt.Rows[0]["AtypeId"].ToString();
        }

        /// <summary>
        /// 当前执行时间
        /// </summary>
        /// <returns></returns>
        public virtual string GetPeriod(IDataBase db)
        {
            // Reads the period value from sysdata. Both a missing row and a query exception give
            // "0", and the exception is also written to the error log.
            try
            {
                string sql1 = "select top 1 SubValue from sysdata where SubName='period'";
                var dtPeriod = db.GetDataTable(sql1);
                if (dtPeriod == null || dtPeriod.Rows.Count == 0)
                {
                    return "0";
                }

                return dtPeriod.Rows[0]["SubValue"].ToString();
            }
            catch (Exception e)
            {
                var log = LogHelper.GetLogger();
                log.Caption = "返回Period值";
                log.Content.AppendNewLine(e.Message);
                log.WriteLog(LogType.Error);
                return "0";
            }
        }

        /// <summary>
        /// 根据仓库查出相应的货位
        /// </summary>
        /// <param name="ktypeid"></param>
        /// <returns></returns>
        protected virtual string GetCurrentCargoID(IDataBase db, string ktypeid)
        {
            // Picks the first cargo slot of the warehouse and falls back to "1" when the warehouse
            // has none. AddErpOrder stores the result on erpcfg.CargoID.
            db.AddInParam("ktypeid", ktypeid);
            var dt = db.GetDataTable("select top 1 CargoID from Bas_CargoType where KID=@ktypeid");

            if (dt == null || dt.Rows.Count == 0)
            {
                return "1";
            }

            return dt.Rows[0]["CargoID"].ToString();
        }
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {

            // The current local time is the cutoff, so only orders whose NextSyncTime has already
            // passed are selected.
            string minSyncTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Selects at most 500 orders with issync 0 or 2, fewer than 6 failures, and an ERP
            // bill whose total reached quantity exceeds the summed erpqty already synced. Newest
            // orders come first by Id, and EcShopStorageID falls back to 0 when the bill's
            // warehouse has no store mapping.
            var sql_1 = $@"  select  top 500  a.orderID,a.erpOrderNo,a.issync,'' as erpWaybillcode,'' as erpTEL,k.typeId as storageID,a.AssignId,a.parentOrderId,
                            isnull((select top 1 EcShopStorageID from RaldalinStorageRelations where ErpStorageID=k.Kid and shopID=a.shopID),0) as EcShopStorageID
                            from  RaldalinNewOrder a 
						    inner join(
								select shopID,orderId,SUM(erpqty) as erpqty
							   from RaldalinNewOrderItems
							   where shopID={shopId}
							   group by shopID,orderID
						    ) raldalin on raldalin.orderID=a.orderID
							inner join (
                              Select  Billcode,KID,(Select SUM(reachqty) from Bill_OrderBill tp where tp.billNumberID=tpi.billNumberId) as reachqty 
							  from Bill_OrderIndex tpi 
                            )b on a.erpOrderNo=b.BillCode 
                            left join Bas_Stock  k  on k.KID=b.KID
                            where (a.issync=0 or a.issync=2) and b.reachqty>raldalin.erpqty
                            AND a.shopId='{shopId}' AND a.faileCount<6 AND a.NextSyncTime<='{minSyncTime}' 
                            order by a.Id desc";

            return db.GetEntityList<RaldalinNewOrder>(sql_1);
        }

        /// <summary>
        /// Deletes the ERP bill of a non-cancelled imported order through the Gp_DelOrderBill
        /// procedure. The method returns true on both paths, including when no such order is found.
        /// </summary>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // Because b.billtype is tested in the WHERE clause, orders without a matching bill of
            // this type produce no row, and the method returns before any deletion.
            string sql_1 = $@"select a.orderID,a.erpOrderNo,a.issync,b.billNumberID
                            from RaldalinNewOrder a
                            left join Bill_OrderIndex b on a.erpOrderNo = b.Billcode
                            where a.isCancel =0  and b.billtype='{Billtype}' and a.shopId = '{cfg.shopID}' and a.orderID=@orderID";
            db.AddInParam("orderID", order.orderID);
            var info = db.GetDataRow(sql_1);
            if (info == null)
            {
                return true;
            }
            //其他状态的需要调用后台proc，删除该单据
            sql_1 = $"exec Gp_DelOrderBill @OrderBillNumberID,{Billtype},'2',''";
            db.AddInParam("OrderBillNumberID", info["billNumberID"].ToString());
            db.ExecSQL(sql_1);
            return true;

        }


        /// <summary>
        /// Runs two queries in one batch. The first lists the ERP bill's lines with their
        /// still-unsynced quantity, ReachQty minus the erpQty recorded on the matching online item,
        /// keeping only positive values. The second lists the online items whose erpQty is still
        /// below qty, ordered by itemID and goodsType.
        /// </summary>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            String sql = @"
                select * from (
                        select  distinct 
                        d.billCode as ErpOrderId,o.PID,(o.ReachQty -ISNULL(c.erpQty,0)) as Qty,b.typeId,q.EcShopSkuID,o.IsGift,q.OwnerID,0 as itemID
                        from Bill_OrderBill o
                        left join Bill_OrderIndex d on o.billNumberID=d.billNumberId
                        left join Bas_PType b on  o.PID=b.PID
                        left join RaldalinProductRelations q on b.Pid=q.ErpProductID and q.shopID=@shopID
						left join RaldalinNewOrderItems c on  c.orderID=@orderId and c.shopID=@shopID and c.goodsID=q.EcShopSkuID and c.goodsOwnerID=q.OwnerID and c.goodsType=o.IsGift 
                       where d.Billcode=@erpBillcode
                    ) y where qty>0;";

            sql += " select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            db.AddInParam("shopID", cfg.shopID);
            var ds = db.GetDataSet(sql);

            var param = new OrderCallBackParam()
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]
            };
            // DataTable.Copy keeps an independent copy of the ERP lines as loaded, so the ErpDt
            // returned is the original result whatever GetOrderItems does with param.
            var dt = ds.Tables[0].Copy();
            param.ecdt = OrderCallBackUtil.GetOrderItems(param);
            param.ErpDt = dt;
            return param;
        }

        /// <summary>
        /// Lists every non-cancelled order of the shop whose ERP number matches a bill of this
        /// type, with the bill's number ID used for cancellation.
        /// </summary>
        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            string sql_1 = $@"select a.orderID,a.erpOrderNo,a.issync,b.BillNumberId
                            from RaldalinNewOrder a
                            left join Bill_OrderIndex b on a.erpOrderNo = b.Billcode
                            where  a.isCancel=0 and b.billtype='{Billtype}'  and a.shopId = '{cfg.shopID}'";
            return db.GetDataTable(sql_1);
        }

        /// <summary>
        /// Returns which of the given online order IDs already have an ERP bill, matched on either
        /// BillCode or explain; the IDs are joined into the SQL IN list.
        /// </summary>
        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            string strOrderIds = orderIds.ToJoinSqlString();
            string sql_1 = $@"select a.orderID,a.erpOrderNo 
                            from RaldalinNewOrder a 
                            LEFT JOIN  Bill_OrderIndex b on (a.erpOrderNo=b.BillCode or a.erpOrderNo=b.explain)
                            where (a.erpOrderNo=b.BillCode or a.erpOrderNo=b.explain)  
                            and a.orderID in ({strOrderIds}) and a.shopID='{shopId}';";
            return db.GetDataTable(sql_1).ToEntitiyList<RaldalinNewOrder>();
        }

        /// <summary>
        /// Retries one logged import. It fetches the order again from the online store by ID, with
        /// timeType "2" (modification time), and imports it with job batch 0. Only a success or an
        /// already-existing result marks the log entry with state 1 and reports the order as done
        /// through callEvent.
        /// </summary>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            var mydb = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var log = new RALDALINOrderLogDal();
            var logInfo = log.GetModel(mydb, logId, cfg.shopID);
            if (logInfo == null)
            {
                return "日志不存在";
            }
            var sdk = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            var reuqestDic = new Dictionary<string, string>();
            reuqestDic["orderID"] = logInfo.OrderId;
            reuqestDic["timeType"] = "2";//按照修改时间
            var actionResult = sdk.OrderGetAll(reuqestDic);
            // A failed call or an empty order list ends the retry. When an order did come back
            // despite a non-zero code, it is still reported with false before returning.
            if (actionResult == null || actionResult.code != 0 || actionResult.result.orders.Count == 0)
            {
                if (actionResult != null && actionResult.result != null && actionResult.result.orders != null && actionResult.result.orders.Count > 0)
                {
                    callEvent(cfg, actionResult.result.orders[0], false);
                }
                return "商城订单已不存在";
            }
            // AddErpOrder uses cfg.currentDB when set, which may differ from the database used
            // here for the log.
            var addres = AddErpOrder(cfg, 0, actionResult.result.orders[0]);
            if (addres != "1" && addres != "")
            {
                callEvent(cfg, actionResult.result.orders[0], false);
                return "导入失败";
            }
            log.UpdateState(mydb, logId, 1, logInfo.OrderId, cfg.shopID.ToString());
            callEvent(cfg, actionResult.result.orders[0], true);
            return "0";
        }

        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, System.DateTime start, System.DateTime end)
        {
            // Counts this bill type per month between the two dates inclusive; CONVERT style 23
            // cut to 7 characters gives keys like yyyy-MM. Bills whose code is an imported order's
            // erpOrderNo are excluded, so only bills not created by this import are counted.
            string sql = $@"select CONVERT(varchar(7),BillDate, 23) as [date],count(1) as [count] 
                            from Bill_OrderIndex a
                            where BillType={Billtype} 
                            and BillDate >= '{start.ToString("yyyy-MM-dd")}' and BillDate <= '{end.ToString("yyyy-MM-dd")}'
                            and not exists (select 1 from RaldalinNewOrder where a.BillCode=erpOrderNo)
                            group by CONVERT(varchar(7),BillDate, 23);";

            return db.GetDataTable(sql).ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull(0));
        }
        /// <summary>
        /// 库存不足时是否禁用线上订单
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual bool Alertsalepriceundergoodsstocks(IDataBase db)
        {
            string sql = @"select isnull([value],0) v from dbo.Sys_Userconfig where ConfigName='alertsalepriceundergoodsstocks' ";
            return db.GetInt32(sql) == 1;
        }
    }
}

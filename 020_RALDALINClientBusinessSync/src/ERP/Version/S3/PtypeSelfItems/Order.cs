/*
 * Turns shop orders and returns into S3 ERP bill detail lines, and reads back which shop orders
 * still need syncing and what their ERP sale lines contain. addOrderDetail and
 * addReturnedOrderDetail walk the shop line items in order. They resolve each SKU to an ERP
 * product, unit, warehouse and cargo slot and fill one detail object per line. Any line that
 * cannot be resolved sets errorMsg, and the whole call returns null instead of a partial list.
 * GetUnSyncList selects the next batch of shop orders that are due, and GetEshopOrderDetailItem
 * pairs an order's ERP sale-bill lines with its unfilled shop lines for OrderCallBackUtil.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK.FxS3.ModelParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.PtypeSelfItems
{
    /// <summary>
    /// Overrides line building and the sync queries of V68.Order; GetCurrentPtypeUnitID,
    /// GetPtypeUnit and GetCurrentCargoID, called unqualified below, come from the base class.
    /// </summary>
    public class Order: V68.Order
    {

        /// <summary>
        /// Builds one sale-bill detail per shop line, with prices from OrderTaxHelper and batch
        /// data from the stock handler; returns null with errorMsg set on the first line it cannot
        /// resolve.
        /// </summary>
        public override List<FxERPS3OrderDetail> addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, List<OrderDetailResult> details, DateTime BillDate, out string errorMsg)
        {
            
            // Warehouses, product mappings (ptype, ptypeUnits and Ext1 tables) and the stock
            // handler are fetched once for all details, so the loop only filters in memory instead
            // of querying per line.
            var reList = OrderImportUtil.GetKTypeList(db, cfg, details);
            var ptypeViaSkuIds = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            var relitionPtypeList = ptypeViaSkuIds.ptype.ToEntitiyList<PtypeInfo>();
            Interface.IStock Stockcmd = SyncFactory.GetStock(cfg.shopID.ToString());

            var reOrderList = new List<FxERPS3OrderDetail>();

            errorMsg = "";
            for (int i = 0; i < details.Count; i++)
            {
                // Matches the mapping by shop skuId; if several rows share a SKU, Find takes the
                // first.
                var ptinfo = relitionPtypeList.Find(x => x.EcShopSkuID == details[i].skuId);
                if (ptinfo == null)
                {
                    // The message says the product has no mapping set; returning null drops every
                    // line already built, so the caller gets all lines or none.
                    errorMsg = "商品：【" + details[i].skuName + "】未设置商品对应关系";
                    return null;
                }
                var ptypeId = ptinfo.PtypeID;
                if (string.IsNullOrEmpty(ptypeId))
                {
                    // A mapping row exists but carries no ERP product id, reported as "not found
                    // in ERP".
                    errorMsg = "商品：【" + details[i].skuName + "】未在erp中查询到";
                    return null;
                }

                FxERPS3OrderDetail reOrder = new FxERPS3OrderDetail();

                // Both tables are narrowed to this product's rows by a ptypeid filter string
                // before choosing a unit.
                var DtPtypeUnit = ptypeViaSkuIds.ptypeUnits.FilterDataTable("ptypeid='" + ptypeId + "'");
                var ptinfoExtDt = ptypeViaSkuIds.Ext1.FilterDataTable("ptypeid='" + ptypeId + "'");
                //计算当前下单单位
                var currentPtypeUnitId = GetCurrentPtypeUnitID(ptinfoExtDt);
                                
                // Combines the product's unit rows, its current order unit and the shop line to
                // give the base unit, the order unit, the conversion rate and maxQty used below.
                PtypeUnitAdpterResult ptypeUnitAdpterResult = GetPtypeUnit(db, cfg, DtPtypeUnit, currentPtypeUnitId, details[i]);

                string unitId = "0";//单位
                string qty = "1";//数量
                decimal rate = 1;//换算率
                string Bunit = ptypeUnitAdpterResult.baseUnitId;//基本单位
                rate = ptypeUnitAdpterResult.Rate;
                // A zero conversion rate is rejected with its own message, so no line reaches the
                // ERP with a zero unit rate.
                if (rate == 0)
                {
                    errorMsg = "商品：【" + details[i].skuName + "】的单位换算关系为0";
                    return null;
                }
                unitId = ptypeUnitAdpterResult.unitId;
                // maxQty is formatted to two decimals and parsed back into MQty further down, e.g.
                // 3 becomes "3.00" and then 3.00.
                qty = ptypeUnitAdpterResult.maxQty.ToString("0.00");

                //仓库编码
                var ktypeid = OrderImportUtil.GetKType(cfg, erpcfg, reList, details[i].StorageId);

                // The cargo slot is looked up per warehouse, so lines going to different
                // warehouses can get different slots.
                string cargoId = GetCurrentCargoID(db, ktypeid);
                


                // The batch lookup is keyed by product, warehouse and the configured stype, plus
                // the mapping's ext2 under "itemid", which is also the value written to ItemId.
                var BatchQueryParam = new QueryGoodsBatchParam()
                {
                    cfg = cfg,
                    ptypeId = ptypeId,
                    ktypeId = ktypeid,
                    stypeid = erpcfg.STypeId,
                    extParam = { { "itemid", ptinfo.ext2 } }
                };

                string discountValue = "0";
                // OrderTaxHelper derives every price, discount and tax figure from the shop line,
                // the mapping, the config and the chosen unit; each N-prefixed field below gets
                // the same value as its plain counterpart.
                OrderTaxHelper OrderTax = new OrderTaxHelper(details[i], ptinfo, cfg, ptypeUnitAdpterResult);
                discountValue = OrderTax.tax.ToString();
                // Row index is zero-based here, matching the loop counter.
                reOrder.__RowIndex = i;
                reOrder.KID = ktypeid;
                reOrder.KFullName = "仓库";

                reOrder.EID = erpcfg.ETypeId;
                reOrder.EUserCode = "001";
                reOrder.EFullName = "职员";

                // UID holds the base unit, while MUID, MQty and MUnitRate describe the order unit;
                // Qty keeps the shop's quantity.
                reOrder.UID = ptypeUnitAdpterResult.baseUnitId;
                reOrder.CargoID = cargoId; ;
                reOrder.CargoFullName = "默认货位";

                reOrder.MUID = unitId;
                reOrder.MQty = qty.ToDecimalIfNull();
                reOrder.MUnitRate = rate;
                reOrder.BillNumberId = null;
                reOrder.PID = ptypeId;
                reOrder.UserCode = details[i].skuNo;
                reOrder.FullName = details[i].skuName;
                reOrder.CostingMethod = ptinfo.ext1.ToInt32IfNullOrEmpty();
                reOrder.Qty = details[i].qty.ToDecimalIfNull();
                reOrder.Discount = OrderTax.disCount;
                reOrder.GoodsCostPrice = -1;
                // Lot number, expiry date and production date come from the batch the stock
                // handler returns for this product and warehouse.
                var bh = Stockcmd.GetGoodsBatchInfo(db, BatchQueryParam);
                reOrder.GoodsNumber = bh.JobNumber;
                reOrder.ValidDate = bh.UsefulEndDate;
                reOrder.ProduceDate = bh.OutFactoryDate;
                
                reOrder.Price = OrderTax.Price;
                reOrder.NPrice = OrderTax.Price;
                reOrder.MPrice = OrderTax.MPrice;
                reOrder.NMPrice = OrderTax.MPrice;

                reOrder.Total = OrderTax.Money;
                reOrder.NTotal = OrderTax.Money;

                reOrder.DiscountPrice = OrderTax.disPrice;
                reOrder.MDiscountPrice = OrderTax.MdisPrice;
                reOrder.NDiscountPrice = OrderTax.disPrice;
                reOrder.NMDiscountPrice = OrderTax.MdisPrice;
                reOrder.DiscountTotal = OrderTax.disMoney;
                reOrder.NDiscountTotal = OrderTax.disMoney;

                reOrder.TaxPrice = OrderTax.TaxedPrice;
                reOrder.NTaxPrice = OrderTax.TaxedPrice;
                reOrder.MTaxPrice = OrderTax.MTaxedPrice;
                reOrder.NMTaxPrice = OrderTax.MTaxedPrice;

                reOrder.TaxMoney = OrderTax.TaxMoney;
                reOrder.NTaxMoney = OrderTax.TaxMoney;

                reOrder.TaxTotal = OrderTax.TaxedMoney;
                reOrder.NTaxTotal = OrderTax.TaxedMoney;


                // Only productType "1" marks a gift line.
                reOrder.IsGift = details[i].productType == "1";
                reOrder.IsService = false;
                reOrder.FloatQty = -1;
                reOrder.FloatUID = -1;


                reOrder.FloatQty = 0;
                reOrder.OrderBillID = -1;
                reOrder.GoodsCostPrice = -1;
                reOrder.ReferCostPrice = 0;
                reOrder.EntryCode = "";
                reOrder.PriceSource = "线上销售";
                reOrder.PriceStyle = "0";
                reOrder.PriceDetailID = "0";
                // ItemId is the same ext2 value that was sent as "itemid" to the batch lookup.
                reOrder.ItemId = ptinfo.ext2.ToInt32IfNullOrEmpty();
                reOrderList.Add(reOrder);
            }

            return reOrderList;
        }



        /// <summary>
        /// Builds sale-return lines straight from the shop return's price and total, always in the
        /// base unit, with discount 1 and no tax; returns null with errorMsg on the first unmapped
        /// SKU.
        /// </summary>
        protected override List<FxERPS3SaleBackDetailsItem> addReturnedOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, List<returnedItemsResult> details, DateTime BillDate, out string errorMsg)
        {
            errorMsg = "";

            var reOrderList = new List<FxERPS3SaleBackDetailsItem>();
            for (int i = 0; i < details.Count; i++)
            {
                // The lookup answers with a "ptypeId-itemId" string per SKU and owner; it is split
                // so part 0 becomes PID and part 1 becomes ItemID, e.g. "123-45" gives PID 123 and
                // ItemID 45.
                var itemIdV = SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeTypeIDBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                var itemId = itemIdV.Split('-');
                // An empty answer and the literal values "0-1" and "0-2" are all treated as no
                // mapping.
                if (string.IsNullOrEmpty(itemIdV) || itemIdV == "0-1" || itemIdV == "0-2")
                {
                    errorMsg = "商品：【" + details[i].skuName + "】未设置商品对应关系";
                    return null;
                }
                // Cargo slot and, further down, warehouse come from the ERP config for every
                // return line, not from the shop line.
                var cargoId = erpcfg.CargoID;
                // The parameter must be added before GetString runs the query that reads this
                // product's base unit id.
                db.AddInParam("ptypeid", itemId[0]);
                var Bunit = db.GetString(" select top 1 UId from  Bas_PType_Unit_Assist where IsBaseUnit=1 and PID=@ptypeid");

                FxERPS3SaleBackDetailsItem reOrder = new FxERPS3SaleBackDetailsItem();
                reOrder.__RowIndex = i;

                reOrder.BillNumberID = 0;

                reOrder.BillDate = BillDate.ToString("yyyy-MM-dd");
                reOrder.PID = itemId[0].ToInt32IfNullOrEmpty();

                reOrder.CostingMethod = 0;
                reOrder.UserCode = details[i].skuNo;
                reOrder.FullName = details[i].skuName;
                reOrder.IsService = false;
                reOrder.Remarks = "";
                reOrder.ID = 0;
                reOrder.CostPrice = null;
                reOrder.InputCostPrice = null;
                reOrder.IsInputCostPrice = false;
                reOrder.GoodsNumber = "";
                reOrder.ProduceDate = "";
                reOrder.ValidDate = "";
                reOrder.GoodsCostPrice = -1;


                reOrder.IniCompleteQTY = null;
                reOrder.IniCompleteTotal = null;
                reOrder.IniNCompleteTotal = null;

                reOrder.KID = erpcfg.KTypeId.ToInt32IfNullOrEmpty();
                reOrder.KFullName = "仓库";
                reOrder.UID = Bunit.ToInt32IfNull();
                // With Discount 1 and Tax 0, the discounted and taxed columns repeat price and
                // total, e.g. returnedPrice 10 and returnedTotal 20 give Price, DiscountPrice and
                // TaxPrice 10, Total and TaxTotal 20, and TaxMoney 0.
                reOrder.Qty = details[i].returnedQty.ToDecimalIfNull();
                reOrder.Price = details[i].returnedPrice.ToDecimalIfNull();
                reOrder.NPrice = reOrder.Price;
                reOrder.Total = details[i].returnedTotal.ToDecimalIfNull();
                reOrder.NTotal = reOrder.Total;
                reOrder.Discount = 1;
                reOrder.DiscountPrice = reOrder.Price;
                reOrder.NDiscountPrice = reOrder.Price;
                reOrder.DiscountTotal = reOrder.Total;
                reOrder.NDiscountTotal = reOrder.Total;
                reOrder.Tax = 0;
                reOrder.TaxPrice = reOrder.Price;
                reOrder.NTaxPrice = reOrder.Price;
                reOrder.TaxTotal = reOrder.Total;
                reOrder.NTaxTotal = reOrder.Total;
                reOrder.TaxMoney = 0;
                reOrder.NTaxMoney = 0;

                // The order unit is the base unit at rate 1, so MQty equals Qty.
                reOrder.MUID = reOrder.UID;
                reOrder.IsBaseUnitID = true;
                reOrder.MQty = reOrder.Qty;
                reOrder.MUnitRate = 1;
                reOrder.MUnitMsg = null;
                reOrder.MPrice = reOrder.Price;
                reOrder.NMPrice = reOrder.Price;
                reOrder.MDiscountPrice = reOrder.Price;
                reOrder.NMDiscountPrice = reOrder.Price;
                reOrder.MTaxPrice = reOrder.Price;
                reOrder.NMTaxPrice = reOrder.Price;
                reOrder.FloatUID = -1;
                reOrder.FloatUnitRate = 0;
                reOrder.FloatUnitMsg = null;
                reOrder.FloatUnit = null;
                reOrder.FloatQty = 0;
                reOrder.CargoID = cargoId.ToInt32IfNull();
                reOrder.CargofullName = "默认货位";
                reOrder.ItemID = itemId?[1]?.ToInt32IfNullOrEmpty() ?? 0;
                // A returned price of zero marks the line as a gift.
                reOrder.IsGift = details[i].returnedPrice.ToDecimal() == 0;
               
                reOrder.ReferCostPrice = 0;
                reOrder.PriceSource = "线上销售";
                reOrder.PriceStyle = "0";
                reOrder.PriceDetailID = "0";
                reOrder.PromotionIDs = null;
                reOrder.IfPromotion = false;
                // Return lines are created as drafts.
                reOrder.Draft = true;
                reOrder.IsIni = 0;
                reOrder.Remarks1 = null;
                reOrder.Remarks2 = null;
                reOrder.CostPriceSource = "";

                reOrderList.Add(reOrder);
            }
            return reOrderList;
        }

        /// <summary>
        /// Returns up to 500 of the shop's orders, newest Id first, that are unsynced (issync 0) or
        /// in state 2, have failed fewer than 6 times, are due by NextSyncTime, and whose ERP bill
        /// is a posted sale bill (type 11, not red, not draft). Because the WHERE clause tests
        /// columns of the joined sale index, orders without a matching bill are excluded.
        /// </summary>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // Local time as text, compared against NextSyncTime in the query.
            var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // EcShopStorageID maps the bill's outgoing ERP warehouse back to the shop's storage id
            // and is 0 when no relation exists; ErpWaybillcode comes from the sale bill.
            var sql = @"select * from ( select  top 500  a.orderID,a.erpOrderNo,a.issync,a.AssignId,a.parentOrderId,k.typeId as storageID,
                            isnull((select top 1 EcShopStorageID from RaldalinStorageRelations where ErpStorageID=k.Kid and shopID=a.shopID),0) as EcShopStorageID,
                            b.waybillcode as ErpWaybillcode
                            from  RaldalinNewOrder a 
                            left join Bill_SaleIndex b on ( a.erpOrderNo=b.BillCode)
                            left join Bas_Stock  k  on k.KID=b.KOutID
                            where (a.issync=0 or a.issync=2) 
                            and b.BillType=11 and b.redword=0 and b.draft=0  and a.shopId=@shopId
                            AND a.faileCount<6 AND a.NextSyncTime<=@now
                            order by a.Id desc) t2";
            db.AddInParam("shopId", shopId);
            db.AddInParam("now", now);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// Delegates unchanged to the V68 implementation.
        /// </summary>
        public override List<RaldalinReturnedOrder> SyncReturnedOrderStatus(RaldalinConfig cfg)
        {
            return base.SyncReturnedOrderStatus(cfg);
        }

        /// <summary>
        /// Runs two statements in one batch: the first gives the ERP sale-bill lines whose mapped
        /// SKU still has unfilled quantity (erpQty &lt; qty) in the shop order, and the second
        /// gives those unfilled shop lines themselves.
        /// </summary>
        public override DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {

            // Matching accepts a mapping row whose ErpColorIds equals the line's item or a line
            // with no item; the WHERE on b.Pid keeps only lines that found a mapping, and itemID
            // is returned as the constant 0.
            var sql = @"
                        select 
                        a.PID as PtypeId,a.Qty,b.Pid,q.EcShopSkuID,a.IsGift,q.OwnerID,0 as itemID
                        from Bill_SaleBill a with(nolock) 
                           left join Bas_Ptype b with(nolock)  on  a.PID=b.PID
                           left join Bas_PType_Item item with(nolock)  on  a.ItemID=item.ItemID
                           left JOIN RaldalinProductRelations q with(nolock)  on b.Pid=q.ErpProductID and (item.ItemID = q.ErpColorIds or item.ItemID is null)   and q.shopID=@shopID
                        where  b.Pid=q.ErpProductID  and 
                        a.BillNumberId in(
                             select BillNumberId from Bill_SaleIndex with(nolock)  where (BillCode=@erpBillcode)  and BillType=11 and redword=0 and draft=0
                        )
                        and  q.EcShopSkuID  in(select  goodsID  from  RaldalinNewOrderItems  with(nolock) where  orderID=@orderId and erpQty<qty  and shopID=@shopID);";
            sql += " select * from  RaldalinNewOrderItems with(nolock)  where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            db.AddInParam("shopID",cfg.shopID);
            // Tables[0] holds the ERP lines and Tables[1] the shop lines, in the order the
            // statements appear.
            var ds = db.GetDataSet(sql);
            var pa = new OrderCallBackParam()
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]
            };
            // The matching itself is done by OrderCallBackUtil, whose table is returned as is.
            return OrderCallBackUtil.GetOrderItems(pa);
        }
    }
}

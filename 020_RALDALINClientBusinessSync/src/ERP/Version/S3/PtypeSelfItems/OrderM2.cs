/*
 * Builds S3 ERP sale-order detail lines from shop order lines and collects the ERP order-bill
 * quantities still owed to a shop order, overriding V53.OrderM2. AddOrderDetail follows the same
 * steps as the sale-bill builder in Order: it prefetches warehouses and product mappings once,
 * resolves each SKU to product, unit, warehouse and batch, and takes prices from OrderTaxHelper.
 * Like that builder, it returns null with errorMsg on the first unresolved line. Unit selection
 * goes through a V20 Order instance. GetEshopOrderDetailItem returns both the remaining ERP lines
 * and the matched shop lines in one OrderCallBackParam.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.S3.V20;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK.FxS3.ModelParam;
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using OrderAPI = RALDALIN.Client.Business.Sync.ERP.Version.S3.V20.Order;
using RALDALIN.Client.Model.MethodResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.PtypeSelfItems
{
    public class OrderM2 : V53.OrderM2
    {
        /// <summary>
        /// Returns one sale-order line per shop line, with integer ids and a one-based row index;
        /// any unmapped product or zero unit rate aborts the whole call with errorMsg.
        /// </summary>
        protected override List<FxERPS3SaleOrderDetailsItem> AddOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, List<OrderDetailResult> details, DateTime BillDate, out string errorMsg)
        {
            var reList = OrderImportUtil.GetKTypeList(db, cfg, details);
            var ptypeViaSkuIds = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            var relitionPtypeList = ptypeViaSkuIds.ptype.ToEntitiyList<PtypeInfo>();
            IStock Stockcmd = SyncFactory.GetStock(cfg.shopID.ToString());

            var reOrderList = new List<FxERPS3SaleOrderDetailsItem>();
            errorMsg = "";
            // A single V20 Order instance serves only as the source of GetCurrentPtypeUnitID and
            // GetPtypeUnit for every line.
            var order = new OrderAPI();

            for (int i = 0; i < details.Count; i++)
            {
                var ptinfo = relitionPtypeList.Find(x => x.EcShopSkuID == details[i].skuId);
                if(ptinfo==null)
                {
                    // Returning null discards the lines already built; the message says the
                    // product has no mapping set.
                    errorMsg = "商品：【" + details[i].skuName + "】未设置商品对应关系";
                    return null;
                }
                var ptypeId = ptinfo.PtypeID;
                if(string.IsNullOrEmpty(ptypeId))
                {
                    errorMsg = "商品：【" + details[i].skuName + "】未在erp中查询到";
                    return null;
                }
               
                FxERPS3SaleOrderDetailsItem reOrder = new FxERPS3SaleOrderDetailsItem();

                
                var DtPtypeUnit = ptypeViaSkuIds.ptypeUnits.FilterDataTable("ptypeid='" + ptypeId + "'");
                var ptinfoExtDt = ptypeViaSkuIds.Ext1.FilterDataTable("ptypeid='" + ptypeId + "'");
                //计算当前下单单位
                var currentPtypeUnitId = order.GetCurrentPtypeUnitID(ptinfoExtDt);
                
                // Gives the base unit, order unit, conversion rate and maxQty from the product's
                // unit rows, its current order unit and the shop line.
                PtypeUnitAdpterResult ptypeUnitAdpterResult = order.GetPtypeUnit(db, cfg, DtPtypeUnit, currentPtypeUnitId, details[i]);

                string unitId = "0";//单位
                string qty = "1";//数量
                decimal rate = 1;//换算率

                rate = ptypeUnitAdpterResult.Rate;
                // A zero rate is rejected so no order line carries a zero unit conversion.
                if (ptypeUnitAdpterResult.Rate == 0)
                {
                    errorMsg = "商品：【" + details[i].skuName + "】的单位换算关系为0";
                    return null;
                }
                unitId = ptypeUnitAdpterResult.unitId;
                qty = ptypeUnitAdpterResult.maxQty.ToString("0.00");

                //仓库编码
                var ktypeid = OrderImportUtil.GetKType(cfg, erpcfg, reList, details[i].StorageId);


                var BatchQueryParam = new QueryGoodsBatchParam()
                {
                    cfg = cfg,
                    ptypeId = ptypeId,
                    ktypeId = ktypeid,
                    stypeid = erpcfg.STypeId
                };
                // ext2 from the mapping is passed as "itemid" so the batch lookup and ItemID use
                // the same value.
                BatchQueryParam.extParam.Add("itemid", ptinfo.ext2);
                var discountValue = "0";


                OrderTaxHelper OrderTax = new OrderTaxHelper(details[i], ptinfo, cfg, ptypeUnitAdpterResult);
                discountValue = OrderTax.tax.ToString();


                // BillType comes from the inherited Billtype value.
                reOrder.BillType = Billtype;
                reOrder.BillDate = BillDate.ToString("yyyy-MM-dd");
                // Tax is the helper's tax figure converted from text to an integer.
                reOrder.Tax = discountValue.ToInt32IfNull();
                // Row index starts at 1 here, unlike the zero-based index in the sale-bill
                // builder.
                reOrder.__RowIndex = i + 1;
                reOrder.KID = ktypeid.ToInt32IfNullOrEmpty();
                reOrder.KFullName = "仓库";
                reOrder.UID = ptypeUnitAdpterResult.baseUnitId.ToInt32IfNullOrEmpty();
                // Every line uses the cargo slot from the ERP config.
                reOrder.CargoID = erpcfg.CargoID.ToInt32IfNullOrEmpty();
                reOrder.CargofullName = "默认货位";
                reOrder.MUID = unitId.ToInt32IfNullOrEmpty();
                reOrder.MQty = qty.ToDecimalIfNull();
                reOrder.MUnitRate = rate;
                reOrder.MUnitMsg = "";
                reOrder.BillNumberID = 0;
                reOrder.PID = ptypeId.ToInt32IfNullOrEmpty();
                reOrder.UserCode = details[i].skuNo;
                reOrder.FullName = details[i].skuName;
                reOrder.CostingMethod = ptinfo.ext1.ToInt32IfNullOrEmpty();
                reOrder.IsBaseUnitID = true;
                reOrder.Qty = details[i].qty.ToDecimalIfNull();
                reOrder.Discount = OrderTax.disCount;
                reOrder.GoodsCostPrice = -1;
                // Lot number, expiry date and production date come from the stock handler's batch
                // for this product and warehouse.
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

                reOrder.FloatUID = -1;
                reOrder.FloatQty = 0;

                reOrder.ReferCostPrice = 0;
                reOrder.PriceSource = "线上销售";
                reOrder.PriceRuleID = 0;
                reOrder.PriceDetailID = 0;
                reOrder.ItemID = ptinfo.ext2.ToInt32IfNullOrEmpty();
                reOrder.Remarks = "";
                reOrder.FloatUnit = null;
                reOrder.FloatUnitMsg = "";
                reOrder.FloatUnitRate = 0;
                reOrderList.Add(reOrder);
            }

            return reOrderList;
        }

        /// <summary>
        /// Returns ERP order-bill lines that still have quantity to deliver, together with the shop
        /// lines matched against them.
        /// </summary>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {

            // Qty is the quantity still owed: ReachQty minus the erpQty already recorded for the
            // same SKU, owner and gift flag, with no shop row counting as 0. For example, ReachQty
            // 5 and erpQty 2 give 3, and equal values give 0 and are dropped by qty > 0.
            var sql = @"
                select * from (
                        select  distinct 
                        d.billCode as ErpOrderId,o.PID,(o.ReachQty -ISNULL(c.erpQty,0)) as Qty,b.typeId,q.EcShopSkuID,o.IsGift,q.OwnerID,0 as itemID
                        from Bill_OrderBill o with(nolock)
         left join Bill_OrderIndex d with(nolock) on o.billNumberID=d.billNumberId
         left join Bas_PType b with(nolock) on  o.PID=b.PID
		 left join Bas_PType_Item item with(nolock) on  o.ItemID=item.ItemID
         left join RaldalinProductRelations q with(nolock)  on b.Pid=q.ErpProductID and (item.ItemID = q.ErpColorIds or item.ItemID is null) and q.shopID=@shopID
						left join RaldalinNewOrderItems c with(nolock)  on  c.orderID=@orderId and c.shopID=@shopID and c.goodsID=q.EcShopSkuID and c.goodsOwnerID=q.OwnerID and c.goodsType=o.IsGift 
                       where d.Billcode=@erpBillcode
                    ) y where qty>0;";
            // The second result set holds the shop lines still unfilled, ordered by itemID and
            // then goodsType.
            sql += " select * from  RaldalinNewOrderItems with(nolock)  where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            db.AddInParam("shopID", cfg.shopID);
            var ds = db.GetDataSet(sql);
            var pa = new OrderCallBackParam()
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]
            };
            // The ERP table is copied before matching and put back afterwards, so the returned
            // ErpDt holds the rows as read, whatever GetOrderItems does to the table it was given.
            var ErpBtemp = ds.Tables[0].Copy();
            pa.ecdt = OrderCallBackUtil.GetOrderItems(pa);
            pa.ErpDt = ErpBtemp;
            return pa;
        }
    }
}

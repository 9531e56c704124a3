/*
 * Imports returned-order lines into the ERP saleBackBill table, lists sale orders that need
 * repair, and reads stock batches for one product in one warehouse. addReturnedOrderDetail first
 * resolves the warehouses and ERP products for all lines. It then checks and inserts each line in
 * turn, binding that line's parameters on the shared db object just before each ExecSQL. The other
 * two methods bind their parameters, run one procedure or exec statement, and map the rows into
 * model lists. Every other member comes from V993.Order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V995
{
    public class Order : V993.Order
    {
        /// <summary>
        /// 添加退货单明细
        /// </summary>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <param name="BillDate"></param>
        /// <returns></returns>
        public override string addReturnedOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<returnedItemsResult> details, DateTime BillDate)
        {
            // Warehouse data for every detail is fetched once here and reused inside the loop to
            // resolve each line's warehouse number.
            var skuWarehouseList = OrderImportUtil.GetKTypeList(db, cfg, details);

            // A single lookup fetches the shop's ERP products for all detail SKU ids; the raw
            // result is also handed to the per-line helper, and its ptype table is mapped to
            // PtypeInfo for matching.
            PtypeQuery ptypelist = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            var ptypes = ptypelist.ptype.ToEntitiyList<PtypeInfo>();

            SyncFactory.GetStock(cfg.shopID.ToString());

            // The N-prefixed columns reuse the plain parameters (NSalePrice gets @SalePrice,
            // Ntotal gets @total) and the CurM columns reuse the M parameters, so each such pair
            // always stores the same value.
            string sqlstr = @"INSERT INTO saleBackBill (billNumberID,ptypeid,qty,SalePrice,Discount,DiscountPrice,costprice,total,TaxPrice,
	                                                     TaxTotal,TaxMoney,NTaxMoney,Comment,IsUnit2,InputCostPrice,GoodsOrder,GoodsCostPrice,GoodsCostTotal,
                                                         SaleTotal,Tax,KTypeID,Stypeid,OutFactoryDate,NSalePrice,NSaleTotal,NDiscountPrice,
                                                         Ntotal,NTaxPrice,NTaxTotal,Mqty,MSalePrice,MDiscountPrice,MTaxPrice,CurMSalePrice,
                                                         CurMDiscountPrice,CurMTaxPrice,cargoID,unitid,Munitid,IsGift,ETypeID,ItemID,IsCombined,
                                                        jobnumber,FromBillID,FromBillNumberID,PriceSource,MUnitRate,ProduceDate,ValidDate,GoodsNumber)
                               VALUES(
		                                  @billNumberID,@ptypeid,@qty,@SalePrice,@Discount,@DiscountPrice,@costprice,@total,@TaxPrice,
		                                  @TaxTotal,@TaxMoney,@NTaxMoney,@Comment,@IsUnit2,@InputCostPrice,@GoodsOrder,@GoodsCostPrice,@GoodsCostTotal,
		                                  @SaleTotal,@Tax,@KTypeID,@Stypeid,@OutFactoryDate,@SalePrice,@SaleTotal,@DiscountPrice,
                                          @total,@TaxPrice,@TaxTotal,@Mqty,@MSalePrice,@MDiscountPrice,@MTaxPrice,@MSalePrice,
                                          @MDiscountPrice,@MTaxPrice,@cargoID,@unitid,@Munitid,@IsGift,@ETypeID,@ItemID,@IsCombined,
                                          @jobnumber,@FromBillID,@FromBillNumberID,@PriceSource,@MUnitRate,@ProduceDate,@ValidDate,@GoodsNumber)";

            // The loop stops at the first detail that fails a check or an insert and returns that
            // line's message; lines inserted before it are not undone by this method.
            for (int i = 0; i < details.Count; i++)
            {
                // The detail is matched to an ERP product by its skuId against EcShopSkuID, and
                // the first match wins.
                var ptype = ptypes.Find(x => x.EcShopSkuID == details[i].skuId);
                if (ptype == null)
                {

                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                // A mapping row that exists but carries no PtypeID means the product was not found
                // in the ERP, which gets its own message.
                if (string.IsNullOrEmpty(ptype.PtypeID))
                {
                    return "商品：【" + details[i].skuName + "】未在erp中查询到";
                }
                // The helper supplies this line's ERP product id, quantities, prices, tax amounts,
                // units, unit rate, stype and gift flag from the detail, the fetched products and
                // both configs.
                var skuByErp = new IxsaVanSaleBackDetailHelper(details[i], ptypelist, erpcfg, cfg);
                // A zero unit rate is rejected before any parameter for this line is bound, so
                // MUnitRate below is never zero.
                if (skuByErp.unitRate == 0)
                {
                    return "商品：【" + details[i].skuName + "】的单位换算关系为0";
                }

                // The warehouse number is resolved from the detail's warehouseId, and the cargo id
                // is then read for that warehouse.
                var ktypeNO = OrderImportUtil.GetKType(cfg, erpcfg, skuWarehouseList, details[i].warehouseId);
                var cargoID = GetCurrentCargoID(db, ktypeNO);

                // Batch dates that convert to default(DateTime) count as absent and are stored as
                // empty strings; other dates are written as yyyy-MM-dd text.
                DateTime batchProduced = details[i].batchProduced.ToDateTimeIfNull(default(DateTime));
                DateTime batchExpire = details[i].batchExpire.ToDateTimeIfNull(default(DateTime));
                string produceDate = string.Empty;
                string validDate = string.Empty;
                if (batchProduced != default(DateTime))
                {
                    produceDate = batchProduced.ToString("yyyy-MM-dd");
                }
                if (batchExpire != default(DateTime))
                {
                    validDate = batchExpire.ToString("yyyy-MM-dd");
                }
                db.AddInParam("ProduceDate", produceDate);
                db.AddInParam("ValidDate", validDate);
                // A null batch number is stored as an empty string.
                db.AddInParam("GoodsNumber", details[i].batchNumber ?? string.Empty);
                db.AddInParam("billNumberID", indexId);
                db.AddInParam("ptypeid", skuByErp.ptypeId);
                db.AddInParam("qty", skuByErp.qty);
                db.AddInParam("SalePrice", skuByErp.Price);
                db.AddInParam("discount", skuByErp.disCount);
                db.AddInParam("DiscountPrice", skuByErp.disPrice);

                db.AddInParam("costprice", 0);
                db.AddInParam("goodsno", 0);
                // total and SaleTotal both take skuByErp.Money, and through the shared parameters
                // so do Ntotal and NSaleTotal.
                db.AddInParam("total", skuByErp.Money);
                db.AddInParam("TaxPrice", skuByErp.TaxedPrice);
                db.AddInParam("TaxTotal", skuByErp.TaxedMoney);
                db.AddInParam("TaxMoney", skuByErp.TaxMoney);
                // NTaxMoney is given the same tax amount as TaxMoney.
                db.AddInParam("NTaxMoney", skuByErp.TaxMoney);
                db.AddInParam("Comment", "");
                db.AddInParam("IsUnit2", 0);
                db.AddInParam("InputCostPrice", 0);
                db.AddInParam("GoodsOrder", -1);
                db.AddInParam("GoodsCostPrice", -1);
                db.AddInParam("GoodsCostTotal", 0);
                db.AddInParam("SaleTotal", skuByErp.Money);
                db.AddInParam("Tax", skuByErp.tax);
                db.AddInParam("KTypeID", ktypeNO);
                db.AddInParam("Stypeid", skuByErp.stypeId);
                // OutFactoryDate holds the bill date, apart from the batch ProduceDate bound
                // above.
                db.AddInParam("OutFactoryDate", BillDate);

                db.AddInParam("cargoID", cargoID);
                db.AddInParam("unitid", skuByErp.baseUnitId);
                db.AddInParam("Munitid", skuByErp.MUnitID);
                db.AddInParam("MUnitRate", skuByErp.unitRate);
                db.AddInParam("Mqty", skuByErp.MQty);
                db.AddInParam("MSalePrice", skuByErp.MPrice);
                db.AddInParam("MDiscountPrice", skuByErp.MdisPrice);
                db.AddInParam("MTaxPrice", skuByErp.MTaxedPrice);
                db.AddInParam("IsGift", skuByErp.IsGift);
                // Every line is attributed to the employee set in the ERP config.
                db.AddInParam("ETypeID", erpcfg.ETypeId);
                db.AddInParam("ItemID", 0);
                db.AddInParam("IsCombined", 0);
                db.AddInParam("jobnumber", "");

                db.AddInParam("FromBillID", "0");
                db.AddInParam("FromBillNumberID", "0");
                db.AddInParam("PriceSource", "");



                // ExecSQL reports failure as false, which ends the import and names the product
                // whose line failed.
                var result = db.ExecSQL(sqlstr);
                if (!result)
                {
                    return "导入退货单明细失败【" + details[i].skuName + "】";
                }
            }

            // An empty string tells the caller that every detail was inserted.
            return "";
        }
        public override List<RaldalinNewOrder> GetRepairSaleOrder2List(IDataBase db, int shopId)
        {
            // The order-state value built by OrderImportUtil goes to the procedure as its
            // orderState parameter, next to the shop id.
            string sql = OrderImportUtil.GetImportOrderState(db, shopId);

            db.AddInParam("shopId", shopId);
            db.AddInParam("orderState", sql);

            // Each row returned by Raldalin_GetExOrderRepairList becomes one RaldalinNewOrder.
            DataTable dt = db.GetDataTableByProc("Raldalin_GetExOrderRepairList");
            return dt.ToEntitiyList<RaldalinNewOrder>();
        }

        public virtual List<GoodsBatchQuery> getGoodsBatchs(IDataBase db, string ptypeId, string ktypeId, string stypeid)
        {
            // Only the product, warehouse and stype vary between calls; the operator, bill type
            // and every other argument are fixed values, and billtypeid takes the class's billtype
            // value.
            string batchSql = @"exec Web_StockGoodsNumber @OperatorID,@Ktypeid,@PtypeId,
                        @isgoodsnumber,@billtypeid,@btypeid,@cargoid,@wxproperty,
                        @itemid,@iscombined,@stypeid,@isall,@filterStr,@AllowNegative";
            db.AddInParam("PtypeId", ptypeId);
            db.AddInParam("Ktypeid", ktypeId);
            db.AddInParam("stypeid", stypeid);
            db.AddInParam("OperatorID", "00001");
            db.AddInParam("isgoodsnumber", "0");
            db.AddInParam("billtypeid", billtype);
            db.AddInParam("btypeid", "");
            db.AddInParam("cargoid", "-1");
            db.AddInParam("wxproperty", "0");
            db.AddInParam("itemid", "0");
            db.AddInParam("iscombined", "0");
            db.AddInParam("isall", "0");
            db.AddInParam("filterStr", "");
            db.AddInParam("AllowNegative", "0");
            DataTable goodsTable = db.GetDataTable(batchSql);
            List<GoodsBatchQuery> batchs = new List<GoodsBatchQuery>();
            // A null or empty result gives an empty list, never null.
            if (goodsTable == null || goodsTable.Rows.Count == 0)
            {
                return batchs;
            }
            // Each row is mapped into a GoodsBatchQuery and added to batchs.
            foreach (DataRow row in goodsTable.Rows)
            {
                GoodsBatchQuery gb = new GoodsBatchQuery();
                // produceDate, validDate, GoodsNumber and Price must exist in the result, and a
                // DBNull cell becomes an empty string through ToString.
                gb.OutFactoryDate = row["produceDate"].ToString();
                gb.UsefulEndDate = row["validDate"].ToString();
                gb.JobNumber = row["GoodsNumber"].ToString();
                gb.GoodsCostPrice = row["Price"].ToString();
                // CargoId is optional in the result; when the column is absent the batch keeps its
                // default CargoId.
                if (row.Table.Columns.Contains("CargoId"))
                {
                    gb.CargoId = row["CargoId"].ToString();
                }
                batchs.Add(gb);
            }
            return batchs;
        }
        public Order()
        {

        }
    }
}

/*
 * Reads sale orders from the ERP database and writes downloaded order lines back into it, for one
 * shop at a time. The list query builds a filter, pages the order headers, then loads the item
 * lines for that page in one query and attaches them to their orders. The update lookup finds
 * headers by bill code or explain, then loads their item lines with the e-commerce product
 * mappings. The import inserts one OrderBill row per downloaded line. Each method registers named
 * parameters on the shared db object before it runs the SQL that refers to them, so the order of
 * those calls matters.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V992
{
    /// <summary>
    /// A8订单模块--V9.92版本
    /// </summary>
    public class OrderM2 : A8.V991.OrderM2
    {

        #region 查询
        /// <summary>
        /// 分页查询订单列表
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<OrderPageResult>> GetSaleOrderList(IDataBase db, QueryOrderParam param)
        {
            // This must run before the paged query. It returns the extra SQL text and also
            // registers on db the named parameters that the text refers to.
            string strWhere = GetQueryWhere(db, param);
            // Columns given as empty string literals fill result fields that this query does not
            // read from the header table. DlyCorpName is mapped from the TEL column. Both relation
            // joins are limited to @ShopId, so filters on qr or qer columns only match mappings
            // that belong to this shop.
            string strSql = @"SELECT bi.BillNumberId AS OrderId,bi.BillDate AS OrderDate,bi.BillCode AS OrderCode,b.Bid AS CustomerId,b.UserCode AS CustomerNo,b.FullName AS CustomerName,
                                        e.Eid AS EmployeeId,e.UserCode AS EmployeeNo,e.FullName AS EmployeeName,s.Kid AS WarehouseId,s.UserCode AS WarehouseNo,s.FullName AS WarehouseName,
                                        bi.[Comment] AS Comment,bi.waybillcode AS Waybillcode,'' AS DlyCorpCode,bi.TEL AS DlyCorpName,bi.totalmoney AS Totalmoney,'' AS DlyFee,
                                        bi.totalqty AS ItemsQty,'' AS AddName,'' AS AddProvince,'' AS AddCity,'' AS AddDistrict,'' AS AddAddr--,* 
                                     FROM OrderIndex bi 
                                     LEFT JOIN btype b ON b.typeId=bi.btypeid
                                     LEFT JOIN employee e ON e.typeId=bi.etypeid
                                     LEFT JOIN Stock s ON s.typeId=bi.ktypeid 
                                     left join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.Bid and qr.ShopId=@ShopId
                                     left join RaldalinEmployeeRelations qer on qer.ErpEtypeID=e.Eid and qer.ShopId=@ShopId
                                     WHERE 1=1  AND bi.billtype='300' " + strWhere + @"
                                ";
            // Draft rows are excluded unless IsDraft is set. This condition is appended after
            // strWhere, inside what becomes the derived table.
            if (!param.IsDraft)
                strSql += " and bi.draft=0 ";
            db.AddInParam("ShopId", param.ShopId);
            db.PageSize = param.PageSize;
            // The whole query is wrapped as derived table y. Paging and the descending OrderDate
            // sort then work on the aliased column names rather than the raw table columns.
            db.AddSelect("(" + strSql + ") y ", "y.OrderDate desc");

            int rowCount;
            int pageCount;
            // The paging call fills rowCount and pageCount. PageIndex is passed through unchanged.
            var orderList = db.GetResultToList<OrderPageResult>(param.PageIndex, out rowCount, out pageCount);

            if (orderList != null && orderList.Count > 0)
            {
                // Only the ids on the current page are collected, so the items need one query per
                // page rather than one per order.
                List<string> orderIds = orderList.Select(s => s.OrderId).ToList();
                var itemList = GetSaleOrderItems(db, orderIds);
                foreach (OrderPageResult item in orderList)
                {
                    // FindAll returns an empty list, never null, for an order with no matching
                    // items.
                    item.OrderItems = itemList.FindAll(f => f.OrderId == item.OrderId);
                }
            }
            return new PageResult<List<OrderPageResult>>()
            {
                data = orderList,
                rowCount = rowCount,
                pageCount = pageCount,
                pageSize = param.PageSize
            };
        }
        /// <summary>
        /// Returns an empty list without touching the database when ids is null or empty. A null
        /// result from the entity query is also turned into an empty list, so callers can always
        /// search the result.
        /// </summary>
        private List<OrderItems> GetSaleOrderItems(IDataBase db, List<string> ids)
        {
            List<OrderItems> orderItems = new List<OrderItems>();
            if (ids == null || ids.Count < 1)
            {
                return orderItems;
            }
            // Turns the id list into the text placed inside IN(...) below.
            string where = ids.ToJoinSqlString();

            // DiscountTotal is computed rather than read. For example, Qty 3 at DiscountPrice 12.5
            // gives 37.5. CostPrice and CostTotal come from the line's price and total columns.
            string strSql = @"SELECT s.BillNumberId AS OrderId,s.ID AS ItemId,p.Pid AS ProductId,p.UserCode AS ProductNo,p.FullName AS ProductName,
                                      s.price AS CostPrice,s.total AS CostTotal,s.TaxPrice AS TaxPrice,s.TaxTotal AS TaxTotal,s.discount AS Discount,s.DiscountPrice AS DiscountPrice,
                                      (s.Qty * s.DiscountPrice) AS DiscountTotal,pu.FullName AS Unit,s.Qty AS Qty,mpu.FullName AS MUnit,s.MQty AS MQty,s.MSalePrice AS MPrice
                                    FROM OrderBill s
                                    LEFT JOIN ptype p ON p.typeId=s.PtypeId
                                    LEFT JOIN PType_Units pu ON pu.UnitsId=s.UnitID
                                    LEFT JOIN PType_Units mpu ON mpu.UnitsId=s.MUnitID 
                                WHERE s.BillNumberId in(" + where + ")";

            var dt = db.GetEntityList<OrderItems>(strSql);
            return dt ?? orderItems;
        }
        /// <summary>
        /// Every fragment starts with "and", so the result can be appended directly after the fixed
        /// WHERE conditions. An empty string means no extra filters. Building the filter has a side
        /// effect: it registers parameters on db, and those parameters stay pending for the next
        /// query.
        /// </summary>
        private string GetQueryWhere(IDataBase db, QueryOrderParam param)
        {
            StringBuilder strWhere = new StringBuilder();

            // When both the ERP customer id and the customer number are given, only the id is
            // used. The number is a fallback.
            if (!string.IsNullOrEmpty(param.ErpCustomerId))
            {
                db.AddInParam("Bid", param.ErpCustomerId);
                strWhere.Append(" and b.Bid=@Bid ");
            }
            else if (!string.IsNullOrEmpty(param.ErpCustomerNo))
            {
                db.AddInParam("UserCode", param.ErpCustomerNo);
                strWhere.Append(" and b.UserCode=@UserCode ");
            }
            // The e-commerce customer filter is independent of the ERP customer filter. When
            // several are set, they are combined with AND.
            if (!string.IsNullOrEmpty(param.EcCustomerId))
            {
                db.AddInParam("EcShopStoreID", param.EcCustomerId);
                strWhere.Append(" and qr.EcShopStoreID=@EcShopStoreID ");
            }

            // The employee filter follows the same rule as the customer filter: the id wins over
            // the number.
            if (!string.IsNullOrEmpty(param.ErpEmployeeId))
            {
                db.AddInParam("Eid", param.ErpEmployeeId);
                strWhere.Append("and e.Eid=@Eid ");
            }
            else if (!string.IsNullOrEmpty(param.ErpEmployeeNo))
            {
                db.AddInParam("EmployeeUserCode", param.ErpEmployeeNo);
                strWhere.Append("and e.UserCode=@EmployeeUserCode ");
            }
            //查询条件加上电商账号ID
            if (!string.IsNullOrEmpty(param.EcEmployeeId))
            {
                db.AddInParam("EcShopEmployeeID", param.EcEmployeeId);
                strWhere.Append("and qer.EcShopEmployeeID=@EcShopEmployeeID ");
            }
            //查询条件加上订单时间
            if (param.StartDate.HasValue)
            {
                // Both date bounds are inclusive and formatted in 24-hour time. If EndDate has a
                // zero time part, only rows at or before midnight at the start of that day pass.
                strWhere.Append(" and bi.BillDate>='" + param.StartDate.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'");
            }
            if (param.EndDate.HasValue)
            {
                strWhere.Append(" and bi.BillDate<='" + param.EndDate.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'");
            }
            return strWhere.ToString();
        }
        /// <summary>
        /// The same parameter list is used twice, for bi.billcode and for bi.explain, so an id
        /// matches either column. The shop id is formatted directly into each relation join. The
        /// constant zero or empty columns fill fields of the update model that this query does not
        /// read. Red-word orders are excluded, as are orders with any line whose ReachQty is above
        /// zero.
        /// </summary>
        public override List<ParamUpdateEcOrderIndex> GetEcOrderIndexResult(IDataBase db, RaldalinConfig cfg, List<string> erpOrderIds)
        {
            string erpOrderIdList = GetOrderIdParamList(db, erpOrderIds);
            string strSql = string.Format(@"SELECT  n.orderid orderID,
						bi.billNumberId erpOrderId,
						n.erpOrderNo erpOrderNo,
						qr.EcShopStoreID		userID,
						0						itemsQty,
						''						addName,
						''						addProvince,
						''						addCity,
						''						addDistrict,
						''						addStreet,
						''						addAddr,
						''						addZip,
						''						addTel,
						''						addMobile,
						0						dlyFee,
						0						itemsFee,
						0						pmtFee,
						0						couponFaceValue,
						bi.totalmoney			finalFee,
						0						payStatus,
						''						buyerMemo,
						''						sellerMemo,
						''						payMent,
						0						payMannerID,
						''						taxcompany,
						0						taxFee,
						''						dlyCorpCode,
						''						waybill,
						0						salesmanID,
						sto.EcShopStorageID		StorageId
                                     FROM OrderIndex bi 
                                     LEFT JOIN btype b ON b.typeId=bi.btypeid
                                     LEFT JOIN employee e ON e.typeId=bi.etypeid
                                     LEFT JOIN Stock s ON s.typeId=bi.ktypeid 
					 left join RaldalinStorageRelations sto on s.kid=sto.ErpStorageID and sto.ShopId={0}
                                     left join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.Bid and qr.ShopId={1}
                                     left join RaldalinEmployeeRelations qer on qer.ErpEtypeID=e.Eid and qer.ShopId={2}
					 left join RaldalinNewOrder n on n.ErpOrderNo=bi.Billcode and n.shopid={3}
                                     WHERE bi.redWord=0 and not exists (select 1 from OrderBill ob where ob.billNumberID=bi.billNumberId and ob.ReachQty >0 ) AND bi.billtype='{4}'  AND (bi.billcode in ({5}) or bi.explain in ({6}))
                                ", cfg.shopID, cfg.shopID, cfg.shopID, cfg.shopID, Billtype, erpOrderIdList, erpOrderIdList);

            // When the header query returns no rows, the method returns an empty list and no item
            // query is run.
            var dt = db.GetDataTable(strSql);
            List<ParamUpdateEcOrderIndex> list = new List<ParamUpdateEcOrderIndex>();

            if (dt != null && dt.Rows.Count > 0)
            {

                list = dt.ToList<ParamUpdateEcOrderIndex>(false);
                // erpOrderId holds billNumberId here, so item lines are matched to headers by the
                // internal bill id, not by the bill code.
                List<string> ids = list.Select(dr => dr.erpOrderId).ToList();
                string itemStrSql = string.Format(@"SELECT          s.BillNumberId erpOrderId,
						0 orderItemID,
							qp.EcShopSkuID	skuId,
							qp.EcShopProductID	productID,
							p.FullName	ErpProductName,
							p.UserCode	ErpProductNo,
							0	cost,
							0	pmtFee,
							0	couponFaceValue,
							s.price	mktPrice,
							s.DiscountPrice	price,
							s.taxPrice	taxedPrice,
							s.price	disPrice,
							s.qty	qty,
							0	deliverQty,
							pu.FullName	unit,
							s.MSalePrice	maxMktPrice,
							s.mtaxprice	maxPrice,
							s.mtaxprice	maxTaxedPrice,
							s.mqty	maxQty,
							s.munitrate	maxUnitRate,
							mpu.FullName	maxUnit,
							s.SaleTotal	mktTotal,
							s.SaleTotal	total,
							s.taxtotal	taxedTotal,
							0	StorageId,
							s.Comment	buyerMemo,
                                                        s.isgift productType
                                    FROM OrderBill s
                                    LEFT JOIN ptype p ON p.typeId=s.PtypeId
                                    LEFT JOIN PType_Units pu ON pu.UnitsId=s.UnitID
                                    LEFT JOIN PType_Units mpu ON mpu.UnitsId=s.MUnitID 
					left join RaldalinProductRelations qp on qp.ErpProductID=p.PID and shopid={0}
                                WHERE s.BillNumberId in({1})", cfg.shopID, ids.ToJoinSqlString());
                // When the extended config sets dlyFeePrec, item lines for the product with that
                // pid are left out of the returned items.
                if (cfg.extCfg != null && !string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
                {
                    itemStrSql += " and p.pid <> " + cfg.extCfg.dlyFeePrec;
                }

                var dtItem = db.GetDataTable(itemStrSql);
                List<ParamUpdateEcOrderItem> entryItem = dtItem.ToList<ParamUpdateEcOrderItem>(false);
                foreach (ParamUpdateEcOrderIndex item in list)
                {
                    // Each header gets the item lines whose erpOrderId equals its own. A header
                    // with no lines gets an empty list.
                    item.orderItems = entryItem.FindAll(f => f.erpOrderId == item.erpOrderId);
                }
            }
            return list;
        }
        private string GetOrderIdParamList(IDataBase db, List<string> erpOrderIds)
        {
            if (erpOrderIds == null || erpOrderIds.Count < 1)
            {
                return new List<string>().ToJoinSqlString();
            }
            List<string> names = new List<string>();
            for (int i = 0; i < erpOrderIds.Count; i++)
            {
                string name = "ErpOrderId" + i;
                db.AddInParam(name, erpOrderIds[i]);
                names.Add("@" + name);
            }
            return string.Join(",", names);
        }
        #endregion
        #region 订单下载
        protected override string GetOrderDetailSql()
        {
            string strSql = @"insert into OrderBill(billNumberID,
                                                                ptypeid,
                                                                qty,
                                                                price,
                                                                total,
                                                                ReachQty,
                                                                Comment,
                                                                Checked,
                                                                TeamNO1,
                                                                PassQty,
                                                                IsUnit2,
                                                                Discount,
                                                                DiscountPrice,
                                                                TaxPrice,
                                                                TaxTotal,
                                                                SaleTotal,
                                                                Tax,
                                                                KTypeID,
                                                                Stypeid,
                                                                FromBillNumberID,
                                                                FromBillID,
                                                                ReachTotal,
                                                                ReachTaxTotal,
                                                                RequestBillNumberID,
                                                                RequestBillID,NSalePrice,NSaleTotal,NDiscountPrice,NTotal,NTaxPrice,NTaxTotal,
                                                                MQty,MSalePrice,MDiscountPrice,MTaxPrice,CurMSalePrice,CurMDiscountPrice,CurMTaxPrice,
                                                                ItemID,IsCombined,UnitID,MUnitID,CargoID,TaxMoney,NTaxMoney,MUnitRate,IsGift,
                                                                ProduceDate,ValidDate,GoodsNumber,Id,NUnitID,NQty,UnitRate,PromoType
                                                                )
                                                                values(
                                                                @billNumberID,
                                                                @ptypeid,
                                                                @qty,
                                                                @price,
                                                                @total,
                                                                @ReachQty,
                                                                @Comment,
                                                                @Checked,
                                                                @TeamNO1,
                                                                @PassQty,
                                                                @IsUnit2,
                                                                @Discount,
                                                                @DiscountPrice,
                                                                @TaxPrice,
                                                                @TaxTotal,
                                                                @SaleTotal,
                                                                @Tax,
                                                                @KTypeID,
                                                                @Stypeid,
                                                                @FromBillNumberID,
                                                                @FromBillID,
                                                                @ReachTotal,
                                                                @ReachTaxTotal,
                                                                @RequestBillNumberID,
                                                                @RequestBillID,@NSalePrice,@NSaleTotal,@NDiscountPrice,@NTotal,@NTaxPrice,@NTaxTotal,
                                                                @MQty,@MSalePrice,@MDiscountPrice,@MTaxPrice,@CurMSalePrice,@CurMDiscountPrice,@CurMTaxPrice,
                                                                @ItemID,@IsCombined,@UnitID,@MUnitID,@CargoID,@TaxMoney,@NTaxMoney,@MUnitRate,@IsGift,
                                                                @ProduceDate,@ValidDate,@GoodsNumber,@Id,@NUnitID,@NQty,@UnitRate,@PromoType
                                                                ); select @@IDENTITY;";
            return strSql;
        }
        /// <summary>
        /// Returns an empty string on success, or a message naming the first line that failed.
        /// Processing stops at that line, and lines inserted before it are not removed by this
        /// method. Warehouses, product mappings, default cargo and the stock service are loaded
        /// once before the loop, not once per line.
        /// </summary>
        protected override string AddOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            List<RaldalinStorageRelations> ktypeList = OrderImportUtil.GetKTypeList(db, cfg, details);
            var productQuery = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);

            List<PtypeInfo> PtypeList = productQuery.ptype.ToEntitiyList<PtypeInfo>();

            // The distinct ptype ids limit the default cargo lookup to the products in this order.
            List<string> PtypeIdList = PtypeList.Select(p => p.PtypeID).Distinct().ToList();

            var defaultCargoList = GetProductDefaultCargo(db, cfg.IsOpenProductCargo, erpcfg.STypeId, PtypeIdList);

            var stock = SyncFactory.GetStock(cfg.shopID.ToString());

            Order order = new Order();

            for (int i = 0, len = details.Count; i < len; i++)
            {
                // A line is matched to an ERP product through its e-commerce SKU id. A line with
                // no mapping ends the import with a message.
                var ptype = PtypeList.Find(x => x.EcShopSkuID == details[i].skuId);
                if (ptype == null)
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                string ptypeid = ptype.PtypeID;
                if (string.IsNullOrEmpty(ptypeid))
                {
                    return "商品：【" + details[i].skuName + "】未在erp中查询到";
                }
                // Only the unit rows for this product are passed on. The unit id chosen from them
                // feeds the helper that computes quantities, prices and tax for the line.
                var unitList = productQuery.Ext1.FilterDataTable("ptypeid='" + ptypeid + "'");
                string UnitId = order.GetCurrentPtypeUnitID(unitList);
                IxsaVanOrderTaxHelper ErpDetailHelper = new IxsaVanOrderTaxHelper(details[i], productQuery, ptype, cfg, UnitId);

                // A zero unit rate is rejected before any insert, because the rate is written as
                // MUnitRate for the line.
                if (ErpDetailHelper.unitRate == 0)
                {
                    return "商品：【" + details[i].skuName + "】的单位换算关系为0";
                }
                // The warehouse comes from the line's StorageId, resolved through the preloaded
                // warehouse relations and the ERP config.
                string ktypeId = OrderImportUtil.GetKType(cfg, erpcfg, ktypeList, details[i].StorageId);

                QueryGoodsBatchParam goodsParam = new QueryGoodsBatchParam();
                goodsParam.cfg = cfg;
                goodsParam.ptypeId = ptypeid;
                goodsParam.ktypeId = ktypeId;
                goodsParam.stypeid = erpcfg.STypeId;
                // Batch info for this product, warehouse and stype supplies the production date,
                // valid date and batch number below. It can also supply a cargo id, which
                // overrides the default.
                var goodsinfo = stock.GetGoodsBatchInfo(db, goodsParam);
                db.AddInParam("ProduceDate", goodsinfo.OutFactoryDate);
                db.AddInParam("ValidDate", goodsinfo.UsefulEndDate);
                db.AddInParam("GoodsNumber", goodsinfo.JobNumber);

                db.AddInParam("MUnitID", ErpDetailHelper.MUnitID);
                db.AddInParam("MQty", ErpDetailHelper.MQty);
                db.AddInParam("MUnitRate", ErpDetailHelper.unitRate);

                // billNumberID ties the line to the header row identified by indexId.
                db.AddInParam("billNumberID", indexId);
                db.AddInParam("ptypeid", ptypeid);
                db.AddInParam("qty", ErpDetailHelper.qty);
                db.AddInParam("price", ErpDetailHelper.Price);
                db.AddInParam("ReachQty", 0);
                string remark = ErpDetailHelper.remark;
                db.AddInParam("Comment", remark);
                db.AddInParam("Checked", 0);
                db.AddInParam("TeamNO1", "");
                db.AddInParam("PassQty", 0);
                db.AddInParam("IsUnit2", 0);
                db.AddInParam("Discount", ErpDetailHelper.disCount);
                db.AddInParam("TaxMoney", ErpDetailHelper.TaxMoney);
                db.AddInParam("NTaxMoney", ErpDetailHelper.TaxMoney);
                db.AddInParam("total", ErpDetailHelper.disMoney);
                db.AddInParam("DiscountPrice", ErpDetailHelper.disPrice);
                db.AddInParam("SalePrice", ErpDetailHelper.Price);
                db.AddInParam("NSalePrice", ErpDetailHelper.Price);
                db.AddInParam("NSaleTotal", ErpDetailHelper.Money);
                db.AddInParam("NTotal", ErpDetailHelper.disMoney);
                db.AddInParam("NDiscountPrice", ErpDetailHelper.disPrice);
                db.AddInParam("NTaxPrice", ErpDetailHelper.TaxedPrice);
                db.AddInParam("NTaxTotal", ErpDetailHelper.TaxedMoney);
                db.AddInParam("MSalePrice", ErpDetailHelper.MPrice);
                db.AddInParam("MDiscountPrice", ErpDetailHelper.MdisPrice);
                db.AddInParam("MTaxPrice", ErpDetailHelper.MTaxedPrice);
                db.AddInParam("CurMSalePrice", ErpDetailHelper.MPrice);
                db.AddInParam("CurMDiscountPrice", ErpDetailHelper.MdisPrice);
                db.AddInParam("CurMTaxPrice", ErpDetailHelper.MTaxedPrice);
                db.AddInParam("TaxPrice", ErpDetailHelper.TaxedPrice);
                db.AddInParam("TaxTotal", ErpDetailHelper.TaxedMoney);
                db.AddInParam("SaleTotal", ErpDetailHelper.Money);
                db.AddInParam("Tax", ErpDetailHelper.tax);
                db.AddInParam("KTypeID", ktypeId);
                db.AddInParam("Stypeid", erpcfg.STypeId);
                db.AddInParam("FromBillNumberID", 0);
                db.AddInParam("FromBillID", 0);
                db.AddInParam("ReachTotal", 0);
                db.AddInParam("ReachTaxTotal", 0);
                db.AddInParam("RequestBillNumberID", 0);
                db.AddInParam("RequestBillID", 0);
                db.AddInParam("ItemID", 0); //子件ID
                db.AddInParam("IsCombined", 0);

                // Cargo is chosen in this order. A cargo id on the batch info is used first.
                // Otherwise the product's default for this warehouse is used, and if that is
                // blank, erpcfg.CargoID. For example, with no batch cargo and no default, the
                // config cargo is used.
                string cargoId = defaultCargoList?.FirstOrDefault(d => d.KtypeId == ktypeId && d.PtypeId == ptypeid)?.CargoId;
                if (cargoId.IsNullOrWhiteSpace()) cargoId = erpcfg.CargoID;
                if (!goodsinfo.CargoId.IsNullOrWhiteSpace()) cargoId = goodsinfo.CargoId;
                db.AddInParam("CargoID", cargoId);
                db.AddInParam("UnitID", ErpDetailHelper.baseUnitId);

                // Only productType "1" marks the line as a gift. Any other value, including null,
                // gives 0.
                int isgift = details[i].productType == "1" ? 1 : 0;

                db.AddInParam("IsGift", isgift);

                db.AddInParam("NUnitID", ErpDetailHelper.nUnitID);
                db.AddInParam("NQty", ErpDetailHelper.nQty);
                db.AddInParam("UnitRate", ErpDetailHelper.nUnitRate);
                // Id is the line's zero-based position in details, so lines keep the order they
                // had in the download.
                db.AddInParam("Id", i);
                db.AddInParam("PromoType", ErpDetailHelper.promoType);

                // A null or non-positive identity is treated as a failed insert.
                int details_id = db.ExecSQLReturnObj(this.GetOrderDetailSql()).ToInt32IfNull(0);
                if (details_id <= 0)
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }

                // Custom line data is written after the insert, because it needs the new detail
                // id. Its boolean result is not checked here.
                this.AddOrderDetailCustom(db, cfg, indexId, details[i], details_id);
            }

            return "";
        }
        /// <summary>
        /// 订单明细自定义信息
        /// ex:会员签名，产品条码，固定资产编码等
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="indexId"></param>
        /// <param name="detail"></param>
        /// <param name="detailId"></param>
        public virtual bool AddOrderDetailCustom(IDataBase db, RaldalinConfig cfg, int indexId, OrderDetailResult detail, int detailId)
        {
            // Virtual, so a later version can replace how custom line data is stored. By default
            // it passes the line, config and Billtype to a helper that writes the data against the
            // given header and detail ids.
            var detailHelper = new A8OrderDetailsUserdefinedHelper(db, detail, cfg, Billtype);
            return detailHelper.AddOrderDetailCustom(indexId, detailId);
        }
        #region 自定义订单信息
        /// <summary>
        /// 订单自定义信息
        /// ex:会员卡信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="IndexId"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        protected override bool AddOrderIndexCustom(IDataBase db, RaldalinConfig cfg, int IndexId, OrderIndexResult order)
        {
            // This is the header-level counterpart to AddOrderDetailCustom. It passes the order,
            // config and Billtype to a helper that writes custom data for the header row IndexId.
            var detailHelper = new A8OrderIndexUserdefinedHelper(db, order, cfg, Billtype);
            return detailHelper.AddOrderIndexCustom(IndexId);
        }
        #endregion

        #endregion
    }
}

/*
 * Handles sale bills for one ERP version by overriding an inherited order class. It writes the
 * received amount and payment method of an imported order, inserts its detail rows with tax, unit,
 * warehouse, cargo and batch data, and hands each header and detail row to custom-field helpers.
 * It also pages sale delivery bills and sale return bills and attaches the item rows of each page.
 * Both list methods take their filter from GetQueryWhere, which adds parameters to the same db
 * object that later runs the paged select, so the filter must be built before the select is issued
 * on that object.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V992
{
    /// <summary>
    /// Version-specific overrides; the billtype value passed to the payment procedure and to the
    /// custom-field helpers is inherited, not declared here.
    /// </summary>
    public class Order : V991.Order
    {

        /// <summary>
        /// Returns null when nothing is written or when both steps succeed, and a Chinese error
        /// message when a step fails. When ValidateIsDownPayByBiz rejects the order, neither the
        /// header update nor the payment procedure runs.
        /// </summary>
        public override string addOrderPayInfo(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult order)
        {
            if (!ABillImportUtil.ValidateIsDownPayByBiz(cfg, order))
            {
                return null;
            }

            // The header's received amount is written twice, to TotalInMoney and ntotalinmoney,
            // both from finalFee.
            db.AddInParam("BillNumberId", indexId);
            db.AddInParam("ntotalinmoney", order.finalFee);
            db.AddInParam("TotalInMoney", order.finalFee);
            //更新主表实际收款
            string orderIndexSql = @"update  BillIndex set TotalInMoney=@TotalInMoney,ntotalinmoney=@ntotalinmoney where BillNumberId=@BillNumberId";
            // On a failed update it returns before the procedure call, so no payment row is added
            // for this bill.
            if (!db.ExecSQL(orderIndexSql))
            {
                return "导入订单主表收款金额出错!";
            }
            // Clears the update's parameters so they are not sent along with the stored procedure
            // call below.
            db.ClearParam();
            //调用多批次付款方式处理存储过程
            db.AddInParam("Total", order.finalFee.ToDecimalIfNull());
            db.AddInParam("NTotalMoney", order.finalFee.ToDecimalIfNull());//金额
            db.AddInParam("BillNumberID", indexId);
            // The payment method id comes from the ERP config, with 1 passed as the fallback for a
            // null or empty value.
            db.AddInParam("atypeid", erpcfg.AtypeId.ToInt32IfNullOrEmpty(1));//erp付款方式id
            db.AddInParam("comment", "");//备注
            db.AddInParam("vipcardid", null);
            db.AddInParam("tradeno", "");
            db.AddInParam("paytype", 0);//0收款单 1付款单
            // The inherited billtype is passed with 11 as its fallback.
            db.AddInParam("billtype", billtype.ToInt32IfNullOrEmpty(11)); //收款单 75采购付款
            db.AddInParam("yhtype", 0);//0 不优惠,1添加并应用方案,2 方案列表中选择 
            db.AddInParam("couponcode", "");
            db.AddInParam("viptotal", 0);
            //在付款单中插入数据调用存储过程添加 付款方式
            db.AddReturnParam();
            db.ExecProc("Gp_InsertMultAtype");
            if (db.GetReturnValue<int>() < 0)
            {
                return "导入订单收款方式出错!";
            }
            return null;
        }

        /// <summary>
        /// Pages BillIndex rows with billtype '11', newest BillDate first. It then loads the item
        /// rows of every bill on the page in one query and sets TotalMoney, ErpOrderCode and
        /// OrderItems on each bill.
        /// </summary>
        public override PageResult<List<OrderPageResult>> GetSaleDeliveryList(IDataBase db, QueryOrderParam param)
        {
            // Must run before AddSelect and the paged read, since it adds the filter parameters to
            // db.
            string where = GetQueryWhere(db, param);
            string orderSql = $@"SELECT bi.BillNumberId AS OrderId,bi.BillDate AS OrderDate,bi.BillCode AS OrderCode,b.Bid AS CustomerId,b.UserCode AS CustomerNo,b.FullName AS CustomerName,
                                        e.Eid AS EmployeeId,e.UserCode AS EmployeeNo,e.FullName AS EmployeeName,s.Kid AS WarehouseId,s.UserCode AS WarehouseNo,s.FullName AS WarehouseName,
                                        bi.[Comment] AS Comment,bi.waybillcode AS Waybillcode,'' AS DlyCorpCode,bi.TEL AS DlyCorpName,
                                        bi.RedWord,
                                        bi.totalmoney AS Totalmoney,'' AS DlyFee,
                                        bi.totalmoney as ItemsMoney,                                        
                                        bi.preferencemoney as pmtFee,
                                        bi.totalqty AS ItemsQty,'' AS AddName,'' AS AddProvince,'' AS AddCity,'' AS AddDistrict,'' AS AddAddr--,* 
                                     FROM BillIndex bi 
                                     LEFT JOIN btype b ON b.typeId=bi.btypeid and b.deleted=0
                                     LEFT JOIN employee e ON e.typeId=bi.etypeid and e.deleted=0
                                     LEFT JOIN Stock s ON s.typeId=bi.ktypeid 
                                     left join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.Bid and qr.ShopId=@ShopId
                                     left join RaldalinEmployeeRelations qer on qer.ErpEtypeID=e.Eid and qer.ShopId=@ShopId
                                     WHERE 1=1  AND bi.billtype='11' {where}
";
            // Unless drafts are requested, only bills with draft=0 are returned; the clause is
            // appended after the filter text, still inside the WHERE.
            if (!param.IsDraft)
            {
                orderSql = orderSql + " and bi.draft=0 ";
            }
            // ShopId is used by both relation joins, so customer and employee mappings of other
            // shops are ignored.
            db.AddInParam("ShopId", param.ShopId);
            db.PageSize = param.PageSize;
            // The query is wrapped as derived table y so paging can sort on the OrderDate alias.
            db.AddSelect("(" + orderSql + ") y ", "y.OrderDate desc");

            int total, pageCount;
            // total and pageCount come from the paged read and are copied into the result
            // unchanged.
            List<OrderPageResult> orderList = db.GetResultToList<OrderPageResult>(param.PageIndex, out total, out pageCount);
            if (orderList != null && orderList.Count > 0)
            {
                // The ids come from this page only, so the item query never reads more bills than
                // one page holds.
                List<string> ids = orderList.Select(s => s.OrderId).ToList();
                DataTable items = GetSaleOrderItems(db, ids);
                // The same DataTable serves twice: mapped to OrderItems for the item lists, and
                // searched raw for BillOrderCode, which OrderItems may not carry.
                List<OrderItems> itemList = items.ToList<OrderItems>();
                foreach (OrderPageResult item in orderList)
                {
                    // Net amount is bill total minus discount; for example totalmoney 100 and
                    // pmtFee 5 give "95".
                    item.TotalMoney = (item.TotalMoney.ToDecimalIfNull() - item.PmtFee.ToDecimalIfNull()).ToString();
                    // Takes the first item row for this bill. Select returns an empty array when
                    // the bill has no item rows, and such a bill gets an empty code.
                    item.ErpOrderCode = items.Select("OrderId=" + item.OrderId).Select(r => r["BillOrderCode"].ToString()).FirstOrDefault() ?? "";
                    // Items are matched to their bill by comparing the OrderId strings.
                    item.OrderItems = itemList
                        .Where(p => p.OrderId == item.OrderId)
                        .ToList();
                }
            }
            return new PageResult<List<OrderPageResult>> { data = orderList, rowCount = total, pageCount = pageCount, pageSize = param.PageSize };
        }

        /// <summary>
        /// Returns null for a null or empty id list; the only caller passes a non-empty list. The
        /// OrderIndex join brings in the source order's code, with '' when the row has no linked
        /// order.
        /// </summary>
        private DataTable GetSaleOrderItems(IDataBase db, List<string> ids)
        {
            if (ids == null || ids.Count < 1)
            {
                return null;
            }
            // The ids are joined into the text of the IN list rather than passed as parameters.
            string idStrs = ids.ToJoinSqlString();

            string sql = $@"SELECT s.BillNumberId AS OrderId,s.ID AS ItemId,p.Pid AS ProductId,p.UserCode AS ProductNo,p.FullName AS ProductName,
                                      s.costprice AS CostPrice,s.total AS CostTotal,s.TaxPrice AS TaxPrice,s.TaxTotal AS TaxTotal,s.discount AS Discount,s.DiscountPrice AS DiscountPrice,
                                      (s.Qty * s.DiscountPrice) AS DiscountTotal,pu.FullName AS Unit,s.Qty AS Qty,mpu.FullName AS MUnit,s.MQty AS MQty,s.MSalePrice AS MPrice,
                                   isnull(oi.Billcode,'') as BillOrderCode
                                    FROM SaleBill s
                                    LEFT JOIN ptype p ON p.typeId=s.PtypeId
                                    LEFT JOIN PType_Units pu ON pu.UnitsId=s.UnitID
                                    LEFT JOIN PType_Units mpu ON mpu.UnitsId=s.MUnitID
                                    LEFT JOIN OrderIndex oi on s.OrderID=oi.billNumberId
                                WHERE s.BillNumberId in({idStrs})";
            DataTable dt = db.GetDataTable(sql);
            return dt;
        }
        /// <summary>
        /// Builds the extra AND clauses shared by both list queries and returns an empty string
        /// when no filter is set. Each clause uses the aliases bi, b, e, qr and qer, so it only
        /// fits queries that define them.
        /// </summary>
        string GetQueryWhere(IDataBase db, QueryOrderParam param)
        {
            StringBuilder where = new StringBuilder();
            // An ERP customer id takes precedence; the customer number is used only when the id is
            // empty.
            if (!string.IsNullOrEmpty(param.ErpCustomerId))
            {
                db.AddInParam("Bid", param.ErpCustomerId);
                where.Append(" and b.Bid=@Bid ");
            }
            else if (!string.IsNullOrEmpty(param.ErpCustomerNo))
            {
                db.AddInParam("UserCode", param.ErpCustomerNo);
                where.Append(" and b.UserCode=@UserCode ");
            }
            // Filters by the shop-side customer id through the relation table, which is joined
            // only for the current ShopId.
            if (!string.IsNullOrEmpty(param.EcCustomerId))
            {
                db.AddInParam("EcShopStoreID", param.EcCustomerId);
                where.Append(" and qr.EcShopStoreID=@EcShopStoreID ");
            }
            // As with customers, the ERP employee id wins over the employee number.
            if (!string.IsNullOrEmpty(param.ErpEmployeeId))
            {
                db.AddInParam("Eid", param.ErpEmployeeId);
                where.Append("and e.Eid=@Eid ");
            }
            else if (!string.IsNullOrEmpty(param.ErpEmployeeNo))
            {
                // This uses its own parameter name, separate from the customer number.
                db.AddInParam("EmpUserCode", param.ErpEmployeeNo);
                where.Append("and e.UserCode=@EmpUserCode ");
            }
            if (!string.IsNullOrEmpty(param.EcEmployeeId))
            {
                db.AddInParam("EcShopEmployeeID", param.EcEmployeeId);
                where.Append("and qer.EcShopEmployeeID=@EcShopEmployeeID ");
            }
            // Dates are written into the SQL as literals formatted yyyy-MM-dd HH:mm:ss, and both
            // bounds are inclusive.
            if (param.StartDate.HasValue)
            {
                where.Append(" and bi.BillDate>='" + param.StartDate.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'");
            }
            if (param.EndDate.HasValue)
            {
                where.Append(" and bi.BillDate<='" + param.EndDate.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'");
            }
            if (!string.IsNullOrEmpty(param.ErpBillNo))
            {
                db.AddInParam("erpbillNo", param.ErpBillNo);
                // Search type 1 needs an exact code; any other value matches codes containing the
                // text, so "01" finds both "XS-01" and "XS-0105".
                if (param.ErpBillNoSearchType == 1)
                {
                    where.Append(" and bi.BillCode=@erpbillNo ");
                }
                else
                {
                    where.Append(" and bi.BillCode like '%'+@erpbillNo+'%'");
                }
            }
            // A RedWord of zero or below adds no filter.
            if (param.RedWord > 0)
            {
                where.Append(string.Format(" and bi.RedWord={0}", param.RedWord));
            }

            return where.ToString();
        }
        /// <summary>
        /// Same paging and filtering as the delivery list, but for billtype '45' and with item rows
        /// read from SaleBackBill. It sets no ErpOrderCode and does not select RedWord.
        /// </summary>
        public override PageResult<List<OrderPageResult>> GetReturnedList(IDataBase db, QueryOrderParam param)
        {
            string where = GetQueryWhere(db, param);
            string orderSql = $@"SELECT bi.BillNumberId AS OrderId,bi.BillDate AS OrderDate,bi.BillCode AS OrderCode,b.Bid AS CustomerId,b.UserCode AS CustomerNo,b.FullName AS CustomerName,
                                        e.Eid AS EmployeeId,e.UserCode AS EmployeeNo,e.FullName AS EmployeeName,s.Kid AS WarehouseId,s.UserCode AS WarehouseNo,s.FullName AS WarehouseName,
                                        bi.[Comment] AS Comment,bi.waybillcode AS Waybillcode,'' AS DlyCorpCode,bi.TEL AS DlyCorpName,
                                        bi.totalmoney AS Totalmoney,'' AS DlyFee,
                                        bi.totalmoney as ItemsMoney,                                        
                                        bi.preferencemoney as pmtFee,
                                        bi.totalqty AS ItemsQty,'' AS AddName,'' AS AddProvince,'' AS AddCity,'' AS AddDistrict,'' AS AddAddr--,* 
                                     FROM BillIndex bi 
                                     LEFT JOIN btype b ON b.typeId=bi.btypeid and b.deleted=0
                                     LEFT JOIN employee e ON e.typeId=bi.etypeid and e.deleted=0
                                     LEFT JOIN Stock s ON s.typeId=bi.ktypeid 
                                     left join RaldalinCustomerRelations qr on qr.ErpBtypeID=b.Bid and qr.ShopId=@ShopId
                                     left join RaldalinEmployeeRelations qer on qer.ErpEtypeID=e.Eid and qer.ShopId=@ShopId
                                     WHERE 1=1  AND bi.billtype='45' {where}
";
            if (!param.IsDraft)
            {
                orderSql = orderSql + " and bi.draft=0 ";
            }
            db.AddInParam("ShopId", param.ShopId);
            db.PageSize = param.PageSize;
            db.AddSelect("(" + orderSql + ") y ", "y.OrderDate desc");

            int total, pageCount;
            List<OrderPageResult> orderList = db.GetResultToList<OrderPageResult>(param.PageIndex, out total, out pageCount);
            if (orderList != null && orderList.Count > 0)
            {
                List<string> ids = orderList.Select(s => s.OrderId).ToList();
                // GetReturnedOrderItems never returns null, so FindAll below needs no null check.
                List<OrderItems> items = GetReturnedOrderItems(db, ids);

                foreach (OrderPageResult item in orderList)
                {
                    // Same net amount rule as the delivery list: total minus discount.
                    item.TotalMoney = (item.TotalMoney.ToDecimalIfNull() - item.PmtFee.ToDecimalIfNull()).ToString();
                    item.OrderItems = items.FindAll(f => f.OrderId == item.OrderId);
                }
            }
            return new PageResult<List<OrderPageResult>> { data = orderList, rowCount = total, pageCount = pageCount, pageSize = param.PageSize };

        }

        /// <summary>
        /// Returns an empty list, not null, for a null or empty id list and also when GetEntityList
        /// returns null.
        /// </summary>
        private List<OrderItems> GetReturnedOrderItems(IDataBase db, List<string> ids)
        {
            List<OrderItems> list = new List<OrderItems>();
            if (ids == null || ids.Count < 1)
            {
                return list;
            }
            string idStrs = ids.ToJoinSqlString();

            string sql = $@"SELECT s.BillNumberId AS OrderId,s.ID AS ItemId,p.Pid AS ProductId,p.UserCode AS ProductNo,p.FullName AS ProductName,
                                      s.costprice AS CostPrice,s.total AS CostTotal,s.TaxPrice AS TaxPrice,s.TaxTotal AS TaxTotal,s.discount AS Discount,s.DiscountPrice AS DiscountPrice,
                                      (s.Qty * s.DiscountPrice) AS DiscountTotal,pu.FullName AS Unit,s.Qty AS Qty,mpu.FullName AS MUnit,s.MQty AS MQty,s.MSalePrice AS MPrice
                                    FROM SaleBackBill s
                                    LEFT JOIN ptype p ON p.typeId=s.PtypeId
                                    LEFT JOIN PType_Units pu ON pu.UnitsId=s.UnitID
                                    LEFT JOIN PType_Units mpu ON mpu.UnitsId=s.MUnitID 
                                WHERE s.BillNumberId in({idStrs})";
            list = db.GetEntityList<OrderItems>(sql) ?? list;
            return list;
        }


        public override string detailSql => @"INSERT  INTO SaleBill ( billNumberID, ptypeid, qty, SalePrice, Discount, DiscountPrice, costprice, total, TaxPrice,
                                                                TaxTotal, Comment, OrderID, IsUnit2, InputCostPrice, GoodsOrder, BackQty, GoodsCostPrice,
                                                                GoodsCostTotal, SaleTotal, Tax, KTypeID, Stypeid, ShareFee, OutFactoryDate, NSalePrice,
                                                                NSaleTotal, NDiscountPrice, NTotal, NTaxPrice, NTaxTotal, MQty, MSalePrice, MDiscountPrice,
                                                                MTaxPrice, CurMSalePrice, CurMDiscountPrice, CurMTaxPrice, ItemID, IsCombined, UnitID, MUnitID,
                                                                CargoID, TaxMoney, NTaxMoney, MUnitRate,ETypeID,ClearQty,IsGift,ProduceDate,ValidDate,GoodsNumber,entryCode,ShowOrder,
                                                                NUnitID,NQty,UnitRate,IsPromotion,IsVipPoint,PriceSource,PromoType)
                                        VALUES  ( @billNumberID, @ptypeid, @qty, @SalePrice, @Discount, @DiscountPrice, @costprice, @total, @TaxPrice, @TaxTotal,
                                                  @Comment, @OrderID, @IsUnit2, @InputCostPrice, @GoodsOrder, @BackQty, @GoodsCostPrice, @GoodsCostTotal,
                                                  @SaleTotal, @Tax, @KTypeID, @Stypeid, @ShareFee, @OutFactoryDate, @NSalePrice, @NSaleTotal, @NDiscountPrice,
                                                  @NTotal, @NTaxPrice, @NTaxTotal, @MQty, @MSalePrice, @MDiscountPrice, @MTaxPrice, @CurMSalePrice,
                                                  @CurMDiscountPrice, @CurMTaxPrice, @ItemID, @IsCombined, @UnitID, @MUnitID, @CargoID, @TaxMoney, @NTaxMoney,
                                                  @MUnitRate,@ETypeID,0,@IsGift,@ProduceDate,@ValidDate,@GoodsNumber,@entryCode,@ShowOrder,
                                                  @NUnitID,@NQty,@UnitRate,@IsPromotion,@IsVipPoint,@PriceSource,@PromoType); select @@IDENTITY;";


        /// <summary>
        /// Loads the warehouse relations, the product mapping for all SKUs and the default cargos
        /// once, then inserts the rows in input order. Each row goes through product lookup, unit
        /// and tax calculation, warehouse and cargo choice, batch lookup, insert and custom fields.
        /// It returns "" when all rows succeed and stops at the first failing row with its message,
        /// leaving rows already inserted in place.
        /// </summary>
        public override string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            List<RaldalinStorageRelations> ktypelist = OrderImportUtil.GetKTypeList(db, cfg, details);
            PtypeQuery ptypeQuery = SyncFactory.GetProduct(cfg.shopID.ToString())
                .GetProductByEcshopSkuIds(db, cfg.shopID, details);
            List<PtypeInfo> ptypeInfoList = ptypeQuery.ptype.ToEntitiyList<PtypeInfo>();

            IStock stockService = SyncFactory.GetStock(cfg.shopID.ToString());

            // Distinct product ids keep the default-cargo lookup to one entry per product.
            List<string> ptypeids = ptypeInfoList.Select(p => p.PtypeID).Distinct().ToList();
            var pdefaultCargos = GetProductDefaultCargo(db, cfg.IsOpenProductCargo, erpcfg.STypeId, ptypeids);
            for (int i = 0; i < details.Count; i++)
            {
                var its = detailSql;

                // A row is matched to its product by shop SKU id, and the first mapping found is
                // used.
                var ptypeInfo = ptypeInfoList.Find(x => x.EcShopSkuID == details[i].skuId);
                if (ptypeInfo == null)
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                string ptypeid = ptypeInfo.PtypeID;
                // A mapping that exists but holds no ERP product id is reported separately from a
                // missing mapping.
                if (string.IsNullOrEmpty(ptypeid))
                {
                    return "商品：【" + details[i].skuName + "】未在erp中查询到";
                }
                //按商品id,订单明细的单位
                DataTable dt = ptypeQuery.Ext1.FilterDataTable($"ptypeid='{ptypeid}'");
                string ptypeUnitId = GetCurrentPtypeUnitID(dt);
                //处理税率
                IxsaVanOrderTaxHelper taxHelper = new IxsaVanOrderTaxHelper(details[i], ptypeQuery, ptypeInfo, cfg, ptypeUnitId);

                // A zero unit rate is rejected before any parameter is added for this row.
                if (taxHelper.unitRate == 0)
                {
                    return "商品：【" + details[i].skuName + "】的单位换算关系为0";
                }
                // The warehouse is resolved from the row's StorageId through the relations loaded
                // before the loop.
                string ktypeId = OrderImportUtil.GetKType(cfg, erpcfg, ktypelist, details[i].StorageId);

                // Cargo precedence: the product's default cargo in this warehouse, then the
                // warehouse's current cargo, and finally a non-empty batch cargo overrides both.
                // For example, default "C1" with batch cargo "C7" gives "C7", and with an empty
                // batch cargo stays "C1".
                string cargoId = pdefaultCargos != null ? pdefaultCargos.FirstOrDefault(d => d.KtypeId == ktypeId && d.PtypeId == ptypeid)?.CargoId : null;
                if (cargoId.IsNullOrWhiteSpace())
                {
                    cargoId = GetCurrentCargoID(db, ktypeId);
                }
                //获取交易批次信息
                QueryGoodsBatchParam goodsBatchParam = new QueryGoodsBatchParam();
                goodsBatchParam.cfg = cfg;
                goodsBatchParam.ptypeId = ptypeid;
                goodsBatchParam.ktypeId = ktypeId;
                goodsBatchParam.stypeid = erpcfg.STypeId;
                // Batch data supplies the production date, expiry, batch number, cost price and
                // possibly the cargo.
                GoodsBatchQuery goodsBatchQuery = stockService.GetGoodsBatchInfo(db, goodsBatchParam);
                db.AddInParam("ProduceDate", goodsBatchQuery.OutFactoryDate);
                db.AddInParam("ValidDate", goodsBatchQuery.UsefulEndDate);
                db.AddInParam("GoodsNumber", goodsBatchQuery.JobNumber);
                // The batch cost price is passed with -1 as the fallback for a null value.
                db.AddInParam("GoodsCostPrice", goodsBatchQuery.GoodsCostPrice.ToDecimalIfNull(-1));
                cargoId = string.IsNullOrEmpty(goodsBatchQuery.CargoId) ? cargoId : goodsBatchQuery.CargoId;
                db.AddInParam("CargoID", cargoId);
                db.AddInParam("entryCode", "");
                db.AddInParam("MUnitID", taxHelper.MUnitID);
                db.AddInParam("MQty", taxHelper.MQty);
                db.AddInParam("MUnitRate", taxHelper.unitRate);

                db.AddInParam("billNumberID", indexId);
                db.AddInParam("ptypeid", ptypeid);
                db.AddInParam("costprice", 0);

                db.AddInParam("goodsno", 0);
                db.AddInParam("qty", taxHelper.qty);
                db.AddInParam("discount", taxHelper.disCount);//折扣
                db.AddInParam("TaxMoney", taxHelper.TaxMoney);
                db.AddInParam("NTaxMoney", taxHelper.TaxMoney);
                // total and NTotal take the discounted amount, while SaleTotal and NSaleTotal take
                // the undiscounted one.
                db.AddInParam("total", taxHelper.disMoney);
                db.AddInParam("DiscountPrice", taxHelper.disPrice);
                db.AddInParam("SalePrice", taxHelper.Price);
                db.AddInParam("NSalePrice", taxHelper.Price);//未税单价
                db.AddInParam("NSaleTotal", taxHelper.Money);
                db.AddInParam("NDiscountPrice", taxHelper.disPrice);
                db.AddInParam("NTotal", taxHelper.disMoney);
                db.AddInParam("NTaxPrice", taxHelper.TaxedPrice);
                db.AddInParam("NTaxTotal", taxHelper.TaxedMoney);

                // The M fields use the helper's M unit prices, and the Cur fields repeat the same
                // values.
                db.AddInParam("MSalePrice", taxHelper.MPrice);
                db.AddInParam("MDiscountPrice", taxHelper.MdisPrice);
                db.AddInParam("MTaxPrice", taxHelper.MTaxedPrice);

                db.AddInParam("CurMSalePrice", taxHelper.MPrice);
                db.AddInParam("CurMDiscountPrice", taxHelper.MdisPrice);
                db.AddInParam("CurMTaxPrice", taxHelper.MTaxedPrice);

                db.AddInParam("TaxPrice", taxHelper.TaxedPrice);
                db.AddInParam("TaxTotal", taxHelper.TaxedMoney);
                db.AddInParam("SaleTotal", taxHelper.Money);

                db.AddInParam("Comment", taxHelper.remark);
                db.AddInParam("OrderID", -1);
                db.AddInParam("IsUnit2", 0);
                db.AddInParam("InputCostPrice", 0);
                db.AddInParam("GoodsOrder", -1);
                db.AddInParam("BackQty", 0);
                db.AddInParam("GoodsCostTotal", 0);

                db.AddInParam("Tax", taxHelper.tax);
                db.AddInParam("KTypeID", ktypeId);
                db.AddInParam("Stypeid", erpcfg.STypeId);

                db.AddInParam("ShareFee", 0);
                db.AddInParam("OutFactoryDate", DateTime.Now);//生产日期

                db.AddInParam("ItemID", 0);
                db.AddInParam("IsCombined", 0);
                // UnitID takes the helper's base unit, while NUnitID, NQty and UnitRate below
                // describe the unit the row was ordered in.
                db.AddInParam("UnitID", taxHelper.baseUnitId);//主计量单位//单位id
                db.AddInParam("ETypeID", erpcfg.ETypeId);//业务员





                // Only productType "1" marks the row as a gift; any other value, null included,
                // gives 0.
                int gift = details[i].productType == "1" ? 1 : 0;//赠品标记


                db.AddInParam("IsGift", gift);
                // ShowOrder is the row's zero-based index, so the ERP keeps the input order.
                db.AddInParam("ShowOrder", i);



                db.AddInParam("NUnitID", taxHelper.nUnitID);
                db.AddInParam("NQty", taxHelper.nQty);
                db.AddInParam("UnitRate", taxHelper.nUnitRate);
                db.AddInParam("IsPromotion", 0);
                db.AddInParam("IsVipPoint", 0);
                db.AddInParam("PriceSource", "线上价格");
                db.AddInParam("PromoType", taxHelper.promoType);



                //插入明细
                int dtlid = db.ExecSQLReturnObj(its).ToInt32IfNull(0);
                if (dtlid <= 0)
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }

                // Runs only after the row exists, because the custom fields are keyed by the new
                // detail id.
                AddOrderDetailCustom(db, cfg, indexId, details[i], dtlid);
            }



            return "";
        }


        /// <summary>
        /// Overridable hook that writes the custom fields of one detail row through the A8 helper,
        /// keyed by bill id and detail id.
        /// </summary>
        public virtual bool AddOrderDetailCustom(IDataBase db, RaldalinConfig cfg, int indexId, OrderDetailResult detail, int detailId)
        {
            A8OrderDetailsUserdefinedHelper orderDetailsUserdefinedHelper = new A8OrderDetailsUserdefinedHelper(db, detail, cfg, billtype);
            bool isSuccess = orderDetailsUserdefinedHelper.AddOrderDetailCustom(indexId, detailId);
            return isSuccess;
        }


        /// <summary>
        /// Writes the header's custom fields through the A8 helper, passing the same inherited
        /// billtype.
        /// </summary>
        protected override bool AddOrderIndexCustom(IDataBase db, RaldalinConfig cfg, int IndexId, OrderIndexResult order)
        {
            A8OrderIndexUserdefinedHelper orderIndexUserdefinedHelper = new A8OrderIndexUserdefinedHelper(db, order, cfg, billtype);
            bool isSuccess = orderIndexUserdefinedHelper.AddOrderIndexCustom(IndexId);
            return isSuccess;
        }
    }
}

/*
 * Reads sale, sale-return and verification bills for one shop through QUANENODataHelper and writes
 * them into two SQLite staging tables, one for order headers and one for order items. It then adds
 * a second set built from ClawsXs rows. DoWhileOrder checks an extraction-state flag and records
 * the start status. It then empties both tables, runs addSaleInfo and clearBillChange, and records
 * a finished or error status through ETLSyncTimesHelper. addSaleInfo writes one header per
 * distinct trimmed bill code and one item per source line, then calls Insert, which groups ClawsXs
 * rows into orders with summed totals. Insert's row count sets pageParam.pageSize, and pageIndex
 * is reset to 1 for the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.QUANENO
{
    /// <summary>
    /// QUANENO variant of the base ExtractOrder. It overrides DoWhileOrder to load every bill for
    /// the shop in one pass instead of page by page.
    /// </summary>
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base.ExtractOrder
    {
        /// <summary>
        /// The state check sits outside the try, so an exception there reaches the caller. Failures
        /// inside the try are recorded as an error status and not rethrown, so the method returns
        /// normally.
        /// </summary>
        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // 通过接口判断是否需要继续执行
            if (!ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill))
            {
                // When the flag says extraction should not run, the tables and the sync status are
                // left untouched.
                return;
            }

            try
            {
                // 设置开始抽取订单
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);

                // Both staging tables are emptied, items first and then headers, so this run's
                // rows replace the previous run's. If a later step throws, the tables keep
                // whatever was written before the failure.
                db.ExecSQL(@"delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");

                // The tables are filled before clearBillChange runs, and the finished status is
                // set only after both calls return.
                addSaleInfo(db, pageParam);
                clearBillChange(db);
                // 设置抽取订单完成
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                // The message and stack trace are joined with "---" into a single status text.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.Message + "---" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes three batches into the same two tables: sales plus returns, then verification
        /// bills, then Insert's rows. A bill code found in more than one source gets one header per
        /// source.
        /// </summary>
        public void addSaleInfo(IDataBase db, ExtractQueryPageParam pageParam)
        {
            //订单表头
            var saleBill = QUANENODataHelper.getSaleBill(pageParam.shopId);
            //退单表头
            var saleReturnBill = QUANENODataHelper.getSaleReturnBill(pageParam.shopId);
            // A null result from the helper is treated as an empty list, and a null or empty
            // return list is skipped.
            if (saleBill == null)
            {
                saleBill = new List<QUANENOSaleBill>();
            }
            if (saleReturnBill != null && saleReturnBill.Any())
            {
                // Return bills are appended to saleBill itself, so the loops below and the
                // saleBill.Count used for pageSize include them.
                saleBill.AddRange(saleReturnBill);
            }

            // Groups by the trimmed bill code, so "A01 " and "A01" share one header. Rows with a
            // null code form their own group.
            var billGroup = saleBill.GroupBy(x => new { BillCode = x.BillCode?.Trim() });

            ETLSQLiteHelper sqliteHelper = new ETLSQLiteHelper(db);
            string insetHead = @"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?);";
            List<Object[]> paramsHeaders = new List<Object[]>();
            foreach (var item in billGroup)
            {
                // The header takes its values from the first source row with the matching trimmed
                // code. For the null-code group that row has a null BillCode, so the check below
                // skips it.
                var model = saleBill.FirstOrDefault(x => x.BillCode?.Trim() == item.Key.BillCode?.Trim());
                if (!string.IsNullOrEmpty(model.BillCode))
                {
                    // A null BillDate is converted through ToDateTimeIfNull and formatted in
                    // sortable "s" form (yyyy-MM-ddTHH:mm:ss). The same text fills BillDate,
                    // BillCreateTime and BillUpdateTime.
                    var time = model.BillDate.ToDateTimeIfNull().ToString("s");
                    EnumUpOrderType saleBillTypeCode = getBillTypeCode(model.BillType);
                    // There are 18 values in placeholder order, and all three totals are written
                    // as 0. The warehouse columns use StockType and fall back to StockInType only
                    // when StockType is null, so an empty StockType is kept.
                    paramsHeaders.Add(new Object[]{
                        model.BillCode?.Trim(),
                        model.BillCode?.Trim(),
                        (int)saleBillTypeCode,
                        saleBillTypeCode.ToDescription(),
                        model.StoreCode?.Trim(),
                        model.StoreCode?.Trim(),
                        model.StoreName?.Trim(),

                        time,
                        time,
                        time,
                        "F",
                        0,//整单总额
                        0,
                        0,

                        //仓库id
                        model.StockType?.Trim() ?? model.StockInType?.Trim(),
                        model.StockType?.Trim() ?? model.StockInType?.Trim(),
                        model.StockType?.Trim() ?? model.StockInType?.Trim(),
                        DateTime.Now.ToString("s")
                    });
                }
            }
            // All sale and return headers go in one batch call.
            sqliteHelper.SubmitSqliteListDataFast(insetHead, paramsHeaders);


            List<Object[]> paramsDetails = new List<Object[]>();
            string insetDetail = @"INSERT INTO RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) 
                        VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?);";
            // Writes one item row per source line with no grouping, so the lines of one bill share
            // the same ErpOrderId.
            for (int i = 0, length = saleBill.Count; i < length; i++)
            {
                QUANENOSaleBill model = saleBill[i];
                // Lines with a null or empty bill code are left out, just as their headers are.
                if (!string.IsNullOrEmpty(model.BillCode))
                {
                    var ProdUnit = model.ProdUnit?.Trim();
                    var ProdQuantity = model.ProdQuantity.ToDecimalIfNull();
                    var ProdPrice = model.ProdPrice.ToDecimalIfNull();
                    var ProdAmount = model.ProdAmount.ToDecimalIfNull();
                    // There are 36 values in placeholder order. Unit and sale unit are the same
                    // and the unit rate is 1. Price and amount are reused for the discounted and
                    // taxed columns, with discount 1 and tax rate and tax 0.
                    paramsDetails.Add(new Object[]{
                                model.BillCode?.Trim(),
                                model.BillCode?.Trim(),
                                model.ProdCode?.Trim(),
                                model.ProdCode?.Trim(),
                                model.ProdName?.Trim(),
                                "",//品牌
                                ProdUnit,
                                ProdUnit,
                                "",
                                ProdUnit,
                                ProdUnit,
                                "",
                                ProdQuantity,
                                ProdQuantity,
                                1,//单位换算率
                                ProdPrice,
                                ProdAmount,
                                1,
                                ProdPrice,
                                ProdAmount,
                                0,
                                0,
                                ProdPrice,
                                ProdAmount,
                                //仓库id
                                model.StockType?.Trim() ?? model.StockInType?.Trim(),
                                model.StockType?.Trim() ?? model.StockInType?.Trim(),
                                model.StockType?.Trim() ?? model.StockInType?.Trim(),

                                "0",//商品分类 1赠品 0正常
                                "F",
                                model.ProdSpec,
                                "",//型号
                                "",//批次

                                "",//出厂日期
                                "",//保质期
                                getUseType(ProdQuantity, model.Type),//使用类型:1销售2退货

                                DateTime.Now.ToString("s")

                            });
                }
            }

            // All sale and return item rows go in one batch call.
            sqliteHelper.SubmitSqliteListDataFast(insetDetail, paramsDetails);

            //----------------计入核销单----------------
            var verificationData = QUANENODataHelper.getVerificationBill(pageParam.shopId);
            // Verification bills follow the same path as sales: a null result becomes an empty
            // list.
            if (verificationData == null)
            {
                verificationData = new List<QUANENOVerificationBill>();
            }
            // Grouping, first-row selection and the header layout match the sales headers above.
            var verificationBillGroup = verificationData.GroupBy(x => new { BillCode = x.BillCode?.Trim() });
            //先加表头
            paramsHeaders = new List<Object[]>();
            foreach (var item in verificationBillGroup)
            {
                var model = verificationData.FirstOrDefault(x => x.BillCode?.Trim() == item.Key.BillCode?.Trim());
                if (!string.IsNullOrEmpty(model.BillCode))
                {
                    var time = model.BillDate.ToDateTimeIfNull().ToString("s");
                    EnumUpOrderType saleBillTypeCode = getBillTypeCode(model.BillType);
                    paramsHeaders.Add(new Object[]{
                model.BillCode?.Trim(),
                model.BillCode?.Trim(),
                (int)saleBillTypeCode,
                saleBillTypeCode.ToDescription(),
                model.StoreCode?.Trim(),
                model.StoreCode?.Trim(),
                model.StoreName?.Trim(),

                time,
                time,
                time,
                "F",
                0,//整单总额
                0,
                0,

                //仓库id
                model.StockType?.Trim() ?? model.StockInType?.Trim(),
                model.StockType?.Trim() ?? model.StockInType?.Trim(),
                model.StockType?.Trim() ?? model.StockInType?.Trim(),
                DateTime.Now.ToString("s")
            });
                }
            }
            // Reuses the header INSERT text, so verification headers land in the same table as
            // sales.
            sqliteHelper.SubmitSqliteListDataFast(insetHead, paramsHeaders);

            //加明细表
            paramsDetails = new List<Object[]>();
            // Unlike the sales item loop, this loop has no empty-code check, so every verification
            // line is written, including lines with a null BillCode.
            for (int i = 0, length = verificationData.Count; i < length; i++)
            {
                QUANENOVerificationBill model = verificationData[i];
                string ProdUnit = model.ProdUnit?.Trim();
                decimal ProdQuantity = model.ProdQuantity.ToDecimalIfNull();
                decimal ProdPrice = model.ProdPrice.ToDecimalIfNull();
                decimal ProdAmount = model.ProdAmount.ToDecimalIfNull();
                paramsDetails.Add(new Object[]{
            model.BillCode?.Trim(),
            model.BillCode?.Trim(),
            model.ProdCode?.Trim(),
            model.ProdCode?.Trim(),
            model.ProdName?.Trim(),
            "",//品牌
            ProdUnit,
            ProdUnit,
            "",
            ProdUnit,
            ProdUnit,
            "",
            ProdQuantity,
            ProdQuantity,
            1,//单位换算率
            ProdPrice,
            ProdAmount,
            1,
            ProdPrice,
            ProdAmount,
            0,
            0,
            ProdPrice,
            ProdAmount,
            //仓库id
            model.StockType?.Trim() ?? model.StockInType?.Trim(),
            model.StockType?.Trim() ?? model.StockInType?.Trim(),
            model.StockType?.Trim() ?? model.StockInType?.Trim(),

            "0",//商品分类 1赠品 0正常
            "F",
            model.ProdSpec,
            "",//型号
            "",//批次

            "",//出厂日期
            "",//保质期
            getUseType(ProdQuantity, model.Type),//使用类型:1销售2退货

            DateTime.Now.ToString("s")

        });
            }

            // All verification item rows go in one batch call.
            sqliteHelper.SubmitSqliteListDataFast(insetDetail, paramsDetails);

            //采集销售信息
            List<QUANENODataTableRow> data = QUANENODataHelper.ClawsXs(pageParam.shopId);
            //数据过滤
            int dataLength = 0;
            // Insert returns the number of item rows it wrote.
            dataLength += this.Insert(db, pageParam.shopId, data);
            // Example: Insert wrote 5 items and saleBill holds 12 rows (sales plus returns), so
            // pageSize = 5*10+12 = 62. Verification rows are not counted.
            pageParam.pageSize = dataLength * 10 + saleBill.Count;
            //设置为第1页
            pageParam.pageIndex = 1;
        }

        /// <summary>
        /// Returns 2 (return) when quantity is negative or type is exactly "IN", and 1 otherwise.
        /// For example, -3 with "OUT" gives 2, while 0 with "OUT" gives 1.
        /// </summary>
        private int getUseType(decimal qty,string type)
        {
            if(qty < 0 || type == "IN")
            {
                return 2;
            }
            else
            {
                return 1;
            }
        }

        private EnumUpOrderType getBillTypeCode(string erpBillType)
        {
            // Exact string match on the ERP bill type. Any other value, including null, falls
            // through to Sale.
            switch (erpBillType)
            {
                case "01-销售发货":
                case "未发货冲单":
                case "销售":
                case "正常销售单":
                    return EnumUpOrderType.Sale;
                case "02-销售退货":
                case "退货":
                case "退货销售单":
                    return EnumUpOrderType.SaleReturn;
            }
            return EnumUpOrderType.Sale;
        }


        /// <summary>
        /// Turns the ClawsXs rows into orders with their lines and writes them to the same staging
        /// tables. It returns how many item rows were written.
        /// </summary>
        protected int Insert(IDataBase db, Int32 shopId, List<QUANENODataTableRow> data)
        {
            // Per-shop setting holding a semicolon-separated list of customer names to leave out.
            string filterComcaneNames = WebConfigHelper.GetappSettings(shopId.ToString(), "FilterCustomerNames");
            var lstExtractOrder = new List<RaldalinUploadExtractOrder>();
            // Only three bill types are kept; rows of any other type are dropped here.
            var q = data.Where(d => d.BILLTYPE == "退货销售单" || d.BILLTYPE == "正常销售单" || d.BILLTYPE == "未发货冲单").ToList();
            if (!filterComcaneNames.IsNullOrWhiteSpace())
            {
                string[] arr = filterComcaneNames.Split(new char[] { ';' });
                // Names are compared exactly, with no trimming. With "A;B" set, rows for A and B
                // are excluded, and rows with a blank STORENAME are dropped too, but only when the
                // setting is present.
                q = q.Where(x => !string.IsNullOrWhiteSpace(x.STORENAME) && !arr.Contains(x.STORENAME)).ToList();
            }
            

            // Groups by the raw BILLCODE without trimming, unlike addSaleInfo, so codes differing
            // only in spaces become separate orders.
            foreach (var eo in q.GroupBy(d => d.BILLCODE))
            {
                var dd = eo.FirstOrDefault();
                // The total sums PRODAMOUNT over every row in the group, including zero-quantity
                // lines that are skipped below.
                var orderTotal = eo.Sum(s => s.PRODAMOUNT.ToDecimalIfNull());
                // Store code and name fall back to the supplier's when blank, and a null result
                // becomes an empty string.
                var erpUserCode = dd.STORECODE.IsNullOrWhiteSpace() ? dd.SUPPLIERCODE : dd.STORECODE;
                var erpUserName = dd.STORENAME.IsNullOrWhiteSpace() ? dd.SUPPLIERNAME : dd.STORENAME;
                erpUserCode = erpUserCode ?? "";
                erpUserName = erpUserName ?? "";
                // A missing or empty TXNDATE is replaced by the current time.
                DateTime txnDateTime = dd.TXNDATE.ToDateTimeIfNullOrEmpty(DateTime.Now);
                string txnString = txnDateTime.ToString("s");
                EnumUpOrderType orderType = getBillTypeCode(dd.BILLTYPE);
                // Header fields come from the group's first row. WarehouseId keeps a null
                // STOCKTYPE, while WarehouseName and WarehouseNo turn null into "".
                var orderExtract = new RaldalinUploadExtractOrder
                {
                    BillCreateTime = txnString,
                    BillUpdateTime = txnString,
                    BillDate = txnString,
                    EcOrderNo = "",
                    EcUserCode = "",
                    EcUserId = "",
                    EcUserName = "",
                    ErpOrderId = dd.BILLCODE,
                    ErpOrderNo = dd.BILLCODE,
                    ErpUserCode = erpUserCode,
                    ErpUserId = erpUserCode,
                    ErpUserName = erpUserName,
                    OrderDetail = new List<RaldalinUploadExtractOrderItem>(),
                    OrderFreight = 0,
                    OrderItems = 1,
                    OrderPreferentialTotal = 0,
                    OrderTaxTotal = orderTotal,
                    OrderTotal = orderTotal,
                    OrderTradeTotal = orderTotal,
                    OrderType = orderType.ToDescription(),
                    OrderTypeCode = orderType.GetHashCode().ToString(),
                    RedWord = "F",
                    WarehouseId =  dd.STOCKTYPE,
                    WarehouseName = dd.STOCKTYPE ?? "",
                    WarehouseNo = dd.STOCKTYPE ?? "",
                    WarehouseId2 =  "",
                    WarehouseName2 = "",
                    WarehouseNo2 = "",
                };
                // The order is added before its lines are checked; an order left with no lines is
                // removed again below.
                lstExtractOrder.Add(orderExtract);
                foreach (var ed in eo.ToList())
                {
                    var d = new RaldalinUploadExtractOrderItem();
                    d.ErpProductNo = d.ErpProductId = ed.PRODCODE;
                    d.ErpOrderId = dd.BILLCODE;
                    d.ErpOrderNo = dd.BILLCODE;
                    d.ErpProductName = ed.PRODNAME;
                    d.UnitId = ed.PRODUNIT;
                    d.UnitName = ed.PRODUNIT;
                    d.UnitRate = 1;
                    d.UnitBarCode = "";
                    d.SaleUnitId = ed.PRODUNIT;
                    d.SaleUnitName = ed.PRODUNIT;
                    d.SaleUnitBarCode = "";
                    d.Qty = d.SaleQty = ed.PRODQUANTITY.ToDecimalIfNull();
                    // Zero-quantity lines are dropped after Qty is set, and the unfinished item is
                    // discarded.
                    if (d.Qty == 0)
                    {
                        continue;
                    }
                    d.Price = d.DisPrice = d.TaxedPrice = ed.PRODPRICE.ToDecimalIfNull();
                    d.Money = d.DisMoney = d.TaxMoney = ed.PRODAMOUNT.ToDecimalIfNull();
                    d.RedWord = "F";
                    // The warehouse comes from the group's first row, not from this line.
                    d.WarehouseId = dd.STOCKTYPE;
                    d.WarehouseNo = dd.STOCKTYPE;
                    d.WarehouseName = dd.STOCKTYPE;
                    // The use type is based on this line's own BILLTYPE and its quantity.
                    d.UsedType = GetUserType(ed.BILLTYPE, d.Qty);
                    d.ProductType = "0";
                    orderExtract.OrderDetail.Add(d);
                }
                // An order whose lines all had zero quantity gets neither a header nor items.
                if (orderExtract.OrderDetail.Count == 0)
                {
                    lstExtractOrder.Remove(orderExtract);
                }
            }
            ETLSQLiteHelper sqliteHelper = new ETLSQLiteHelper(db);
            string insetHead = @"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?);";
            List<Object[]> paramsHeaders = new List<Object[]>();
            // Unlike the addSaleInfo headers, these carry the summed totals, and OrderTypeCode is
            // passed as text.
            foreach (var item in lstExtractOrder)
            {
                paramsHeaders.Add(new Object[]{
                            item.ErpOrderId,
                            item.ErpOrderNo,
                            item.OrderTypeCode,
                            item.OrderType,
                            item.ErpUserId,
                            item.ErpUserCode,
                            item.ErpUserName,

                            item.BillDate,
                            item.BillCreateTime,
                            item.BillUpdateTime,
                            item.RedWord,
                            item.OrderTradeTotal ,
                            item.OrderTotal ,
                            item.OrderTaxTotal ,

                            //仓库id
                            item.WarehouseId,
                            item.WarehouseNo,
                            item.WarehouseName,
                            DateTime.Now.ToString("s")
                        });
            }
            // All Insert headers go in one batch call.
            sqliteHelper.SubmitSqliteListDataFast(insetHead, paramsHeaders);


            List<Object[]> paramsDetails = new List<Object[]>();
            string insetDetail = @"INSERT INTO RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) 
                        VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?);";
            // Counts every item row queued, which becomes the return value.
            int dataLength = 0;
            foreach (var item in lstExtractOrder)
            {
                foreach (var model in item.OrderDetail)
                {
                    // Fields not assigned in the line loop, such as brand, discount, tax,
                    // standard, model, job number and dates, are written as the item object holds
                    // them.
                    paramsDetails.Add(new Object[]{
                                model.ErpOrderId,
                                model.ErpOrderNo,
                                model.ErpProductId,
                                model.ErpProductNo,
                                model.ErpProductName,
                                model.ErpProductBrandName,
                                model.UnitId,
                                model.UnitName,
                                model.UnitBarCode,
                                model.SaleUnitId,
                                model.SaleUnitName,
                                model.SaleUnitBarCode,
                                model.Qty ,
                                model.SaleQty ,
                                model.UnitRate ,
                                model.Price ,
                                model.Money ,
                                model.Discount ,
                                model.DisPrice ,
                                model.DisMoney ,
                                model.TaxRate ,
                                model.Tax ,
                                model.TaxedPrice ,
                                model.TaxMoney ,
                                //仓库id
                                model.WarehouseId,
                                model.WarehouseNo,
                                model.WarehouseName,
                                model.ProductType,
                                model.RedWord,
                                model.Standard,
                                model.Model,
                                model.JobNumber,
                                model.OutFactoryDate,
                                model.UsefulEndDate,
                                model.UsedType,//使用类型:1销售2退货
                                DateTime.Now.ToString("s")
                            });
                    // Counted once per line actually queued for insert.
                    dataLength ++;
                }
            }
            // All Insert item rows go in one batch call.
            sqliteHelper.SubmitSqliteListDataFast(insetDetail, paramsDetails);
            return dataLength;
        }

        /// <summary>
        /// Matches by substring: "退货销售单" gives 2 and "正常销售单" gives 1. Any other type uses the
        /// quantity, so quantity 0 or below gives 2. For example, "未发货冲单" with quantity -2 gives 2
        /// and with quantity 4 gives 1.
        /// </summary>
        private int GetUserType(string bILLTYPE,decimal qty)
        {
            if (bILLTYPE.Contains("退货销售单")){
                return 2;
            }else if(bILLTYPE.Contains("正常销售单")){
                return 1;
            }
            else
            {
                return qty <= 0 ? 2 : 1;
            }
        }
    }
}

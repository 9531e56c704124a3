/*
 * Pulls purchase, sales and other bill rows for a shop from BRALEVIADataHelper, reading the file
 * at the shop's erpFilPath setting. It groups the rows by BILLCODE into orders with line items and
 * writes them to the RaldalinExtractOrderOriginal and RaldalinExtractOrderItemsOriginal tables.
 * DoWhileOrder is the entry point: it checks the per-shop sync switch, records start, finish or
 * error through ETLSyncTimesHelper, empties both tables and then calls addSaleInfo. addSaleInfo
 * runs Insert once per fetched set, and Insert builds one long parameterised SQL script that it
 * runs in transactions. GetUserType sets each line's UsedType from the bill type text and the
 * quantity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.BRALEVIA
{
    /// <summary>
    /// Specialises Base.ExtractOrder for this source by overriding DoWhileOrder; addSaleInfo,
    /// Insert and GetUserType are its own helpers.
    /// </summary>
    public class ExtractOrder : Base.ExtractOrder
    {
       
      
        /// <summary>
        /// Runs one extraction pass for pageParam.shopId. Exceptions inside the try are not
        /// rethrown: the message is stored as the bill sync's error status and the method returns
        /// normally, so a caller learns of a failure only through that status.
        /// </summary>
        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // When the bill sync state for this shop is false, nothing is marked, cleared or read.
            var dolog = ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill);
            if (!dolog) return;

            try
            {
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);
                // Both tables are emptied before any insert, items first, so each pass leaves only
                // the rows it fetched. This delete runs outside the transactions Insert opens, so
                // if a later step throws, the tables keep only what was committed before the
                // failure.
                db.ExecSQL("delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");

                addSaleInfo(db, pageParam);

                // Reached only when addSaleInfo returned without throwing.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception e)
            {
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, e.Message);
            }
        }

        /// <summary>
        /// Fetches the three bill sets in a fixed order, inserts each through Insert and sums the
        /// number of orders written.
        /// </summary>
        public  void addSaleInfo(IDataBase db, ExtractQueryPageParam pageParam)
        {
            var sqlitepath = WebConfigHelper.GetappSettings(pageParam.shopId.ToString(), "erpFilPath");
            //根据不通的对接来源做不同的业务梳理.
            BRALEVIADataHelper helper = new BRALEVIADataHelper(sqlitepath);
            // Each call returns flat rows, one per product line. The sets are kept apart, so each
            // Insert call groups only its own rows by BILLCODE.
            List<BRALEVIADataTableRow> dataClawsCg = helper.ClawsCg();
            List<BRALEVIADataTableRow> dataClawsXs = helper.ClawsXs();
            List<BRALEVIADataTableRow> dataClawsQt = helper.ClawsQt(); 

            //将抓到的数据同步到中间表里

            int sumCount = 0;
            // Each call starts its counter at 0, so every set binds parameters from _0 again on
            // the same db.
            sumCount += Insert(db, dataClawsCg);
            sumCount += Insert(db, dataClawsXs);
            sumCount += Insert(db, dataClawsQt);

            // pageParam is changed in place to page 1, with a page size ten times the number of
            // inserted orders. For example, 4 + 6 + 2 = 12 orders gives pageSize 120, and zero
            // orders give pageSize 0.
            pageParam.pageSize = sumCount * 10;
            pageParam.pageIndex = 1;
        }


        /// <summary>
        /// 结果插入到中间表里头
        /// </summary>
        /// <param name="db"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        protected int Insert(IDataBase db,  List<BRALEVIADataTableRow> data)
        {
            // Builds orders from rows that share a BILLCODE, then turns them into INSERT
            // statements. The return value counts only orders with at least one line of non-zero
            // quantity, because empty orders are never added here.
            var orders = new List<RaldalinUploadExtractOrder>();

            //每一条明细一行，需要分单

            var groupOrders = data.GroupBy(d => d.BILLCODE); //单号

            // Collects the statements of all orders not yet executed and is cleared after each
            // batch.
            string values = "";
            int dctOrderCount = 0;//统计订单数
            // Header fields come from the group's first row; line fields come from each row.
            foreach (var orderRows in groupOrders)
            {
                var row1 = orderRows.FirstOrDefault();
                // Sums PRODAMOUNT over every row in the group, counting a missing amount as 0, and
                // includes rows later skipped for zero quantity. For example, amounts 10, 5.5 and
                // null give 15.5.
                var orderTotal = orderRows.Sum(s => s.PRODAMOUNT.ToDecimalIfNull(0));
                // The store is preferred as the order's user and the supplier is used when the
                // store code is blank. The name follows the same test on the store name, and both
                // end as an empty string rather than null.
                var userCode = row1.STORECODE.IsNullOrWhiteSpace() ? row1.SUPPLIERCODE : row1.STORECODE;
                var userName = row1.STORENAME.IsNullOrWhiteSpace() ? row1.SUPPLIERNAME : row1.STORENAME;
                userCode = userCode ?? "";
                userName = userName ?? "";
 string date_0 =  row1.BILLDATE;
                var createDate = date_0.ToDateTimeIfNullOrEmpty();
                // The "s" pattern gives the sortable ISO form with a T between date and time; this
                // one string fills the create, update and bill dates.
                var str = createDate.ToString("s");
                //订单信息
                var order = new RaldalinUploadExtractOrder
                {
                    BillCreateTime = str, //yyyy-MM-dd HH:mm:ss
                    BillUpdateTime = str, //yyyy-MM-dd HH:mm:ss
                    BillDate = str, //yyyy-MM-dd HH:mm:ss
                    EcOrderNo = "",
                    EcUserCode = "",
                    EcUserId = "",
                    EcUserName = "",

                    ErpOrderId = row1.BILLCODE,
                    ErpOrderNo = row1.BILLCODE,
                    ErpUserCode = userCode,
                    ErpUserId = userCode,
                    ErpUserName = userName,

                    OrderDetail = new List<RaldalinUploadExtractOrderItem>(),
                    OrderFreight =0,
                    OrderItems = 1,
                    OrderPreferentialTotal =0,
                    OrderTaxTotal = orderTotal,
                    OrderTotal = orderTotal,
                    OrderTradeTotal = orderTotal,
                    OrderType = OrderIndexHelper.UpOrderName(row1.BILLTYPE),
                    OrderTypeCode = OrderIndexHelper.UpOrderCode(row1.BILLTYPE),
                    RedWord = "F",
                    WarehouseId = row1.STOCKTYPE,
                    WarehouseName = row1.STOCKTYPE??"",
                    WarehouseNo = row1.STOCKTYPE??"",
                    WarehouseId2 = "",
                    WarehouseName2 = "",
                    WarehouseNo2 = "",
                };


                // Each row becomes one line item; rows whose quantity is zero or missing are
                // dropped.
                foreach (var row in orderRows.ToList())
                {
                    var item = new RaldalinUploadExtractOrderItem();

                    item.ErpProductNo = item.ErpProductId = row.PRODCODE; //商品code
                    item.ErpOrderId = row1.BILLCODE;
                    item.ErpOrderNo = row1.BILLCODE;
                    item.ErpProductName = row.PRODNAME;
                    item.UnitId = row.PRODUNIT;
                    item.UnitName = row.PRODUNIT;
                    item.UnitRate = 1;
                    item.UnitBarCode = "";
                    item.SaleUnitId = row.PRODUNIT;
                    item.SaleUnitName = row.PRODUNIT;
                    item.SaleUnitBarCode = "";
                    item.Qty = item.SaleQty = row.PRODQUANTITY.ToDecimalIfNull(0);
                    if (item.Qty == 0) continue;//qty为0跳过
                    // Price and amount are copied unchanged into the plain, discounted and taxed
                    // fields, so no discount or tax is computed here.
                    item.Price = item.DisPrice = item.TaxedPrice = row.PRODPRICE.ToDecimalIfNull(0);
                    item.Money = item.DisMoney = item.TaxMoney = row.PRODAMOUNT.ToDecimalIfNull(0);
                    item.RedWord = "F";
                    // Lines take the warehouse from the order's first row, not from their own row.
                    item.WarehouseId = row1.STOCKTYPE;
                    item.WarehouseNo = row1.STOCKTYPE;
                    item.WarehouseName = row1.STOCKTYPE;
                    // Passes the line's own bill type and its converted quantity. The quantity
                    // matters only for bill types that match none of GetUserType's text checks.
                    item.UsedType = GetUserType(row.BILLTYPE, item.Qty);//由业务确定该积分归属人
                    item.ProductType = "0";

                    order.OrderDetail.Add(item);
                }
                //订单有效性检查
                if (order.OrderDetail.Count == 0)
                    continue;

                orders.Add(order);
            }



            foreach (var order in orders)
            {
                values +=
                    string.Format("INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) VALUES (@ErpOrderId_{0},@ErpOrderNo_{1},@OrderTypeCode_{2},@OrderType_{3},@ErpUserId_{4},@ErpUserCode_{5},@ErpUserName_{6},@BillDate_{7},@BillCreateTime_{8},@BillUpdateTime_{9},@RedWord_{10},@OrderTradeTotal_{11},@OrderTotal_{12},@OrderTaxTotal_{13},@WarehouseId_{14},@WarehouseNo_{15},@WarehouseName_{16},@AddTime_{17});",
                        dctOrderCount, dctOrderCount,
                        dctOrderCount, dctOrderCount, dctOrderCount, dctOrderCount,
                         dctOrderCount, dctOrderCount, dctOrderCount, dctOrderCount,
                         dctOrderCount, dctOrderCount, dctOrderCount, dctOrderCount,
                         dctOrderCount, dctOrderCount, dctOrderCount, dctOrderCount);

                db.AddInParam(string.Format("ErpOrderId_{0}", dctOrderCount), order.ErpOrderId);
                db.AddInParam(string.Format("ErpOrderNo_{0}", dctOrderCount), order.ErpOrderNo);
                db.AddInParam(string.Format("OrderTypeCode_{0}", dctOrderCount), order.OrderTypeCode);
                db.AddInParam(string.Format("OrderType_{0}", dctOrderCount), order.OrderType);
                db.AddInParam(string.Format("ErpUserId_{0}", dctOrderCount), order.ErpUserId);
                db.AddInParam(string.Format("ErpUserCode_{0}", dctOrderCount), order.ErpUserCode);
                db.AddInParam(string.Format("ErpUserName_{0}", dctOrderCount), order.ErpUserName);
                db.AddInParam(string.Format("BillDate_{0}", dctOrderCount), order.BillDate);
                db.AddInParam(string.Format("BillCreateTime_{0}", dctOrderCount), order.BillCreateTime);
                db.AddInParam(string.Format("BillUpdateTime_{0}", dctOrderCount), order.BillUpdateTime);
                db.AddInParam(string.Format("RedWord_{0}", dctOrderCount), order.RedWord);
                db.AddInParam(string.Format("OrderTradeTotal_{0}", dctOrderCount), order.OrderTradeTotal);
                db.AddInParam(string.Format("OrderTotal_{0}", dctOrderCount), order.OrderTotal);
                db.AddInParam(string.Format("OrderTaxTotal_{0}", dctOrderCount), order.OrderTaxTotal);
                db.AddInParam(string.Format("WarehouseId_{0}", dctOrderCount), order.WarehouseId);
                db.AddInParam(string.Format("WarehouseNo_{0}", dctOrderCount), order.WarehouseNo);
                db.AddInParam(string.Format("WarehouseName_{0}", dctOrderCount), order.WarehouseName);
                // AddTime is the local clock at binding time, in the same sortable form.
                db.AddInParam(string.Format("AddTime_{0}", dctOrderCount), DateTime.Now.ToString("s"));
                // Counts only lines that reached OrderDetail, so line suffixes run 0, 1, 2 without
                // gaps.
                int i = 0;
                foreach (var item in order.OrderDetail)
                {
                    values +=
                        string.Format("INSERT INTO RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) \r\n    VALUES (@ErpOrderId_{0}_{1},@ErpOrderNo_{2}_{3},@ErpProductId_{4}_{5},@ErpProductNo_{6}_{7},@ErpProductName_{8}_{9},@ErpProductBrandName_{10}_{11},@UnitId_{12}_{13},@UnitName_{14}_{15},@UnitBarCode_{16}_{17},@SaleUnitId_{18}_{19},@SaleUnitName_{20}_{21},@SaleUnitBarCode_{22}_{23},@Qty_{24}_{25},@SaleQty_{26}_{27},@UnitRate_{28}_{29},@Price_{30}_{31},@Money_{32}_{33},@Discount_{34}_{35},@DisPrice_{36}_{37},@DisMoney_{38}_{39},@TaxRate_{40}_{41},@Tax_{42}_{43},@TaxedPrice_{44}_{45},@TaxMoney_{46}_{47},@WarehouseId_{48}_{49},@WarehouseNo_{50}_{51},@WarehouseName_{52}_{53},@ProductType_{54}_{55},@RedWord_{56}_{57},@Standard_{58}_{59},@Model_{60}_{61},@JobNumber_{62}_{63},@OutFactoryDate_{64}_{65},@UsefulEndDate_{66}_{67},@UsedType_{68}_{69},@AddTime_{70}_{71});",
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i,
                            dctOrderCount, i);
                    // Line fields never set above, such as Discount, TaxRate, Standard or the date
                    // fields, are bound with whatever default the item object holds.
                    db.AddInParam(string.Format("ErpOrderId_{0}_{1}", dctOrderCount, i), item.ErpOrderId);
                    db.AddInParam(string.Format("ErpOrderNo_{0}_{1}", dctOrderCount, i), item.ErpOrderNo);
                    db.AddInParam(string.Format("ErpProductId_{0}_{1}", dctOrderCount, i), item.ErpProductId);
                    db.AddInParam(string.Format("ErpProductNo_{0}_{1}", dctOrderCount, i), item.ErpProductNo);
                    db.AddInParam(string.Format("ErpProductName_{0}_{1}", dctOrderCount, i), item.ErpProductName);
                    db.AddInParam(string.Format("ErpProductBrandName_{0}_{1}", dctOrderCount, i), item.ErpProductBrandName);
                    db.AddInParam(string.Format("UnitId_{0}_{1}", dctOrderCount, i), item.UnitId);
                    db.AddInParam(string.Format("UnitName_{0}_{1}", dctOrderCount, i), item.UnitName);
                    db.AddInParam(string.Format("UnitBarCode_{0}_{1}", dctOrderCount, i), item.UnitBarCode);
                    db.AddInParam(string.Format("SaleUnitId_{0}_{1}", dctOrderCount, i), item.SaleUnitId);
                    db.AddInParam(string.Format("SaleUnitName_{0}_{1}", dctOrderCount, i), item.SaleUnitName);
                    db.AddInParam(string.Format("SaleUnitBarCode_{0}_{1}", dctOrderCount, i), item.SaleUnitBarCode);
                    db.AddInParam(string.Format("Qty_{0}_{1}", dctOrderCount, i), item.Qty);
                    db.AddInParam(string.Format("SaleQty_{0}_{1}", dctOrderCount, i), item.SaleQty);
                    db.AddInParam(string.Format("UnitRate_{0}_{1}", dctOrderCount, i), item.UnitRate);
                    db.AddInParam(string.Format("Price_{0}_{1}", dctOrderCount, i), item.Price);
                    db.AddInParam(string.Format("Money_{0}_{1}", dctOrderCount, i), item.Money);
                    db.AddInParam(string.Format("Discount_{0}_{1}", dctOrderCount, i), item.Discount);
                    db.AddInParam(string.Format("DisPrice_{0}_{1}", dctOrderCount, i), item.DisPrice);
                    db.AddInParam(string.Format("DisMoney_{0}_{1}", dctOrderCount, i), item.DisMoney);
                    db.AddInParam(string.Format("TaxRate_{0}_{1}", dctOrderCount, i), item.TaxRate);
                    db.AddInParam(string.Format("Tax_{0}_{1}", dctOrderCount, i), item.Tax);
                    db.AddInParam(string.Format("TaxedPrice_{0}_{1}", dctOrderCount, i), item.TaxedPrice);
                    db.AddInParam(string.Format("TaxMoney_{0}_{1}", dctOrderCount, i), item.TaxMoney);
                    db.AddInParam(string.Format("WarehouseId_{0}_{1}", dctOrderCount, i), item.WarehouseId);
                    db.AddInParam(string.Format("WarehouseNo_{0}_{1}", dctOrderCount, i), item.WarehouseNo);
                    db.AddInParam(string.Format("WarehouseName_{0}_{1}", dctOrderCount, i), item.WarehouseName);
                    db.AddInParam(string.Format("ProductType_{0}_{1}", dctOrderCount, i), item.ProductType);
                    db.AddInParam(string.Format("RedWord_{0}_{1}", dctOrderCount, i), item.RedWord);
                    db.AddInParam(string.Format("Standard_{0}_{1}", dctOrderCount, i), item.Standard);
                    db.AddInParam(string.Format("Model_{0}_{1}", dctOrderCount, i), item.Model);
                    db.AddInParam(string.Format("JobNumber_{0}_{1}", dctOrderCount, i), item.JobNumber);
                    db.AddInParam(string.Format("OutFactoryDate_{0}_{1}", dctOrderCount, i), item.OutFactoryDate);
                    db.AddInParam(string.Format("UsefulEndDate_{0}_{1}", dctOrderCount, i), item.UsefulEndDate);
                    db.AddInParam(string.Format("UsedType_{0}_{1}", dctOrderCount, i), item.UsedType);
                    db.AddInParam(string.Format("AddTime_{0}_{1}", dctOrderCount, i), DateTime.Now.ToString("s"));

                    i++;
                }
                // The script is executed and committed whenever the counter is a positive multiple
                // of 20, before it is incremented. So the first batch holds orders 0 to 20 (21
                // orders) and later batches hold 20 each. For example, 45 orders flush at 20 and
                // 40, leaving orders 41 to 44 for the final step.
                if (dctOrderCount > 0 && dctOrderCount % 20 == 0)
                {
                    db.BeginTransaction();
                    db.ExecSQL(values);
                    values = "";
                    db.CommitTransaction();
                }

                dctOrderCount++;
            }

            // Runs whatever the batching left unsent. Nothing runs when there were no orders or
            // when the last order closed a batch.
            if (!values.IsNullOrEmpty())
            {
                db.BeginTransaction();
                db.ExecSQL(values);
                db.CommitTransaction();
            }
            // After the loop the counter equals the number of orders written.
            return dctOrderCount;
        }

        /// <summary>
        /// 由业务确定该积分归属给谁
        /// 1=导购；2=店长 理货员？ ；3=没有积分；传空或其它为由系统根据组织机构自动分配给相应归属
        /// </summary>
        /// <param name="bILLTYPE">单据类型</param>
        /// <param name="qty">数量</param>
        /// <returns></returns>
        private int GetUserType(string bILLTYPE, decimal qty)
        {
            //厂商入库单：增加店长
            if (bILLTYPE.Contains("厂商入库单"))
                return 2;

            //采购退货：减去导购
            if (bILLTYPE.Contains("采购退货"))
            {
                return 1;
            }
            // The text checks are tried top to bottom and the first match returns. A null bill
            // type throws on the first Contains call, before any check succeeds.
            if (bILLTYPE.Contains("销售退货"))
            {
                return 2;
            }
            if (bILLTYPE.Contains("客户销售单"))
            {
                return 1;
            }
            if (bILLTYPE.Contains("其他出库单"))
            {
                return 1;
            }
            // Bill types that match none of the names fall back to the sign of the quantity: 5
            // gives 1, while 0 or -3 gives 2. Insert never passes 0, because it skips such lines
            // first.
            if (qty > 0) return 1;
            return 2;
        }
    }
}

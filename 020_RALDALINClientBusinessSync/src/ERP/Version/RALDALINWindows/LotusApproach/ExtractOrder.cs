/*
 * Copies the last 95 days of sales rows from the source database into two local staging tables,
 * one for order headers and one for order lines, for a single shop. DoWhileOrder checks the shop's
 * bill sync state and empties both staging tables. It then runs GetIndexInfo and GetDetailsInfo in
 * that order and records start, finish or error through ETLSyncTimesHelper. Each pass reads the
 * source table with one unpaged query and maps type codes through getBillTypeCode. Each also looks
 * up names in the warehouse, customer or product tables and keys rows by date plus order id, so
 * that lines match their headers. Each pass submits its rows in one batch after its loop ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;
using System.Threading;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using System.Data.SqlClient;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.LotusApproach
{
    public class ExtractOrder : Base.ExtractOrder
    {

        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // When the sync-state check fails, nothing is deleted and the sync is not marked as
            // started.
            if (!ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill))
            {
                return;
            }
            // An exception from either pass lands in the catch and is recorded as the shop's bill
            // sync error, with message and stack trace; header rows already submitted by
            // GetIndexInfo stay in staging.
            try
            {

                //更新 同步时间
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);
                // Lines are deleted before headers, and both tables are emptied on every run, so
                // staging holds only this run's window and a rerun does not add duplicates.
                db.ExecSQL("delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");

                var list = new Model.PageResult<object>();//主单
                // GetIndexInfo writes its header rows itself; the page result it returns carries
                // only a page size and a zero page count.
                list = GetIndexInfo(db, pageParam);

                Thread.Sleep(10);//停顿10毫秒


                list = new Model.PageResult<object>();//明细
                pageParam.pageIndex = 1;
                pageParam.pageCount = 0;
                list = GetDetailsInfo(db, pageParam);


                Thread.Sleep(10);//停顿10毫秒


                // clearBillChange and the finished mark run only when both passes completed
                // without throwing.
                clearBillChange(db);
                //更新 同步时间
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {

                //更新 同步时间
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.Message + ex.StackTrace);
            }
        }
        /// <summary>
        /// The window starts 95 days before the current local time and is computed afresh on each
        /// call; both queries use it, so headers and lines cover the same dates.
        /// </summary>
        private DateTime getStartBillTime()
        {
            return DateTime.Now.AddDays(-95);
        }

        public string GetSaleIndexOriginalSql()
        { 
            var startBillTime = getStartBillTime();
            // DISTINCT works over all seven columns, so one order number can still give several
            // rows, for example when its lines carry different customers or warehouses;
            // GetIndexInfo groups these back into one header. Rows without a warehouse code are
            // excluded, and the start date is written as a #-delimited literal.
            return $@"
                    SELECT 
                    DISTINCT
                    a.日期 AS BillDate,
                    a.单号 AS erpOrderId,
                    a.单号 AS ErpOrderNo,
                    a.单别 AS OrderTypeCode,
                    a.客户编号 AS ErpUserCode,
                    a.客户名称 AS ErpUserName,
                    a.库名编号 AS wareHouseId
                    FROM 德芙 a
                    WHERE 日期>=#{startBillTime.ToDateStr()}# AND 库名编号 IS NOT NULL
                  ";
        }


        private string GetDetailOriginalSql()
        { 
            var startBillTime = getStartBillTime();
            // No DISTINCT here, so identical sale lines are all kept; lines with a null quantity
            // are dropped, while lines with no warehouse code get through and are skipped later in
            // GetDetailsInfo.
            return $@"
                  
                   SELECT 
                    a.单号 AS erpOrderId,
                    a.日期 AS BillDate,
                    a.单号 AS erpOrderNo,
                    a.单别 AS OrderTypeCode,
                    a.商品编号 as  ErpProductId,
                    a.销售数量 as qty,
                    a.销售单价 as Price,
                    a.库名编号 as WarehouseId
                    FROM 德芙 a
                    WHERE a.日期>=#{startBillTime.ToDateStr()}#
                    AND  a.销售数量 IS NOT NULL";
        }



        public virtual Model.PageResult<object> GetIndexInfo(IDataBase db, ExtractQueryPageParam pageParam)
        {
             
            // pageSize is written back onto the caller's parameter object, yet the source query is
            // not paged: every row in the window is read at once.
            pageParam.pageSize = 1000;
            var list = new Model.PageResult<object>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };
            System.Collections.Generic.List<Model.RaldalinUploadExtractOrder> dtOriginal = db.MultiDb.DB.GetDataTable(GetSaleIndexOriginalSql()).ToEntitiyList<Model.RaldalinUploadExtractOrder>();

            // Customers with a null code or name are left out, so orders for them end up with an
            // empty customer name below.
            DataTable dtBtype = db.MultiDb.DB.GetDataTable($@"SELECT 客户编号 AS BUserCode,客户名称 AS BFullName FROM 客户 WHERE 客户编号 IS NOT NULL AND 客户名称 IS NOT NULL");
            DataTable dtWarehouse = db.MultiDb.DB.GetDataTable(@"SELECT ""编号"" AS code,""库名"" AS Name FROM ""仓库"" WHERE ""库名"" IS NOT NULL ORDER BY ""编号""");

            var btypeList = dtBtype.ToEntitiyList<BtypeInfo>();

            // Grouping by date and order number gives one header per order per day; the same order
            // number on two different dates becomes two headers.
            var indexGroup = dtOriginal.GroupBy(n => new
            {
                n.BillDate,
                n.ErpOrderNo
            });

            string SQLiteSql = @"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId,
                    ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal,
                        OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) 
                        VALUES (
                           ?,?,?,?,
                           ?,?,?,
                           ?,?,?,
                           ?,?,?,?,
                          ?,?,?,?);";

            Model.Enum.EnumUpOrderType billType = EnumUpOrderType.零售销售;

            ETLSQLiteHelper sQLiteHelper = new ETLSQLiteHelper(db);
            List<object[]> parameters = new List<object[]>();

            foreach (var indAlone in indexGroup)
            {
                // Within a group the row with the lowest warehouse code, then customer code,
                // supplies all header fields; rows on warehouses "02" and "01" give a header on
                // "01". FirstOrDefault cannot return null, because every group has at least one
                // row.
                var indAloneFirst = from n in indAlone
                                    orderby n.WarehouseId, n.ErpUserCode
                                    select n;

                var row = indAloneFirst.FirstOrDefault(); 
                  
                string BillDate = $"{row.BillDate.ToDateStr()}";
                // The id is the date string, a hyphen and the source order id; GetDetailsInfo
                // builds the same form, which is how lines link to this header.
                string OrderId = $"{row.BillDate.ToDateStr()}-{row.ErpOrderId}";
                string OrderNo = $"{row.ErpOrderNo}";
                                

                // Only the chosen row's type code decides the header's bill type, even if other
                // rows of the same order carry another code.
                billType = getBillTypeCode(row.OrderTypeCode.ToString()); 


                string WarehouseId = $"{row.WarehouseId??""}";

                // An order whose warehouse code is missing from the warehouse table gets no header
                // at all and is skipped without an error.
                DataRow[] warehouseRow = dtWarehouse.Select("code='" + WarehouseId + "'");
                if (warehouseRow.Length == 0) { continue; }
                string WarehouseName = warehouseRow[0]["Name"].ToString(); 
                 
                string ErpUserCode = $"{row.ErpUserCode??""}";
                string BFullName = "";
                // If no customer matches, the header keeps the customer code with an empty name.
                BtypeInfo btypeInfo= btypeList.Find(x => x.BUserCode == ErpUserCode);
                if (btypeInfo != null) { 
                    BFullName= btypeInfo.BFullName;
                }

                // The values must follow the 18 placeholders in order: the customer code fills
                // both user id and user code, the bill date fills date and creation time, the
                // update time is the date in millisecond format, the red-word flag is "F" and all
                // three totals are 0.
                parameters.Add(new object[] { OrderId, OrderNo, (int)billType, billType.ToDescription(), ErpUserCode, ErpUserCode, BFullName
                        , BillDate, BillDate, BillDate.ToDateTimeStrMiniseconds(), "F", 0, 0, 0
                        , WarehouseId, WarehouseId, WarehouseName
                        , DateTime.Now.ToDateTimeStr()});

            }
            // All headers go in one submission after the loop, so an exception inside the loop
            // writes none of them.
            sQLiteHelper.SubmitSqliteListDataFast(SQLiteSql, parameters);
            return list;
        }



        public virtual Model.PageResult<object> GetDetailsInfo(IDataBase db, ExtractQueryPageParam pageParam)
        {


            // As in GetIndexInfo, this page size only sets the returned object and the caller's
            // parameter; the detail query reads everything in one go.
            pageParam.pageSize = 1000;
            var list = new Model.PageResult<object>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };
             
            var Detailtable = db.MultiDb.DB.GetDataTable(GetDetailOriginalSql()); 
             
            // Unlike the header query, the code column is unquoted here; the lookup below
            // compares it as a quoted string.
            DataTable dtWarehouse = db.MultiDb.DB.GetDataTable(@"SELECT 编号 AS code,库名 AS Name FROM ""仓库"" WHERE ""库名"" IS NOT NULL ORDER BY ""编号""");
             

            // Products with a null code or unit are excluded, so lines for those products find no
            // match and are dropped below.
            var p_DtOriginal = db.MultiDb.DB.GetDataTable(@"
                                                        SELECT distinct
                                                        商品编号 AS Prec,商品名称 AS PFullName,单位 AS Unit1 
                                                        FROM pinzhong 
                                                        WHERE 商品编号 IS NOT NULL 
                                                              AND 单位  IS NOT NULL");
            var productList = p_DtOriginal.ToEntitiyList<PtypeInfo>();
             

            Model.Enum.EnumUpOrderType billType = EnumUpOrderType.零售销售;

            string SQLiteSql = @"INSERT INTO RaldalinExtractOrderItemsOriginal (OrderTypeCode,ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, 
                    ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty,
                    UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, 
                    ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) 
                        VALUES (
                            ?,?,?,
                            ?,?,?,
                            ?,?,?,
                            ?,?,?,
                            ?,?,?,
                            ?,?,?,
                            ?,?,?,
                            ?,?,?,?,
                            ?,?,?,
                            ?,?,?,?,
                            ?,?,?,
                            ?,?);";

            ETLSQLiteHelper sQLiteHelper = new ETLSQLiteHelper(db);
            List<object[]> parameters = new List<object[]>();

            for (int q = 0; q < Detailtable.Rows.Count; q++)
            { 

                string ErpProductId = Detailtable.Rows[q]["ErpProductId"].ToString();  


                // A line whose product code has no match in the product list is skipped without an
                // error.
                PtypeInfo ptypeInfo = productList.Find(x => x.Prec == ErpProductId);

                if (ptypeInfo == null) {
                    continue; 
                }
                
                billType = getBillTypeCode(Detailtable.Rows[q]["OrderTypeCode"].ToString());
                // The amount is price times quantity: quantity 3 at price 2.5 gives 7.5, and a
                // negative quantity gives a negative amount.
                decimal qty = Detailtable.Rows[q]["Qty"].ToDecimalIfNull();
                decimal price = Detailtable.Rows[q]["Price"].ToString().ToDecimalIfNull();
                decimal amt = price* qty;
                // The use type depends on both the type code and the sign of the quantity.
                int useType = getUseType(Detailtable.Rows[q]["OrderTypeCode"].ToString(), qty);
                       
                // This key has the same date-hyphen-id form as the header id.
                string OrderId = $"{Detailtable.Rows[q]["BillDate"].ToDateStr()}-{Detailtable.Rows[q]["ErpOrderId"].ToString()}";
                string OrderNo = $"{Detailtable.Rows[q]["ErpOrderNo"].ToString()}";
                var WarehouseId = $"{Detailtable.Rows[q]["WarehouseId"].ToString()}"; 
                // A line with an empty warehouse code is dropped silently, while a non-empty code
                // that cannot be found stops the pass below.
                if (WarehouseId != "")
                {
                            
                    // Single quotes are doubled, so a code such as A'1 becomes the filter
                    // code='A''1' instead of breaking the filter expression.
                    DataRow[] warehouseRow = dtWarehouse.Select(" code='" + WarehouseId.Replace("'", "''") + "' ");
                
                    //如果 通过仓库 编码 查询不到仓库信息 那么报错退出
                    if (warehouseRow == null || warehouseRow.Length == 0)
                    {
                        // Throwing abandons the whole line pass: no lines are submitted, and
                        // DoWhileOrder records the message as the sync error.
                        throw new Exception($"单号：{OrderNo} 不存在仓库信息; 请补录信息");
                    }
                    string WarehouseName = warehouseRow[0]["Name"].ToString();

                   
                    string ProductNo =ptypeInfo.Prec;
                    string ProductName =ptypeInfo.PFullName;

                    string UnitId = ptypeInfo.Unit1;

                    // One unit fills both the unit and sale-unit id and name. Unit rate and
                    // discount are 1, the discounted and taxed prices equal the price, all three
                    // money columns equal the amount, and tax rate and tax are 0.
                    parameters.Add(new object[] {(int)billType, OrderId, OrderNo, ErpProductId, ProductNo, ProductName, "",
                            UnitId, UnitId, "", UnitId, UnitId, "", qty, qty, 1, price, amt, 1, price, amt, 0, 0, price, amt,
                        WarehouseId, WarehouseId, WarehouseName, "", "F", "", "", "", "", "", useType,  DateTime.Now
                            .ToDateTimeStr() });
                }
                 

            }
            // Lines are submitted once, after every row has been checked.
            sQLiteHelper.SubmitSqliteListDataFast(SQLiteSql, parameters);
            return list;
        }

        /// <summary>
        /// For type "x", a quantity of zero or more counts as delivered and a negative one as
        /// received, so -2 maps to receiving; every other code maps to receiving whatever the sign.
        /// </summary>
        private int getUseType(string erpBillType, decimal qty)
        {
            switch (erpBillType)
            {
                case "x":
                    if (qty >= 0)
                    {
                        return (int)EnumUploadUseType.Actual_delivery_quantity;
                    }
                    else
                    {
                        return (int)EnumUploadUseType.Actual_receiving_quantity;
                    }

                default:
                    return (int)EnumUploadUseType.Actual_receiving_quantity;
            }
        }

        /// <summary>
        /// 转化为前台定义的单据类型
        /// </summary>
        /// <param name="erpBillType"></param>
        /// <returns></returns>
        private EnumUpOrderType getBillTypeCode(string erpBillType)
        {
            // Codes match case-sensitively; "X", an empty code or any unlisted code falls to the
            // other-document type, and "x" is also the only code getUseType checks by sign.
            switch (erpBillType)
            {
                case "x":
                    return EnumUpOrderType.零售销售;
                case "k":
                    return EnumUpOrderType.配送出库;
                case "r":
                    return EnumUpOrderType.调拨入库;
                default:
                    return EnumUpOrderType.其他类单据;
            }
        }

    }
}

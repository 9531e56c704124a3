/*
 * Copies sales orders and sales returns from the last 95 days out of the ERP tables into two local
 * staging tables, one for order headers and one for their line items. DoWhileOrder is the entry
 * point. It checks the shop's sync state, empties both staging tables, pages through sale orders,
 * then pages through returns, taking up to 1000 headers per page. For each page a header query
 * runs, its distinct order ids feed a line-item query, and both result sets are reshaped into
 * positional value arrays and bulk inserted through ETLSQLiteHelper. The shop's bill sync status
 * is set to start, then to finished or error, around the whole run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System.Data;

using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;

using System.Data.SqlClient;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.PriraTiaSMT
{
    /// <summary>
    /// Overrides the base order loop. The SQL builders and page loaders below are what it drives,
    /// and both page loaders are virtual, so a subclass can replace either source while keeping the
    /// loop.
    /// </summary>
    public class ExtractOrder : Base.ExtractOrder
    {
        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Nothing runs and no status is written when the sync state for this shop's bill type
            // says extraction is off.
            if(!ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill))
            {
                return;
            }
            try
            {
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);
                // Both staging tables are emptied before the first page so the tables hold only
                // this run's rows. Items are deleted before headers.
                db.ExecSQL(@"delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");
                PageResult<object> pageResult = new PageResult<object>();
                // The do-while always fetches at least one page, and that first call is what
                // learns pageCount. With pageCount 3 the loop loads pages 1, 2 and 3 and stops
                // once pageIndex becomes 4. With no rows pageCount is 0 and the loop stops after
                // the single call.
                do
                {
                    // pageParam is shared state: the loaders read pageIndex from it, and the sale
                    // loader also writes pageSize into it.
                    pageResult = GetOriginalSaleOrder(db, pageParam);
                    pageParam.pageIndex++;
                    // A 10 ms pause between pages spaces out the ERP queries.
                    System.Threading.Thread.Sleep(10);
                }
                while (pageParam.pageIndex <= pageResult.pageCount);

                // The reset is required because pageIndex is left one past the last sale page.
                // Without it the return loop would start at that index and load the wrong pages,
                // or only one.
                pageParam.pageIndex = 1;
                do
                {
                    pageResult = GetOriginalSaleBackOrder(db, pageParam);
                    pageParam.pageIndex++;
                    System.Threading.Thread.Sleep(10);
                }
                while (pageParam.pageIndex <= pageResult.pageCount);
                // clearBillChange is inherited and is reached only when both loops finish without
                // throwing.
                this.clearBillChange(db);
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                // Any exception from either loop is caught, and its message is recorded as the
                // error status instead of propagating. Rows from pages already inserted stay in
                // the staging tables.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error,ex.Message);
            }

        }


     

        /// <summary>
        /// Builds the sale header query for bills dated strictly after midnight 95 days before the
        /// local current date, passed in as a yyyy-MM-dd string. The update time falls back to the
        /// bill date when null, and freight and item count are fixed at 0. OrderTypeCode is the
        /// literal that getBillTypeCode maps to a sale. The empty Ec columns are cast so they come
        /// back as strings.
        /// </summary>
        public string GetSaleIndexOriginalSql()
        {
            DateTime startTime = DateTime.Now.AddDays(-95);
            return string.Format(@"
                 select  a.o01051 as ErpOrderId,
                    'F' as RedWord,
                    a.o00781 as BillDate,
                    a.o00781 as BillCreateTime,
                    isnull(a.v00205,a.o00781) as BillUpdateTime,--修改时间
                    0 as OrderFreight,--运费
                    0 as OrderItems,--订单明细数量
                    isnull(s.o00935,'') as WarehouseId,
                    isnull(s.o00935,'') as WarehouseNo,
                    isnull(s.a00352,'') as WarehouseName,
                    a.o01051 as ErpOrderNo,
                    '销售单' as OrderTypeCode,
                    b.v00543 as ErpUserId,
                    b.v00543 as ErpUserCode,
                    b.a01178 as ErpUserName,
                    CAST('' AS VARCHAR(1)) as EcOrderNo,
                    0 as EcUserId,
                    CAST('' AS VARCHAR(1)) as EcUserCode,
                    CAST('' AS VARCHAR(1)) as EcUserName,
                    a.v00255 as OrderTradeTotal,--总金额
                    a.c00278 as OrderTotal--实付总金额
                    from dbo.CCC033 a inner join dbo.VR0088 b on b.v00543=a.o01344 
                    left join dbo.AAA037 s on s.o00935= a.o00935 
                    where a.o00781 > convert(datetime,'{0}')    		        
                      ", startTime.ToString("yyyy-MM-dd"));
        }

        /// <summary>
        /// Builds the line-item query for one page of sale orders, turning the ids into the IN list
        /// with ToJoinSqlString. SaleQty is Qty divided by the unit rate: Qty 12 with rate 6 gives
        /// 2. Product, warehouse and brand are left joined, so their columns can be null for items
        /// without a match. UsedType is fixed at 1.
        /// </summary>
        private string GetDetailOriginalSql(List<string> ids)
        {
            return string.Format(@"
                     select b.o01051 as ErpOrderId,
                            CONVERT(varchar(100),p.o01292) as ErpProductId,
                            p.o01292 as ErpProductNo,
                            p.a00827 as  ErpProductName,
                            brand.a00185 as ErpProductBrandName,
                            0 as UnitId,
                              '销售单' as OrderTypeCode,
                            p.px00037 as UnitName,
                            a.O80044 as UnitBarCode,
                            0 as SaleUnitId,
                            a.b01214 as SaleUnitName,
                            a.O80044  as SaleUnitBarCode,
                            a.b00741 as Qty,
                            (a.b00741/a.v00300) as SaleQty,
                            a.v00300 as UnitRate,
                            0 as EcProductId,
                            '' as EcProductNo,
                            '' as EcProductName,
                            CONVERT(varchar(100),s.o00935) as WarehouseId,
                            s.o00935 as WarehouseNo,
                            s.a00352 as WarehouseName,
                            'F' as RedWord,
                            '' as Standard, 
                            '' as JobNumber,
                            '' as OutFactoryDate,
                            '' as UsefulEndDate,
                            b.o01051 as ErpOrderNo,
                            a.o00557 as Price,
                            a.b00517 as Money,
                            a.b00517 as Discount,
                            a.v00572 as DisPrice ,
                            a.b00517 as DisMoney,
                            a.o00557 as TaxedPrice,
                            a.b00517 as TaxMoney,
                            a.c01066 as TaxRate,--税率
                            0 as Tax,--税额
                            '' as ProductType,
                            1 as UsedType
                            from dbo.CCC018 a 
                            inner join dbo.CCC033 b on a.o01051=b.o01051
                            left join dbo.VR0086 p on p.o01292=a.o01292
                            left join dbo.AAA037 s on s.o00935= b.o00935 
                            left join AAA057 brand on p.c00509 = brand.o00447 
                            where  b.o01051 IN ({0}) ", ids.ToJoinSqlString());
        }

        /// <summary>
        /// Same column shape as the sale header query, but read from another source. It keeps only
        /// rows whose o01035 is 'D', takes OrderTotal from a different column and uses the return
        /// literal as OrderTypeCode.
        /// </summary>
        public string GetSaleBackIndexOriginalSql()
        {
            DateTime startTime = DateTime.Now.AddDays(-95);
            return string.Format(@"
                 select  a.o01051 as ErpOrderId,
                        'F' as RedWord,
                        a.o00781 as BillDate,
                        a.o00781 as BillCreateTime,
                        isnull(a.v00205,a.o00781) as BillUpdateTime,--修改时间
                        0 as OrderFreight,--运费
                        0 as OrderItems,--订单明细数量
                        isnull(s.o00935,'') as WarehouseId,
                        isnull(s.o00935,'') as WarehouseNo,
                        isnull(s.a00352,'') as WarehouseName,
                        a.o01051 as ErpOrderNo,
                        '销售退货单' as OrderTypeCode,
                        b.v00543 as ErpUserId,
                        b.v00543 as ErpUserCode,
                        b.a01178 as ErpUserName,
                        CAST('' AS VARCHAR(1)) as EcOrderNo,
                        0 as EcUserId,
                        CAST('' AS VARCHAR(1)) as EcUserCode,
                        CAST('' AS VARCHAR(1)) as EcUserName,
                        a.v00255 as OrderTradeTotal,--总金额
                        a.v00178 as OrderTotal--实付总金额
                        from dbo.vr0013 a inner join dbo.VR0088 b on b.v00543=a.v00543 
                        left join dbo.AAA037 s on s.o00935= a.o00935  
                    where a.o01035 = 'D' and a.o00781 > convert(datetime,'{0}')    		        
                      ", startTime.ToString("yyyy-MM-dd"));
        }
        /// <summary>
        /// Line items for one page of returns, selected by the same ErpOrderId IN list. Quantity
        /// comes from o01443, Discount is fixed at 1 and UsedType at 2.
        /// </summary>
        public string GetBackDetailOriginalSql(List<string> ids)
        {
            return string.Format(@"
                     select b.o01051 as ErpOrderId,
                            CONVERT(varchar(100),p.o01292) as ErpProductId,
                             '销售退货单' as OrderTypeCode,
                            p.o01292 as ErpProductNo,
                            p.a00827 as  ErpProductName,
                            brand.a00185 as ErpProductBrandName,
                            0 as UnitId,
                            p.px00037 as UnitName,
                            a.O80044 as UnitBarCode,
                            0 as SaleUnitId,
                            a.b01214 as SaleUnitName,
                            a.O80044  as SaleUnitBarCode,
                            o01443 as Qty,
                            (a.o01443/a.v00300) as SaleQty,
                            a.v00300 as UnitRate,
                            0 as EcProductId,
                            '' as EcProductNo,
                            '' as EcProductName,
                            CONVERT(varchar(100),s.o00935) as WarehouseId,
                            s.o00935 as WarehouseNo,
                            s.a00352 as WarehouseName,
                            'F' as RedWord,
                            '' as Standard, 
                            '' as JobNumber,
                            '' as OutFactoryDate,
                            '' as UsefulEndDate,
                            b.o01051 as ErpOrderNo,
                            a.v00396 as Price,
                            a.v00538 as Money,
                            1 as Discount,
                            a.v00396 as DisPrice ,
                            a.v00538 as DisMoney,
                            a.v00396 as TaxedPrice,
                            a.v00538 as TaxMoney,
                            a.O80136 as TaxRate,--税率
                            0 as Tax,--税额
                            '' as ProductType,
                            2 as UsedType
                            from dbo.VR0014 a 
                            inner join dbo.vr0013 b on a.o01051=b.o01051
                            left join dbo.VR0086 p on p.o01292=a.o01292
                            left join dbo.AAA037 s on s.o00935= b.o00935 
                            left join AAA057 brand on p.c00509 = brand.o00447 
                            where  b.o01051 IN ({0}) ", ids.ToJoinSqlString());
        }

        /// <summary>
        /// Loads one page of sale headers and their items into the staging tables. The returned
        /// PageResult carries only pageSize and the pageCount reported by the paging query; its
        /// data is left empty.
        /// </summary>
        public virtual PageResult<object> GetOriginalSaleOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Writes 1000 into the caller's pageParam.pageSize. GetOriginalSaleBackOrder later
            // reads that value from the same object.
            pageParam.pageSize = 1000;
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", pageParam.pageSize);
            PageResult<object> pageResult = new PageResult<object>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
            };
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            string mainSql = this.GetSaleIndexOriginalSql();
            // The header SQL is wrapped as derived table y and paged by y.ErpOrderId.
            // GetResultToTable returns the requested page plus the total row and page counts.
            db.MultiDb.DB.AddSelect("(" + mainSql + ")y", "y.ErpOrderId");
            int totalcount, pagecount;
            DataTable dataTable = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out totalcount, out pagecount);
            pageResult.pageCount = pagecount;
            // Ids are de-duplicated so the IN list holds each order only once. An empty page
            // returns before the detail query, which cannot take an empty id list.
            List<string> ids = dataTable.ToEntitiyList<RaldalinUploadExtractOrder>().Select(p => p.ErpOrderId).Distinct().ToList();
            if (ids.Count == 0) { return pageResult; }
            // One detail query fetches the items for every order on the page, and the loops below
            // match them up in memory.
            DataTable dvrOU001DataTable = db.MultiDb.DB.GetDataTable(this.GetDetailOriginalSql(ids));
            string sql = @"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId,
                    ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal,
                        OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) 
                        VALUES (
                           ?,?,?,?,
                           ?,?,?,
                           ?,?,?,
                           ?,?,?,?,
                          ?,?,?,?);";
            // This initial value is overwritten from each row's OrderTypeCode before it is used.
            EnumUpOrderType bill_Type_Code = EnumUpOrderType.EnumUpOrderTypeSelledOut;
            ETLSQLiteHelper etlHelper = new ETLSQLiteHelper(db);
            List<object[]> objectlist = new List<object[]>();
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                var d = dataTable.Rows[i];
                string ErpOrderId = d["ErpOrderId"].ToString();
                // Items are matched to each header with a DataTable filter on the quoted id. A
                // header whose order has no item rows is not written at all. Its warehouse fields
                // come from the first matching item row, not from the header row.
                var vals = dvrOU001DataTable.Select(" ErpOrderId='" + ErpOrderId + "' ");
                if (vals.Count() > 0)
                {
                    bill_Type_Code = this.getBillTypeCode(d["OrderTypeCode"].ToString());
                    string WarehouseId = vals[0]["WarehouseId"].ToString();
                    string WarehouseNo = vals[0]["WarehouseNo"].ToString();
                    string WarehouseName = vals[0]["WarehouseName"].ToString();
                    // Values must follow the order of the 18 placeholders above. RedWord is
                    // written as "F" and the three totals as 0, whatever totals the header query
                    // returned.
                    objectlist.Add(new object[] {
                        ErpOrderId,d["ErpOrderNo"],(int)bill_Type_Code,bill_Type_Code.ToDescription(),
                        d["ErpUserId"],d["ErpUserCode"],d["ErpUserName"],
                        d["BillDate"].ToDateStr(),d["BillCreateTime"].ToDateTimeStr(),d["BillUpdateTime"].ToDateTimeStr(),
                        "F",0,0,0,
                        WarehouseId,WarehouseId,WarehouseName,DateTime.Now.ToDateTimeStr()
                    });
                }
            }
            // All headers of the page are submitted in one batch before any of its items.
            etlHelper.SubmitSqliteListDataFast(sql, objectlist);

            // 37 placeholders, one per listed column, filled by position from each array below.
            sql = @"INSERT INTO RaldalinExtractOrderItemsOriginal (OrderTypeCode,ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, 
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
            // The list is reused for the item batch, so it is cleared of the header arrays first.
            objectlist.Clear();
            for (int i = 0; i < dvrOU001DataTable.Rows.Count; i++)
            {
                // UsedType comes from the sign of the quantity: Qty 5 gives 1, while Qty 0 or -2
                // gives 2. The query's own UsedType column is not read in this loader.
                int usedType = dvrOU001DataTable.Rows[i]["Qty"].ToString().ToDecimal() > 0 ? 1 : 2;
                // Null price or money becomes 0, and that value is reused for the discounted and
                // taxed columns.
                decimal price = dvrOU001DataTable.Rows[i]["Price"].ToString().ToDecimalIfNull(0);
                decimal money = dvrOU001DataTable.Rows[i]["Money"].ToString().ToDecimalIfNull(0);
                var d = dvrOU001DataTable.Rows[i];
                bill_Type_Code = this.getBillTypeCode(d["OrderTypeCode"].ToString());
                // OrderTypeCode stores the enum as an int. Brand and both barcodes are written
                // empty, UnitRate and Discount as 1, and TaxRate and Tax as 0. The query's brand,
                // barcode, rate, discount and tax columns therefore never reach the table.
                objectlist.Add(new object[]{
                            (int)bill_Type_Code,d["ErpOrderId"],d["ErpOrderNo"],d["ErpProductId"],d["ErpProductNo"],d["ErpProductName"],"",
                            d["UnitId"],d["UnitName"],"",d["SaleUnitId"],d["SaleUnitName"],"",
                            d["Qty"],d["SaleQty"],1,
                            price,money,1,
                            price,money,0,0,
                            price,money,
                            d["WarehouseId"],d["WarehouseNo"],d["WarehouseName"],"",
                            "F",
                            "",
                            "", //型号
                            d["JobNumber"],d["OutFactoryDate"],d["UsefulEndDate"],usedType,
                            DateTime.Now.ToDateTimeStr()
                        });
            }
            etlHelper.SubmitSqliteListDataFast(sql, objectlist);
            return pageResult;
        }


        /// <summary>
        /// Same flow as GetOriginalSaleOrder, for returns. It does not set pageParam.pageSize
        /// itself: DB.PageSize and the result use the value already on pageParam, which is 1000
        /// when DoWhileOrder has run the sale loop first.
        /// </summary>
        public virtual PageResult<object> GetOriginalSaleBackOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {


            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            // The pageSize parameter is the literal 1000 rather than pageParam.pageSize.
            db.MultiDb.DB.AddInParam("pageSize", 1000);
            PageResult<object> pageResult = new PageResult<object>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
            };
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            string mainSql = this.GetSaleBackIndexOriginalSql();
            db.MultiDb.DB.AddSelect("(" + mainSql + ")y", "y.ErpOrderId");
            int totalcount, pagecount;
            DataTable dataTable = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out totalcount, out pagecount);
            pageResult.pageCount = pagecount;
            List<string> ids = dataTable.ToEntitiyList<RaldalinUploadExtractOrder>().Select(p => p.ErpOrderId).Distinct().ToList();
            if (ids.Count == 0) { return pageResult; }
            // The return item query is keyed by the same distinct ids as the headers on this page.
            DataTable dvrOU001DataTable = db.MultiDb.DB.GetDataTable(this.GetBackDetailOriginalSql(ids));
            string sql = @"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId,
                    ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal,
                        OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) 
                        VALUES (
                           ?,?,?,?,
                           ?,?,?,
                           ?,?,?,
                           ?,?,?,?,
                          ?,?,?,?);";
            EnumUpOrderType bill_Type_Code = EnumUpOrderType.EnumUpOrderTypeReturned;
            ETLSQLiteHelper etlHelper = new ETLSQLiteHelper(db);
            List<object[]> objectlist = new List<object[]>();
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                var d = dataTable.Rows[i];
                string ErpOrderId = d["ErpOrderId"].ToString();
                // As for sales, a return header is written only when at least one item row matches
                // its id, and its warehouse comes from the first such row.
                var vals = dvrOU001DataTable.Select(" ErpOrderId='" + ErpOrderId + "' ");
                if (vals.Count() > 0)
                {
                    string WarehouseId = vals[0]["WarehouseId"].ToString();
                    string WarehouseNo = vals[0]["WarehouseNo"].ToString();
                    string WarehouseName = vals[0]["WarehouseName"].ToString();
                    bill_Type_Code = this.getBillTypeCode(d["OrderTypeCode"].ToString());
                    objectlist.Add(new object[] {
                        ErpOrderId,d["ErpOrderNo"],(int)bill_Type_Code,bill_Type_Code.ToDescription(),
                        d["ErpUserId"],d["ErpUserCode"],d["ErpUserName"],
                        d["BillDate"].ToDateStr(),d["BillCreateTime"].ToDateTimeStr(),d["BillUpdateTime"].ToDateTimeStr(),
                        "F",0,0,0,
                        WarehouseId,WarehouseId,WarehouseName,DateTime.Now.ToDateTimeStr()
                    });
                }
            }
            // Return headers go into the same staging table as sale headers and are told apart by
            // OrderTypeCode.
            etlHelper.SubmitSqliteListDataFast(sql, objectlist);

            sql = @"INSERT INTO RaldalinExtractOrderItemsOriginal (OrderTypeCode,ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, 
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
            objectlist.Clear();
            for (int i = 0; i < dvrOU001DataTable.Rows.Count; i++)
            {
                // UsedType is taken from the query column, which is 2 for every return item, and a
                // null value becomes 0.
                int usedType = dvrOU001DataTable.Rows[i]["UsedType"].ToString().ToInt32IfNull(0);
                decimal price = dvrOU001DataTable.Rows[i]["Price"].ToString().ToDecimalIfNull(0);
                decimal money = dvrOU001DataTable.Rows[i]["Money"].ToString().ToDecimalIfNull(0);
                var d = dvrOU001DataTable.Rows[i];
                bill_Type_Code = this.getBillTypeCode(d["OrderTypeCode"].ToString());
                objectlist.Add(new object[]{
                            (int)bill_Type_Code,d["ErpOrderId"],d["ErpOrderNo"],d["ErpProductId"],d["ErpProductNo"],d["ErpProductName"],"",
                            d["UnitId"],d["UnitName"],"",d["SaleUnitId"],d["SaleUnitName"],"",
                            d["Qty"],d["SaleQty"],1,
                            price,money,1,
                            price,money,0,0,
                            price,money,
                            d["WarehouseId"],d["WarehouseNo"],d["WarehouseName"],"",
                            "F",
                            "",
                            "", //型号
                            d["JobNumber"],d["OutFactoryDate"],d["UsefulEndDate"],usedType,
                            DateTime.Now.ToDateTimeStr()
                        });
            }
            // Items are submitted after their headers, in one batch per page.
            etlHelper.SubmitSqliteListDataFast(sql, objectlist);
            return pageResult;
        }

        /// <summary>
        /// Trims the literal and maps both sale names to SelledOut and both return names to
        /// Returned. Any other value, including an empty string, also gives SelledOut.
        /// </summary>
        private EnumUpOrderType getBillTypeCode(string erpBillType)
        {
            switch (erpBillType.Trim())
            {
                case "销售单":
                case "销售出库单":
                    return EnumUpOrderType.EnumUpOrderTypeSelledOut;
                case "销售退货单":
                case "退货单":
                    return EnumUpOrderType.EnumUpOrderTypeReturned;
                default:
                    return EnumUpOrderType.EnumUpOrderTypeSelledOut;
            }
        }
    }

}

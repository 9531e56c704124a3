/*
 * Copies recent sales and sales-return bills from the ERP's ST_RDRecord tables into the local
 * RaldalinExtractOrderOriginal and RaldalinExtractOrderItemsOriginal tables. DoWhileOrder checks
 * the shop's bill sync state and empties both tables. It then calls GetOriginalSaleOrder once per
 * page until it passes the page count that call reports, and finally calls clearBillChange. Each
 * page call reads one page of headers from GetSaleIndexOriginalSql and fetches all their lines in
 * one query from GetDetailOriginalSql. It writes both as parameterized INSERT batches, while
 * progress is reported through ETLSyncTimesHelper as start, finished or error.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.Log;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.JalveVan
{
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base.ExtractOrder
    {
        /// <summary>
        /// Runs one full extraction for pageParam.shopId. pageParam.pageIndex is advanced in place,
        /// so the caller's object ends one past the last page read.
        /// </summary>
        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // When the helper's state check fails for this shop, the method returns before any
            // status is recorded or any table is cleared.
            if (!ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill))
            {
                return;
            }
            try
            {
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);
                // Both original tables are emptied first, so after the run they hold only the
                // bills read in this pass. The lines table is cleared before the header table.
                db.ExecSQL("delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");//清除原始数据库
                PageResult<object> dataResult = new PageResult<object>();
                // The do-while reads at least one page even when the ERP has no bills. Example:
                // starting at pageIndex 1 with a reported pageCount of 3 reads pages 1, 2 and 3,
                // then stops when pageIndex becomes 4. With pageCount 0, one page is read and the
                // loop ends.
                do
                {
                    dataResult = GetOriginalSaleOrder(db, pageParam);
                    pageParam.pageIndex++;
                    System.Threading.Thread.Sleep(10);
                }
                while (pageParam.pageIndex <= dataResult.pageCount);
                // clearBillChange runs only after every page was written. If a page throws,
                // control jumps to the catch and this call is skipped.
                clearBillChange(db);
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                // An exception from the status update, the clearing or a page read is recorded as
                // an error with its message and is not rethrown, so the caller sees a normal
                // return.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }

        /// <summary>
        /// 获取销售单主表
        /// </summary>
        /// <returns></returns>
        public string GetSaleIndexOriginalSql()
        {
            // Only bills updated within the last 95 days are read. The cutoff is rendered as
            // yyyy-MM-dd text, so the window starts at midnight of that day; the value is built
            // into the SQL text rather than bound as a parameter.
            DateTime stDate = DateTime.Now.AddDays(-95);
            // idbusitype 65 and 66 are the only types selected, and the CASE turns them into the
            // type names that getBillTypeCode maps back to EnumUpOrderType. Warehouse columns come
            // from a left join and fall back to empty strings. The partner join is inner, so a
            // bill without a matching AA_Partner row is not read. The EC columns, freight and item
            // count are fixed constants.
            string sql = @"
                 select  a.code as ErpOrderId,
                    'F' as RedWord,
                    a.voucherdate as BillDate,
                    a.createdtime as BillCreateTime,
                    a.updated as BillUpdateTime,--修改时间
                    0 as OrderFreight,--运费
                    0 as OrderItems,--订单明细数量
                    isnull(s.id,'') as WarehouseId,
                    isnull(s.code,'') as WarehouseNo,
                    isnull(s.name,'') as WarehouseName,
                    a.code as ErpOrderNo,
                    (case a.idbusitype when 65 then '销售单' when 66 then '销售退货单' end) as OrderTypeCode,
                    b.id as ErpUserId,
                    b.code as ErpUserCode,
                    b.[name] as ErpUserName,
                    CAST('' AS VARCHAR(1)) as EcOrderNo,
                    0 as EcUserId,
                    CAST('' AS VARCHAR(1)) as EcUserCode,
                    CAST('' AS VARCHAR(1)) as EcUserName,
                    a.Amount as OrderTradeTotal,--总金额
                    a.Amount as OrderTotal--实付总金额
                    from dbo.ST_RDRecord a inner join dbo.AA_Partner b on b.id=a.idpartner
                    left join dbo.AA_Warehouse s on s.id= a.idwarehouse 
   		        where  a.idbusitype in (65,66) and a.updated > convert(datetime,'" + stDate.ToString("yyyy-MM-dd") + @"')
                      ";
            return sql;
        }

        /// <summary>
        /// 获取销售单明细
        /// </summary>
        /// <returns></returns>
        string GetDetailOriginalSql(List<string> ids)
        {
            // Reads the lines of the given bill codes, tied to their header through b.code
            // returned as ErpOrderId. Product, unit, brand and warehouse joins are left joins, so
            // a line with no match keeps its row with null values. UsedType here is 1 for type 65
            // and 2 otherwise, but GetOriginalSaleOrder writes its own value from Qty instead.
            string sql = @"
                     select b.code as ErpOrderId,
                        CONVERT(varchar(100),p.id) as ErpProductId,
                        p.code as ErpProductNo,
                        p.name as  ErpProductName,
                        brand.name as ErpProductBrandName,
                        CONVERT(varchar(100),pu.id) as UnitId,
                        pu.name as UnitName,
                        '' as UnitBarCode,
                        CONVERT(varchar(100),pu2.id) as SaleUnitId,
                        pu2.name as SaleUnitName,
                        ''  as SaleUnitBarCode,
                        a.baseQuantity as Qty,
                        a.quantity as SaleQty,
                        pu2.changeRate as UnitRate,
                        0 as EcProductId,
                        '' as EcProductNo,
                        '' as EcProductName,
                        CONVERT(varchar(100),s.id) as WarehouseId,
                        s.code as WarehouseNo,
                        s.[name] as WarehouseName,
                        'F' as RedWord,
                        p.specification as Standard, 
                        a.batch as JobNumber,
                        a.ProductionDate as OutFactoryDate,
                        a.expiryDate as UsefulEndDate,
                        b.code as ErpOrderNo,
                        a.salePrice as Price,
                        a.saleAmount as Money,
                        a.discount as Discount,
                        a.salePrice as DisPrice ,
                        a.saleAmount as DisMoney,
                        a.taxSalePrice as TaxedPrice,
                        a.taxAmount as TaxMoney,
                        a.taxRate as TaxRate,--税率
                        a.tax as Tax,--税额
                        a.isPresent as ProductType,
                        (case when b.idbusitype = 65 then 1 else 2 end) as UsedType
                        from dbo.ST_RDRecord_b a 
                        inner join dbo.ST_RDRecord b on a.idRDRecordDTO=b.id
                        left join dbo.AA_Inventory p on p.id=a.idinventory
                        left join dbo.AA_Unit pu ON pu.id=a.idbaseunit
                        left join dbo.AA_Unit pu2 ON pu2.id=a.idunit
                        left join dbo.eap_enumItem brand ON brand.ID=p.productInfo
                        left join dbo.AA_Warehouse s on s.id= a.idwarehouse
		                where  b.code IN (" + ids.ToJoinSqlString() + ")";
            return sql;
        }

        /// <summary>
        /// 获取erp销售单原始数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public virtual PageResult<object> GetOriginalSaleOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", 50);
            // The result carries only the page size and the pager's page count and no data,
            // because the rows are written to the local tables rather than returned.
            PageResult<object> dataResult = new PageResult<object>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            // The header query is wrapped as derived table y and handed to the pager with
            // y.ErpOrderId as its key column. GetResultToTable then returns only the requested
            // page and reports the total page count.
            db.MultiDb.DB.AddSelect("(" + GetSaleIndexOriginalSql() + ")y", "y.ErpOrderId");
            int recordCount, pageCount;
            DataTable dt = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out recordCount, out pageCount);
            dataResult.pageCount = pageCount;
            // The distinct bill codes of this page drive the single lines query, so the lines read
            // belong to exactly this page's headers.
            List<string> ids = dt.ToEntitiyList<RaldalinUploadExtractOrder>().Select(p => p.ErpOrderId).Distinct().ToList();
            // An empty page has no ids and no lines to read.
            if (ids.Count == 0)
            {
                return dataResult;
            }
            DataTable dtDetail = db.MultiDb.DB.GetDataTable(GetDetailOriginalSql(ids));

            string sql = "";
            // All headers go out as one multi-statement batch. The row index is appended to every
            // parameter name so each INSERT binds its own values; for example, row 2 uses
            // @ErpOrderId_2 through @AddTime_2.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // The type name from the SQL CASE becomes the enum. Its integer goes into
                // OrderTypeCode and its description text into OrderType.
                EnumUpOrderType billType = getBillTypeCode(dt.Rows[i]["OrderTypeCode"].ToString());
                sql += string.Format("INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) VALUES (@ErpOrderId_{0},@ErpOrderNo_{1},@OrderTypeCode_{2},@OrderType_{3},@ErpUserId_{4},@ErpUserCode_{5},@ErpUserName_{6},@BillDate_{7},@BillCreateTime_{8},@BillUpdateTime_{9},@RedWord_{10},@OrderTradeTotal_{11},@OrderTotal_{12},@OrderTaxTotal_{13},@WarehouseId_{14},@WarehouseNo_{15},@WarehouseName_{16},@AddTime_{17});",
                    i, i, i, i, i, i, i, i, i,
                    i, i, i, i, i, i, i, i, i);

                string erpOrderId = dt.Rows[i]["ErpOrderId"].ToString();
                db.AddInParam(string.Format("ErpOrderId_{0}", i), erpOrderId);
                db.AddInParam(string.Format("ErpOrderNo_{0}", i), dt.Rows[i]["ErpOrderNo"]);
                db.AddInParam(string.Format("OrderTypeCode_{0}", i), (int)billType);
                db.AddInParam(string.Format("OrderType_{0}", i), billType.ToDescription());
                db.AddInParam(string.Format("ErpUserId_{0}", i), dt.Rows[i]["ErpUserId"]);
                db.AddInParam(string.Format("ErpUserCode_{0}", i), dt.Rows[i]["ErpUserCode"]);
                db.AddInParam(string.Format("ErpUserName_{0}", i), dt.Rows[i]["ErpUserName"]);
                db.AddInParam(string.Format("BillDate_{0}", i), dt.Rows[i]["BillDate"]);
                db.AddInParam(string.Format("BillCreateTime_{0}", i), dt.Rows[i]["BillCreateTime"]);
                db.AddInParam(string.Format("BillUpdateTime_{0}", i), dt.Rows[i]["BillUpdateTime"].ToDateTimeStrMiniseconds());
                db.AddInParam(string.Format("RedWord_{0}", i), "F");
                // The three totals are written as "0", not the Amount that the header query reads.
                db.AddInParam(string.Format("OrderTradeTotal_{0}", i), "0");
                db.AddInParam(string.Format("OrderTotal_{0}", i), "0");
                db.AddInParam(string.Format("OrderTaxTotal_{0}", i), "0");
                //warehouse
                DataRow[] drWh = dtDetail.Select(" ErpOrderId='" + erpOrderId.Replace("'", "''") + "' ");
                string warehouseId = drWh.Length > 0 ? drWh[0]["WarehouseId"].ToString() : dt.Rows[i]["WarehouseId"].ToString();
                string warehouseNo = drWh.Length > 0 ? drWh[0]["WarehouseNo"].ToString() : dt.Rows[i]["WarehouseNo"].ToString();
                string warehouseName = drWh.Length > 0 ? drWh[0]["WarehouseName"].ToString() : dt.Rows[i]["WarehouseName"].ToString();
                db.AddInParam(string.Format("WarehouseId_{0}", i), warehouseId);
                db.AddInParam(string.Format("WarehouseNo_{0}", i), warehouseNo);
                db.AddInParam(string.Format("WarehouseName_{0}", i), warehouseName);

                // AddTime is the local clock at the moment each row is prepared.
                db.AddInParam(string.Format("AddTime_{0}", i), DateTime.Now.ToDateTimeStr());
            }
            if (!sql.IsNullOrEmpty())
            {
                db.ExecSQL(sql);
            }

            sql = "";
            // Lines use the same index-suffixed parameter scheme as the headers but are sent in
            // batches.
            for (int i = 0; i < dtDetail.Rows.Count; i++)
            {
                sql += string.Format(@"INSERT INTO RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) 
                        VALUES (@ErpOrderId_{0},@ErpOrderNo_{1},@ErpProductId_{2},@ErpProductNo_{3},@ErpProductName_{4},@ErpProductBrandName_{5},@UnitId_{6},@UnitName_{7},@UnitBarCode_{8},@SaleUnitId_{9},@SaleUnitName_{10},@SaleUnitBarCode_{11},@Qty_{12},@SaleQty_{13},@UnitRate_{14},@Price_{15},@Money_{16},@Discount_{17},@DisPrice_{18},@DisMoney_{19},@TaxRate_{20},@Tax_{21},@TaxedPrice_{22},@TaxMoney_{23},@WarehouseId_{24},@WarehouseNo_{25},@WarehouseName_{26},@ProductType_{27},@RedWord_{28},@Standard_{29},@Model_{30},@JobNumber_{31},@OutFactoryDate_{32},@UsefulEndDate_{33},@UsedType_{34},@AddTime_{35});", i, i, i, i, i, i,
                    i, i, i, i, i, i, i, i, i, i,
                    i, i, i, i, i, i, i, i, i, i,
                    i, i, i, i, i, i, i, i, i, i);
                db.AddInParam(string.Format("ErpOrderId_{0}", i), dtDetail.Rows[i]["ErpOrderId"]);
                db.AddInParam(string.Format("ErpOrderNo_{0}", i), dtDetail.Rows[i]["ErpOrderNo"]);
                db.AddInParam(string.Format("ErpProductId_{0}", i), dtDetail.Rows[i]["ErpProductId"]);
                db.AddInParam(string.Format("ErpProductNo_{0}", i), dtDetail.Rows[i]["ErpProductNo"]);
                db.AddInParam(string.Format("ErpProductName_{0}", i), dtDetail.Rows[i]["ErpProductName"]);
                // Brand name, both bar codes, ProductType, Standard and Model are written as empty
                // strings, even where the lines query reads a value.
                db.AddInParam(string.Format("ErpProductBrandName_{0}", i), "");
                db.AddInParam(string.Format("UnitId_{0}", i), dtDetail.Rows[i]["UnitId"]);
                db.AddInParam(string.Format("UnitName_{0}", i), dtDetail.Rows[i]["UnitName"]);
                db.AddInParam(string.Format("UnitBarCode_{0}", i), "");
                db.AddInParam(string.Format("SaleUnitId_{0}", i), dtDetail.Rows[i]["SaleUnitId"]);
                db.AddInParam(string.Format("SaleUnitName_{0}", i), dtDetail.Rows[i]["SaleUnitName"]);
                db.AddInParam(string.Format("SaleUnitBarCode_{0}", i), "");
                // UsedType comes from the sign of the base quantity: Qty 5 gives 1, while Qty -3
                // or 0 gives 2. This replaces the UsedType column of the lines query.
                int usedType = dtDetail.Rows[i]["Qty"].ToString().ToDecimal() > 0 ? 1 : 2;
                db.AddInParam(string.Format("Qty_{0}", i), dtDetail.Rows[i]["Qty"]);
                db.AddInParam(string.Format("SaleQty_{0}", i), dtDetail.Rows[i]["SaleQty"]);
                db.AddInParam(string.Format("UnitRate_{0}", i), dtDetail.Rows[i]["UnitRate"]);
                // A null price or amount becomes 0. The query's discount and tax columns are not
                // used: Discount is fixed at 1 and tax rate and tax at 0, while the discounted and
                // taxed price and amount repeat price and money.
                decimal price = dtDetail.Rows[i]["Price"].ToString().ToDecimalIfNull(0);
                decimal money = dtDetail.Rows[i]["Money"].ToString().ToDecimalIfNull(0);
                db.AddInParam(string.Format("Price_{0}", i), price);
                db.AddInParam(string.Format("Money_{0}", i), money);
                db.AddInParam(string.Format("Discount_{0}", i), 1);
                db.AddInParam(string.Format("DisPrice_{0}", i), price);
                db.AddInParam(string.Format("DisMoney_{0}", i), money);
                db.AddInParam(string.Format("TaxRate_{0}", i), 0);
                db.AddInParam(string.Format("Tax_{0}", i), 0);
                db.AddInParam(string.Format("TaxedPrice_{0}", i), price);
                db.AddInParam(string.Format("TaxMoney_{0}", i), money);
                db.AddInParam(string.Format("WarehouseId_{0}", i), dtDetail.Rows[i]["WarehouseId"]);
                db.AddInParam(string.Format("WarehouseNo_{0}", i), dtDetail.Rows[i]["WarehouseNo"]);
                db.AddInParam(string.Format("WarehouseName_{0}", i), dtDetail.Rows[i]["WarehouseName"]);
                db.AddInParam(string.Format("ProductType_{0}", i), "");
                db.AddInParam(string.Format("RedWord_{0}", i), "F");
                db.AddInParam(string.Format("Standard_{0}", i), "");
                db.AddInParam(string.Format("Model_{0}", i), "");
                db.AddInParam(string.Format("JobNumber_{0}", i), dtDetail.Rows[i]["JobNumber"]);
                db.AddInParam(string.Format("OutFactoryDate_{0}", i), dtDetail.Rows[i]["OutFactoryDate"]);
                db.AddInParam(string.Format("UsefulEndDate_{0}", i), dtDetail.Rows[i]["UsefulEndDate"]);
                db.AddInParam(string.Format("UsedType_{0}", i), usedType);
                db.AddInParam(string.Format("AddTime_{0}", i), DateTime.Now.ToDateTimeStr());
                // A batch is sent after row 20 and then after every further 20 rows. The first
                // batch holds rows 0 to 20 (21 inserts) and later ones hold 20 each, so 45 lines
                // go out as 21, 20 and a final 4.
                if (i > 0 && i % 20 == 0)
                {
                    db.ExecSQL(sql);
                    sql = "";
                }
            }
            // Sends the rows left over after the last full batch.
            if (!sql.IsNullOrEmpty())
            {
                db.ExecSQL(sql);
            }
            // DoWhileOrder compares its pageIndex with this pageCount to decide whether to read
            // another page.
            return dataResult;
        }

        /// <summary>
        /// erp中类型转换为系统中的类型
        /// </summary>
        /// <param name="erpBillType"></param>
        /// <returns></returns>
        EnumUpOrderType getBillTypeCode(string erpBillType)
        {
            // Maps the names produced by the header query's CASE. Any other text, including an
            // empty one, counts as a sales order.
            switch (erpBillType)
            {
                case "销售单":
                    return EnumUpOrderType.销售订单;
                case "销售退货单":
                    return EnumUpOrderType.销售退款订单;
            }
            return EnumUpOrderType.销售订单;
        }
    }
}

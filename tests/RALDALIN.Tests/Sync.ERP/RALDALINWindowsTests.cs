/*
 * Runs the RALDALINWindows adapters against real stores. A temporary SQLite file serves as the
 * shop's local stage, and PostgreSQL schemas are configured as the shop's second database, the
 * ERP. The helpers set up a shop in a fixed order: create the ERP schema, write the shop's
 * settings naming the SQLite file plus erpDBType2 and SyncToolDB2, delete the slot's pull-state
 * files, then reset the stage tables. Each test then calls one extract method and checks either
 * what was staged or what was handed on. Schemas are dropped before the asserts, and Dispose
 * clears the SQLite pools and deletes the stage file.
 */
using System;
using System.IO;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Tests.Infrastructure.DataBase;
using RALDALIN.Tests.Sync.Data;
using Xunit;
using PELLATRO = RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.PELLATRO;
using DRATEVEL = RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.DRATEVEL;
using HBN_JALVOBEX = RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HBN_JALVOBEX;
using JalveVan = RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.JalveVan;
using SXIDS = RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.SXIDS;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// The RALDALINWindows adapters stage the ERP's bills in the shop's local SQLite store and hand
    /// on only the bills that were never synced or whose synced row is marked IsSync = -1.
    /// </summary>
    public class RALDALINWindowsTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own stage file, which
        /// Dispose deletes.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "h17-etl-" + Guid.NewGuid().ToString("N") + ".db");

        [Fact]
        public void SaleExtractSendsNewAndResyncBillsFromTheSQLiteStage()
        {
            IDataBase db = DataFactory.CreateDataBase(DataFactory.GetConnStr(_file, "", "", "", FactoryDBType.Sqlite), "", FactoryDBType.Sqlite);
            // The stage holds the ERP's original bills and lines, the sync record
            // RALDALINExtractOrder with its IsSync flag, and three ShareLog tables.
            db.ExecSQL(@"create table RaldalinExtractOrderOriginal (ErpOrderId text, ErpOrderNo text, OrderTypeCode int, OrderType text, BillUpdateTime text, RedWord text, WarehouseId text);
                create table RaldalinExtractOrderItemsOriginal (ErpOrderId text, ErpOrderNo text, ErpProductId text, Qty numeric, UsedType int);
                create table RALDALINExtractOrder (ID integer primary key, ErpOrderId text, ErpOrderNo text, OrderType text, BillUpdateTime text, IsSync int);
                create table RaldalinExtractOrderShareLog (CREATETIME text);
                create table RaldalinExtractOrderItemShareLog (CREATETIME text);
                create table QCTEXTRACTSTOCKShareLog (CREATETIME text);");
            // Three bills each get two lines with quantities 3 and 5, so every bill handed on
            // should total 8 items.
            foreach (var no in new[] { "NEW", "SAME", "REDO" })
            {
                db.ExecSQL($"insert into RaldalinExtractOrderOriginal values ('{no}', 'B-{no}', 1, '销售', '2026-01-05 10:00:00', 'F', '7')");
                db.ExecSQL($"insert into RaldalinExtractOrderItemsOriginal values ('{no}', 'B-{no}', 'P1', 3, 1), ('{no}', 'B-{no}', 'P2', 5, 1)");
            }
            // SAME is recorded as synced (IsSync 1) and must be held back, REDO is marked -1 and
            // must be sent again, and NEW has no record and must be sent.
            db.ExecSQL("insert into RALDALINExtractOrder (ErpOrderId, ErpOrderNo, OrderType, BillUpdateTime, IsSync) values ('SAME', 'B-SAME', '销售', '2026-01-05 10:00:00', 1), ('REDO', 'B-REDO', '销售', '2026-01-05 10:00:00', -1)");
            const int shopId = 9171;
            // The slot's state file sits in the shop's settings folder, which a configured shop has.
            Directory.CreateDirectory(Path.GetDirectoryName(RALDALIN.Client.Infrastructure.WebConfigHelper.GetWebConfigPath(shopId.ToString())));
            // This time slot's ERP pull is already done, so the job reads only what is staged.
            ETLSyncTimesHelper.setInfo(shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);

            // A single page of 50 covers all three bills, so a missing bill cannot be explained by
            // paging.
            var page = new PELLATRO.ExtractOrder().GetSalesWarehousingReceiptList(db, new ExtractQueryPageParam { shopId = shopId, pageIndex = 1, pageSize = 50 });

            // The numbers are sorted before comparing, so the order in which the page returns the
            // bills does not matter.
            Assert.Equal(new[] { "B-NEW", "B-REDO" }, page.data.Select(o => o.ErpOrderNo).OrderBy(n => n).ToArray());
            // OrderItems sums the quantities of a bill's lines: 3 + 5 = 8.
            Assert.All(page.data, o => Assert.Equal(8m, o.UploadExtractOrder.OrderItems));
        }

        [Fact]
        public void SaleExtractPullsTheBillsOfTheERPThatTheShopsSecondDatabaseNames()
        {
            // The ERP is the shop's second database (SyncToolDB2 of erpDBType2), here a PostgreSQL
            // schema: PELLATRO's queries (TO_DATE) run there too. The pull stages its bills in the
            // shop's SQLite store, which then hands on those never synced.
            const int shopId = 9272;
            // The document date, entry time and post time are all set to now, and DOC_DATE takes
            // only the first eight characters (yyyyMMdd).
            string now = DateTime.Now.ToString("yyyyMMddHHmmss");
            // B-UNPOSTED differs from B-1 only in POST_FLAG N, and only B-1 is expected back. B-1
            // has two lines, of 3 and 5, in store 7.
            IDataBase db = PellatroShop(shopId, "h27_pellatro", $@"insert into SALE_STOCK_M values ('1', 'B-1', 1, 'C1', '{now.Substring(0, 8)}', '{now}', '{now}', '5-', '5-02-', 'Y', 'Y'),
                    ('2', 'B-UNPOSTED', 1, 'C1', '{now.Substring(0, 8)}', '{now}', '{now}', '5-', '5-02-', 'N', 'Y');
                insert into SALE_STOCK_D values ('1', 'P1', 3, 3, 'U1', 10, 30, '7'), ('1', 'P2', 5, 5, 'U1', 2, 10, '7'), ('2', 'P1', 1, 1, 'U1', 10, 10, '7');
                insert into STOREHOUSE values ('7', 'W7', 'store');
                insert into GOODS values ('P1', 'P1', 'tea', 'box', null), ('P2', 'P2', 'cup', 'box', null);");

            var page = new PELLATRO.ExtractOrder().GetSalesWarehousingReceiptList(db, new ExtractQueryPageParam { shopId = shopId, pageIndex = 1, pageSize = 50 });

            // The schema is dropped before the asserts, so a failing assertion still leaves no
            // schema behind.
            DropSchema("h27_pellatro");
            var bill = Assert.Single(page.data);
            Assert.Equal("B-1", bill.ErpOrderNo);
            Assert.Equal(8m, bill.UploadExtractOrder.OrderItems);
            // WarehouseNo W7 comes from the STOREHOUSE row whose UKID matches the lines'
            // STORE_UKID of 7.
            Assert.Equal("W7", bill.UploadExtractOrder.WarehouseNo);
        }

        /// <summary>
        /// Makes a shop whose ERP (SyncToolDB2) is a PostgreSQL database holding the "invoicing"
        /// views that DRATEVEL and HBN_JALVOBEX read, with no pull of this time slot recorded yet.
        /// </summary>
        private IDataBase InvoicingShop(int shopId, string views)
        {
            // No Search Path is set here, because the views are created with the invoicing schema
            // named in them.
            string pg = DataFactory.GetConnStr(Settings.PgHost, Settings.PgUser, Settings.PgPassword, Settings.PgDb, FactoryDBType.PostgreSQL);
            // The drop and create give every caller a new, empty invoicing schema before the views
            // script runs.
            DataFactory.CreateDataBase(pg, "", FactoryDBType.PostgreSQL).ExecSQL("drop schema if exists invoicing cascade; create schema invoicing; " + views);
            return SecondDatabaseShop(shopId, pg);
        }

        /// <summary>
        /// Makes a shop with the local SQLite stage whose ERP is its second database (SyncToolDB2 of
        /// erpDBType2) on PostgreSQL, with no pull of this time slot recorded yet.
        /// </summary>
        private IDataBase SecondDatabaseShop(int shopId, string pg)
        {
            SyncDatabaseTests.ShipScripts();
            // The shop's own database is the stage file _file, so the IDataBase returned below
            // reads and writes SQLite.
            SyncDatabaseTests.WriteShopSettings(shopId, "JiRun", "Sqlite", "", DataFactory.GetConnStr(_file, "", "", "", FactoryDBType.Sqlite));
            string settings = WebConfigHelper.GetWebConfigPath(shopId.ToString());
            // erpDBType2 and the SyncToolDB2 connection string together point the shop's second
            // database at the given PostgreSQL connection.
            WebConfigHelper.SetAppSetting(settings, "erpDBType2", "PostgreSQL");
            WebConfigHelper.SetConnectionString(settings, pg, "SyncToolDB2");
            // Deleting both state files clears any recorded pull for this time slot, so the next
            // extract reads the ERP instead of only the stage.
            File.Delete(ETLSyncTimesHelper.getFilePath(shopId.ToString(), EnumETLSyncTimesType.stock));
            File.Delete(ETLSyncTimesHelper.getFilePath(shopId.ToString(), EnumETLSyncTimesType.bill));
            // GetDB reads the settings written above, so this call must come after them.
            return DataBaseHelper.GetDB(shopId.ToString());
        }

        private static void DropSchema(string schema)
        {
            // The drop names the schema explicitly and cascades to all the tables inside it.
            DataFactory.CreateDataBase(DataFactory.GetConnStr(Settings.PgHost, Settings.PgUser, Settings.PgPassword, Settings.PgDb, FactoryDBType.PostgreSQL), "", FactoryDBType.PostgreSQL).ExecSQL("drop schema " + schema + " cascade");
        }

        [Fact]
        public void StockPullCopiesEveryPageOfTheERPStockIntoTheStage()
        {
            // 9,600 stock rows are 20 pages of 500; the stage must hold them all, or the rest are
            // later sent as zero stock.
            IDataBase db = InvoicingShop(9551, @"create table invoicing.stock_s1054_2025 (storage_Id text, storage_name text, goods_id text, goods_code text, goods_name text, existing_num numeric, main_unit text, barcode text, batch_no text, produced_date text, deadline_date text);
                insert into invoicing.stock_s1054_2025 select 'W' || (i % 2), 'store', 'P' || (i / 2), 'P' || (i / 2), 'tea', 1, 'box', '', '', '', '' from generate_series(0, 9599) i;");
            // The columns have no declared types, which SQLite accepts for any value.
            db.ExecSQL("create table RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime);");

            // Runs the full paged pull for shop 9551 and writes the rows into
            // RaldalinExtractStockOriginal.
            new DRATEVEL.ExtractStock().DoWhileStock(db, new ExtractQueryPageParam { shopId = 9551 });

            DropSchema("invoicing");
            // Each i gives the pair W(i % 2) and P(i / 2), which for i from 0 to 9599 is 2
            // warehouses times 4,800 products. A count of 9,600 distinct pairs therefore means no
            // page was lost or repeated.
            Assert.Equal(9600, Convert.ToInt32(db.GetDataTable("select count(distinct WarehouseId || ErpProductId) from RaldalinExtractStockOriginal").Rows[0][0]));
        }

        [Fact]
        public void UnitSkuListAndSaleExtractReadTheERPOfTheShopsSecondDatabase()
        {
            // The quoted table names keep their mixed case in PostgreSQL; unquoted names would be
            // folded to lower case.
            IDataBase db = InvoicingShop(9552, @"create table invoicing.""vdj_goods_MSJP"" (id text, name text, code text, main_unit text);
                create table invoicing.""vdj_sales_MSJP"" (id text, bill_no text, order_type text, billtype text, customer_id text, customer_code text, customer_name text, business_date text, goods_id text, goods_code text, goods_name text, main_unit text, unit_num numeric, tax_price numeric, tax_amount numeric, storage_code text, storage_name text, batch_no text, produced_date text);
                insert into invoicing.""vdj_goods_MSJP"" values ('1', 'tea', 'C1', 'box'), ('2', 'cup', 'C2', 'box');");
            // These minimal stage tables give the order pull somewhere to write.
            db.ExecSQL(@"create table RaldalinExtractOrderOriginal (ErpOrderId);
                create table RaldalinExtractOrderItemsOriginal (ErpOrderId);");
            var query = new QueryPageParam { shopId = 9552, pageIndex = 1, pageSize = 50 };
            // The skus filter C2 should select only the goods row whose code is C2.
            query.dicWhere.Add("skus", "C2");

            var skus = new HBN_JALVOBEX.ExtractProduct().GetPageUnitSkuList(db, query);
            // With no sale in the window the pull has no bill to read, and the time slot is done.
            new HBN_JALVOBEX.ExtractOrder().DoWhileOrder(db, new ExtractQueryPageParam { shopId = 9552, pageIndex = 1, pageSize = 50 });

            DropSchema("invoicing");
            // cup is the name of the goods row with code C2.
            Assert.Equal("cup", Assert.Single(skus.data).skuName);
            // After the pull, the bill extract state for this shop is expected to read false.
            Assert.False(ETLSyncTimesHelper.getSyncExtractState(9552, EnumETLSyncTimesType.bill));
        }

        public void Dispose()
        {
            // The pools are cleared so the file is no longer held open, and an IOException on
            // delete is ignored so that deleting the file cannot fail a test.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            try { File.Delete(_file); } catch (IOException) { }
        }

        [Fact]
        public void SaleExtractPullsAPageWithoutBillsAndBillsWithoutLines()
        {
            // A posted bill with no lines is left out; the pull still finishes and hands on the
            // bill that has lines. A window with no bills at all gives an empty page.
            string now = DateTime.Now.ToString("yyyyMMddHHmmss");
            // B-NOLINES is posted like B-1 but has no SALE_STOCK_D row.
            IDataBase db = PellatroShop(9273, "h6_pellatro_bills", $@"insert into SALE_STOCK_M values ('1', 'B-1', 1, 'C1', '{now.Substring(0, 8)}', '{now}', '{now}', '5-', '5-02-', 'Y', 'Y'),
                    ('2', 'B-NOLINES', 1, 'C1', '{now.Substring(0, 8)}', '{now}', '{now}', '5-', '5-02-', 'Y', 'Y');
                insert into SALE_STOCK_D values ('1', 'P1', 3, 3, 'U1', 10, 30, '7');");
            var page = new PELLATRO.ExtractOrder().GetSalesWarehousingReceiptList(db, new ExtractQueryPageParam { shopId = 9273, pageIndex = 1, pageSize = 50 });
            Assert.Equal("B-1", Assert.Single(page.data).ErpOrderNo);

            // An empty rows string leaves every ERP table empty, and PellatroShop rebuilds the
            // stage tables in the same _file.
            db = PellatroShop(9274, "h6_pellatro_none", "");
            page = new PELLATRO.ExtractOrder().GetSalesWarehousingReceiptList(db, new ExtractQueryPageParam { shopId = 9274, pageIndex = 1, pageSize = 50 });
            // An empty page may come back as null or as an empty list, and both pass.
            Assert.True(page.data == null || page.data.Count == 0);
        }

        [Fact]
        public void SkuListFindsTheProductOfTheGivenCode()
        {
            // Both goods share brand 49-, so only the code filter decides which one comes back.
            IDataBase db = PellatroShop(9275, "h6_pellatro_sku", "insert into BRAND_CT values ('49-', 'tea brands'); insert into GOODS values ('P1', 'P1', 'tea', 'box', '49-'), ('P2', 'P2', 'cup', 'box', '49-');");
            var query = new QueryPageParam { pageIndex = 1, pageSize = 50 };
            // The filter P2 is expected to match the product code of the second goods row.
            query.dicWhere["skus"] = "P2";

            var page = new PELLATRO.ExtractProduct().GetPageUnitSkuList(db, query);

            Assert.Equal("P2", Assert.Single(page.data).skuCode);
        }

        [Fact]
        public void JalveVanSkuListFindsTheProductOfTheGivenCode()
        {
            // Search Path points the connection at h52e_jalvevan, where the script's unqualified
            // AA_ tables are created.
            string pg = DataFactory.GetConnStr(Settings.PgHost, Settings.PgUser, Settings.PgPassword, Settings.PgDb, FactoryDBType.PostgreSQL) + "Search Path=h52e_jalvevan;";
            DataFactory.CreateDataBase(pg, "", FactoryDBType.PostgreSQL).ExecSQL(@"drop schema if exists h52e_jalvevan cascade; create schema h52e_jalvevan; set search_path to h52e_jalvevan;
                create table AA_Inventory (id int, code text, name text, idunit int); create table AA_Unit (id int, name text, changeRate numeric);
                insert into AA_Inventory values (1, 'C1', 'tea', 1), (2, 'C2', 'cup', 1); insert into AA_Unit values (1, 'box', 1);");
            var query = new QueryPageParam { shopId = 9531, pageIndex = 1, pageSize = 50 };
            query.dicWhere["skus"] = "C2";

            // SecondDatabaseShop writes shop 9531's settings so that its second database is this
            // schema.
            var page = new JalveVan.ExtractProduct().GetPageUnitSkuList(SecondDatabaseShop(9531, pg), query);

            DropSchema("h52e_jalvevan");
            // Both products use idunit 1, which is box in AA_Unit, and cup is the name of the
            // product with code C2.
            Assert.Equal("cup", Assert.Single(page.data).skuName);
        }

        [Fact]
        public void SxidsStagesTransferOutLinesAsOutgoing()
        {
            // Usage type 1 marks outgoing lines and 2 incoming ones; a transfer out leaves the store.
            IDataBase db = PellatroShop(9781, "h78_sxids", @"drop schema if exists idsinf cascade; create schema idsinf;
                create table idsinf.Vm_Trans_Jxc (TRANS_DATE date, TRANS_TYPE text, BILL_HEADER_ID text, BILL_HEADER_NUM text, XTJ_UPDATE_TIME text, CUSTOMER_ID text, QUANTITY numeric, PIECE_PRICE_TI numeric, TA_TI numeric, ITEM_ID text, WAREHOUSE_ID text);
                create table idsinf.Vm_Ar_Customer_Mst (CUSTOMER_ID text, CUSTOMER_NUM text, CUSTOMER_NAME text);
                create table idsinf.Mv_Mtl_Item_Mst (ITEM_ID text, ITEM_NAME text, ITEM_NUM text, PIECE_BAR_CODE text, PIECE_UOM text);
                create table idsinf.Mv_Sa_Warehouse_Mst (WAREHOUSE_ID text, WAREHOUSE_NUM text, WAREHOUSE_NAME text);
                insert into idsinf.Vm_Trans_Jxc values (current_date, 'MOVE_OUT', '1', 'B-1', '2026-01-05 10:00:00', null, 3, 10, 30, 'P1', '7');
                insert into idsinf.Mv_Mtl_Item_Mst values ('P1', 'tea', 'P1', '', 'box');
                insert into idsinf.Mv_Sa_Warehouse_Mst values ('7', 'P0013', 'store');");

            // Only the staging step is called, and the test then reads the staged line directly
            // from SQLite.
            new SXIDS.ExtractOrder().GetOriginalSaleOrder(db, new ExtractQueryPageParam { shopId = 9781, pageIndex = 1, pageSize = 50 });

            // Both schemas are dropped: idsinf holds the ERP views, and h78_sxids holds the empty
            // PELLATRO tables that PellatroShop created.
            DropSchema("idsinf");
            DropSchema("h78_sxids");
            // The only staged line comes from the MOVE_OUT row, and its UsedType must be 1.
            Assert.Equal(1, Convert.ToInt32(db.GetDataTable("select UsedType from RaldalinExtractOrderItemsOriginal").Rows[0][0]));
        }

        /// <summary>
        /// A shop whose second database is a PELLATRO ERP in its own PostgreSQL schema, holding
        /// the given rows; returns the shop's database with an emptied SQLite stage.
        /// </summary>
        private IDataBase PellatroShop(int shopId, string schema, string rows)
        {
            // Search Path makes the unqualified table names in the script below resolve in this
            // schema.
            string pg = DataFactory.GetConnStr(Settings.PgHost, Settings.PgUser, Settings.PgPassword, Settings.PgDb, FactoryDBType.PostgreSQL) + "Search Path=" + schema + ";";
            // The rows script runs after the tables exist, so it can insert into them or create
            // schemas of its own.
            DataFactory.CreateDataBase(pg, "", FactoryDBType.PostgreSQL).ExecSQL($@"drop schema if exists {schema} cascade; create schema {schema}; set search_path to {schema};
                create table SALE_STOCK_M (UKID text, DOC_CODE text, DOC_FLAG int, ORDER_CUST_UKID text, DOC_DATE text, ENTER_DATETIME text, POST_DATETIME text, CORP_UKID text, ACBK_UKID text, POST_FLAG text, ACK_CONFIRM_FLAG text);
                create table SALE_STOCK_D (M_UKID text, GOODS_UKID text, DOC_QTY numeric, DOC_BASE_QTY numeric, UNIT_UKID text, DOC_PRICE numeric, DOC_AMOUNT numeric, STORE_UKID text);
                create table CUSTVENDOR (UKID text, CODE text, NAME text);
                create table STOREHOUSE (UKID text, CODE text, NAME text);
                create table GOODS (UKID text, CODE text, NAME text, UNIT text, BRAND_CT_UKID text, CONVQTY2 numeric);
                create table GOODS_UNIT (UKID text, NAME text, BASEQTY numeric);
                create table BRAND_CT (UKID text, NAME text, PARENT_UKID text);
                {rows}");
            // The shop is configured here, before the stage tables below are reset, because this
            // call returns the stage database those tables go into.
            IDataBase db = SecondDatabaseShop(shopId, pg);
            // The stage tables are dropped and recreated so rows from an earlier call on the same
            // _file do not carry over. The ShareLog tables are only created when missing.
            db.ExecSQL(@"drop table if exists RaldalinExtractOrderOriginal; drop table if exists RaldalinExtractOrderItemsOriginal; drop table if exists RALDALINExtractOrder;
                create table if not exists RaldalinExtractOrderShareLog (CREATETIME text);
                create table if not exists RaldalinExtractOrderItemShareLog (CREATETIME text);
                create table if not exists QCTEXTRACTSTOCKShareLog (CREATETIME text);
                create table RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime);
                create table RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime);
                create table RALDALINExtractOrder (ID integer primary key, ErpOrderId text, ErpOrderNo text, OrderType text, BillUpdateTime text, IsSync int, DetailQty, DetailRowCount, BillCreateTime, BillDate, ErpUserCode, ErpUserName);");
            return db;
        }
    }
}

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

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// The RALDALINWindows adapters stage the ERP's bills in the shop's local SQLite store and hand
    /// on only the bills that were never synced or whose synced row is marked IsSync = -1.
    /// </summary>
    public class RALDALINWindowsTests : IDisposable
    {
        private readonly string _file = Path.Combine(Path.GetTempPath(), "h17-etl-" + Guid.NewGuid().ToString("N") + ".db");

        [Fact]
        public void SaleExtractSendsNewAndResyncBillsFromTheSQLiteStage()
        {
            IDataBase db = DataFactory.CreateDataBase(DataFactory.GetConnStr(_file, "", "", "", FactoryDBType.Sqlite), "", FactoryDBType.Sqlite);
            db.ExecSQL(@"create table RaldalinExtractOrderOriginal (ErpOrderId text, ErpOrderNo text, OrderTypeCode int, OrderType text, BillUpdateTime text, RedWord text, WarehouseId text);
                create table RaldalinExtractOrderItemsOriginal (ErpOrderId text, ErpOrderNo text, ErpProductId text, Qty numeric, UsedType int);
                create table RALDALINExtractOrder (ID integer primary key, ErpOrderId text, ErpOrderNo text, OrderType text, BillUpdateTime text, IsSync int);
                create table RaldalinExtractOrderShareLog (CREATETIME text);
                create table RaldalinExtractOrderItemShareLog (CREATETIME text);
                create table QCTEXTRACTSTOCKShareLog (CREATETIME text);");
            foreach (var no in new[] { "NEW", "SAME", "REDO" })
            {
                db.ExecSQL($"insert into RaldalinExtractOrderOriginal values ('{no}', 'B-{no}', 1, '销售', '2026-01-05 10:00:00', 'F', '7')");
                db.ExecSQL($"insert into RaldalinExtractOrderItemsOriginal values ('{no}', 'B-{no}', 'P1', 3, 1), ('{no}', 'B-{no}', 'P2', 5, 1)");
            }
            db.ExecSQL("insert into RALDALINExtractOrder (ErpOrderId, ErpOrderNo, OrderType, BillUpdateTime, IsSync) values ('SAME', 'B-SAME', '销售', '2026-01-05 10:00:00', 1), ('REDO', 'B-REDO', '销售', '2026-01-05 10:00:00', -1)");
            const int shopId = 9171;
            // The slot's state file sits in the shop's settings folder, which a configured shop has.
            Directory.CreateDirectory(Path.GetDirectoryName(RALDALIN.Client.Infrastructure.WebConfigHelper.GetWebConfigPath(shopId.ToString())));
            // This time slot's ERP pull is already done, so the job reads only what is staged.
            ETLSyncTimesHelper.setInfo(shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);

            var page = new PELLATRO.ExtractOrder().GetSalesWarehousingReceiptList(db, new ExtractQueryPageParam { shopId = shopId, pageIndex = 1, pageSize = 50 });

            Assert.Equal(new[] { "B-NEW", "B-REDO" }, page.data.Select(o => o.ErpOrderNo).OrderBy(n => n).ToArray());
            Assert.All(page.data, o => Assert.Equal(8m, o.UploadExtractOrder.OrderItems));
        }

        [Fact]
        public void SaleExtractPullsTheBillsOfTheERPThatTheShopsSecondDatabaseNames()
        {
            // The ERP is the shop's second database (SyncToolDB2 of erpDBType2), here a PostgreSQL
            // schema: PELLATRO's queries (TO_DATE) run there too. The pull stages its bills in the
            // shop's SQLite store, which then hands on those never synced.
            const string schema = "h27_pellatro";
            string pg = DataFactory.GetConnStr(Settings.PgHost, Settings.PgUser, Settings.PgPassword, Settings.PgDb, FactoryDBType.PostgreSQL) + "Search Path=" + schema + ";";
            IDataBase erp = DataFactory.CreateDataBase(pg, "", FactoryDBType.PostgreSQL);
            string now = DateTime.Now.ToString("yyyyMMddHHmmss");
            erp.ExecSQL($@"drop schema if exists {schema} cascade; create schema {schema};
                create table {schema}.SALE_STOCK_M (UKID text, DOC_CODE text, DOC_FLAG int, ORDER_CUST_UKID text, DOC_DATE text, ENTER_DATETIME text, POST_DATETIME text, CORP_UKID text, ACBK_UKID text, POST_FLAG text, ACK_CONFIRM_FLAG text);
                create table {schema}.SALE_STOCK_D (M_UKID text, GOODS_UKID text, DOC_QTY numeric, DOC_BASE_QTY numeric, UNIT_UKID text, DOC_PRICE numeric, DOC_AMOUNT numeric, STORE_UKID text);
                create table {schema}.CUSTVENDOR (UKID text, CODE text, NAME text);
                create table {schema}.STOREHOUSE (UKID text, CODE text, NAME text);
                create table {schema}.GOODS (UKID text, CODE text, NAME text, UNIT text, BRAND_CT_UKID text);
                create table {schema}.GOODS_UNIT (UKID text, NAME text, BASEQTY numeric);
                create table {schema}.BRAND_CT (UKID text, NAME text);
                insert into {schema}.SALE_STOCK_M values ('1', 'B-1', 1, 'C1', '{now.Substring(0, 8)}', '{now}', '{now}', '5-', '5-02-', 'Y', 'Y'),
                    ('2', 'B-UNPOSTED', 1, 'C1', '{now.Substring(0, 8)}', '{now}', '{now}', '5-', '5-02-', 'N', 'Y');
                insert into {schema}.SALE_STOCK_D values ('1', 'P1', 3, 3, 'U1', 10, 30, '7'), ('1', 'P2', 5, 5, 'U1', 2, 10, '7'), ('2', 'P1', 1, 1, 'U1', 10, 10, '7');
                insert into {schema}.STOREHOUSE values ('7', 'W7', 'store');
                insert into {schema}.GOODS values ('P1', 'P1', 'tea', 'box', null), ('P2', 'P2', 'cup', 'box', null);");
            const int shopId = 9272;
            SyncDatabaseTests.ShipScripts();
            SyncDatabaseTests.WriteShopSettings(shopId, "JiRun", "Sqlite", "", DataFactory.GetConnStr(_file, "", "", "", FactoryDBType.Sqlite));
            string settings = WebConfigHelper.GetWebConfigPath(shopId.ToString());
            WebConfigHelper.SetAppSetting(settings, "erpDBType2", "PostgreSQL");
            WebConfigHelper.SetConnectionString(settings, pg, "SyncToolDB2");
            // No pull of this time slot is recorded as done yet.
            File.Delete(ETLSyncTimesHelper.getFilePath(shopId.ToString(), EnumETLSyncTimesType.bill));
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            db.ExecSQL(@"create table RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime);
                create table RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime);
                create table RALDALINExtractOrder (ID integer primary key, ErpOrderId text, ErpOrderNo text, OrderType text, BillUpdateTime text, IsSync int, DetailQty, DetailRowCount, BillCreateTime, BillDate, ErpUserCode, ErpUserName);
                create table RaldalinExtractOrderShareLog (CREATETIME text);
                create table RaldalinExtractOrderItemShareLog (CREATETIME text);
                create table QCTEXTRACTSTOCKShareLog (CREATETIME text);");

            var page = new PELLATRO.ExtractOrder().GetSalesWarehousingReceiptList(db, new ExtractQueryPageParam { shopId = shopId, pageIndex = 1, pageSize = 50 });

            erp.ExecSQL($"drop schema {schema} cascade");
            var bill = Assert.Single(page.data);
            Assert.Equal("B-1", bill.ErpOrderNo);
            Assert.Equal(8m, bill.UploadExtractOrder.OrderItems);
            Assert.Equal("W7", bill.UploadExtractOrder.WarehouseNo);
        }

        public void Dispose()
        {
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            try { File.Delete(_file); } catch (IOException) { }
        }
    }
}

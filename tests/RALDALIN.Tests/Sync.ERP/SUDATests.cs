/*
 * Runs SUDA's private GetSalesOrderList by reflection, passing header and line lists and a
 * business type, then checks the bills it builds: type mapping, dropping of bills without lines,
 * red-bill used-type swapping, and merging of duplicate header rows. The warehouse page test
 * instead needs a live PostgreSQL server from the test Settings. It builds its tables in a
 * dedicated schema and drops that schema afterwards.
 */
using System.Collections.Generic;
using System.Reflection;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Tests.Infrastructure.DataBase;
using Xunit;
using SUDA = RALDALIN.Client.Business.Sync.ERP.Version.SUDA;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// SUDA's delivery-order extraction (KCBDD) reads each bill's real type from its own type
    /// code and maps it to the upload type; bills without lines are dropped, and lines of a red
    /// (reversing) bill swap used type 1 and 2.
    /// </summary>
    public class SUDATests
    {
        /// <summary>
        /// Bill 1 is a red QTCKD bill with two lines. Bill 2's only line carries the number X
        /// instead of N2, so bill 2 has no matching line and is dropped, leaving one bill.
        /// </summary>
        [Fact]
        public void DeliveryBillsTakeTheirOwnTypeAndRedLinesSwap()
        {
            var heads = new List<RaldalinUploadExtractOrder>
            {
                new RaldalinUploadExtractOrder { ErpOrderId = "1", ErpOrderNo = "N1", OrderTypeCode = "QTCKD", RedWord = "T" },
                new RaldalinUploadExtractOrder { ErpOrderId = "2", ErpOrderNo = "N2", OrderTypeCode = "XSKD" },
            };
            var lines = new List<RaldalinUploadExtractOrderItem>
            {
                new RaldalinUploadExtractOrderItem { ErpOrderId = "1", ErpOrderNo = "N1", RedWord = "T", UsedType = 1, Qty = -2 },
                new RaldalinUploadExtractOrderItem { ErpOrderId = "1", ErpOrderNo = "N1", RedWord = "T", UsedType = 2, Qty = 1 },
                new RaldalinUploadExtractOrderItem { ErpOrderId = "2", ErpOrderNo = "X", UsedType = 1 },
            };
            // GetSalesOrderList is a private instance method, so it is found with non-public
            // instance binding flags; the arguments are passed in its parameter order.
            var method = typeof(SUDA.Base.ExtractOrder).GetMethod("GetSalesOrderList", BindingFlags.NonPublic | BindingFlags.Instance);

            var bills = (List<RaldalinExtractOrder>)method.Invoke(new SUDA.Base.ExtractOrder(),
                new object[] { null, 7, SUDA.SDOrderIndexHelper.SDBusinessType.KCBDD, heads, lines });

            var bill = Assert.Single(bills);
            Assert.Equal("30050567", bill.OrderTypeCode);
            // Bill 1 is red, so its lines' used types 1 and 2 come back as 2 and 1.
            Assert.Equal(new[] { 2, 1 }, bill.UploadExtractOrder.OrderDetail.ConvertAll(l => l.UsedType));
            // OrderItems adds up the size of each line's quantity, ignoring sign: 2 + 1 = 3, where
            // the plain sum would be −1.
            Assert.Equal(3m, bill.UploadExtractOrder.OrderItems);
        }

        /// <summary>A delivery bill of the unmapped delivery type keeps that ERP type's own name.</summary>
        [Fact]
        public void UnmappedDeliveryBillTakesItsOwnTypeName()
        {
            // Here the header's own type code is KCBDD, the same as the business type passed, and
            // the expected upload code and type name are that type's own.
            var heads = new List<RaldalinUploadExtractOrder> { new RaldalinUploadExtractOrder { ErpOrderId = "3", ErpOrderNo = "N3", OrderTypeCode = "KCBDD" } };
            var lines = new List<RaldalinUploadExtractOrderItem> { new RaldalinUploadExtractOrderItem { ErpOrderId = "3", ErpOrderNo = "N3", UsedType = 1, Qty = 1 } };
            var method = typeof(SUDA.Base.ExtractOrder).GetMethod("GetSalesOrderList", BindingFlags.NonPublic | BindingFlags.Instance);

            var bills = (List<RaldalinExtractOrder>)method.Invoke(new SUDA.Base.ExtractOrder(),
                new object[] { null, 7, SUDA.SDOrderIndexHelper.SDBusinessType.KCBDD, heads, lines });

            Assert.Equal("81", Assert.Single(bills).UploadExtractOrder.OrderTypeCode);
            Assert.Equal("配送出库订单", bills[0].UploadExtractOrder.OrderType);
        }

        /// <summary>An order that the index procedure returns as two header rows becomes one bill.</summary>
        [Fact]
        public void OrderOfTwoHeaderRowsBecomesOneBill()
        {
            // Both header rows share id 4 and number N4, and one line belongs to them.
            var heads = new List<RaldalinUploadExtractOrder>
            {
                new RaldalinUploadExtractOrder { ErpOrderId = "4", ErpOrderNo = "N4", OrderTypeCode = "XSKD" },
                new RaldalinUploadExtractOrder { ErpOrderId = "4", ErpOrderNo = "N4", OrderTypeCode = "XSKD" },
            };
            var lines = new List<RaldalinUploadExtractOrderItem> { new RaldalinUploadExtractOrderItem { ErpOrderId = "4", ErpOrderNo = "N4", UsedType = 1, Qty = 1 } };
            var method = typeof(SUDA.Base.ExtractOrder).GetMethod("GetSalesOrderList", BindingFlags.NonPublic | BindingFlags.Instance);

            var bills = (List<RaldalinExtractOrder>)method.Invoke(new SUDA.Base.ExtractOrder(),
                new object[] { null, 7, SUDA.SDOrderIndexHelper.SDBusinessType.XSKD, heads, lines });

            // A single bill shows the duplicate header rows were merged, not turned into two bills
            // each holding the line.
            Assert.Single(bills);
        }

        /// <summary>
        /// A warehouse that two shops have mapped is listed once, with the asking shop's own
        /// store (the ERP's tables in a PostgreSQL schema that supplies SQL Server's isnull).
        /// </summary>
        [Fact]
        public void WarehousePageShowsOnlyTheShopsOwnMapping()
        {
            // The connection string has Search Path appended so that unqualified table names in
            // the queries resolve to the test schema.
            string pg = DataFactory.GetConnStr(Settings.PgHost, Settings.PgUser, Settings.PgPassword, Settings.PgDb, FactoryDBType.PostgreSQL) + "Search Path=h52f_suda;";
            IDataBase db = DataFactory.CreateDataBase(pg, "", FactoryDBType.PostgreSQL);
            // The schema is dropped and recreated so every run starts empty. isnull is defined
            // over coalesce because the warehouse query uses SQL Server's isnull. Warehouse W1 is
            // mapped by both shop 1 (E1) and shop 2 (E2).
            db.ExecSQL(@"drop schema if exists h52f_suda cascade; create schema h52f_suda; set search_path to h52f_suda;
                create function isnull(text, text) returns text language sql as 'select coalesce($1, $2)';
                create table store (storeid text, name text);
                create table RaldalinStorageRelations (shopID int, ErpStorageId text, EcShopStorageId text, EcShopStorageNo text, EcShopStorageName text);
                insert into store values ('W1', 'Main');
                insert into RaldalinStorageRelations values (1, 'W1', 'E1', 'E1', 'Shop 1 store'), (2, 'W1', 'E2', 'E2', 'Shop 2 store');");
            // The finally block drops the schema even when an assert fails.
            try
            {
                // Shop 2 asks for the first page of 10 with an empty warehouse code filter.
                var query = new QueryPageParam { shopId = 2, pageIndex = 1, pageSize = 10, dicWhere = new Dictionary<string, string> { { "warehouseCode", "" } } };

                var page = new SUDA.Base.ExtractStock().GetWarehousePageList(db, query);

                // Without filtering on the asking shop, the join would yield both E1 and E2 for
                // W1; exactly one row, E2, with a row count of 1 shows the filter applies to the
                // page and to the count.
                Assert.Equal("E2", Assert.Single(page.data).ecWarehouseId);
                Assert.Equal(1, page.rowCount);
            }
            finally { db.ExecSQL("drop schema h52f_suda cascade"); }
        }
    }
}

/*
 * Tests the A8 V993 adapter and its pricing helpers without a live ERP. Most tests build small
 * in-memory DataTables shaped like ERP tables, call one adapter or helper method, and check the
 * rows, prices or exceptions it returns. The serial test uses a temporary SQLite file, and the
 * partner account test uses a MariaDB connection from Settings. Nested subclasses reach members
 * that are not called directly: one wraps a static setter, one replaces database calls with fixed
 * results, and one drops a table-valued parameter. The move-bill test first puts its price and
 * total formats in the cache, so it depends on that cache entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Tests.Infrastructure.DataBase;
using Xunit;
using A8 = RALDALIN.Client.Business.Sync.ERP.Version.A8;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// A WMS callback line names its unit and unit rate; the A8 WMS adapter finds the ERP unit row
    /// of the product by name and rate, then by rate alone, then by name alone.
    /// </summary>
    public class A8Tests
    {
        /// <summary>
        /// Three units of product P1 in a fixed order: index 0 has rate 1, index 1 has rate 12 and
        /// index 2 has rate 6. Later tests find the rate-12 row by its index.
        /// </summary>
        private static DataTable Units()
        {
            var t = new DataTable();
            t.Columns.Add("ptypeid");
            t.Columns.Add("UnitName");
            // UnitRate is typed decimal, while callback lines carry their rate as a string.
            t.Columns.Add("UnitRate", typeof(decimal));
            t.Rows.Add("P1", "个", 1m);
            t.Rows.Add("P1", "箱", 12m);
            t.Rows.Add("P1", "盒", 6m);
            return t;
        }

        /// <summary>
        /// A single callback line that sets only skuName, assUnit and unitRate, which are enough
        /// for GetUnit in these tests.
        /// </summary>
        private static List<ParamCallBackDetail> Line(string unit, string rate)
        {
            return new List<ParamCallBackDetail> { new ParamCallBackDetail { skuName = "S1", assUnit = unit, unitRate = rate } };
        }

        /// <summary>
        /// Traced on Units(): "箱"/12 matches both name and rate; "件"/6 matches no name, but rate 6
        /// picks "盒"; "个"/24 matches no rate, so the name alone picks "个".
        /// </summary>
        [Theory]
        [InlineData("箱", "12", "箱")]
        [InlineData("件", "6", "盒")]
        [InlineData("个", "24", "个")]
        public void CallbackLineFindsItsErpUnit(string unit, string rate, string expected)
        {
            // GetUnit returns the matched DataRow from the given table, so the test reads its
            // UnitName directly.
            DataRow row = new A8.V993.WMS().GetUnit("P1", Units(), Line(unit, rate));
            Assert.Equal(expected, row["UnitName"]);
        }

        // The columns the A8 V993 builders of new bill rows fill in.
        private const string DetailColumns = "BillNumberId STypeID ETypeID OldBillNumberID PtypeId KTypeId Qty JobNumber Jobno GoodsNo OutFactoryDate Comment IsUnit2 "
            + "intisUnitTow Serial InputCostPrice GoodsOrder GoodsNumber ProduceDate ValidDate GoodsBTypeID GoodsCostPrice GoodsCostTotal HandZeroCost Price Total "
            + "SalePrice Discount DiscountPrice TaxPrice TaxTotal OrderID Tax SaleTotal TaxMoney NSalePrice NSaleTotal NDiscountPrice NTotal NTaxPrice NTaxTotal "
            + "NTaxMoney UnitId NQty NUnitId UnitRate NUnitMsg MUnitId MQty MUnitRate MUnitMsg MPrice MSalePrice MDiscountPrice MTaxPrice CurMSalePrice "
            + "CurMDiscountPrice CurMTaxPrice CargoId ItemId IsCombined ShowOrder contractid entryCode PriceSource IsGift BeforePromoID ReferPrice PriceStyle "
            + "PromoType OMBillID LendBillID LendBillNumberID ID DiyID combinationptypeid pindexid IsPromotion";

        /// <summary>
        /// A new line for a batch product, reported as 2 boxes of 12, becomes a bill row with the
        /// base quantity 24 and the batch's own number.
        /// </summary>
        [Theory]
        [InlineData("Sale")]
        [InlineData("OtherInOut")]
        [InlineData("Commission")]
        public void NewLineInBoxesBecomesABillRowInBaseUnits(string bill)
        {
            // Every name in DetailColumns becomes a string column, so the builders can write any
            // field. rowNew is the template row and only PtypeId is set.
            var table = new DataTable();
            foreach (var name in DetailColumns.Split(' ')) { table.Columns.Add(name); }
            DataRow rowNew = table.NewRow();
            rowNew["PtypeId"] = "P1";
            var units = Units();
            // UnitsId and RateType columns are added to the unit table. Only the rate-12 row gets
            // RateType "1".
            units.Columns.Add("UnitsId");
            units.Columns.Add("RateType");
            units.Rows[1]["RateType"] = "1";
            // 24 pieces reported as 2 of the rate-12 unit. The callback batch "D0" differs from
            // the ERP batch "B1", and the assertion expects "B1".
            var detail = new ParamCallBackDetail { skuName = "S1", qty = "24", unit = "个", assQty = "2", assUnit = "箱", unitRate = "12", batchNumber = "D0" };
            var product = new RaldalinProductRelations { ERPType = "P1", IsJobNumber = 1 };
            // One ERP batch holding exactly the 24 pieces, so the whole quantity fits in a single
            // row.
            var batches = new List<GoodsBatchQuery> { new GoodsBatchQuery { JobNumber = "B1", qty = 24 } };
            var wms = new A8.V993.WMS();

            // The three builders take the same arguments, and the database is null here.
            DataTable rows = bill == "Sale" ? wms.GetNewTBType_Sale(null, units, detail, product, rowNew, batches)
                : bill == "OtherInOut" ? wms.GetNewTBType_OtherInOutBill(null, units, detail, product, rowNew, batches)
                : wms.GetNewTBType_Commission(null, units, detail, product, rowNew, batches);

            // 2 boxes × 12 gives Qty 24 and MQty 2. GoodsNumber is taken from the ERP batch, not
            // from the callback.
            Assert.Single(rows.Rows);
            Assert.Equal("24", rows.Rows[0]["Qty"]);
            Assert.Equal("2", rows.Rows[0]["MQty"]);
            Assert.Equal("B1", rows.Rows[0]["GoodsNumber"]);
        }

        /// <summary>
        /// When only the box (12 pieces) has a price, the piece price is the box price over 12.
        /// </summary>
        [Fact]
        public void PieceBasePriceComesFromTheBoxPriceOverItsRate()
        {
            // Only unit id 2, the box, has a price row, priced at 60. Base unit "1" has none.
            var prices = new DataTable();
            prices.Columns.Add("UId", typeof(int));
            foreach (var name in new[] { "Price", "DiscountPrice", "TaxPrice", "DiscountRate", "Tax" }) { prices.Columns.Add(name, typeof(decimal)); }
            prices.Rows.Add(2, 60m, 60m, 60m, 1m, 0m);
            // Base unit 1 and box unit 2 with rate 12, so 24 pieces equal 2 boxes. Prices round to
            // 4 decimals and totals to 2.
            var helper = new IxsaVanOrderTaxHelper
            {
                DitDefFomat = new Dictionary<string, object> { { "price", 4 }, { "total", 2 } },
                baseUnitId = "1", MUnitID = "2", MUnitRate = 12, qty = 24, MQty = 2
            };

            new A8.V993.WMS().PositiveIxsaVanOrderTaxHelper(helper, prices);

            // 60 / 12 = 5.
            Assert.Equal(5m, helper.Price);
        }

        /// <summary>
        /// P2 has no unit rows at all. P1 "件"/24 matches no name, and 24 is not among the rates 1,
        /// 12 and 6.
        /// </summary>
        [Theory]
        [InlineData("P2", "个", "1")]
        [InlineData("P1", "件", "24")]
        public void LineWithoutAnErpUnitIsRefused(string ptypeid, string unit, string rate)
        {
            var ex = Assert.Throws<WMSException>(() => new A8.V993.WMS().GetUnit(ptypeid, Units(), Line(unit, rate)));
            // Both cases are refused with error code -2.
            Assert.Equal(-2, ex.ErrorCode);
        }

        /// <summary>
        /// Wraps SetStockAndStype so the test can call it, passing null or empty for the arguments
        /// it does not use.
        /// </summary>
        private class BuyImport : A8.IxsaVanBuyImportUtil
        {
            public static void Set(RaldalinConfig cfg, RaldalinConfigErp erpcfg, KtypeInfo ktype) => SetStockAndStype(null, cfg, erpcfg, null, null, ktype, "");
        }

        [Fact]
        public void PurchaseWarehouseWithoutExpenseTypeKeepsTheDefault()
        {
            // The option IPurchaseStypeByEType is set to BelongStock. The warehouse K02 has an
            // empty StypeID, so there is no store type to replace S01 with.
            var cfg = new RaldalinConfig { ExtInfo = new List<RaldalinExtConfig> { new RaldalinExtConfig { KeyWord = "IPurchaseStypeByEType", KeyValue = "BelongStock" } } };
            var erpcfg = new RaldalinConfigErp { STypeId = "S01", KTypeId = "K02" };

            BuyImport.Set(cfg, erpcfg, new KtypeInfo { KtypeID = "K02", StypeID = "" });

            Assert.Equal("S01", erpcfg.STypeId);
            Assert.Equal("K02", erpcfg.KTypeId);
        }

        [Fact]
        public void SerialsShortOfTheQuantityAreFilledFromTheErpStock()
        {
            // A unique file name per run keeps test runs from sharing a database.
            string file = Path.Combine(Path.GetTempPath(), "a8-serial-" + Guid.NewGuid().ToString("N") + ".db");
            IDataBase db = DataFactory.CreateDataBase(DataFactory.GetConnStr(file, "", "", "", FactoryDBType.Sqlite), "", FactoryDBType.Sqlite);
            // Three serials SN1–SN3 of P1 in K1/S1, all with State 1.
            db.ExecSQL("create table GP_CruPTypeSerial (PtypeID text, KtypeID text, STypeId text, State int, Serial text);"
                + "insert into GP_CruPTypeSerial values ('P1', 'K1', 'S1', 1, 'SN1'), ('P1', 'K1', 'S1', 1, 'SN2'), ('P1', 'K1', 'S1', 1, 'SN3');");
            // The batch needs 3 serials but the caller passes only SN1, so two must come from the
            // table.
            var batch = new GoodsBatchQuery { ptypeId = "P1", ktypeId = "K1", qty = 3 };

            string serial = new A8.V993.WMS().GetSerial(db, 1, new List<string> { "SN1" }, batch, "S1");

            // Pooled SQLite connections can keep the file open, so they are cleared before the
            // delete.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            File.Delete(file);
            // The serials are joined with the same delimiter character before, between and after
            // them. SN1 comes first, then SN2 and SN3 from stock. The batch is not marked as
            // updated.
            Assert.Equal("яSN1яSN2яSN3я", serial);
            Assert.False(batch.productIsUpdate);
        }

        [Fact]
        public void CallbackMovingALineToTheBoxPricesItByTheBoxRate()
        {
            // The line is 12 pieces at price 2, with the M unit still the base unit (id 1, rate
            // 1).
            var line = new DataTable();
            foreach (var name in new[] { "qty", "UnitID", "UnitRate", "MUnitID", "MUnitRate", "MQty", "NQty", "Price", "comment" }) { line.Columns.Add(name); }
            line.Rows.Add("12", "1", "1", "1", "1", "12", "0", "2", "");
            var unit = new DataTable();
            foreach (var name in new[] { "UnitsId", "IsDefaultUnit", "UnitRate" }) { unit.Columns.Add(name); }
            // The target unit is id 2 with rate 12 and is not the default.
            unit.Rows.Add("2", "0", "12");
            var helper = new IxsaVanOrderTaxHelper { DitDefFomat = new Dictionary<string, object> { { "price", 4 }, { "total", 2 } } };

            // qty 12 with assQty 1 moves the line to one box. MPrice = 2 × 12 = 24, and Money = 12
            // × 2 = 24 is unchanged.
            var back = helper.GetBackTaxHelper(new ParamCallBackDetail { qty = "12", assQty = "1" }, line.Rows[0], unit.Rows[0]);

            Assert.Equal(24m, back.MPrice);
            Assert.Equal(24m, back.Money);
        }

        [Fact]
        public void DiscountedComboPartKeepsItsTaxedPriceInStepWithItsTaxedMoney()
        {
            // The part has price 10 and quantity 1. The helper has tax 13, discount 0.9 and
            // quantity 2.
            var part = new ComboPtypeInfo { Unit = 1, Price = 10m, Qty = 1m, Total = 10m };

            var combo = new IxsaVanComboOrderTaxHelper(part, new IxsaVanOrderTaxHelper { tax = 13m, disCount = 0.9m, qty = 2m });

            // TaxedMoney 18 = 10 × 2 × 0.9, and TaxedPrice 9 = 18 / 2.
            Assert.Equal(18m, combo.TaxedMoney);
            Assert.Equal(9m, combo.TaxedPrice);
        }

        /// <summary>
        /// A stock transfer line reported as 2 boxes of 12 becomes a row in boxes.
        /// </summary>
        [Fact]
        public void TransferLineInBoxesBecomesARowInBoxes()
        {
            // SetTBType_STypeMoveBill receives no format dictionary, so the formats for version
            // 993 are placed in the cache under this key.
            CacheManager.SetCache("DitDefFomat_993", new Dictionary<string, object> { { "price", 4 }, { "total", 2 } }, 60);
            var source = new DataTable();
            foreach (var name in "qty UnitID UnitRate MUnitID MUnitRate MQty NQty NUnitID Price comment IfSerial".Split(' ')) { source.Columns.Add(name); }
            // The source line is 12 pieces at price 2, with unit, M unit and rates all 1.
            source.Rows.Add("12", "1", "1", "1", "1", "12", "0", "0", "2", "", "0");
            var rows = new DataTable();
            foreach (var name in ("BillNumberId BillType PtypeId Qty Price Total Comment GoodsNumber ProduceDate ValidDate GoodsBTypeID GoodsCostPrice GoodsCostTotal HandZeroCost KTypeID KTypeID2 STypeID "
                + "UnitId NUnitId IsUnit2 NQty UnitRate NUnitMsg MUnitId MQty MPrice MUnitRate MUnitMsg ItemId IsCombined ShowOrder InCargoID OutCargoID FromBillNumberID FromBillID InputCostPrice Serial").Split(' '))
            {
                rows.Columns.Add(name);
                // Every destination column is also added to the source, so each name exists in
                // both tables.
                if (!source.Columns.Contains(name)) { source.Columns.Add(name); }
            }
            var units = Units();
            units.Columns.Add("UnitsId");
            units.Columns.Add("IsDefaultUnit");
            // Unit ids 1, 2 and 3 go to the rate 1, 12 and 6 rows. Only the first row is the
            // default unit.
            for (int i = 0; i < 3; i++) { units.Rows[i]["UnitsId"] = (i + 1).ToString(); units.Rows[i]["IsDefaultUnit"] = i == 0 ? "1" : "0"; }
            var detail = new ParamCallBackDetail { skuName = "S1", qty = "24", unit = "个", assQty = "2", assUnit = "箱", unitRate = "12" };
            // A batch with an empty JobNumber holding the full 24.
            var batches = new List<GoodsBatchQuery> { new GoodsBatchQuery { JobNumber = "", qty = 24 } };

            new A8.V993.WMS().SetTBType_STypeMoveBill(null, 993, new AddDataParam(), detail, source.Rows[0], rows, new RaldalinProductRelations { ERPType = "P1" }, units, batches);

            // The rate-12 row (UnitsId "2") becomes the M unit: 2 boxes, with Qty 24 in base
            // units.
            Assert.Equal("2", rows.Rows[0]["MUnitId"]);
            Assert.Equal("2", rows.Rows[0]["MQty"]);
            Assert.Equal("24", rows.Rows[0]["Qty"]);
        }

        /// <summary>
        /// Overrides fix the database-facing steps. No existing bill matches the WMS number, the
        /// bill number is "E1", and the sync status is captured instead of written. Adding the sale
        /// bill throws with code -2.
        /// </summary>
        private class FailingSale : A8.V993.WMS
        {
            public int Sync;
            public override string IsExitByWMSNumber(IDataBase db, string wmsBillNo, int shopId, int orderType) => "";
            public override string GetBillNumber(IDataBase db, int shopID, string billNo) => "E1";
            public override void UpdateUpOrder(IDataBase db, RaldalinUpOrderBase raldalinUpOrder, int orderType) => Sync = raldalinUpOrder.IsSync;
            public override string AddSaleBill(IDataBase db, int shopId, ParamAddCallBack param, RaldalinUpOrderBase raldalinUpOrder) => throw new WMSException(-2, "x");
        }

        /// <summary>
        /// A sale bill that fails on a shop of any type is recorded as failed, not linked as shipped.
        /// </summary>
        [Fact]
        public void FailedSaleBillIsRecordedAsFailed()
        {
            var wms = new FailingSale();
            var param = new ParamAddCallBack { WMSBillNo = "W1", storageNo = "K1", empNo = "E", userNo = "U", detail = new List<ParamCallBackDetail>() };

            // The database is null because every overridden call ignores it.
            var ex = Assert.Throws<WMSException>(() => wms.AddSale(null, 1, param));

            Assert.Equal(-2, ex.ErrorCode);
            // 9 is the IsSync value AddSale passed to UpdateUpOrder before the exception reached
            // the caller.
            Assert.Equal(9, wms.Sync);
        }

        private class MariaDb : MySqlHelper
        {
            /// <summary>
            /// The connection string is built from the MariaDB settings shared by the tests.
            /// </summary>
            public MariaDb() : base(DataFactory.GetConnStr(Settings.MyHost, Settings.MyUser, Settings.MyPassword, Settings.MyDb, FactoryDBType.MySql)) { }

            // The user ids go to SQL Server as a table parameter, which MariaDB has no type for.
            public override void AddInParam(string paramName, SqlDbType type, string dbTypeName, object value) { }
        }

        /// <summary>
        /// A receivable/payable page asked for without a store type goes to the procedure with the
        /// store type set for the shop's partner accounts.
        /// </summary>
        [Fact]
        public void PartnerAccountPageWithoutStoreTypeUsesTheConfiguredOne()
        {
            var db = new MariaDb();
            // The stub procedure returns its STypeId argument as erpBTypeId in its first result
            // set, followed by two more result sets. This lets the test see which store type the
            // adapter passed.
            db.ExecSQL(@"drop procedure if exists RALDALIN_BType_GetWLZ;
                create procedure RALDALIN_BType_GetWLZ(ShopId int, StartDate varchar(20), EndDate varchar(20), STypeId varchar(25), sortType varchar(10), isHideZero int, pageIndex int, pageSize int)
                begin select STypeId as erpBTypeId; select 1; select 0 as arTotal, 0 as apTotal, 0 as yrTotal, 0 as ypTotal, 0 as balanceTotal; end");
            // Shop 1 has the partner-account store type S02 set in its extended config.
            var cfg = new RaldalinConfig { shopID = 1, ExtInfo = new List<RaldalinExtConfig> { new RaldalinExtConfig { KeyWord = "往来单位仓库Id", KeyValue = "S02" } } };

            // The query sets no store type and an empty user id list.
            var page = new A8.V993.WLZ().GetWLZPageList(db, cfg, new BTypeWLZQueryParam { userIds = "" });

            Assert.Equal("S02", page.list[0].erpBTypeId);
        }
    }
}

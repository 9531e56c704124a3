/*
 * Covers several parts of the S3 ERP sync: the WMS callback pricing in IxsaVanS3PriceHelper, SKU
 * attribute building in Product and Product2, the V20 report's money and quantity buckets, the V65
 * WMS summary and comment marker, and V68 material issue costing. BillRow, UnitRow and Price feed
 * the pricing tests a fixed bill row and one posted unit. SaleBills and the material issue test
 * each build a throwaway SQLite file under the temp folder. They clear the connection pools before
 * deleting that file and asserting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version.S3;
using RALDALIN.Client.Business.Sync.ERP.Version.S3.PtypeSelfItems;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.LANMENEX;
using Xunit;
using V20 = RALDALIN.Client.Business.Sync.ERP.Version.S3.V20;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// The S3 WMS callbacks price a returned line with IxsaVanS3PriceHelper.GetBuyBillPrice: the ERP
    /// bill row, the unit the WMS posted and the posted quantities give the unit price, totals,
    /// discount and tax of the line sent back to the ERP.
    /// </summary>
    public class S3Tests
    {
        /// <summary>
        /// Builds one ERP bill row whose columns are all untyped, so DataTable stores every value
        /// as a string. Only the uid, which also becomes MUID, and the bill's own MQty change
        /// between tests. Base price 2.5, MPrice 30, total 30, discount 0.9, tax 17, unit rate 12
        /// and FloatQty 2 at FloatUnitRate 6 are fixed.
        /// </summary>
        private static DataRow BillRow(string uid, decimal mqty)
        {
            var t = new DataTable();
            foreach (var c in new[] { "UID", "Qty", "Price", "Total", "Discount", "Tax", "MUID", "IsBaseUnitID", "MQty", "MUnitRate", "MUnitMsg", "MPrice", "FloatQty", "FloatUnitRate" })
                t.Columns.Add(c);
            t.Rows.Add(uid, 12, 2.5m, 30, 0.9m, 17, uid, false, mqty, 12, "", 30, 2, 6);
            return t.Rows[0];
        }

        /// <summary>
        /// Builds the unit the WMS posted: its id, whether it is the base unit, and its rate to the
        /// base unit.
        /// </summary>
        private static DataRow UnitRow(string unitsId, bool isBase, decimal rate)
        {
            var t = new DataTable();
            t.Columns.Add("UnitsId"); t.Columns.Add("IsBaseUnit"); t.Columns.Add("UnitRate");
            t.Rows.Add(unitsId, isBase, rate);
            return t.Rows[0];
        }

        private static IxsaVanS3PriceHelper Price(DataRow row, DataRow unit, string qty, string assQty)
        {
            // Sets the helper's format table to 4 places for quantity and price and 2 for totals,
            // so expected figures such as 94.77 are two-place values.
            var helper = new IxsaVanS3PriceHelper { DitDefFomat = new Dictionary<string, object> { { "qty", 4 }, { "price", 4 }, { "total", 2 } } };
            // qty is the posted quantity in base units and assQty the quantity in the posted unit;
            // the tests keep qty = assQty × unit rate, as in 36 = 3 × 12.
            return helper.GetBuyBillPrice(new ParamCallBackDetail { qty = qty, assQty = assQty }, row, unit);
        }

        [Fact]
        public void AnotherUnitIsPricedByItsRateThenDiscountedAndTaxed()
        {
            // U2 is neither the bill's unit U1 nor the base unit, so the price is recomputed from
            // the base price and rate (2.5 × 12 = 30) and everything after it follows: 30 × 3 =
            // 90, then 90 × 0.9 = 81, then 81 × 1.17 = 94.77.
            var m = Price(BillRow("U1", 1), UnitRow("U2", false, 12), "36", "3");

            Assert.Equal(30m, m.MPrice);          // 2.5 x 12
            Assert.Equal(90m, m.Total);           // 30 x 3
            Assert.Equal(81m, m.DiscountTotal);   // x 0.9
            Assert.Equal(94.77m, m.TaxTotal);     // tax 17 read as 17 %
            Assert.Equal(13.77m, m.TaxMoney);
            Assert.Equal(6m, m.nQty);             // 36 / 6
        }

        [Fact]
        public void TheBaseUnitTakesTheBasePrice()
        {
            // A base unit keeps the bill's base price of 2.5, so 4 pieces total 2.5 × 4 = 10 with
            // no rate applied.
            var m = Price(BillRow("U1", 1), UnitRow("U0", true, 1), "4", "4");

            Assert.Equal(2.5m, m.MPrice);
            Assert.Equal(10m, m.Total);
        }

        [Fact]
        public void UnchangedUnitAndQuantityKeepTheBillsValues()
        {
            // The unit U1 matches MUID and the posted 3 equals the bill's MQty 3. The bill's own
            // Total of 30 is therefore kept, not MPrice 30 × 3 = 90. nQty is the bill's FloatQty
            // of 2, not 36 / 6 = 6.
            var m = Price(BillRow("U1", 3), UnitRow("U1", false, 12), "36", "3");

            Assert.Equal(30m, m.Total);
            Assert.Equal(2m, m.nQty);
        }

        [Fact]
        public void SkuAttributesFollowTheListedTypeOrderAndASingleTypeTakesTheItemsOwnId()
        {
            // Type 3 is a combined type whose ReferenceItemTypeID lists types 2 and 1, joined by
            // the character 'я'. Type 4 has no reference and stands alone.
            var types = new List<PtypeItemType>
            {
                new PtypeItemType { ItemTypeID = "1", fullname = "颜色" },
                new PtypeItemType { ItemTypeID = "2", fullname = "尺码" },
                new PtypeItemType { ItemTypeID = "3", fullname = "尺码颜色", ReferenceItemTypeID = "2я1" },
                new PtypeItemType { ItemTypeID = "4", fullname = "款式" },
            };
            // Item 30 splits in parallel: ReferenceItemID 21 pairs with the name part L, and 11
            // with Red. Item 40 has neither references nor split parts.
            var items = new List<PtypeItem>
            {
                new PtypeItem { ItemID = "30", ItemTypeID = "3", FullName = "LяRed", ReferenceItemID = "21я11", UserCode = "Lя01" },
                new PtypeItem { ItemID = "40", ItemTypeID = "4", FullName = "Slim", UserCode = "S" },
            };
            // The detail holds the item id in ErpColorIds and the item's type id in ErpSizeIds.
            var combined = new List<RaldalinProductRelationsDetail> { new RaldalinProductRelationsDetail { ErpColorIds = "30", ErpSizeIds = "3" } };
            var single = new List<RaldalinProductRelationsDetail> { new RaldalinProductRelationsDetail { ErpColorIds = "40", ErpSizeIds = "4" } };

            // Product2 and Product must give the same result; no database is passed because the
            // types and items are supplied directly.
            foreach (var attrs in new[] { new Product2().GetSkuAttrs(null, combined, types, items), new Product().GetSkuAttrs(null, combined, types, items) })
            {
                // The attributes come out in the combined type's reference order, 2 then 1, and
                // each takes the split id and name part of the combined item.
                Assert.Equal(new[] { "尺码:21/L", "颜色:11/Red" }, attrs.Select(a => a.attrName + ":" + a.vals[0].valId + "/" + a.vals[0].valName));
            }
            // A type with no references yields a single attribute carrying the item's own ItemID
            // and FullName; its UserCode is not used.
            foreach (var attrs in new[] { new Product2().GetSkuAttrs(null, single, types, items), new Product().GetSkuAttrs(null, single, types, items) })
            {
                Assert.Equal("款式:40/Slim", attrs.Single().attrName + ":" + attrs[0].vals[0].valId + "/" + attrs[0].vals[0].valName);
            }
        }

        /// <summary>
        /// Each bill becomes one header row and one line row sharing the id i. Every header is a
        /// type-11 bill dated inside March 2021, neither red nor draft. The caller gets the file
        /// path back so it can delete the database.
        /// </summary>
        private static IDataBase SaleBills(out string file, params (decimal total, decimal qty)[] bills)
        {
            file = Path.Combine(Path.GetTempPath(), "s3-report-" + Guid.NewGuid().ToString("N") + ".db");
            IDataBase db = DataFactory.CreateDataBase(DataFactory.GetConnStr(file, "", "", "", FactoryDBType.Sqlite), "", FactoryDBType.Sqlite);
            db.ExecSQL("create table Bill_SaleIndex (BillNumberId int, BillType int, redword int, draft int, BillDate text, TotalMoney numeric);"
                + "create table Bill_SaleBill (BillNumberId int, Qty numeric);");
            for (int i = 0; i < bills.Length; i++)
            {
                db.ExecSQL($"insert into Bill_SaleIndex values ({i}, 11, 0, 0, '2021-03-05', {bills[i].total}); insert into Bill_SaleBill values ({i}, {bills[i].qty});");
            }
            return db;
        }

        /// <summary>
        /// A single bill of 3 gives bounds 1 to 6. Bills of 200 and 1000 give steps of 200 up to
        /// 1200. Every case has six bounds reaching past the largest total, and a total equal to a
        /// bound is counted in that bound's bucket only.
        /// </summary>
        [Theory]
        [InlineData(new[] { 3 }, new[] { 1, 2, 3, 4, 5, 6 }, new[] { 0, 0, 1, 0, 0, 0 })]
        [InlineData(new[] { 200, 1000 }, new[] { 200, 400, 600, 800, 1000, 1200 }, new[] { 1, 0, 0, 0, 1, 0 })]
        public void BillMoneyBucketsCoverTheLargestBillAndCountEachBillOnce(int[] totals, int[] bounds, int[] counts)
        {
            var db = SaleBills(out string file, totals.Select(t => ((decimal)t, 1m)).ToArray());
            var range = new ReportGetBigDataBase { startTime = "2021-03-01", endTime = "2021-03-31" };

            var money = new V20.Report().GetBigDataBillMoneyDistribution(db, null, range);

            // Pooled SQLite connections keep the file open, so the pools are cleared before
            // File.Delete. The file is deleted ahead of the asserts, so a failing assert does not
            // leave it behind.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            File.Delete(file);
            Assert.Equal(bounds, money.moneySection);
            Assert.Equal(counts, money.billCountSection);
        }

        [Fact]
        public void BillQuantityBucketsCoverALargestQuantityUnderFive()
        {
            // Quantities of 1 and 4 still produce the six bounds 1 to 6, each bill counted once at
            // its own quantity.
            var db = SaleBills(out string file, (10m, 1m), (10m, 4m));
            var range = new ReportGetBigDataBase { startTime = "2021-03-01", endTime = "2021-03-31" };

            var qty = new V20.Report().GetBigDatabillQtyDistribution(db, null, range);

            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            File.Delete(file);
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, qty.QtySection);
            Assert.Equal(new[] { 1, 0, 0, 1, 0, 0 }, qty.billCountSection);
        }

        [Fact]
        public void TheWmsMarkerIsAddedToABillsOwnCommentAndSummary()
        {
            var wms = new RALDALIN.Client.Business.Sync.ERP.Version.S3.V65.WMS();

            // With 2, the marker is prefixed to the comment. With 1, it is prefixed to the
            // summary; in each case the other field is passed empty.
            Assert.Equal("WMS:call the buyer", wms.GetSummaryOrComment(2, "WMS:", "", "call the buyer")["Comment"]);
            Assert.Equal("WMS:spring order", wms.GetSummaryOrComment(1, "WMS:", "spring order", "")["Summary"]);
        }

        /// <summary>
        /// Makes an empty table of untyped columns from a comma-separated name list.
        /// </summary>
        private static DataTable Columns(string names)
        {
            var t = new DataTable();
            foreach (var c in names.Split(',')) t.Columns.Add(c);
            return t;
        }

        [Fact]
        public void AMaterialIssueLineConfirmedAtAnotherQuantityIsCostedAtThatQuantity()
        {
            // The product P1 has only its base unit, pc, at rate 1, so the confirmed quantity
            // needs no unit conversion.
            string file = Path.Combine(Path.GetTempPath(), "s3-lld-" + Guid.NewGuid().ToString("N") + ".db");
            IDataBase db = DataFactory.CreateDataBase(DataFactory.GetConnStr(file, "", "", "", FactoryDBType.Sqlite), "", FactoryDBType.Sqlite);
            db.ExecSQL("create table Bas_PType (PID text, UserCode text, BaseUnitId int); create table Bas_PType_Unit (UId int, FullName text);"
                + "create table Bas_PType_Unit_Assist (PID text, UId int, IsBaseUnit int, UnitRate numeric);"
                + "insert into Bas_PType values ('P1', 'A', 1); insert into Bas_PType_Unit values (1, 'pc'); insert into Bas_PType_Unit_Assist values ('P1', 1, 1, 1);");
            var head = Columns("BillCode,BillDate,BillNumberId,BillType,Comment,DFullName,DID,Draft,EFullName,EID,Explain,IfGetLastMatr,KFullName,KOutID,Maker,MakerName,Reviser,ReviserName,SFullName,SID,TotalMoney,TotalQty,WFullName,WInId,OtherInOutType");
            head.Rows.Add();
            // The single line, id 7, is issued 10 pieces at a cost of 2.5, total 25.
            var detail = Columns("AddFloatQty,AddQty,BillNumberId,BillType,CargoFullname,CargoId,CostingMethod,CostPrice,CostTotal,FloatQty,FloatUID,FloatUnit,FloatUnitMsg,FloatUnitRate,FullName,ID,IfSerial,IfUseGoodsNum,InputCostPrice,IsBaseUnitID,IsInputCostPrice,IsService,ItemID,ItemName,ItemTypeid,KFullName,KID,MaterialSource,MFullName,MQty,MUID,MUnit,MunitCode,MUnitMsg,MUnitRate,MUserCode,PID,ProcedureFullname,ProcedureID,ProcedureUsercode,Qty,RelativeProductRowID,Remarks,Remarks1,Remarks2,SelfMadeType,Serial,SerialLength,SID,TaskBillID,TaskBillNumberID,TaskBillType,TaskFloatQty,TaskQty,UID,Unit,UserCode,WFullName,WID");
            var line = detail.Rows.Add();
            line["ID"] = "7"; line["PID"] = "P1"; line["Unit"] = "pc"; line["Qty"] = "10"; line["CostPrice"] = "2.5"; line["CostTotal"] = "25";
            var ds = new DataSet();
            // The dataset holds the header, the lines and an empty third table, in that order.
            ds.Tables.Add(head); ds.Tables.Add(detail); ds.Tables.Add(new DataTable());
            // An empty ExtInfo list gives the bill no extension settings.
            var param = new ParamCallBack { RaldalinConfig = new RaldalinConfig { ExtInfo = new List<RaldalinExtConfig>() } };
            param.detail = new List<ParamCallBackDetail> { new ParamCallBackDetail { erpdetailId = "7", qty = "4", assQty = "4", assUnit = "pc" } };

            var bill = new RALDALIN.Client.Business.Sync.ERP.Version.S3.V68.WMS().AddMadeMaterialBill(db, 1, ds, param);

            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            File.Delete(file);
            Assert.Equal(10m, bill.Details.Single().CostTotal);
        }
    }
}

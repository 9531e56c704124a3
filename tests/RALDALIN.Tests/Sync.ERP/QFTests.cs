/*
 * Checks QF's matching of an order line's unit, the prices a callback line takes from a bill row,
 * one bill-type mapping, and the reading of a bill's custom fields. The unit and price checks
 * build all their inputs in memory. Only the custom-field test needs a database, which it creates
 * as a temporary SQLite file and deletes in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using Xunit;
using QF = RALDALIN.Client.Business.Sync.ERP.Version.QF;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// QF matches an order line's unit to one of the product's three units: name and rate first, then
    /// name only, then rate only; with no match the base unit stands.
    /// </summary>
    public class QFTests
    {
        /// <summary>
        /// The product's units are 个 as base, 箱 at rate 12 (id 2) and 盒 at rate 24 (id 3). 箱/12
        /// matches on name and rate, 盒/6 matches on name only and takes the product's rate 24, 包/12
        /// matches on rate only and gets 箱, and 包/5 matches nothing and stays at base id 1 with
        /// rate 1.
        /// </summary>
        [Theory]
        [InlineData("箱", "12", "2", 12)]
        [InlineData("盒", "6", "3", 24)]
        [InlineData("包", "12", "2", 12)]
        [InlineData("包", "5", "1", 1)]
        public void OrderUnitPicksTheProductsUnitAndRate(string unit, string rate, string unitId, decimal expectedRate)
        {
            var ptype = new QF.Common.QFPtypeInfo { Unit1 = "个", Unit2 = "箱", UnitRate1 = 12, Unit3 = "盒", UnitRate2 = 24 };
            var item = new OrderDetailResult { maxUnit = unit, maxUnitRate = rate, qty = "1", maxQty = "1" };

            var result = new QF.QFOrderTaxHelper().GetPtypeUnit(ptype, "p1", item);

            Assert.Equal(unitId, result.unitId);
            Assert.Equal(expectedRate, result.Rate);
        }

        [Fact]
        public void CallbackLineTakesItsDiscountedPricesFromTheBillLine()
        {
            // The unit row gives the line unit id 2 at rate 12, and both bill rows below use it.
            var unit = new DataTable();
            unit.Columns.Add("UnitId");
            unit.Columns.Add("UnitRate");
            var unitRow = unit.Rows.Add("2", "12");
            var callback = new ParamCallBackDetail { assQty = "2" };

            // A sale line has SalePrice but neither Price nor DiscountPrice.
            var sale = new DataTable();
            // The sale row carries SalePrice 2.5, and the expected disPrice equals that column's
            // value.
            foreach (var c in new[] { "Qty", "AssQty", "SalePrice", "Total", "AssSalePrice", "RetailPrice", "Unit" }) sale.Columns.Add(c);
            var saleHelper = QF.QFOrderTaxHelper.GetBackTaxHelper(callback, sale.Rows.Add("24", "2", "2.5", "60", "30", "3", "2"), unitRow);
            Assert.Equal(2.5M, saleHelper.disPrice);

            // DiscountPrice is per base unit; the line's unit of 12 costs twelve times that.
            var buy = new DataTable();
            foreach (var c in new[] { "Qty", "AssQty", "Price", "Total", "DiscountPrice", "AssPrice", "RetailPrice", "Unit" }) buy.Columns.Add(c);
            // DiscountPrice 2.25 per base unit times the unit rate 12 gives the expected MdisPrice
            // of 27.
            var buyHelper = QF.QFOrderTaxHelper.GetBackTaxHelper(callback, buy.Rows.Add("24", "2", "2.5", "60", "2.25", "30", "3", "2"), unitRow);
            Assert.Equal(27M, buyHelper.MdisPrice);
        }

        [Fact]
        public void ExchangeChangeTypeMapsToItsFirstBillCode()
        {
            // Codes 17 and 21 both map to this type.
            Assert.Equal("17", QF.QFHelper.GetErpVchType(EnumUpOrderType.出库换货变更单));
        }

        [Fact]
        public void BillCustomFieldsComeEachUnderItsOwnName()
        {
            // A new Guid in the file name keeps repeated or parallel runs from sharing a database
            // file.
            string file = Path.Combine(Path.GetTempPath(), "qf-" + Guid.NewGuid().ToString("N") + ".db");
            IDataBase db = DataFactory.CreateDataBase(DataFactory.GetConnStr(file, "", "", "", FactoryDBType.Sqlite), "", FactoryDBType.Sqlite);
            try
            {
                // C0 to c9 hold the letters a to j. The expected values show that Xw_Vsf4 reads
                // C3, so field n comes from column n-1, up to Xw_Vsf10 from c9. SQLite matches
                // column names regardless of case, so the lower-case c4 to c9 still match.
                db.ExecSQL("create table BillCustomFields (IDFlag int, BillID int, C0 text, C1 text, C2 text, C3 text, c4 text, c5 text, c6 text, c7 text, c8 text, c9 text);"
                    + "insert into BillCustomFields values (11, 5, 'a', 'b', 'c', 'd', 'e', 'f', 'g', 'h', 'i', 'j');");

                // The lists "5" and "11" match the BillID and IDFlag of the single inserted row.
                var row = new QF.QFIII92.Order().GetErpOrderCustomFields(db, new List<string> { "5" }, new List<string> { "11" }).Rows[0];

                Assert.Equal("d", row["Xw_Vsf4"]);
                Assert.Equal("e", row["Xw_Vsf5"]);
                Assert.Equal("j", row["Xw_Vsf10"]);
            }
            finally
            {
                // Pooled SQLite connections keep the file open, so the pools are cleared before
                // the file is deleted.
                System.Data.SQLite.SQLiteConnection.ClearAllPools();
                File.Delete(file);
            }
        }
    }
}

/*
 * Tests for the ZYJS version's order-line tax helper and its product query. The tax tests build
 * three inputs in memory and hand them to the helper's constructor: a product-type table that
 * gives p1 a 13 rate, a one-row unit table, and a config holding the order tax type and any
 * extension switches. The constructor alone fills the money properties that the tests read. The
 * product test builds a fresh PostgreSQL schema with deleted and live products, then checks which
 * relation the query lists.
 */
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Tests.Infrastructure.DataBase;
using Xunit;
using ZYJS = RALDALIN.Client.Business.Sync.ERP.Version.ZYJS;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// ZYJS's order line tax at a product rate of 13%: none leaves the amount, positive adds the tax,
    /// counter takes the tax out of the taxed amount and, with the actual-amount switch on, keeps the discounted price as the taxed price.
    /// </summary>
    public class ZYJSTests
    {
        /// <summary>
        /// Each case is traced at rate 13. Type 0 keeps 113 with no tax. Type 1 adds 13 to 100,
        /// giving 113. Type 2 takes 113 / 1.13 = 100 and leaves 13 as tax.
        /// </summary>
        [Theory]
        [InlineData(0, "113", 113, 0, 113)]
        [InlineData(1, "100", 100, 13, 113)]
        [InlineData(2, "113", 100, 13, 113)]
        public void OrderLineTaxFollowsTheShopsTaxType(int taxType, string amount, decimal net, decimal tax, decimal taxed)
        {
            // Columns added by name alone hold strings, so the rate goes in as the text "13".
            var ptype = new DataTable();
            ptype.Columns.Add("ptypeid");
            ptype.Columns.Add("TaxRate");
            ptype.Rows.Add("p1", "13");
            var units = new DataTable();
            // The helper is given a unit table with these column names and one row of text values.
            foreach (var c in new[] { "unittype", "unitName", "unit_id", "retailprice", "barCode" }) units.Columns.Add(c);
            units.Rows.Add("1", "个", "1", "0", "");
            // An empty ExtInfo leaves every switch off, so only OrderTaxType decides the tax.
            var cfg = new RaldalinConfig { OrderTaxType = taxType, ExtInfo = new List<RaldalinExtConfig>() };
            // With qty 1, price and total are the same amount, so each case has one number to
            // trace.
            var item = new OrderDetailResult { qty = "1", price = amount, total = amount, productType = "0" };

            var line = new ZYJS.ZYSJOrderTaxHelper(ptype, item, cfg, units);

            Assert.Equal(net, line.disMoney);
            Assert.Equal(tax, line.TaxMoney);
            Assert.Equal(taxed, line.TaxedMoney);
        }

        [Fact]
        public void CounterTaxKeepsTheDiscountedPriceAsTaxedPrice()
        {
            var ptype = new DataTable();
            ptype.Columns.Add("ptypeid");
            ptype.Columns.Add("TaxRate");
            ptype.Rows.Add("p1", "13");
            var units = new DataTable();
            foreach (var c in new[] { "unittype", "unitName", "unit_id", "retailprice", "barCode" }) units.Columns.Add(c);
            units.Rows.Add("1", "个", "1", "0", "");
            // This switch makes the discounted amount the taxed price: 113 less the coupon of 13
            // gives 100, which becomes the expected TaxedPrice in place of 113.
            var actualAmount = new RaldalinExtConfig { KeyWord = EnumIdentification.IS_USE_ACTUAL_AMOUNT.ToString(), KeyValue = "true" };
            var cfg = new RaldalinConfig { OrderTaxType = 2, ExtInfo = new List<RaldalinExtConfig> { actualAmount } };
            var item = new OrderDetailResult { qty = "1", price = "113", total = "113", couponFaceValue = "13", productType = "0" };

            var line = new ZYJS.ZYSJOrderTaxHelper(ptype, item, cfg, units);

            Assert.Equal(100m, line.TaxedPrice);
            Assert.Equal(100m, line.TaxedMoney);
        }

        /// <summary>A relation whose product has been deleted is listed under reason 3.</summary>
        [Fact]
        public void RelationOfADeletedProductIsListedAsDeleted()
        {
            // The schema is dropped and rebuilt on every run, so rows left by an earlier run can't
            // change the count.
            const string schema = "b82_zyjs_deleted";
            // Adding Search Path to the connection string makes the query's unqualified table
            // names resolve in this schema.
            IDataBase db = DataFactory.CreateDataBaseByShopId(DataFactory.GetConnStr(Settings.PgHost, Settings.PgUser, Settings.PgPassword, Settings.PgDb, FactoryDBType.PostgreSQL)
                + "Search Path=" + schema + ";", "", FactoryDBType.PostgreSQL, 0);
            // Product 1 is live and product 2 has deleted=1. Both relations belong to shop 7, so
            // only the deleted flag tells them apart.
            db.ExecSQL("drop schema if exists " + schema + " cascade; create schema " + schema + ";"
                + "create table " + schema + ".Products (product_id int, deleted int, child_count int);"
                + "create table " + schema + ".RaldalinProductRelations (ErpProductID int, ErpProductNo varchar(20), ErpProductName varchar(20), shopID int);"
                + "create table " + schema + ".RaldalinProductFail (ErpProductID int, shopID int, state int, message varchar(20));"
                + "insert into " + schema + ".Products values (1, 0, 0), (2, 1, 0);"
                + "insert into " + schema + ".RaldalinProductRelations values (1, 'A1', 'kept', 7), (2, 'A2', 'deleted', 7);");

            int rowCount;
            // "3" is the reason code for deleted products, and 7 is the shop both relations belong
            // to.
            var list = new ZYJS.T7V906.Product().GetProductCanNot(db, new RaldalinConfig(), "", "", "3", 7, 1, 20, out rowCount);

            // Assert.Single fails on zero or on two rows, so the live product's relation must be
            // left out.
            Assert.Equal("A2", Assert.Single(list).ErpProductNo);
        }
    }
}

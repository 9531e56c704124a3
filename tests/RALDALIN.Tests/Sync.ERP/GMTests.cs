using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Version.GM;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Tests.Infrastructure.DataBase;
using Xunit;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// A GM order line's amounts: the shop's OrderTaxType decides whether the product's tax is put
    /// on top of the paid amount (1), taken out of it (2), or left off (any other).
    /// </summary>
    public class GMTests
    {
        /// <summary>
        /// Worked cases at 13% tax: type 1 with 100 paid gives 113 taxed and 13 tax; type 2 with
        /// 113 paid takes 13 out, leaving 100; type 0 leaves 100 untaxed.
        /// </summary>
        [Theory]
        [InlineData(1, "100", 113, 13, 100)]
        [InlineData(2, "113", 113, 13, 100)]
        [InlineData(0, "100", 100, 0, 100)]
        public void OrderLineTaxFollowsTheShopsTaxType(int orderTaxType, string paid, decimal taxedMoney, decimal taxMoney, decimal disMoney)
        {
            // ExtInfo holds a single entry keyed "none", so the IsERPPriceValid flag used in the
            // next test is absent here.
            var cfg = new RaldalinConfig
            {
                OrderTaxType = orderTaxType,
                ExtInfo = new List<RaldalinExtConfig> { new RaldalinExtConfig { KeyWord = "none", KeyValue = "" } }
            };
            // With qty 1, price and total are the same paid amount.
            var item = new OrderDetailResult { qty = "1", price = paid, total = paid };

            var line = new GMOrderTaxHelper(item, new PtypeInfo { tax = 13m }, cfg, new RaldalinProductRelations());

            Assert.Equal(taxedMoney, line.TaxedMoney);
            Assert.Equal(taxMoney, line.TaxMoney);
            Assert.Equal(disMoney, line.disMoney);
        }

        [Fact]
        public void RetailPricedLineWithoutUnitMatchKeepsItsBigUnitPrices()
        {
            // Same tax type 1 as above, but with IsERPPriceValid switched on.
            var cfg = new RaldalinConfig
            {
                OrderTaxType = 1,
                ExtInfo = new List<RaldalinExtConfig> { new RaldalinExtConfig { KeyWord = EnumIdentification.IsERPPriceValid.ToString(), KeyValue = "true" } }
            };
            // 2 at 10 for 20.
            var item = new OrderDetailResult { qty = "2", price = "10", total = "20" };

            // Empty product relations give the line no unit to match.
            var line = new GMOrderTaxHelper(item, new PtypeInfo { tax = 13m }, cfg, new RaldalinProductRelations());

            Assert.Equal(10m, line.MPrice);
            // 10 plus 13% tax is 11.3.
            Assert.Equal(11.3m, line.MTaxedPrice);
        }

        /// <summary>
        /// A free field whose formula is the retail price shows it for the line's unit: unit 3 is
        /// the product's second big unit, so the base price is scaled by UnitRate2.
        /// </summary>
        [Fact]
        public void FreeFieldRetailPriceOfAThirdUnitLineUsesTheSecondBigUnitsRate()
        {
            // A schema of its own is dropped and rebuilt at the start of each run, so earlier
            // leftovers don't matter.
            const string schema = "b31_gm_freedom";
            // Appending Search Path lets unqualified names in the helper's SQL resolve into this
            // schema.
            IDataBase db = DataFactory.CreateDataBaseByShopId(DataFactory.GetConnStr(Settings.PgHost, Settings.PgUser, Settings.PgPassword, Settings.PgDb, FactoryDBType.PostgreSQL)
                + "Search Path=" + schema + ";", "", FactoryDBType.PostgreSQL, 0);
            // The function reports RetailPrice as a visible column, BillFormula maps FreeDom01 of
            // VchType 11 to RetailPrice, and ptype gives P1 a preprice4 of 10.
            db.ExecSQL("drop schema if exists " + schema + " cascade; create schema " + schema + ";"
                + "create function " + schema + ".P_IXVERIX_LoadBillColumnName(\"VchType\" int, \"nDataArea\" int) returns table (ColumnName varchar, Visible int) as $$ select 'RetailPrice'::varchar, 1 $$ language sql;"
                + "create table " + schema + ".BillFormula (VchType int, DataArea int, ColumnName varchar(20), Formula varchar(50), Calc int);"
                + "create table " + schema + ".BillFormulaDetail (VchType int, DataArea int, ColumnName varchar(20), FormulaColumnName varchar(20));"
                + "create table " + schema + ".ptype (Rec varchar(20), preprice4 numeric);"
                + "insert into " + schema + ".BillFormula values (11, 0, 'FreeDom01', 'RetailPrice', 1);"
                + "insert into " + schema + ".BillFormulaDetail values (11, 0, 'FreeDom01', 'RetailPrice');"
                + "insert into " + schema + ".ptype values ('P1', 10);");
            // Unit 3 scales by UnitRate2: 10 × 48 = 480; UnitRate1 would have given 120.
            var product = new RaldalinProductRelations { ErpProductID = "P1", UnitRate1 = 12m, UnitRate2 = 48m };

            // VchType 11 matches the BillFormula rows inserted above.
            var free = new GMOrderFreeDomHelper(db, new RaldalinConfig(), new RaldalinConfigErp(), 11, product, new GMOrderTaxHelper { unitId = 3 }, new OrderDetailResult());

            Assert.Equal("480", free.FreeDom01);
        }

        /// <summary>
        /// The subclass exists only to reach the protected GetXmlbakProduceOrder.
        /// </summary>
        private class Wms : RALDALIN.Client.Business.Sync.ERP.Version.GM.Base.WMS
        {
            public string ProduceLines(System.Data.DataTable lines) => GetXmlbakProduceOrder(lines);
        }

        /// <summary>A production task's lines are numbered within their usage type, each type from 1.</summary>
        [Fact]
        public void ProduceTaskLinesAreNumberedWithinTheirUsageType()
        {
            var lines = new System.Data.DataTable();
            // All columns default to string; only UsedType gets a value in each row.
            foreach (var c in new[] { "UsedType", "Date", "Period", "BTypeID", "ETypeID", "KTypeID", "PTypeID", "MTypeID", "BlockNo", "ProduceDate", "Vchcode", "Vchtype",
                "Dlyorder", "Unit", "Qty", "Price", "Discount", "DiscountPrice", "DiscountTotal", "Tax", "TaxPrice", "TaxTotal", "Tax_Total", "Comment", "FreeDomDateDif", "ToQty" })
                lines.Columns.Add(c);
            // Usage types 0, 1, 1 should number as 1, then 1 and 2.
            foreach (var usedType in new[] { "0", "1", "1" }) lines.Rows.Add(usedType);

            var doc = new System.Xml.XmlDocument();
            doc.LoadXml(new Wms().ProduceLines(lines));

            var rowNos = new List<string>();
            // Each child element of the root is one line record carrying its RowNo attribute.
            foreach (System.Xml.XmlElement record in doc.DocumentElement.ChildNodes) rowNos.Add(record.GetAttribute("RowNo"));
            Assert.Equal(new[] { "1", "1", "2" }, rowNos);
        }
    }
}

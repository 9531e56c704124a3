/*
 * Tests the CM adapter helpers that price order and purchase lines, plus the step that builds
 * sales bill lines from a sales order. Each pricing test constructs CMOrderTaxHelper or
 * CMBuyPriceHelper from one line and reads back the computed money fields. The order helper's
 * results depend on the shop config: OrderTaxType and the discount options in ExtInfo. The last
 * test runs the order query and line builder together against a temporary SQLite file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALDALIN.Client.Business.Sync.ERP.Version.CM;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using Xunit;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// The CM adapters price an order line through CMOrderTaxHelper: with OrderTaxType 1 the tax is
    /// added on top of the line total, with 2 the total is taken as tax-included and split back, and
    /// with any other type the line carries no tax.
    /// </summary>
    public class CMTests
    {
        /// <summary>
        /// All cases use 2 × 50 = 100 at 13% tax. Type 1: 100 + 13 = 113. Type 2: 100 / 1.13 =
        /// 88.495…, which rounds to 88.50 with 11.50 tax. Type 0: 100 with no tax.
        /// </summary>
        [Theory]
        [InlineData(1, 100.00, 13.00, 113.00)]
        [InlineData(2, 88.50, 11.50, 100.00)]
        [InlineData(0, 100.00, 0.00, 100.00)]
        public void OrderLineTaxFollowsTheShopsTaxType(int orderTaxType, decimal untaxed, decimal taxMoney, decimal taxed)
        {
            var cfg = new RaldalinConfig
            {
                OrderTaxType = orderTaxType,
                ExtInfo = new List<RaldalinExtConfig> { new RaldalinExtConfig { KeyWord = "none", KeyValue = "" } }
            };
            var item = new OrderDetailResult { qty = "2", price = "50", total = "100" };

            var line = new CMOrderTaxHelper(item, new PtypeInfo { tax = 13 }, cfg, new RaldalinProductRelations());

            Assert.Equal(untaxed, line.disMoney);
            Assert.Equal(taxMoney, line.TaxMoney);
            Assert.Equal(taxed, line.TaxedMoney);
        }

        /// <summary>
        /// Turns on the discount calculation option. When discountMode is not null, it also adds
        /// the discount-price mode option; a null mode leaves that option unset.
        /// </summary>
        private static RaldalinConfig DiscountConfig(int orderTaxType, string discountMode)
        {
            var ext = new List<RaldalinExtConfig> { new RaldalinExtConfig { KeyWord = EnumIdentification.是否启用商品优惠计算.ToString(), KeyValue = "true" } };
            if (discountMode != null)
            {
                ext.Add(new RaldalinExtConfig { KeyWord = EnumIdentification.商品优惠价计算方式.ToString(), KeyValue = discountMode });
            }
            return new RaldalinConfig { OrderTaxType = orderTaxType, ExtInfo = ext };
        }

        [Fact]
        public void DiscountedLineWithoutUnitMatchingKeepsItsBigUnitPrices()
        {
            // A 2 × 50 = 100 line with no coupon, under tax type 1.
            var item = new OrderDetailResult { qty = "2", price = "50", total = "100" };

            var line = new CMOrderTaxHelper(item, new PtypeInfo { tax = 13 }, DiscountConfig(1, null), new RaldalinProductRelations());

            // MPrice stays 50, and MTaxedPrice = 50 × 1.13 = 56.5.
            Assert.Equal(50m, line.MPrice);
            Assert.Equal(56.5m, line.MTaxedPrice);
        }

        [Fact]
        public void TaxIncludedLinePaidWhollyByCouponsImports()
        {
            // A coupon face value of 50 against a total of 100, under tax type 2 with mode
            // "Normal".
            var item = new OrderDetailResult { qty = "2", price = "50", total = "100", couponFaceValue = "50" };

            var line = new CMOrderTaxHelper(item, new PtypeInfo { tax = 13 }, DiscountConfig(2, "Normal"), new RaldalinProductRelations());

            // Money keeps the line total of 100, while disMoney is 0.
            Assert.Equal(100m, line.Money);
            Assert.Equal(0m, line.disMoney);
        }

        [Fact]
        public void PurchaseLineWithoutDiscountKeepsItsTotals()
        {
            // 2 × 50 = 100 with tax 13 and no discount.
            var item = new buyItemResult { qty = "2", price = "50", total = "100", tax = "13" };

            var line = new CMBuyPriceHelper(item);

            // DiscountTotal keeps 100, TaxTotal is 13, and Tax_total is 113.
            Assert.Equal(100m, line.DiscountTotal);
            Assert.Equal(113m, line.Tax_total);
            Assert.Equal(13m, line.TaxTotal);
        }

        private class Wms : RALDALIN.Client.Business.Sync.ERP.Version.CM.Base.WMS
        {
            /// <summary>
            /// Feeds the second table (index 1) returned by GetSaleOrderInfo into
            /// GetXmlbakSaleOrder.
            /// </summary>
            public string SaleLines(IDataBase db, string number) => GetXmlbakSaleOrder(GetSaleOrderInfo(db, number).Tables[1]);
        }

        /// <summary>A sales order callback builds the sales bill's lines from the order's detail rows.</summary>
        [Fact]
        public void SalesOrderLinesBecomeSalesBillLines()
        {
            string file = Path.Combine(Path.GetTempPath(), "cm-sale-" + Guid.NewGuid().ToString("N") + ".db");
            IDataBase db = DataFactory.CreateDataBase(DataFactory.GetConnStr(file, "", "", "", FactoryDBType.Sqlite), "", FactoryDBType.Sqlite);
            // Minimal tables hold one order, XS-1 with Vchcode 1, and one detail line: 2 of P1 at
            // 5, BomType 0.
            db.ExecSQL("create table DlyNdxOrder (Vchcode int, Number text, KTypeID text, btypeid text, etypeid text, ProjectID text);"
                + "create table Stock (typeId text, UserCode text, FullName text); create table Btype (typeId text, UserCode text, FullName text);"
                + "create table Employee (typeId text, UserCode text, FullName text); create table Department (typeid text, UserCode text, FullName text);"
                + "create table ptype (typeId text, UserCode text, FullName text, unit1 text, unit2 text, UnitRate1 text, unit3 text, Unitrate2 text, bBlockNo text);"
                + "create table T_Jxc_PtypeUnit (nUnit int, PtypeId text, UnitName text, UnitRate text);"
                + "create table BakDlyOrder (RowNo, Vchcode, Vchtype, Date, Period, BTypeID, ETypeID, KTypeID, PTypeID, ProjectID, MTypeID, BlockNo, ProDate, ProduceDate, SourceVchcode, SourceVchtype, "
                + "SourceDlyorder, Unit, Qty, Price, Total, Discount, DiscountPrice, DiscountTotal, Tax, TaxPrice, TaxTotal, Tax_Total, Comment, UsedType, QtyOther, Dlyorder, FreeDomDateDif, BomType, BtypeOtherCode, detailsign);"
                + "insert into DlyNdxOrder values (1, 'XS-1', 'K1', 'B1', 'E1', '');  insert into ptype (typeId, UserCode) values ('P1', 'SKU1');"
                + "insert into BakDlyOrder (Vchcode, PTypeID, KTypeID, Unit, Qty, Price, Total, BomType) values (1, 'P1', 'K1', 1, 2, 5, 10, 0);");

            string lines = new Wms().SaleLines(db, "XS-1");

            // Pooled SQLite connections are cleared so the temporary file can be deleted.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            File.Delete(file);
            // The builder's output carries the line's fields as name="value" text.
            Assert.Contains("PTypeID=\"P1\"", lines);
            Assert.Contains("BomType=\"0\"", lines);
        }
    }
}

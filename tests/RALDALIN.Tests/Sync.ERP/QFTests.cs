using System.Data;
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
            var unit = new DataTable();
            unit.Columns.Add("UnitId");
            unit.Columns.Add("UnitRate");
            var unitRow = unit.Rows.Add("2", "12");
            var callback = new ParamCallBackDetail { assQty = "2" };

            // A sale line has SalePrice but neither Price nor DiscountPrice.
            var sale = new DataTable();
            foreach (var c in new[] { "Qty", "AssQty", "SalePrice", "Total", "AssSalePrice", "RetailPrice", "Unit" }) sale.Columns.Add(c);
            var saleHelper = QF.QFOrderTaxHelper.GetBackTaxHelper(callback, sale.Rows.Add("24", "2", "2.5", "60", "30", "3", "2"), unitRow);
            Assert.Equal(2.5M, saleHelper.disPrice);

            // DiscountPrice is per base unit; the line's unit of 12 costs twelve times that.
            var buy = new DataTable();
            foreach (var c in new[] { "Qty", "AssQty", "Price", "Total", "DiscountPrice", "AssPrice", "RetailPrice", "Unit" }) buy.Columns.Add(c);
            var buyHelper = QF.QFOrderTaxHelper.GetBackTaxHelper(callback, buy.Rows.Add("24", "2", "2.5", "60", "2.25", "30", "3", "2"), unitRow);
            Assert.Equal(27M, buyHelper.MdisPrice);
        }

        [Fact]
        public void ExchangeChangeTypeMapsToItsFirstBillCode()
        {
            // Codes 17 and 21 both map to this type.
            Assert.Equal("17", QF.QFHelper.GetErpVchType(EnumUpOrderType.出库换货变更单));
        }
    }
}

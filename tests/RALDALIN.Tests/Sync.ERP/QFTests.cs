using RALDALIN.Client.Model.APIResult;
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
    }
}

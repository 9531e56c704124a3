using Xunit;
using QSZG = RALDALIN.Client.Business.Sync.ERP.Version.QSZG;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// QSZG's extracted bills take their upload order type from QSZGOrderIndexHelper: a known ERP
    /// bill code maps to its type number, an unknown one keeps its code and is named "其他单据".
    /// </summary>
    public class QSZGTests
    {
        [Theory]
        [InlineData("107", "30050237")]
        [InlineData("112", "45")]
        [InlineData("1655", "30050486")]
        [InlineData("77", "77")]
        public void BillCodeMapsToTheUploadOrderType(string erpCode, string expected)
        {
            Assert.Equal(expected, QSZG.QSZGOrderIndexHelper.UpOrderCode(erpCode));
        }

        [Fact]
        public void UnknownBillCodeIsNamedOther()
        {
            Assert.Equal("其他单据", QSZG.QSZGOrderIndexHelper.UpOrderName("77"));
        }
    }
}

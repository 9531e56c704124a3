using Xunit;
using D9 = RALDALIN.Client.Business.Sync.ERP.Version.D9;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// D9's extracted bills carry the upload order type that D9OrderIndexHelper maps from the
    /// ERP's document code; transfers in (301) and out (309) share one type, and an unknown code
    /// passes through as it is.
    /// </summary>
    public class D9Tests
    {
        [Theory]
        [InlineData("101", "30050291")]
        [InlineData("201", "11")]
        [InlineData("202", "30050293")]
        [InlineData("301", "30050294")]
        [InlineData("309", "30050294")]
        [InlineData("999", "999")]
        public void DocumentCodeMapsToTheUploadOrderType(string erpCode, string expected)
        {
            Assert.Equal(expected, D9.D9OrderIndexHelper.UpOrderCode(erpCode));
        }

        [Fact]
        public void UnknownDocumentCodeIsItsOwnName()
        {
            Assert.Equal("999", D9.D9OrderIndexHelper.UpOrderName("999"));
        }
    }
}

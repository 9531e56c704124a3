using System.Reflection;
using Xunit;
using YY = RALDALIN.Client.Business.Sync.ERP.Version.YY;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// YY maps an extracted bill's ERP type code to the upload type and its lines' used type:
    /// purchases, purchase returns and scrap are 2, sales and returns 1, and a red (reversing) bill
    /// swaps the two.
    /// </summary>
    public class YYTests
    {
        [Theory]
        [InlineData("0", "F", 2, "30050303")]
        [InlineData("3", "F", 1, "30050302")]
        [InlineData("3", "T", 2, "30050302")]
        [InlineData("4", "T", 1, "30050598")]
        [InlineData("14", "F", 1, "30050599")]
        public void ErpTypeCodeGivesUploadTypeAndUsedType(string erpType, string redWord, int usedType, string typeCode)
        {
            var args = new object[] { erpType, redWord, 0, null, null };
            typeof(YY.T1.ExtractOrder).GetMethod("ChangeOrderType", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new YY.T1.ExtractOrder(), args);

            Assert.Equal(usedType, args[2]);
            Assert.Equal(typeCode, args[4]);
        }
    }
}

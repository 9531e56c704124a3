using RALDALIN.Client.Business.Sync.ERP.Version.FZ;
using RALDALIN.Client.Model.Enum;
using Xunit;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// The FZ upload handlers turn the ERP's bill codes into the upload types the shop sees, and
    /// pass a code they don't know through unchanged.
    /// </summary>
    public class FZTests
    {
        [Theory]
        [InlineData("7", EnumUpOrderType.Order)]
        [InlineData("45", EnumUpOrderType.TransferContainerAndNoMove)]
        [InlineData("9", EnumUpOrderType.OtherPostBill)]
        public void KnownErpBillCodeMapsToItsUploadTypeAndBack(string erpCode, EnumUpOrderType upType)
        {
            Assert.Equal(((int)upType).ToString(), OrderFZHelper.UpOrderCode(erpCode));
            Assert.Equal(erpCode, OrderFZHelper.GetErpVchType(upType));
        }

        [Fact]
        public void UnknownErpBillCodeIsKept()
        {
            Assert.Equal("999", OrderFZHelper.UpOrderCode("999"));
            Assert.Equal("999", OrderFZHelper.UpOrderName("999"));
            Assert.Equal("", OrderFZHelper.GetErpVchType(EnumUpOrderType.CGDD));
        }
    }
}

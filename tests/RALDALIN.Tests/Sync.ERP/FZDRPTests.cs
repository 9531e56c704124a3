using RALDALIN.Client.Business.Sync.ERP.Version.FZDERP;
using RALDALIN.Client.Model.Enum;
using Xunit;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// The FZDRP upload handlers send the ERP's bill codes (PF101, JH001, ...) as upload types and
    /// look the ERP code up again from the type when a bill comes back.
    /// </summary>
    public class FZDRPTests
    {
        [Theory]
        [InlineData("PF101", EnumUpOrderType.Act_Sell_Bill)]
        [InlineData("JH001", EnumUpOrderType.Act_PurchaseIn_Bill)]
        [InlineData("YC301", EnumUpOrderType.Act_Transfer_Out_Bill)]
        public void BillCodeTravelsAsItsUploadType(string erpCode, EnumUpOrderType upType)
        {
            Assert.Equal(((int)upType).ToString(), OrderFZDRPHelper.UploadBillCode(erpCode));
            Assert.Equal(erpCode, OrderFZDRPHelper.GetErpVchType(upType));
        }

        [Fact]
        public void UnknownBillCodeIsSentAsItIs()
        {
            Assert.Equal("XX999", OrderFZDRPHelper.UpOrderCode("XX999"));
            Assert.Equal("", OrderFZDRPHelper.GetErpVchType(EnumUpOrderType.CGDD));
        }
    }
}

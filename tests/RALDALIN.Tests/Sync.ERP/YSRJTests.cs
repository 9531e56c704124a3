using System.Collections.Generic;
using System.Reflection;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using Xunit;
using YSRJ = RALDALIN.Client.Business.Sync.ERP.Version.YSRJ;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// YSRJ reads an extracted bill's type from its number's prefix (XT/XF sale in/out, CD/CT
    /// purchase in/return), turned to inbound or outbound by an "RK"/"CK" id; an unknown prefix
    /// is a gift issue when its lines are gifts (used type 1), else another issue.
    /// </summary>
    public class YSRJTests
    {
        [Theory]
        [InlineData("XF0001", "RK01", 2, EnumUpOrderType.销售入库)]
        [InlineData("XT0001", "ck01", 2, EnumUpOrderType.销售出库)]
        [InlineData("CD0001", "CK01", 2, EnumUpOrderType.采购退货出库)]
        [InlineData("CT0001", "RK01", 2, EnumUpOrderType.采购入库)]
        [InlineData("ZZ0001", "RK01", 1, EnumUpOrderType.赠品出库)]
        [InlineData("ZZ0001", "RK01", 2, EnumUpOrderType.其它出库)]
        public void BillNumberPrefixGivesTheOrderType(string number, string id, int usedType, EnumUpOrderType expected)
        {
            var bill = new RaldalinUploadExtractOrder { ErpOrderNo = number, ErpOrderId = id };
            var lines = new List<RaldalinUploadExtractOrderItem> { new RaldalinUploadExtractOrderItem { UsedType = usedType } };
            var method = typeof(YSRJ.Base.ExtractOrder).GetMethod("GetErpOrderType", BindingFlags.NonPublic | BindingFlags.Instance);

            method.Invoke(new YSRJ.Base.ExtractOrder(), new object[] { bill, lines });

            Assert.Equal(((int)expected).ToString(), bill.OrderTypeCode);
        }
    }
}

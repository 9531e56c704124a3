using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using Xunit;
using V1 = RALDALIN.Client.Business.Sync.ERP.Version.V1;

namespace RALDALIN.Tests.Sync.ERP
{
    /// <summary>
    /// V1's advance receipt writes its detail line only to a configured receiving account.
    /// </summary>
    public class V1Tests
    {
        [Fact]
        public void AdvanceReceiptWithoutAnAccountWritesNothing()
        {
            // No database is given: the line is refused before anything is written.
            string msg = new V1.V1995.ABill().addYSPayDetail(null, new RaldalinConfig(), new RaldalinConfigErp { AtypeId = "" }, 1,
                new PayListItemResult { money = "10" }, DateTime.Today);
            Assert.Equal("未配置收款科目信息", msg);
        }
    }
}

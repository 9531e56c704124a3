using System.Web;
using RALDALIN.Client.Business.Sync.RALDALIN;
using Xunit;
using P = RALDALIN.Client.UI.UI;

namespace RALDALIN.Tests.UI
{
    /// <summary>
    /// Orders and bills: the shop's daily allowance of full order checks, and the hand downloads that
    /// refuse a request without a bill number before they call the platform.
    /// </summary>
    public class BillHandlerTests
    {
        [Fact]
        public void DownFullOrder_spends_one_of_the_days_checks_and_refuses_when_none_are_left()
        {
            var db = UiSite.ConfiguredShop(93421);
            const string page = "/UI/Order/ajax.ashx";
            // One check is spent per call, leaving the stored count at 4.
            Assert.Equal("{\"code\":0,\"result\":true}", UiSite.Run(new P.Order.ajax(), page, "mth=DownFullOrder", 93421));
            Assert.Equal("4", new RaldalinDal().GetRaldalinExtConfig(db, 93421, "FullOrderCompared").KeyValue);

            // Forcing the count to 0 makes the next call refuse before any check.
            db.ExecSQL("update RaldalinExtConfig set KEYVALUE='0' where SHOPID=93421 and KEYWORD='FullOrderCompared'");
            Assert.Equal("{\"code\":-1,\"message\":\"错误信息：今日校验订单次数已耗尽，请明日再试\"}", UiSite.Run(new P.Order.ajax(), page, "mth=DownFullOrder", 93421));
        }

        [Fact]
        public void TimeDownLoad_of_returned_orders_is_refused_once_the_months_ten_are_used()
        {
            var db = UiSite.ConfiguredShop(93423);
            // KEYDESC carries the current month, so the 10 recorded uses count against this month.
            db.ExecSQL($"insert into RaldalinExtConfig(KEYWORD, KEYVALUE, KEYDESC, SHOPID) values('ReturnedOrderMonthSyncCount', '10', '{System.DateTime.Now:yyyy-MM}', 93423)");
            Assert.Equal("{\"code\":-1,\"message\":\"根据时间范围强制下载退货单使用次数已使用完\"}", UiSite.Run(new P.ReturnedOrder.ajax(), "/UI/ReturnedOrder/ajax.ashx",
                "mth=TimeDownLoad&startTime=2024-05-01&endTime=2024-05-02", 93423));
        }

        public static TheoryData<IHttpHandler, string, string> HandDownloads => new TheoryData<IHttpHandler, string, string>
        {
            { new P.Buy.ajax(), "HandDownloadBuyOrder", "采购单号不存在" },
            { new P.Payment.ajax(), "HandDownloadPaymentOrder", "付款单号不存在" },
        };

        [Theory]
        [MemberData(nameof(HandDownloads))]
        public void Hand_download_without_a_bill_number_is_refused(IHttpHandler handler, string mth, string reply)
        {
            UiSite.ConfiguredShop(93422);
            // The same page path serves both cases. Only the handler differs, and no bill number
            // is sent.
            Assert.Equal(reply, UiSite.Run(handler, "/UI/Buy/ajax.ashx", "mth=" + mth, 93422));
        }
    }
}

using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model;
using Xunit;
using ABillAjax = RALDALIN.Client.UI.UI.ABill.ajax;

namespace RALDALIN.Tests.UI
{
    /// <summary>
    /// BaseHandler, under every ajax handler of the UI: it answers only a logged-in user whose chosen
    /// shop is set up, and runs the public method that "mth" names.
    /// </summary>
    public class BaseHandlerTests
    {
        private const string Page = "/UI/ABill/ajax.ashx";

        [Theory]
        [InlineData(null, "{\"code\":88888888")]   // no login in the session and no login cookie
        [InlineData(93199, "{\"code\":88889999")]  // a shop chosen that has no settings file
        public void Refuses_requests_without_login_or_shop_settings(int? shopId, string reply)
        {
            var json = UiSite.Run(new ABillAjax(), Page, "mth=AddExcludePayBill&pid=cash", shopId);
            Assert.StartsWith(reply, json);
        }

        [Fact]
        public void Runs_the_method_mth_names_for_the_chosen_shop()
        {
            const int shopId = 93101;
            UiSite.Shop(shopId);

            Assert.Equal("{\"code\":0,\"result\":\"设置成功\"}", UiSite.Run(new ABillAjax(), Page, "mth=AddExcludePayBill&pid=cash,card", shopId));
            UiSite.Run(new ABillAjax(), Page, "mth=DeleteExcludePayBill&pid=cash", shopId);

            var db = DataBaseHelper.GetDB(shopId.ToString());
            RaldalinExtConfig saved = new RaldalinDal().GetRaldalinExtConfig(db, shopId, "ExcludeSyncPayBillPayMannerName");
            Assert.Equal("card", saved.KeyValue);
            Assert.StartsWith("{\"code\":1,", UiSite.Run(new ABillAjax(), Page, "mth=AddExcludePayBill", shopId));
        }

        [Fact]
        public void Customer_handler_answers_only_a_customer_signed_in_by_link()
        {
            // The customer portal's link carries cid, shopId, timeSpan and a sign over them.
            var json = UiSite.Run(new global::RALDALIN.Client.UI.Customer.ajax(), "/Customer/ajax.ashx", "mth=GetWLZList&cid=c1&shopId=93101&timeSpan=1&sign=0badc0de", null);
            Assert.Equal("{\"code\":-1,\"message\":\"未登录\"}", json);
        }
    }
}

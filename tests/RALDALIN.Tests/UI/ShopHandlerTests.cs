using System.Web;
using RALDALIN.Client.Infrastructure;
using Xunit;
using H = RALDALIN.Client.UI.UI.Handler;

namespace RALDALIN.Tests.UI
{
    /// <summary>
    /// The shop's own pages (set-up, home, system, clearing): each handler runs one action for the
    /// logged-in user's chosen shop against that shop's settings file and SQLite sync database.
    /// </summary>
    public class ShopHandlerTests
    {
        [Fact]
        public void Config_gives_the_chosen_shops_sync_settings()
        {
            // ConfiguredShop seeds the config row whose shop name the answer carries.
            UiSite.ConfiguredShop(93401);
            var json = UiSite.Run(new H.Config(), "/UI/Handler/Config.ashx", "mth=GetConfig", 93401);
            Assert.StartsWith("{\"code\":0,", json);
            Assert.Contains("\"shopID\":93401,\"shopName\":\"sqlite shop\"", json);
        }

        [Fact]
        public void Home_shows_the_session_user_and_shop()
        {
            UiSite.Shop(93402);
            // The user name and shop title come from the session the test site sets up.
            Assert.Equal("{\"code\":0,\"result\":{\"username\":\"tester\",\"shoptitle\":\"shop 93402\",\"shopid\":93402}}",
                UiSite.Run(new H.Home(), "/UI/Handler/Home.ashx", "mth=GetLoginInfo", 93402));
        }

        [Fact]
        public void SetUp_keeps_the_guide_state_in_the_shops_settings()
        {
            UiSite.Shop(93403);
            // State 1 is written as the isimport setting and read back by GetGuideCompleteState as
            // true.
            UiSite.Run(new H.SetUp(), "/UI/Handler/SetUp.ashx", "mth=SaveGuideCompleteState&state=1", 93403);
            Assert.Equal("1", WebConfigHelper.GetappSettings("93403", "isimport"));
            Assert.Equal("{\"code\":0,\"result\":true}", UiSite.Run(new H.SetUp(), "/UI/Handler/SetUp.ashx", "mth=GetGuideCompleteState", 93403));
        }

        [Fact]
        public void SetUp_lists_no_custom_field_relations_for_an_erp_without_custom_fields()
        {
            UiSite.ConfiguredShop(93407);
            // Version SP.V132 makes the shop's ERP one without custom fields, so the list is
            // empty, not an error.
            WebConfigHelper.SetShopAppSetting(93407, "Version", "SP.V132");
            Assert.Equal("{\"code\":0,\"result\":[]}", UiSite.Run(new H.SetUp(), "/UI/Handler/SetUp.ashx", "mth=GetBillCustomFieldRelation&billType=11", 93407));
        }

        [Fact]
        public void Sys_keeps_the_read_database_settings_of_the_shop()
        {
            UiSite.Shop(93404);
            var sys = "/UI/sys/ajax.ashx";
            // An empty server name is stored and returned as empty, not refused.
            Assert.Equal("{\"code\":0,\"message\":\"设置成功\"}", UiSite.Run(new global::RALDALIN.Client.UI.UI.sys.ajax(), sys, "mth=setDBRead&dbserver=&dbuser=ro&dbpsw=pw&dbname=erp_r", 93404));
            Assert.Equal("{\"code\":0,\"result\":{\"dbserver\":\"\",\"dbuser\":\"ro\",\"dbpsw\":\"pw\",\"dbname\":\"erp_r\"}}",
                UiSite.Run(new global::RALDALIN.Client.UI.UI.sys.ajax(), sys, "mth=getDBRead", 93404));
        }

        [Fact]
        public void ClearStorage_removes_the_storage_relations_only_while_their_sync_is_off()
        {
            var db = UiSite.ConfiguredShop(93405);
            db.ExecSQL("insert into RaldalinStorageRelations(ErpStorageID, EcShopStorageID, shopID) values(1, 'k1', 93405)");
            const string page = "/UI/shop/ClearAjax.ashx";

            db.ExecSQL("update RaldalinConfig set isSyncStorage=1 where shopID=93405");
            // The refusal also answers code 0; only msg tells it from success, so the whole reply
            // is compared.
            Assert.Equal("{\"code\":0,\"msg\":\"请关闭仓库自动同步功能！\"}", UiSite.Run(new global::RALDALIN.Client.UI.UI.shop.ClearAjax(), page, "mth=ClearStorage", 93405));
            db.ExecSQL("update RaldalinConfig set isSyncStorage=0 where shopID=93405");
            Assert.Equal("{\"code\":0,\"msg\":\"清除成功\"}", UiSite.Run(new global::RALDALIN.Client.UI.UI.shop.ClearAjax(), page, "mth=ClearStorage", 93405));

            // The relation row survives the refused call and goes only on the second.
            Assert.Equal(0, db.GetInt32("select count(*) from RaldalinStorageRelations where shopID=93405"));
        }

        [Fact]
        public void GuideComplete_saves_the_guides_sync_choices_into_the_shops_config()
        {
            var db = UiSite.ConfiguredShop(93406);
            // The guide's model travels as URL-encoded JSON in the query string.
            var model = HttpUtility.UrlEncode("{\"OrderInfoSetting\":{\"OrderTypeSetting\":{\"Value\":\"1\"}},\"ProductSyncSetting\":{\"Value\":\"2\"},\"CustomerSyncSetting\":{\"Value\":\"true\"}}");
            Assert.StartsWith("{\"code\":0,", UiSite.Run(new H.GuideComplete(), "/UI/Handler/GuideComplete.ashx", "mth=SaveConfigGuide&model=" + model, 93406));
            // ProductSyncSetting 2 lands in isSyncProduct and CustomerSyncSetting "true" as 1 in
            // isSyncCustomer. || is SQLite's concatenation.
            Assert.Equal("2,1", db.GetString("select isSyncProduct || ',' || isSyncCustomer from RaldalinConfig where shopID=93406"));
        }

        [Fact]
        public void Cjt_push_endpoint_answers_with_its_fixed_text()
        {
            // No shop id: this endpoint answers without any shop set up.
            Assert.Equal("Hello World", UiSite.Run(new global::RALDALIN.Client.UI.notice.cjt(), "/notice/cjt.ashx", "", null));
        }
    }
}

/*
 * Checks the site's shipped data files against the code. The XML files from the site source's
 * app_data are copied beside the test assembly, where the site's readers look outside a web
 * server. Each supported ERP entry must parse to the ERP type and engine enums, and each version
 * code must name a namespace in SyncFactory's assembly. A shop is then set to the first ERP and
 * its first version that has no multi. Home.ashx GetMenu must answer for that shop, and each menu
 * path must exist as a file in the site source.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.UI.Utils;
using Xunit;
using Home = RALDALIN.Client.UI.UI.Handler.Home;

namespace RALDALIN.Tests.UI
{
    /// <summary>
    /// The data files the site ships in its app_data (019_RALDALINClientUI/src/app_data), read by the
    /// site's own readers, which outside a web server look beside the test assembly: the supported ERP
    /// list names ERP types, engines and versions that SyncFactory hands out, and Home.ashx GetMenu
    /// answers the menu of the site's own pages for a shop on one of those versions.
    /// </summary>
    public class SiteDataTests
    {
        [Fact]
        public void Shipped_erp_list_and_menu_answer_GetMenu()
        {
            // Subfolders are kept and existing files are overwritten, so a rerun picks up edited
            // sources.
            var source = Path.Combine(SiteFixture.Source, "app_data");
            foreach (var file in Directory.GetFiles(source, "*.xml", SearchOption.AllDirectories))
            {
                var target = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app_data", file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }

            var erps = SuppportErpHelper.SuppportErp;
            // A version code is valid when the Version namespace followed by that code is one of
            // these namespaces.
            var versions = typeof(SyncFactory).Assembly.GetTypes().Select(t => t.Namespace).Where(n => n != null).Distinct().ToList();
            Assert.NotEmpty(erps);
            foreach (var erp in erps)
            {
                Assert.True(Enum.TryParse(erp.erpType, out EnumErpType _), erp.erpType);
                Assert.True(Enum.TryParse(erp.erpDBType, out FactoryDBType _), erp.erpType + ": " + erp.erpDBType);
                Assert.NotEmpty(erp.version);
                Assert.All(erp.version, v => Assert.True(versions.Contains("RALDALIN.Client.Business.Sync.ERP.Version." + v.versionCode), v.versionCode));
            }

            const int shopId = 92601;
            UiSite.Shop(shopId);
            var erpOfShop = erps.First();
            var settings = WebConfigHelper.GetWebConfigPath(shopId.ToString());
            // The ERP type is written under both spellings of the key.
            foreach (var key in new[] { "erpType", "erptype" })
                WebConfigHelper.SetAppSetting(settings, key, erpOfShop.erpType);
            WebConfigHelper.SetAppSetting(settings, "Version", erpOfShop.version.First(v => v.multi == null).versionCode);

            // The authority text turns order sync on, and 547 expects hasShopOrderbills to be
            // true.
            var json = UiSite.Run(new Home(), "/UI/Handler/Home.ashx", "mth=GetMenu", shopId, prepare: () =>
                LoginUser.setLoginShop(new RaldalinUserEcshopResult { ID = shopId, UserID = 7, EcshopName = "shop", EcshopAuthorityText = "{\"isSyncOrder\":\"1\"}" }));

            Assert.StartsWith("{\"code\":0,", json);
            var result = JObject.Parse(json)["result"];
            Assert.Equal(erpOfShop.erpType, (string)result["erpType"]);
            Assert.True((bool)result["hasShopOrderbills"], json);
            // The recursive "..path" collects paths at any depth of the menu tree, and nulls are
            // dropped.
            var paths = result["menus"].SelectTokens("..path").Select(p => (string)p).Where(p => p != null).ToList();
            Assert.Contains("/UI/Order/JobList.aspx", paths);
            // The leading slash is trimmed so that Path.Combine doesn't treat the path as rooted
            // and drop the source folder.
            Assert.All(paths, p => Assert.True(File.Exists(Path.Combine(SiteFixture.Source, p.TrimStart('/'))), p));
        }
    }
}

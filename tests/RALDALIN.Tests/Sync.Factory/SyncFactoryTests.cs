using System;
using System.IO;
using System.Reflection;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure;
using Xunit;
using V58 = RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58;
using GM = RALDALIN.Client.Business.Sync.ERP.Version.GM;

namespace RALDALIN.Tests.Sync.Factory
{
    /// <summary>
    /// A shop's "Version" setting (App_Data/User/&lt;shop&gt;/Web.config, read through WebConfigHelper)
    /// names the ERP version; SyncFactory builds the handler's class name from it, after the
    /// version mapper files (App_Data/Mapper/&lt;family&gt;/&lt;ClassName&gt;.xml) have had their say.
    /// </summary>
    public class SyncFactoryTests
    {
        private static void WriteShopVersion(int shopId, string version)
        {
            var path = WebConfigHelper.GetWebConfigPath(shopId.ToString());
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <appSettings>\n"
                + "    <add key=\"Version\" value=\"" + version + "\" />\n  </appSettings>\n</configuration>\n");
        }

        /// <summary>
        /// One row a version folder: the shop's Version, the SyncFactory getter a job calls, and the
        /// folder's class that the getter must hand back as the interface it returns.
        /// </summary>
        private static int nextShopId = 9100;

        [Theory]
        [InlineData("FZDRP.V58", nameof(SyncFactory.GetRaldalinWmsBillCode), typeof(V58.WmsBillCode))]
        [InlineData("GM.T9V180", nameof(SyncFactory.GetOrder), typeof(GM.T9V180.Order))]
        [InlineData("GM.T9V185", nameof(SyncFactory.GetOrder), typeof(GM.T9V185.Order))]
        [InlineData("GM.T9V190", nameof(SyncFactory.GetOrderM2), typeof(GM.T9V190.OrderM2))]
        [InlineData("GM.T9V200", nameof(SyncFactory.GetUploadBuyBill), typeof(GM.T9V200.UploadBuyBill))]
        [InlineData("GM.T9V205", nameof(SyncFactory.GetReport), typeof(GM.T9V205.Report))]
        [InlineData("GM.T9V208", nameof(SyncFactory.GetOrder), typeof(GM.T9V208.Order))]
        [InlineData("GM.T9V210", nameof(SyncFactory.GetWLZ), typeof(GM.T9V210.WLZ))]
        [InlineData("GM.T9V215", nameof(SyncFactory.GetConfig), typeof(GM.T9V215.Config))]
        [InlineData("GM.T9V215Multi", nameof(SyncFactory.GetMultiConfig), typeof(GM.T9V215Multi.MultiConfig))]
        [InlineData("GM.T9V235", nameof(SyncFactory.GetReport), typeof(GM.T9V235.Report))]
        [InlineData("GM.M7V208", nameof(SyncFactory.GetOrder), typeof(GM.M7V208.Order))]
        [InlineData("GM.M7V210", nameof(SyncFactory.GetProduct2), typeof(GM.M7V210.Product2))]
        [InlineData("GM.M5V210", nameof(SyncFactory.GetPrice), typeof(GM.M5V210.Price))]
        [InlineData("GM.T3V175", nameof(SyncFactory.GetStock), typeof(GM.T3V175.Stock))]
        [InlineData("GM.T3V180", nameof(SyncFactory.GetConfig), typeof(GM.T3V180.Config))]
        [InlineData("GM.T8V175", nameof(SyncFactory.GetProduct), typeof(GM.T8V175.Product))]
        [InlineData("GM.T8V180", nameof(SyncFactory.GetConfig), typeof(GM.T8V180.Config))]
        public void ShopVersionPicksThatVersionsClass(string version, string getter, Type expected)
        {
            int shopId = System.Threading.Interlocked.Increment(ref nextShopId);
            WriteShopVersion(shopId, version);
            MethodInfo method = typeof(SyncFactory).GetMethod(getter, new[] { typeof(string) });
            object handler = method.Invoke(null, new object[] { shopId.ToString() });
            Assert.IsType(expected, handler);
            Assert.IsAssignableFrom(method.ReturnType, handler);
        }

        [Fact]
        public void MapperFileSendsAVersionToAnotherImplementation()
        {
            WriteShopVersion(9802, "FZDRP.V59");
            var dir = Path.Combine(SyncFactoryHelper.GetAppDataConfigPath(), "Mapper", "FZDRP");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "WmsBillCode.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n"
                + "<ArrayOfCodeImplementedMapper>\n  <CodeImplementedMapper>\n"
                + "    <VersionName>V59</VersionName><VersionCode>FZDRP.V59</VersionCode><Implemented>FZDRP.V58</Implemented>\n"
                + "  </CodeImplementedMapper>\n</ArrayOfCodeImplementedMapper>\n");
            Assert.IsType<V58.WmsBillCode>(SyncFactory.GetRaldalinWmsBillCode("9802"));
        }

        [Fact]
        public void VersionWithoutTheClassIsReported()
        {
            WriteShopVersion(9803, "FZDRP.V0");
            var ex = Assert.Throws<CustomReportException>(() => SyncFactory.GetRaldalinWmsBillCode("9803"));
            Assert.Contains("FZDRP.V0", ex.Message);
            Assert.Contains("WmsBillCode", ex.Message);
        }
    }
}

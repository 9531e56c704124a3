using System;
using System.IO;
using System.Reflection;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure;
using Xunit;
using V58 = RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58;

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
        [InlineData("HH.Online128", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.Online128.Order))]
        [InlineData("HH.V127", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V127.Order))]
        [InlineData("HH.V128", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V128.Order))]
        [InlineData("HH.V129", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V129.Order))]
        [InlineData("HH.V130", nameof(SyncFactory.GetWMS), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V130.WMS))]
        [InlineData("HH.V131", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V131.Order))]
        [InlineData("HH.V132", nameof(SyncFactory.GetReport), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V132.Report))]
        [InlineData("HH.V133", nameof(SyncFactory.GetBuyReturn), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V133.BuyReturn))]
        [InlineData("HH.V150", nameof(SyncFactory.GetABill), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V150.ABill))]
        [InlineData("HH.V152", nameof(SyncFactory.GetWMS), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V152.WMS))]
        [InlineData("HH.V161", nameof(SyncFactory.GetReport), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V161.Report))]
        [InlineData("HH.V162", nameof(SyncFactory.GetConfig), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V162.Config))]
        [InlineData("HH.V163", nameof(SyncFactory.GetWMS), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V163.WMS))]
        [InlineData("HH.V60", nameof(SyncFactory.GetExtractOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V60.ExtractOrder))]
        [InlineData("HH.V92", nameof(SyncFactory.GetExtractProduct), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HH.V92.ExtractProduct))]
        [InlineData("HHErp.H3V131", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V131.Order))]
        [InlineData("HHErp.H3V132", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V132.Order))]
        [InlineData("HHErp.H3V133", nameof(SyncFactory.GetBuyReturn), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V133.BuyReturn))]
        [InlineData("HHErp.H3V150", nameof(SyncFactory.GetProduct), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V150.Product))]
        [InlineData("HHErp.H3V150Multi", nameof(SyncFactory.GetConfig), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V150Multi.Config))]
        [InlineData("HHErp.H3V165", nameof(SyncFactory.GetWMS), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V165.WMS))]
        [InlineData("HHErp.H5V131", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V131.Order))]
        [InlineData("HHErp.H5V132", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V132.Order))]
        [InlineData("HHErp.H5V133", nameof(SyncFactory.GetBuyReturn), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V133.BuyReturn))]
        [InlineData("HHErp.H5V150", nameof(SyncFactory.GetProduct), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V150.Product))]
        [InlineData("HHErp.H5V150Multi", nameof(SyncFactory.GetConfig), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V150Multi.Config))]
        [InlineData("HHErp.H7V150", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150.Order))]
        [InlineData("HHErp.H7V150Multi", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150Multi.Order))]
        [InlineData("HHErp.V130", nameof(SyncFactory.GetOrder), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHErp.V130.Order))]
        [InlineData("HHPG.V150", nameof(SyncFactory.GetBuy), typeof(global::RALDALIN.Client.Business.Sync.ERP.Version.HHPG.V150.Buy))]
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

using System.IO;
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

        [Fact]
        public void ShopVersionPicksThatVersionsClass()
        {
            WriteShopVersion(9801, "FZDRP.V58");
            Assert.IsType<V58.WmsBillCode>(SyncFactory.GetRaldalinWmsBillCode("9801"));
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

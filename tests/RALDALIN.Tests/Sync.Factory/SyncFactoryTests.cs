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
        [InlineData("QFSP.V94", nameof(SyncFactory.GetConfig), typeof(RALDALIN.Client.Business.Sync.ERP.Version.QFSP.V94.Config))]
        [InlineData("QP.QP3SV41", nameof(SyncFactory.GetOrder), typeof(RALDALIN.Client.Business.Sync.ERP.Version.QP.QP3SV41.Order))]
        [InlineData("QP.V3S34", nameof(SyncFactory.GetConfig), typeof(RALDALIN.Client.Business.Sync.ERP.Version.QP.V3S34.Config))]
        [InlineData("QP2S.QP1SV41", nameof(SyncFactory.GetConfig), typeof(RALDALIN.Client.Business.Sync.ERP.Version.QP2S.QP1SV41.Config))]
        [InlineData("QP2S.QP2SV41", nameof(SyncFactory.GetConfig), typeof(RALDALIN.Client.Business.Sync.ERP.Version.QP2S.QP2SV41.Config))]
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

/*
 * Checks how BaseInfo reads its app_data settings file and a Web.config: defaults for keys that
 * are absent or unusable, named connection strings, and the log trace table. The constructor
 * copies the settings file into place first, and xUnit builds a new instance for every test, so
 * each test finds the file.
 */
using System.IO;
using System.Text;
using RALDALIN.Client.Infrastructure;
using Xunit;

namespace RALDALIN.Tests.Infrastructure
{
    public class ConfigTests
    {
        public ConfigTests()
        {
            BaseInfoFile.Ensure();
        }

        [Fact]
        public void AppSettings_AreReadWithDefaultsForMissingOrBadKeys()
        {
            Assert.Equal("SyncToolDB", BaseInfo.ConnectionStringKey);
            Assert.Equal("SQLHelper", BaseInfo.DbHelperName);
            Assert.Equal(Encoding.UTF8.WebName, BaseInfo.DefaultEncoding.WebName);
            Assert.Equal("~/FileUpload/", BaseInfo.FileUploadBasePath);
            // A quote breaks the XPath; the lookup gives an empty string instead of throwing.
            Assert.Equal("", BaseInfo.GetBaseInfoAppSection("a'b"));
            Assert.True(BaseInfo.EnabledCache);
            Assert.False(BaseInfo.EnableSqlTraceLog);
            Assert.Equal(0, BaseInfo.MaxLoginFailCount);
        }

        [Fact]
        public void GetConnectionString_ReadsTheNamedConnection()
        {
            // The connection strings go into whatever file WebConfigHelper reports, and the
            // finally block deletes it again so the file does not outlive this test.
            string path = WebConfigHelper.GetWebConfig().FilePath;
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <connectionStrings>\n"
                + "    <add name=\"SyncToolDB\" connectionString=\"Data Source=sync.db\" />\n"
                + "    <add name=\"CacheDB\" connectionString=\"Data Source=cache.db\" />\n"
                + "  </connectionStrings>\n</configuration>\n");
            try
            {
                Assert.Equal("Data Source=cache.db", BaseInfo.GetConnectionString("CacheDB"));
                // With no argument, ConnectionString is looked up under ConnectionStringKey, which
                // the first test pins to SyncToolDB, so it must give the sync.db entry and not the
                // cache one.
                Assert.Equal("Data Source=sync.db", BaseInfo.ConnectionString);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Logs_FillTheUnnamedTypesFromTheLastTrace()
        {
            // Only the first write config of the Default log is checked; the asserts expect seven
            // trace entries, with Debug writing to a path ending in Log.txt and Framework limited
            // to 2048 with a relative path.
            var traces = BaseInfo.Logs["Default"].WriteLogConfig[0].Traces;

            Assert.Equal(LogTraceLevel.Information, traces.TraceLevel);
            Assert.Equal(7, traces.Count);
            Assert.EndsWith("Error.txt", traces[LogType.Error].FilePath);
            Assert.EndsWith("Log.txt", traces[LogType.Debug].FilePath);
            Assert.Equal(2048, traces[LogType.Framework].MaxSize);
            Assert.True(traces[LogType.Framework].IsRelative);
        }
    }
}

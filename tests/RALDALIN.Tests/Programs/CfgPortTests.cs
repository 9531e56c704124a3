using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using RALDALIN.Client.Manager;
using RALDALIN.Client.WebServer;
using RALDALIN.ClientOpen;
using Xunit;

namespace RALDALIN.Tests.Programs
{
    /// <summary>
    /// RALDALINWebServer.cfg beside the program, as the service writes it here (LF line ends), read by
    /// the service (009), the manager (001) and the opener (011). The forms need an X display
    /// (xvfb-run).
    /// </summary>
    public class CfgPortTests : IDisposable
    {
        readonly string cfg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RALDALINWebServer.cfg");

        public CfgPortTests()
        {
            // LF line ends and an empty CGIPort value exercise the parsing and the fallback.
            File.WriteAllText(cfg, "#WebServer参数\nAppPath = /\nPort = 8123\nVCatalog = /\nClearLogDays = 7\nCGIPort =\n");
        }

        /// <summary>
        /// The cfg is removed so it cannot affect other tests that read from the base directory.
        /// </summary>
        public void Dispose() { File.Delete(cfg); }

        static object Field(object o, string name)
        {
            // Reads a private instance field by name. A renamed field makes this throw.
            return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        [Fact]
        public void ServiceReadsPortsAndFallsBackOnEmptyValue()
        {
            var service = new RALDALINWebService();
            // ReadSaveData is private, so it is invoked through reflection.
            typeof(RALDALINWebService).GetMethod("ReadSaveData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);
            Assert.Equal("8123", Field(service, "port"));
            // The empty CGIPort value falls back to 20800.
            Assert.Equal("20800", Field(service, "CGIPort"));
            // ClearLogDays is read as a decimal.
            Assert.Equal(7m, Field(service, "udClearLogDays"));
        }

        [Fact]
        public void OpenFormLinksToConfiguredPort()
        {
            using (var form = new OpenForm())
            {
                Assert.Equal("http://127.0.0.1:8123", ((LinkLabel)Field(form, "linkLocalUrl")).Text);
            }
        }

        [Fact]
        public void ManagerShowsConfiguredPortAndLookedUpStates()
        {
            using (var form = new MainForm())
            {
                // loadInfo is private, so it is invoked through reflection.
                typeof(MainForm).GetMethod("loadInfo", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
                Assert.Equal("8123", ((TextBox)Field(form, "txtPort")).Text);
                Assert.Equal("http://127.0.0.1:8123", ((LinkLabel)Field(form, "linkLabel1")).Text);
                // No Service Control Manager here: the lookup finds no service.
                Assert.Equal("服务未安装", ((Label)Field(form, "lbWebServerState")).Text);
            }
        }
    }
}

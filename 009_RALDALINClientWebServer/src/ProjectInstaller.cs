using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace RALDALIN.Client.WebServer
{
    [RunInstaller(true)]
    public partial class ProjectInstaller:Installer
    {
        /// <summary>
        /// Registers the service as RaldalinWebServer, running under the LocalSystem account.
        /// </summary>
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}

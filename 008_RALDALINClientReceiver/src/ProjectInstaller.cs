/*
 * Install tooling finds this installer through RunInstaller(true), and its designer part registers
 * the service "RaldalinReveiver" to run as LocalSystem.
 */
using System.Configuration.Install;
using System.ComponentModel; 

namespace RALDALIN.Client.Receiver
{
    /// <summary>
    /// 实现windows服务安装程序
    /// </summary>
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {  
            InitializeComponent();
        }
    }
}

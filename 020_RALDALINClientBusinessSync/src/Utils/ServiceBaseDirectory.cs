using System;
using System.IO;
using System.Reflection;

namespace RALDALIN.Client.Business.Sync.Utils
{
    /// <summary>
    /// The services find App_Data beside their bin folder as
    /// Directory.GetParent(BaseDirectory).Parent, which counts on BaseDirectory ending with a
    /// separator, as it does when the Service Control Manager or plain mono starts the program.
    /// mono-service makes the working folder the base without one, so every such path lands one
    /// folder higher. Called first in each service's Main.
    /// </summary>
    public static class ServiceBaseDirectory
    {
        public static void EnsureTrailingSeparator()
        {
            var domain = AppDomain.CurrentDomain;
            string baseDir = domain.BaseDirectory;
            if (string.IsNullOrEmpty(baseDir) || baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) || baseDir.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                return;
            }
            // Mono keeps the domain's own setup behind SetupInformationNoCopy (SetupInformation
            // hands out a copy), and BaseDirectory reads its ApplicationBase.
            var setup = typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(domain, null) as AppDomainSetup;
            if (setup != null)
            {
                setup.ApplicationBase = baseDir + Path.DirectorySeparatorChar;
            }
        }
    }
}

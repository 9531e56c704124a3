using System;
using System.IO;

namespace RALDALIN.Tests.Infrastructure
{
    /// <summary>
    /// BaseInfo reads app_data/BaseInfo.xml beside the test assembly; the shipped default from 004
    /// is put there when the build did not copy it.
    /// </summary>
    internal static class BaseInfoFile
    {
        private static readonly object _sync = new object();

        public static void Ensure()
        {
            lock (_sync)
            {
                Copy();
            }
        }

        private static void Copy()
        {
            string target = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app_data", "BaseInfo.xml");
            if (File.Exists(target))
                return;

            // bin/Debug/net48 -> tests/RALDALIN.Tests -> the tree's root
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));
            string source = Path.Combine(root, "004_RALDALINClientInfrastructure", "src", "app_data", "BaseInfo.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(source, target);
        }
    }
}

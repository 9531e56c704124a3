// A stand-in for RALDALIN.WebServer.Nginx.exe, the nginx build that the web server service (009)
// starts from ..\webServerNginx with " -c <conf\nginx.conf>" and that folder as working directory.
// Here it hands on to Debian's nginx: the process becomes /usr/sbin/nginx with the same arguments,
// the working directory as prefix (where that build keeps logs\ and temp\) and the master kept in
// the foreground as that build does, so the service's process handle is nginx itself.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace RALDALIN.WebServer.Nginx
{
    static class Program
    {
        const string NginxPath = "/usr/sbin/nginx";

        [DllImport("libc", SetLastError = true)]
        static extern int execv(string path, string[] argv);

        static int Main(string[] args)
        {
            string prefix = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Path.Combine(prefix, "logs"));
            Directory.CreateDirectory(Path.Combine(prefix, "temp"));

            string[] argv = new string[args.Length + 6];
            argv[0] = NginxPath;
            argv[1] = "-p";
            argv[2] = prefix;
            argv[3] = "-g";
            argv[4] = "daemon off;";
            Array.Copy(args, 0, argv, 5, args.Length);
            argv[argv.Length - 1] = null;

            execv(NginxPath, argv);
            Console.Error.WriteLine("cannot start {0}: errno {1}", NginxPath, Marshal.GetLastWin32Error());
            return 127;
        }
    }
}

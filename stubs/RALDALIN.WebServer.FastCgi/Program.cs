// A stand-in for RALDALIN.WebServer.FastCgi.exe, the FastCGI server for the web UI that the web
// server service (009) starts from ..\..\web\bin with
// "/socket=tcp:0.0.0.0:<CGIPort> /root=<web> /multiplex=True /applications=/:. /stoppable=True /printlog=True".
// Here it hands on to Debian's mono-fastcgi-server4, which takes those same arguments: the process
// becomes that server, so the service's process handle is the server itself. Only /stoppable stays
// behind: there it waits on a hidden console that never gets a Return, while a service here has no
// console and an ended input would stop the server at once. Mono's file watching is turned off for
// the server (MONO_MANAGED_WATCHER=disabled): it restarts the site whenever any Web.config below it
// changes, and each shop's settings are a Web.config under App_Data/User, written while the site runs.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RALDALIN.WebServer.FastCgi
{
    static class Program
    {
        const string MonoPath = "/usr/bin/mono";
        const string ServerPath = "/usr/lib/mono/4.5/fastcgi-mono-server4.exe";

        [DllImport("libc", SetLastError = true)]
        static extern int execv(string path, string[] argv);

        static int Main(string[] args)
        {
            List<string> argv = new List<string> { MonoPath, ServerPath };
            foreach (string arg in args)
            {
                if (!arg.TrimStart('/', '-').StartsWith("stoppable", StringComparison.OrdinalIgnoreCase))
                    argv.Add(arg);
            }
            argv.Add(null);

            Environment.SetEnvironmentVariable("MONO_MANAGED_WATCHER", "disabled");
            execv(MonoPath, argv.ToArray());
            Console.Error.WriteLine("cannot start {0}: errno {1}", ServerPath, Marshal.GetLastWin32Error());
            return 127;
        }
    }
}

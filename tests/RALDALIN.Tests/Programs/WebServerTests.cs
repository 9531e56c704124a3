using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using RALDALIN.Client.WebServer;
using Xunit;

namespace RALDALIN.Tests.Programs
{
    public class WebServerTests
    {
        /// <summary>
        /// The OS picks a free loopback port, which is released before the service binds it.
        /// </summary>
        static int FreePort()
        {
            var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static void Copy(string file, string toDir)
        {
            Directory.CreateDirectory(toDir);
            // Only the file name is kept, so "conf/nginx.conf" lands directly in the target
            // folder.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(toDir, Path.GetFileName(file)), true);
        }

        /// <summary>
        /// The service laid out as installed (WebServer\, webServerNginx\ beside it, web\bin\ two
        /// up), run by mono-service: it writes the configured port into its cfg and nginx.conf and
        /// the web folder answers through nginx and the FastCGI server.
        /// </summary>
        [Fact]
        public void ServiceServesWebFolderOnConfiguredPort()
        {
            string root = Path.Combine(Path.GetTempPath(), "raldalin-web-" + Guid.NewGuid().ToString("N"));
            string svc = Path.Combine(root, "client", "WebServer");
            string nginx = Path.Combine(root, "client", "webServerNginx");
            Copy("RALDALIN.Client.WebServer.exe", svc);
            Copy("RALDALIN.WebServer.Nginx.exe", nginx);
            Copy(Path.Combine("conf", "nginx.conf"), Path.Combine(nginx, "conf"));
            Copy("RALDALIN.WebServer.FastCgi.exe", Path.Combine(root, "web", "bin"));
            int port = FreePort();
            // Only Port is given, and the service writes the other values, CGIPort among them,
            // back into this file.
            File.WriteAllText(Path.Combine(svc, "RALDALINWebServer.cfg"), "#WebServer参数\nPort = " + port + "\n");

            // setsid gives mono-service its own process group, so the kill in finally reaches
            // nginx and the FastCGI server too.
            var service = Process.Start(new ProcessStartInfo("setsid", "mono-service --no-daemon RALDALIN.Client.WebServer.exe") { WorkingDirectory = svc, UseShellExecute = false });
            try
            {
                string aspNet = null;
                // Up to 60 tries, 500 ms apart, about 30 seconds for the service, nginx and
                // FastCGI to come up.
                for (int i = 0; i < 60 && aspNet == null; i++)
                {
                    Thread.Sleep(500);
                    var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + port + "/");
                    // With Proxy set to null, a proxy from the environment is not used for the
                    // loopback request.
                    request.Proxy = null;
                    try { using (var r = request.GetResponse()) aspNet = r.Headers["X-AspNet-Version"]; }
                    catch (WebException e) { if (e.Response != null) aspNet = e.Response.Headers["X-AspNet-Version"]; }
                }
                // The X-AspNet-Version header shows the request got through nginx to the FastCGI
                // server; an error status still counts.
                Assert.NotNull(aspNet);
                // The FastCGI port is 20800 unless this machine reports it in use; nginx passes to it.
                string conf = File.ReadAllText(Path.Combine(nginx, "conf", "nginx.conf"));
                // The CGIPort the service wrote back to its cfg.
                string cgiPort = Regex.Match(File.ReadAllText(Path.Combine(svc, "RALDALINWebServer.cfg")), @"CGIPort = (\d+)").Groups[1].Value;
                Assert.Contains("listen " + port + ";", conf);
                Assert.Contains("fastcgi_pass   127.0.0.1:" + cgiPort + ";", conf);
            }
            finally
            {
                // "-- -id" signals the whole process group rather than just mono-service.
                Process.Start("kill", "-TERM -- -" + service.Id).WaitForExit();
                service.WaitForExit(10000);
                // A failed delete is ignored, since a file may still be held open after the
                // processes exit.
                try { Directory.Delete(root, true); } catch (IOException) { }
            }
        }
    }
}

/*
 * Picks free TCP ports for the nginx front end and the FastCGI back end from fixed candidate
 * lists, and answers whether a given port is in use. Every query takes a fresh snapshot of active
 * TCP listeners through GetInUsedPorts. GetEnablePort then returns the first candidate absent from
 * that snapshot, so list order is the order of preference. Each public call writes begin and end
 * lines to portLog.log in the logs folder under the base directory.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.IO;
using System.Net.Sockets;

namespace RALDALIN.Client.WebServer
{
    public class PortHelper
    {
        /// <summary>
        ///  获得当前系统已经使用的端口
        /// </summary>
        /// <returns></returns>
        private static List<int> GetInUsedPorts()
        {
            // Only listening TCP endpoints are counted, not UDP or established connections, and a
            // port bound on several addresses appears more than once.
            WriteLog("GetInUsedPorts() begin");
            List<int> inUsedPortList = new List<int>();
            IPEndPoint[] activePort = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners();
            StringBuilder portReturn = new StringBuilder();
            foreach (IPEndPoint i in activePort)
            {
                portReturn.Append("," + i.Port);
                inUsedPortList.Add(i.Port);
            }
            WriteLog("GetInUsedPorts() end return :" + portReturn.ToString());
            return inUsedPortList;
        }

        /// <summary>
        /// Creates the logs folder on demand and appends one line: local time to milliseconds,
        /// three spaces, the message, then CRLF.
        /// </summary>
        private static void WriteLog(string str)
        {
            string fileName = "portLog.log";
            string logDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs"));
            if (!Directory.Exists(logDir))
            {
                Directory.CreateDirectory(logDir);
            }
            logDir = Path.GetFullPath(Path.Combine(logDir, fileName));
            string LogStr = string.Format("{0}   {1}{2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), str, "\r\n");
            File.AppendAllText(logDir, LogStr);
        }

        /// <summary>
        /// Returns the first entry of optionalPortList that no TCP listener held when the snapshot
        /// was taken, or -1 when every candidate is taken or the list is empty.
        /// </summary>
        private static int GetEnablePort(List<int> optionalPortList)
        {
            List<int> hasUsedPort = GetInUsedPorts();
            foreach (var item in optionalPortList)
            {
                if (!hasUsedPort.Contains(item))
                {
                    return item;
                }
            }
            return -1;

        }

        /// <summary>
        /// The default port is appended only when it is not already a candidate, so it is tried
        /// last. With defaultPort 9000 and 8088 free the result is 8088, and 9000 comes back only
        /// if all eighteen fixed ports are busy.
        /// </summary>
        public static int GetUseablePortNginx(int defaultPort)
        {
            WriteLog("GetUseablePortNginx() begin");
            List<int> optionalPortList = new List<int>() { 8088, 8080, 8888, 8887, 8886, 8885, 8884, 8883, 8882, 8881, 8999, 8998, 8997,8996,8994,8993,8992,8991 };
            if (!optionalPortList.Contains(defaultPort))
                optionalPortList.Add(defaultPort);
            int enablePort = GetEnablePort(optionalPortList);
            WriteLog("GetUseablePortNginx() end return :" + enablePort.ToString());
            return enablePort;
        }
        /// <summary>
        /// Candidates are 20800 through 20820, and excludePort is dropped so the result never
        /// equals it; excluding 20800 makes 20801 the first choice. The default -1 matches nothing
        /// and removes nothing.
        /// </summary>
        public static int GetUseablePortForQCTCGI(int excludePort = -1)
        {
            WriteLog("GetUseablePortForQCTCGI(" + excludePort.ToString() + ") begin");
            List<int> optionalPortList = new List<int>() { 20800, 20801, 20802, 20803, 20804, 20805, 20806, 20807, 20808, 20809, 20810, 20811, 20812, 20813, 20814, 20815, 20816, 20817, 20818, 20819, 20820 };
            if (optionalPortList.Contains(excludePort))
                optionalPortList.Remove(excludePort);
            int enablePort = GetEnablePort(optionalPortList);
            WriteLog("GetUseablePortForQCTCGI(" + excludePort.ToString() + ") end return:" + enablePort.ToString());
            return enablePort;
        }

        /// <summary>
        /// True only when a TCP listener currently holds the port.
        /// </summary>
        public static bool CheckPortInUse(int port)
        {
            WriteLog("checkPort" + port.ToString() + ") begin");
            bool isInUse = GetInUsedPorts().Contains(port);
            WriteLog("checkPort(" + port.ToString() + ") end return :" + isInUse.ToString());
            if (isInUse)
            {
                return true;
            }
            return false;
        }
    }
}

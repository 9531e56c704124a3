/*
 * Describes the client's background services and supports managing them. GetBaseServiceList builds
 * a fixed catalog of ServerList entries keyed by the service-name constants. getStateName turns a
 * ServiceControllerStatus into a label and a 0/1/2 code. ReadLine and WriteData handle the "key =
 * value" line format of RALDALINWebServer.cfg, which GetWebServerPort reads from the application
 * base directory, falling back to 8080 when the file is absent. PortInUse checks a port against
 * the active TCP listeners, and IsRaldalinService and IsRaldalinProcess recognise the suite's
 * services and processes by case-insensitive name prefix.
 */
using System.Collections.Generic;
using System.ServiceProcess;
using System.Net.NetworkInformation;
using System.Net;
using System.IO;
using System;

namespace RALDALIN.Client.Utils
{
    public class ServiceDic
    {
        /// <summary>
        /// Web服务器
        /// </summary>
        public const string RaldalinWebServer = "RaldalinWebServer";

        /// <summary>
        /// 客户端service
        /// </summary>
        public const string RALDALINClientService = "RaldalinClientService-v7";

        /// <summary>
        /// 客户端工具
        /// </summary>
        public const string RaldalinClientTool = "RaldalinClientTool";

        /// <summary>
        /// 客户端接收数据
        /// </summary>
        public const string RALDALINReveive = "RaldalinReveiver";

        /// <summary>
        /// 客户端抽取ETL
        /// </summary>
        public const string RALDALINExtract = "RaldalinExtract";

        #region RALDALINWebServer.cfg配置文件
        /// <summary>
        /// RALDALINWebServer配置文件
        /// </summary>
        public const string fileName = "RALDALINWebServer.cfg";
        #endregion

        /// <summary>
        /// 基础服务
        /// </summary>
        /// <returns></returns>
        public static List<ServerList> GetBaseServiceList()
        {
            // Every entry starts with state 0 and an empty state name; this method does not query
            // the installed services, so none of the returned states reflect the machine.
            var defaultState = "";
            var defaultServiceState = 0;//默认状态（未安装）

            // The returned order is fixed: web server, health check, receiver, main sync service,
            // then ETL.
            var serverList = new List<ServerList>();
            ServerList serverInfo = new ServerList();
            serverInfo.ServerName = "全程通Web服务器";
            serverInfo.serviceKey = ServiceDic.RaldalinWebServer;
            serverInfo.state = defaultServiceState;
            serverInfo.stateName = defaultState;
            serverInfo.desc = "当未安装IIS时您可以使用此服务来替代IIS服务器";
            serverList.Add(serverInfo);

            // A fresh instance is needed for each entry; setting fields on the previous object
            // instead would leave every list slot pointing at one record holding the last values
            // written.
            serverInfo = new ServerList();
            serverInfo.ServerName = "全程通服务健康检测";
            serverInfo.serviceKey = ServiceDic.RaldalinClientTool;
            serverInfo.state = defaultServiceState;
            serverInfo.stateName = defaultState;
            serverInfo.desc = "检测同步服务的可用状态";
            serverList.Add(serverInfo);

            serverInfo = new ServerList();
            serverInfo.ServerName = "全程通数据接收服务";
            serverInfo.serviceKey = ServiceDic.RALDALINReveive;
            serverInfo.state = defaultServiceState;
            serverInfo.stateName = defaultState;
            serverInfo.desc = "此服务用来保证订单下载的及时性";
            serverList.Add(serverInfo);


            serverInfo = new ServerList();
            serverInfo.ServerName = "全程通数据同步主服务";
            serverInfo.serviceKey = ServiceDic.RALDALINClientService;
            serverInfo.state = defaultServiceState;
            serverInfo.stateName = defaultState;
            serverInfo.desc = "用于保持线上线下的库存、订单等同步的服务";
            serverList.Add(serverInfo);

            serverInfo = new ServerList();
            serverInfo.ServerName = "全程通数据ETL服务";
            serverInfo.serviceKey = ServiceDic.RALDALINExtract;
            serverInfo.state = defaultServiceState;
            serverInfo.stateName = defaultState;
            serverInfo.desc = "用于智能分析业务";
            serverList.Add(serverInfo);

            return serverList;
        }

        /// <summary>
        /// 获取服务状态
        /// </summary>
        /// <param name="state"></param>
        /// <param name="serviceState">1/2/0:运行中/未运行/未安装</param>
        /// <param name="serviceStateName"></param>
        public static void getStateName(ServiceControllerStatus state, out String serviceStateName, out int serviceState)
        {
            // StartPending already counts as running (1), while ContinuePending counts as not
            // running (2), so a service being resumed reports 2 until it actually reaches Running.
            switch (state)
            {
                case ServiceControllerStatus.Running:
                case ServiceControllerStatus.StartPending:
                    serviceStateName = "运行中";
                    serviceState = 1;
                    break;
                case ServiceControllerStatus.Stopped:
                case ServiceControllerStatus.StopPending:
                case ServiceControllerStatus.ContinuePending:
                case ServiceControllerStatus.PausePending:
                case ServiceControllerStatus.Paused:
                    serviceStateName = "未运行";
                    serviceState = 2;
                    break;
                // All seven named ServiceControllerStatus members are handled above, so this
                // branch is reached only by a value outside them, such as an integer cast to the
                // enum.
                default:
                    serviceStateName = "服务未安装";
                    serviceState = 0;
                    break;
            }
        }


        /// <summary>
        /// 读取一行数据
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string[] ReadLine(string s)
        {
            //去除前后的空格
            s = s.Trim();
            //#表示注释
            if (s.StartsWith("#")) return null;
            //是否存在，不存在返回
            int i = s.IndexOf('=');
            // Returns null both when there is no '=' and when '=' is the first character, so a
            // line like "=8080" with an empty key is skipped just like a line without a separator.
            if (i <= 0) return null;
            // Only the first '=' splits the line, so "Port = a=b" gives ["port", "a=b"]; the key
            // is trimmed and lowercased, the value only trimmed, keeping its case.
            return new string[] { s.Substring(0, i).Trim().ToLower(), s.Substring(i + 1).Trim() };
        }
        /// <summary>
        /// 写入文本
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void WriteData(StreamWriter stream, string key, string value)
        {
            //开始写
            stream.WriteLine(string.Format("{0} = {1}", key, value));
        }
        /// <summary>
        /// 判断端口是否被占用
        /// </summary>
        /// <param name="port"></param>
        /// <returns></returns>
        public static bool PortInUse(int port)
        {
            // Only listening TCP sockets are checked; UDP ports and outgoing connections are
            // ignored.
            bool inUse = false;

            IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] ipEndPoints = ipProperties.GetActiveTcpListeners();
            //列表中循环判断
            foreach (IPEndPoint endPoint in ipEndPoints)
            {
                if (endPoint.Port == port)
                {
                    inUse = true;
                    break;
                }
            }

            return inUse;
        }
        /// <summary>
        /// 获取WebServer端口
        /// </summary>
        /// <returns></returns>
        public static int GetWebServerPort()
        {
            //配置文件路径规划
            string configPath = string.Format("{0}\\{1}", AppDomain.CurrentDomain.BaseDirectory, ServiceDic.fileName);
            // No config file means the default port 8080 is returned without reading anything.
            if (!File.Exists(configPath))
                return 8080;
            string configPort = "8080";
            using (StreamReader sr = new StreamReader(configPath))
            {
                var serverData = sr.ReadToEnd();
                sr.Close();
                //以回车换行作为分隔
                var serverList = serverData.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                // Every line is scanned rather than stopping at the first match, so when several
                // "port" lines exist the last non-empty value wins, and a "port =" line with an
                // empty value keeps whatever was chosen before.
                foreach (var item in serverList)
                {
                    var kv = ReadLine(item);
                    if (kv != null && kv[0] == "port")
                    {
                        configPort = string.IsNullOrEmpty(kv[1]) ? configPort : kv[1];
                    }
                }
            }
            // The 8080 initial value does not survive a failed parse: int.TryParse sets port to 0
            // when it returns false, so a value such as "abc" yields 0. No range check is made, so
            // "99999" is returned as is.
            int port = 8080;
            //将字符型端口赋值给整形。
            int.TryParse(configPort, out port);
            return port;
        }

        /// <summary>
        /// 服务名称列表
        /// </summary>
        static List<string> serverName=new List<string>() {
         "RaldalinClientservice","RaldalinReveiver","RaldalinTimerService","RaldalinExtract"
        };

        /// <summary>
        /// 进程名称
        /// </summary>
        static List<string> processName = new List<string>()
        {
            "raldalin.client.receiver","raldalin.client.service","raldalin.client.Extract","raldalin.client.IMService"
        };
        /// <summary>
        /// 是否属于全程通Service服务
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool IsRaldalinService(string name)
        {
            // Matching is a case-insensitive prefix test, so "RaldalinClientService-v7" matches
            // "RaldalinClientservice"; a null name throws here.
            foreach (var item in serverName)
            {
                if (name.ToLower().StartsWith(item.ToLower()))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 是否属于全程通进程
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool IsRaldalinProcess(string name)
        {
            // Same prefix rule as IsRaldalinService, applied to process names such as
            // "raldalin.client.service.exe".
            foreach (var item in processName)
            {
                if (name.ToLower().StartsWith(item.ToLower()))
                {
                    return true;
                }
            }
            // The test is name-starts-with-entry, not the reverse, so a shorter name such as
            // "raldalin.client" matches no entry and returns false.
            return false;
        }
    }
}

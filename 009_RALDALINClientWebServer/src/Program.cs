using System.ServiceProcess;

namespace RALDALIN.Client.WebServer
{
    static class Program
    {
        /// <summary>
        /// ProductName and VersionNum name the log files, e.g. RALDALINWebServiceV7.log, so changing
        /// them starts a new file.
        /// </summary>
        public static string ProductName = "RALDALIN";
        public static string VersionCode = "1";//拼接服务名称采用的版本号
        public static string VersionNum = "V7";//实际服务版本号

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main()
        {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new RALDALINWebService()
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}

/*
 * Windows service entry point: calls ServiceBaseDirectory.EnsureTrailingSeparator before anything
 * else, then hands a single Service1 instance to the service control manager.
 */
using System.ServiceProcess;

namespace RALDALIN.Client.Receiver
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main()
        {
            Business.Sync.Utils.ServiceBaseDirectory.EnsureTrailingSeparator();
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
			{ 
				new Service1() 
			};
            ServiceBase.Run(ServicesToRun);
        }
    }
}

/*
 * Starts the Windows service after first calling a base-directory helper.
 */
using System.ServiceProcess;

namespace RALDALIN.Client.Service
{
	static class Program
	{
		/// <summary>
		/// 应用程序的主入口点。
		/// </summary>
		static void Main()
		{
			// Must precede Run, which blocks until the service stops.
			Business.Sync.Utils.ServiceBaseDirectory.EnsureTrailingSeparator();
			ServiceBase.Run(new ServiceBase[] { new RALDALINService() });
		}
	}
}

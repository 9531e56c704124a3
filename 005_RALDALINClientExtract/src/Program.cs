using System.ServiceProcess;

using System.Configuration.Install;
using System.Collections.Concurrent;

using System.Timers;


using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.WinServiceWork;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils;
using RALDALIN.Client.Model.LANMENEX;


namespace RALDALIN.Client.Extract
{
    /// <summary>
    /// Entry point of the Windows service; all polling starts in RALDALINService.OnStart, not here.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        static void Main()
        {
            Business.Sync.Utils.ServiceBaseDirectory.EnsureTrailingSeparator();
            // Blocks until the service control manager stops the service.
            ServiceBase.Run(new RALDALINService());
        }
    }

}

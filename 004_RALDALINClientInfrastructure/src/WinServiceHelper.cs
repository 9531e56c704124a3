/*
 * Wraps a Windows service controller to start, stop, pause and continue a service, and registers
 * or removes the running program as a service. Each instance method works on the controller
 * created by, or handed to, the constructor. It first refreshes the cached status and acts only
 * from the state that allows the change. It then waits up to 30 seconds for the target state and
 * reports whether that state was reached. Static helpers list services, test whether one exists,
 * read its status and run the installers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 服务管理
    /// </summary>
    public class WinServiceHelper
    {
        /// <summary>
        /// Shared by every instance method; it is either created from a name or handed in, and
        /// Close releases it.
        /// </summary>
        private ServiceController _sc;

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="serviceName">服务名</param>
        public WinServiceHelper(string serviceName)
        {
            // Creating the controller does not check that the service exists; a missing name fails
            // later, when a property such as Status is first read.
            _sc = new ServiceController(serviceName);
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="serviceController"></param>
        public WinServiceHelper(ServiceController serviceController)
        {
            _sc = serviceController;
        }

        #endregion

        #region user define

        /// <summary>
        /// 获取所有服务
        /// </summary>
        /// <returns></returns>
        public static ServiceController[] GetAllWinServices()
        {
            // GetServices leaves out device driver services, so drivers never appear here, in
            // GetAllWinServiceNames or in getServiceState's search.
            ServiceController[] scs = ServiceController.GetServices();
            return scs;
        }
        /// <summary>
        /// 获取所有服务名称
        /// </summary>
        /// <returns></returns>
        public static string[] GetAllWinServiceNames()
        {
            List<string> names = new List<string>();
            foreach (ServiceController sc in ServiceController.GetServices())
            {
                names.Add(sc.ServiceName);
            }

            return names.ToArray();
        }
        /// <summary>
        /// 判断指定服务名是否存在
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static bool IsExistService(string serviceName)
        {
            // No lookup happens on construction; reading ServiceName below makes the controller
            // resolve the name, and any exception from that counts as not installed.
            ServiceController sc = new ServiceController(serviceName);
            try
            {
                string tmp = sc.ServiceName;

                return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// 启动服务
        /// </summary>
        /// <returns></returns>
        public bool Start()
        {
            try
            {
                // Refresh discards the cached status so the check below sees the service's current
                // state.
                _sc.Refresh();
                //如果当前服务是停止则将其启动
                if (_sc.Status == ServiceControllerStatus.Stopped)
                {
                    _sc.Start();
                }
                //如果当前服务不是停止直接返回
                else
                {
                    // Running, Paused and any pending state return false without sending a start
                    // request.
                    return false;
                }

                // WaitForStatus polls until Running or throws a TimeoutException after 30 seconds,
                // which the catch passes on; so false from the check below means the service left
                // Running after the wait ended.
                _sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
                _sc.Refresh();
                //如果当前服务已经运行则返回true；否则返回false
                if (_sc.Status == ServiceControllerStatus.Running)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 启动指定的服务
        /// </summary>
        /// <param name="serviceName">服务名</param>
        /// <returns></returns>
        public static bool Start(string serviceName)
        {
            try
            {

                // A new controller is made on each call, so this overload needs no instance; it
                // follows the same steps and gives the same results as the instance Start.
                ServiceController sc = new ServiceController(serviceName);
                sc.Refresh();
                //如果当前服务是停止则将其启动
                if (sc.Status == ServiceControllerStatus.Stopped)
                {
                    sc.Start();
                }
                //如果当前服务不是停止直接返回
                else
                {
                    return false;
                }

                sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
                sc.Refresh();
                //如果当前服务已经运行则返回true；否则返回false
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 停止服务
        /// </summary>
        /// <returns></returns>
        public bool Stop()
        {
            // Start, Pause and Continue pass exceptions on, but this method turns every one of
            // them into false, including a wait timeout or an unknown service.
            try
            {
                _sc.Refresh();
                //如果不支持Stop 则直接返回false
                if (!_sc.CanStop)
                {
                    return false;
                }
                _sc.Refresh();
                //Stop 状态可以是Running，Paused 状态
                if (_sc.Status == ServiceControllerStatus.Running || _sc.Status == ServiceControllerStatus.Paused)
                {
                    // A paused service can be stopped directly; StopPending and StartPending fall
                    // to the else branch and return false.
                    _sc.Stop();
                }
                else
                {
                    return false;
                }

                _sc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(0, 0, 30));
                _sc.Refresh();
                //如果当前服务已经停止则返回true；否则返回false
                if (_sc.Status == ServiceControllerStatus.Stopped)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                //在此次不直接抛出异常，而将其忽略 并返回 false
                return false;
            }
        }
        /// <summary>
        /// 暂停服务
        /// </summary>
        /// <returns></returns>
        public bool Pause()
        {
            try
            {
                _sc.Refresh();
                //如果不支持Pause 则直接返回false
                if (!_sc.CanPauseAndContinue)
                {
                    return false;
                }
                _sc.Refresh();
                //当前服务状态为 Running 时 才可以进行暂停操作
                if (_sc.Status == ServiceControllerStatus.Running)
                {
                    // Pause is sent only from Running; a service that is already Paused or still
                    // starting returns false.
                    _sc.Pause();
                }
                else
                {
                    return false;
                }

                _sc.WaitForStatus(ServiceControllerStatus.Paused, new TimeSpan(0, 0, 30));
                _sc.Refresh();
                //如果当前服务已经暂停则返回true；否则返回false
                if (_sc.Status == ServiceControllerStatus.Paused)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 继续服务
        /// </summary>
        /// <returns></returns>
        public bool Continue()
        {
            try
            {
                _sc.Refresh();
                //如果不支持 则直接返回false
                if (!_sc.CanPauseAndContinue)
                {
                    return false;
                }
                _sc.Refresh();
                //当前服务状态为 Paused 时 才可以进行继续操作
                if (_sc.Status == ServiceControllerStatus.Paused)
                {
                    // Continue reverses Pause, from Paused to Running, with the same 30-second
                    // wait and exception rules as Start.
                    _sc.Continue();
                }
                else
                {
                    return false;
                }

                _sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 30));
                _sc.Refresh();
                //如果当前已继续运行则返回true；否则返回false
                if (_sc.Status == ServiceControllerStatus.Running)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 向Service发送自定义命令
        /// </summary>
        /// <param name="command">128-256</param>
        public void SendCommand(int command)
        {
            try
            {
                // Commands outside 128 to 256 inclusive are ignored without error, so 127 or 257
                // does nothing and the caller cannot tell.
                if (command < 128 || command > 256)
                {
                    return;
                }

                _sc.ExecuteCommand(command);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public ServiceController ServiceController
        {
            get { return _sc; }
        }
        public void Close()
        {
            // Releases the controller that the ServiceController property also hands out, so
            // callers holding that object are affected too.
            _sc.Close();
        }
        #endregion

        #region STATIC

        /// <summary>
        /// 将本程序配置为系统服务
        /// </summary>
        /// <param name="servicePath">服务路径</param>
        /// <param name="serviceName">服务名称</param>
        /// <param name="install">是否安装 true：安装 false：卸载</param>
        /// <param name="desc">服务描述</param>
        public static void ConfigService(string servicePath, string serviceName, bool install, string desc)
        {
            // Installer设置    
            TransactedInstaller transactedInstaller = new TransactedInstaller();

            // 程序类型设置 表示 LocalSystem    
            ServiceProcessInstaller serviceProcessInstaller = new ServiceProcessInstaller()
            {
                Account = ServiceAccount.LocalSystem
            };

            // 服务设置    
            ServiceInstaller serviceInstaller = new ServiceInstaller()
            {
                DisplayName = serviceName,//服务显示名称    
                ServiceName = serviceName,//服务名称    
                Description = desc,//服务描述    
                StartType = ServiceStartMode.Automatic//自动启动服务    
            };

            // Both installers run inside one TransactedInstaller, so if Install fails in either
            // one, the changes already made are rolled back.
            transactedInstaller.Installers.Add(serviceProcessInstaller);
            transactedInstaller.Installers.Add(serviceInstaller);

            transactedInstaller.Context = new InstallContext();
            // The service installer reads assemblypath from the context as the executable to
            // register; a null path is stored as an empty string so the key is still present.
            transactedInstaller.Context.Parameters["assemblypath"] = servicePath ?? "";

            if (install)
            {
                transactedInstaller.Install(new Hashtable());
            }
            else
            {
                // Uninstall removes the service registered under the ServiceName set above.
                transactedInstaller.Uninstall(null);
            }
        }
        /// <summary>
        /// 将本程序配置为系统服务
        /// </summary>
        public static void ConfigService(string serviceName, bool install, string desc)
        {
            // The entry assembly is the executable that started the process, so the program
            // registers itself.
            string path = Assembly.GetEntryAssembly().Location;
            ConfigService(path, serviceName, install, desc);
        }
        /// <summary>
        /// 服务状态
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static ServiceControllerStatus getServiceState(string serviceName)
        {
            string searchService = serviceName;
            ServiceController[] services;
            try { services = ServiceController.GetServices(); }
            catch (NotImplementedException)
            {
                // Mono has no Service Control Manager, so no service is installed there.
                services = new ServiceController[0];
            }
            // Names are compared case-insensitively and against ServiceName only, never the
            // display name.
            var service = services.FirstOrDefault(s => s.ServiceName.ToLower() == searchService.ToLower());
            // A missing service yields default(ServiceControllerStatus), which is 0 and matches no
            // defined status because Stopped is 1; SvcState.NoInstall names that 0.
            if (service == null)
                return default(ServiceControllerStatus);
            return service.Status;
        }


        /// <summary>
        /// 服务状态：getServiceState 找不到服务时返回的 0 即“未安装”
        /// </summary>
        public static class SvcState
        {
            public const ServiceControllerStatus NoInstall = 0;
        }

        #endregion
    }
}

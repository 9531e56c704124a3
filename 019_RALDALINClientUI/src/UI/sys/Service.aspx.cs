/*
 * Shows the Windows service status page for the logged-in shop. Page_Load runs bindInfo, which
 * fills the protected fields the page markup reads: server IP, OS version, the site-wide
 * openStandAlone switch, and whether this shop is set up as standalone. It then asks
 * WinServiceHelper for the state of two services, the receiver and the shop's sync service. Both
 * go through getStateName, which writes into the same two fields, so the order of the two calls
 * decides which result each field keeps.
 */
using System;
using System.ServiceProcess;
using System.Web;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.WinServiceWork;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.UI.Utils;
using RALDALIN.SDK;

namespace RALDALIN.Client.UI.UI.sys
{
    public partial class Service : BasePage
    {
        /// <summary>
        /// Status code set by getStateName: 1 running or starting, 2 stopped or paused, 0 not
        /// installed.
        /// </summary>
        protected int serviceState;
        protected bool alone;
        protected bool isOpenStandAlone;
        protected string ip = "";
        protected string serviceStateName = "";
        /// <summary>
        /// Defaults to "否" (no) and becomes "是" (yes) only when the shop's standAlone setting is
        /// "1".
        /// </summary>
        protected string aloneName = "否";
        protected string windowsInfo = "";
        protected string receiveStateName = "";
        
        protected void Page_Load(object sender, EventArgs e)
        {
            bindInfo();
        }

        private void bindInfo()
        {
            
            //获取ip
            ip = WebHelper.GetAddressIP();
            windowsInfo = OSInfomation.GetOsVersion();
            isOpenStandAlone = WebConfigHelper.GetSiteAppSetting("openStandAlone")=="1";
            string shopId = LoginUser.getLoginShopId.ToString();
            //检查独立部署
            string standAlone = WebConfigHelper.GetAppSetting(HttpContext.Current.Server.MapPath("~/App_Data/User/" + shopId + "/Web.config"), "standAlone");
            string serviceName = ServiceHelper.GetDefaultServiceName();
            if (standAlone == "1")
            {
                alone = true;
                aloneName = "是";
                // A standalone shop checks its own service name instead of the default one.
                serviceName = LoginUser.getServiceName(false);
            }
            //监控窗口
            ServiceControllerStatus state = WinServiceHelper.getServiceState("RaldalinReveiver");
            getStateName(state);
            // Copied now because the next getStateName call overwrites serviceStateName. After
            // that, serviceState and serviceStateName describe the shop's sync service only.
            receiveStateName = serviceStateName;

            //检查服务状态
            state = WinServiceHelper.getServiceState(serviceName);
            getStateName(state);


          

        }

        private void getStateName(ServiceControllerStatus state)
        {
            switch (state)
            {
                case ServiceControllerStatus.StartPending:
                case ServiceControllerStatus.Running:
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
                // ServiceControllerStatus has exactly the seven members listed above, so this
                // branch is reached only by a value outside the enum.
                default:
                    serviceStateName = "服务未安装";
                    serviceState = 0;
                    break;
            }
        }
    }
}

/*
 * Serves AJAX calls for one logged-in shop: it reports Windows service state and machine info,
 * runs a reset batch script, and reads or writes per-shop settings in
 * App_Data/User/{shopId}/Web.config. handler dispatches the three service actions from the mth
 * request parameter. The remaining public methods each read request parameters or the shop's
 * config file and answer with JSON through WebHelper.ResponseWrite or the inherited write. The
 * settings methods come in pairs that must agree: setDBRead with getDBRead on the *_r keys, and
 * setServiceTime with GetServiceTime on the sync interval keys and their fallback values.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure;
using System.Diagnostics;
using System.ServiceProcess;
using System.Web;
using System.Net;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.UI.API;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model;
namespace RALDALIN.Client.UI.UI.sys
{
    /// <summary>
    /// Holds no per-request state apart from a fixed loopback endpoint field. Each method builds
    /// its own config path and values, so the calls do not depend on each other's order.
    /// </summary>
    public class ajax : BaseHandler
    {
        IPEndPoint ip = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 9589);
        /// <summary>
        /// Lower-cases mth before matching, so ResetService, resetservice and RESETSERVICE all
        /// reach the same case. Only these three values are dispatched here.
        /// </summary>
        public override void handler(HttpContext context)
        {
            string mth = WebHelper.GetRequestParam("mth").ToLower();
            switch (mth)
            {
                case "resetservice":
                    ResetService();
                    break;
                case "stopservice":
                    StopService();
                    break;
                case "startservice":
                    StartService();
                    break;
                // Any other mth value leaves this method without writing a response.
                default:
                    break;
            }
        }
        //重启服务
        void ResetService()
        {
            // Runs app_data/bat/reset.bat and blocks the request until the script exits, then
            // answers code 0. The JSON is written only after WaitForExit returns, so a script that
            // never ends keeps the request open.
            Process p = null;
            try
            {
                string batPath = HttpContext.Current.Server.MapPath("~/app_data/bat/reset.bat");
                p = new Process();
                p.StartInfo.FileName = batPath;
                // Passes the single argument 10 to the script. string.Format with no placeholders
                // returns the text unchanged.
                p.StartInfo.Arguments = string.Format("10");////这里是参数 
                p.StartInfo.CreateNoWindow = false;//这里设true就不会弹出cmd窗口了
                p.Start();
                p.WaitForExit();
                WebHelper.ResponseWrite(new { code = 0 }.GetJsonByObj());
            }
            catch (Exception ex)
            {
                // On failure the exception is logged and no JSON is written. StopService and
                // StartService differ here, because they also answer from their catch blocks.
                new LogHelper().WriteTraceLog(ex);
            }
        }

        //停止服务
        void StopService()
        {
            try
            {
                // Answers a success message without calling any service API. The false argument is
                // passed to ResponseWrite as given, unlike the single-argument calls elsewhere in
                // this class.
                WebHelper.ResponseWrite(new { code = 0, msg = "停止成功" }.GetJsonByObj(), false);
            }
            catch (Exception ex)
            {
                new LogHelper().WriteTraceLog(ex);
                WebHelper.ResponseWrite(new { code = 0, msg = "启动失败！(错误信息:"+ex.Message+")" }.GetJsonByObj());
            }
        }

        //启动服务
        void StartService()
        {
            try
            {
                // Answers that the feature is offline, still with code 0, so a client that checks
                // only code reads it as success.
                WebHelper.ResponseWrite(new { code = 0, msg = "此功能已下线" }.GetJsonByObj(), false);
            }
            catch (Exception ex)
            {
                new LogHelper().WriteTraceLog(ex);
                WebHelper.ResponseWrite(new { code = 0, msg = "启动失败！(错误信息:" + ex.Message + ")" }.GetJsonByObj());
            }
        }

        /// <summary>
        /// 安装系统服务
        /// </summary>
        public void installservice()
        {
            // Returns the offline message with code 0 and performs no other work.
            WebHelper.ResponseWrite(new { code = 0, msg = "此功能已下线！" }.GetJsonByObj());
        }

        /// <summary>
        /// 卸载系统服务
        /// </summary>
        public void uninstallservice()
        {
            WebHelper.ResponseWrite(new { code = 0, msg = "此功能已下线" }.GetJsonByObj());
        }

        /// <summary>
        /// 重启信息接收服务
        /// </summary>
        public void resetReceiverHandler()
        {
            // Writes whatever resetReceiver returns, so a caller that needs the JSON string
            // without writing a response can call resetReceiver directly.
            WebHelper.ResponseWrite(resetReceiver());
        }

        /// <summary>
        /// Builds the offline reply with code 0. If serialization throws, the catch returns code 0
        /// with an empty msg instead.
        /// </summary>
        public string resetReceiver()
        {
            try
            {
                return new { code = 0, msg = "此功能已下线" }.GetJsonByObj();
            }
            catch
            {
                return new { code = 0, msg = "" }.GetJsonByObj();
            }
        }

        /// <summary>
        /// 设置数据库
        /// </summary>
        public void setDBRead()
        {
            // Each shop has its own Web.config in a subfolder named by its shop id. For shop 12,
            // the path is the User folder followed by 12/Web.config.
            string folder = HttpContext.Current.Server.MapPath("~/App_Data/User/");
            string path = string.Format("{0}{1}/Web.config", folder, LoginUser.getLoginShopId);

            string sqlHost = WebHelper.GetRequestParam("dbserver").Trim();
            // The four read-database settings are saved under *_r keys before the connection is
            // validated. A failed ValidateConn therefore leaves these values written, while
            // SyncToolDB_r keeps its previous string.
            WebConfigHelper.SetAppSetting(path, "dbserver_r", sqlHost.ToString());

            string sqlUser = WebHelper.GetRequestParam("dbuser").Trim();
            WebConfigHelper.SetAppSetting(path, "dbuser_r", sqlUser.ToString());

            string sqlPwd = WebHelper.GetRequestParam("dbpsw").Trim();
            WebConfigHelper.SetAppSetting(path, "dbpsw_r", sqlPwd.ToString());

            string sqldbname = WebHelper.GetRequestParam("dbname").Trim();
            WebConfigHelper.SetAppSetting(path, "dbname_r", sqldbname.ToString());

            // The database type comes from the shop's erpdbtype setting, with SQLServer as the
            // fallback passed to ToEnum. GetConnStr uses it to format the connection string.
            FactoryDBType dbType = WebConfigHelper.GetAppSetting(path, "erpdbtype").ToEnum<FactoryDBType>(FactoryDBType.SQLServer);

            string dbConetentString = "";
            // An empty host skips validation entirely. In that case an empty SyncToolDB_r
            // connection string is stored, replacing any earlier one.
            if (!string.IsNullOrEmpty(sqlHost))
            {
                // Validation failure throws ApiException with a user-facing message. Nothing after
                // this point runs, so the connection string is not touched and no success JSON is
                // written.
                if (!DataBaseHelper.ValidateConn(sqlHost, sqlUser, sqlPwd, sqldbname))
                {
                    throw new ApiException("数据库连接信息错误，请确认相关信息后重新输入");
                }

                dbConetentString = DataBaseHelper.GetConnStr(sqlHost, sqlUser, sqlPwd, sqldbname, dbType);
                // Renames the exact Name=RALDALIN; segment of the generated string to
                // Name=RALDALIN_r;. Replace is case-sensitive and leaves the string unchanged when
                // that segment is absent.
                dbConetentString = dbConetentString.Replace("Name=RALDALIN;", "Name=RALDALIN_r;");

            }
            // Saved last, under the connection-string name SyncToolDB_r, after all four app
            // settings.
            WebConfigHelper.SetConnectionString(path, dbConetentString, "SyncToolDB_r");
            WebHelper.ResponseWrite(new { code = 0, message = "设置成功" }.GetJsonByObj());
        }
        /// <summary>
        /// Reads back the same four *_r keys that setDBRead stores. It returns them in the
        /// dbserver/dbuser/dbpsw/dbname shape the setter accepts as request parameters.
        /// </summary>
        public void getDBRead()
        {
            string folder = HttpContext.Current.Server.MapPath("~/App_Data/User/");
            string path = string.Format("{0}{1}/Web.config", folder, LoginUser.getLoginShopId);

            string sqlHost = WebConfigHelper.GetAppSetting(path, "dbserver_r");
            string sqlUser = WebConfigHelper.GetAppSetting(path, "dbuser_r");
            string sqlPwd = WebConfigHelper.GetAppSetting(path, "dbpsw_r");
            string sqldbname = WebConfigHelper.GetAppSetting(path, "dbname_r");
            var _result = new { dbserver = sqlHost, dbuser = sqlUser, dbpsw = sqlPwd, dbname = sqldbname };
            write(_result, true);
        }

        /// <summary>
        /// 保存定时服务设置
        /// </summary>
        public void setServiceTime()
        {
            //商品信息
            string folder = HttpContext.Current.Server.MapPath("~/App_Data/User/");
            // Every interval is parsed from the request with ToInt32IfNull and saved as integer
            // text. The fallback passed to each call equals the one GetServiceTime shows for an
            // empty setting. For example, when isSyncUpdateProduct falls back, 2 is saved and
            // later read back as 2.
            string path = string.Format("{0}{1}/Web.config", folder, LoginUser.getLoginShopId);
            int isSyncProduct = WebHelper.GetRequestParam("isSyncProduct").ToInt32IfNull(1);
            WebConfigHelper.SetAppSetting(path, "isSyncProduct", isSyncProduct.ToString());

            int isSyncUpdateProduct = WebHelper.GetRequestParam("isSyncUpdateProduct").ToInt32IfNull(2);
            WebConfigHelper.SetAppSetting(path, "isSyncUpdateProduct", isSyncUpdateProduct.ToString());

            int isSyncDeleteProduct = WebHelper.GetRequestParam("isSyncDeleteProduct").ToInt32IfNull(10);
            WebConfigHelper.SetAppSetting(path, "isSyncDeleteProduct", isSyncDeleteProduct.ToString());

            int isSyncProductBasePrice = WebHelper.GetRequestParam("isSyncProductBasePrice").ToInt32IfNull(1);
            WebConfigHelper.SetAppSetting(path, "isSyncProductBasePrice", isSyncProductBasePrice.ToString());

            int isSyncProductPrice = WebHelper.GetRequestParam("isSyncProductPrice").ToInt32IfNull(1);
            WebConfigHelper.SetAppSetting(path, "isSyncProductPrice", isSyncProductPrice.ToString());

            int isSyncPriceTrace = WebHelper.GetRequestParam("isSyncPriceTrace").ToInt32IfNull(2);
            WebConfigHelper.SetAppSetting(path, "isSyncPriceTrace", isSyncPriceTrace.ToString());
            //仓库信息 

            int isSyncStorage = WebHelper.GetRequestParam("isSyncStorage").ToInt32IfNull(1);
            WebConfigHelper.SetAppSetting(path, "isSyncStorage", isSyncStorage.ToString());

            int isSyncUpdateStorage = WebHelper.GetRequestParam("isSyncUpdateStorage").ToInt32IfNull(10);
            WebConfigHelper.SetAppSetting(path, "isSyncUpdateStorage", isSyncUpdateStorage.ToString());

            int isSyncDeleteStorage = WebHelper.GetRequestParam("isSyncDeleteStorage").ToInt32IfNull(5);
            WebConfigHelper.SetAppSetting(path, "isSyncDeleteStorage", isSyncDeleteStorage.ToString());

            int isSyncStock = WebHelper.GetRequestParam("isSyncStock").ToInt32IfNull(1);
            WebConfigHelper.SetAppSetting(path, "isSyncStock", isSyncStock.ToString());
            //往来单位
            int isSyncCustomer = WebHelper.GetRequestParam("isSyncCustomer").ToInt32IfNull(1);
            WebConfigHelper.SetAppSetting(path, "isSyncCustomer", isSyncCustomer.ToString());

            int isSyncUpdateCustomer = WebHelper.GetRequestParam("isSyncUpdateCustomer").ToInt32IfNull(1);
            WebConfigHelper.SetAppSetting(path, "isSyncUpdateCustomer", isSyncUpdateCustomer.ToString());

            int isSyncDeleteCustomer = WebHelper.GetRequestParam("isSyncDeleteCustomer").ToInt32IfNull(5);
            WebConfigHelper.SetAppSetting(path, "isSyncDeleteCustomer", isSyncDeleteCustomer.ToString());

            //供应商
            int isSyncSupplier = WebHelper.GetRequestParam("isSyncSupplier").ToInt32IfNull(1);
            WebConfigHelper.SetAppSetting(path, "isSyncSupplier", isSyncSupplier.ToString());

            int isSyncUpdateSupplier = WebHelper.GetRequestParam("isSyncUpdateSupplier").ToInt32IfNull(3);
            WebConfigHelper.SetAppSetting(path, "isSyncUpdateSupplier", isSyncUpdateSupplier.ToString());

            int isSyncDeleteSupplier = WebHelper.GetRequestParam("isSyncDeleteSupplier").ToInt32IfNull(10);
            WebConfigHelper.SetAppSetting(path, "isSyncDeleteSupplier", isSyncDeleteSupplier.ToString());

            //职员
            int isSyncEmployee = WebHelper.GetRequestParam("isSyncEmployee").ToInt32IfNull(1);
            WebConfigHelper.SetAppSetting(path, "isSyncEmployee", isSyncEmployee.ToString());

            int isSyncUpdateEmployee = WebHelper.GetRequestParam("isSyncUpdateEmployee").ToInt32IfNull(3);
            WebConfigHelper.SetAppSetting(path, "isSyncUpdateEmployee", isSyncUpdateEmployee.ToString());

            int isSyncDeleteEmployee = WebHelper.GetRequestParam("isSyncDeleteEmployee").ToInt32IfNull(5);
            WebConfigHelper.SetAppSetting(path, "isSyncDeleteEmployee", isSyncDeleteEmployee.ToString());

            int isSyncOrderCallBack = WebHelper.GetRequestParam("isSyncOrderCallBack").ToInt32IfNull(10);
            WebConfigHelper.SetAppSetting(path, "isSyncOrderCallBack", isSyncOrderCallBack.ToString());

            int isSyncReturnedOrderCallBack = WebHelper.GetRequestParam("isSyncReturnedOrderCallBack").ToInt32IfNull(10);
            WebConfigHelper.SetAppSetting(path, "isSyncReturnedOrderCallBack", isSyncReturnedOrderCallBack.ToString());

            int isSyncOrderPayState = WebHelper.GetRequestParam("isSyncOrderPayState").ToInt32IfNull(15);
            WebConfigHelper.SetAppSetting(path, "isSyncOrderPayState", isSyncOrderPayState.ToString());

            int isSyncOrderStopOutStorage = WebHelper.GetRequestParam("isSyncOrderStopOutStorage").ToInt32IfNull(15);
            WebConfigHelper.SetAppSetting(path, "isSyncOrderStopOutStorage", isSyncOrderStopOutStorage.ToString());

            int isUpInStock = WebHelper.GetRequestParam("isUpInStock").ToInt32IfNull(5);
            // The two upload intervals arrive as isUpInStock and isUpOutStock but are stored under
            // t_extractupinstock and t_extractupoutstock. GetServiceTime reads those keys and
            // reports them with the request names as keyword.
            WebConfigHelper.SetAppSetting(path, "t_extractupinstock", isUpInStock.ToString());

            int isUpOutStock = WebHelper.GetRequestParam("isUpOutStock").ToInt32IfNull(5);
            WebConfigHelper.SetAppSetting(path, "t_extractupoutstock", isUpOutStock.ToString());
            // Answers only after all 25 settings are written. There is no try block, so an
            // exception from any SetAppSetting stops the sequence partway, leaving the earlier
            // keys saved and writing no reply.
            WebHelper.ResponseWrite(new { code = 0, msg = "已设置" }.GetJsonByObj());

        }

        /// <summary>
        /// 运行信息
        /// </summary>
        public void GetRunTimeInfo()
        {
            // This local ip is the client address from GetAddressIP. It hides the class's ip field
            // inside this method.
            string ip = WebHelper.GetAddressIP();
            string osInfo = OSInfomation.GetOsVersion();
            // isStandAlone reflects the site-wide openStandAlone setting, while userIsStandAlone
            // below comes from the shop's own config. Only the shop value changes which sync
            // service is queried.
            var isStandAlone = WebConfigHelper.GetSiteAppSetting("openStandAlone") == "1";
            string loginshopid = LoginUser.getLoginShopId.ToString();
            var userIsStandAlone = WebConfigHelper.GetAppSetting(HttpContext.Current.Server.MapPath("~/App_Data/User/" + loginshopid + "/Web.config"), "standAlone");

            var receiverName = "RaldalinReveiver";
            var syncServiceName = RALDALIN.Client.Business.Sync.WinServiceWork.ServiceHelper.GetDefaultServiceName();
            // When the shop's standAlone setting is exactly 1, the sync service name comes from
            // LoginUser.getServiceName() instead of ServiceHelper's default. Any other value,
            // including empty, keeps the default name.
            if (userIsStandAlone == "1")
            {
                syncServiceName = LoginUser.getServiceName();
            }

            // Both services are looked up by name on every call, so the reply reflects their state
            // at request time. Each lookup yields the code-and-text pair from GetServiceStateInfo.
            var _result = new { ip, osInfo, isStandAlone, receiver = GetServiceStateInfo(receiverName), syncService = GetServiceStateInfo(syncServiceName) };
            write(_result, true);
        }

        /// <summary>
        /// 获取服务运行状态
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        object GetServiceStateInfo(string serviceName)
        {
            // Collapses the controller status into a numeric code and a text label: 1 for running,
            // 2 for not running, 0 for not installed.
            ServiceControllerStatus state = WinServiceHelper.getServiceState(serviceName);
            string serviceStateInfo = "";
            int serviceState = 0;
            // StartPending counts as running. Every other pending or paused state counts as not
            // running, so a service in ContinuePending reports code 2.
            switch (state)
            {
                case ServiceControllerStatus.StartPending:
                case ServiceControllerStatus.Running:
                    {
                        serviceStateInfo = "运行中";
                        serviceState = 1;
                    }
                    break;
                case ServiceControllerStatus.Stopped:
                case ServiceControllerStatus.StopPending:
                case ServiceControllerStatus.ContinuePending:
                case ServiceControllerStatus.PausePending:
                case ServiceControllerStatus.Paused:
                    {
                        serviceStateInfo = "未运行";
                        serviceState = 2;
                    }
                    break;
                // Reached only by a status outside the seven ServiceControllerStatus members. Such
                // a status is reported as not installed, with code 0.
                default:
                    {
                        serviceStateInfo = "服务未安装";
                        serviceState = 0;
                    }
                    break;
            }

            return new { serviceStateInfo, serviceState };
        }

        /// <summary>
        /// 获取定时服务设置
        /// </summary>
        public void GetServiceTime()
        {
            //商品信息
            string folder = HttpContext.Current.Server.MapPath("~/App_Data/User/");
            // Reads, as raw strings, the same per-shop keys that setServiceTime writes. An empty
            // value is replaced below by the same fallback setServiceTime uses, so unsaved
            // settings show the default interval.
            string path = string.Format("{0}{1}/Web.config", folder, LoginUser.getLoginShopId);
            string isSyncProduct = WebConfigHelper.GetAppSetting(path, "isSyncProduct");
            string isSyncUpdateProduct = WebConfigHelper.GetAppSetting(path, "isSyncUpdateProduct");
            string isSyncDeleteProduct = WebConfigHelper.GetAppSetting(path, "isSyncDeleteProduct");
            string isSyncProductBasePrice = WebConfigHelper.GetAppSetting(path, "isSyncProductBasePrice");
            string isSyncProductPrice = WebConfigHelper.GetAppSetting(path, "isSyncProductPrice");
            string isSyncPriceTrace = WebConfigHelper.GetAppSetting(path, "isSyncPriceTrace");

            //仓库信息   
            string isSyncStorage = WebConfigHelper.GetAppSetting(path, "isSyncStorage");
            string isSyncUpdateStorage = WebConfigHelper.GetAppSetting(path, "isSyncUpdateStorage");
            string isSyncDeleteStorage = WebConfigHelper.GetAppSetting(path, "isSyncDeleteStorage");
            string isSyncStock = WebConfigHelper.GetAppSetting(path, "isSyncStock");

            //往来单位
            string isSyncCustomer = WebConfigHelper.GetAppSetting(path, "isSyncCustomer");
            string isSyncUpdateCustomer = WebConfigHelper.GetAppSetting(path, "isSyncUpdateCustomer");
            string isSyncDeleteCustomer = WebConfigHelper.GetAppSetting(path, "isSyncDeleteCustomer");

            //供应商
            string isSyncSupplier = WebConfigHelper.GetAppSetting(path, "isSyncSupplier");
            string isSyncUpdateSupplier = WebConfigHelper.GetAppSetting(path, "isSyncUpdateSupplier");
            string isSyncDeleteSupplier = WebConfigHelper.GetAppSetting(path, "isSyncDeleteSupplier");

            //职员
            string isSyncEmployee = WebConfigHelper.GetAppSetting(path, "isSyncEmployee");
            string isSyncUpdateEmployee = WebConfigHelper.GetAppSetting(path, "isSyncUpdateEmployee");
            string isSyncDeleteEmployee = WebConfigHelper.GetAppSetting(path, "isSyncDeleteEmployee");

            string isSyncOrderCallBack = WebConfigHelper.GetAppSetting(path, "isSyncOrderCallBack");
            string isSyncOrderPayState = WebConfigHelper.GetAppSetting(path, "isSyncOrderPayState");
            string isSyncOrderStopOutStorage = WebConfigHelper.GetAppSetting(path, "isSyncOrderStopOutStorage");
            string isSyncReturnedOrderCallBack = WebConfigHelper.GetAppSetting(path, "isSyncReturnedOrderCallBack");

            string isUpInStock = WebConfigHelper.GetAppSetting(path, "t_extractupinstock");
            string isUpOutStock = WebConfigHelper.GetAppSetting(path, "t_extractupoutstock");

            // The shop's authority JSON decides which rows are visible. Each auth flag counts as
            // on only when it equals the string 1.
            Model.APIResult.Authority auth = LoginUser.GetLoginShop.EcshopAuthorityText.ParseFormJson<Model.APIResult.Authority>();
            // isV1 is true when any of the A8, V1, V3 or HH checks passes. It gates the base-price
            // row.
            bool isV1 = LoginUser.IsA8() || LoginUser.IsV1() || LoginUser.IsV3() || LoginUser.IsHH();
            // The price group is visible whenever isV1 is true; otherwise it is visible unless
            // IsFZ or IsYY is true. For example, a shop that is both FZ and V3 still sees the
            // group.
            bool isShowProductShow = isV1 ? true : !LoginUser.IsFZ() && !LoginUser.IsYY();

            List<ServiceTimeResult> data = new List<ServiceTimeResult>();
            // Each group's showState is the OR of its rows' auth flags. With isSyncProduct 0 and
            // isSyncUpdateProduct 1, the product group shows with only the 修改 row visible. The
            // keyword literals match the request parameter names that setServiceTime reads.
            data.Add(new ServiceTimeResult()
            {
                name = "商品",
                showState = auth.isSyncProduct == "1" || auth.isSyncUpdateProduct == "1" || auth.isSyncDeleteProduct == "1",
                item = new List<ServiceTimeItemResult>() { 
                  new ServiceTimeItemResult(){name="新增",time=string.IsNullOrEmpty(isSyncProduct)?"1":isSyncProduct,show=auth.isSyncProduct=="1",keyword="isSyncProduct"},
                  new ServiceTimeItemResult(){name="修改",time=string.IsNullOrEmpty(isSyncUpdateProduct)?"2":isSyncUpdateProduct,show=auth.isSyncUpdateProduct=="1",keyword="isSyncUpdateProduct"},
                  new ServiceTimeItemResult(){name="删除",time=string.IsNullOrEmpty(isSyncDeleteProduct)?"10":isSyncDeleteProduct,show=auth.isSyncDeleteProduct=="1",keyword="isSyncDeleteProduct"},
                }
            });
            // The price group's visibility comes from isShowProductShow rather than auth. Its
            // base-price row uses isV1, while the other two rows use their own auth flags.
            data.Add(new ServiceTimeResult()
            {
                name = "价格同步",
                showState = isShowProductShow,
                item = new List<ServiceTimeItemResult>() { 
                  new ServiceTimeItemResult(){name="基础价格",time=string.IsNullOrEmpty(isSyncProductBasePrice)?"1":isSyncProductBasePrice,show=isV1,keyword="isSyncProductBasePrice"},
                  new ServiceTimeItemResult(){name="预设售价",time=string.IsNullOrEmpty(isSyncProductPrice)?"1":isSyncProductPrice,show=auth.isSyncProductPrice=="1",keyword="isSyncProductPrice"},
                  new ServiceTimeItemResult(){name="价格跟踪",time=string.IsNullOrEmpty(isSyncPriceTrace)?"2":isSyncPriceTrace,show= auth.isSyncPriceTrace=="1",keyword="isSyncPriceTrace"},
                }
            });
            data.Add(new ServiceTimeResult()
            {
                name = "仓库同步",
                showState = auth.isSyncStorage == "1" || auth.isSyncUpdateStorage == "1" || auth.isSyncDeleteStorage == "1" || auth.isSyncStock == "1",
                item = new List<ServiceTimeItemResult>() { 
                  new ServiceTimeItemResult(){name="新增",time=string.IsNullOrEmpty(isSyncStorage)?"1":isSyncStorage,show=auth.isSyncStorage=="1",keyword="isSyncStorage"},
                  new ServiceTimeItemResult(){name="修改",time=string.IsNullOrEmpty(isSyncUpdateStorage)?"10":isSyncUpdateStorage,show=auth.isSyncUpdateStorage=="1",keyword="isSyncUpdateStorage"},
                  new ServiceTimeItemResult(){name="删除",time=string.IsNullOrEmpty(isSyncDeleteStorage)?"5":isSyncDeleteStorage,show=auth.isSyncDeleteStorage=="1",keyword="isSyncDeleteStorage"},
                  new ServiceTimeItemResult(){name="库存同步",time=string.IsNullOrEmpty(isSyncStock)?"1":isSyncStock,show=auth.isSyncStock=="1",keyword="isSyncStock"},
                }
            });
            data.Add(new ServiceTimeResult()
            {
                name = "往来单位",
                showState = auth.isSyncCustomer == "1" || auth.isSyncUpdateCustomer == "1" || auth.isSyncDeleteCustomer == "1",
                item = new List<ServiceTimeItemResult>() { 
                  new ServiceTimeItemResult(){name="新增",time=string.IsNullOrEmpty(isSyncCustomer)?"1":isSyncCustomer,show=auth.isSyncCustomer=="1",keyword="isSyncCustomer"},
                  new ServiceTimeItemResult(){name="修改",time=string.IsNullOrEmpty(isSyncUpdateCustomer)?"1":isSyncUpdateCustomer,show=auth.isSyncUpdateCustomer=="1",keyword="isSyncUpdateCustomer"},
                  new ServiceTimeItemResult(){name="删除",time=string.IsNullOrEmpty(isSyncDeleteCustomer)?"5":isSyncDeleteCustomer,show=auth.isSyncDeleteCustomer=="1",keyword="isSyncDeleteCustomer"},
                }
            });
            data.Add(new ServiceTimeResult()
            {
                name = "供应商",
                showState = auth.isSyncSupplier == "1" || auth.isSyncUpdateSupplier == "1" || auth.isSyncDeleteSupplier == "1",
                item = new List<ServiceTimeItemResult>() { 
                  new ServiceTimeItemResult(){name="新增",time=string.IsNullOrEmpty(isSyncSupplier)?"1":isSyncSupplier,show=auth.isSyncSupplier=="1",keyword="isSyncSupplier"},
                  new ServiceTimeItemResult(){name="修改",time=string.IsNullOrEmpty(isSyncUpdateSupplier)?"3":isSyncUpdateSupplier,show=auth.isSyncUpdateSupplier=="1",keyword="isSyncUpdateSupplier"},
                  new ServiceTimeItemResult(){name="删除",time=string.IsNullOrEmpty(isSyncDeleteSupplier)?"10":isSyncDeleteSupplier,show=auth.isSyncDeleteSupplier=="1",keyword="isSyncDeleteSupplier"},
                }
            });
            data.Add(new ServiceTimeResult()
            {
                name = "职员",
                showState = auth.isSyncEmployee == "1" || auth.isSyncUpdateEmployee == "1" || auth.isSyncDeleteEmployee == "1",
                item = new List<ServiceTimeItemResult>() { 
                  new ServiceTimeItemResult(){name="新增",time=string.IsNullOrEmpty(isSyncEmployee)?"1":isSyncEmployee,show=auth.isSyncEmployee=="1",keyword="isSyncEmployee"},
                  new ServiceTimeItemResult(){name="修改",time=string.IsNullOrEmpty(isSyncUpdateEmployee)?"3":isSyncUpdateEmployee,show=auth.isSyncUpdateEmployee=="1",keyword="isSyncUpdateEmployee"},
                  new ServiceTimeItemResult(){name="删除",time=string.IsNullOrEmpty(isSyncDeleteEmployee)?"5":isSyncDeleteEmployee,show=auth.isSyncDeleteEmployee=="1",keyword="isSyncDeleteEmployee"},
                }
            });
            // The order group shows when isSyncOrder, isSyncOrderCallBack or isSyncCancel is 1,
            // but all three rows are shown by isSyncOrderCallBack alone. So with only isSyncOrder
            // on, the group shows with no visible rows. The stop-out-storage keyword is taken from
            // the EnumIdentification member name rather than a literal.
            data.Add(new ServiceTimeResult()
            {
                name = "订单",
                showState = auth.isSyncOrder == "1" || auth.isSyncOrderCallBack == "1" || auth.isSyncCancel == "1",
                item = new List<ServiceTimeItemResult>() { 
                  new ServiceTimeItemResult(){name="订单发货状态",time=string.IsNullOrEmpty(isSyncOrderCallBack)?"10":isSyncOrderCallBack,show=auth.isSyncOrderCallBack=="1",keyword="isSyncOrderCallBack"},
                  new ServiceTimeItemResult(){name="订单收款状态",time=string.IsNullOrEmpty(isSyncOrderPayState)?"15":isSyncOrderPayState,show=auth.isSyncOrderCallBack=="1",keyword="isSyncOrderPayState"},
                  new ServiceTimeItemResult(){name="订单终止状态",time=string.IsNullOrEmpty(isSyncOrderStopOutStorage)?"15":isSyncOrderStopOutStorage,show=auth.isSyncOrderCallBack=="1",keyword=EnumIdentification.IsSyncOrderStopOutStorage.ToString()},
                }
            });
            data.Add(new ServiceTimeResult()
            {
                name = "退货单",
                showState = auth.isSyncReturnedOrder == "1" || auth.isSyncReturnedOrderCallBack == "1",
                item = new List<ServiceTimeItemResult>() { 
                  new ServiceTimeItemResult(){name="退货单收货状态",time=string.IsNullOrEmpty(isSyncReturnedOrderCallBack)?"10":isSyncReturnedOrderCallBack,show=auth.isSyncReturnedOrderCallBack=="1",keyword="isSyncReturnedOrderCallBack"},
                }
            });
            // Upload rows read the t_extract* keys but report the request names isUpInStock and
            // isUpOutStock as keyword. A save built from these keywords therefore lands back on
            // the same keys through setServiceTime.
            data.Add(new ServiceTimeResult()
            {
                name = "数据上载",
                showState = auth.isUpInStock == "1" || auth.isUpOutStock == "1",
                item = new List<ServiceTimeItemResult>() { 
                  new ServiceTimeItemResult(){name="入库类单据",time=string.IsNullOrEmpty(isUpInStock)?"5":isUpInStock,show=auth.isUpInStock=="1",keyword="isUpInStock"},
                  new ServiceTimeItemResult(){name="出库类单据",time=string.IsNullOrEmpty(isUpOutStock)?"5":isUpOutStock,show=auth.isUpOutStock=="1",keyword="isUpOutStock"},
                }
            });
            // Groups are written in a fixed order: products, prices, storage, customers,
            // suppliers, employees, orders, returns, uploads.
            write(data, true);
        }

        /// <summary>
        /// 定时服务清除
        /// </summary>
        public void GetClearList()
        {
            // The clear list comes from the RaldalinModuleXMLHelper singleton and is written as
            // returned.
            List<ClearList> result = RaldalinModuleXMLHelper.Instance().GetClearList();
            write(result, true);
        }

        /// <summary>
        /// Holds one group of interval rows for GetServiceTime. showState is the group-level
        /// visibility flag, computed separately from the rows' show values.
        /// </summary>
        internal class ServiceTimeResult
        {
            public string name { get; set; }
            public bool showState { get; set; }
            public List<ServiceTimeItemResult> item { get; set; }
        }
        /// <summary>
        /// Holds one interval row. time is the stored text or its fallback, show is the row's own
        /// visibility flag, and keyword names the setting the row edits.
        /// </summary>
        internal class ServiceTimeItemResult
        {
            public string name { get; set; }
            public string time { get; set; }
            public bool show { get; set; }
            public string keyword { get; set; }
        }
    }
}

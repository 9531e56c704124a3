using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.WinServiceWork;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using Timer = System.Timers.Timer;
using ThreadState = System.Threading.ThreadState;

namespace RALDALIN.Client.Service
{
    /// <summary>
    /// 全程通服务处理
    /// </summary>
    public class RALDALINService : ServiceBase
    {
        #region 变量
      
        #region 外部传入路径
        /// <summary>
        /// Socket Key
        /// </summary>
        public const string clientSocketKey = "YOUR_SOCKET_KEY";

        /// <summary>
        /// 应用键值
        /// </summary>
        public const string clientSocketAppKey = "YOUR_APP_KEY";
        #endregion

        private Timer timer1;
        private Timer timerFull;
        private Timer timerGetDeleteEcShop;
        private Timer timerNoticeServer;
        private Timer timerDeleteNotice;
        private Timer timerDeleteOldOrder;
        private static object _obj = new object();
        #endregion

        #region 构造处理
        private void InitializeComponent()
        {
            ServiceName = "RALDALINClientService";
        }

        public RALDALINService()
        {
        }
        protected override void OnStart(string[] args)
        {
            var minWorker = WebConfigHelper.GetSiteAppSetting("MinWorker").ToInt32IfNull(10);
            int minIOC = minWorker;
            ThreadPool.SetMinThreads(minWorker, minIOC);
               
            SyncTimeConfig.initTime();
            writeLog("***全程通启动服务" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            startTimer();//将方法插入计时器
            startTimerFull();//将方法插入全量更新计时器
            startGetDeleteEcShop(); //获取商城删除的对象
            startNoticeServerTimer();//开启服务器主动通知服务器计时器
            startDeleteNoticeTimer();//删除过期通知
            startDeleteOldOrder();//清除历史单据记录
            writeLog("全程通启动服务完成" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        protected void setService()
        {
            Process p = null;
            try
            {
                String systemPathStr = Path.Combine(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "App_Data","bat");
                p = new Process();
                p.StartInfo.WorkingDirectory = systemPathStr;
                p.StartInfo.FileName = "setService.bat";
                p.StartInfo.Arguments = string.Format("{0}", "10");
                p.StartInfo.CreateNoWindow = false;
                p.Start();
                p.WaitForExit();
            }
            catch (Exception ex)
            {
                writeLog(string.Format("Exception Occurred :{0},{1}", ex.Message, ex.StackTrace.ToString()));
            }
        }
        protected override void OnStop()
        {
            writeLog("***全程通停止服务" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            if (this.timer1 != null) { this.timer1.Stop(); }
            if (this.timerFull != null) { this.timerFull.Stop(); }
            if (this.timerGetDeleteEcShop != null) { this.timerGetDeleteEcShop.Stop(); }
            if (timerNoticeServer != null) { timerNoticeServer.Stop(); }
            if (timerDeleteNotice != null) { timerDeleteNotice.Stop(); }
            if (timerDeleteOldOrder != null) { timerDeleteOldOrder.Stop(); }
        }

        public void writeLog(string info)
        {
            lock (this)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "全程通同步服务--新方案";
                log.Content.AppendNewLine(info);
                log.WriteLog(LogType.Loggers);
            }
        }
        #endregion

        #region 同步服务
        /// <summary>
        /// 开启计时器
        /// </summary>
        public void startTimer()
        {
            timer1 = new System.Timers.Timer();
            timer1.Interval = 60000;
            timer1.Elapsed += new ElapsedEventHandler(timer1_Elapsed);
            timer1.Enabled = true;
            timer1.Start();
            ThreadPool.QueueUserWorkItem(state =>
            {
                InitWorkList(true);
            });
        }

        /// <summary>
        /// 计时器事件
        /// 方法的第二个参数e比较特殊,
        /// 它表示当前处罚的事件,因为System.Timers.Timer类可以处理多个计时事件,
        /// 但我们这里只用到了一个,所以不需要判断.
        /// </summary>
        private void timer1_Elapsed(object sender, ElapsedEventArgs e)
        {
            startToJob();
        }

        public string getIsStandAlone()
        {
            //RALDALIN.Client.Service.(\d{1,}).exe
            FileInfo fileInfo = new FileInfo(GetType().Assembly.Location);
            Regex reg = new Regex(@"RALDALIN.Client.Service.(\d{1,}).exe", RegexOptions.IgnoreCase);
            if (reg.IsMatch(fileInfo.Name))
            {
                Match m = reg.Match(fileInfo.Name);
                if (m.Groups.Count < 2)
                {
                    return "";
                }
                return m.Groups[1].Value;
            }
            return "";
        }

        /// <summary>
        /// 初始化工作列表
        /// </summary>
        /// <param name="isSyncSql"></param>
        public void InitWorkList(bool isSyncSql)
        {
            try
            {
                List<string> userList = _getShopList();
                
                if (userList == null || !userList.Any()) { return;}
                foreach (string shop in userList) 
                {
                    //创建线程进行同步操作
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try
                        {
                            //同步操作
                            SyncInvoke(shop, isSyncSql);
                        }
                        catch (Exception ex)
                        {
                            writeLog(ex, "用户:" + shop);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                writeLog(ex, "全程通同步服务--新方案");
            }
        }

        private List<string> _getShopList()
        {
            List<string> newUserList = new List<string>();
            List<string> userList = FileHelper.GetUserList();
            string id = getIsStandAlone();
            
            if (!string.IsNullOrEmpty(id))
            {
                userList = new List<string>();
                userList.Add(id);
            }
            if (userList == null || userList.Count < 1)
            {
                return newUserList;
            }

            if (string.IsNullOrEmpty(id))
            {
                for (int i = userList.Count - 1; i >= 0; i--)
                {
                    if (WebConfigHelper.GetappSettings(userList[i], "standAlone") == "1")
                    {
                        userList.RemoveAt(i);
                    }
                }
            }

            foreach (var item in userList)
            {
                if (WebConfigHelper.GetappSettings(item, "IsSetting") == "1")
                {
                    newUserList.Add(item);
                }
            }
            return newUserList;
        }

        private RaldalinConfig GetConfig(IDataBase db, string shopId)
        {
            RaldalinConfig config = null;
            try
            {
                config = new RaldalinDal().GetRaldalinConfig(db, shopId);
            }
            catch
            {
            }
            return config;
        }


        public void writeLog(Exception ex, string desc)
        {
            lock (this)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = desc;
                log.WriteTraceLog(ex);
                log.WriteLog(LogType.Exceptions);
            }
        }
        /// <summary>
        /// 开启轮询计时器
        /// </summary>
        public void startToJob()
        {
            //创建线程进行数据同步服务
            ThreadPool.QueueUserWorkItem(state=>
            {
                InitWorkList(false);
            });
        }
        #endregion

        #region 全量同步服务
        /// <summary>
        /// 开启计时器--一个小时更新服务
        /// </summary>
        public void startTimerFull()
        {
            timerFull = new System.Timers.Timer();
            timerFull.Interval = 3600000;//1小时
            timerFull.Elapsed += new ElapsedEventHandler(timerFull_Elapsed);
            timerFull.Enabled = true;
            timerFull.Start();
          
        }
        /// <summary>
        /// 计时器事件2
        /// </summary>
        private void timerFull_Elapsed(object sender, ElapsedEventArgs e)
        {
             //创建线程进行数据同步服务
            ThreadPool.QueueUserWorkItem(state=>
            {
                 InitFullOrderWorkList();
            });
        }
        /// <summary>
        /// 初始化全量更新同步服务列表
        /// </summary>
        public void InitFullOrderWorkList()
        {
            try
            {
               
                List<string> userList = _getShopList();
                if (userList == null || !userList.Any()) { return;}

                foreach (string shop in userList)
                {
                    //创建线程进行同步操作
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try
                        {
                            //同步操作
                            SyncFullOrderInvoke(shop);
                        }
                        catch (Exception ex)
                        {
                            writeLog(ex, "用户:" + shop);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                writeLog(ex, "全程通同步服务--全量更新");
            }
        }
        #endregion

        #region 获取商城删除对象
        /// <summary>
        /// 开启计时器--十二个小时更新服务
        /// </summary>
        public void startGetDeleteEcShop()
        {
            timerGetDeleteEcShop = new System.Timers.Timer();
            timerGetDeleteEcShop.Interval = 3600000 * 12;//12小时
            timerGetDeleteEcShop.Elapsed += new ElapsedEventHandler(timerGetDeleteEcShop_Elapsed);
            timerGetDeleteEcShop.Enabled = true;
            timerGetDeleteEcShop.Start();

        }
        /// <summary>
        /// 计时器事件2
        /// </summary>
        private void timerGetDeleteEcShop_Elapsed(object sender, ElapsedEventArgs e)
        {
            //创建线程进行数据同步服务
            ThreadPool.QueueUserWorkItem(state=>
            {
                InitGetDeleteEcShopWorkList();
            });
        }

        /// <summary>
        /// 初始化获取商城删除对象同步服务列表
        /// </summary>
        public void InitGetDeleteEcShopWorkList()
        {
            try
            {
                List<string> userList = _getShopList();

                if (userList == null || !userList.Any()) { return; }

                foreach (string shop in userList)
                {
                    //创建线程进行同步操作
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try
                        {
                            //同步操作
                            SyncGetDeleteEcShopInvoke(shop);
                        }
                        catch (Exception ex)
                        {
                            writeLog(ex, "用户:" + shop);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                writeLog(ex, "全程通同步服务--获取商城删除对象");
            }
        }
        #endregion

        #region 定时通知服务器

        /// <summary>
        /// 开启计时器--一分钟更新服务
        /// </summary>
        public void startNoticeServerTimer()
        {
            timerNoticeServer = new System.Timers.Timer();
            timerNoticeServer.Interval = 60000;//一分钟
            timerNoticeServer.Elapsed += new ElapsedEventHandler(timerNoticeServer_Elapsed);
            timerNoticeServer.Enabled = true;
            timerNoticeServer.Start();

        }
        /// <summary>
        /// 计时器事件
        /// </summary>
        private void timerNoticeServer_Elapsed(object sender, ElapsedEventArgs e)
        {
            List<Type> subClasses = Assembly.Load("RALDALIN.Client.Business.Sync").GetTypes().Where(t => t.IsSubclassOf(typeof(NoticeServer))).ToList();
            if (subClasses.Count == 0) return;
            SyncNoticeConsume sync = new SyncNoticeConsume(null);
            if (NoticeServer.IsRunning) return;
            foreach (Type className in subClasses)
            {
                try
                {
                    if (className == null)
                    {
                        continue;
                    }
                    Object obj = Activator.CreateInstance(className);
                    EventInfo eventBaseInfo = className.GetEvent("NoticeBaseInfoEvent");
                    if (eventBaseInfo != null)
                    {
                        Delegate d = Delegate.CreateDelegate(eventBaseInfo.EventHandlerType, sync, "ConsumeBaseInfo");
                        eventBaseInfo.AddEventHandler(obj, d);
                    }

                    EventInfo eventBill = className.GetEvent("NoticeBillEvent");
                    if (eventBill != null)
                    {
                        Delegate d = Delegate.CreateDelegate(eventBill.EventHandlerType, sync, "ConsumeBill");
                        eventBill.AddEventHandler(obj, d);
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
            }
            lock (_obj)
            {
                new NoticeServer().Start();
            }
        }
        #endregion

        #region 删除增长无限制的通知记录
        /// <summary>
        /// 开启计时器--12小时更新服务
        /// </summary>
        public void startDeleteNoticeTimer()
        {
            timerDeleteNotice = new System.Timers.Timer();
            timerDeleteNotice.Interval = 3600000 * 12;//12小时
            timerDeleteNotice.Elapsed += new ElapsedEventHandler(timerDeleteNotice_Elapsed);
            timerDeleteNotice.Enabled = true;
            timerDeleteNotice.Start();

        }
        /// <summary>
        /// 计时器事件
        /// </summary>
        private void timerDeleteNotice_Elapsed(object sender, ElapsedEventArgs e)
        {
            DateTime now = DateTime.Now;
            if (now.Day == 15)
            {
                string time = now.AddDays(-30).ToString("yyyy-MM-dd 00:00:00");
                new NoticeServer().DeleteExpiredNotice(time);
            }
        }
        #endregion

        #region 删除历史单据定时服务
        /// <summary>
        /// 开启计时器--12小时更新服务
        /// </summary>
        public void startDeleteOldOrder()
        {
            timerDeleteOldOrder = new System.Timers.Timer();
            timerDeleteOldOrder.Interval = 3600000 * 12;//12小时
            timerDeleteOldOrder.Elapsed += new ElapsedEventHandler(timerDeleteOldOrder_Elapsed);
            timerDeleteOldOrder.Enabled = true;
            timerDeleteOldOrder.Start();

        }
        /// <summary>
        /// 计时器事件2
        /// </summary>
        private void timerDeleteOldOrder_Elapsed(object sender, ElapsedEventArgs e)
        {
            //创建线程进行数据同步服务
            ThreadPool.QueueUserWorkItem(state=>
            {
                IniDeleteOldOrderWorkList();
            });
        }
        /// <summary>
        /// 初始化自动清除历史单据记录同步服务列表
        /// </summary>
        public void IniDeleteOldOrderWorkList()
        {
            try
            {
                List<string> userList = _getShopList();

                if (userList == null || !userList.Any()) { return; }

                foreach (string shop in userList)
                {
                    //创建线程进行同步操作
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try
                        {
                            //同步操作
                            SyncDeleteOldOrderInvoke(shop);
                        }
                        catch (Exception ex)
                        {
                            writeLog(ex, "用户:" + shop);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                writeLog(ex, "全程通同步服务--自动清除历史单据记录");
            }
        }
        #endregion

        #region 同步数据
        /// <summary>
        /// 初始化同步
        /// </summary>
        private void SyncInvoke(string shopId, bool isSyncSql)
        {
            IDataBase db = DataBaseHelper.GetDB(shopId);

            //检查链接
            if (!db.CheckConnection())
            {
                writeLog("该shopID:" + shopId + ",无法连接数据库！");
                return;
            }
            RaldalinConfig raldalinConfig = GetConfig(db, shopId);
            if (raldalinConfig == null)
            {
                writeLog("该shopID:" + shopId + ",获取配置信息出错！");
                return;
            }

            if (isSyncSql)
            {
                 initCfgSql(shopId.ToInt32IfNull(0), raldalinConfig);
            }

            ThreadServicesWork<IServiceWork> works = new ThreadServicesWork<IServiceWork>();

            SyncTimeConfig sync = new SyncTimeConfig(DateTime.Now, raldalinConfig.shopID, isSyncSql);
            if ((raldalinConfig.extCfg != null && raldalinConfig.extCfg.isSyncCancel == 1 || raldalinConfig.isSyncOrder) && sync.Order)
            {
                works.Add(new SyncGetOrder(raldalinConfig));
            }
            if (raldalinConfig.isSyncOrderCallBack && sync.isSyncOrderCallBack)
            {
                works.Add(new SyncOrderCallBack(raldalinConfig));
            }
            if (raldalinConfig.isSyncStock && sync.isSyncStock)
            {
                works.Add(new SyncStorage(raldalinConfig));
            }
            if (raldalinConfig.extCfg != null && raldalinConfig.extCfg.isSyncReturnedOrder && sync.ReturnedOrder)
            {
                works.Add(new SyncGetReturnedOrder(raldalinConfig));
            }
            if (raldalinConfig.extCfg != null && raldalinConfig.extCfg.isSyncReturnedOrderCallBack && sync.isSyncReturnedOrderCallBack)
            {
                works.Add(new SyncReturnedOrderCallBack(raldalinConfig));
            }
            if (raldalinConfig.isSyncProduct > 0 && sync.isSyncProduct)
            {
                works.Add(new SyncAddProduct(raldalinConfig));
            }
            if (raldalinConfig.isSyncUpdateProduct && sync.isSyncUpdateProduct)
            {
                works.Add(new SyncUpdateProduct(raldalinConfig));
            }
            if (raldalinConfig.isSyncDeleteProduct && sync.isSyncDeleteProduct)
            {
                works.Add(new SyncDeleteProduct(raldalinConfig));
            }
            if (raldalinConfig.isSyncCustomer > 0 && sync.isSyncCustomer)
            {
                works.Add(new SyncCustomer(raldalinConfig));
            }
            if (raldalinConfig.isSyncUpdateCustomer && sync.isSyncUpdateCustomer)
            {
                works.Add(new SyncCustomerUpdate(raldalinConfig));
            }
            if (raldalinConfig.isSyncDeleteCustomer && sync.isSyncDeleteCustomer)
            {
                works.Add(new SyncCustomerDelete(raldalinConfig));
            }
            if (raldalinConfig.isSyncCustomerOrderLastTime > 0 && sync.isSyncCustomerOrderLastTime)
            {
                works.Add(new SyncCustomerOrderLastTime(raldalinConfig));
            }
            if (raldalinConfig.isSyncSupplier || raldalinConfig.isSyncDeleteSupplier || raldalinConfig.isSyncUpdateSupplier)
            {
                works.Add(new SyncSupplier(raldalinConfig));
            }
            if (raldalinConfig.isSyncEmployee || raldalinConfig.isSyncDeleteEmployee || raldalinConfig.isSyncUpdateEmployee)
            {
                works.Add(new SyncEmployee(raldalinConfig));
            }
            if (raldalinConfig.isSyncProductBasePrice && sync.isSyncProductBasePrice)
            {
                works.Add(new SyncProductBasePrice(raldalinConfig));
            }
            if (raldalinConfig.extCfg != null && raldalinConfig.extCfg.isSyncPriceTrace > 0 && sync.isSyncPriceTrace)
            {
                works.Add(new SyncPriceTrack(raldalinConfig));
                works.Add(new SyncDeletePriceTrack(raldalinConfig));
            }
            if (raldalinConfig.extCfg != null && raldalinConfig.extCfg.isSyncMember>0 && sync.IsSyncMember)
            {
                works.Add(new SyncMember(raldalinConfig));
            }
            if (raldalinConfig.isSyncStorage || raldalinConfig.isSyncUpdateStorage || raldalinConfig.isSyncDeleteStorage)
            {
                works.Add(new SyncAddStorage(raldalinConfig));
            }
            if (raldalinConfig.isSyncBuy && sync.Buy)
            {
                works.Add(new SyncAddBuy(raldalinConfig));
            }
            if (raldalinConfig.isSyncProductPrice && sync.isSyncProductPrice)
            {
                works.Add(new SyncProductPrice(raldalinConfig));
            }
            if (sync.IsNoticeConsume)
            {
                works.Add(new SyncNoticeConsume(raldalinConfig));
            }
            if (raldalinConfig.ExtInfo != null && raldalinConfig.ExtInfo.Count > 0)
            {
                if (raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.AccountID.ToString() && !string.IsNullOrEmpty(x.KeyValue)) != null && sync.Pay)
                {
                    works.Add(new SyncABill(raldalinConfig));
                }
                if (raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.EnableRefund.ToString() && x.KeyValue.ToBoolean(false)) != null && sync.Refund)
                {
                    works.Add(new SyncRefundBill(raldalinConfig));
                }
                if (raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.EnableSyncPayState.ToString() && x.KeyValue.ToBoolean(false)) != null && sync.isSyncOrderPayState)
                {
                    works.Add(new SyncOrderPayState(raldalinConfig));
                }
                if (raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.EnableOrderStopOutStorage.ToString() && x.KeyValue.ToBoolean(false)) != null && sync.isSyncOrderStopOutStorage)
                {
                    works.Add(new SyncOrderStopOutStorage(raldalinConfig));
                }
                if (raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.EnableSyncMoveBill.ToString() && x.KeyValue.ToBoolean(false)) != null && sync.MoveBill)
                {
                    works.Add(new SyncMoveBill(raldalinConfig));
                }
                if (raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.EnableSyncBuyReturn.ToString() && x.KeyValue.ToBoolean(false)) != null && sync.BuyReturn)
                {
                    works.Add(new SyncAddBuyReturn(raldalinConfig));
                }
                if (raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.EnableSyncPayment.ToString() && x.KeyValue.ToBoolean(false)) != null && sync.Payment)
                {
                    works.Add(new SyncAddPayment(raldalinConfig));
                }
               
            }

            works.Begin();
        }

        /// <summary>
        /// 全量更新订单
        /// </summary>
        private void SyncFullOrderInvoke(string shopId)
        {
            IDataBase db = DataBaseHelper.GetDB(shopId);

            //检查链接
            if (!db.CheckConnection())
            {
                writeLog("该shopID:" + shopId + ",无法连接数据库！");
                return;
            }
            RaldalinConfig raldalinConfig = GetConfig(db, shopId);
            if (raldalinConfig == null)
            {
                writeLog("该shopID:" + shopId + ",获取配置信息出错！");
                return;
            }
            SyncTimeConfig sync = new SyncTimeConfig(DateTime.Now, raldalinConfig.shopID, false);
            ThreadServicesWork<IServiceWork> works = new ThreadServicesWork<IServiceWork>();
            if ((raldalinConfig.isSyncOrder || (raldalinConfig.extCfg != null && raldalinConfig.extCfg.isSyncCancel == 1)) && sync.OrderFull)
            {
                works.Add(new SyncGetFullOrder(raldalinConfig));
            }
            if (raldalinConfig.isSyncBuy && sync.buyFull)
            {
                works.Add(new SyncAddBuyFull(raldalinConfig));
            }
            if (raldalinConfig.extCfg != null && raldalinConfig.extCfg.isSyncPriceTrace > 0 && sync.isSyncPriceTraceFull)
            {
                works.Add(new SyncPriceTrackFull(raldalinConfig));
            }
            works.Begin();
        }

        /// <summary>
        /// 获取商城删除的对象
        /// </summary>
        private void SyncGetDeleteEcShopInvoke(string shopId)
        {
            IDataBase db = DataBaseHelper.GetDB(shopId);

            //检查链接
            if (!db.CheckConnection())
            {
                writeLog("该shopID:" + shopId + ",无法连接数据库！");
                return;
            }
            RaldalinConfig raldalinConfig = GetConfig(db, shopId);
            if (raldalinConfig == null)
            {
                writeLog("该shopID:" + shopId + ",获取配置信息出错！");
                return;
            }
            ThreadServicesWork<IServiceWork> works = new ThreadServicesWork<IServiceWork>();

          
            works.Add(new SyncGetEcDeleteProduct(raldalinConfig));//删除商品
            works.Add(new SyncGetEcDeleteCustomer(raldalinConfig));//删除客户
            works.Add(new SyncGetEcDeleteStorage(raldalinConfig));//删除仓库
            works.Begin();
        }
        /// <summary>
        /// 删除历史单据记录同步
        /// </summary>
        private void SyncDeleteOldOrderInvoke(string shopId)
        {
            IDataBase db = DataBaseHelper.GetDB(shopId);
            //检查链接
            if (!db.CheckConnection())
            {
                writeLog("该shopID:" + shopId + ",无法连接数据库！");
                return;
            }
            RaldalinConfig raldalinConfig = GetConfig(db, shopId);
            if (raldalinConfig == null)
            {
                writeLog("该shopID:" + shopId + ",获取配置信息出错！");
                return;
            }
            SyncTimeConfig sync = new SyncTimeConfig(DateTime.Now, raldalinConfig.shopID, false);
            ThreadServicesWork<IServiceWork> works = new ThreadServicesWork<IServiceWork>();
            if (raldalinConfig.isSyncOrder && sync.OrderDelete)
            {
                works.Add(new SyncDeleteOldOrder(raldalinConfig));
            }
            works.Begin();
        }

        #endregion

        private bool initCfgSql(int sid, RaldalinConfig raldalinConfig)
        {
            try
            {
                new DBScriptInitHelper(sid, raldalinConfig.Authority).SetDB();
            }
            catch (Exception ex)
            {
                writeLog(ex, "初始化脚本");
                return false;
            }
            return true;
        }

        public void test()
        {
            List<string> userList = FileHelper.GetUserList();
            List<RaldalinConfig> config = new List<RaldalinConfig>();

            if (userList != null)
            {
                foreach (string shop in userList)
                {
                    if (WebConfigHelper.GetappSettings(shop, "IsSetting") == "1")
                    {
                        IDataBase db = DataBaseHelper.GetDataBase(WebConfigHelper.GetConnectionString(shop));
                        //检查链接
                        if (db.CheckConnection())
                        {
                            RaldalinConfig temp = new RaldalinDal().GetRaldalinConfig(db, shop);
                            config.Add(temp);

                        }
                        else
                        {
                            writeLog("该shopID:" + shop + ",无法连接数据库！");
                        }
                    }
                }
            }
            foreach (RaldalinConfig temp in config)
            {
                if (temp.ID==3)
                {
                    new SyncProductPrice(temp).TimeCallBack(temp);
                }
            }
        }

        public bool IsDebug
        {
            get { return WebConfigHelper.GetSiteAppSetting("isdebug").ToLower()=="true"; }
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;

using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using System.Timers;
using System.Diagnostics;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.WinServiceWork;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Configuration;
using System.Threading;
using System.Collections.Concurrent;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils;
using MyDBHelper = RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Extract
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {

        public ProjectInstaller()
        {
            InitializeComponent();
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        private System.ComponentModel.IContainer components;
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller1
            // 
            this.serviceInstaller1.Description = "全程通获取数据端";
            this.serviceInstaller1.DisplayName = "全程通获取数据端";
            this.serviceInstaller1.ServiceName = "RALDALINExtractService";
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller1});


        }
        #endregion



    }

    public class RALDALINService : ServiceBase
    {
        private void InitializeComponent()
        {
            this.ServiceName = "RALDALINExtractService";

        }


        #region 定义全局变量

        private System.Timers.Timer timer1 = null;

        private System.Timers.Timer timerRedo = null;

        private bool boExtractOrder;

        private bool boExtractStock;


        #endregion


        #region 启动与停止服务
        /// <summary>
        /// 设置参数
        /// </summary>
        public RALDALINService()
        {


        }

        protected override void OnStart(string[] args)
        {
            int minWorker = Convert.ToInt32(WebConfigHelper.GetSiteAppSetting("MinWorker").ToInt32IfNull(10));
            int minIO = minWorker;
            ThreadPool.SetMinThreads(minWorker, minIO);

            SyncTimeConfig.initTime();
            writeLog("***全程通Extract启动服务" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            startTimer();
            startTimerRedo();
            writeLog("全程通Extract启动服务完成" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        protected void setService()
        {
            Process process = null;
            try
            {
                var setServicePath = Path.Combine(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "App_Data", "bat");
                process = new Process();
                process.StartInfo.WorkingDirectory = setServicePath;
                process.StartInfo.FileName = "setService.bat";
                process.StartInfo.Arguments = string.Format("10");
                process.StartInfo.CreateNoWindow = false;
                process.Start();
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                writeLog(string.Format("Extract Exception Occurred :{0},{1}", ex.Message, ex.StackTrace.ToString()));
            }
        }

        protected override void OnStop()
        {
            writeLog("***全程通Extract停止服务" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            if (timer1 != null)
            {
                timer1.Stop();
            }
        }


        /// <summary>
        /// 日志
        /// </summary>
        /// <param name="info"></param>
        public void writeLog(string info)
        {
            lock (this)
            {
                var log = LogHelper.GetLogger();
                log.Caption = "全程通Extract同步服务--新方案";
                log.Content.AppendNewLine(info);
                log.WriteLog(LogType.Info);
            }
        }
        #endregion


        #region 定时器
        public void startTimer()
        {
            timer1 = new System.Timers.Timer();
            timer1.Interval = 30 * 1 * 1000;
            timer1.Elapsed += new ElapsedEventHandler(timer1_Elapsed);
            timer1.Enabled = true;
            timer1.Start();
            ThreadPool.QueueUserWorkItem(x => { InitWorkList(true); });
        }

        private void timer1_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            startToJob();
        }

        public string getIsStandAlone()
        {

            FileInfo fileInfo = new FileInfo(this.GetType().Assembly.Location);
            var rfs = new Regex("RALDALIN.Client.Service.(\\d{1,}).exe", RegexOptions.IgnoreCase);
            if (rfs.IsMatch(fileInfo.Name))
            {
                var match = rfs.Match(fileInfo.Name);
                if (match.Groups.Count < 2)
                {
                    return "";
                }
                else
                {
                    return match.Groups[1].Value;
                }
            }
            else
            {
                return "";
            }

        }

        /// <summary>
        /// 系统初始化时启动，加载线程
        /// </summary>
        public void InitWorkList(bool isSyncSql)
        {
            try
            {
                var arrs = _getShopList();
                if (arrs == null || !arrs.Any())
                {
                    return;
                }

                foreach (var shop in arrs)
                {
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try
                        {
                            SyncInvoke(shop, isSyncSql);
                        }
                        catch (Exception ex)
                        {
                            writeLog(ex, "Extract用户:" + shop);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                this.writeLog(ex, "全程通Extract同步服务--新方案");
            }
        }

        /// <summary>
        /// 过滤shopId 并返回有效需要处理的shopid列表
        /// </summary>
        /// <returns></returns>
        private List<string> _getShopList()
        {
            List<String> returnlist = new List<string>();
            {//处理shopid过滤
                var userList = FileHelper.GetUserList();
                var isStandAlone = this.getIsStandAlone();
                if (!string.IsNullOrEmpty(isStandAlone))
                {
                    userList = new List<string>();
                    userList.Add(isStandAlone);
                }
                if (userList == null || userList.Count < 1)
                {
                    return returnlist;
                }
                if (string.IsNullOrEmpty(isStandAlone))
                {
                    for (int i = userList.Count - 1; i >= 0; i--)
                    {
                        var isDedicate = WebConfigHelper.GetappSettings(userList[i], "standAlone");
                        if (isDedicate == "1")
                        {
                            userList.RemoveAt(i);
                        }
                    }
                }
                foreach (var userId in userList)
                {
                    var isSetting = WebConfigHelper.GetappSettings(userId, "IsSetting");

                    if (isSetting == "1")
                    {
                        returnlist.Add(userId);
                    }

                }


            }

            return returnlist;
        }

        private RaldalinConfig GetConfig(IDataBase db, string shopId)
        {
            RaldalinConfig config = null;
            try
            {
                RaldalinDal raldalinDal = new RaldalinDal();
                try
                {
                    config = raldalinDal.GetRaldalinConfig(db, shopId);
                }
                catch (Exception e1)
                {
                }
            }
            catch (Exception ex)
            {
                config = null;
                writeLog(ex, $"用户:{shopId},获取基础配置Extract出错");
            }
            return config;
        }

        /// <summary>
        /// 异常日志
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="desc"></param>
        public void writeLog(Exception ex, string desc)
        {
            lock (this)
            {
                var log = LogHelper.GetLogger();
                log.Caption = desc;
                log.WriteTraceLog(ex);
                log.WriteLog(LogType.Error);
            }
        }

        public void startToJob()
        {

            ThreadPool.QueueUserWorkItem(x => { InitWorkList(false); });
        }


        /// <summary>
        /// 同步调用
        /// </summary>
        /// <param name="shopId"></param>
        private void SyncInvoke(string shopId, bool isSyncSql)
        {
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId);
            if (!db.CheckConnection())
            {
                writeLog($"该shopID:{shopId},无法连接数据库Extract！");
                return;
            }

            if (db.MultiDb != null)
            {
                if (!db.MultiDb.DB.CheckConnection())
                {
                    writeLog($"该shopID:{shopId},抽数目标库-无法连接数据库Extract！");
                    return;
                }
            }

            #region 获取配置信息

            RaldalinConfig config = GetConfig(db, shopId);

            #endregion
            if (config == null)
            {
                writeLog($"该shopID:{shopId},获取配置信息Extract出错！");
                return;
            }

            ThreadServicesWork<IServiceWork> syncWork = new ThreadServicesWork<IServiceWork>();
            SyncTimeConfig stc = new SyncTimeConfig(DateTime.Now, config.shopID, isSyncSql);

            //抓单
            bool boExtractOrder = config.AuthorityObj.isExtractOrder.ToBool();
            if (boExtractOrder //判断是否有抓单权限
                && stc.ExtractOrder//时间间隔
                )
            {
                var worker = new SyncGetExtractOrder(config);
                syncWork.Add(worker);
            }
            //抓库存
            bool boExtractStock = config.AuthorityObj.isExtractStock.ToBool();
            if (boExtractStock //判断是否有抓库存权限
                && stc.ExtractStock//时间间隔
                )
            {
                var worker = new SyncGetExtractStock(config);
                syncWork.Add(worker);
            }
            if (boExtractOrder
                && stc.ExtractFullOrder)
            {
                SyncFullExtractOrder syncFull = new SyncFullExtractOrder(config);
                syncWork.Add(syncFull);
            }

            if (boExtractOrder || boExtractStock)
            {
                //心跳包
                if (stc.ExtractHeartBeat)
                {
                    var beat = new SyncExtractHeartBeat(config);
                    syncWork.Add(beat);
                }
            }


            if (config.AuthorityObj.isUpInStock.ToBool()
                && config.isUpInStock //判断是否开启了上传入库
                && stc.ExtractUpInStock)//判断时间间隔
            {
                var worker = new SyncExtractUpInStock(config);
                syncWork.Add(worker);
            }

            if (config.AuthorityObj.isUpOutStock.ToBool()
                && config.isUpOutStock //判断是否开启了上传出库
                && stc.ExtractUpOutStock)//判断时间间隔
            {
                var worker = new SyncExtractUpOutStock(config);
                syncWork.Add(worker);
            }

            if (config.AuthorityObj.isUpOutStock.ToBool() && config.isUpOutStock//判断是否开启了上传出库
                && stc.WriteBackLogisticsNumber)//判断时间间隔
            {//预约单出库物流回写
                var worker = new SyncWriteBackLogisticsNumber(config);
                syncWork.Add(worker);
            }

            syncWork.Begin();
        }

        /// <summary>
        /// debug模式
        /// </summary> 
        public bool IsDebug
        {
            get
            {
                return WebConfigHelper.GetSiteAppSetting("isdebug").ToLower() == "true";
            }
        }


        public void startTimerRedo()
        {
            timerRedo = new System.Timers.Timer();
            timerRedo.Interval = 30 * 1 * 1000;
            timerRedo.Elapsed += new ElapsedEventHandler(timerRedo_Elapsed);
            timerRedo.Enabled = true;
            timerRedo.Start();
        }

        private void timerRedo_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            ThreadPool.QueueUserWorkItem(x => { GetNeedRedoShopId(); });

        }

        /// <summary>
        /// 测试需重试的shopId 临时用一下
        /// </summary>
        public void getNeedRedoTemp()
        {
            var redoShopIds = ExtractRedoHelper.GetNeedRedoShopIds(""); //取全部需重试
            if (redoShopIds == null || !redoShopIds.Any())
            {
                return;
            }

            foreach (var item in redoShopIds)
            {
                var m = item.ParseFormJson<ErpExtractRedoParam>();

                try
                {

                    SyncRedoInvoke(m);
                }
                catch (Exception ex)
                {
                    writeLog(ex, "Extract redo 用户:" + m.shopId.ToString());
                }
            }
        }

        /// <summary>
        /// 取需重试的shopId
        /// </summary>
        public void GetNeedRedoShopId()
        {
            var redoShopIds = ExtractRedoHelper.GetNeedRedoShopIds(""); //取全部需重试
            if (redoShopIds == null || !redoShopIds.Any())
            {

                return;

            }

            foreach (var paramStr in redoShopIds)
            {
                var param = paramStr.ParseFormJson<ErpExtractRedoParam>();
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        SyncRedoInvoke(param);
                    }
                    catch (Exception ex)
                    {
                        writeLog(ex, "Extract redo 用户:" + param.shopId.ToString());
                    }
                });

            }
        }

        /// <summary>
        /// 执行同步操作
        /// </summary>
        /// <param name="param"></param>
        public void SyncRedoInvoke(ErpExtractRedoParam param)
        {
            var shopId = param.shopId.ToString();
            var db = MyDBHelper.DataBaseHelper.GetDB(param.shopId.ToString());
            if (!db.CheckConnection())
            {
                writeLog("该shopID:" + param.shopId.ToString() + ",无法连接数据库Extract！");
                return;
            }

            if (db.MultiDb != null)
            {
                if (!db.MultiDb.DB.CheckConnection())
                {
                    writeLog($"该shopID:{shopId},抽数目标库-无法连接数据库Extract！");
                    return;
                }
            }

            #region 获取配置信息

            RaldalinConfig config = GetConfig(db, shopId);

            #endregion
            if (config == null)
            {
                writeLog($"该shopID:{shopId},获取配置信息Extract出错！");
                return;
            }

            ThreadServicesWork<IServiceWork> syncWork = new ThreadServicesWork<IServiceWork>();


            if (param?.limitParam == null)
            {
                throw new Exception("参数异常");
            }
            switch (param.redoType)
            {
                case (int)ExtractRedoType.ExtractOrder:
                    {
                        var worker = new SyncGetExtractOrder(config, param);
                        syncWork.Add(worker);
                        syncWork.BeginRedo();
                    }
                    break;
                case (int)ExtractRedoType.ExtractStock:
                    {

                        var worker = new SyncGetExtractStock(config, param);
                        syncWork.Add(worker);
                        syncWork.BeginRedo();
                    }
                    break;
            }


        }
        #endregion

    }

    public class SyncTimeConfig
    {
        #region 验证日志表的集合初始化

        /// <summary>
        /// 抓单
        /// </summary>
        private static ConcurrentDictionary<int, DateTime> extractOrderTime;
        /// <summary>
        /// 抓库存
        /// </summary>
        private static ConcurrentDictionary<int, DateTime> extractStockTime;
        /// <summary>
        /// 心跳包
        /// </summary>
        private static ConcurrentDictionary<int, DateTime> extractHeartBeatTime;
        /// <summary>
        /// 上传入库
        /// </summary>
        private static ConcurrentDictionary<int, DateTime> extractUpInStockTime;
        /// <summary>
        /// 上传出库
        /// </summary>
        private static ConcurrentDictionary<int, DateTime> extractUpOutStockTime;
        /// <summary>
        /// 预约单-物流回写-卖家自填
        /// </summary>
        private static ConcurrentDictionary<int, DateTime> writeBackLogisticsNumberTime;

        /// <summary>
        /// 资料补偿机制
        /// </summary>
        private static ConcurrentDictionary<int, DateTime> extractGetDelOrderTime;

        /// <summary>
        /// 库存补偿机制
        /// </summary>
        private static ConcurrentDictionary<int, DateTime> extractGetDelStockTime;

        public static object lockObj = new object();

        /// <summary>
        /// 初始化
        /// </summary>
        public static void initTime()
        {
            lock (lockObj)
            {

                extractOrderTime = new ConcurrentDictionary<int, DateTime>();
                extractStockTime = new ConcurrentDictionary<int, DateTime>();
                extractHeartBeatTime = new ConcurrentDictionary<int, DateTime>();
                extractUpInStockTime = new ConcurrentDictionary<int, DateTime>();
                extractUpOutStockTime = new ConcurrentDictionary<int, DateTime>();
                writeBackLogisticsNumberTime = new ConcurrentDictionary<int, DateTime>();
                extractGetDelOrderTime = new ConcurrentDictionary<int, DateTime>();
                extractGetDelStockTime = new ConcurrentDictionary<int, DateTime>();


            }
        }
        #endregion

        /// <summary>
        /// 设置
        /// </summary>
        /// <param name="_t"></param>
        /// <param name="_shopId"></param>
        public SyncTimeConfig(DateTime _t, int _shopId, bool _first)
        {

            now = _t;
            shopId = _shopId;
            first = _first;

        }

        public SyncTimeConfig(int _shopId, bool first) : this(DateTime.Now, _shopId, first)
        {



        }


        #region 时间属性设置

        private DateTime now;
        private int shopId;
        private bool first;

        /// <summary>
        /// this.extractGetDelOrderTime 资料抓取删单补偿参数
        /// </summary>
        public bool ExtractGetDelOrder
        {
            get
            {
                lock (lockObj)
                {
                    var t_getDelResult = WebConfigHelper.GetappSettings(shopId.ToString().ToString(), "t_extractgetdelorder").ToInt32IfNull();
                    if (first)
                    {
                        return true;
                    }
                    if (t_getDelResult <= 0)
                    {
                        t_getDelResult = 60;
                    }

                    if (!extractGetDelOrderTime.ContainsKey(shopId))
                    {
                        extractGetDelOrderTime[shopId] = DateTime.Now;
                    }

                    var result = now >= extractGetDelOrderTime[shopId].AddMinutes(t_getDelResult);
                    if (result)
                    {
                        extractGetDelOrderTime[shopId] = now;
                    }
                    return result;
                }
            }
        }
        /// <summary>
        /// this.extractFullOrderTime 资料抓取全量抓单
        /// </summary>
        public bool ExtractFullOrder
        {
            get
            {
                var result = false;
                DateTime? startTime = null;
                var extractFullOrder = 0;
                lock (lockObj)
                {
                    extractFullOrder = WebConfigHelper.GetappSettings(shopId.ToString().ToString(), "t_extractfullorder").ToInt32IfNull();
                    //判断是否存在需要执行的全量记录子任务，这取决于起始任务是否存在且大于等待间隔时间
                    if (extractFullOrder <= 0)
                    {
                        extractFullOrder = 1440;
                    }
                    bool isReWork;
                    startTime = ExtractRedoHelper.GetExtractFullOrderStartExecTime(this.shopId, out isReWork);
                    if (startTime == null)//记录不存在,则添加
                    {

                        ExtractRedoHelper.SetExtractFullOrderTime(this.shopId, DateTime.Now);
                        result = true;

                    }
                    else
                    {
                        if (!isReWork)//判断是否激活
                        {
                            result = false;
                        }
                        else
                        {//超过附加等待时间，则写入队列
                            result = now >= startTime.Value.AddMinutes(extractFullOrder);
                            if (result)
                            {
                                ExtractRedoHelper.SetExtractFullOrderTime(this.shopId, now);
                            }
                        }
                    }
                }
                if (result) //只有开始标记成功，才写入队列
                {
                    result = ExtractRedoHelper.WriteFullRedoToQueue();
                    if (!result)
                    {
                        startTime = startTime ?? DateTime.Now.AddMinutes(extractFullOrder * -1);//回退，将本轮记录假定为间隔时间之前，以尽快重新开始下一轮
                        ExtractRedoHelper.SetExtractFullOrderTime(this.shopId, startTime.Value);
                    }
                }
                return result;
            }
        }


        /// <summary>
        /// this.extractGetDelStockTime 库存抓取参数
        /// </summary>
        public bool ExtractGetDelStock
        {
            get
            {
                lock (lockObj)
                {
                    var t_getDelStock = WebConfigHelper.GetappSettings(shopId.ToString().ToString(), "t_extractgetdelstock").ToInt32IfNull();
                    if (first)
                    {
                        return true;
                    }
                    if (t_getDelStock <= 0)
                    {
                        t_getDelStock = 60;
                    }
                    if (!extractGetDelStockTime.ContainsKey(shopId))
                    {
                        extractGetDelStockTime[shopId] = DateTime.Now;
                    }

                    var result = now >= extractGetDelStockTime[shopId].AddMinutes(t_getDelStock);
                    if (result)
                    {
                        extractGetDelStockTime[shopId] = now;
                    }
                    return result;
                }
            }

        }
        /// <summary>
        /// this.extractOrderTime 抓单参数
        /// </summary>
        public bool ExtractOrder
        {
            get
            {
                lock (lockObj)
                {
                    var t_getOrder = WebConfigHelper.GetappSettings(shopId.ToString().ToString(), "t_extractorder").ToInt32IfNull();
                    if (first)
                    {
                        return true;
                    }
                    if (t_getOrder <= 0)
                    {
                        t_getOrder = 10;
                    }

                    if (!extractOrderTime.ContainsKey(shopId))
                    {
                        extractOrderTime[shopId] = DateTime.Now;

                    }

                    var result = now >= extractOrderTime[shopId].AddMinutes(t_getOrder);
                    if (result)
                    {
                        extractOrderTime[shopId] = now;
                    }
                    return result;
                }
            }
        }
        /// <summary>
        /// this.extractStockTime 抓库存参数
        /// </summary>
        public bool ExtractStock
        {
            get
            {
                lock (lockObj)
                {
                    var t_getStock = WebConfigHelper.GetappSettings(shopId.ToString().ToString(), "t_extractstock").ToInt32IfNull();
                    if (first)
                    {
                        return true;
                    }
                    if (t_getStock <= 0)
                    {
                        t_getStock = 20;
                    }

                    if (!extractStockTime.ContainsKey(shopId))
                    {
                        extractStockTime[shopId] = DateTime.Now;
                    }

                    var result = now >= extractStockTime[shopId].AddMinutes(t_getStock);
                    if (result)
                    {
                        extractStockTime[shopId] = now;
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// this.extractUpInStockTime 上传入库参数
        /// </summary>
        public bool ExtractUpInStock
        {
            get
            {
                lock (lockObj)
                {
                    var t_upinstock = WebConfigHelper.GetappSettings(shopId.ToString().ToString(), "t_extractupinstock").ToInt32IfNull();
                    if (first)
                    {
                        return true;
                    }
                    if (t_upinstock <= 0)
                    {
                        t_upinstock = 5;
                    }
                    if (!extractUpInStockTime.ContainsKey(shopId))
                    {
                        extractUpInStockTime[shopId] = DateTime.Now;

                    }

                    var result = now >= extractUpInStockTime[shopId].AddMinutes(t_upinstock);
                    if (result)
                    {
                        extractUpInStockTime[shopId] = now;
                    }
                    return result;
                }
            }
        }
        /// <summary>
        /// this.extractUpOutStockTime 上传出库参数
        /// </summary>
        public bool ExtractUpOutStock
        {
            get
            {
                lock (lockObj)
                {
                    var t_upoutstock = WebConfigHelper.GetappSettings(shopId.ToString().ToString(), "t_extractupoutstock").ToInt32IfNull();
                    if (first)
                    {
                        return true;
                    }
                    if (t_upoutstock <= 0)
                    {
                        t_upoutstock = 5;
                    }

                    if (!extractUpOutStockTime.ContainsKey(shopId))
                    {
                        extractUpOutStockTime[shopId] = DateTime.Now;

                    }

                    var result = now >= extractUpOutStockTime[shopId].AddMinutes(t_upoutstock);
                    if (result)
                    {
                        extractUpOutStockTime[shopId] = now;
                    }
                    return result;
                }
            }
        }


        /// <summary>
        /// 心跳包
        /// </summary>
        public bool ExtractHeartBeat
        {
            get
            {
                lock (lockObj)
                {
                    var t_heartbeat = WebConfigHelper.GetappSettings(shopId.ToString().ToString(), "t_extractheartbeat").ToInt32IfNull();
                    if (first)
                    {
                        return true;
                    }
                    if (t_heartbeat <= 0)
                    {
                        t_heartbeat = (first ? 0 : 25);
                    }

                    if (!extractHeartBeatTime.ContainsKey(shopId))
                    {
                        extractHeartBeatTime[shopId] = DateTime.Now;
                    }

                    var result = now >= extractHeartBeatTime[shopId].AddMinutes(t_heartbeat);
                    if (result)
                    {
                        extractHeartBeatTime[shopId] = now;
                    }
                    return result;

                }
            }
        }

        /// <summary>
        /// 预约单-卖家自填物流回传
        /// </summary>
        public bool WriteBackLogisticsNumber
        {
            get
            {
                lock (lockObj)
                {
                    var t_writeback = WebConfigHelper.GetappSettings(shopId.ToString().ToString(), "t_writebacklogisticsnumber").ToInt32IfNull();
                    if (first)
                    {
                        return true;
                    }
                    if (t_writeback <= 0)
                    {
                        t_writeback = (first ? 0 : 5);
                    }
                    if (!writeBackLogisticsNumberTime.ContainsKey(shopId))
                    {
                        writeBackLogisticsNumberTime[shopId] = DateTime.Now;

                    }

                    var result = now >= writeBackLogisticsNumberTime[shopId].AddMinutes(t_writeback);
                    if (result)
                    {
                        writeBackLogisticsNumberTime[shopId] = now;
                    }
                    return result;
                }
            }
        }


        #endregion
    }
}

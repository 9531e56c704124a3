/*
 * Pushes product price-track rows from the local ERP database to the RALDALIN service API through
 * two timer-driven workers. SyncPriceTrackFull reads the full price track page by page. It keeps
 * only the rows that RaldalinPriceTraceDal.CompareModify returns and hands them to
 * SyncPriceTrack.toServer. SyncPriceTrack reads the incremental track either one round at a time
 * or, when the fast-upload setting is on, by fetching pages in parallel and then uploading them in
 * parallel. Each worker avoids overlapping runs with its own per-shop flag in SyncTag, which is
 * set before the sync and cleared in finally.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.SDK;
using RALDALIN.Client.Business.Sync.WinServiceWork;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using System.Threading;
using System.Threading.Tasks;
namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 全量同步线各商品价格跟踪处理
    /// </summary>
    public class SyncPriceTrackFull: BaseServiceWork
    {
        public SyncPriceTrackFull(object _data) : base(_data)
        {
        }

        /// <summary>
        /// Skips the run when the shop has no extCfg or its full-sync flag is already set, and logs
        /// the same in-progress message in both cases. The flag is set inside try and cleared in
        /// finally, so an exception from SyncData still releases it for the next timer tick.
        /// </summary>
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig raldalinConfig = (RaldalinConfig)obj;
            
            //自定义配置判断
            if (raldalinConfig.extCfg == null || SyncTag.getSyncPriceTrackFullState(raldalinConfig.shopID))
            {
                WriteLog(raldalinConfig, "商品价格跟踪同步新增(全量)", "正在同步中");
                return;
            }

            try
            {
                recordOperatLog(raldalinConfig, "全量同步价格跟踪开始：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                SyncTag.setIsSyncPriceTrackFullState(true, raldalinConfig.shopID);
                SyncData(raldalinConfig);
            }
            catch (Exception ex)
            {
                WriteLog(raldalinConfig, "自动同步价格跟踪错误信息(全量)", ex.Message, ex);
            }
            finally
            {
                // The end entry is written even when SyncData threw, so each start entry in the
                // operation log has a matching end entry.
                recordOperatLog(raldalinConfig, "全量同步价格跟踪结束：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                SyncTag.setIsSyncPriceTrackFullState(false, raldalinConfig.shopID);
            }
        }

        public void SyncData(RaldalinConfig cfg)
        {
            NormalSync(cfg); //==nomarl处理  
        }

        /// <summary>
        /// Reads the full price track 200 rows per page. It stops on an empty page or when the next
        /// page index passes the reported page count.
        /// </summary>
        private void NormalSync(RaldalinConfig cfg)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            int pagecount = 1;
            int pageIndex = 1;
            int pageSize = 200;
            bool goon = true;
            do
            {
                var list = GetList(db, cfg, pageIndex, pageSize);
                pagecount = list.pagecount;

                if (list != null && list.list != null && list.list.Count > 0)
                {
                    pageIndex = pageIndex + 1;
                    // Example: with pagecount 3, page 1 moves pageIndex to 2 (continue), page 2
                    // moves it to 3 (continue), and page 3 moves it to 4, which ends the loop.
                    goon = pageIndex <= pagecount;
                    // CompareModify receives the whole page and returns the rows still to send.
                    // Only those rows replace the page's list, so toServer uploads just them, and
                    // a page with none is skipped.
                    var unSyncList = new RaldalinPriceTraceDal().CompareModify(db, cfg.shopID, list.list);
                    if (unSyncList != null && unSyncList.Count > 0)
                    {
                        list.list = unSyncList;
                        new SyncPriceTrack(cfg).toServer(db, list, cfg);
                    }

                }
                else
                {
                    goon = false;
                }
            }
            while (goon);
        }

        /// <summary>
        /// A value of 2 for isSyncPriceTrace selects the GetPrice3 source and any other value
        /// selects GetPrice. The rows then have Price replaced according to the shop's
        /// PriceTrackSyncType setting before they are returned.
        /// </summary>
        public QueryListResult<RaldalinPriceTrace> GetList(IDataBase db, RaldalinConfig cfg, int pageIndex, int pageSize)
        {
            QueryListResult<RaldalinPriceTrace> list = new QueryListResult<RaldalinPriceTrace>();
            if (cfg.extCfg.isSyncPriceTrace == 2)
            {
                list = ERP.Version.SyncFactory.GetPrice3(cfg.shopID.ToString()).GetFullPriceTrack(db, cfg, pageIndex, pageSize);
            }
            else
            {
                list = ERP.Version.SyncFactory.GetPrice(cfg.shopID.ToString()).GetFullPriceTrack(db, cfg, pageIndex, pageSize);
            }
            new SyncPriceTrack(cfg).getShowUnPriceTraceByCfg(cfg, list.list);
            return list;
        }


        /// <summary>
        /// 记录操作信息
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="msg"></param>
        public static void recordOperatLog(RaldalinConfig cfg, string msg)
        {
            // Any failure while writing the log, including getting the database, is swallowed, so
            // logging cannot stop the sync run.
            try
            {
                RaldalinOperationLog log = new RaldalinOperationLog();
                log.webPath = "";
                log.shopId = cfg.shopID;
                log.keyword = "PriceTrackFull";
                log.module = "Price";
                log.createTime = DateTime.Now;
                log.webPath = "";
                log.rawUrl = "";
                log.IP = "0.0.0.0";
                log.OperationInfo = msg;
                RaldalinOperationLogDal dal = new RaldalinOperationLogDal();
                IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
                dal.AddLog(db, log);
            }
            catch
            {

            }
        }
    }



    /// <summary>
    /// 商品价格跟踪同步
    /// </summary>
    public class SyncPriceTrack : BaseServiceWork
    {
        //同步每页大小
        public int pageSize = 1000;
        //处理的最大页数
        public int maxPage = 50;
        //同时处理任务数
        public int taskCount = 10;

        public SyncPriceTrack(object _data) : base(_data)
        {
        }

        /// <summary>
        /// Uses the same guard as the full sync but a separate per-shop flag, so the two guards do
        /// not block each other. No operation-log entries are written here.
        /// </summary>
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig raldalinConfig = (RaldalinConfig)obj;

            //自定义配置判断
            if (raldalinConfig.extCfg == null || SyncTag.getSyncPriceTrackState(raldalinConfig.shopID))
            {
                WriteLog(raldalinConfig, "商品价格跟踪同步新增", "正在同步中");
                return;
            }

            try
            {
                SyncTag.setisSyncPriceTrackState(true, raldalinConfig.shopID);
                SyncData(raldalinConfig);
            }
            catch (Exception ex)
            {
                WriteLog(raldalinConfig, "自动同步价格跟踪错误信息", ex.Message, ex);
            }
            finally
            {
                SyncTag.setisSyncPriceTrackState(false, raldalinConfig.shopID);
            }
        }

        /// <summary>
        /// The RALDALIN_PIC_FAST_UPLOAD setting selects FastSync, which uses the pageSize, maxPage
        /// and taskCount fields. Otherwise NormalSync runs with its own 200-row requests and a
        /// 25-round cap.
        /// </summary>
        public void SyncData(RaldalinConfig cfg)
        {
            //快速处理pic,21
            if (RaldalinSettingHelper.IsOpen(cfg, EnumIdentification.RALDALIN_PIC_FAST_UPLOAD))
                FastSync(cfg);
            else
                NormalSync(cfg); //==nomarl处理  
        }



        public void FastSync(RaldalinConfig cfg)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            int pagecount = 1;
            var tasks = new List<Task>();
            var list = GetList(db, cfg, 1, pageSize);
            // Page 1 is read synchronously to learn the page count, which is capped at maxPage (50
            // by default). For example, a reported count of 80 reads only pages 1 to 50.
            pagecount = list.pagecount > maxPage ? maxPage : list.pagecount;

            List<QueryListResult<RaldalinPriceTrace>> priceGroup = new List<QueryListResult<RaldalinPriceTrace>>();
            priceGroup.Add(list);
            for (int i = 2; i <= pagecount; i++)
            {
                // Each fetch runs through ThreadHelper with the page index passed as state, and it
                // gets its database through GetDB inside the task. Results are added under a lock
                // because several tasks append to priceGroup at once, so their order follows
                // completion rather than page index. A failed page is logged and is left out of
                // the upload.
                var task = ThreadHelper.StartNew(o =>
                {
                    try
                    {
                        var pageIndex = (int)o;
                        var tempDb = DataBaseHelper.GetDB(cfg.shopID.ToString());
                        var tempList = GetList(tempDb, cfg, pageIndex, pageSize);
                        if (tempList != null)
                        {
                            lock (priceGroup)
                            {
                                priceGroup.Add(tempList);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog(cfg, "自动同步价格跟踪错误信息--Fast", ex.Message, ex);
                    }
                }, i);
                tasks.Add(task);
                // Throttles the fetches in groups of taskCount: after every taskCount tasks it
                // waits for the group and pauses one second. Example: pages 2 to 23 give 22 tasks,
                // which are waited on at 10 and 20, and the last 2 are waited on below.
                if (tasks.Count % taskCount == 0)
                {
                    Task.WaitAll(tasks.ToArray());
                    Thread.Sleep(1000);
                    tasks.Clear();
                }
            }
            if (tasks.Count != 0)
            {
                Task.WaitAll(tasks.ToArray());
                tasks.Clear();
            }
            //接到数据之后立马并发上传数据
            this.taskUploadPrice(priceGroup, cfg);
        }

        /// <summary>
        /// Walks priceGroup from the end so that RemoveAt(i) does not shift the entries still to
        /// visit. Each page is handed to its task as state, so removing it from the list does not
        /// affect the running upload. Uploads run in groups of taskCount with a one-second pause
        /// after each group, and priceGroup is empty on return.
        /// </summary>
        private void taskUploadPrice(List<QueryListResult<RaldalinPriceTrace>> priceGroup, RaldalinConfig cfg)
        {
            var tasks = new List<Task>();
            for (int i = priceGroup.Count - 1; i > -1; i--)
            {
                var task = ThreadHelper.StartNew(o =>
                {
                    var item = (QueryListResult<RaldalinPriceTrace>)o;
                    var tempDb = DataBaseHelper.GetDB(cfg.shopID.ToString());
                    toServer(tempDb, item, cfg);
                }, priceGroup[i]);

                tasks.Add(task);
                priceGroup.RemoveAt(i);
                if (tasks.Count % taskCount == 0)
                {
                    Task.WaitAll(tasks.ToArray());
                    tasks.Clear();
                    Thread.Sleep(1000);
                }
            }

            if (tasks.Count != 0)
            {
                Task.WaitAll(tasks.ToArray());
                tasks.Clear();
                priceGroup.Clear();
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// 正常处理
        /// </summary>
        private void NormalSync(RaldalinConfig cfg)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            int pagecount = 1;
            int maxPage = 25;
            int pageIndex = 1;
            bool goon = true;
            do
            {
                // Page 1 is requested on every round, and pageIndex only counts rounds.
                var list = GetList(db, cfg, 1, 200);
                pagecount = list.pagecount;

                if (list != null && list.list != null && list.list.Count > 0)
                {
                    pageIndex = pageIndex + 1;
                    // The local maxPage of 25 hides the field of the same name. Example: with
                    // pagecount 3, round 1 gives pageIndex 2 (2 < 3, continue) and round 2 gives
                    // 3, which stops after two uploads. At most 25 rounds run, whatever pagecount
                    // reports.
                    goon = pageIndex < pagecount && pageIndex <= maxPage;
                    toServer(db, list, cfg);
                }
                else
                {
                    goon = false;
                }
            }
            while (goon);
        }

        /// <summary>
        /// Chooses the source the same way as the full sync but calls the incremental GetPriceTrack
        /// with an empty string argument. A null result or a null list is returned as it is,
        /// without the price adjustment.
        /// </summary>
        public QueryListResult<RaldalinPriceTrace> GetList(IDataBase db, RaldalinConfig cfg, int pageIndex, int pageSize)
        {
            QueryListResult<RaldalinPriceTrace> list = new QueryListResult<RaldalinPriceTrace>();
            if (cfg.extCfg.isSyncPriceTrace == 2)
            {
                list = ERP.Version.SyncFactory.GetPrice3(cfg.shopID.ToString()).GetPriceTrack(db, "", cfg, pageIndex, pageSize);
            }
            else
            {
                list = ERP.Version.SyncFactory.GetPrice(cfg.shopID.ToString()).GetPriceTrack(db, "", cfg, pageIndex, pageSize);
            }
            if (list == null || list.list == null)
            {
                return list;
            }

            getShowUnPriceTraceByCfg(cfg, list.list);
            return list;
        }

        /// <summary>
        /// 尝试检查是否取含税价格的数据出来
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="list"></param>
        public void getShowUnPriceTraceByCfg(RaldalinConfig cfg, List<RaldalinPriceTrace> list)
        {

            // The PriceTrackSyncType entry of ExtInfo decides which price becomes Price. A missing
            // cfg, ExtInfo or entry gives ERP售价, which is also the default passed to ToEnum, and
            // that value leaves Price unchanged.
            var item = cfg?.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.PriceTrackSyncType.ToString());
            PriceTrackSyncTypeEnum typeValue = item == null ? PriceTrackSyncTypeEnum.ERP售价 : StringExtension.ToEnum<PriceTrackSyncTypeEnum>(item.KeyValue, PriceTrackSyncTypeEnum.ERP售价);
            foreach (var _item in list)
            {
                if (typeValue == PriceTrackSyncTypeEnum.ERP售价含税)
                {
                    _item.Price = _item.TaxedPrice;
                }
                else if (typeValue == PriceTrackSyncTypeEnum.ERP售价不含税)
                {
                    _item.Price = _item.DisPrice;
                }
            }
        }


        /// <summary>
        /// Builds API parameters in batches of 50, or the remainder at the last row, and posts each
        /// batch through toShop. On result code 0 it writes per-row outcomes and advances the
        /// shop's price-trace time. Both lists are cleared after every batch whether the call
        /// succeeded, failed or threw, so a failed batch is not retried here. An empty list sends
        /// nothing.
        /// </summary>
        public void toServer(IDataBase db, QueryListResult<RaldalinPriceTrace> list, RaldalinConfig cfg)
        {
            List<ParamPriceTrace> slist = new List<ParamPriceTrace>();
            List<RaldalinPriceTrace> llist = new List<RaldalinPriceTrace>();
            ParamPriceTrace m;
            string updateTime = "";
            var item = cfg?.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.PriceTrackSyncType.ToString());
            PriceTrackSyncTypeEnum typeValue = item == null ? PriceTrackSyncTypeEnum.ERP售价 : StringExtension.ToEnum<PriceTrackSyncTypeEnum>(item.KeyValue, PriceTrackSyncTypeEnum.ERP售价);
            for (int i = 0, len = list.list.Count; i < len; i++)
            {
                m = new ParamPriceTrace();
                // Uses the same setting as getShowUnPriceTraceByCfg, so rows already adjusted
                // there produce the same value on either path.
                if (typeValue == PriceTrackSyncTypeEnum.ERP售价含税)
                {
                    m.price = list.list[i].TaxedPrice.ToString();
                }
                else if (typeValue == PriceTrackSyncTypeEnum.ERP售价不含税)
                {
                    m.price = list.list[i].DisPrice.ToString();
                }
                else
                {
                    m.price = list.list[i].Price.ToString();
                }
                m.procutId = list.list[i].ProductID.ToString();
                m.skuId = list.list[i].SkuId.ToString();
                m.skuOwnerID = list.list[i].SkuOwnerId;//使用货品所属套账
                m.storeId = list.list[i].storeId.ToString();
                m.unit = list.list[i].ErpUnit;

                // llist keeps every row of the batch, including rows the skuId/storeId filter
                // later removes from slist, so UpdateLocalInfo sees all of them.
                llist.Add(list.list[i]);
                // A Price that ToDecimalIfNull(0m) makes zero or negative becomes 0 on the local
                // row. This happens after m.price has already been taken from it.
                list.list[i].Price = list.list[i].Price.ToDecimalIfNull(0m) <= 0 ? 0 : list.list[i].Price;
                slist.Add(m);

                // updateTime holds the last positive UpdateTime seen and is not reset between
                // batches, so a batch without timestamps reuses the previous batch's value.
                if (list.list[i].UpdateTime > 0)
                {
                    updateTime = ConvertHelper.LongToMSSqlTimeSpan(list.list[i].UpdateTime);
                }

                // Example: 120 rows are sent when i reaches 49, 99 and 119, as batches of 50, 50
                // and 20 rows.
                if (slist.Count == 50 || i == len - 1)
                {
                    //由于价格问题，被判定为参数错误，这边打包之后先过滤。
                    slist.RemoveAll(j => j.skuId.ToInt32IfNullOrEmpty() == 0 || j.storeId.ToInt32IfNullOrEmpty() == 0);
                    try
                    {   
                        var result = toShop(db, slist, cfg);
                        if (result != null && result.code == 0)
                        {
                            // Only code 0 writes outcomes and moves the price-trace time. Any
                            // other code, or a null result, simply drops the batch.
                            UpdateLocalInfo(result.result, llist, cfg);
                            if (!string.IsNullOrEmpty(updateTime))
                            {
                                new RaldalinDal().UpdatePriceTraceTime(db, cfg.shopID, updateTime);
                            }
                        }
                        slist.Clear();
                        llist.Clear();
                    }
                    catch (Exception ex)
                    {
                        var log = LogHelper.GetLogger();
                        log.Caption = $"Winform服务之{this.GetType().Name}出错";
                        log.Content.AppendNewLine(ex.Message);
                        log.WriteLog(LogType.Error);
                        slist.Clear();
                        llist.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Serialises the whole batch to JSON under the single key "prices" and calls PriceTrace
        /// with the shop's appSecret, AccessToken and shopID.
        /// </summary>
        protected CoreAPIResult<List<ParamPriceTrace>> toShop(IDataBase db, List<ParamPriceTrace> list, RaldalinConfig cfg)
        {
            RaldalinServiceAPI raldalinAPI = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            var dic = new Dictionary<string, string>();
            dic["prices"] = list.GetJsonByObj();
            return raldalinAPI.PriceTrace(dic);
        }


        /// <summary>
        /// Matches each local row to the API reply first by skuId and then by unit, treating null
        /// and empty units as equal. The row's Price becomes a status: it is kept when success is
        /// 1, set to -2 when no reply has that skuId, -3 when none has the unit, and -4 for any
        /// other success value. Example: a reply for sku 7 with unit "箱" against a local sku 7 row
        /// with no unit gives -3. Each row is then stored with FZAdd when ErpVersion.IsFZ is true,
        /// otherwise with Add.
        /// </summary>
        public void UpdateLocalInfo(List<ParamPriceTrace> apiResult, List<RaldalinPriceTrace> list, RaldalinConfig cfg)
        {
            bool isFZ = ErpVersion.IsFZ(cfg.shopID.ToString());
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var dal = new RaldalinPriceTraceDal();
            string unit = "";//单位
            for (int i = 0; i < list.Count; i++)
            {
                //从API返回的值里查找数量和单价
                var sub = apiResult.FindAll(x => x.skuId == list[i].SkuId.ToString());
                ParamPriceTrace model;
                if (sub == null || sub.Count == 0)
                {
                    model = new ParamPriceTrace() { success = -2 };
                }
                else
                {
                    unit = string.IsNullOrEmpty(list[i].ErpUnit) ? ""
                      : list[i].ErpUnit;
                    model = sub.Find(x => (string.IsNullOrEmpty(x.unit) ? "" : x.unit) == unit);
                    if (model == null)
                    {
                        model = new ParamPriceTrace() { success = -3 };
                    }
                }
                #region MyRegion
                switch (model.success)
                {
                    case -2://api未覆盖
                        list[i].Price = new decimal(-2);
                        break;
                    case -3://单位不对应
                        list[i].Price = new decimal(-3);
                        break;
                    case 1:
                        break;
                    default:
                        list[i].Price = new decimal(-4);
                        break;
                }

                #endregion
                if (isFZ)
                {
                    dal.FZAdd(db, cfg.shopID, list[i]);
                }
                else
                {
                    dal.Add(db, cfg.shopID, list[i]);
                }

            }
        }
    }
}

/*
 * Uploads each customer's last order time to the Raldalin service and saves the outcome for each
 * customer in the local database. TimeCallBack uses a per-shop SyncTag flag to stop overlapping
 * runs, then loops. In each pass, GetList fetches up to 100 unsynced rows, PostToInterface sends
 * them in one call, and setErpInfo marks each row done or failed and saves the batch. Whether the
 * loop fetches again after a batch depends on a Raldalin setting.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.APIParam;
using System.Threading;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    public class SyncCustomerOrderLastTime : BaseServiceWork
    {

        public SyncCustomerOrderLastTime(object _data) : base(_data) { }

        public override void TimeCallBack(object obj)
        {
            // 判断是否正在同步

            RaldalinConfig config = (RaldalinConfig)obj;
            // The in-progress check comes before the try block, so a run that returns here does
            // not clear the flag owned by the run in progress. Every run that sets the flag clears
            // it in finally.
            if (SyncTag.getSyncCustomerOrderLastTime(config.shopID))
            {
                //当前正在同步中
                WriteLog(config, "上传客户最后下单时间", "正在上传中", null);
                return;
            }
            try
            {
                // 设置同步状态的值

                SyncTag.setSyncCustomerOrderLastTime(true, config.shopID);
                if (config.isSyncCustomerOrderLastTime > 0)
                {
                    IDataBase db = DataBaseHelper.GetDB(config.shopID.ToString());
                    var list = GetList(db, config);

                    // Without the syncCustomerOrderLastTimeMoreApi setting, one batch is sent and
                    // the loop ends because list becomes null. With it, the loop sleeps 50 ms,
                    // fetches again, and stops only when a fetch returns no rows.
                    bool flag = true;
                    while (flag)
                    {
                        if (list != null && list.Count > 0)
                        {
                            PostToInterface(db, config, list);

                            //检查是是否开启 使用最新接口
                            if (RaldalinSettingHelper.IsOpen(config, EnumIdentification.syncCustomerOrderLastTimeMoreApi))
                            {
                                //休息50ms
                                Thread.Sleep(50);
                                // GetList always asks for page 1, so the loop moves on only as
                                // rows saved by setErpInfo stop being returned as unsynced.
                                list = GetList(db, config);
                            }
                            else
                            {
                                list = null;
                            }
                        }
                        else
                        {
                            flag = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(config, "上传客户最后下单时间", ex.Message, ex);
            }
            finally
            {
                //结束同步,设置同步状态为退出同步
                SyncTag.setSyncCustomerOrderLastTime(false, config.shopID);
            }
        }




        /// <summary>
        /// Asks the ERP customer adapter for page 1 with 100 rows. A null page or null data gives
        /// an empty list, so callers never get null.
        /// </summary>
        public List<RaldalinCustomerOrderLastTime> GetList(IDataBase db, RaldalinConfig cfg)
        {
            var param = new QueryPageParam
            {
                shopId = cfg.shopID,
                cfg = cfg,
                pageIndex = 1,
                pageSize = 100,
            };

            var list = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetUnSyncCustomerOrderLastTime(db, param);
            if (list == null || list.data == null)
            {
                return new List<RaldalinCustomerOrderLastTime>();
            }

            return list.data;
        }

        /// <summary>
        /// Maps each row to sid (the server store ID as text) and t (OrderLastTimeStr) and sends
        /// all rows in one call. If anything throws, the batch is logged with its JSON and still
        /// passed to setErpInfo with a null result, so every row is saved as failed.
        /// </summary>
        public void PostToInterface(IDataBase db, RaldalinConfig qctconfig, List<RaldalinCustomerOrderLastTime> list)
        {

            try
            {
                RaldalinServiceAPI api = new RaldalinServiceAPI(qctconfig.appSecret, qctconfig.AccessToken, qctconfig.shopID);
                var postData = list.Select(i => new ParamStoreSetOrderLastTime
                {
                    sid = i.EcShopStoreID.ToString(),
                    t = i.OrderLastTimeStr
                }).ToList();

                var result = api.SetOrderLastTime(postData);

                setErpInfo(db, qctconfig, list, result);
            }
            catch (Exception ex)
            {
                var log = LogHelper.GetLogger();
                log.Caption = "Winform服务之SyncCustomerOrderLastTime出错信息:" + list.GetJsonByObj();
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
                setErpInfo(db, qctconfig, list, null);
            }
        }


        /// <summary>
        /// Sets ShopId on every row, then sets State and Message per row. A null result, a non-zero
        /// code or an empty result list fails every row, using the server message or a fixed text.
        /// Otherwise each row is matched by parsing the returned sid as an int against
        /// EcShopStoreID. For example, a reply entry with sid "12" and s "1" marks the row for
        /// store 12 as State 1 with the current time, while a missing entry or s "0" gives State 0.
        /// All rows are then saved together, and that save's result is returned.
        /// </summary>
        private bool setErpInfo(IDataBase db, RaldalinConfig cfg, List<RaldalinCustomerOrderLastTime> list, CoreAPIResult<List<StoreSetOrderLastTimeResult>> result)
        {
            var dal = new RaldalinDal();
            ICustomer customer = SyncFactory.GetCustomer(cfg.shopID.ToString());
            list.ForEach(i =>
            {
                i.ShopId = cfg.shopID;
                if (result == null || result.code != 0 || result.result == null || !result.result.Any())
                {
                    var flag = result?.message ?? "调用设置商家最后下单时间接口失败";
                    i.State = 0;
                    i.Message = flag;
                    return;
                }
                var item = result.result.Find(j => j.sid.ToInt32IfNullOrEmpty(0) == i.EcShopStoreID);
                if (item == null || item.s == "0")
                {
                    i.State = 0;
                    i.Message = "接口未返回该商家数据";
                    return;
                }
                else
                {
                    i.Message = "最后上传时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    i.State = 1;
                    return;
                }
            });

            return customer.SaveRaldalinCustomerOrderLastTime(db, list);

        }

        public static object locker = new object();
    }
}

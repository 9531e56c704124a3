/*
 * Timer job that reads the ERP's deleted price-track records and posts them to the mall's
 * PriceTrace API in batches of 50. It then writes each record back to the local price-trace table
 * with a status code. TimeCallBack sets a per-shop SyncTag flag to skip overlapping runs and
 * clears it in finally. It fetches the first page, and toServer splits it into batches, sends each
 * through toShop, and passes successful replies to UpdateLocalInfo.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    //同步删除价格跟踪
    public class SyncDeletePriceTrack : BaseServiceWork
    {
        public SyncDeletePriceTrack(object _data) : base(_data)
        {
        }

        public override void TimeCallBack(object obj)
        {
            var cfg = (RaldalinConfig)obj;
            // A run for this shop is still in progress, so this tick is skipped.
            if (SyncTag.getSyncDeletePriceTrackState(cfg.shopID))
            {
                return;
            }

            try
            {
                SyncTag.setSyncDeletePriceTrackState(true, cfg.shopID);
                IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
                RaldalinDal dal = new RaldalinDal();
                // Unless PriceTraceIndexPage is -1, the config is reloaded from the database so
                // the following steps use the stored values.
                if (cfg.PriceTraceIndexPage != -1)
                {
                    cfg = dal.GetRaldalinConfig(db, cfg.shopID.ToString());
                }
                var priceErpDal = SyncFactory.GetPrice(cfg.shopID.ToString());
                int pageSize = 200;

                // Only the first page, at most 200 rows, is requested per tick.
                var pageResult = priceErpDal.GetDeletePriceTrack(db, "", cfg, 1, pageSize);

                int TotalPage = pageResult.pagecount;

                toServer(db, pageResult, cfg);
            }
            catch (Exception ex)
            {
                WriteLog(cfg, "同步删除价格跟踪", ex.Message, ex);
            }
            finally
            {
                SyncTag.setSyncDeletePriceTrackState(false, cfg.shopID);
            }
        }

        /// <summary>
        /// Sends the rows in batches and updates local records only for batches the mall accepts
        /// with code 0.
        /// </summary>
        public void toServer(IDataBase db, QueryListResult<RaldalinPriceTrace> list, RaldalinConfig cfg)
        {
            List<ParamPriceTrace> paraList = new List<ParamPriceTrace>();
            List<RaldalinPriceTrace> trace = new List<RaldalinPriceTrace>();
            ParamPriceTrace param;
            // Holds the converted UpdateTime of the latest row with a positive time, saved with
            // UpdatePriceTraceTime after a successful batch.
            string time = "";
            for (int i = 0, n = list.list.Count; i < n; ++i)
            {
                param = new ParamPriceTrace();

                param.price = list.list[i].Price.ToString();
                param.procutId = list.list[i].ProductID.ToString();
                param.skuId = list.list[i].SkuId.ToString();
                param.skuOwnerID = list.list[i].SkuOwnerId.ToString();
                param.storeId = list.list[i].storeId.ToString();
                param.unit = list.list[i].ErpUnit;
                trace.Add(list.list[i]);
                // A null, zero or negative price is marked -1 before sending; UpdateLocalInfo may
                // set a different code afterwards.
                list.list[i].Price = list.list[i].Price.ToDecimalIfNull(0) <= 0 ? -1 : list.list[i].Price;
                paraList.Add(param);

                if (list.list[i].UpdateTime > 0)
                    time = ConvertHelper.LongToMSSqlTimeSpan(list.list[i].UpdateTime);

                // Flushes at 50 rows or on the last row, e.g. 120 rows go out as 50, 50 and 20; an
                // empty list never enters the loop.
                if (paraList.Count == 50 || i == n - 1)
                {
                    try
                    {
                        var result = toShop(db, paraList, cfg);
                        // A null reply or nonzero code drops the batch: the lists are cleared with
                        // no local update and no time saved.
                        if (result != null && result.code == 0)
                        {
                            UpdateLocalInfo(result.result, trace, cfg);
                            if (!string.IsNullOrEmpty(time))
                                new RaldalinDal().UpdatePriceTraceTime(db, cfg.shopID, time);
                        }
                        paraList.Clear();
                        trace.Clear();
                    }
                    catch (Exception ex)
                    { 
                        ILog log = LogHelper.GetLogger();
                        log.Caption = "Winform服务之SyncPriceTrack出错";
                        log.Content.AppendNewLine(ex.Message);
                        log.WriteLog(LogType.Fatal);
                        paraList.Clear();
                        trace.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Serializes the batch to JSON under the "prices" key and returns the mall's per-row
        /// results.
        /// </summary>
        protected CoreAPIResult<List<ParamPriceTrace>> toShop(IDataBase db, List<ParamPriceTrace> list, RaldalinConfig cfg)
        {
            RaldalinServiceAPI api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);

            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("prices", list.GetJsonByObj());
            return api.PriceTrace(param);
        }

        /// <summary>
        /// Saves each sent row locally, with Price replaced by a status code from the mall's reply;
        /// rows go to FZAdd when ErpVersion.IsFZ is true for the shop, otherwise to Add.
        /// </summary>
        public void UpdateLocalInfo(List<ParamPriceTrace> apiResult, List<RaldalinPriceTrace> list, RaldalinConfig cfg)
        {
            bool fz = ErpVersion.IsFZ(cfg.shopID.ToString());
            IDataBase iDB = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinPriceTraceDal dal = new RaldalinPriceTraceDal();
            for (int i = 0; i < list.Count; i++)
            {
                //  商城返回的是每条价格的同步结果码，按单位和SKU匹配
                var posResult = apiResult.Find(x => x.unit == list[i].ErpUnit && x.skuId == list[i].SkuId.ToString());
                if(posResult == null)
                {
                    // A row absent from the reply is stored as -1.
                    list[i].Price = -1;
                }
                else
                {
                    switch (posResult.success)
                    {
                        //  返回1表示成功，其他值表示需要跟进的返回值
                        case 1:
                            break;
                        case -3:
                            //价格跟踪的SKU设置为-3表示商城端订单商品库存不足
                            list[i].Price = -3;
                            break;
                        case -2:
                            list[i].Price = -2;
                            break;
                        // Any code other than 1, -2 or -3 is stored as -4; on 1 the price is kept.
                        default:
                            list[i].Price = -4;
                            break;
                    }
                }

                if (fz)
                {
                    dal.FZAdd(iDB, cfg.shopID, list[i]);
                }
                else
                {
                    dal.Add(iDB, cfg.shopID, list[i]);
                }
            }
        }
    }
}

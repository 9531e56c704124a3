/*
 * Timer job that, for shops downloading orders in LowSpeedDownLoad mode with
 * IsSyncOrderStopOutStorage turned on, sends the stop-out-of-storage state of orders to the mall.
 * RunSyncOrderStop pages through the ERP's unsynced stop-state orders 50 at a time. toServerStatus
 * calls OrderStopOutStorage for each one and records Sync, or NoSync with the error text. A
 * per-shop SyncTag flag keeps runs from overlapping and is cleared in finally, including on the
 * early return.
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
using System.Runtime.Remoting.Contexts;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    public class SyncOrderStopOutStorage : BaseServiceWork
    {
        public SyncOrderStopOutStorage(object _data) : base(_data)
        {
        }

        public override void TimeCallBack(object obj)
        {
            var cfg = (RaldalinConfig)obj;
            if (SyncTag.getSyncOrderStopState(cfg.shopID))
                return;
            try
            {
                SyncTag.setSyncOrderStopState(true, cfg.shopID);

                RaldalinExtConfig findDownLoadOrderType = cfg.ExtInfo.Find(i => i.KeyWord == EnumIdentification.DownLoadOrderType.ToString());
                // Without a DownLoadOrderType entry the job does nothing this tick.
                if (findDownLoadOrderType == null)
                    return;

                // A value that cannot be parsed counts as LowSpeedDownLoad.
                DownLoadOrderTypeEnum downLoadOrderType = findDownLoadOrderType.KeyValue.ToEnum<DownLoadOrderTypeEnum>(DownLoadOrderTypeEnum.LowSpeedDownLoad);

                RaldalinExtConfig findisSyncOrderStop = cfg.ExtInfo.Find(i => i.KeyWord == EnumIdentification.IsSyncOrderStopOutStorage.ToString());
                // A missing IsSyncOrderStopOutStorage entry means the sync is off.
                bool isSyncOrderStop = findisSyncOrderStop == null ? false : findisSyncOrderStop.KeyValue.ToBool();

                if (downLoadOrderType == DownLoadOrderTypeEnum.LowSpeedDownLoad && isSyncOrderStop)
                {
                    RunSyncOrderStop(cfg);
                }
            }
            catch (Exception ex)
            {
                WriteLog(cfg, "自动同步订单终止状态", ex.Message, ex);
            }
            finally
            {
                SyncTag.setSyncOrderStopState(false, cfg.shopID);
            }
        }

        public void RunSyncOrderStop(RaldalinConfig cfg)
        {
            IOrderM2 erpOrderDal = SyncFactory.GetOrderM2(cfg.shopID.ToString());
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            QueryOrderParam param = new QueryOrderParam();
            param.ShopId = cfg.shopID;
            param.PageIndex = 1;
            param.PageSize = 50;

            PageResult<List<RaldalinNewOrder>> list = null;
            // Stops on an empty page or once the pages read cover rowCount: with 120 rows, the
            // checks after each page are 50, 100 and 150 against 120, so three pages are read.
            do
            {
                list = erpOrderDal.GetUnSyncOrderStopList(db, param);
                //这样就省去了PageCount
                if (list == null || list.data == null || list.data.Count == 0)
                    break;
                foreach (var item in list.data)
                    toServerStatus(db, cfg, item);

                param.PageIndex++;
            }
            while ((param.PageIndex - 1) * param.PageSize < list.rowCount);
        }

        /// <summary>
        /// The DAL is created before the try so the catch can record the failure.
        /// </summary>
        private bool toServerStatus(IDataBase db, RaldalinConfig cfg, RaldalinNewOrder order)
        {
            RaldalinOrderDal dal = new RaldalinOrderDal();
            try
            {
                // A null order returns false inside the try, so no failure is recorded for it.
                if (order == null)
                    return false;
                RaldalinServiceAPI api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);

                order.shopID = cfg.shopID;
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("orderNo", order.orderID);
                // The same fixed operator name is sent for every order.
                param.Add("operName", "演示商户");

                var result = api.OrderStopOutStorage(param);
                if (result == null || result.code != 0)
                {
                    // A null or nonzero reply is thrown so the catch stores NoSync with the
                    // message.
                    throw new Exception(result?.message ?? "商城异常或者商城未响应，订单终止状态同步失败");
                }
                return dal.UpdateSyncOrderStopOutStorage(db, order.shopID, order.orderID, EnumSyncOrderStopOutStorage.Sync, "");
            }
            catch (Exception ex)
            {
                dal.UpdateSyncOrderStopOutStorage(db, order.shopID, order.orderID, EnumSyncOrderStopOutStorage.NoSync, ex.Message);
                return false;
            }
        }
    }

}

/*
 * Receiver endpoints that pull single documents for the current shop from the remote service into
 * the local database: orders, payments, after-sale returns and stores. Each handler parses the
 * `data` parameter and loads the shop's `RaldalinConfig`. Where a feature switch in `ExtInfo` or
 * `extCfg` applies, it is checked first, and the work is then handed to the sync helpers. Each
 * reply echoes the ids it received rather than a sync outcome.
 */
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.UI.API
{
    public class Receiver : APIBase
    {
        /// <summary>
        /// Downloads one order by id and returns that id, whatever `orderHander` did with it.
        /// </summary>
        public object order()
        {
            var r = WebHelper.GetRequestParam("data").ParseFormJson<ParamOrderReceiver>();
            if (r == null)
                throw new ApiException(3000001, "请传入data参数信息");
            var db = DataBaseHelper.GetDB(shop.ID.ToString().ToString());
            var sysConfig = new RaldalinDal().GetRaldalinConfig(db, shop.ID.ToString());
            SyncOrderDownLoadByNoHelper.orderHander(db, sysConfig, r.orderID);
            return r.orderID;
        }

        /// <summary>
        /// Pulls one payment by id. It requires an `ExtInfo` entry with keyword `SCSK` and a
        /// non-empty value. The config comes from the inherited `GetRaldalinConfig` rather than
        /// from `RaldalinDal`.
        /// </summary>
        public object pay()
        {
            var r = WebHelper.GetRequestParam("data").ParseFormJson<ParamPayReceiver>();
            if (r == null || string.IsNullOrEmpty(r.payId))
                throw new ApiException(3000001, "请传入data参数信息");
            var sysConfig = GetRaldalinConfig();
            var payCfg = sysConfig.ExtInfo?.Find(m => m.KeyWord == EnumIdentification.SCSK.ToString() && !string.IsNullOrEmpty(m.KeyValue));
            if (payCfg == null)
                 throw new ApiException(3000001, "未开启收款单同步");
            var payInfo = new SyncABill(sysConfig).getPayByNo(sysConfig, r.payId,"1");
            if (payInfo == null)
                throw new ApiException(3000001, "收款单不存在");
            // Only a payment whose `payStatus` is "1" is stored; any other status is skipped
            // silently, and `payId` is still returned.
            if (payInfo.payStatus == "1")
            {
                var objs = new List<PayListItemResult>();
                objs.Add(payInfo);
                // The single payment is wrapped in a list because `insertIntoDb` takes a batch;
                // batch id 0 is passed.
                new SyncABill(sysConfig).insertIntoDb(objs, sysConfig, 0);
            }
            return r.payId;
        }
        /// <summary>
        /// Downloads one document whose kind is picked by the `BillType` request parameter, and
        /// defaults to `SaleOrder` when that parameter is empty.
        /// </summary>
        public object Bill()
        {
            var r = WebHelper.GetRequestParam("data").ParseFormJson<ParamOrderReceiver>();
            if (r == null)
                throw new ApiException(3000001, "请传入data参数信息");
            var db = DataBaseHelper.GetDB(shop.ID.ToString().ToString());
            var sysConfig = new RaldalinDal().GetRaldalinConfig(db, shop.ID.ToString());

            var billTypeName = WebHelper.GetRequestParam("BillType");
            if (billTypeName.IsNullOrEmpty())
            {
                billTypeName = EnumUpOrderType.SaleOrder.ToString();
            }

            // Any type other than `SaleOrder` or `SalesReturn`, including `WaitAll`, matches no
            // case, so nothing is synced but `orderID` is still returned.
            EnumUpOrderType type = billTypeName.ToEnum(EnumUpOrderType.WaitAll);
            switch (type)
            {
                case EnumUpOrderType.SaleOrder:

                   {
                        SyncOrderDownLoadByNoHelper.orderHander(db, sysConfig, r.orderID);
                        break;
                    }
                case EnumUpOrderType.SalesReturn:
                        {
                            ReceiverReturnOrder(db, sysConfig, r);//售后单
                            break;
                        }

            }

            return r.orderID;
        }

        /// <summary>
        /// Syncs one after-sale return order. It returns an empty string when return sync is off or
        /// no usable batch exists, and otherwise returns the order id; `Bill` ignores this value.
        /// </summary>
        string ReceiverReturnOrder(RALDALIN.Client.Infrastructure.DataBase.IDataBase db, RaldalinConfig raldalinConfig, ParamOrderReceiver param)
        {
            if (!raldalinConfig.extCfg.isSyncReturnedOrder)
                return "";
            SyncGetReturnedOrder getReturned = new SyncGetReturnedOrder(raldalinConfig);
            // The steps run in order: get the batch, fetch the return by id, record the batch
            // against the result, then insert under that batch's id.
            var batch = getReturned.getBatch(raldalinConfig);
            ReturnedResult returnedResult = getReturned.getReturnedOrder(batch, raldalinConfig, param.orderID);
            batch = getReturned.addBatch(raldalinConfig, batch, returnedResult);
            // A batch id below 1 means no batch was recorded, so nothing is inserted.
            if (returnedResult==null||batch.ID < 1)
                return "";
            getReturned.insertIntoDb(returnedResult.returnedOrderList, raldalinConfig, batch.ID);
            return param.orderID;
        }

        /// <summary>
        /// Creates ERP customers for pushed store ids. It requires an `ExtInfo` entry with keyword
        /// `SYNCSTORE` and a non-empty value.
        /// </summary>
        public object store()
        {
            var storeList = WebHelper.GetRequestParam("data").ParseFormJson<List<StoreModel>>();
            if (storeList == null)
                throw new ApiException(3000001, "请传入data参数信息");

            var db = DataBaseHelper.GetDB(shop.ID.ToString().ToString());
            var sysConfig = new RaldalinDal().GetRaldalinConfig(db, shop.ID.ToString());
            var status = sysConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.SYNCSTORE.ToString());
            if (status == null || string.IsNullOrEmpty(status.KeyValue))
                throw new ApiException(3000001, "未开启自动下载新客户设置");
            // 开启下载才下载
            ICustomer syncCustomer = SyncFactory.GetCustomer(shop.ID.ToString());
            var receipts = new List<RaldalinCustomerRelations>();
            // Each store is looked up remotely by id. A store that yields no data is skipped, so
            // one lookup failure does not stop the others.
            foreach (var store in storeList)
            {
                var data = GetEcShopCustomerList(store.storeID, sysConfig);
                if (data != null && data.result != null && data.result.storeList != null && data.result.storeList.Count != 0)
                {
                    // Only the first matching store is used, and it is passed to `AddErpCustomer`
                    // serialized as JSON in `OriginalInfo`.
                    var s = data.result.storeList[0];
                    var result = syncCustomer.AddErpCustomer(db, sysConfig, new RaldalinEcShopOriginalCustomer()
                    {
                        OriginalInfo = s.GetJsonByObj()
                    });

                    // A result with a non-blank `message` counts as a failure and is collected.
                    // All failures are logged together after the loop.
                    if (result != null && !string.IsNullOrWhiteSpace(result.message))
                    {
                        receipts.Add(result);
                    }
                }
            }
            if (receipts.Count > 0)
            {
                RALDALIN.Client.Infrastructure.LogHelper.WriteLog("客户推送失败：" + receipts.GetJsonByObj());
            }
            // Every requested `storeID` is returned, including ones that were skipped or failed.
            return storeList.Select(p => p.storeID).ToList();
        }

        /// <summary>
        /// Asks the remote service for page 1 of up to 10 stores filtered by `storeId`. Any
        /// exception is logged and turned into null, so `store()` skips that id instead of
        /// aborting.
        /// </summary>
        private CoreAPIResult<StoreResult> GetEcShopCustomerList(string storeId, RaldalinConfig raldalinConfig)
        {
            try
            {
                RaldalinServiceAPI qctapi = new RaldalinServiceAPI(raldalinConfig.appSecret, raldalinConfig.AccessToken, raldalinConfig.shopID);
                var dictionary = new System.Collections.Generic.Dictionary<string, string>();
                dictionary["storeId"] = storeId;
                dictionary["page"] = "1";
                dictionary["pageSize"] = "10";
                return qctapi.GetStoreList(dictionary);
            }
            catch (Exception ex)
            {
                new RALDALIN.Client.Infrastructure.LogHelper().WriteTraceLog(ex);
                return null;
            }
        }
    }
}

/*
 * Sends bills read from a shop's database to a remote service as inbound orders, one shop per
 * timer call. TimeCallBack checks the shop's UploadBuy switch and a per-shop busy flag in SyncTag,
 * then SyncDo reads one page of RaldalinUploadBillModel rows and passes them to the public
 * PostToWMS. That method reads and checks eight connection settings, then hands each bill to the
 * private overload, which posts it through CJLWMSSDK. The private overload writes the request,
 * outcome and remote order code back through RaldalinUploadBillDal, whether the post succeeded or
 * failed.
 */
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK.SELDAZO;
using RALDALIN.SDK.SELDAZO.ModelParam;
using RALDALIN.SDK.SELDAZO.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    public class SyncUploadBuy : BaseServiceWork
    {
        public SyncUploadBuy(Object _data) : base(_data)
        {

        }

        public override void TimeCallBack(object obj)
        {
            RaldalinConfig itemParam = obj as RaldalinConfig;
            // The entry must have KeyWord equal to the UploadBuy enum name and a non-empty value;
            // if several match, List.Find returns the first.
            RaldalinExtConfig extConfig = itemParam.ExtInfo.Find(x => x.KeyWord == EnumIdentification.UploadBuy.ToString() && !string.IsNullOrEmpty(x.KeyValue));

            // A missing entry makes the left side null, and null != true, so the job also exits
            // when the switch is absent or does not convert to true.
            if (extConfig?.KeyValue.ToBoolean() != true)
            {
                return;
            }
            // If an earlier call for this shop is still running, this call does nothing rather
            // than start a second upload alongside it.
            bool isLock = SyncTag.GetUploadBuyBillState(itemParam.shopID);
            if (isLock)
            {
                return;
            }

            try
            {
                // The flag is set before the work and cleared in finally, so it is released even
                // when SyncDo throws.
                SyncTag.SetUploadBuyBillState(true, itemParam.shopID);
                this.SyncDo(itemParam);
            }
            catch (Exception ex)
            {
                // Any exception from setting checks, paging or saving ends this run and is logged
                // for the shop; the next call starts over.
                WriteLog(itemParam, "上传采购单", ex.Message, ex);
            }
            finally
            {
                SyncTag.SetUploadBuyBillState(false, itemParam.shopID);
            }
        }

        /// <summary>
        /// Only one page is handled per call; with the defaults, that is at most the first 100 rows
        /// the shop's service returns.
        /// </summary>
        public void SyncDo(RaldalinConfig cfg, int pageIndex = 1, int pageSize = 100)
        {
            int shopId = cfg.shopID;
            var sourceDB = DataBaseHelper.GetDB(shopId.ToString());
            // SyncFactory chooses the service per shop, so the query that decides which bills come
            // back is in that service.
            var service = SyncFactory.GetUploadBuyBill(shopId.ToString());
            QueryPageParam _params = new QueryPageParam()
            {
                shopId = shopId,
                pageIndex = pageIndex,
                pageSize = pageSize
            };
            var result = service.GetPageList(sourceDB, _params);

            this.PostToWMS(sourceDB, cfg, result.data);
        }


        /// <summary>
        /// Reads the settings once for the whole list, so a missing setting throws before any bill
        /// is posted.
        /// </summary>
        public  void PostToWMS(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, RaldalinConfig cfg, List<RaldalinUploadBillModel> list)
        {
            List<RaldalinExtConfig> extInfo = cfg.ExtInfo;
            // KeyWord is parsed into EnumIdentification with NoneConfig as the fallback, so an
            // entry whose keyword doesn't parse matches none of these lookups; a null ExtInfo
            // leaves every value null.
            var apiUrl = extInfo?.Find(i => i.KeyWord.ToEnum(EnumIdentification.NoneConfig) == EnumIdentification.CJL_WMS_ApiUrl)?.KeyValue;
            var appId = extInfo?.Find(i => i.KeyWord.ToEnum(EnumIdentification.NoneConfig) == EnumIdentification.CJL_WMS_AppId)?.KeyValue;
            var appSecret = extInfo?.Find(i => i.KeyWord.ToEnum(EnumIdentification.NoneConfig) == EnumIdentification.CJL_WMS_AppSecret)?.KeyValue;
            var consignor_Id = extInfo?.Find(i => i.KeyWord.ToEnum(EnumIdentification.NoneConfig) == EnumIdentification.CJL_WMS_Consignor_Id)?.KeyValue;
            var consignorCode = extInfo?.Find(i => i.KeyWord.ToEnum(EnumIdentification.NoneConfig) == EnumIdentification.CJL_WMS_ConsignorCode)?.KeyValue;
            var consignorName = extInfo?.Find(i => i.KeyWord.ToEnum(EnumIdentification.NoneConfig) == EnumIdentification.CJL_WMS_ConsignorName)?.KeyValue;
            var storage_Id = extInfo?.Find(i => i.KeyWord.ToEnum(EnumIdentification.NoneConfig) == EnumIdentification.CJL_WMS_Storage_Id)?.KeyValue;
            var storageName = extInfo?.Find(i => i.KeyWord.ToEnum(EnumIdentification.NoneConfig) == EnumIdentification.CJL_WMS_StorageName)?.KeyValue;

            // The checks run in this order and throw on the first blank value, with the setting's
            // name in the message.
            if (string.IsNullOrWhiteSpace(apiUrl))
            {
                throw new Exception("ApiUrl不存在");
            }

            if (string.IsNullOrWhiteSpace(appId))
            {
                throw new Exception("AppId不存在");
            }

            if (string.IsNullOrWhiteSpace(appSecret))
            {
                throw new Exception("AppSecret不存在");
            }

            if (string.IsNullOrWhiteSpace(consignor_Id))
            {
                throw new Exception("Consignor_Id不存在");
            }

            if (string.IsNullOrWhiteSpace(consignorCode))
            {
                throw new Exception("ConsignorCode不存在");
            }

            if (string.IsNullOrWhiteSpace(consignorName))
            {
                throw new Exception("ConsignorName不存在");
            }

            if (string.IsNullOrWhiteSpace(storage_Id))
            {
                throw new Exception("Storage_Id不存在");
            }

            if (string.IsNullOrWhiteSpace(storageName))
            {
                throw new Exception("StorageName不存在");
            }

            // Bills are posted and saved one at a time; an exception that escapes the per-bill
            // method, such as one from the save, stops the rest of the page.
            foreach (var item in list)
            {
                PostToWMS(db, apiUrl, appId, appSecret, consignor_Id, consignorCode, consignorName, storage_Id, storageName, item);
            }
        }

        private void PostToWMS(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, string apiUrl, string appId, string appSecret, string consignor_Id, string consignorCode,
                 string consignorName, string storage_Id, string storageName, RaldalinUploadBillModel model)
        {
            // A new SDK client is built for each bill from the same credentials.
            CJLWMSSDK sdk = new CJLWMSSDK(apiUrl, appSecret, appId);
            // Quantity goes to decimal (null becomes 0), then to text with no decimals, then to
            // int: a qty of 3.6 formats as "4" and is sent as 4. Status and order type are fixed
            // texts for every bill.
            var param = new WMSParamInboundOrderAdd()
            {
                trackingNumber = model.OrderNo,
                statusText = "待审核",
                orderType = "常规预到货",
                consignorCode = consignorCode,
                consignor_Id = consignor_Id,
                consignorName = consignorName,
                storage_Id = storage_Id,
                storageName = storageName,
                providerCode = model.UserCode,
                providerShortName = model.UserName,
                details = model.BillDetail.Select(i => new WMSParamInboundOrderAddDetails()
                {
                    productCode = i.skuNo,
                    quantity = i.qty.ToDecimalIfNull(0).ToString("F0").ToInt32IfNullOrEmpty()
                }).ToList()
            };
            // BillType 100 marks the saved record as this inbound upload, and the sale job uses 1.
            // The request JSON is stored before the call, so it is kept even when the call fails.
            model.BillType = 100;
            model.ReqParam = param.GetJsonByObj();
           
            
            
            try
            { 
                var result = sdk.InboundOrderAdd(param);
                // A null reply is turned into an exception so that the catch below records it as a
                // failure.
                if (result == null)
                {
                    throw new Exception("物流系统入库单返回为空");
                }
                // IsSync is 1 when the reply's result is true and -1 otherwise; Message is cleared
                // on success and holds the remote msg on failure.
                model.IsSync = result.result == true ? 1 : -1;
                model.Message = model.IsSync == 1 ? "" : result.msg;
                model.Result = result.GetJsonByObj();
                // This stays null when the reply carries no data.
                model.ThirdOrderNo = result.data?.orderCode;
            }
            catch (Exception ex)
            {
                // SDK and transport errors are recorded on the bill instead of propagating, so the
                // loop goes on to the next bill.
                model.IsSync = -1;
                model.Message = ex.Message;
                model.Result = "";
            }
            // The bill is saved in every outcome, along with its request, reply and status.
            RaldalinUploadBillDal bll = new RaldalinUploadBillDal();
            bll.SaveRaldalinUploadBill(db, model);


        }
    }
}

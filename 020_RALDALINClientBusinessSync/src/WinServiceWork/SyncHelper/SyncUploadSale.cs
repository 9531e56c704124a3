/*
 * Sends bills read from a shop's database to a remote service as outbound sale orders, one shop
 * per timer call. TimeCallBack runs only when the shop's UploadSale switch converts to true and no
 * earlier run for the shop holds the SyncTag flag. SyncDo then reads one page of
 * RaldalinUploadBillModel rows, and PostToWMS checks eight connection settings before posting each
 * bill through CJLWMSSDK. Each bill's request, status, message and remote order code are saved
 * through RaldalinUploadBillDal, whether the post succeeded or not.
 */
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK.SELDAZO;
using RALDALIN.SDK.SELDAZO.Model;
using RALDALIN.SDK.SELDAZO.ModelParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    public class SyncUploadSale : BaseServiceWork
    {
        public SyncUploadSale(Object _data) : base(_data)
        {

        }

        public override void TimeCallBack(object obj)
        {
            RaldalinConfig itemParam = obj as RaldalinConfig;
            // The entry must have KeyWord equal to the UploadSale enum name and a non-empty value;
            // List.Find takes the first such entry.
            RaldalinExtConfig extConfig = itemParam.ExtInfo.Find(x => x.KeyWord == EnumIdentification.UploadSale.ToString() && !string.IsNullOrEmpty(x.KeyValue));

            // When no entry matches, the left side is null and null != true, so a missing switch
            // also skips the run.
            if (extConfig?.KeyValue.ToBoolean() != true)
            {
                return;
            }
            // This per-shop flag keeps two runs for the same shop from overlapping; a busy shop is
            // skipped until a later call.
            bool isLock = SyncTag.getUploadSaleBillState(itemParam.shopID);
            if (isLock)
            {
                return;
            }

            try
            {
                // The flag is raised just before the work and lowered in finally, so an exception
                // inside SyncDo cannot leave the shop blocked.
                SyncTag.setUploadSaleBillState(true, itemParam.shopID);
                this.SyncDo(itemParam);
            }
            catch (Exception ex)
            {
                // Missing settings, paging errors and save errors all end here and are logged
                // under the shop, so the run stops without taking down the caller.
                WriteLog(itemParam, "上传销售单", ex.Message, ex);
            }
            finally
            {
                SyncTag.setUploadSaleBillState(false, itemParam.shopID);
            }
        }

        /// <summary>
        /// One page per call: with the defaults, at most the first 100 rows that the shop's service
        /// returns are uploaded.
        /// </summary>
        public void SyncDo(RaldalinConfig cfg, int pageIndex = 1, int pageSize = 100)
        {
            int shopId = cfg.shopID;
            var sourceDB = DataBaseHelper.GetDB(shopId.ToString());
            // SyncFactory picks the service for the shop, and that service decides which bills are
            // returned.
            var service = SyncFactory.GetUploadSaleBill(shopId.ToString());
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
        /// The eight settings are read once for the whole list, so a blank one throws before any
        /// bill is posted.
        /// </summary>
        public  void PostToWMS(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, RaldalinConfig cfg, List<RaldalinUploadBillModel> list)
        {
            List<RaldalinExtConfig> extInfo = cfg.ExtInfo;
            // Each KeyWord is parsed into EnumIdentification with NoneConfig as the fallback, so
            // unparsable keywords match nothing; a null ExtInfo makes every value null.
            var apiUrl = extInfo?.Find(i => i.KeyWord.ToEnum(EnumIdentification.NoneConfig) == EnumIdentification.CJL_WMS_ApiUrl)?.KeyValue;
            var appId = extInfo?.Find(i => i.KeyWord.ToEnum(EnumIdentification.NoneConfig) == EnumIdentification.CJL_WMS_AppId)?.KeyValue;
            var appSecret = extInfo?.Find(i => i.KeyWord.ToEnum(EnumIdentification.NoneConfig) == EnumIdentification.CJL_WMS_AppSecret)?.KeyValue;
            var consignor_Id = extInfo?.Find(i => i.KeyWord.ToEnum(EnumIdentification.NoneConfig) == EnumIdentification.CJL_WMS_Consignor_Id)?.KeyValue;
            var consignorCode = extInfo?.Find(i => i.KeyWord.ToEnum(EnumIdentification.NoneConfig) == EnumIdentification.CJL_WMS_ConsignorCode)?.KeyValue;
            var consignorName = extInfo?.Find(i => i.KeyWord.ToEnum(EnumIdentification.NoneConfig) == EnumIdentification.CJL_WMS_ConsignorName)?.KeyValue;
            var storage_Id = extInfo?.Find(i => i.KeyWord.ToEnum(EnumIdentification.NoneConfig) == EnumIdentification.CJL_WMS_Storage_Id)?.KeyValue;
            var storageName = extInfo?.Find(i => i.KeyWord.ToEnum(EnumIdentification.NoneConfig) == EnumIdentification.CJL_WMS_StorageName)?.KeyValue;

            // The checks throw on the first blank setting, in this order, with the setting named
            // in the message.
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

            // Bills are handled one after another; an exception escaping the per-bill method, such
            // as one from the save, skips the rest of the page.
            foreach (var item in list)
            {
                PostToWMS(db, apiUrl, appId, appSecret, consignor_Id, consignorCode, consignorName, storage_Id, storageName, item);
            }

        }

        private void PostToWMS(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, string apiUrl, string appId, string appSecret, string consignor_Id, string consignorCode,
            string consignorName, string storage_Id, string storageName, RaldalinUploadBillModel model)
        {
            // Each bill gets its own SDK client built from the same URL and credentials.
            CJLWMSSDK sdk = new CJLWMSSDK(apiUrl, appSecret, appId);
            // Money values are sent as two-decimal text, so a SaleTotal of 12.5 becomes "12.50".
            // UserName fills both the shipping name and the client short name. Every detail line
            // carries the order-level ErpOrderId, and a null BillDetail sends null details.
            // Quantity goes to decimal (null becomes 0) and is formatted with no decimals before
            // becoming an int, so 3.6 is sent as 4.
            var param = new WMSParamSaleOrderAdd()
            {
                storeOrderCode = model.OrderNo,
                statusText = "待审核",
                orderType = "常规出库单",
                consignorCode = consignorCode,
                consignor_Id = consignor_Id,
                consignorName = consignorName,
                storage_Id = storage_Id,
                storageName = storageName,
                grandTotal = model.SaleTotal.ToString("F2"),
                subTotal = model.DiscountTotal.ToString("F2"),
                mobile=model.Mobile,
                provinceName=model.Province,
                cityName=model.City,
                regionName=model.District,
                shippingName=model.UserName,
                shippingAddress=model.DetailAddress,
                telephone=model.Tel,
                clientCode=model.UserCode,
                clientShortName=model.UserName,
                details = model.BillDetail?.Select(j => new WMSParamSaleOrderAddDetail()
                {
                    storeItemId = model.ErpOrderId,
                    productCode = j.skuNo,
                    quantityOrder = j.qty.ToDecimalIfNull(0).ToString("F0").ToInt32IfNullOrEmpty(),
                    salePrice = j.SalePrice.ToString("F2"),
                    salePriceDiscount = j.DiscountPrice.ToString("F2")

                }).ToList()

            };
            // BillType 1 marks the saved record as this sale upload, and the inbound job uses 100.
            // ReqParam is filled before the call, so the request is kept even when the call fails.
            model.BillType = 1;
            model.ReqParam = param.GetJsonByObj();
            try
            {
                var result = sdk.Sale_OrderAdd(param);
                // A null reply is raised inside the try, so the catch records it as a failure on
                // the bill.
                if (result == null)
                {
                    throw new Exception("物流系统出库单返回为空");
                }
                // IsSync is 1 when the reply's result is true and -1 otherwise; Message is empty
                // on success and the remote msg on failure.
                model.IsSync = result.result == true ? 1 : -1;
                model.Message = model.IsSync == 1 ? "" : result.msg;
                model.Result = result.GetJsonByObj();
                // This stays null when the reply has no data.
                model.ThirdOrderNo = result.data?.orderCode;
            }
            catch (Exception ex)
            {
                // An SDK or network error marks the bill failed with the exception text, and the
                // loop goes on to the next bill.
                model.IsSync = -1;
                model.Message = ex.Message;
                model.Result = "";
            }
            // The save runs after both the success and the failure path, so every bill handled
            // here leaves a stored record.
            RaldalinUploadBillDal bll = new RaldalinUploadBillDal();
            bll.SaveRaldalinUploadBill(db, model);


        }
    }
}

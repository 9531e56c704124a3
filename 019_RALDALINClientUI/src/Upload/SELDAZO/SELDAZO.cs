/*
 * Serves the page actions for pushing sale and purchase bills to a WMS. Each public action reads
 * request parameters and the logged-in shop id, then works through that shop's database and the
 * upload-bill data layer. Most actions reply with JSON: result 0 on success, or -1 with the
 * exception message on failure. Configuration is saved as per-shop key/value rows, and the upload
 * actions read it back through GetRaldalinConfig before posting bills. Pending bills are paged by
 * _getToBeSyncPageList, which both the listing and the batch upload use, and uploaded bills are
 * listed as succeeded or failed by their IsSync value.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RaldalinDal = RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal;
using RaldalinUploadBillDal = RALDALIN.Client.Business.Sync.RALDALIN.InterFace.RaldalinUploadBillDal;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Infrastructure;
using static RALDALIN.Client.Infrastructure.ConvertHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.SELDAZO;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.UI.Models.SELDAZO;
using RALDALIN.Client.UI.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;

namespace RALDALIN.Client.UI.Upload.SELDAZO
{
    /// <summary>
    /// 蓝帆wms白杨，此类已废弃
    /// </summary>
    [Obsolete("蓝帆wms白杨，此类已废弃")]
    public class SELDAZO : BaseHandler
    {
        #region   货主仓库
        /// <summary>
        /// 获取货主列表
        /// </summary>
        public void GetConsignorList()
        {
            // The logged-in shop id scopes both the data layer instance and the consignor query.
            var shopId = LoginUser.getLoginShopId;
            object result = null;
            RaldalinUploadBillDal dal = FactoryQCTDB.GetRaldalinUploadBillDal(LoginUser.getLoginShopId);
            try
            {
                // Only the query sits inside the try, so a failing query is answered as result -1
                // carrying the exception message rather than thrown to the caller.
                List<WMSConsignorShort> list = dal.GetConsignorList(shopId);
                result = new { result = 0, data = list };
            }
            catch (Exception ex)
            {
                result = new { result = -1, message = ex.Message };
            }
            WebHelper.ResponseWrite(result.GetJsonByObj(), true);
        }
        /// <summary>
        /// 获取仓库列表
        /// </summary>
        public void GetStorageList()
        {
            // name goes straight to the storage query without any check, so an absent or blank
            // value is left to the data layer to interpret.
            string name = WebHelper.GetRequestParam("name");
            var shopId = LoginUser.getLoginShopId;
            object result = null;
            RaldalinUploadBillDal dal = FactoryQCTDB.GetRaldalinUploadBillDal(LoginUser.getLoginShopId);
            try
            {
                List<StorageViewModel> list = dal.GetStorageList(shopId, name);
                result = new { result = 0, data = list };
            }
            catch (Exception ex)
            {
                result = new { result = -1, message = ex.Message };
            }
            WebHelper.ResponseWrite(result.GetJsonByObj(), true);
        }
        #endregion
        #region  配置

        public void SaveBaseConfig()
        {
            // Saves the WMS API address, AppId and AppSecret for the logged-in shop, then runs the
            // app_data/WMS.sql script against that shop's database.
            int shopId = LoginUser.getLoginShopId;
            string apiUrl = WebHelper.GetRequestParam("apiUrl");
            string appId = WebHelper.GetRequestParam("appId");
            string appSecret = WebHelper.GetRequestParam("appSecret");
            object result = null;
            try
            {
                // Checked in the order address, AppId, AppSecret; the first blank one stops the
                // action with its message as the reply, before anything is written.
                if (string.IsNullOrWhiteSpace(apiUrl))
                {
                    throw new Exception("接口地址不能为空");
                }
                if (string.IsNullOrWhiteSpace(appId))
                {
                    throw new Exception("AppId不能为空");
                }
                if (string.IsNullOrWhiteSpace(appSecret))
                {
                    throw new Exception("AppSecret不能为空");
                }
                // Each setting becomes one row keyed by the enum member's name, tagged with the
                // shop id and an empty description.
                var dicConfigs = new List<RaldalinExtConfig>()
                {
                    new RaldalinExtConfig(){ ShopId=shopId, KeyWord=EnumIdentification.apiUrl.ToString(), KeyValue=apiUrl,KeyDesc="" },
                    new RaldalinExtConfig(){ ShopId=shopId, KeyWord=EnumIdentification.appId.ToString(), KeyValue=appId ,KeyDesc="" },
                    new RaldalinExtConfig(){ ShopId=shopId, KeyWord=EnumIdentification.appSecret.ToString(), KeyValue=appSecret,KeyDesc=""  }
                };
                IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
                var dal = new RaldalinDal();
                // The settings are saved before the script file is looked for, so a missing
                // WMS.sql leaves them stored while the reply still reports failure.
                dal.SaveExtConfig(db, dicConfigs);

                //读取初始化的sql
                string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "app_data/WMS.sql");
                if (!File.Exists(filePath))
                {
                    throw new Exception("WMS.sql文件不存在");
                }
                using (StreamReader sr = new StreamReader(filePath))
                {
                    // The whole script is read into one string and handed to a single ExecSQL call
                    // on the same shop database the settings went to.
                    var sql = sr.ReadToEnd();
                    db.ExecSQL(sql);
                }
                result = new { result = 0, message = string.Empty, success = true };
            }
            catch (Exception ex)
            {
                result = new { result = -1, message = ex.Message, success = false };
            }
            WebHelper.ResponseWrite(result.GetJsonByObj(), true);
        }
        /// <summary>
        /// 保存配置
        /// </summary>
        public void SaveConfig()
        {
            var shopId = LoginUser.getLoginShopId;
            // Consignor and storage arrive as JSON objects and are parsed before the try block; if
            // parsing gives null, the checks below reject the request with a message.
            var hz = WebHelper.GetRequestParam("consignor").ParseFormJson<WMSConsignorShort>();
            var storage = WebHelper.GetRequestParam("storage").ParseFormJson<StorageViewModel>();
            // The two upload switches are stored as "1" or "0"; the two sync modes are stored as
            // the raw request strings, without any check.
            var isUploadSaleBill = WebHelper.GetRequestParam("isUploadSaleBill").ToBoolean();
            var isUploadBuyBill = WebHelper.GetRequestParam("isUploadBuyBill").ToBoolean();
            var UploadBuyBillType = WebHelper.GetRequestParam("UploadBuyBillType"); //采购单同步模式
            var UploadSaleBillType = WebHelper.GetRequestParam("UploadSaleBillType"); //销售单同步模式
            object result = null;
            try
            {

                if (hz == null)
                {
                    throw new Exception("货主信息不存在");
                }
                if (storage == null)
                {
                    throw new Exception("仓库信息不存在");
                }
                // Nine rows are written: consignor id, code and name, storage id and name, the two
                // upload switches and the two sync modes, each keyed by its enum member's name.
                var dicConfigs = new List<RaldalinExtConfig>()
                {
                    new RaldalinExtConfig(){ ShopId=shopId, KeyWord=EnumIdentification.consignorId.ToString(), KeyValue=hz.Consignor_Id ,KeyDesc="货主id" },
                    new RaldalinExtConfig(){ ShopId=shopId, KeyWord=EnumIdentification.consigorCode.ToString(), KeyValue=hz.ConsignorCode,KeyDesc="货主编号"  },
                    new RaldalinExtConfig(){ ShopId=shopId, KeyWord=EnumIdentification.consigorName.ToString(), KeyValue=hz.ConsignorName,KeyDesc="货主名称"  },
                    new RaldalinExtConfig(){ ShopId=shopId, KeyWord=EnumIdentification.storageId.ToString(), KeyValue=storage.Storage_Id,KeyDesc="仓库Id"  },
                    new RaldalinExtConfig(){ ShopId=shopId, KeyWord=EnumIdentification.storageName.ToString(), KeyValue=storage.StorageName ,KeyDesc="仓库名称" },
                    new RaldalinExtConfig(){ ShopId=shopId, KeyWord=EnumIdentification.isUploadSaleBill.ToString(), KeyValue=isUploadSaleBill?"1":"0", KeyDesc=""},
                    new RaldalinExtConfig(){ ShopId=shopId, KeyWord=EnumIdentification.isUploadBuyBill.ToString(), KeyValue=isUploadBuyBill?"1":"0", KeyDesc=""},
                    new RaldalinExtConfig(){ ShopId=shopId, KeyWord=EnumIdentification.UploadBuyBillType.ToString(), KeyValue=UploadBuyBillType, KeyDesc="采购单同步模式"},
                    new RaldalinExtConfig(){ ShopId=shopId, KeyWord=EnumIdentification.UploadSaleBillType.ToString(), KeyValue=UploadSaleBillType, KeyDesc="销售单同步模式"},

                };
                IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
                var dal = new RaldalinDal();
                // Written to the same per-shop key/value store as SaveBaseConfig.
                dal.SaveExtConfig(db, dicConfigs);
                result = new { result = 0, message = string.Empty, success = true };
            }
            catch (Exception ex)
            {
                result = new { result = -1, message = ex.Message, success = false };
            }
            WebHelper.ResponseWrite(result.GetJsonByObj(), true);
        }


        #endregion



        #region   待同步 
        /// <summary>
        /// 待同步列表
        /// </summary>
        public void ToBeSyncList()
        {
            // billType chooses between sale and buy bills; the pending page is then copied row by
            // row into the view model type before it is serialized.
            RaldalinUploadBillType billType = WebHelper.GetRequestParam("billType").ToEnum<RaldalinUploadBillType>();
            int shopId = LoginUser.getLoginShopId;
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            PageResult<List<RaldalinUploadBillModel>> pageResult = _getToBeSyncPageList(db, shopId, billType);

            // The paging counts are carried over unchanged; a null data list stays null instead of
            // becoming an empty one.
            PageResult<List<RaldalinUploadBillViewModel>> model = new PageResult<List<RaldalinUploadBillViewModel>>() { pageCount = pageResult.pageCount, pageSize = pageResult.pageSize, rowCount = pageResult.rowCount };
            model.data = pageResult.data?.Select(i => i.Copy<RaldalinUploadBillViewModel>()).ToList();
            WebHelper.ResponseWrite(model.GetJsonByObj(), true);

        }

        /// <summary>
        /// 获取待同步列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        private PageResult<List<RaldalinUploadBillModel>> _getToBeSyncPageList(IDataBase db, int shopId, RaldalinUploadBillType billType)
        {
            // Paging comes from the request, with 1 and 20 given to the conversions as defaults;
            // ListSyncToWMS reads the same parameters, so a batch upload covers the same page the
            // list shows.
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt(1);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            PageResult<List<RaldalinUploadBillModel>> models = null;
            QueryPageParam arg = null;
            // Each bill type gets its own implementation from SyncFactory for this shop; any other
            // bill type leaves models null.
            switch (billType)
            {
                case RaldalinUploadBillType.sale:
                    IUploadSaleBill salebill = SyncFactory.GetUploadSaleBill(shopId.ToString());
                    arg = new QueryPageParam() { shopId = shopId, pageIndex = pageIndex, pageSize = pageSize };
                    models = salebill.GetPageList(db, arg);
                    break;
                case RaldalinUploadBillType.buy:
                    IUploadBuyBill buybill = SyncFactory.GetUploadBuyBill(shopId.ToString());
                    arg = new QueryPageParam() { shopId = shopId, pageIndex = pageIndex, pageSize = pageSize };
                    models = buybill.GetPageList(db, arg);
                    break;
            }
            return models;
        }
        #endregion
        /// <summary>
        /// 单个上传
        /// </summary>
        public void SingleSyncToWMS()
        {

            object result;
            try
            {
                // The bill to upload arrives as a JSON model from the client rather than being
                // reloaded from the database.
                RaldalinUploadBillType billType = WebHelper.GetRequestParam("billType").ToEnum<RaldalinUploadBillType>();
                RaldalinUploadBillModel model = WebHelper.GetRequestParam("model").ParseFormJson<RaldalinUploadBillModel>();
                if (model == null)
                {
                    throw new Exception("model不能为空");
                }
                var ShopId = LoginUser.getLoginShopId;
                IDataBase db = DataBaseHelper.GetDB(ShopId.ToString());
                // The same config is passed to both the uploader's constructor and its PostToWMS
                // call.
                var config = GetRaldalinConfig();
                switch (billType)
                {
                    case RaldalinUploadBillType.sale:
                        var sales = new SyncUploadSale(config);
                        // The single bill is wrapped in a one-item list so that the batch upload
                        // path is reused.
                        sales.PostToWMS(db, config, new List<RaldalinUploadBillModel>() { model });
                        break;
                    case RaldalinUploadBillType.buy:
                        var buys = new SyncUploadBuy(config);
                        buys.PostToWMS(db, config, new List<RaldalinUploadBillModel>() { model });
                        break;

                }
                // Success here only means PostToWMS returned without throwing.
                result = new { result = 0, message = string.Empty };
            }
            catch (Exception ex)
            {
                result = new { result = -1, message = ex.Message };
            }
            WebHelper.ResponseWrite(result.GetJsonByObj(), true);
        }
        /// <summary>
        /// 临时 按时间段一次性同步
        /// </summary>
        public void PageSyncByDate()
        {
            object result = null;
            try
            {
                // Pushes the bills for the range given by beginDate and endDate through the
                // factory implementation's paged sync instead of through PostToWMS.
                RaldalinUploadBillType billType = WebHelper.GetRequestParam("billType").ToEnum<RaldalinUploadBillType>();
                DateTime beginDate = WebHelper.GetRequestParam("beginDate").ToDateTimeIfNull();
                DateTime endDate = WebHelper.GetRequestParam("endDate").ToDateTimeIfNull();
                int ShopId = LoginUser.getLoginShopId;
                IDataBase db = DataBaseHelper.GetDB(ShopId.ToString());
                var config = GetRaldalinConfig();
                QueryOrderBillParam arg = null;
                // sign stays empty for a bill type other than sale or buy, so such a request still
                // answers result 0 with an empty message.
                string sign = string.Empty;
                switch (billType)
                {
                    case RaldalinUploadBillType.sale:
                        IUploadSaleBill salebill = SyncFactory.GetUploadSaleBill(ShopId.ToString());
                        arg = new QueryOrderBillParam() { ShopId = ShopId, BeginDate = beginDate, EndDate = endDate };
                        sign = salebill.SynsSalePageList(db, arg);
                        break;
                    case RaldalinUploadBillType.buy:
                        IUploadBuyBill buybill = SyncFactory.GetUploadBuyBill(ShopId.ToString());
                        arg = new QueryOrderBillParam() { ShopId = ShopId, BeginDate = beginDate, EndDate = endDate };
                        sign = buybill.SynsBuyPageList(db, arg);
                        break;
                }
                // The string returned by the paged sync becomes the reply's message.
                result = new { result = 0, message = sign };
            }
            catch (Exception ex)
            {
                result = new { result = -1, message = ex.Message };
            }
            WebHelper.ResponseWrite(result.GetJsonByObj(), true);
        }
        /// <summary>
        /// 批量上传
        /// </summary>
        public void ListSyncToWMS()
        {
            RaldalinUploadBillType billType = WebHelper.GetRequestParam("billType").ToEnum<RaldalinUploadBillType>();
            var ShopId = LoginUser.getLoginShopId;
            IDataBase db = DataBaseHelper.GetDB(ShopId.ToString());
            object result = null;
            try
            {
                // Reloads only the pending page named by pageIndex and pageSize, so bills on other
                // pages are not sent by this call; for example pageIndex 2 with pageSize 20 sends
                // at most rows 21 to 40.
                PageResult<List<RaldalinUploadBillModel>> pageResult = _getToBeSyncPageList(db, ShopId, billType);
                // A null result, null data or an empty page becomes an error reply instead of an
                // empty upload.
                if (pageResult == null || pageResult.data == null || !pageResult.data.Any())
                {
                    throw new Exception("数据为空");
                }
                // Config is read only after a non-empty page is found.
                var config = GetRaldalinConfig();
                switch (billType)
                {
                    case RaldalinUploadBillType.sale:
                        var sales = new SyncUploadSale(config);
                        sales.PostToWMS(db, config, pageResult.data);
                        break;
                    case RaldalinUploadBillType.buy:
                        var buys = new SyncUploadBuy(config);
                        buys.PostToWMS(db, config, pageResult.data);
                        break;
                }
                result = new { result = 0, message = string.Empty };
            }
            catch (Exception ex)
            {
                result = new { result = -1, message = ex.Message };
            }
            WebHelper.ResponseWrite(result.GetJsonByObj(), true);
        }
        #region  已同步
        /// <summary>
        /// 成功列表
        /// </summary>
        public void SuccessList()
        {
            // Lists bills with IsSync 1; FailedList builds the same filter with -1.
            RaldalinUploadBillType billType = WebHelper.GetRequestParam("billType").ToEnum<RaldalinUploadBillType>();
            string keyword = WebHelper.GetRequestParam("keyword");
            // pageIndex is converted with ToInt32IfNullOrEmpty while pageSize uses ToInt, given 1
            // and 20 respectively.
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int shopId = LoginUser.getLoginShopId;
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            RaldalinUploadBillDal dal = FactoryQCTDB.GetRaldalinUploadBillDal(shopId);
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["BillType"] = billType.ToString();
            dic["IsSync"] = 1.ToString();
            // The OrderNo filter is added only for a non-blank keyword; otherwise every row of
            // that bill type and sync state is listed.
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                dic["OrderNo"] = keyword;
            }
            // shopId is not put into the query parameter; it is passed to GetList as its own
            // argument.
            var arg = new QueryPageParam()
            {
                pageIndex = pageIndex,
                pageSize = pageSize,
                dicWhere = dic
            };
            // The data layer's result is serialized as it comes back, with no try block, so an
            // exception here is not turned into a result -1 reply.
            WebHelper.ResponseWrite(dal.GetList(db, shopId, arg).GetJsonByObj(), true);
        }
        /// <summary>
        /// 失败列表
        /// </summary>
        public void FailedList()
        {
            RaldalinUploadBillType billType = WebHelper.GetRequestParam("billType").ToEnum<RaldalinUploadBillType>();
            string keyword = WebHelper.GetRequestParam("keyword");
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int shopId = LoginUser.getLoginShopId;
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            RaldalinUploadBillDal dal = FactoryQCTDB.GetRaldalinUploadBillDal(shopId);
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["BillType"] = billType.ToString();
            // -1 selects the bills whose upload failed.
            dic["IsSync"] = (-1).ToString();
            if (!string.IsNullOrWhiteSpace(keyword))
            {
                dic["OrderNo"] = keyword;
            }
            var arg = new QueryPageParam()
            {
                pageIndex = pageIndex,
                pageSize = pageSize,
                dicWhere = dic
            };
            WebHelper.ResponseWrite(dal.GetList(db, shopId, arg).GetJsonByObj(), true);
        }
        /// <summary>
        /// 重置同步计数器
        /// </summary>
        public void ResetSyncCount()
        {
            // id is nullable and is passed to the data layer unchanged, together with the bill
            // type and shop id.
            int? id = WebHelper.GetRequestParam("id").ToInt32();
            RaldalinUploadBillType billType = WebHelper.GetRequestParam("billType").ToEnum<RaldalinUploadBillType>();
            int shopId = LoginUser.getLoginShopId;
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            RaldalinUploadBillDal dal = FactoryQCTDB.GetRaldalinUploadBillDal(shopId);
            dal.ResetSyncCount(db, shopId, id, billType);
            // The reply is result 0 whenever ResetSyncCount returns; an exception from it is not
            // caught in this action.
            WebHelper.ResponseWrite(new { result = 0 }.GetJsonByObj(), true);
        }
        #endregion


    }
}

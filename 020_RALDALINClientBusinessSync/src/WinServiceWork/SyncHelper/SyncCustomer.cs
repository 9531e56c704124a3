/*
 * Pushes customer records from the ERP for one shop to the online store service and records each
 * outcome in the local database. TimeCallBack guards against overlapping runs per shop. It then
 * either delegates to SyncCustomerMulti when the shop uses multiple account sets, or runs doSync
 * on the shop's database. doSync fetches batches through GetList and hands them to AddCustomer,
 * which calls PostToInterface for each record and then SetEcShopStoreType once for the whole
 * batch. PostToInterface picks add, update or delete from the record's reason code, calls the
 * matching API and routes the reply to setErpInfo or AddFail, while failures raise isSendFailMsg
 * so one push message can follow the run.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.APIParam;

using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.SDK;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.MyDBHelper;

using System.Xml.Serialization;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 同步客户
    /// </summary>
    public class SyncCustomer : BaseServiceWork
    {
        public SyncCustomer(object _data) : base(_data) { }

        /// <summary>
        /// Static, so one lock object is shared by every instance of this class and its subclasses
        /// on all threads.
        /// </summary>
        public static object locker = new object();

        /// <summary>
        /// Reset to false at the start of each run on this instance. setErpInfo and the exception
        /// path of PostToInterface set it to true, and TimeCallBack then sends one failure push
        /// message for the whole run.
        /// </summary>
        protected bool isSendFailMsg;

        public override void TimeCallBack(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;
            //如果正在同步中，就层级返回
            if (SyncTag.getSyncCustomerState(cfg.shopID))
            {
                // A run for this shop is still in progress (the flag is kept per shopID), so this
                // tick only logs and returns, leaving that run untouched.
                WriteLog(cfg, "客户同步中", "正在同步中");
                return;
            }
            try
            {
          
                // The flag is set inside try so the finally block clears it even when the
                // multi-account run or doSync throws; otherwise every later tick for this shop
                // would be skipped.
                SyncTag.setSyncCustomerState(true,cfg.shopID);
                isSendFailMsg = false;
                // Only a value above zero enables the sync, but the failure push check below runs
                // either way.
                if (cfg.isSyncCustomer> 0)
                {
                    // Shops with multiple account sets are handled entirely by SyncCustomerMulti;
                    // the single-database path opens the shop's database by its shopID string.
                    if (MultiHelper.IsOpenMultiByShopId(cfg.shopID))
                    {
                        new SyncCustomerMulti(cfg).TimeCallBack(cfg);
                    }
                    else
                    {
                        IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
                        doSync(db, cfg);
                    }


                }
                // At most one failure message is sent per run, however many records failed.
                if (isSendFailMsg)
                {
                    //消息推送
                    MsgPushHelper.instance(cfg).SendCustomerFail("");

                }
               
            }
            catch (Exception ex)
            {
                // An exception outside the per-record handling, for example from GetList or the
                // database lookup, ends the run and is only logged.
                WriteLog(cfg, "同步客户", ex.Message,ex);
            }
            finally
            {
                SyncTag.setSyncCustomerState(false,cfg.shopID);
            }
        }


        /// <summary>
        /// 同步新增的客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        protected virtual bool doSync(IDataBase db, RaldalinConfig cfg)
        {
    
            //新增客户
            string reasonType = EnumCustomerType.Add.ToString("d");
            // Only records whose reason is Add are fetched here; SyncCustomerUpdate fetches the
            // Update reason.
            List<RaldalinCustomerRelations> RaldalinStoreRelationslist = GetList(db, cfg, reasonType);
            bool isGo = true;
            while (isGo)//递归取直至取完
            {
                if (RaldalinStoreRelationslist != null && RaldalinStoreRelationslist.Count > 0)
                {
                    AddCustomer(db, cfg, RaldalinStoreRelationslist);
                    // With the IsInsertTime setting on, the loop pauses 50 ms and fetches again
                    // until GetList returns an empty list. If handled records drop out of the
                    // query, 250 pending records run as batches of 100, 100 and 50. With the
                    // setting off, only the first batch of up to 100 is handled, because clearing
                    // the list makes the next pass end the loop.
                    if (RaldalinSettingHelper.IsOpen(cfg, EnumIdentification.IsInsertTime))
                    {
                        Thread.Sleep(50);
                        RaldalinStoreRelationslist = GetList(db, cfg, reasonType);                     
                    }
                    else
                    {
                        RaldalinStoreRelationslist = null;                       
                    }

                }
                else
                {
                    isGo = false;
                }
            }
            return isGo;
        }

        /// <summary>
        /// 获取客户集合
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="ReasonType"></param>
        /// <returns></returns>
        public List<RaldalinCustomerRelations> GetList(IDataBase db, RaldalinConfig cfg, string ReasonType)
        {
            // Always asks for page 1 with 100 rows, filtered by reason type and isSyncTask=1, so
            // repeated calls only move on if handled records no longer match the filter.
            QueryPageParam param = new QueryPageParam()
            {
                shopId = cfg.shopID,
                cfg = cfg,
                pageIndex = 1,
                pageSize = 100,
                dicWhere = new Dictionary<string, string>() 
                { 
                    {"ReasonType",ReasonType},
                    {"isSyncTask","1"}
                }
            };
            PageResult<List<RaldalinCustomerRelations>> result = CustomerMemberRouter.GetCustomerCanNot(db, param);
            // A null reply or null data becomes an empty list, so callers never get null from
            // here.
            if (result == null || result.data == null)
            {
                return new List<RaldalinCustomerRelations>();
            }
            // SetBaseInfoOwner runs only when data is present, on the same list that is returned.
            this.SetBaseInfoOwner(db, cfg, result.data);
            return result.data;
        }



        /// <summary>
        /// 同步客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="list"></param>
        public void AddCustomer(IDataBase db, RaldalinConfig cfg, List<RaldalinCustomerRelations> list)
        {
            // Records are posted one at a time. PostToInterface catches exceptions raised while
            // posting, so one failing record does not stop the rest of the batch.
            foreach (RaldalinCustomerRelations info in list)
            {
                PostToInterface(db, info, cfg);
            }
            // Store types are set after all posts, so added records already carry the
            // EcShopStoreID that setErpInfo filled in.
            SetEcShopStoreType(db, cfg, list);
        }



        /// <summary>
        /// 回写
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="item"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        protected bool AddFail(IDataBase db, RaldalinConfig cfg, RaldalinCustomerRelations item, string message)
        {
            // The reason code is used as an index: 1, 2 and 3 give the add, update and delete
            // labels, and 0, 4 and 5 give an empty label. For example, reason 2 with name ABC
            // yields the update label followed by 《ABC》 and the error text.
            string[] rn = { "", "新增", "修改", "删除", "", "" };
            item.message = string.Format("{0}《{1}》 出现错误,错误原因:{2}，请手动处理后，点击“重置”",
                rn[item.Reason.ToInt32IfNull()] , item.ErpBtypeName, message);
            // State 0 marks the record as failed; the stored message tells the user to fix it by
            // hand and press reset.
            item.state = 0;
            return new RaldalinDal().AddBtypeFail(db, item, cfg);
        }

        /// <summary>
        /// 将获取到的信息回写到ERP中
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="item"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        protected virtual bool setErpInfo(IDataBase db, RaldalinConfig cfg, RaldalinCustomerRelations item, CoreAPIResult<AddStoreResult> result)
        {
            RaldalinDal dal = new RaldalinDal();
            // Failure means a non-zero API code or a reply whose state is not 1. The message comes
            // from the nested result when present, otherwise from the top-level reply.
            if (result.code != 0 || result.result.state != 1)
            {
                #region 同步失败
                string message = result.result != null ? result.result.message : result.message;
                isSendFailMsg = true;
                return AddFail(db, cfg, item, message);
                #endregion
            }


            #region 同步成功
            // On success the returned storeId is parsed to an int (0 if missing), and the ERP name
            // and number become the store's name and number.
            item.EcShopStoreID = result.result.storeId.ToInt32IfNull(0);
            item.EcShopStoreName = item.ErpBtypeName;
            item.EcShopStoreNo = item.ErpBtypeNo;
            item.shopID = cfg.shopID;
            bool falg = false;
            // If no relation for this store id exists yet in the shop, the relation is written
            // with mode 1 (add); otherwise it is written with mode 2 (update). Only a successful
            // write calls setTag.
            if (dal.CheckEcShopStore(db, item.EcShopStoreID.ToString(), cfg.shopID).ToInt32IfNull(0) == 0)
            {
                //新增
                falg = dal.SetStoreRelations(db, item,"1");
            }
            else
            {
                //修改
                falg = dal.SetStoreRelations(db, item, "2");
            }
            if (falg)
            {
                setTag(cfg, item.EcShopStoreID);
            }
            return falg;
            #endregion
        }

        private string getOutId(string ErpCustomerID, MultiDBInfo dbInfo)
        {
            // Outside multi-account mode, or for account set 0, the ERP id is sent unchanged.
            // Otherwise the set id is appended: ERP id B01 in set 3 gives B01_db_3, so the same
            // ERP id from different sets maps to different outIds.
            if (dbInfo == null || dbInfo.ID == 0)
            {
                return ErpCustomerID;
            }
            else 
            {
                return string.Format("{0}_db_{1}", ErpCustomerID, dbInfo.ID);
            }
        }

        /// <summary>
        /// 同步接口
        /// </summary>
        /// <param name="db"></param>
        /// <param name="store"></param>
        /// <param name="qctconfig"></param>
        public void PostToInterface(IDataBase db, RaldalinCustomerRelations store, RaldalinConfig qctconfig)
        {
            try
            {
                #region 检查客户是否同步过

                #region 多账套新增，判断是否已经在其他店铺同步过
                // For additions in multi-account mode, a customer already linked in another
                // account set is recorded as failed with that set's name and is never sent to the
                // API.
                if (store.Reason == EnumCustomerType.Add.ToString("d") 
                    && MultiHelper.IsOpenMultiByShopId(qctconfig.shopID))
                {
                    RaldalinMultiCustomerRelations mulExsit = new RaldalinMultiCustomerRelationsFactory().ExistsOtherMultiSyncedAddCustomer(db, qctconfig.shopID, store);
                    if (mulExsit != null)
                    {
                        store.message = "该往来单位已在其他账套【" + mulExsit.dbName + "】中设置对应关系";
                        store.state = 0;
                        new RaldalinDal().AddBtypeFail(db, store, qctconfig);
                        return;
                    }
                }
                #endregion

                // Records with any other reason code are skipped silently, with nothing written
                // back.
                if (store.Reason != EnumCustomerType.Add.ToString("d")
                    && store.Reason != EnumCustomerType.Update.ToString("d")
                    && store.Reason != EnumCustomerType.Del.ToString("d")
                    )
                {
                    return;
                }
                #endregion


                #region 构造参数
                Dictionary<string, string> param = new Dictionary<string, string>();
                param["outId"] = getOutId(store.ErpBtypeID, db.MultiDb);
                param["name"] = store.ErpBtypeName;
                param["tel"] = store.ErpBtypeTel;
                param["code"] = store.ErpBtypeNo;
                param["ysTotal"] = store.YsTotal;// 期初欠款
                param["yfTotal"] = store.YfTotal;// 期初预付       
                param["parName"] = store.parName;
                // OFullName is sent as JSON, or as an empty string when it is null or empty.
                param["OFullName"] = (store.OFullName == null || store.OFullName.Count == 0) ? "" : store.OFullName.GetJsonByObj();
                // Optional fields are added only when non-empty, so absent values are left out of
                // the request rather than sent as empty strings.
                if (!string.IsNullOrEmpty(store.Address))
                {
                    param["Address"] = store.Address;//通讯地址
                }

                if (!string.IsNullOrEmpty(store.Province))
                {
                    param["Province"] = store.Province;//省
                }
                if (!string.IsNullOrEmpty(store.City))
                {
                    param["City"] = store.City;//>市
                }
                if (!string.IsNullOrEmpty(store.County))
                {
                    param["County"] = store.County;//区
                }
                if (!string.IsNullOrEmpty(store.Remark))
                {
                    param["Remark"] = store.Remark;//备注
                }
                if (!string.IsNullOrEmpty(store.Area))
                {
                    param["Area"] = store.Area;//地区
                }

                RaldalinServiceAPI api = new RaldalinServiceAPI(qctconfig.appSecret, qctconfig.AccessToken, qctconfig.shopID);
                #endregion
                // The literal codes 3 and 2 select delete and update; any other code that passed
                // the filter above is treated as add.
                switch (store.Reason)
                {
                    case "3"://删除
                        param["storeId"] = store.EcShopStoreID.ToString();
                        CoreAPIResult<string> API_Del = api.DeleteStore(param);
                        // A successful delete closes the shop's relation for this store id. A
                        // failed delete goes through AddFail, which stores state 0 with the API
                        // message.
                        if (API_Del.code == 0)
                        {
                            RaldalinDal dal = new RaldalinDal();

                            dal.CloseCustomerRelations(db, store.EcShopStoreID.ToString(), qctconfig.shopID);
                            //ERP端在成功的情况下，不修改状态
                        }
                        else
                        {
                            AddFail(db, qctconfig, store, API_Del.message);
                        }
                        break;
                    case "2"://修改
                        // Updates send the same parameters plus storeId and share setErpInfo with
                        // additions, so both paths write the relation back in the same way.
                        param["storeId"] = store.EcShopStoreID.ToString();

                        #region 回写
                        CoreAPIResult<AddStoreResult> API_U = api.UpdateStore(param);
                        setErpInfo(db, qctconfig, store, API_U);
                        #endregion
                        break;
                    default://新增
                        #region 回写
                        CoreAPIResult<AddStoreResult> API_Add = api.AddStore(param);
                        setErpInfo(db, qctconfig, store, API_Add);
                        #endregion
                        break;
                }
            }
            catch (Exception exx)
            {
                // An exception while posting this record is logged with the record serialized as
                // JSON, raises the failure push flag and is stored on the record through AddFail.
                ILog log = LogHelper.GetLogger();
                log.Caption = "Winform服务之SyncCustomer出错信息:" + store.GetJsonByObj();
                log.Content.AppendNewLine(exx.Message);
                log.WriteLog();
                isSendFailMsg = true;
                AddFail(db, qctconfig, store, exx.Message);
            }
        }

        protected void setTag(RaldalinConfig cfg, int customerId)
        {

        }

        #region 设置客户的类型（ 哪个级别的）
        private void SetEcShopStoreType(IDataBase db, RaldalinConfig cfg, List<RaldalinCustomerRelations> list)
        {
            IConfig syncConfig = SyncFactory.GetConfig(cfg.shopID.ToString());
            // This step runs only when ExtInfo holds an EnabledSetStoreType entry whose value
            // converts to true.
            RaldalinExtConfig setTypeConfig = cfg.ExtInfo == null ? null : cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.EnabledSetStoreType.ToString());
            if (setTypeConfig == null || setTypeConfig.KeyValue == null || setTypeConfig.KeyValue.ToBoolean() == false)
            {
                return;
            }
            // Deletions are left out, and so are records without a positive EcShopStoreID, such as
            // a failed add.
            List<RaldalinCustomerRelations> setCustomerlist = list.Where(l => l.Reason != EnumCustomerType.Del.ToString("d") && l.EcShopStoreID > 0).ToList();
            if (setCustomerlist == null || setCustomerlist.Count == 0)
            {
                return;
            }
            List<EcShopStoreTypeInfo> infolist = syncConfig.GetEcShopStoreTypeInfoList(db, cfg, setCustomerlist.Select(c => c.EcShopStoreID));
            if (infolist == null || infolist.Count == 0)
            {
                return;
            }
            List<ParamStoreSetType> param = new List<ParamStoreSetType>();
            infolist.ForEach(i =>
            {
                param.Add(new ParamStoreSetType { storeId = i.StoreId, typeId = i.StoreTypeId });
            });
            // Stores with a blank type id are dropped. If none remain, no API call is made;
            // otherwise all are sent in one StoreSetType request whose result is not inspected.
            param.RemoveAll(x => string.IsNullOrWhiteSpace(x.typeId));
            if (param.Count == 0)
            {
                return;
            }
            RaldalinServiceAPI api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            api.StoreSetType(param);
        }
        #endregion
    }
}

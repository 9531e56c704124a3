/*
 * Pushes ERP warehouse rows that are waiting to be added, changed or deleted to the Raldalin
 * service, and records each outcome in the local database. TimeCallBack checks the shop's config
 * to see whether any storage sync is on. It then either hands off to the multi-account subclass or
 * calls doSync on the shop's single database. doSync builds the reason filter, loads pending rows
 * through the ERP stock adapter and passes them to PostToServer, which sends them one at a time
 * through SyncToServer. Successful adds and updates write a storage relation row, successful
 * deletes close it, and failures are stored as failed rows with a readable message.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.SDK;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    public class SyncAddStorage : BaseServiceWork
    {

        public SyncAddStorage(object _data) : base(_data)
        {

        }
        /// <summary>
        /// Holds locker for the whole pass, so ticks that share that lock run one after another.
        /// Any exception is logged and the tick ends without rethrowing.
        /// </summary>
        public override void TimeCallBack(object obj)
        {

            lock (locker)
            {
                try
                {

                    RaldalinConfig raldalinConfig = (RaldalinConfig)obj;
                    if (raldalinConfig.isSyncStorage || raldalinConfig.isSyncDeleteStorage || raldalinConfig.isSyncUpdateStorage)
                    {
                        // Shops with multiple accounts go through SyncAddStorageMulti, which runs
                        // doSync once per sub-database. Other shops use the one database
                        // registered for the shop ID.
                        if (MultiHelper.IsOpenMultiByShopId(raldalinConfig.shopID))
                        {
                            var multi = new SyncAddStorageMulti(raldalinConfig);
                            multi.TimeCallBack(raldalinConfig);
                        }
                        else
                        {
                            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
                            doSync(db, raldalinConfig);
                        }
                    }
                }
                catch (Exception ex)
                {
                    var log = LogHelper.GetLogger();
                    log.Caption = "Winform服务之SyncAddStorage出错";
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteLog(LogType.Error);
                }
            }
        }


        /// <summary>
        /// Virtual so a subclass can change how one database is synced. The multi-account class
        /// calls it once per sub-database.
        /// </summary>
        protected virtual void doSync(IDataBase db, RaldalinConfig raldalinConfig)
        {

            // RType is a comma list of the reasons to fetch: 1 add, 2 update, 3 delete. For
            // example, with add and delete on and update off, it goes from "1" to "1,3".
            string RType = "";
            if (raldalinConfig.isSyncStorage)
            {
                RType = "1";
            }
            if (raldalinConfig.isSyncUpdateStorage)
            {
                RType += string.IsNullOrEmpty(RType) ? "2" : ",2";
            }
            if (raldalinConfig.isSyncDeleteStorage)
            {
                RType += string.IsNullOrEmpty(RType) ? "3" : ",3";
            }

            int shopId = raldalinConfig.shopID;

            IStock stock = SyncFactory.GetStock(raldalinConfig.shopID.ToString());
            int totalCount = 0;
            // Only one fetch is made here, with the arguments 0 and 500, so anything that call
            // leaves out is handled only on a later tick.
            List<RaldalinStorageRelations> list = stock.GetStorageCanNot(db, "", "", RType, raldalinConfig.shopID, 0, 500, out totalCount);
            PostToServer(db, list, raldalinConfig);

        }

        /// <summary>
        /// 将ERP中待同步的仓库数据发送到服务端
        /// </summary>
        public void PostToServer(IDataBase db, List<RaldalinStorageRelations> list, RaldalinConfig raldalinConfig)
        {
            // A null or empty list means nothing is pending, so no server call is made.
            if (list == null || list.Count == 0)
            {
                return;
            }
            for (int i = 0, j = list.Count; i < j; i++)
            {
                SyncToServer(list[i], raldalinConfig, db);
            }
        }

        /// <summary>
        /// Builds the failure message from an action label picked by Reason (index 1 add, 2 update,
        /// 3 delete; a null Reason gives 0 and an empty label). It then stores the row through
        /// AddStorageFail and returns that call's result.
        /// </summary>
        private bool AddFail(IDataBase db, RaldalinConfig cfg, RaldalinStorageRelations item, string message)
        {
            string[] actions = new string[] { "", "新增", "修改", "删除", "", "" };
            item.message = string.Format("{0}《{1}》 出现错误,错误原因:{2}，请手动处理后，点击“重置”", actions[item.Reason.ToInt32IfNull(0)], item.ErpStorageName, message);
            RaldalinDal dal = new RaldalinDal();

            return dal.AddStorageFail(db, item, cfg);
        }



        /// <summary>
        /// Pairs the ERP storage with the server storage ID from result; the Ec name and number
        /// copy the ERP values. The relation is written with mode "1" when no relation exists yet
        /// for that server ID and shop, and with mode "2" otherwise.
        /// </summary>
        private void SetRelations(CoreAPIResult<AddStorageResult> result, RaldalinStorageRelations item, RaldalinConfig raldalinConfig, IDataBase db)
        {
            RaldalinStorageRelations relations = new RaldalinStorageRelations();

            relations.EcShopStorageID = result.result.storageID;
            relations.EcShopStorageName = item.ErpStorageName;
            relations.EcShopStorageNo = item.ErpStorageNo;
            relations.ErpStorageID = item.ErpStorageID;
            relations.ErpStorageName = item.ErpStorageName;
            relations.ErpStorageNo = item.ErpStorageNo;
            relations.ShopID = raldalinConfig.shopID;

            RaldalinDal dal = new RaldalinDal();

            var cnt = dal.CheckEcShopStorage(db, result.result.storageID.ToString(),raldalinConfig.shopID).ToInt32IfNull(0);
            if (cnt == 0)
            {
                dal.SetStorageRelations(db, relations, "1");
            }
            else
            {
                dal.SetStorageRelations(db, relations, "2");
            }

        }

        /// <summary>
        /// Handles one pending row, with the branch chosen by Reason. A server reply with code 0
        /// leads to a local write; other replies become a failure row. Exceptions are logged here
        /// so one bad row does not stop the loop in PostToServer.
        /// </summary>
        public void SyncToServer(RaldalinStorageRelations item, RaldalinConfig raldalinConfig, IDataBase db)
        {
            try
            {
                // Rows whose reason is not "1", "2" or "3" are skipped without a failure record.
                if (item.Reason != "1" && item.Reason != "2" && item.Reason != "3")
                {
                    return;
                }

                //调用仓库对接接口
                RaldalinServiceAPI api = new RaldalinServiceAPI(raldalinConfig.appSecret, raldalinConfig.AccessToken, raldalinConfig.shopID);
                // Name and number are sent for every reason. Update and delete also send storageId
                // taken from the existing relation.
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                dictionary["storageName"] = item.ErpStorageName;
                dictionary["storageNo"] = item.ErpStorageNo;

                if (item.Reason == "1")
                {
                    CoreAPIResult<AddStorageResult> result = api.AddStorage(dictionary);
                    //处理返回的数据
                    if (result != null && result.code == 0)
                    {
                        // The relation is written before tagging, and only a successful add gets
                        // tagged.
                        SetRelations(result, item, raldalinConfig, db);
                        if (item.Reason == "1")
                        {
                            setTag(raldalinConfig, result.result.storageID);
                        }
                    }
                    else
                    {
                        // When there is no response, the failure message falls back to a fixed
                        // text.
                        AddFail(db, raldalinConfig, item,result?.message??"同步失败");
                    }

                }
                else if (item.Reason == "2")
                {
                    dictionary["storageId"] = item.EcShopStorageID.ToString();
                    var result = api.UpdateStorage(dictionary);
                    //处理返回的数据
                    if (result != null && result.code == 0)
                    {
                        SetRelations(result, item, raldalinConfig, db);
                    }
                    else
                    {
                        AddFail(db, raldalinConfig, item, result?.message ?? "同步失败");
                    }
                }
                else if (item.Reason == "3")
                {
                    dictionary["storageId"] = item.EcShopStorageID.ToString();
                    var result = api.DeleteStorage(dictionary);
                    //处理返回的数据
                    if (result.code == 0)
                    {
                        RaldalinDal dal = new RaldalinDal();
                        // A successful delete closes the relation keyed by the server storage ID
                        // instead of writing a new one.
                        dal.CloseStorageRelations(db, item.EcShopStorageID.ToString(), raldalinConfig.shopID);

                    }
                    else
                    {
                        AddFail(db, raldalinConfig, item, result.message);
                    }
                }
            }
            catch (Exception ex)
            {
                var log = LogHelper.GetLogger();
                log.Caption = "Winform服务之SyncAddStorage--SyncToServer出错";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
            }
        }

        /// <summary>
        /// Tags the new server storage as "warehouse". Any exception is swallowed, so a tagging
        /// problem never turns a successful add into a failure.
        /// </summary>
        private void setTag(RaldalinConfig cfg, string storage)
        {
            try
            {
                var sdk = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
                sdk.SetTag(storage, "warehouse");

            }
            catch
            {

            }
        }

    }
}

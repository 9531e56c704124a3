/*
 * Pushes member cards not yet synced from the local database to the remote service, on a timer,
 * and writes back the outcome of each push. TimeCallBack guards the run with a per-shop busy flag
 * and exits when member sync is off. Otherwise it reads unsynced records 20 at a time, raising the
 * page index until a page comes back empty. AddMember calls the service once per record and marks
 * each as succeeded or failed with a message. It then saves the whole batch in one call.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    public class SyncMember : BaseServiceWork
    {
        public static Object locker = new object();
        public SyncMember(object _data) : base(_data) { }

        /// <summary>
        /// 主表启用会员会员档案代码则同步会员档案及开启会员同步
        /// </summary>
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig raldalinConfig = (RaldalinConfig)obj;

            // A skipped run is logged here, so overlapping timer calls leave a trace.
            if (SyncTag.getSyncMemberState(raldalinConfig.shopID))
            {
                WriteLog(raldalinConfig, "会员同步中", "正在同步中", null);
                return;
            }
            try
            {

                SyncTag.setSyncMemberState(true, raldalinConfig.shopID);
                // This check comes after the flag is set; the early return still passes through
                // finally, which clears it.
                if (raldalinConfig.extCfg.isSyncMember <= 0)
                {//未开启会员同步，就退出
                    return;
                }
                //1、从ERP会员档案代码查出会员档案并推送到系统
                IDataBase raldalinDb = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
                IMember IMember = SyncFactory.GetMember(raldalinConfig.shopID.ToString());
                // pageIndex is the only value that changes between loop rounds; the loop ends on a
                // null result, null data or an empty page.
                BasePageRequest requestModle = new BasePageRequest() { shopId = raldalinConfig.shopID, pageIndex = 1, pageSize = 20 };//取前20条

                while (true)
                {
                    var result = IMember.GetNotSyncList(raldalinDb, requestModle);
                    if (result == null || result.data == null || !result.data.Any())
                    {
                        break;
                    }
                    // Each page is pushed and saved before the next page is requested.
                    AddMember(raldalinDb, raldalinConfig, result.data);
                    requestModle.pageIndex++;
                }
                return;
            }
            catch (Exception ex)
            {
                WriteLog(raldalinConfig, "同步会员", ex.Message, ex);
            }
            finally
            {
                SyncTag.setSyncMemberState(false, raldalinConfig.shopID);

            }
        }

        /// <summary>
        /// 推送会员
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="model"></param>
        public void AddMember(IDataBase db, RaldalinConfig raldalinConfig, RaldalinVipCardRelation model)
        {
            // Wraps the single record in a list so it goes through the same push-and-save path.
            AddMember(db, raldalinConfig, new List<RaldalinVipCardRelation> { model });
        }

        /// <summary>
        /// 推送会员
        /// </summary>
        /// <param name="db"></param>
        /// <param name="qctconfig"></param>
        /// <param name="list"></param>
        public void AddMember(IDataBase db, RaldalinConfig qctconfig, List<RaldalinVipCardRelation> list)
        {
            if (list == null || !list.Any())
            {
                return;
            }

            var syncedList = new List<RaldalinVipCardRelation>();

            foreach (var item in list)
            {
                // A record with customer id 0 and a blank customer name has nothing to bind to. It
                // is marked failed without calling the service, and still saved with that message.
                if (item.EcShopCustomerId == 0 && string.IsNullOrWhiteSpace(item.EcShopCustomerName))
                {
                    item.SyncState = VipCardSyncState.Fail;
                    item.SyncMsg = "该会员卡所属往来单位未关联商城客户";
                    syncedList.Add(item);
                    continue;
                }

                try
                {
                    RaldalinServiceAPI bizServer = new RaldalinServiceAPI(qctconfig.appSecret, qctconfig.AccessToken, qctconfig.shopID);
                    var param = new ParamAddVipCard
                    {
                        cardNumber = item.ErpVipCardNo,
                        levelNo = item.EcShopLevelNo,
                        levelName = item.EcShopLevelName,
                        remark = item.EcShopRemark,
                        discountRate = item.EcShopDiscountRate,
                        bindUserId = item.EcShopCustomerId,
                        bindUserName = item.EcShopCustomerName
                    };
                    var result = bizServer.AddVipCard(param);
                    // A null response or non-zero code becomes an exception carrying the server
                    // message, or a default text when there is none. The catch below therefore
                    // records both kinds of failure the same way.
                    if (result == null || result.code != 0)
                    {
                        throw new Exception(result?.message ?? "新增会员卡失败");
                    }

                    item.SyncState = VipCardSyncState.Succeed;
                    item.SyncMsg = null;
                }
                catch (Exception ex)
                {
                    item.SyncState = VipCardSyncState.Fail;
                    item.SyncMsg = ex.Message;
                }
                // Every record reaches this list, succeeded or failed, so SaveVipCard stores a
                // state for all of them.
                syncedList.Add(item);
            }

            if (!syncedList.Any())
            {
                return;
            }
            RaldalinVipCardDal dal = new RaldalinVipCardDal();
            dal.SaveVipCard(db, qctconfig.shopID, syncedList);
        }
    }
}

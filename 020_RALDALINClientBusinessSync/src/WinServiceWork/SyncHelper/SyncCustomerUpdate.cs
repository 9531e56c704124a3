/*
 * Pushes customers edited in the ERP to the online store on a timer, one shop at a time.
 * TimeCallBack skips the tick if an update run for the shop is already active; otherwise it marks
 * one active and clears the flag in finally. When isSyncUpdateCustomer is true, it fetches records
 * with the Update reason and posts them in batches. Fetching and posting are delegated to
 * SyncCustomer, or to SyncCustomerMulti when the shop has multiple account sets.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Threading;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 同步修改过的客户
    /// </summary>
    public class SyncCustomerUpdate : BaseServiceWork
    {
        public SyncCustomerUpdate(object _data) : base(_data) { }

        public override void TimeCallBack(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;
            //如果正在同步中，就层级返回
            if (SyncTag.getSyncCustomerUpdateState(cfg.shopID))
            {
                WriteLog(cfg, "客户修改同步中", "正在同步中");
                return;
            }
            try
            {
                // This flag is separate from the one SyncCustomer uses, so add and update runs for
                // the same shop can overlap.
                SyncTag.setSyncCustomerUpdateState(true,cfg.shopID);
                if (cfg.isSyncUpdateCustomer == true)
                {
                    //修改客户
                    string reasonType = EnumCustomerType.Update.ToString("d");
                    IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
                    List<RaldalinCustomerRelations> RaldalinStoreRelationslist = GetList(db, cfg, reasonType);
                    bool isGo = true;
                    while (isGo)//递归取直至取完
                    {
                        if (RaldalinStoreRelationslist != null && RaldalinStoreRelationslist.Count > 0)
                        {
                            AddCustomer(db, cfg, RaldalinStoreRelationslist);
                            // This follows the same batching rule as SyncCustomer.doSync. With
                            // IsInsertTime on, batches of up to 100 are fetched after a 50 ms
                            // pause until one comes back empty; with it off, only the first batch
                            // runs.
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
                }
            }
            catch (Exception ex)
            {
                // An error ends the run and is only logged.
                WriteLog(cfg, "同步修改客户", ex.Message,ex);
            }
            finally
            {
                SyncTag.setSyncCustomerUpdateState(false,cfg.shopID);
            }
        }


        public List<RaldalinCustomerRelations> GetList(IDataBase db, RaldalinConfig cfg, string ReasonType)
        {

            // A new SyncCustomer is built from cfg on each call, so its batch query and owner
            // setup are reused as they are.
            return new SyncCustomer(cfg).GetList(db, cfg, ReasonType);

        }

        public void AddCustomer(IDataBase db, RaldalinConfig cfg, List<RaldalinCustomerRelations> list)
        {

      
            // Multi-account mode is checked again on every batch, not once per run.
            if (MultiHelper.IsOpenMultiByShopId(cfg.shopID))
            {
                new SyncCustomerMulti(cfg).AddCustomer(db, cfg, list);
                return;
            }
            new SyncCustomer(cfg).AddCustomer(db, cfg, list);
        }

        public static object locker = new object();
    }
}

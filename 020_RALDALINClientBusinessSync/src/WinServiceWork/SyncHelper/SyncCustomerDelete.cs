/*
 * Runs the customer delete sync for one shop. It loads customer relations with reason "3" through
 * SyncCustomer and hands them to the single-account or multi-account customer sync. A per-shop
 * flag in SyncTag stops a second run for the same shop while one is in progress.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    public class SyncCustomerDelete : BaseServiceWork
    {
        public SyncCustomerDelete(object _data) : base(_data)
        {

        }


        /// <summary>
        /// The in-progress check sits before the try block, so a run that returns here never
        /// reaches the finally that would clear the flag owned by the run already going.
        /// </summary>
        public override void TimeCallBack(object obj)
        {
            // 判断是否正在同步
            RaldalinConfig config = (RaldalinConfig)obj;
            if (SyncTag.getSyncCustomerDeleteState(config.shopID))
            {
                //当前正在同步中
                WriteLog(config, "客户删除同步中", "正在同步中", null);
                return;
            }
            try
            {
                // 设置同步状态的值
                SyncTag.setSyncCustomerDeleteState(true, config.shopID);
                // The flag is set even when delete sync is off and is cleared again in finally, so
                // a disabled shop just passes through.
                if (config.isSyncDeleteCustomer)
                {
                    // Reason "3" is the filter this class passes to GetList for the rows it hands
                    // on.
                    var Reason = "3";
                    IDataBase db = DataBaseHelper.GetDB(config.shopID.ToString());
                    List<RaldalinCustomerRelations> list = GetList(db, config, Reason);

                    AddCustomer(db, config, list);

                }
            }
            catch (Exception ex)
            {
                WriteLog(config, "同步删除客户", ex.Message, ex);
            }
            finally
            {
                //结束同步,设置同步状态为退出同步
                SyncTag.setSyncCustomerDeleteState(false, config.shopID);
            }
        }



        /// <summary>
        /// Delegates to a new SyncCustomer so this class uses the same query as the customer sync.
        /// </summary>
        public List<RaldalinCustomerRelations> GetList(IDataBase db, RaldalinConfig cfg, string ReasonType)
        {
            var sync = new SyncCustomer(cfg);
            return sync.GetList(db, cfg, ReasonType);
        }

        /// <summary>
        /// Passes the list unchanged to AddCustomer of SyncCustomerMulti when the shop has multiple
        /// accounts, and otherwise to AddCustomer of SyncCustomer.
        /// </summary>
        public void AddCustomer(IDataBase db, RaldalinConfig cfg, List<RaldalinCustomerRelations> list)
        {

            if (MultiHelper.IsOpenMultiByShopId(cfg.shopID))
            {
                var multi = new SyncCustomerMulti(cfg);
                multi.AddCustomer(db, cfg, list);
            }
            else
            {
                var sync = new SyncCustomer(cfg);
                sync.AddCustomer(db, cfg, list);
            }


        }

        public static object locker = new object();
    }
}

/*
 * Assigns store types to online customers through the store service API. The timer callback runs
 * under a lock and clears the shop's order-sync flag in its finally block. PostServer turns each
 * customer relation into one store-type entry and sends them all in a single StoreSetType call.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.SDK;
namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// ERP中客户类型变更后，同步客户
    /// </summary>
    public class SyncCustomerType : BaseServiceWork
    {
        public SyncCustomerType(object _data) : base(_data) { }
        public override void TimeCallBack(object obj)
        {
            lock (locker)
            {
                RaldalinConfig cfg = (RaldalinConfig)obj;
                try
                {
                }
                finally
                {
                    SyncTag.setSyncOrderState(false, cfg.shopID);
                }
            }
        }


        private void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            WriteLog(cfg, "同步客户类型", msg, ex);
        }

        public List<StoreSetTypeResult> PostServer(RaldalinConfig cfg, List<RaldalinCustomerRelations> list)
        {
            // A null or empty list returns an empty result without calling the API.
            if (list == null || list.Count == 0)
            {
                //api端获取客户到货通8，设置类型报错---bug修复
                return new List<StoreSetTypeResult>();
            }
            List<ParamStoreSetType> param = new List<ParamStoreSetType>();
            foreach (RaldalinCustomerRelations m in list)
            {
                ParamStoreSetType pm = new ParamStoreSetType();
                // Each entry pairs the online store id with the relation's EcshopPriceID as the
                // type id.
                pm.storeId = m.EcShopStoreID.ToString();
                pm.typeId = m.EcshopPriceID;
                param.Add(pm);
            }
            RaldalinServiceAPI api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            CoreAPIResult<List<StoreSetTypeResult>> result = api.StoreSetType(param);
            // Only the nested per-store results are returned; the reply's code and message are not
            // checked here.
            return result.result;
        }
    }
}

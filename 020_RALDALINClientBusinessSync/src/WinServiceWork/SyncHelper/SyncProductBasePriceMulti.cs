/*
 * Runs the inherited base-price sync once for each ledger in the database's MultiDbList. Each
 * ledger is paired with the master ledger, and all pairs run in parallel. Before posting, it holds
 * back mall SKUs that appear more than once in RaldalinMultiProductRelations and marks them
 * locally instead of sending them.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    public class SyncProductBasePriceMulti : SyncProductBasePrice
    {
        public SyncProductBasePriceMulti(object _data) : base(_data)
        {
        }

        [SuppressMessage("Code Smell", "S108:Nested blocks of code should not be left empty", Justification = "<挂起>")]
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig raldalinConfig = (RaldalinConfig)obj;
            try
            {
                var db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
                multiDoSync(db, raldalinConfig);
            }
            catch (Exception ex)
            {
                WriteLog(raldalinConfig, "多账套同步基础价格", ex.Message, ex);
            }

        }

        private void multiDoSync(IDataBase db, RaldalinConfig raldalinConfig)
        {
            if (db.MultiDbList == null || db.MultiDbList.Count == 0)
            {
                throw new BusinessException("子账套数据为空", -1);
            }

            var taskList = new List<Task>();
            var multiList = db.MultiDbList;
            // The first entry with IsMaster above zero is the source for every pair, and the loop
            // also pairs it with itself because it is part of MultiDbList.
            var firstDB = multiList.Find(i => i.IsMaster > 0).Copy<RaldalinMultiDBInfo>();
            for (int i = 0; i < multiList.Count; i++)
            {
                var subItem = multiList[i].Copy<RaldalinMultiDBInfo>();
                var tempDBInfo = multiList[i].Copy<MultiDBInfo>();
                var sougceDB = RaldalinMultiXMLHelper.Instance.GetDataBase(firstDB);
                var newDB = RaldalinMultiXMLHelper.Instance.GetDataBase(subItem);

                // The target ledger's database is attached as MultiDb on a source database
                // obtained for this entry, so each task receives its own pairing as state.
                tempDBInfo.DB = newDB;
                sougceDB.MultiDb = tempDBInfo;

                // All pairs start at once, without batching, and WaitAll returns only after every
                // pair has finished.
                var task = ThreadHelper.StartNew(o =>
                {
                    SyncData((IDataBase)o, raldalinConfig);
                }, sougceDB);
                taskList.Add(task);
            }
            Task.WaitAll(taskList.ToArray());
        }

        /// <summary>
        /// An empty or null list returns before any query. Example: if EcShopSkuID 101 appears in
        /// two relation rows, an item with that SKU gets the one-to-many remark and state "0", is
        /// saved through SetProductPrice and is not posted, while the other items go to the base
        /// post. When no SKU repeats, the whole list is posted unchanged.
        /// </summary>
        protected override void PostToServer(IDataBase db, List<RaldalinProductRelations> unSyncList, RaldalinConfig cfg)
        {
            if (unSyncList == null || unSyncList.Count == 0)
            {
                return;
            }
            //查询是否存在商城规格货品绑定多套账的erp货品
            string sql = $"select EcShopSkuID from RaldalinMultiProductRelations where shopId={cfg.shopID} group by EcShopSkuID having COUNT(0) > 1";
            var ecShopSkuIdList = db.GetDataTable(sql).ToStringList("EcShopSkuID", false);
            //如果找不到相关数据则直接发起请求
            if (ecShopSkuIdList == null || ecShopSkuIdList.Count == 0)
            {
                base.PostToServer(db, unSyncList, cfg);
                return;
            }
            var dal = new RaldalinDal();
            var waitSyncList = new List<RaldalinProductRelations>();
            unSyncList.ForEach((item) =>
            {
                if (!ecShopSkuIdList.Contains(item.EcShopSkuID.ToString()))
                {
                    waitSyncList.Add(item);
                    return;
                }
                item.remark = $"商城货品【({item.EcShopSkuNo}){item.EcShopSkuName}】存在一对多关系";
                item.state = "0";
                dal.SetProductPrice(db, item, cfg.shopID);
            });
            base.PostToServer(db, waitSyncList, cfg);
        }

    }
}

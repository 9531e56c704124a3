/*
 * A timer callback runs the product-update sync across a multi-account database set. Each selected
 * account entry starts a parallel task that calls doSync on a master database object whose MultiDb
 * carries that entry's database. The callback then waits for all tasks. It does nothing when
 * multi-goods matching is on or update sync is off, and it logs any exception.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    public class SyncUpdateProductMulti : SyncUpdateProduct
    {
        public SyncUpdateProductMulti(object _data) : base(_data) { }
        public override void TimeCallBack(object obj)
        {
            var raldalinConfig = (RaldalinConfig)obj;
            try
            {
                if (raldalinConfig.IsOpenMatchMutiGoods) //开启匹配之后不再使用此方式更新
                {
                    return;
                }
                if (raldalinConfig.isSyncUpdateProduct)
                {

                    var mdb = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
                    multiDoSync(mdb, raldalinConfig);
                }
            }
            catch (Exception ex)
            {
                // This also logs the BusinessException for an empty account list and any task
                // failure that Task.WaitAll reports as an AggregateException.
                WriteLog(raldalinConfig, "多账套同步修改商品", ex.Message, ex);
            }

        }

        /// <summary>
        /// 多账套同步货品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        private void multiDoSync(IDataBase db, RaldalinConfig raldalinConfig)
        {
            if (null == db.MultiDbList || db.MultiDbList.Count == 0)
            {
                throw new BusinessException("子账套数据为空", -1);
            }
            List<Task> tasks = new List<Task>();
            //主账套
            var MasterMDB = db.MultiDbList;
            // The master is the first entry with IsMaster above zero, and a copy of it is used to
            // open the master database for every task.
            RaldalinMultiDBInfo masterDB = MasterMDB.Find(i => i.IsMaster > 0).Copy<RaldalinMultiDBInfo>();
            // Under MasterBillSplitSon only master entries get a task, because non-master entries
            // are skipped below.
            bool isSplitMaster = raldalinConfig.MultiBillSplitType == global::RALDALIN.Client.Model.Enum.EnumMultiBillSplitType.MasterBillSplitSon;

            //1先匹配 获取 列表 （影响效率）
            for (var i = 0; i < MasterMDB.Count; i++)
            {
                // The same entry is copied twice: as RaldalinMultiDBInfo to open its database, and
                // as MultiDBInfo to carry that database into the master as MultiDb.
                var subRaldalin = MasterMDB[i].Copy<RaldalinMultiDBInfo>();
                var erpInventory = MasterMDB[i].Copy<MultiDBInfo>();
                if (isSplitMaster && subRaldalin.IsMaster == 0)
                {
                    continue;
                }
                var masterdb = MyDBHelper.RaldalinMultiXMLHelper.Instance.GetDataBase(masterDB);
                var subdb = MyDBHelper.RaldalinMultiXMLHelper.Instance.GetDataBase(subRaldalin);

                erpInventory.DB = subdb;

                masterdb.MultiDb = erpInventory;
                // The master database is passed in as the task's state argument, so doSync gets
                // the instance that had this entry's MultiDb attached.
                var task = ThreadHelper.StartNew(o =>
                {
                    var oinfo = (IDataBase)o;
                    doSync(oinfo, raldalinConfig);
                }, masterdb);
                tasks.Add(task);
            }
            // Blocks the callback until every account's sync has finished.
            Task.WaitAll(tasks.ToArray());
        }
    }
}

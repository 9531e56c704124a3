/*
 * Runs the inherited product sync once for each sub-account of a multi-account shop, in parallel.
 * Each work item gets a new master database handle whose MultiDb carries a handle to one
 * sub-account. All tasks are awaited before the timer callback returns, and any error is logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 多账套商品同步【新增】
    /// </summary>
    public class SyncAddProductMulti : SyncAddProduct
    {
        public SyncAddProductMulti(object _data) : base(_data)
        {

        }

        #region
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;

            try
            {

                // Any exception, including the empty sub-account case and task failures wrapped by
                // Task.WaitAll in an AggregateException, is logged and not rethrown.
                IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
                multiDoSync(db, cfg);

            }
            catch (Exception ex)
            {

                WriteLog(cfg, "多账套商品同步新增", ex.Message, ex);

            }

        }

        /// <summary>
        /// 多账本处理
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <exception cref="BusinessException"></exception>
        private void multiDoSync(IDataBase db, RaldalinConfig raldalinConfig)
        {
            if (db.MultiDbList == null || db.MultiDbList.Count == 0)
            {
                throw new BusinessException("子账套数据为空", -1);
            }

            List<Task> list = new List<Task>();

            var dbInfos = db.MultiDbList;

            // The master is the first entry with IsMaster above zero.
            RaldalinMultiDBInfo master = dbInfos.Find(i => i.IsMaster > 0).Copy<RaldalinMultiDBInfo>();
            // In AccountSpecifyAuth mode only entries flagged as master are synced; in every other
            // mode every entry, master included, gets a task.
            bool specifyAuth = raldalinConfig.MultiBillSplitType == EnumMultiBillSplitType.AccountSpecifyAuth;
            for (int i = 0; i < dbInfos.Count; i++)
            {
                RaldalinMultiDBInfo slave = dbInfos[i].Copy<RaldalinMultiDBInfo>();

                MultiDBInfo slaveCache = dbInfos[i].Copy<MultiDBInfo>();
                if (specifyAuth == false || (slave.IsMaster != 0))
                {

                    // A new master handle is made for each task, so the MultiDb assignment below
                    // is not shared between tasks.
                    IDataBase masterDb = RaldalinMultiXMLHelper.Instance.GetDataBase(master);

                    IDataBase salveDb = RaldalinMultiXMLHelper.Instance.GetDataBase(slave);

                    slaveCache.DB = salveDb;

                    masterDb.MultiDb = slaveCache;

                    Task task = ThreadHelper.StartNew(new Action<object>((o) =>
                    {

                        doSync((IDataBase)o, raldalinConfig);

                    }), masterDb);

                    list.Add(task);

                }
            }

            // Blocks until every sub-account sync finishes, so one tick's work ends before the
            // callback returns.
            Task.WaitAll(list.ToArray());
        }
        #endregion 
        #region
        #endregion
    }
}

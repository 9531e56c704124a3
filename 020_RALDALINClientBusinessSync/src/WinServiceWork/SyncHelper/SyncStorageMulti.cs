/*
 * Runs the inherited stock sync once per account set when stock sync is enabled for the shop.
 * multiDoSync takes the database's MultiDbList and finds the master entry. For every entry, it
 * builds a master database handle whose MultiDb points at that entry's database, then runs doSync
 * on it in a separate task and waits for all of them. Errors, including an empty account-set list,
 * are logged and not rethrown.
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
using System.Threading.Tasks;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 库存同步
    /// (多账套)
    /// </summary>
    public class SyncStorageMulti : SyncStorage
    {
        public SyncStorageMulti(object _data)
            : base(_data)
        {
        }

        public override void TimeCallBack(object obj)
        {
            var raldalinConfig = (RaldalinConfig)obj;
            try
            {
                // 读取配置是否允许同步库存
                if (!raldalinConfig.isSyncStock)
                {
                    return;
                }

                IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());

                this.multiDoSync(db, raldalinConfig);
            }
            catch (Exception ex)
            {
                this.WriteLog(raldalinConfig, "多账套同步库存", ex.Message, ex);
            }
        }

        /// <summary>
        /// 多账套同步
        /// </summary>
        /// <param name="db"></param>
        private void multiDoSync(IDataBase db, RaldalinConfig raldalinConfig)
        {
            // No account sets counts as an error; TimeCallBack catches and logs the
            // BusinessException.
            if (db.MultiDbList == null || db.MultiDbList.Count == 0)
            {
                throw new BusinessException("子账套数据为空", -1);
            }

            List<Task> copyTasks = new List<Task>();// 运行的任务

            var copyList = db.MultiDbList;
            // The master is the first entry with IsMaster above zero. The master entry is also in
            // the loop below, so it is synced too.
            var master = copyList.Find(i=>i.IsMaster>0).Copy<RaldalinMultiDBInfo>();

            for (int i = 0; i < copyList.Count; i++)
            {
                RaldalinMultiDBInfo config = copyList[i].Copy<RaldalinMultiDBInfo>();
                MultiDBInfo copy = copyList[i].Copy<MultiDBInfo>();
                IDataBase masterDb = RaldalinMultiXMLHelper.Instance.GetDataBase(master);
                IDataBase dbc = RaldalinMultiXMLHelper.Instance.GetDataBase(config);
                copy.DB = dbc;
                // The handle passed to doSync is the master database, with MultiDb set to the
                // current entry, whose DB is that entry's own handle.
                masterDb.MultiDb = copy;

                var task = ThreadHelper.StartNew(o =>
                {
                    this.doSync((IDataBase)o, raldalinConfig);
                },
                masterDb);

                copyTasks.Add(task);
            }
            // Returns only after the sync task for every account set has ended.
            Task.WaitAll(copyTasks.ToArray());
        }
    }
}

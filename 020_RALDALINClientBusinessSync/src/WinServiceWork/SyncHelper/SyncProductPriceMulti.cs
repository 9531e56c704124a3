/*
 * Synchronises base product prices across all of a shop's sub-account databases. The shop's
 * database must list at least one sub-account. For each entry, a separate database handle is built
 * from copies of that entry, and the inherited SyncData runs on it in its own task. The caller
 * blocks until every task finishes. Failures from any step, including a faulted task surfacing
 * through Task.WaitAll, are caught in TimeCallBack and logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using RALDALIN.SDK;
using RALDALIN.Client.Infrastructure;

using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Msg.Push;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase.Param;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    public class SyncProductPriceMulti : SyncProductPrice
    {
        public SyncProductPriceMulti(object _data)
            : base(_data) { }

        public override void TimeCallBack(object obj)
        {
            RaldalinConfig raldalinConfig = (RaldalinConfig)obj;

            try
            {
                IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
                multiDoSync(db, raldalinConfig);
            }
            catch (Exception ex)
            {
                WriteLog(raldalinConfig, "多账套同步基础价格", ex.Message, ex);
            }
        }

        private void multiDoSync(IDataBase db, RaldalinConfig raldalinConfig)
        {
            // An empty or missing list aborts the whole run with a BusinessException, which
            // TimeCallBack logs.
            if (db.MultiDbList == null || db.MultiDbList.Count == 0)
            {
                throw new BusinessException("子账套数据为空", -1);
            }

            List<Task> list = new List<Task>();

            

            List<MultiDBInfo> multiDbList = db.MultiDbList;

            RaldalinMultiDBInfo db_master = multiDbList.Find(i => i.IsMaster > 0).Copy<RaldalinMultiDBInfo>();

            for (int i = 0; i < multiDbList.Count; i++)
            {
                var raldalinMultiDB = multiDbList[i].Copy<RaldalinMultiDBInfo>();//此处有引用问题 导致底层有关 + IsMaster 会修改原来的值

                MultiDBInfo multiDB = multiDbList[i].Copy<MultiDBInfo>();//此处有引用问题 导致底层有关 + IsMaster 会修改原来的值


                // Each sub-account gets its own handle built from its copied settings, so the
                // parallel tasks do not share one connection object.
                IDataBase db1 = RaldalinMultiXMLHelper.Instance.GetDataBase(raldalinMultiDB);

                // The copy is linked both ways (handle to sub-account info, and back again) before
                // SyncData sees it.
                db1.MultiDb = multiDB;
                db1.MultiDb.DB = db1;
                // The handle travels as the task's state argument; raldalinConfig is the one
                // instance shared by every task.
                Task task = ThreadHelper.StartNew((o) =>
                {
                    SyncData((IDataBase)o, raldalinConfig,"","",1,200);

                }, db1);
                list.Add(task);
            }

            // 等待所有账套都同步完再执行下一次更新
            Task.WaitAll(list.ToArray());

        }

    }
}

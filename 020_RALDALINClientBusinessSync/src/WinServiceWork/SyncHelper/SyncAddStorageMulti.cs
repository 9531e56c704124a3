/*
 * Runs the storage sync for shops with several accounts by calling the inherited doSync once per
 * sub-database in parallel, then waiting for all of them. Each task gets its own database object
 * built from a copy of the master's info. Its MultiDb points at a copy of that sub-database's info
 * and database. TimeCallBack is overridden so it does not check the multi-account switch again and
 * route back into this class.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 多账套商家同步
    /// </summary>
    public class SyncAddStorageMulti : SyncAddStorage
    {
        public SyncAddStorageMulti(object _data) : base(_data)
        {

        }

        /// <summary>
        /// Same guard as the base: nothing runs unless add, update or delete storage sync is on,
        /// and errors are logged under this class's caption.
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
                        IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
                        multiDoSync(db, raldalinConfig);
                    }
                }
                catch (Exception ex)
                {
                    var log = LogHelper.GetLogger();
                    log.Caption = "Winform服务之SyncAddStorageMulti出错";
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteLog(LogType.Error);
                }
            }
        }



        /// <summary>
        /// 多账套商家同步
        /// </summary>
        private void multiDoSync(IDataBase db, RaldalinConfig raldalinConfig)
        {
            // A multi-account shop with no sub-database list is an error, which TimeCallBack
            // catches and logs.
            if (db.MultiDbList == null || db.MultiDbList.Count == 0)
            {
                throw new BusinessException("子账套数据为空");
            }

            //创建任务
            List<Task> taskList = new List<Task>();

            //获取当前子账套基本信息
            var list = db.MultiDbList;
            // The master entry (IsMaster above 0) is copied once and used as the base database for
            // every task.
            var thisDbNowCopy = list.Find(i => i.IsMaster > 0).Copy<RaldalinMultiDBInfo>();

            for (int i = 0; i < list.Count; i++)
            {
                //创建一个当前数据库的拷贝,防止在异步中修改数据
                //比如在调用sqlite作用中,将对象设置成sql server时,在异步中就会引起方法不统一的问题
                var thisDbCopy = list[i].Copy<RaldalinMultiDBInfo>();

                var otherDbInfo = list[i].Copy<MultiDBInfo>();

                // New database objects are built for each task, so no two parallel runs share one.
                var otherDb = RaldalinMultiXMLHelper.Instance.GetDataBase(thisDbNowCopy);
                var otherchildDb = RaldalinMultiXMLHelper.Instance.GetDataBase(thisDbCopy);
                otherDbInfo.DB = otherchildDb;

                otherDb.MultiDb = otherDbInfo;

                var aj = ThreadHelper.StartNew((o) =>
                {
                    IDataBase mdb = (IDataBase)o;
                    doSync(mdb, raldalinConfig);
                }, otherDb);
                // The tasks are collected so the method can block until all finish, which keeps
                // the lock taken in TimeCallBack held over the whole run.
                taskList.Add(aj);
            }

            //强制等待全部完成
            Task.WaitAll(taskList.ToArray());

        }



    }
}

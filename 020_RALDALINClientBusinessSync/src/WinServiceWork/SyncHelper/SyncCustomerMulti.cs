/*
 * Runs the customer sync for shops with several accounts by calling the inherited doSync once per
 * sub-database in parallel and waiting for all tasks. When bills are split by file, only the
 * master account is synced. It also overrides setErpInfo to save store relations through the
 * multi-account relation writer and to tag the server store after a successful save.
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
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.RALDALIN;
using System.Threading.Tasks;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    public class SyncCustomerMulti : SyncCustomer
    {
        public SyncCustomerMulti(object _data) : base(_data)
        {

        }

        /// <summary>
        /// Runs only when isSyncCustomer is above 0. Exceptions, including the empty sub-database
        /// error from multiDoSync, are logged and not rethrown.
        /// </summary>
        public override void TimeCallBack(object obj)
        {


            RaldalinConfig config = (RaldalinConfig)obj;
            try
            {

                if (config.isSyncCustomer > 0)
                {
                    IDataBase db = DataBaseHelper.GetDB(config.shopID.ToString());
                    multiDoSync(db, config);
                }
            }
            catch (Exception ex)
            {
                WriteLog(config, "多账套同步客户", ex.Message, ex);
            }
        }


        /// <summary>
        /// 多账套同步客户
        /// </summary>
        private void multiDoSync(IDataBase db, RaldalinConfig raldalinConfig)
        {

            // A missing or empty sub-database list throws, which ends this tick through the catch
            // in TimeCallBack.
            if (db.MultiDbList == null || db.MultiDbList.Count == 0)
            {
                throw new BusinessException("子账套数据为空");
            }
            //创建任务
            List<Task> taskList = new List<Task>();

            //获取当前子账套基本信息
            var list = db.MultiDbList;
            // The master entry is copied once and used as the base database for every task, while
            // each task's MultiDb carries its own sub-database.
            var thisDbNowCopy = list.Find(i => i.IsMaster > 0).Copy<RaldalinMultiDBInfo>();

            //是否是文件分销
            var isFileFxAndMaster = raldalinConfig.MultiBillSplitType == Model.Enum.EnumMultiBillSplitType.file;

            // In file split mode, entries with IsMaster 0 are skipped. For example, a master plus
            // two sub-accounts starts just one task, while in other modes each of the three
            // entries gets a task.
            for (int i = 0; i < list.Count; i++)
            {
                //创建一个当前数据库的拷贝,防止在异步中修改数据
                //比如在调用sqlite作用中,将对象设置成sql server时,在异步中就会引起方法不统一的问题
                var thisDbCopy = list[i].Copy<RaldalinMultiDBInfo>();

                var otherDbInfo = list[i].Copy<MultiDBInfo>();

                //文件分销的时候 客户只从中控上传到主账套,不需要上传到子账套了
                if (isFileFxAndMaster && thisDbCopy.IsMaster == 0)
                {
                    continue;
                }

                // Each task gets new database objects, so parallel runs do not share one.
                var otherDb = RaldalinMultiXMLHelper.Instance.GetDataBase(thisDbNowCopy);
                var otherchildDb = RaldalinMultiXMLHelper.Instance.GetDataBase(thisDbCopy);

                otherDbInfo.DB = otherchildDb;
                otherDb.MultiDb = otherDbInfo;

                var aj = ThreadHelper.StartNew((o) =>
                {
                    IDataBase mdb1 = (IDataBase)o;
                    doSync(mdb1, raldalinConfig);
                }, otherDb);
                taskList.Add(aj);
            }

            //强制等待全部完成
            Task.WaitAll(taskList.ToArray());

        }


        /// <summary>
        /// Receives the server's add-store result for one customer relation. A non-zero code or a
        /// state other than 1 counts as failure: the message comes from result.result when present
        /// and otherwise from result, isSendFailMsg is raised, and the row is stored through
        /// AddFail. On success the relation gets the server store ID plus the ERP name and number.
        /// It is written with mode "1" if no relation exists for that store ID and shop, and with
        /// "2" otherwise.
        /// </summary>
        protected override bool setErpInfo(IDataBase db, RaldalinConfig cfg, RaldalinCustomerRelations item, CoreAPIResult<AddStoreResult> result)
        {
            bool flag = false;
            RaldalinDal dal = new RaldalinDal();
            if (result.code != 0 || result.result.state != 1)
            {
                string mess = result.result != null ? result.result.message : result.message;
                isSendFailMsg = true;
                return AddFail(db, cfg, item, mess);
            }
            else
            {
                // storeId is converted to an int, with 0 when it is null.
                item.EcShopStoreID = result.result.storeId.ToInt32IfNull(0);
                item.EcShopStoreName = item.ErpBtypeName;
                item.EcShopStoreNo = item.ErpBtypeNo;
                item.shopID = cfg.shopID;
                flag = false;
                if (dal.CheckEcShopStore(db, item.EcShopStoreID.ToString(), cfg.shopID).ToInt32IfNull(0) == 0)
                {
                    flag = dal.SetStoreRelationsMulti(db, cfg, item, "1");
                }
                else
                {
                    flag = dal.SetStoreRelationsMulti(db, cfg, item, "2");
                }
            }
            // The store is tagged only after the relation write reports success, and that write's
            // result is what the method returns.
            if (flag)
            {
                setTag(cfg, item.EcShopStoreID);
            }

            return flag;
        }

        public static object locker = new object();

    }




}

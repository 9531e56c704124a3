/*
 * Sends ERP employee changes to the remote store service and records each outcome locally. On each
 * timer tick, TimeCallBack turns the three employee switches in RaldalinConfig into a list of
 * operation codes and fetches matching employee records for the shop. It then hands them to
 * AddEmployee, which posts each one through PostToInterface. The remote result is written back by
 * setErpInfo, or by AddFail when the call fails. The callback runs under the base class's locker.
 */
namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    using global::RALDALIN.Client.Business.Sync.ERP.Interface;
    using global::RALDALIN.Client.Business.Sync.ERP.Version;
    using global::RALDALIN.Client.Business.Sync.MyDBHelper;
    using global::RALDALIN.Client.Business.Sync.RALDALIN;
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Model;
    using global::RALDALIN.Client.Model.APIResult;
    using global::RALDALIN.SDK;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// 描述：店员信息同步
    /// </summary>
    public class SyncEmployee : BaseServiceWork
    {
        /// <summary>
        /// Receives the timer state through the base class; TimeCallBack casts that state to
        /// RaldalinConfig.
        /// </summary>
        public SyncEmployee(object _data) : base(_data) { }
        
        /// <summary>
        /// Builds the operation list, loads up to the batch the ERP config returns, and pushes
        /// every record; nothing is fetched when all three switches are off.
        /// </summary>
        public override void TimeCallBack(Object obj)
        {
            // Holds locker for the whole pass, so a second callback using the same lock object
            // waits rather than running alongside.
            lock (locker)
            {
                RaldalinConfig cfg = (RaldalinConfig)obj;

                if (cfg.isSyncEmployee || cfg.isSyncDeleteEmployee || cfg.isSyncUpdateEmployee)
                {
                    // Codes are appended in the order 1, 2, 3 with commas only between them; e.g.
                    // add off, update on, delete on gives "2,3", and all three on gives "1,2,3".
                    string ops = "";
                    ops = cfg.isSyncEmployee ? "1" : "";
                    if (cfg.isSyncUpdateEmployee)
                    {
                        ops += !string.IsNullOrEmpty(ops) ? ",2" : "2";
                    }
                    if (cfg.isSyncDeleteEmployee)
                    {
                        ops += !string.IsNullOrEmpty(ops) ? ",3" : "3";
                    }

                    IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
                    IConfig sup = SyncFactory.GetConfig(cfg.shopID.ToString());
                    int rowcount = 0;
                    // Passes the operation list, the shop id and the literals 0 and 50 to the ERP
                    // config; the returned records carry the Reason code that PostToInterface
                    // switches on.
                    List<RaldalinEmployeeRelations> lstEmployee = sup.GetEmployeeCanNot(db, "", "", ops, cfg.shopID, 0, 50, out rowcount);
                    AddEmployee(db, cfg, lstEmployee);
                }
            }
        }

        /// <summary>
        /// 同步店员信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="list"></param>
        public void AddEmployee(IDataBase db, RaldalinConfig cfg, List<RaldalinEmployeeRelations> list)
        {
            // A failure in one record does not stop the loop, because PostToInterface catches and
            // logs its own exceptions.
            for (int i = 0, j = list.Count; i < j; i++)
            {
                PostToInterface(db, list[i], cfg);
            }
        }

        /// <summary>
        /// Marks the record as failed with state 0 and a readable message, then stores it through
        /// AddEmployeeFail and returns that call's result.
        /// </summary>
        private bool AddFail(IDataBase db, RaldalinConfig cfg, RaldalinEmployeeRelations item, string message)
        {
            // Reason is used as the index; e.g. Reason "2" gives index 2, the update label, and a
            // Reason that is null converts to 0, the empty label.
            string[] typelist = { "", "新增", "修改", "删除", "", "" };
            item.message = string.Format("{0}《{1}》 出现错误,错误原因:{2}，请手动处理后，点击“重置”", typelist[item.Reason.ToInt32IfNull(0)], item.ErpEtypeName, message);
            item.state = 0;

            RaldalinDal dal = new RaldalinDal();
            return dal.AddEmployeeFail(db, item, cfg);
        }

        /// <summary>
        /// 修改同步回传信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="item"></param>
        /// <param name="result"></param>
        public bool setErpInfo(IDataBase db, RaldalinConfig cfg,
            RaldalinEmployeeRelations item, CoreAPIResult<AddEmployeeResult> result)
        {
            RaldalinDal dal = new RaldalinDal();

            // A non-zero code or a result state other than 1 counts as failure; the message comes
            // from the inner result when present, otherwise from the top-level response.
            if (result.code != 0 || result.result.state != 1)
            {
                string msg = result.result != null ? result.result.message : result.message;
                return AddFail(db, cfg, item, msg);
            }

            // On success the remote employee id is kept, and the ERP name and number become the
            // shop-side name and number.
            item.EcShopEmployeeID = result.result.employeeId;
            item.EcShopEmployeeName = item.ErpEtypeName;
            item.EcShopEmployeeNo = item.ErpEtypeNo;
            item.shopID = cfg.shopID;

            // Writes with mode "1" when no relation exists yet for the returned employee id in
            // this shop, and mode "2" when one is already there.
            if (dal.CheckEcShopEmployee(db, item.EcShopEmployeeID.ToString(), cfg.shopID) == null)
                return dal.SetEmployeeRelations(db, item, "1");
            else
                return dal.SetEmployeeRelations(db, item, "2");
        }

        /// <summary>
        /// 发送店员信息到接口
        /// </summary>
        /// <param name="db"></param>
        /// <param name="sup"></param>
        /// <param name="qctconfig"></param>
        public void PostToInterface(IDataBase db, RaldalinEmployeeRelations sup, RaldalinConfig qctconfig)
        {
            try
            {
                // Only Reason codes 1, 2 and 3 are handled; any other record is skipped without a
                // call or a log entry.
                if (sup.Reason != "1" && sup.Reason != "2" && sup.Reason != "3") return;
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic["outId"] = sup.ErpEtypeID.ToString();
                dic["name"] = sup.ErpEtypeName;
                dic["tel"] = sup.ErpEtypeTel;
                dic["code"] = sup.ErpEtypeNo;

                RaldalinServiceAPI api = new RaldalinServiceAPI(qctconfig.appSecret, qctconfig.AccessToken, qctconfig.shopID);
                CoreAPIResult<AddEmployeeResult> result;

                // "3" deletes and "2" updates, both keyed by the stored EcShopEmployeeID; because
                // of the filter above, only "1" reaches default and adds with no employeeId.
                switch (sup.Reason)
                {
                    case "3":
                        dic["employeeId"] = sup.EcShopEmployeeID.ToString();
                        CoreAPIResult<string> res = api.DeleteEmployee(dic);
                        // A successful delete closes the local relation; a failed one goes to
                        // AddFail with the response message.
                        if (res.code == 0)
                        {
                            RaldalinDal dal = new RaldalinDal();
                            dal.CloseEmployeeRelations(db, sup.EcShopEmployeeID.ToString(), qctconfig.shopID);
                        }
                        else
                        {
                            AddFail(db, qctconfig, sup, res.message);
                        }
                        break;
                    case "2":
                        dic["employeeId"] = sup.EcShopEmployeeID.ToString();
                        result = api.UpdateEmployee(dic);
                        setErpInfo(db, qctconfig, sup, result);
                        break;
                    default:
                        result = api.AddEmployee(dic);
                        setErpInfo(db, qctconfig, sup, result);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged together with the record serialized to JSON, and the
                // method returns normally.
                ILog logger = LogHelper.GetLogger();
                logger.Caption = "Winform服务之SyncEmployee出错信息:" + sup.GetJsonByObj();
                logger.Content.AppendNewLine(ex.Message);
                logger.WriteLog(LogType.Error);
            }
        }
    }
}

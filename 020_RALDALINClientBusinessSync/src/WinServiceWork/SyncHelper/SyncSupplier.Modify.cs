/*
 * Pushes ERP supplier changes for one shop to the online service and records each outcome locally.
 * TimeCallBack guards the run with a per-shop flag in SyncTag and turns the enabled add, update
 * and delete options into a reason filter. It then fetches pending suppliers through the ERP
 * config provider and passes them to SetBaseInfoOwner and then AddSupplier. PostToInterface sends
 * one supplier per call to the add, update or delete endpoint chosen by its Reason. Replies go to
 * setErpInfo, which saves the supplier relation, or to AddFail, which stores an error message for
 * manual reset.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 同步供应商
    /// </summary>
    public class SyncSupplier : BaseServiceWork
    {
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_data"></param>
        public SyncSupplier(object _data)
            : base(_data)
        {

        }
        #endregion

        #region 定时执行方法
        /// <summary>
        /// 定时执行方法
        /// </summary>
        /// <param name="obj"></param>
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;
            // A run still marked as in progress for this shop causes the tick to be skipped.
            if (SyncTag.getSyncSupplierState(cfg.shopID))
            {
                return;
            }
            try
            {
                // The flag is set even when no supplier option is enabled; the finally block
                // clears it on every exit.
                SyncTag.setSyncSupplierState(true, cfg.shopID);
                if (cfg.isSyncSupplier || cfg.isSyncDeleteSupplier || cfg.isSyncUpdateSupplier)
                {
                    string reason = "";
                    // Builds the reason filter from the enabled options; for example, add and
                    // delete enabled gives "1,3".
                    reason = cfg.isSyncSupplier ? "1" : "";
                    if (cfg.isSyncUpdateSupplier)
                        reason += !string.IsNullOrEmpty(reason) ? ",2" : "2";
                    if (cfg.isSyncDeleteSupplier)
                        reason += !string.IsNullOrEmpty(reason) ? ",3" : "3";
                    IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
                    var Config = SyncFactory.GetConfig(cfg.shopID.ToString());
                    int totalCount = 0;
                    // A single fetch per tick; whatever it returns is the whole work list for this
                    // run.
                    List<RaldalinSupplierRelations> list = Config.GetSupplierCanNot(db, "", "", reason, cfg.shopID, 0, 50, out totalCount);
                    SetBaseInfoOwner(db, cfg, list);
                    AddSupplier(db, cfg, list);
                }
            }
            catch (Exception ex)
            {
                WriteLog(cfg, "同步供应商", ex.Message, ex);
            }
            finally
            {
                SyncTag.setSyncSupplierState(false, cfg.shopID);
            }

        }
        #endregion

        #region Add方法
        /// <summary>
        /// Add方法
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="list"></param>
        public void AddSupplier(IDataBase db, RaldalinConfig cfg, List<RaldalinSupplierRelations> list)
        {
            // Each supplier is posted on its own. PostToInterface catches its own errors, so one
            // failure does not stop the rest.
            for (int i = 0, len = list.Count; i < len; i++)
            {
                PostToInterface(db, list[i], cfg);
            }
        }
        #endregion

        #region 失败信息
        /// <summary>
        /// 失败信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="item"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private bool AddFail(IDataBase db, RaldalinConfig cfg, RaldalinSupplierRelations item, string message)
        {
            // Reason 1, 2 and 3 select the add, modify and delete labels; indexes 0, 4 and 5 give
            // an empty label.
            string[] reasonList = new string[] { "", "新增", "修改", "删除", "", "" };
            item.message = string.Format("{0}《{1}》 出现错误,错误原因:{2}，请手动处理后，点击“重置”",
                reasonList[item.Reason.ToInt32IfNull(0)], item.ErpBtypeName, message);
            // State 0 marks the supplier as failed until it is reset by hand.
            item.state = 0;
            return new RaldalinDal().AddSupplierFail(db, item, cfg);
        }
        #endregion

        #region setErpInfo
        /// <summary>
        /// setErpInfo
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="item"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public bool setErpInfo(IDataBase db, RaldalinConfig cfg, RaldalinSupplierRelations item, CoreAPIResult<AddSupplierResult> result)
        {
            RaldalinDal qctdal = new RaldalinDal();
            // Success needs both a zero code and result state 1. The error text comes from the
            // inner result when present, otherwise from the outer message.
            if (result.code != 0 || result.result.state != 1)
            {
                string message = result.result != null ? result.result.message : result.message;
                return AddFail(db, cfg, item, message);
            }
            item.EcShopSupplierID = result.result.supplierId;
            item.EcShopSupplierName = item.ErpBtypeName;
            item.EcShopSupplierNo = item.ErpBtypeNo;
            item.shopID = cfg.shopID;
            // Passes mode "1" when no relation exists yet for this online supplier id, and "2"
            // when one does.
            int nums = qctdal.CheckEcShopSupplier(db, item.EcShopSupplierID.ToString(), cfg.shopID).ToInt32IfNull(0);
            if (nums == 0)
                return qctdal.SetSupplierRelations(db, item, "1");
            else
                return qctdal.SetSupplierRelations(db, item, "2");
        }
        #endregion

        #region PostToInterface
        /// <summary>
        /// PostToInterface
        /// </summary>
        /// <param name="sup"></param>
        public void PostToInterface(IDataBase db, RaldalinSupplierRelations sup, RaldalinConfig qctconfig)
        {
            try
            {
                // Any other Reason is ignored, so the default branch below only sees "1".
                if (sup.Reason != "1" && sup.Reason != "2" && sup.Reason != "3")
                    return;
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic["outId"] = sup.ErpBtypeID.ToString();
                dic["name"] = sup.ErpBtypeName;
                dic["tel"] = sup.ErpBtypeTel;
                dic["code"] = sup.ErpBtypeNo;
                dic["ysTotal"] = sup.YsTotal;
                dic["yfTotal"] = sup.YfTotal;
                dic["parName"] = sup.parName;
                // OFullName is sent as JSON, or as an empty string when it is null or empty.
                dic["OFullName"] = (sup.OFullName == null || sup.OFullName.Count == 0) ? "" : sup.OFullName.GetJsonByObj();
                // The optional address and remark fields are added only when non-empty, so the
                // service receives no blank keys for them.
                if (!string.IsNullOrEmpty(sup.Address))
                {
                    dic["Address"] = sup.Address;
                }
                if (!string.IsNullOrEmpty(sup.Province))
                {
                    dic["Province"] = sup.Province;
                }
                if (!string.IsNullOrEmpty(sup.City))
                {
                    dic["City"] = sup.City;
                }
                if (!string.IsNullOrEmpty(sup.County))
                {
                    dic["County"] = sup.County;
                }
                if (!string.IsNullOrEmpty(sup.Remark))
                {
                    dic["Remark"] = sup.Remark;
                }
                if (!string.IsNullOrEmpty(sup.Area))
                {
                    dic["Area"] = sup.Area;
                }
                RaldalinServiceAPI api = new RaldalinServiceAPI(qctconfig.appSecret, qctconfig.AccessToken, qctconfig.shopID);
                CoreAPIResult<AddSupplierResult> result = null;
                switch (sup.Reason)
                {
                    case "3":
                        // The delete call carries the id under "SupplierId", while the update call
                        // uses "supplierId".
                        dic["SupplierId"] = sup.EcShopSupplierID.ToString();
                        CoreAPIResult<string> res = api.DeleteSupplier(dic);
                        // A successful delete closes the local relation. A failure is stored
                        // through AddFail, because setErpInfo is not used for deletes.
                        if (res.code == 0)
                        {
                            RaldalinDal qctdal = new RaldalinDal();
                            qctdal.CloseSupplierRelations(db, sup.EcShopSupplierID.ToString(), qctconfig.shopID);
                        }
                        else
                        {
                            AddFail(db, qctconfig, sup, res.message);
                        }
                        break;
                    case "2":
                        dic["supplierId"] = sup.EcShopSupplierID.ToString();
                        result = api.UpdateSupplier(dic);
                        setErpInfo(db, qctconfig, sup, result);
                        break;
                    default:
                        result = api.AddSupplier(dic);
                        setErpInfo(db, qctconfig, sup, result);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged at debug level with the supplier serialized, and are not
                // rethrown, so AddSupplier continues with the next supplier.
                ILog log = LogHelper.GetLogger();
                log.Caption = "Winform服务之SyncSupplier出错信息:" + sup.GetJsonByObj();
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Debug);
            }
        }
        #endregion

    }
}

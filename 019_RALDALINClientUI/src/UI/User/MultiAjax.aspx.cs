/*
 * Answers AJAX requests about customer and member relations for the logged-in shop. Most public
 * methods look up that shop's database through DataBaseHelper, load the master RaldalinConfig,
 * call CustomerMemberRouter, RaldalinDal or a sync job, and write JSON back through WebHelper.
 * Cleanup of deleted shop merchants spans three requests that share state through
 * CacheSQLiteHelper entries keyed by shop and sub-ledger ID: GetAllEcShopStoreId caches every
 * merchant ID, GetDeletedStoreIdList narrows that list to deleted ones, and
 * LogicDeleteRaldalinCustomerRelationByEcShopStoreId marks those relations. SetStoreRelations
 * bulk-matches merchants to ERP units and appends any failures to an Excel export file.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Mail;
using System.Web;
using RALDALIN.Client.UI.API;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.WinServiceWork;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.Excel;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.ErpStore;
using RALDALIN.Client.Model.ExportResult;

namespace RALDALIN.Client.UI.UI.User
{
    public class MultiAjax : MultiBaseHandler
    {
        #region 缓存Key

        private const string _exportUserCacheKey = "export_user_cache_key";
        private const string _exportCanNotUserCacheKey = "export_can_not_user_cache_key";
        /// <summary>
        /// Key of the export state read by SetStoreRelations; the state's PhysicsPath is the Excel
        /// file that receives rows for failed matches, and its State is set to Failure if that
        /// append throws.
        /// </summary>
        private const string _exportResultCustomerCacheKey = "export_result_customer_cachekey";

        /// <summary>
        /// Suffixed with the sub-ledger ID; GetAllEcShopStoreId writes it and GetDeletedStoreIdList
        /// reads it, so GetAllEcShopStoreId has to run first or the later step finds no list and
        /// reports 0.
        /// </summary>
        private const string ALLECSHOPSTOREIDCACHEKEY = "all_ecshop_storeid_cache_key";

        /// <summary>
        /// Also suffixed with the sub-ledger ID; GetDeletedStoreIdList fills it and
        /// LogicDeleteRaldalinCustomerRelationByEcShopStoreId consumes it, so the three calls must
        /// run in that order.
        /// </summary>
        private const string ECSHOPDELETEDSTOREIDCACHEKEY = "ecshop_deleted_storeid_cache_key";
        #endregion
        public override void handler(HttpContext context)
        {
        }

        /// <summary>
        /// Pages through ERP units and members that have not been synced, filtered by number, name
        /// and reason type, and adds a readable message to each row.
        /// </summary>
        public void GetCustomerCanNot()
        {
            #region 基本信息
            string ErpCustomerNo = WebHelper.GetRequestParam("ErpCustomerNo");
            string ErpCustomerName = WebHelper.GetRequestParam("ErpCustomerName");
            string selectType = WebHelper.GetRequestParam("selectType");
            
            // The page index comes from the request as text and is converted with ToInt; the page
            // size below is fixed at 15.
            int pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt();

            //写死每页15条数据     
            int pageSize = 15;
            IDataBase iDataBase = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinConfig cfg = GetMasterRaldalinConfig();
            // Reported to the client as isSyncCusotmerMember; it is true when adding, updating or
            // deleting customers is switched on in the config.
            bool isSyncCusotmerMember = cfg.isSyncCustomer > 0 || cfg.isSyncDeleteCustomer || cfg.isSyncUpdateCustomer;
            var rule = MultiHelper.GetBillSplitRule(cfg);

            // Under the MasterBillSplitSon split rule, a sub-ledger whose IsMaster is 0 reports
            // the flag as false even when the config switches are on.
            if ((rule == EnumMultiBillSplitType.MasterBillSplitSon && iDataBase.MultiDb.IsMaster == 0))
            {
                isSyncCusotmerMember = false;
            }


            List<RaldalinCustomerRelations> list = new List<RaldalinCustomerRelations>();
            // When all three customer sync switches are off, the reply carries null data with
            // rowCount 1.
            if (cfg.isSyncCustomer == 0 && !cfg.isSyncDeleteCustomer && !cfg.isSyncUpdateCustomer)
            {
                list = null;
                WebHelper.ResponseWrite(new { pageSize, rowCount = 1, data = list }.GetJsonByObj(), true);
            }

            // Reason codes 4 and 5 are always queried; 1, 2 and 3 are added only when the matching
            // switch is on. Example: only update sync on gives "4,5,2".
            string reason = "4,5";
            if (cfg.isSyncCustomer > 0)
            {
                reason += ",1";
            }
            if (cfg.isSyncUpdateCustomer)
            {
                reason += ",2";
            }
            if (cfg.isSyncDeleteCustomer)
            {
                reason += ",3";
            }

            // A selectType of "0" or empty means all reasons. A specific type outside the allowed
            // list gets an empty page; for example "3" with delete sync off returns null data.
            if (selectType != "0" && selectType != "" && !reason.Split(',').Contains(selectType))
            {
                list = null;
                WebHelper.ResponseWrite(new { pageSize, rowCount = 1, data = list }.GetJsonByObj(), true);
                return;
            }

            // A specific, allowed selectType narrows the query to that single reason code.
            if (selectType != "0" && selectType != "")
            {
                reason = selectType;
            }
            #endregion
            #region 查询条件
            int curShopID = LoginUser.getLoginShopId;
            QueryPageParam param = new QueryPageParam
            {
                shopId = curShopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = new Dictionary<string, string> { 
                { "ErpCustomerNo",ErpCustomerNo }, 
                { "ErpCustomerName", ErpCustomerName }, 
                { "ReasonType",reason} },
                cfg = cfg
            };
            #endregion
            //往来单位分页查询
            PageResult<List<RaldalinCustomerRelations>> result = CustomerMemberRouter.GetCustomerCanNot(iDataBase, param);
            // A null result or null data is treated as a failed query and raised as an
            // ApiException, not returned as an empty page.
            if (result == null || result.data == null)
            {
                throw new ApiException("分页获取未同步往来单位/会员列表失败");
            }
            list = result.data;
            // Reasons 1 to 3 replace the stored message with a fixed text. Reason 4 wraps the
            // stored message in brackets inside its text. Any other reason, such as 5, keeps the
            // message as stored.
            foreach (var model in list)
            {
                if (model.Reason == "1")
                {
                    model.message = "ERP新增的往来单位,后台系统已查询到,等待同步中!";
                }
                else if (model.Reason == "2")
                {
                    model.message = "ERP修改的往来单位,后台系统已查询到,等待同步中!";
                }
                else if (model.Reason == "3")
                {
                    model.message = "ERP删除的往来单位,后台系统已查询到,等待同步中!";
                }
                else if (model.Reason == "4")
                {
                    model.message = "ERP重复的往来单位,该条信息在ERP中的【" + model.message + "】,同步系统将自动排除,请在ERP中修改重复的信息!";
                }
            }
            WebHelper.ResponseWrite(new { pageSize, rowCount = result.rowCount, data = list, isSyncCusotmerMember = isSyncCusotmerMember }.GetJsonByObj(), true);
        }

        /// <summary>
        /// Takes EcShopStoreID from the request as a raw string and returns RaldalinDal's check for
        /// it as JSON.
        /// </summary>
        public void CheckEcShopStore()
        {
            string EcShopStoreID = WebHelper.GetRequestParam("EcShopStoreID");

            // Returns the relation check result from RaldalinDal for the given merchant ID.
            RaldalinMultiCustomerRelations result = CheckEcShopStoreID(EcShopStoreID);
            write(result, true);
        }

        /// <summary>
        /// 检测商城商家编号是否为多账套
        /// </summary>
        /// <param name="EcShopStoreID"></param>
        /// <returns></returns>
        RaldalinMultiCustomerRelations CheckEcShopStoreID(string EcShopStoreID)
        {
            int curShopID = LoginUser.getLoginShopId;
            // The database is chosen from the logged-in shop ID; the master config is passed along
            // so the DAL can apply its settings.
            IDataBase localDB = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinConfig cfg = GetMasterRaldalinConfig();
            RaldalinDal dal = new RaldalinDal();
           return  dal.CheckEcShopStore(localDB, cfg, EcShopStoreID);
        }


        /// <summary>
        /// 设置往来单位关系
        /// </summary>
        /// <returns></returns>
        public void SetCustomerRelations()
        {
            int curShopID = LoginUser.getLoginShopId;
            // The merchant ID is converted to an int with ToInt, while the other relation fields
            // are copied from the request as strings.
            int ecShopStoreID = WebHelper.GetRequestParam("EcShopStoreID").ToInt();
            RaldalinConfig cfg = GetMasterRaldalinConfig();

            RaldalinCustomerRelations model = new RaldalinCustomerRelations();
            model.ErpBtypeID = WebHelper.GetRequestParam("ErpBtypeID");
            model.ErpBtypeNo = WebHelper.GetRequestParam("ErpBtypeNo");
            model.ErpBtypeName = WebHelper.GetRequestParam("ErpBtypeName");
            model.EcShopStoreID = ecShopStoreID;
            model.EcShopStoreNo = WebHelper.GetRequestParam("EcShopStoreNo");
            model.EcShopStoreName = WebHelper.GetRequestParam("EcShopStoreName");
            model.shopID = curShopID;
            // The Type parameter is passed unchanged to SetStoreRelationsMulti as the edit type;
            // SetStoreRelations always passes "1" here.
            string editType = WebHelper.GetRequestParam("Type");
            IDataBase localDB = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal dal = new RaldalinDal();
            bool result = dal.SetStoreRelationsMulti(localDB, cfg, model, editType);

            // The boolean from the DAL is written back to the client as the result.
            write(result, false);
        }

        /// <summary>
        ///从商城获取当前账套的全部商城编号
        /// </summary>
        /// <returns></returns>
        public void GetAllEcShopStoreId()
        {
            int curShopID = LoginUser.getLoginShopId;
            IDataBase localDB = DataBaseHelper.GetDB(curShopID.ToString());
            // The cache key needs MultiDb.ID, so a database without sub-ledger information is
            // rejected.
            if (localDB.MultiDb == null)
            {
                throw new ApiException("子账套信息不存在");
            }

            ICustomer customerService = SyncFactory.GetCustomer(curShopID.ToString());

            // The old list is deleted before fetching, so an empty fetch leaves no stale list
            // behind for the next step.
            CacheSQLiteHelper.Instance.Delete(curShopID,
                $"{ALLECSHOPSTOREIDCACHEKEY}_{localDB.MultiDb.ID}"); //子账套ID缓存Key
            List<int> storeIdList = customerService.GetAllEcShopStoreId(localDB, curShopID);

            // An empty or null list replies 0 and caches nothing.
            if (storeIdList == null || !storeIdList.Any())
            {
                this.write(0, true);
                return;
            }

            CacheSQLiteHelper.Instance.Set(curShopID, $"{ALLECSHOPSTOREIDCACHEKEY}_{localDB.MultiDb.ID}", storeIdList);

            // The client receives only the count; the IDs stay in the cache.
            this.write(storeIdList.Count, true);
        }


        /// <summary>
        /// 筛选出本地Qct中所有的已经删除的 往来单位/会员 的ID
        /// </summary>
        public void GetDeletedStoreIdList()
        {
            int curShopID = LoginUser.getLoginShopId;
            IDataBase localDB = DataBaseHelper.GetDB(curShopID.ToString());
            if (localDB.MultiDb == null)
            {
                throw new ApiException("子账套信息不存在");
            }

            RaldalinConfig config = GetMasterRaldalinConfig();

            SyncGetEcDeleteCustomer syncObj = new SyncGetEcDeleteCustomer(config);

            // The previous deleted list is cleared first, so when nothing is found the third step
            // sees no list and takes its reset branch.
            CacheSQLiteHelper.Instance.Delete(curShopID,
                $"{ECSHOPDELETEDSTOREIDCACHEKEY}_{localDB.MultiDb.ID}"); //子账套ID缓存Key
            // Reads the list cached by GetAllEcShopStoreId; when it is missing or empty, the reply
            // is 0 and no check runs.
            List<int> localStoreIds =
                CacheSQLiteHelper.Instance.Get<List<int>>(curShopID, $"{ALLECSHOPSTOREIDCACHEKEY}_{localDB.MultiDb.ID}");
            if (localStoreIds == null || !localStoreIds.Any())
            {
                this.write(0, true);
                return;
            }

            // A null or empty result also replies 0 and leaves the deleted-ID cache empty.
            List<int> deleteStoreIdList = syncObj.GetDeletedStoreIdList(localDB, localStoreIds, config);
            if (deleteStoreIdList == null || !deleteStoreIdList.Any())
            {
                this.write(0, true);
                return;
            }

            CacheSQLiteHelper.Instance.Set(curShopID,
                $"{ECSHOPDELETEDSTOREIDCACHEKEY}_{localDB.MultiDb.ID}", deleteStoreIdList);

            this.write(deleteStoreIdList.Count, true);
        }



        /// <summary>
        /// 逻辑删除指定往来单位
        /// </summary>
        public void LogicDeleteRaldalinCustomerRelationByEcShopStoreId()
        {
            int curShopID = LoginUser.getLoginShopId;
            IDataBase localDB = DataBaseHelper.GetDB(curShopID.ToString());
            if (localDB.MultiDb == null)
            {
                throw new ApiException("子账套信息不存在");
            }

            ICustomer customerService = SyncFactory.GetCustomer(curShopID.ToString());

            List<int> deleteStoreIdList =
                CacheSQLiteHelper.Instance.Get<List<int>>(curShopID, $"{ECSHOPDELETEDSTOREIDCACHEKEY}_{localDB.MultiDb.ID}");
            // With no cached deleted IDs, the service's ResetAllIsEcDeleteRaldalinCustomerRelation
            // runs for the shop instead, and its boolean is the reply.
            if (deleteStoreIdList == null || !deleteStoreIdList.Any())
            {
                bool result = customerService.ResetAllIsEcDeleteRaldalinCustomerRelation(localDB, curShopID);

                this.write(result, true);
                return;
            }

            // Otherwise only the cached IDs are passed to the logical delete, and its boolean is
            // written back.
            bool flag = customerService.LogicDeleteRaldalinCustomerRelationByEcShopStoreId(localDB, curShopID, deleteStoreIdList);

            this.write(flag, true);
        }

        /// <summary>
        /// Pages through ERP units and their relations, with optional filters, and tells the client
        /// whether customer sync applies to this sub-ledger.
        /// </summary>
        public void GetErpBtype()
        {
            string ErpNo = WebHelper.GetRequestParam("ErpNo");
            string ErpName = WebHelper.GetRequestParam("ErpName");
            string selectType = WebHelper.GetRequestParam("selectType");
            string parID = WebHelper.GetRequestParam("parID");
            // isShowStop is converted with ToInt32IfNull and falls back to 1.
            int isShowStop = WebHelper.GetRequestParam("isShowStop").ToInt32IfNull(1);
            //当前选择页数
            int pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt();


            //写死每页15条数据     
            int pageSize = 15;
            IDataBase localDB = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            RaldalinConfig cfg = GetMasterRaldalinConfig();

            // When delete sync is off, relations whose customer no longer exists are cleared
            // through ClearNotExistsCustomerRelations before the list is read.
            if (!cfg.isSyncDeleteCustomer)
            {
                CustomerMemberRouter.ClearNotExistsCustomerRelations(localDB, cfg);
            }


            int curShopID = LoginUser.getLoginShopId;
            // Only filters that are not blank go into the query; isShowStop is always added.
            Dictionary<string, string> searchDic = new Dictionary<string, string>();
            if (!string.IsNullOrWhiteSpace(ErpNo))
            {
                searchDic.Add("ErpNo", ErpNo);
            }
            if (!string.IsNullOrWhiteSpace(ErpName))
            {
                searchDic.Add("ErpName", ErpName);
            }
            if (!string.IsNullOrWhiteSpace(selectType))
            {
                searchDic.Add("RelationsType", selectType);
            }
            if (!string.IsNullOrWhiteSpace(parID))
            {
                searchDic.Add("ParID", parID);
            }
            searchDic.Add("isShowStop", isShowStop.ToString());

            QueryPageParam param = new QueryPageParam
            {
                shopId = curShopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = searchDic,
                cfg = cfg
            };
            PageResult<List<RaldalinCustomerRelations>> result = CustomerMemberRouter.GetRaldalinCustomerRelationList(localDB, param);

            // Only a null result is an error here; null data inside a result is passed to the
            // client as is.
            if (result == null)
            {
                throw new ApiException("分页获取往来单位/会员关系信息失败");
            }
            var rule = MultiHelper.GetBillSplitRule(cfg);
            // Unlike GetCustomerCanNot, this flag depends only on isSyncCustomer. Under
            // MasterBillSplitSon it is forced to false unless IsMaster is exactly 1.
            bool isSyncCusotmerMember = (cfg.isSyncCustomer > 0);
            if ((rule == EnumMultiBillSplitType.MasterBillSplitSon && localDB.MultiDb.IsMaster != 1))
            {
                isSyncCusotmerMember = false;
            }

            WebHelper.ResponseWrite(new
            {
                pageSize = result.pageSize,
                rowCount = result.rowCount,
                pageCount = result.pageCount,
                data = result.data,
                isSyncCusotmerMember = isSyncCusotmerMember
            }.GetJsonByObj(), true);
        }

        /// <summary>
        /// Runs the enabled customer sync jobs inside this request, in the order add, update,
        /// delete, by calling TimeCallBack on each one, and then always replies result 1.
        /// </summary>
        public void synccustomer()
        {
            RaldalinConfig cfg = GetMasterRaldalinConfig();

            if (cfg.isSyncCustomer > 0)
            {
                BaseServiceWork cusInfo = new SyncCustomer(cfg);
                cusInfo.TimeCallBack(cfg);
            }

            if (cfg.isSyncUpdateCustomer)
            {
                BaseServiceWork syncCustomerUpdate = new SyncCustomerUpdate(cfg);
                syncCustomerUpdate.TimeCallBack(cfg);
            }

            if (cfg.isSyncDeleteCustomer)
            {
                BaseServiceWork syncCustomerDelete = new SyncCustomerDelete(cfg);
                syncCustomerDelete.TimeCallBack(cfg);
            }

            WebHelper.ResponseWrite(new { result = 1 }.GetJsonByObj(), true);
        }


        /// <summary>
        /// Bulk-links shop merchants from the ShopStores JSON to ERP units. Each merchant is
        /// matched by ERP name, ERP mobile or ERP number, depending on matchType. Only a single
        /// exact match is linked, and failures are collected for the Excel export.
        /// </summary>
        public void SetStoreRelations()
        {
            int shopId = LoginUser.getLoginShopId;
            int successNum = 0, failNum = 0;

            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal raldalinDal = new RaldalinDal();


            List<StoreInfoDto> storeList = (WebHelper.GetRequestParam("ShopStores")).ParseFormJson<List<StoreInfoDto>>();
            string matchType = WebHelper.GetRequestParam("matchType");

            // A missing or empty list replies with zero successes and zero failures.
            if (storeList == null || !storeList.Any())
            {
                WebHelper.ResponseWrite(new { successNum = successNum, failNum = failNum }.GetJsonByObj(), true);
                return;
            }

            // Merchants that GetNoOperationStore reports are counted as successes at once and
            // removed from the list by EcShopStoreID.
            var storeObj = raldalinDal.GetNoOperationStore(db, storeList, shopId);
            successNum = successNum + storeObj.Count;

            storeList = storeList.Where(item => !storeObj.Select(y => y.EcShopStoreID).Contains(item.EcShopStoreID))
                .ToList();

            SyncFactory.GetConfig(shopId.ToString());

            List<RaldalinCustomerRelations> errorList = new List<RaldalinCustomerRelations>();

            // This method uses GetRaldalinConfig, not the master config that the other methods
            // use, for both the query and the save.
            RaldalinConfig cfg = GetRaldalinConfig();

            storeList.ForEach(x =>
            {
                RaldalinCustomerRelations model = new RaldalinCustomerRelations
                {
                    EcShopStoreID = x.EcShopStoreID.ToInt32IfNull(-999),
                    EcShopStoreName = x.EcShopStoreName,
                    EcShopStoreNo = x.EcShopStoreNo,
                    shopID = shopId
                };

                // -999 is the fallback from ToInt32IfNull and marks a merchant ID that is not a
                // number; such a merchant fails without a query.
                if (model.EcShopStoreID == -999)
                {
                    model.message = "商城包含有不为数字的值";
                    errorList.Add(model);
                    failNum++;
                    return;
                }

                // Only the first 10 matching ERP rows are fetched, which is enough to tell none,
                // one or several matches apart.
                QueryPageParam param = new QueryPageParam
                {
                    shopId = shopId,
                    cfg = cfg,
                    pageIndex = 1,
                    pageSize = 10
                };

                // "erpname" matches the merchant name against the ERP name, "erpmobile" matches
                // the merchant number against the ERP mobile, and any other value matches the
                // merchant number against the ERP number, each with an Equal operator.
                switch (matchType.ToLower())
                {
                    case "erpname":
                        param.dicWhere = new Dictionary<string, string>
                        {
                            {"ErpName", x.EcShopStoreName},
                            {"ErpNameQueryOperator", QueryOperator.Equal.ToString()}
                        };
                        break;
                    case "erpmobile":
                        param.dicWhere = new Dictionary<string, string>
                        {
                            {"ErpMobile", x.EcShopStoreNo},
                            {"ErpMobileQueryOperator", QueryOperator.Equal.ToString()}
                        };
                        break;
                    default:
                        param.dicWhere = new Dictionary<string, string>
                        {
                            {"ErpNo", x.EcShopStoreNo},
                            {"ErpNoQueryOperator", QueryOperator.Equal.ToString()}
                        };
                        break;
                }

                List<RaldalinCustomerRelations> relationsList = CustomerMemberRouter.GetRaldalinCustomerRelationList(db, param).data;

                if (relationsList == null || !relationsList.Any())
                {
                    model.message = "不存在匹配的Erp往来单位";
                    errorList.Add(model);
                    failNum++;
                    return;
                }


                List<RaldalinCustomerRelations> erpModelList = null;

                // The rows are filtered again in memory against the trimmed merchant value.
                // Example: number "A01 " is sent to the query as is, but a row is kept only if its
                // ErpBtypeNo is exactly "A01".
                switch (matchType.ToLower())
                {
                    case "erpmobile":
                        erpModelList = relationsList.FindAll(j => j.ErpBtypeTel == x.EcShopStoreNo.Trim());
                        break;
                    case "erpname":
                        erpModelList = relationsList.FindAll(j => j.ErpBtypeName == x.EcShopStoreName.Trim());
                        break;
                    default:
                        erpModelList = relationsList.FindAll(j => j.ErpBtypeNo == x.EcShopStoreNo.Trim());
                        break;
                }

                if (erpModelList == null || !erpModelList.Any())
                {
                    model.message = "不存在匹配的Erp往来单位";
                    errorList.Add(model);
                    failNum++;
                    return;
                }
                // Several exact matches are ambiguous and count as a failure, so no link is made.
                if (erpModelList.Count > 1)
                {
                    model.message = "存在匹配多个Erp往来单位";
                    errorList.Add(model);
                    failNum++;
                    return;
                }

                // Only the ERP number, name, ID and type are copied onto the merchant model before
                // saving.
                RaldalinCustomerRelations erpModel = erpModelList.FirstOrDefault();

                model.ErpBtypeNo = erpModel.ErpBtypeNo;
                model.ErpBtypeName = erpModel.ErpBtypeName;
                model.ErpBtypeID = erpModel.ErpBtypeID;
                model.ERPType = erpModel.ERPType;

                // Edit type "1" is passed to SetStoreRelationsMulti; a false return records the
                // merchant as failed.
                if (raldalinDal.SetStoreRelationsMulti(db, cfg, model, "1"))
                {
                    successNum++;
                    return;
                }

                model.message = "设置往来单位关系失败";
                errorList.Add(model);
                failNum++;
            });


            // Failed rows are appended to the file at the cached export state's PhysicsPath. An
            // unsuccessful append is thrown, so the catch marks the export as Failure, stores the
            // message and logs the exception.
            if (errorList.Any())
            {
                ExportResult exportState = ExportHelper.Instance.GetExportResult<ExportResult>(shopId, _exportResultCustomerCacheKey);

                try
                {
                    ExcelData exceldata = _buildErrorExcel(errorList, exportState.PhysicsPath);

                    ExcelDataResult appendResult = ExcelHelper.Instance.AppendData(exceldata);

                    if (!appendResult.isSuccess)
                    {
                        throw new Exception(appendResult.msg);
                    }
                }
                catch (Exception ex)
                {
                    ILog log = new LogHelper();
                    exportState.State = ExportStateType.Failure;
                    exportState.ErrorMsg = ex.Message;

                    ExportHelper.Instance.SetExportResult<ExportResult>(shopId, _exportResultCustomerCacheKey,
                        exportState);

                    log.WriteTraceLog(ex);
                }
            }

            // Counts are returned even when writing the error file failed.
            WebHelper.ResponseWrite(new { successNum = successNum, failNum = failNum }.GetJsonByObj(), true);
        }

        /// <summary>
        /// Builds a single sheet with three columns (merchant number, merchant name, failure
        /// reason). A null or empty list returns an empty ExcelData with no file path.
        /// </summary>
        private ExcelData _buildErrorExcel(List<RaldalinCustomerRelations> list, string filePath)
        {
            ExcelData result = new ExcelData();

            if (list == null || !list.Any())
            {
                return result;
            }


            result.filePath = filePath;
            result.sheetName = "匹配失败往来单位信息";
            result.RowHead = new List<string>()
            {
                "商城商家编号", "商城商家名称", "失败原因"
            };

            result.RowData = list.Select(i => new List<string>()
            {
                i.EcShopStoreNo, i.EcShopStoreName, i.message
            }).ToList();
            return result;
        }

    }
}

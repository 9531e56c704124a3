/*
 * Serves AJAX actions for a shop's customer sync screens: each public method reads request
 * parameters, resolves the logged-in shop's database and customer data access through factories,
 * calls the local store or the mall service API, and writes a JSON result. Scope sync relies on
 * mall scope and firm-type lists cached in the session under "scope" and "FirmType", and
 * GetEcshopScope refreshes the scope list. Bulk upload to ERP first saves the mall's original
 * customer records, then pushes each to ERP, and keeps the failures as an Excel export under one
 * cache key that the export-result and delete methods later read and reset. The paged actions
 * handle one page per call, so the client moves through the data by sending pageIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.SDK;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.UI.API;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.APIResult;

using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.ExportResult;
using RALDALIN.Client.Infrastructure.Excel;
using RALDALIN.Client.Model.Enum;
using System.Web;
using RALDALIN.Client.Business.Sync.WinServiceWork;

namespace RALDALIN.Client.UI.UI.Customer
{
    /// <summary>
    /// ajax 的摘要说明
    /// </summary>
    public class ajax : BaseHandler
    {
        /// <summary>
        /// Cache key shared by UploadErpCustomer (which stores the error export),
        /// GetUploadErpCustomerExportResult (which reads it) and DeleteUploadErpExportFile (which
        /// resets it); all three must use the same key or the export can't be found.
        /// </summary>
        private const string _exportResultUploadCustomerErpCacheKey = "export_UploadCustomer_result_uploaderp";

        /// <summary>
        /// Does nothing; the work is done by the public action methods below.
        /// </summary>
        public override void handler(HttpContext context)
        {

        }
        #region 同步商城客户价格类型
        /// <summary>
        /// 分页查询是否已经匹配价格类型的客户
        /// </summary>
        public void SetStorePriceTypeByList()
        {
            // Pushes one page of customers' price types to the mall and reports counts; pageIndex
            // defaults to 0 here, unlike the other actions, which default to 1.
            RaldalinConfig raldalinConfig = GetRaldalinConfig();
            ICustomer db = SyncFactory.GetCustomer(LoginUser.getLoginShopId.ToString());
            IDataBase raldalinDb = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNull(0);
            int pageSize = 10;
            QueryListResult<RaldalinCustomerRelations> RaldalinCustomerRelationslist = CustomerMemberRouter.GetErpBtypePriceCfgInfo(raldalinDb, new QueryPageParam() { cfg = raldalinConfig, pageIndex = pageIndex, pageSize = pageSize, shopId = LoginUser.getLoginShopId });//获得商城客户
            SyncCustomerType syncCustomerTypeService = new SyncCustomerType(raldalinConfig);
            // Only relations with a mall price ID are sent; the rest count as failures below.
            List<RaldalinCustomerRelations> pushCustomerTypeList = RaldalinCustomerRelationslist.list.FindAll(x => !string.IsNullOrEmpty(x.EcshopPriceID));
            List<StoreSetTypeResult> result = syncCustomerTypeService.PostServer(raldalinConfig, pushCustomerTypeList);
            int successTotal = 0, failedTotal = 0;
            if (result != null)
            {
                // A result counts as a success only when its state is the string "1". Example: a
                // page of 10 relations, 7 with a price ID, and 6 of those returned with state "1":
                // success 6, failed 1 + (10 - 7) = 4.
                successTotal = result.FindAll(x => x.state == "1").Count();
                failedTotal = result.FindAll(x => x.state != "1").Count();
                failedTotal += RaldalinCustomerRelationslist.list.Count() - pushCustomerTypeList.Count();
            }
            else
            {
                // With no response at all, every relation on the page is counted as failed.
                failedTotal = RaldalinCustomerRelationslist.list.Count;
            }
            WebHelper.ResponseWrite(new
            {
                total = RaldalinCustomerRelationslist.count,
                pageCount = RaldalinCustomerRelationslist.pagecount,
                pageIndex = pageIndex,
                pagesize = pageSize,
                successTotal,
                failedTotal
            }.GetJsonByObj(), false);
        }
        #endregion

        #region 经营范围

        /// <summary>
        /// Lists scope sync log entries filtered by keyword, search type, parent ID and sync state;
        /// all four filters go to the data layer in dicWhere even when empty.
        /// </summary>
        public void GetSyncedCustomerScopeList()
        {
            string keyword = WebHelper.GetRequestParam("keyword");
            //搜索类型
            string selectType = WebHelper.GetRequestParam("selectType");
            string parID = WebHelper.GetRequestParam("parID");

            string syncState = WebHelper.GetRequestParam("syncState");

            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(15);

            int shopId = LoginUser.getLoginShopId;
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            ICustomer customerformDal = SyncFactory.GetCustomer(shopId.ToString());

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("keyword", keyword);
            dic.Add("selectType", selectType);
            dic.Add("parID", parID);
            dic.Add("syncState", syncState);
            QueryPageParam qo = new QueryPageParam()
            {
                shopId = shopId,
                pageIndex = pageIndex,
                pageSize = pageSize,
                dicWhere = dic
            };

            QueryListResult<RaldalinCustomerScopeLog> result = customerformDal.GetSyncedCustomerScopeList(db, qo);
            // The total is read from qo.rowCount after the query call, not from the result object,
            // so the data layer is expected to fill it on the query parameter.
            var obj = new { pageSize = pageSize, total = qo.rowCount, pageCount = result.pagecount, list = result.list };

            write(obj, true);
        }


        /// <summary>
        /// 重置经营范围
        /// </summary>
        public void ResetAllCustomerScopeFailed()
        {
            // syncState may be null when the parameter is missing or not a number; it is passed to
            // the delete as is.
            int? syncState = WebHelper.GetRequestParam("syncState").ToInt32();


            int shopId = LoginUser.getLoginShopId;
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());


            bool res = new RaldalinCustomerScopeLogDal().DeleteCustomerScopeLog(db, shopId, syncState);

            write(res, true);
        }


        /// <summary>
        /// 失败列表
        /// </summary>
        public void GetSyncCustomerScopeFailedList()
        {
            // Uses the same data-layer query as GetSyncedCustomerScopeList, but sends only keyword
            // and syncState as filters.
            string keyword = WebHelper.GetRequestParam("keyword");

            string syncState = WebHelper.GetRequestParam("syncState");

            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(15);

            int shopId = LoginUser.getLoginShopId;
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            ICustomer customerformDal = SyncFactory.GetCustomer(shopId.ToString());

            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("keyword", keyword);
            dic.Add("syncState", syncState);
            QueryPageParam qo = new QueryPageParam()
            {
                shopId = shopId,
                pageIndex = pageIndex,
                pageSize = pageSize,
                dicWhere = dic
            };

            QueryListResult<RaldalinCustomerScopeLog> result = customerformDal.GetSyncedCustomerScopeList(db, qo);
            var obj = new { pageSize = pageSize, total = qo.rowCount, pageCount = result.pagecount, list = result.list };

            write(obj, true);
        }






        /// <summary>
        /// 同步经营范围
        /// </summary>
        public void SyncScope()
        {
            // Sends one page of local scopes to the mall, adding each scope whose trimmed name is
            // not already in the cached mall scope list.
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(5);
            int shopId = LoginUser.getLoginShopId;
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            ICustomer customerformDal = SyncFactory.GetCustomer(shopId.ToString());
            QueryPageParam request = new QueryPageParam() { shopId = shopId, pageIndex = pageIndex, pageSize = pageSize };

            var localScopeResult = customerformDal.GetScopeList(db, request);

            // Cached in the session, so scopes added during this call are not seen by later pages
            // until GetEcshopScope reloads the list.
            var ecshopScope = GetCaheEcshopScope();


            // interface
            RaldalinServiceAPI api = new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.AccessToken, LoginUser.getLoginShopId);
            ParamStoreAddScope param = new ParamStoreAddScope();
            foreach (var item in localScopeResult.list)
            {
                // If the cached mall list is null, the null-conditional yields null and every
                // local scope on the page is sent as new.
                if (ecshopScope?.Find(x => x.Name.Trim() == item.Name.Trim()) == null)
                {
                    param = new ParamStoreAddScope()
                    {
                        Name = item.Name,
                        Type = item.Type,
                        Remark = ""
                    };
                    new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.AccessToken, LoginUser.getLoginShopId).StoreAddScope(param);
                }
            }
            // The local page goes back to the client, which uses it to decide whether to ask for
            // the next page.
            write(localScopeResult, true);
        }

        /// <summary>
        /// 同步客户经营范围
        /// </summary>
        public void SyncCustomerScope()
        {
            // Pushes certificates and scopes for one page of customers to the mall and records
            // each outcome in the scope log.
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(5);
            string bRec = WebHelper.GetRequestParam("bRec");//是否是重试
            string parId = WebHelper.GetRequestParam("parId");
            int shopId = LoginUser.getLoginShopId;

            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            ICustomer customerformDal = SyncFactory.GetCustomer(shopId.ToString());
            QueryPageParam qp = new QueryPageParam()
            {
                shopId = shopId,
                pageIndex = pageIndex,
                pageSize = pageSize,
                dicWhere = new Dictionary<string, string> { { "parId", parId } }
            };
            // A retry request replaces the filter entirely, so parId is dropped. Example: with
            // bRec="1" and parId="5", only { bRec: "1" } is sent.
            if (!string.IsNullOrWhiteSpace(bRec))
            {
                qp.dicWhere = new Dictionary<string, string>() { { "bRec", bRec } };
            }

            QueryListResult<RaldalinCustomerScopeLog> result = customerformDal.GetUnSyncCustomerScopeList(db, qp);


            RaldalinServiceAPI api = new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.AccessToken, LoginUser.getLoginShopId);

            // Firm types are loaded once per session and used below to turn each customer's
            // firm-type name into a mall ID.
            List<StoreFirmTypeResult> medFirmTypeLst = GetMedFirmType();

            RaldalinCustomerScopeLogDal scopeDal = new RaldalinCustomerScopeLogDal();

            //同时资质 ，经营范围
            ParamStoreSetCertificates paramStoreSetCertificates = new ParamStoreSetCertificates();

            foreach (RaldalinCustomerScopeLog model in result.list)
            {

                paramStoreSetCertificates = new ParamStoreSetCertificates
                {
                    StoreId = model.EcShopCustomerId.ToString(),
                    MedApparatusBizLic = model.MedApparatusBizLic,
                    MedApparatusBizLicDate = model.MedApparatusBizLicDate,
                    MedBizLic = model.MedBizLic,
                    MedBizLicDate = model.MedBizLicDate,
                    MedInstitutionLic = model.MedInstitutionLic,
                    MedInstitutionLicDate = model.MedInstitutionLicDate,
                    LegalPowerLic = model.LegalPowerLic,
                    LegalPowerLicDate = model.LegalPowerLicDate,
                    GSPLic = model.GSPLic,
                    GSPLicDate = model.GSPLicDate,
                    FoodCirculateLic = model.FoodCirculateLic,
                    FoodCirculateLicDate = model.FoodCirculateLicDate,
                    Scope = GetReplecScope(model.Scope)
                };
                // Matched by exact name; with no match the FirmType is left null and is still
                // sent.
                paramStoreSetCertificates.FirmType = medFirmTypeLst.Find(x => model.FirmTypeName == x.Name)?.Id.ToString();
                CoreAPIResult<AddScopeResult> scopeResult = new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.AccessToken, LoginUser.getLoginShopId).StoreSetCertificates(paramStoreSetCertificates);

                // Marked synced (1) only when the API returns a result with state 1; a missing
                // result or any other state gives 0.
                model.SyncState = (scopeResult.result != null && scopeResult.result.state == 1) ? 1 : 0;
                model.UpdateTime = DateTime.Now;
                model.CreateTime = DateTime.Now;
                model.ShopId = shopId;
                // Serialized after SyncState and the timestamps are set, so the stored snapshot
                // holds the new state.
                model.ScopeInfo = model.GetJsonByObj();
                scopeDal.SaveProductCustomFieldLog(db, model);
            }

            write(result, true);

        }

        /// <summary>
        /// Turns a comma-separated list of scope names into a comma-separated list of mall scope
        /// IDs.
        /// </summary>
        private string GetReplecScope(string scopeInfo)
        {
            if (string.IsNullOrEmpty(scopeInfo))
            {
                return "";
            }
            //将商城的名字替换为经营范围ID
            var ecshopScope = GetCaheEcshopScope();
            // With no cached mall scopes, nothing can be mapped, so an empty string is returned
            // rather than the names.
            if (ecshopScope == null || ecshopScope.Count == 0)
            {
                return "";
            }
            string res = "";
            foreach (var t in scopeInfo.Split(','))
            {
                // Mall names are trimmed but the input parts are not, so " A" does not match "A".
                // Names with no match are dropped. Example: "A,B,C" where A has ID 3, C has ID 7
                // and B is unknown gives "3,7".
                GetScopeListItemResult result = ecshopScope.Find(x => x.Name.Trim() == t);
                if (result != null)
                {
                    res += result.Id + ",";
                }
            }
            return res.TrimEnd(',');

        }
        /// <summary>
        /// 获取商城的资质列表
        /// </summary>
        /// <returns></returns>
        public List<StoreFirmTypeResult> GetMedFirmType()
        {
            //商城的资质列表
            if (HttpContext.Current.Session["FirmType"] != null)
            {
                // The cached list is returned as stored; a null API result is cached as null, so
                // the next call fetches again.
                return (List<StoreFirmTypeResult>)HttpContext.Current.Session["FirmType"];
            }
            RaldalinServiceAPI api = new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.AccessToken, LoginUser.getLoginShopId);

            CoreAPIResult<List<StoreFirmTypeResult>> result = api.GetMedFirmType();
            HttpContext.Current.Session["FirmType"] = result.result;
            // The caller always gets a list, empty when the API returned none.
            return result.result ?? new List<StoreFirmTypeResult>();
        }



        /// <summary>
        /// 获取商城的经营范围列表
        /// </summary>
        public void GetEcshopScope()
        {
            // Fetches the full mall scope list, overwrites the session cache that
            // GetCaheEcshopScope reads, and returns the list to the client.
            RaldalinServiceAPI api = new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.AccessToken, LoginUser.getLoginShopId);

            CoreAPIResult<GetScopeListResult> result = api.StoreGetScopeAllList();
            HttpContext.Current.Session["scope"] = result.result.scope;
            write(result.result, true);

        }


        /// <summary>
        /// Returns the session-cached mall scope list, loading it from the API on first use; the
        /// value can be null when the API sends no scopes.
        /// </summary>
        public List<GetScopeListItemResult> GetCaheEcshopScope()
        {
            //商城的列表
            if (HttpContext.Current.Session["scope"] != null)
            {

                return (List<GetScopeListItemResult>)HttpContext.Current.Session["scope"];
            }
            RaldalinServiceAPI api = new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.AccessToken, LoginUser.getLoginShopId);

            CoreAPIResult<GetScopeListResult> result = api.StoreGetScopeAllList();
            HttpContext.Current.Session["scope"] = result.result.scope;
            return result.result.scope;

        }


        #endregion

        #region 客户下单时最后沟通时间
        /// <summary>
        /// 客户下单时最后沟通时间列表
        /// </summary>
        public void GetRaldalinCustomerOrderLastTime()
        {
            // Lists customers' last-contact times for orders; a selectType of -1 (the default)
            // means no state filter.
            string keyword = WebHelper.GetRequestParam("keyword");
            int selectType = WebHelper.GetRequestParam("selectType").ToInt32IfNullOrEmpty(-1);

            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(15);

            int shopId = LoginUser.getLoginShopId;
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            ICustomer customerDal = SyncFactory.GetCustomer(shopId.ToString());

            RaldalinConfig cfg = GetRaldalinConfig();
            // The last-time sync is reported as on only when customer sync is set to All, whatever
            // the stored flag is.
            int isSyncCustomerOrderLastTime = cfg.isSyncCustomerOrderLastTime;
            if (cfg.SyncCustomerType != ESyncCustomerType.All)
            {
                isSyncCustomerOrderLastTime = 0;
            }

            Dictionary<string, string> dic = new Dictionary<string, string>();
            if (selectType != -1)
                dic.Add("State", selectType.ToString());

            QueryPageParam qp = new QueryPageParam()
            {
                shopId = shopId,
                keyword = keyword,
                pageIndex = pageIndex,
                pageSize = pageSize,
                dicWhere = dic
            };
            PageResult<List<RaldalinCustomerOrderLastTime>> result = customerDal.GetRaldalinCustomerOrderLastTime(db, qp);


            // The total and the page count come from the PageResult, and the page number echoes
            // the request.
            var obj = new { page = qp.pageIndex, pageSize = pageSize, total = result.rowCount, pageCount = result.pageCount, list = result.data, isSyncCustomerOrderLastTime = isSyncCustomerOrderLastTime };

            write(obj, true);
        }

        /// <summary>
        /// 触发更新客户下单时最后沟通时间
        /// </summary>
        public void TriggerUpdateCustomerOrderLastTime()
        {
            // Runs the last-contact-time update synchronously inside the request and reports true
            // once it returns.
            RaldalinConfig cfg = GetRaldalinConfig();
            SyncCustomerOrderLastTime request = new SyncCustomerOrderLastTime(cfg);
            request.TimeCallBack(cfg);
            write(true, true);
        }

        public void ResetCustomerOrderLastTime()
        {
            // With no id the extra parameters stay empty, and what the delete then removes is
            // decided by the data layer.
            string id = WebHelper.GetRequestParam("id");
            int shopId = LoginUser.getLoginShopId;
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            ICustomer customerDal = SyncFactory.GetCustomer(shopId.ToString());

            Dictionary<string, Object> dic = new Dictionary<string, Object>();
            if (!string.IsNullOrWhiteSpace(id))
                dic.Add("id", id);

            QueryBaseParam qp = new QueryBaseParam()
            {
                shopId = shopId,
                extParam = dic
            };
            bool result = customerDal.DeleteRaldalinCustomerOrderLastTime(db, qp);

            write(result, true);
        }

        #endregion

        #region 批量同步客户档案到ERP
        /// <summary>
        /// 上传ERP
        /// </summary>
        public void UploadErpCustomer()
        {
            // Saves the posted mall customers, pushes them to ERP, records every failure for an
            // Excel export and returns success and failure counts.
            List<RaldalinEcShopOriginalCustomer> addedEcCustomerList = WebHelper.GetRequestParam("EcShopCustomerList").ParseFormJson<List<RaldalinEcShopOriginalCustomer>>();
            // An empty or unparseable page is rejected before anything is saved.
            if (addedEcCustomerList == null || !addedEcCustomerList.Any())
            {
                throw new ApiException("当前页数据为空");
            }
            RaldalinConfig raldalinConfig = GetRaldalinConfig();
            int shopId = LoginUser.getLoginShopId;
            IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            ICustomer customerDal = SyncFactory.GetCustomer(shopId.ToString());

            List<RaldalinEcShopOriginalCustomer> nSaveList = new List<RaldalinEcShopOriginalCustomer>();
            List<RaldalinCustomerRelations> errorList = new List<RaldalinCustomerRelations>();
            // Saving the originals comes first; if it fails, every customer is marked failed and
            // nothing is pushed to ERP.
            if (!customerDal.SaveEcShopOriginalCustomer(db, addedEcCustomerList))
            {
                addedEcCustomerList.ForEach(i =>
                {
                    RaldalinCustomerRelations res = new RaldalinCustomerRelations()
                    {
                        EcShopStoreNo = i.EcShopCustomerNo,
                        EcShopStoreName = i.EcShopCustomerName,
                        message = "保存商城原始数据失败"
                    };
                    errorList.Add(res);
                });
            }
            else
            {
                nSaveList = addedEcCustomerList;
            }
            if (nSaveList.Any())
            {
                errorList = PushToERP(db, customerDal, raldalinConfig, nSaveList);
            }

            var errCount = 0;
            if (errorList.Any())
            {
                // Failures are stored with _buildErrorExcel as the builder so the client can later
                // fetch them through GetUploadErpCustomerExportResult.
                ExportHelper<RaldalinCustomerRelations>.Instance.SaveErrorList(shopId, _exportResultUploadCustomerErpCacheKey, System.Web.HttpContext.Current, errorList, _buildErrorExcel);
                //处理匹配失败的数量
                errCount = errorList.GroupBy(i => i.EcShopStoreNo).Count();
            }

            var res1 = new
            {
                successCount = addedEcCustomerList.Count - errCount,
                failCount = errCount
            };
            write(res1, true);
        }

        /// <summary>
        /// 上传客户
        /// </summary>
        /// <param name="customerDal"></param>
        /// <param name="cfg"></param>
        /// <param name="addList"></param>
        /// <returns></returns>
        private List<RaldalinCustomerRelations> PushToERP(IDataBase db, ICustomer customerDal, RaldalinConfig cfg, List<RaldalinEcShopOriginalCustomer> addList)
        {
            // Adds each customer to ERP one at a time and collects the results that carry a
            // message; returns null only for an empty list.
            if (addList == null || !addList.Any())
                return null;

            List<RaldalinCustomerRelations> errorList = new List<RaldalinCustomerRelations>();
            for (int i = 0; i < addList.Count; i++)
            {
                RaldalinEcShopOriginalCustomer curr = addList[i];
                // A customer whose OriginalInfo does not parse as a StoreModel is skipped: not
                // added to ERP and not reported as an error.
                var model = curr.OriginalInfo.ParseFormJson<StoreModel>();
                if (model != null)
                {
                    RaldalinCustomerRelations res = customerDal.AddErpCustomer(db, cfg, curr);
                    // A result with an empty message is treated as a success and is not collected.
                    if (res != null && !string.IsNullOrWhiteSpace(res.message))
                        errorList.Add(res);
                }
            }
            return errorList;
        }

        /// <summary>
        /// 获取商城客户档案信息
        /// </summary>
        public void GetEcShopOriginalCustomer()
        {
            // Pages through the mall customers already saved locally; a null result from the data
            // layer becomes an ApiException.
            int shopId = LoginUser.getLoginShopId;
            IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            ICustomer customerDal = SyncFactory.GetCustomer(shopId.ToString());

            string keyword = WebHelper.GetRequestParam("keyword").Trim();
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(15);

            QueryPageParam qp = new QueryPageParam()
            {
                shopId = shopId,
                keyword = keyword,
                pageIndex = pageIndex,
                pageSize = pageSize
            };
            PageResult<List<RaldalinEcShopOriginalCustomer>> res = customerDal.GetEcShopOriginalCustomerList(db, qp);
            if (res == null)
            {
                throw new ApiException("获取商城客户信息失败");
            }
            write(res, true);
        }

        /// <summary>
        /// 获取商城客户信息
        /// </summary>
        public void GetEcShopCustomerByApi()
        {
            // Reads one page of customers straight from the mall API by store number and shapes it
            // like the locally saved originals.
            int shopId = LoginUser.getLoginShopId;
            IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            IProduct dbProduct = SyncFactory.GetProduct(shopId.ToString());

            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(50);

            #region 筛选条件
            string EcShopCustomerId = WebHelper.GetRequestParam("EcShopCustomerId");
            string EcShopCustomerNo = WebHelper.GetRequestParam("EcShopCustomerNo");
            string appSecret = LoginUser.getInfo.appsercet;
            string accessToken = LoginUser.AccessToken;
            // dicWhere and the qp object built from it are not passed on; the API call below uses
            // only the store number and the paging values.
            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            dicWhere.Add("appSecret", appSecret);
            dicWhere.Add("accessToken", accessToken);
            if (!string.IsNullOrWhiteSpace(EcShopCustomerId))
                dicWhere.Add("customerId", EcShopCustomerId);
            QueryPageParam qp = new QueryPageParam()
            {
                shopId = shopId,
                pageIndex = pageIndex,
                pageSize = pageSize,
                dicWhere = dicWhere
            };
            #endregion

            // A null return means GetEcShopCustomerList caught an exception, and it is reported
            // with the generic message.
            CoreAPIResult<StoreResult> apiRes = GetEcShopCustomerList(EcShopCustomerNo, "", pageIndex.ToString(), pageSize.ToString());
            if (apiRes == null || apiRes.result == null)
            {
                throw new ApiException(apiRes?.message ?? "获取客户信息失败");
            }
            var storeModelList = apiRes.result?.storeList;

            // total and pageCount are parsed from the response and fall back to 0 when they are
            // empty or not numbers.
            var res = new PageResult<List<RaldalinEcShopOriginalCustomer>>()
            {
                rowCount = apiRes.result.total.ToInt32IfNullOrEmpty(0),
                pageCount = apiRes.result.pageCount.ToInt32IfNullOrEmpty(0),
                pageSize = pageSize,
                data = storeModelList != null ?
                    storeModelList.Select(i => new RaldalinEcShopOriginalCustomer
                    {
                        ShopId = shopId,
                        EcShopCustomerId = i.storeID,
                        EcShopCustomerNo = i.storeNo,
                        EcShopCustomerName = i.storeName,
                        OriginalInfo = i.GetJsonByObj()
                    }).ToList() : null
            };
            write(res, true);
        }

        /// <summary>
        /// The first argument is sent as storeNo and the second as storeName; any exception is
        /// logged and turned into a null result.
        /// </summary>
        private CoreAPIResult<StoreResult> GetEcShopCustomerList(string EcShopSkuNo, string EcShopSkuName, string pageCurrent, string pageSize)
        {
            try
            {
                var api = new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.AccessToken, LoginUser.getLoginShopId);
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic["storeNo"] = EcShopSkuNo;
                dic["storeName"] = EcShopSkuName;
                dic["page"] = pageCurrent;
                dic["pageSize"] = pageSize.ToString();
                return api.GetStoreList(dic);
            }
            catch (Exception ex)
            {
                new LogHelper().WriteTraceLog(ex);
                return null;
            }
        }


        /// <summary>
        /// 保存商城原始客户数据
        /// </summary>
        public void SaveEcShopOriginalCustomer()
        {
            // Saves the posted originals in one call, so the counts are all or nothing: every item
            // succeeds or every item fails.
            int shopId = LoginUser.getLoginShopId;
            IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());

            List<RaldalinEcShopOriginalCustomer> list = WebHelper.GetRequestParam("EcShopCustomerList").ParseFormJson<List<RaldalinEcShopOriginalCustomer>>();
            if (list == null || !list.Any())
            {
                throw new ApiException("商城商品集合为空");
            }

            ICustomer dal = SyncFactory.GetCustomer(shopId.ToString());
            bool succ = dal.SaveEcShopOriginalCustomer(db, list);
            var res = new
            {
                successCount = succ ? list.Count : 0,
                failCount = !succ ? list.Count : 0
            };
            write(res, true);
        }
        #endregion

        #region 批量同步客户档案到ERP-匹配失败信息导出

        /// <summary>
        /// 获取导出信息
        /// </summary>
        public void GetUploadErpCustomerExportResult()
        {
            // Reads the export state that UploadErpCustomer saved for this shop, which can be null
            // when nothing was exported.
            var res = ExportHelper.Instance.GetExportResult<ExportResult>(LoginUser.getLoginShopId, _exportResultUploadCustomerErpCacheKey);
            write(res, true);
        }

        /// <summary>
        /// 清除导出信息
        /// </summary>
        public void DeleteUploadErpExportFile()
        {
            // Deletes the export file and resets the saved result to UnStart, so a later upload
            // starts a new export; it reports true even when there was nothing to clear.
            var shopId = LoginUser.getLoginShopId;
            var res = ExportHelper.Instance.GetExportResult<ExportResult>(shopId, _exportResultUploadCustomerErpCacheKey);
            if (res != null)
            {
                ExportHelper.Instance.DeleteExportFile(res.PhysicsPath);
                res.PhysicsPath = null;
                res.DownLoadFileUrl = null;
                res.State = ExportStateType.UnStart;
                ExportHelper.Instance.SetExportResult(shopId, _exportResultUploadCustomerErpCacheKey, res);
            }
            write(true, true);
        }

        #region 生成excel(匹配失败信息)
        /// <summary>
        /// Builds one sheet with one row per error, in the order store number, store name, reason;
        /// an empty list gives an ExcelData with no path or rows.
        /// </summary>
        private ExcelData _buildErrorExcel(string filePath, List<RaldalinCustomerRelations> list)
        {
            ExcelData data = new ExcelData();
            if (!(list?.Any() ?? false))
            {
                return data;
            }

            data.filePath = filePath;
            data.sheetName = "匹配失败客户信息";
            data.RowHead = new List<string>
            {
                "商城客户编号",
                "商城客户名称",
                "失败原因"
            };
            data.RowData = list.Select(i =>
                new List<string>
                {
                    i.EcShopStoreNo,
                    i.EcShopStoreName,
                    i.message
                }).ToList();

            return data;
        }
        #endregion

        #endregion
    }
}

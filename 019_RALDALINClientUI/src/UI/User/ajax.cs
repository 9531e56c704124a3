/*
 * Serves the AJAX requests behind the pages that link ERP business units (customers, suppliers and
 * employees) to mall stores, suppliers and employee accounts, and behind the price-trace pages.
 * handler lowers the mth request parameter and dispatches to a private method; the public methods
 * are not listed in that switch. Most methods work on LoginUser.getLoginShopId, open that shop's
 * database through MyDBHelper, read the sync switches from a RaldalinConfig and answer with one
 * JSON object through WebHelper.ResponseWrite. Export state is shared across requests in
 * ExportHelper records keyed by shop and one of the cache-key constants. GetEcShopStore page 1
 * creates the file record that SetStoreRelations appends failures to, and ExportUser fills a
 * record from a background task that GetExportResult reads. The three store-cleanup methods at the
 * end pass ID lists to each other through CacheSQLiteHelper and must be called in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Excel;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Model.ExportResult;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.UI.API;
using RALDALIN.Client.UI.Utils;

namespace RALDALIN.Client.UI.UI.User
{
    /// <summary>
    /// One instance handles one request. Helpers read their inputs through
    /// WebHelper.GetRequestParam instead of taking them as arguments, so they only work while a
    /// request is current. The exception is the work inside ExportUser's task, which is given every
    /// value it needs before it starts.
    /// </summary>
    public class ajax : BaseHandler
    {
        /// <summary>
        /// 往来单位/会员关系导出数据缓存Key
        /// </summary>
        private const String _exportUserCacheKey = "export_user_cache_key";
        /// <summary>
        /// 未同步的往来单位/会员关系导出数据缓存Key
        /// </summary>
        private const String _exportCanNotUserCacheKey = "export_can_not_user_cache_key";
        /// <summary>
        /// 往来单位/会员匹配导出数据缓存Key
        /// </summary>
        private const String _exportResultCustomerCacheKey = "export_result_customer_cachekey";
        /// <summary>
        /// 商城商家店铺Id缓存Key
        /// </summary>
        private const string ALLECSHOPSTOREIDCACHEKEY = "all_ecshop_storeid_cache_key";
        /// <summary>
        /// 商城删除的店铺Id缓存Key
        /// </summary>
        private const string ECSHOPDELETEDSTOREIDCACHEKEY = "ecshop_deleted_storeid_cache_key";

        /// <summary>
        /// Dispatch ignores case because mth is lowered before the switch, so "GetErpBtype" and
        /// "geterpbtype" reach the same method. A value that matches no case falls to default and
        /// writes nothing. Every listed case ends the request by writing its own JSON.
        /// </summary>
        public override void handler(HttpContext context)
        {
            String mth = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("mth").ToLower();
            switch (mth)
            {
                //往来单位/会员
                case "geterpbtype":
                    this.GetErpBtype(); break;
                case "closecustomerrelations":
                    this.CloseCustomerRelations(); break;
                case "getecshopstore":
                    this.GetEcShopStore(); break;
                case "checkecshopstore":
                    this.CheckEcShopStore(); break;
                case "setcustomerrelations":
                    this.SetCustomerRelations(); break;
                case "getecshopstoreauto":
                    this.GetEcShopStoreAuto(); break;
                case "getcustomercan":
                    this.GetCustomerCan(); break;
                case "getcustomercannot":
                    this.GetCustomerCanNot(); break;
                case "resetcustomercannot":
                    this.resetCustomercannot(); break;
                case "getpriectrace":
                    this.getPriecTrace(); break;
                case "getunpricetrace":
                    this.getUnPriceTrace(); break;
                case "syncpricetrace":
                    this.synPriceTrace(); break;
                case "setstorerelations":
                    this.SetStoreRelations();
                    break;
                case "orderlasttimeshow":
                    this.OrderLastTimeShow();
                    break;
                default: break;
            }
        }

        //是否在功能配置加入订单上次配示
        private void OrderLastTimeShow()
        {
            // result is the boolean from IsContainsSetItem for the OrderLastTimeShow item in the
            // module settings, wrapped in an object so the page receives {result:true|false}.
            WebHelper.ResponseWrite((new
            {
                result = RaldalinModuleXMLHelper.Instance().IsContainsSetItem("OrderLastTimeShow")
            }).GetJsonByObj(), true);
        }
        #region 往来单位/会员
        /// <summary>
        /// 获取往来单位/会员关系集合
        /// </summary>
        /// <returns></returns>
        private void GetErpBtype()
        {
            // ErpNo, ErpName, selectType and parID are added to dicWhere below only when they are
            // not blank, so an empty search box means no filter on that field.
            String ErpNo = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpNo");//往来单位编号
            String ErpName = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpName");//往来单位名称
            String selectType = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("selectType");//往来单位类型
            String parID = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("parID");//父类往来单位
            // isShowStop defaults to 1 (show stopped units) when the parameter is null, and it is
            // always sent to the query.
            int isShowStop = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("isShowStop").ToInt32IfNull(1);//是否显示停用 1 显示，2 不显示
            // pageCurrent falls back to 0 when it does not parse. The page size is fixed at 15 and
            // is echoed back in the response.
            int pageCurrent = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = 15;
            var database = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            IConfig _config = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            RaldalinConfig qtcconfig = GetRaldalinConfig();
            // When deleting customers is switched off in the sync config, relations whose ERP unit
            // no longer exists are cleared first, so the list below is read after that cleanup.
            // With delete sync on, this step is skipped.
            if (!qtcconfig.isSyncDeleteCustomer)
            {
                CustomerMemberRouter.ClearNotExistsCustomerRelations(database, qtcconfig);
            }
            int shopid = LoginUser.getLoginShopId;

            Dictionary<String, String> dicWhere = new Dictionary<string, string>();
            if (!string.IsNullOrWhiteSpace(ErpNo))
            {
                dicWhere.Add("ErpNo", ErpNo);
            }
            if (!string.IsNullOrWhiteSpace(ErpName))
            {
                dicWhere.Add("ErpName", ErpName);
            }
            if (!string.IsNullOrWhiteSpace(selectType))
            {
                dicWhere.Add("RelationsType", selectType);
            }
            if (!string.IsNullOrWhiteSpace(parID))
            {
                dicWhere.Add("ParID", parID);
            }
            // Because isShowStop is added unconditionally, dicWhere always has at least one entry,
            // even when every search box is empty.
            dicWhere.Add("isShowStop",isShowStop.ToString());
            var param = new QueryPageParam()
            {
                shopId = shopid,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere,
                cfg = qtcconfig
            };

            // A null result is turned into an ApiException rather than an empty page.
            var res = CustomerMemberRouter.GetRaldalinCustomerRelationList(database, param);
            if (res == null)
            {
                throw new ApiException("分页获取往来单位/会员关系信息失败");
            }
            // isopen reports whether adding customers is on. isSyncCustomer is numeric, so any
            // value above 0 counts as on.
            WebHelper.ResponseWrite(new
            {
                pageSize = res.pageSize,
                total = res.rowCount,
                pageCount = res.pageCount,   //总页数
                list = res.data,
                isopen = qtcconfig.isSyncCustomer > 0
            }.GetJsonByObj(), true);
        }
        /// <summary>
        /// 关闭往来单位/会员关系
        /// </summary>
        /// <returns></returns>
        private void CloseCustomerRelations()
        {
            //erp商家编码
            String ID = WebHelper.GetRequestParam("ID");
            // ID is the relation key taken from the request and passed on unparsed.
            // ClearCustomerRelations removes the relation for the login shop, and its return value
            // is echoed back as flag.
            var database = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal _user = new RaldalinDal();
            var flag = _user.ClearCustomerRelations(database, ID, LoginUser.getLoginShopId);
            WebHelper.ResponseWrite(new
            {
                flag = flag,
            }.GetJsonByObj(), true);
        }
        /// <summary>
        /// 获取Ec店铺列表
        /// </summary>
        /// <param name="EcShopSkuNo">商家编号</param>
        /// <param name="EcShopSkuName">商家名称</param>
        /// <param name="pageCurrent">当前页</param>
        /// <param name="pageSize">分页大小</param>
        /// <returns></returns>
        private RALDALIN.Client.Model.APIResult.CoreAPIResult<RALDALIN.Client.Model.APIResult.StoreResult> GetEcShopStoreList(String EcShopSkuNo, String EcShopSkuName, String pageCurrent, String pageSize)
        {
            // The API client is built on each call from the login user's app secret, access token
            // and shop ID. Any exception, whether from construction or from GetStoreList, is
            // logged and becomes null, so callers must handle null. GetEcShopStoreAuto treats null
            // as "no match", and GetEcShopStore reports it with its fallback message.
            try
            {
                SDK.RaldalinServiceAPI Api = new SDK.RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.AccessToken, LoginUser.getLoginShopId);
                Dictionary<String, String> dic = new Dictionary<string, string>();
                // storeNo and storeName are sent as given, including empty strings.
                // GetEcShopStoreAuto sends an empty storeName so that only the number narrows the
                // search. pageSize is already a string, so ToString returns it unchanged.
                dic["storeNo"] = EcShopSkuNo;
                dic["storeName"] = EcShopSkuName;
                dic["page"] = pageCurrent;
                dic["pageSize"] = pageSize.ToString();
                return Api.GetStoreList(dic);
            }
            catch (Exception msg)
            {
                // Logging here replaces rethrowing; the null return is the only failure signal
                // callers see.
                new LogHelper().WriteTraceLog(msg);
                return null;
            }
        }


        /// <summary>
        /// 获取Ec店铺ID
        /// </summary>
        private void CheckEcShopStore()
        {
            //EC店铺ID
            String EcShopStoreID = WebHelper.GetRequestParam("EcShopStoreID");
            //判断是否是已经选择了的,
            System.Data.DataRow dr = CheckEcShopStoreID(EcShopStoreID);
            // The default object and the one built from the row have the same property names,
            // types and order, so C# gives both the same anonymous type and the reassignment
            // compiles. state 0 means the mall store is not linked yet. state 1 means it is
            // linked, and the row's ERP and mall fields are returned with it.
            var ojb = new { state = 0, ErpBtypeName = "", ErpBtypeNo = "", ErpBtypeID = "", EcShopStoreID = "", EcShopStoreName = "", EcShopStoreNo = "" };
            if (dr != null)
            {
                ojb = new { state = 1, ErpBtypeName = dr["ErpBtypeName"].ToString(), ErpBtypeNo = dr["ErpBtypeNo"].ToString(), ErpBtypeID = dr["ErpBtypeID"].ToString(), EcShopStoreID = dr["EcShopStoreID"].ToString(), EcShopStoreName = dr["EcShopStoreName"].ToString(), EcShopStoreNo = dr["EcShopStoreNo"].ToString() };
            }
            WebHelper.ResponseWrite(ojb.GetJsonByObj(), true);
        }
        /// <summary>
        /// 检查EC店铺是否已经存在
        /// </summary>
        /// <param name="EcShopStoreID">ECShopID</param>
        /// <returns></returns>
        private System.Data.DataRow CheckEcShopStoreID(String EcShopStoreID)
        {
            // Returns the existing relation row for that mall store in the login shop, or null
            // when there is none. GetEcShopStoreAuto relies on null meaning the store is free to
            // link.
            int shopid = LoginUser.getLoginShopId;
            var database = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            return new RaldalinDal().CheckEcShopStore(database, EcShopStoreID, shopid);
        }
        /// <summary>
        /// 设置往来单位/会员关系
        /// </summary>
        /// <returns></returns>
        private void SetCustomerRelations()
        {

            // EcShopStoreID is parsed to an int with 0 as the fallback; the other fields are
            // copied as strings. shopID always comes from the login, never from the request.
            RaldalinCustomerRelations PostObj = new RaldalinCustomerRelations();
            PostObj.ErpBtypeID = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpBtypeID");
            PostObj.ErpBtypeNo = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpBtypeNo");
            PostObj.ErpBtypeName = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpBtypeName");
            PostObj.EcShopStoreID = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("EcShopStoreID").ToInt(0);
            PostObj.EcShopStoreNo = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("EcShopStoreNo");
            PostObj.EcShopStoreName = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("EcShopStoreName");
            PostObj.shopID = LoginUser.getLoginShopId;
            // Type is passed through to RaldalinDal.SetStoreRelations unchanged. SetStoreRelations
            // in this class makes the same DAL call with "1".
            String Post_Type = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("Type");
            var database = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var flag = new RaldalinDal().SetStoreRelations(database, PostObj, Post_Type);
            WebHelper.ResponseWrite(new
            {
                flag = flag,
            }.GetJsonByObj(), true);
        }
        /// <summary>
        /// 自动匹配往来单位
        /// </summary>
        /// <returns></returns>
        private void GetEcShopStoreAuto()
        {
            // The three lists are comma-joined in the same order, so position i of each describes
            // the same ERP unit. The loop runs over the numbers, so the ID and name lists must
            // have at least as many entries as the number list.
            String jsonStr = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpBtypeIDs");//ERP往来单位ID拼接
            String btypeNos = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpBtypeNos");//ERP往来单位编号拼接
            String btypeNames = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpBtypeNames");//ERP往来单位名称拼接
            string pageCurrent = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("pageCurrent");//页码
            int pageSize = 15;
            //首先分割出ERP往来单位ID、编号、名称
            String[] jsonStrAry = jsonStr.TrimEnd(',').Split(',');
            // TrimEnd(',') drops a trailing separator before splitting. For example, "A1,B2,"
            // gives ["A1","B2"] rather than a third, empty entry.
            String[] ErpBtypeNosAry = btypeNos.TrimEnd(',').Split(',');
            String[] ErpBtypeNamesAry = btypeNames.TrimEnd(',').Split(',');
            //定义一个数据保存查询后的数据
            List<RaldalinCustomerRelations> ResultObjModelAry = new List<RaldalinCustomerRelations>();
            // The check looks at the raw number string. When it is empty, the loop is skipped and
            // the response has rowCount 0.
            if (!String.IsNullOrEmpty(btypeNos))
            {
                //请求api，把ERP往来单位编号当做查询条件，精准查询
                for (int i = 0; i < ErpBtypeNosAry.Count(); i++)
                {
                    RaldalinCustomerRelations Obj = new RaldalinCustomerRelations();
                    // Each ERP number becomes one mall query on storeNo with an empty name, so
                    // there is one API call per unit, using the page and size of the ERP grid.
                    var ApiJson = GetEcShopStoreList(ErpBtypeNosAry[i], "", pageCurrent, pageSize.ToString());
                    Obj.ErpBtypeID = jsonStrAry[i];
                    Obj.ErpBtypeNo = ErpBtypeNosAry[i];
                    Obj.ErpBtypeName = ErpBtypeNamesAry[i];
                    // Only the first returned store is considered, and it is taken only when it is
                    // not already linked (CheckEcShopStoreID returns null). The null-conditional
                    // chain covers both a failed call that returned null and a response without a
                    // store list.
                    if (ApiJson?.result?.storeList != null && ApiJson.result.storeList.Count() > 0 && CheckEcShopStoreID(ApiJson.result.storeList[0].storeID) == null)
                    {
                        //保存商城往来单位信息
                        Obj.EcShopStoreID = ApiJson.result.storeList[0].storeID.ToInt(0);
                        Obj.EcShopStoreNo = ApiJson.result.storeList[0].storeNo;
                        Obj.EcShopStoreName = ApiJson.result.storeList[0].storeName;
                    }
                    //看看这条记录能不能匹配上，不能匹配上也要提交，以便NULL点清除
                    ResultObjModelAry.Add(Obj);
                }
            }
            // rowCount is the number of ERP units sent in the request, matched or not. It is not a
            // mall total.
            WebHelper.ResponseWrite((new { pageSize = pageSize, rowCount = ResultObjModelAry.Count, data = ResultObjModelAry }).GetJsonByObj(), true);
        }
        /// <summary>
        /// 获取EC店铺列表
        /// </summary>
        private void GetEcShopStore()
        {
            // pageCurrent falls back to 1 when null or empty, and pageSize falls back to 10 when
            // null. The mall API counts pages from 1.
            String EcShopNo = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("EcShopNo");
            String EcShopName = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("EcShopName");
            int pageinex = WebHelper.GetRequestParam("pageCurrent").ToInt32IfNullOrEmpty(1);
            //商城设置的分页大小
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(10);
            // Opening the first page resets the match-failure export record. A new file name, its
            // physical path and its download URL are stored under _exportResultCustomerCacheKey
            // with state Exported, and later SetStoreRelations calls append their failure rows to
            // that path. Moving to later pages keeps the same file.
            if (pageinex == 1)
            {
                #region 先保存导出结果
                string exportFileName = ExportHelper.Instance.GetExportFileName();   //导出文件名
                string physicsPath = ExportHelper.Instance.GetFilePhysicsPath(HttpContext.Current, exportFileName);
                string downLoadFileUrl = ExportHelper.Instance.GetFileRelativeUrl(HttpContext.Current, exportFileName);
                ExportResult _obj = new ExportResult();
                _obj.DownLoadFileUrl = downLoadFileUrl;
                _obj.PhysicsPath = physicsPath;
                _obj.State = ExportStateType.Exported;
                ExportHelper.Instance.SetExportResult(LoginUser.getLoginShopId, _exportResultCustomerCacheKey, _obj);
                #endregion

            }
            var result = GetEcShopStoreList(EcShopNo, EcShopName, pageinex.ToString(), pageSize.ToString());  //gc分页是从1开始的

            // Both a null from GetEcShopStoreList (a logged exception) and a response without
            // result become an ApiException. It carries the API's message when there is one,
            // otherwise the fixed fallback text.
            if (result?.result == null)
            {
                throw new ApiException(result?.message ?? "获取商城端商家失败");
            }
            // total, pageCount and storeList come straight from the mall response; pageSize echoes
            // the requested size.
            WebHelper.ResponseWrite((new
            {
                pageSize = pageSize,
                total = result.result.total,
                pageCount = result.result.pageCount,
                list = result.result.storeList
            }).GetJsonByObj(), true);
        }
        /// <summary>
        /// 匹配商城店铺与往来单位
        /// </summary>
        private void SetStoreRelations()
        {
            // The counters are captured by the ForEach lambda below and updated in place.
            // successNum counts the stores GetNoOperationStore returns plus those linked here;
            // failNum counts every other outcome.
            int shopId = LoginUser.getLoginShopId;
            var successNum = 0;
            var failNum = 0;

            var jss = new System.Web.Script.Serialization.JavaScriptSerializer();
            // This holds the shop's database handle. It is used both for the ERP lookups and for
            // the relation writes inside the loop.
            var erpShopMatchSetItems = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var raldalinDal = new RaldalinDal();
            // ShopStores is a JSON array of StoreInfoDto posted by the page and deserialized with
            // JavaScriptSerializer. matchType chooses which ERP field each mall store is compared
            // with.
            var storeInfoDtos = jss.Deserialize<List<RALDALIN.Client.Model.ErpStore.StoreInfoDto>>(RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ShopStores"));
            var matchType = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("matchType");//匹配设置类型
            //如果为空则直接返回
            if (storeInfoDtos == null || !storeInfoDtos.Any())
            {
                // Null or empty input answers with both counts at zero and stops before any
                // database work.
                WebHelper.ResponseWrite(new
                {
                    successNum = successNum,
                    failNum = failNum
                }.GetJsonByObj(), true);
                return;
            }

            var errorList = new List<RaldalinCustomerRelations>();

            //查询不需要同步的
            List<RALDALIN.Client.Model.ErpStore.StoreInfoDto> notNeedSyncList = raldalinDal.GetNoOperationStore(MyDBHelper.DataBaseHelper.GetDB(shopId.ToString()), storeInfoDtos, shopId);

            // Stores returned by GetNoOperationStore count as successes straight away and are
            // removed from the work list by EcShopStoreID. For example, 5 posted stores with 2
            // returned leave 3 to match, and successNum starts at 2.
            successNum += notNeedSyncList.Count;
            storeInfoDtos = storeInfoDtos.Where(item => !notNeedSyncList.Select(y => y.EcShopStoreID).Contains(item.EcShopStoreID)).ToList();

            var cfg = SyncFactory.GetConfig(shopId.ToString());
            
            // raldalinConfig is passed as the query config for every lookup inside the loop.
            var raldalinConfig = GetRaldalinConfig();
            storeInfoDtos.ForEach((x) =>
            {
                // -999 is the fallback value given to ToInt32IfNull, and the next check treats it
                // as an unusable ID. Such a store is recorded in errorList with its message and
                // counted as failed.
                var customerItem = new RaldalinCustomerRelations
                {
                    EcShopStoreID = x.EcShopStoreID.ToInt32IfNull(-999),
                    EcShopStoreName = x.EcShopStoreName,
                    EcShopStoreNo = x.EcShopStoreNo,
                    shopID = shopId
                };

                if (customerItem.EcShopStoreID == -999)
                {
                    customerItem.message = "商城包含有不为数字的值";
                    errorList.Add(customerItem);
                    failNum++;
                    // return only leaves this lambda call, so ForEach goes on with the next store.
                    return;
                }
                // Each lookup asks for page 1 with 10 rows, so the exact-match filter below never
                // sees more than 10 ERP candidates.
                var param = new QueryPageParam()
                {
                    shopId = shopId,
                    cfg = raldalinConfig,
                    pageIndex = 1,
                    pageSize = 10
                };

                // The query field follows matchType. erpname compares the ERP name with the store
                // name. erpmobile compares the ERP mobile with the store number. erpno, or any
                // other value, compares the ERP number with the store number. Each passes
                // QueryOperator.等于 by its enum name.
                switch (matchType.ToLower())
                {
                    case "erpname":
                        param.dicWhere = new Dictionary<string, string>
                        {
                            { "ErpName", x.EcShopStoreName },
                            { "ErpNameQueryOperator",QueryOperator.等于.ToString() }
                        };
                        break;
                    case "erpmobile":
                        param.dicWhere = new Dictionary<string, string>
                        {
                            { "ErpMobile", x.EcShopStoreNo },
                            { "ErpMobileQueryOperator",QueryOperator.等于.ToString() }
                        };
                        break;
                    case "erpno":
                    default:
                        param.dicWhere = new Dictionary<string, string>
                        {
                            { "ErpNo", x.EcShopStoreNo },
                            { "ErpNoQueryOperator",QueryOperator.等于.ToString() }
                        };
                        break;
                }


                // A null page and an empty data list both count as "no matching ERP unit".
                var erpResult = CustomerMemberRouter.GetRaldalinCustomerRelationList(erpShopMatchSetItems, param)?.data;
                if (erpResult == null || !erpResult.Any())
                {
                    customerItem.message = $@"不存在匹配的Erp往来单位";
                    errorList.Add(customerItem);
                    failNum++;
                    return;
                }
                // The rows are filtered again in memory with exact string equality against the
                // trimmed store value, so only rows whose field is identical survive. matchType is
                // switched on a second time to pick the same field as the query.
                IEnumerable<RaldalinCustomerRelations> m = null;

                switch (matchType.ToLower())
                {
                    case "erpmobile":
                        m = erpResult.FindAll(j => j.ErpBtypeTel == x.EcShopStoreNo.Trim());
                        break;
                    case "erpname":
                        m = erpResult.FindAll(j => j.ErpBtypeName == x.EcShopStoreName.Trim());
                        break;
                    case "erpno":
                    default:
                        m = erpResult.FindAll(j => j.ErpBtypeNo == x.EcShopStoreNo.Trim());
                        break;
                }
                if (m == null || !m.Any())
                {
                    customerItem.message = $@"不存在匹配的Erp往来单位";
                    errorList.Add(customerItem);
                    failNum++;
                    return;
                }
                // Exactly one candidate must remain. Two or more is a failure rather than picking
                // one; for example, two ERP units sharing number A1 leave the store unlinked.
                if (m.Count() > 1)
                {
                    customerItem.message = $@"存在匹配多个Erp往来单位";
                    errorList.Add(customerItem);
                    failNum++;
                    return;
                }

                // The single match's ID, number, name and ERPType are copied onto the relation
                // before it is saved.
                var firstOne = m.FirstOrDefault();
                customerItem.ErpBtypeNo = firstOne.ErpBtypeNo;
                customerItem.ErpBtypeName = firstOne.ErpBtypeName;
                customerItem.ErpBtypeID = firstOne.ErpBtypeID;
                customerItem.ERPType = firstOne.ERPType;

                // Type "1" is passed to the DAL. A true return counts as success; a false return
                // sets the message and adds to failNum.
                if (raldalinDal.SetStoreRelations(erpShopMatchSetItems, customerItem, "1"))
                    successNum++;
                else
                {
                    customerItem.message = $@"设置往来单位关系失败";
                    failNum++;
                }


            });

            // Failures are written to a sheet only when there are some. The record saved by
            // GetEcShopStore gives the file path, AppendData adds the rows to that file, and an
            // unsuccessful append is thrown so that the catch marks the record Error with the
            // message and logs it. The counts are written either way.
            if (errorList.Any())
            {
                ExportResult _obj = ExportHelper.Instance.GetExportResult<ExportResult>(shopId, _exportResultCustomerCacheKey);
                try
                {
                    //保存到Excel

                    var excelData = _buildErrorExcel(errorList, _obj.PhysicsPath);
                    ExcelDataResult excelDataResult = ExcelHelper.Instance.AppendData(excelData);
                    if (!excelDataResult.isSuccess)
                    {
                        throw new Exception(excelDataResult.msg);
                    }
                }
                catch (Exception ex)
                {
                    ILog logHelper = new LogHelper();
                    _obj.State = ExportStateType.Error;
                    _obj.ErrorMsg = ex.Message;
                    ExportHelper.Instance.SetExportResult(shopId, _exportResultCustomerCacheKey, _obj);
                    logHelper.WriteTraceLog(ex);
                }
            }

            WebHelper.ResponseWrite(new
            {
                successNum = successNum,
                failNum = failNum
            }.GetJsonByObj(), true);

        }


        /// <summary>
        /// Builds the match-failure sheet with mall store number, store name and failure message as
        /// its columns, one row per failed store. A null or empty list returns an ExcelData with no
        /// path, sheet name or rows set.
        /// </summary>
        private ExcelData _buildErrorExcel(List<RaldalinCustomerRelations> list, String filePath)
        {
            var ex = new ExcelData();
            if (list == null || !list.Any())
                return ex;
            ex.filePath = filePath;
            ex.sheetName = @"匹配失败往来单位信息";
            //设置Excel标题
            ex.RowHead = new List<String>()
            {
                "商城商家编号","商城商家名称","失败原因"
            };
            //设置Excel信息
            ex.RowData = list.Select(i => new List<String>()
            {
                i.EcShopStoreNo,
                i.EcShopStoreName,
                i.message,
            }).ToList();
            return ex;
        }

        /// <summary>
        /// Returns the match-failure export record saved under _exportResultCustomerCacheKey, which
        /// points at the file SetStoreRelations appended its rows to.
        /// </summary>
        public void GetSetCustomerExportResult()
        {
            WebHelper.ResponseWrite(ExportHelper.Instance.GetExportResult<ExportResult>(LoginUser.getLoginShopId, _exportResultCustomerCacheKey).GetJsonByObj(), true);
        }

        /// <summary>
        /// When a record exists, its file is deleted, its path and URL are cleared, and its state
        /// is set to None before the record is saved back. When there is no record, nothing
        /// happens.
        /// </summary>
        public void DeleteSetCustomerExportFile()
        {
            int shopId = LoginUser.getLoginShopId;
            var extResult = ExportHelper.Instance.GetExportResult<ExportResult>(shopId, _exportResultCustomerCacheKey);
            if (extResult != null)
            {
                ExportHelper.Instance.DeleteExportFile(extResult.PhysicsPath);
                extResult.PhysicsPath = null;
                extResult.DownLoadFileUrl = null;
                extResult.State = ExportStateType.None;
                ExportHelper.Instance.SetExportResult(shopId, _exportResultCustomerCacheKey, extResult);
            }

        }



        /// <summary>
        /// 获取已同步往来单位/会员关系集合
        /// </summary>
        /// <returns></returns>
        private void GetCustomerCan()
        {
            // ErpCustomerNo and ErpCustomerName become the ErpNo and ErpName filters, and both are
            // added to the query even when empty.
            String ErpNo = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpCustomerNo");
            String ErpName = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpCustomerName");
            int pageCurrent = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = 15;
            int totalCount = 0;
            var database = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal raldalinDal = new RaldalinDal();
            // The config is read from the shop database through RaldalinDal here, not through
            // GetRaldalinConfig.
            RaldalinConfig cfg = raldalinDal.GetRaldalinConfig(database, LoginUser.getLoginShopId.ToString());
            int shopid = LoginUser.getLoginShopId;
            List<RaldalinCustomerRelations> erpobj = new List<RaldalinCustomerRelations>();

            // Sync counts as open when any of add (isSyncCustomer above 0), update or delete is
            // on. With all three off, the page gets an empty list, total 0 and isopen false, and
            // no query runs.
            bool isOpenSync = cfg.isSyncCustomer > 0 || cfg.isSyncDeleteCustomer || cfg.isSyncUpdateCustomer;
            //查询出未开通同步的情况下直接返回
            if (!isOpenSync)
            {
                WebHelper.ResponseWrite(new
                {
                    pageSize = pageSize,
                    total = totalCount,
                    list = erpobj,
                    isopen = isOpenSync
                }.GetJsonByObj(), true);
                return;
            }


            //分页查询
            var param = new QueryPageParam()
            {
                shopId = shopid,
                cfg = cfg,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = new Dictionary<string, string>
                {
                    { "ErpNo", ErpNo },
                    { "ErpName", ErpName }
                }
            };
            var result = CustomerMemberRouter.GetCustomerCan(database, param);
            // A null result leaves the empty list and total 0 in place instead of raising an
            // error.
            if (result != null)
            {
                erpobj = result.data;
                totalCount = result.rowCount;

            }


            WebHelper.ResponseWrite(new
            {
                pageSize = pageSize,
                total = totalCount,
                list = erpobj,
                isopen = isOpenSync
            }.GetJsonByObj(), true);
        }
        /// <summary>
        /// 获取未同步往来单位/会员关系集合
        /// </summary>
        /// <returns></returns>
        private void GetCustomerCanNot()
        {
            // selectType picks one reason code to show. "0" or an empty value means every reason
            // the config allows.
            String ErpNo = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpCustomerNo");
            String ErpName = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpCustomerName");
            String selectType = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("selectType");
            int pageCurrent = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = 15;
            int totalCount = 1;
            var database = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinConfig cfg = GetRaldalinConfig();
            List<RaldalinCustomerRelations> erpobj = new List<RaldalinCustomerRelations>();
            //查询出未开通同步的情况下直接返回
            if (cfg.isSyncCustomer == 0 && cfg.isSyncDeleteCustomer == false && cfg.isSyncUpdateCustomer == false)
            {
                erpobj = null;

                WebHelper.ResponseWrite(new
                {
                    pageSize = pageSize,
                    total = totalCount,
                    list = erpobj
                }.GetJsonByObj(), true);
            }
            // Reason codes 4 and 5 are always allowed. Codes 1, 2 and 3 are added when adding,
            // updating or deleting customers is on; for example, add and delete on give "4,5,1,3".
            var querySelectType = "4,5";
            if (cfg.isSyncCustomer > 0)
            {
                querySelectType += ",1";//自动新增
            }
            if (cfg.isSyncUpdateCustomer)
            {
                querySelectType += ",2";//自动更新
            }
            if (cfg.isSyncDeleteCustomer)
            {
                querySelectType += ",3";//删除
            }
            // A specific code outside the allowed set answers with a null list and no query, for
            // example selectType "2" against "4,5,1,3". An allowed code replaces the whole set, so
            // only that reason is listed.
            if (selectType != "0" && selectType != "" && !querySelectType.Split(',').Contains(selectType))
            {
                erpobj = null;
                WebHelper.ResponseWrite(new
                {
                    pageSize = pageSize,
                    total = totalCount,
                    list = erpobj
                }.GetJsonByObj(), true);
                return;
            }
            if (selectType != "0" && selectType != "")
            {
                querySelectType = selectType;
            }
            int shopid = LoginUser.getLoginShopId;
            //分页查询
            var param = new QueryPageParam()
            {
                shopId = shopid,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = new Dictionary<string, string>
                {
                    { "ErpCustomerNo", ErpNo },
                    { "ErpCustomerName", ErpName },
                    { "ReasonType", querySelectType }
                },
                cfg = cfg
            };
            // Unlike GetCustomerCan, a null result or null data raises an ApiException.
            var result = CustomerMemberRouter.GetCustomerCanNot(database, param);
            if (result == null || result.data == null)
            {
                throw new ApiException("分页获取未同步往来单位/会员列表失败");
            }
            erpobj = result.data;

            // Reason codes become readable messages: 1, 2 and 3 are new, changed and deleted units
            // waiting for sync. 4 marks a duplicate and wraps the text already in message, which
            // holds the conflicting ERP detail. Any other code, such as 5, keeps its message as
            // loaded.
            foreach (var obj in erpobj)
            {
                if (obj.Reason == "1")
                {
                    obj.message = "ERP新增的往来单位,后台系统已查询到,等待同步中!";
                }
                else if (obj.Reason == "2")
                {
                    obj.message = "ERP修改的往来单位,后台系统已查询到,等待同步中!";
                }
                else if (obj.Reason == "3")
                {
                    obj.message = "ERP删除的往来单位,后台系统已查询到,等待同步中!";
                }
                else if (obj.Reason == "4")
                {
                    obj.message = "ERP重复的往来单位,该条信息在ERP中的【" + obj.message + "】,同步系统将自动排除,请在ERP中修改重复的信息!";
                }
            }

            // total comes from rowCount of the query, and isopen repeats the three-flag test.
            WebHelper.ResponseWrite(new
            {
                pageSize = pageSize,
                total = result.rowCount,
                list = erpobj,
                isopen = cfg.isSyncCustomer > 0 || cfg.isSyncDeleteCustomer || cfg.isSyncUpdateCustomer
            }.GetJsonByObj(), true);
        }
        private void resetCustomercannot()
        {
            // Removes the failure record for one ERP unit through DeleteBtypeFail. The shop comes
            // from the config's shopID. The variable price carries the answer: 1 when the call
            // returns true, 0 otherwise.
            String btypeid = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpBtypeId");
            RaldalinConfig cfg = GetRaldalinConfig();
            var database = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinDal _user = new RaldalinDal();
            int price = 0;

            if (_user.DeleteBtypeFail(database, btypeid, cfg.shopID))
            {
                price = 1;
            }
            WebHelper.ResponseWrite(new
            {
                flag = price
            }.GetJsonByObj(), true);
        }

        /// <summary>
        /// 往来单位从1开始触发
        /// </summary>
        public void synccustomer()
        {
            // Runs the enabled customer jobs one after another on this request: add when
            // isSyncCustomer is above 0, then update, then delete. Each runs through TimeCallBack
            // with the same config. flag 1 is written whether or not any job ran.
            RaldalinConfig qtcconfig = GetRaldalinConfig();
            //触发同步
            if (qtcconfig.isSyncCustomer > 0)   //同步往来单位被开启
            {
                SyncCustomer syncCustomer = new SyncCustomer(qtcconfig);
                syncCustomer.TimeCallBack(qtcconfig);
            }
            if (qtcconfig.isSyncUpdateCustomer)    //同步往来单位更新被开启
            {
                SyncCustomerUpdate syncCustomer = new SyncCustomerUpdate(qtcconfig);
                syncCustomer.TimeCallBack(qtcconfig);
            }
            if (qtcconfig.isSyncDeleteCustomer)    //同步往来单位删除被开启
            {
                SyncCustomerDelete syncCustomer = new SyncCustomerDelete(qtcconfig);
                syncCustomer.TimeCallBack(qtcconfig);
            }
            WebHelper.ResponseWrite(new
            {
                flag = 1
            }.GetJsonByObj(), true);

        }

        public void resetCustomer()
        {
            // Calls the shop-wide DeleteBtypeFail overload, which takes no ERP unit ID, and always
            // answers flag 1 without looking at its result.
            RaldalinConfig cfg = GetRaldalinConfig();
            var database = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinDal _user = new RaldalinDal();
            _user.DeleteBtypeFail(database, cfg.shopID);
            WebHelper.ResponseWrite(new
            {
                flag = 1
            }.GetJsonByObj(), true);

        }

        public void TriggerCustomerUpdate()
        {
            // Passes the config's shop to RaldalinDal.TriggerCustomerUpdate and always answers
            // flag 1.
            RaldalinConfig cfg = GetRaldalinConfig();
            var database = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinDal _user = new RaldalinDal();
            _user.TriggerCustomerUpdate(database, cfg.shopID);
            WebHelper.ResponseWrite(new
            {
                flag = 1
            }.GetJsonByObj(), true);

        }

        public void ExportUser()
        {
            // Starts an export in the background and answers at once with the record it read.
            // GetExportResult then returns that record until the task stores Exported or Error.
            int shopId = LoginUser.getLoginShopId;

            String pageType = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("pageType");
            // multiDbId is nullable. When it has a value, the export reads from the database
            // GetMultiDb returns for it; otherwise it reads from the shop's default database.
            int? multiDbId = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("multiDbId").ToInt32();
            // pageType picks the record key: "CustomerCanNot" uses the unsynced key, and any other
            // value uses the relation key.
            String cacheKey = _getCacheKeyByPageType(pageType);
            // A record already in Exporting is returned as is, so a repeated request does not
            // start a second task.
            ExportResult result = ExportHelper.Instance.GetExportResult<ExportResult>(shopId, cacheKey);
            //如果已经是导出状态，则直接返回文件
            if (result.State == ExportStateType.Exporting)
            {
                WebHelper.ResponseWrite(result.GetJsonByObj(), true);
                return;
            }
            // The record is marked Exporting and saved before the task starts, so a poll arriving
            // early already sees that state. This same object, with State Exporting, is what the
            // response returns.
            result.State = ExportStateType.Exporting;
            ExportHelper.Instance.SetExportResult(shopId, cacheKey, result);

            //参数
            String ErpNo = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpNo");
            // All request values and file locations are read here, on the request thread, and
            // captured by the task. The task can run after the request ends, when
            // HttpContext.Current is no longer available.
            String ErpName = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpName");
            String selectType = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("selectType");
            String parID = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("parID");
            String exportFileName = ExportHelper.Instance.GetExportFileName();
            String physicsPath = ExportHelper.Instance.GetFilePhysicsPath(HttpContext.Current, exportFileName);
            String downLoadFileUrl = ExportHelper.Instance.GetFileRelativeUrl(HttpContext.Current, exportFileName);
            //操作
            Task.Factory.StartNew(() =>
            {
                // The task writes a fresh ExportResult for each outcome. On success it stores the
                // path, the URL and Exported. On any exception it stores Error with the exception
                // message and logs it. The sheet builder is chosen by pageType.
                ILog logHelper = new LogHelper();
                try
                {
                    ExcelData ed = null;
                    switch (pageType)
                    {
                        case "SetCustomer":
                            List<RaldalinCustomerRelations> list = _getExportUser(shopId, ErpNo, ErpName, selectType, parID, multiDbId);
                            ed = _buildExcel(list, physicsPath);
                            break;
                        case "CustomerCanNot":
                            List<RaldalinCustomerRelations> list1 = _getExportCanNotUser(shopId, ErpNo, ErpName, selectType, multiDbId);
                            ed = _buildCanNotExcel(list1, physicsPath);
                            break;
                    }
                    //导出 Excel
                    ExcelDataResult edr = ExcelHelper.Instance.ExportData(ed);
                    // A failed ExportData is thrown so that it takes the same error path as any
                    // other exception.
                    if (!edr.isSuccess)
                    {
                        throw new Exception(edr.msg);
                    }
                    ExportResult obj = new ExportResult();
                    obj.PhysicsPath = physicsPath;
                    obj.DownLoadFileUrl = downLoadFileUrl;
                    obj.State = ExportStateType.Exported;
                    ExportHelper.Instance.SetExportResult(shopId, cacheKey, obj);
                }
                catch (Exception ex)
                {
                    ExportResult obj = new ExportResult();
                    obj.State = ExportStateType.Error;
                    obj.ErrorMsg = ex.Message;
                    ExportHelper.Instance.SetExportResult(shopId, cacheKey, obj);
                    logHelper.WriteTraceLog(ex);
                }

            });

            //返回
            WebHelper.ResponseWrite(result.GetJsonByObj(), true);
        }

        /// <summary>
        /// Returns the stored record for the pageType's key. This is how the page learns whether
        /// the background export has finished or failed.
        /// </summary>
        public void GetExportResult()
        {
            String pageType = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("pageType");
            String cacheKey = _getCacheKeyByPageType(pageType);
            WebHelper.ResponseWrite(ExportHelper.Instance.GetExportResult<ExportResult>(LoginUser.getLoginShopId, cacheKey).GetJsonByObj(), true);
        }

        /// <summary>
        /// Only a record with a non-blank path is touched. Its file is deleted, its path and URL
        /// are cleared, and its state is reset to None.
        /// </summary>
        public void DeleteExportFile()
        {
            String pageType = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("pageType");
            String cacheKey = _getCacheKeyByPageType(pageType);
            int shopId = LoginUser.getLoginShopId;
            ExportResult result = ExportHelper.Instance.GetExportResult<ExportResult>(shopId, cacheKey);
            if (result != null && !String.IsNullOrWhiteSpace(result.PhysicsPath))
            {
                ExportHelper.Instance.DeleteExportFile(result.PhysicsPath);
                result.PhysicsPath = null;
                result.DownLoadFileUrl = null;
                result.State = ExportStateType.None;
                ExportHelper.Instance.SetExportResult(shopId, cacheKey, result);
            }

        }

        /// <summary>
        /// Collects every relation matching the filters by paging through
        /// GetRaldalinCustomerRelationList 1000 rows at a time. It is called from the export task,
        /// so the shop ID, filters and database choice all arrive as arguments.
        /// </summary>
        private List<RaldalinCustomerRelations> _getExportUser(int shopId, String erpNo, String erpName, String relationsType, String parID, int? multiDbId)
        {
            var database = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            if (multiDbId.HasValue)
            {
                database.MultiDb = database.GetMultiDb(multiDbId.Value);
            }
            // When delete sync is off, GetErpDeleteRaldalinCustomerRelations runs on the sync
            // config before any page is read, much like the cleanup step in GetErpBtype.
            // GetRaldalinConfig receives shopId explicitly.
            IConfig _config = SyncFactory.GetConfig(shopId.ToString());
            RaldalinConfig cfg = GetRaldalinConfig(shopId);
            if (cfg.isSyncDeleteCustomer == false)
            {
                _config.GetErpDeleteRaldalinCustomerRelations(database, shopId);
            }
            List<RaldalinCustomerRelations> retItemList = new List<RaldalinCustomerRelations>();
            var pageSize = 1000;


            //分页查询
            Dictionary<String, String> dicWhere = new Dictionary<string, string>();
            if (!String.IsNullOrWhiteSpace(erpNo))
            {
                dicWhere.Add("ErpNo", erpNo);
            }
            if (!String.IsNullOrWhiteSpace(erpName))
            {
                dicWhere.Add("ErpName", erpName);
            }
            if (!String.IsNullOrWhiteSpace(relationsType))
            {
                dicWhere.Add("RelationsType", relationsType);
            }
            if (!String.IsNullOrWhiteSpace(parID))
            {
                dicWhere.Add("ParID", parID);
            }
            var param = new QueryPageParam()
            {
                shopId = shopId,
                cfg = cfg,
                pageIndex = 1,
                pageSize = pageSize,
                dicWhere = dicWhere
            };
            // The loop stops once pageIndex-1 full pages cover totalCount. For 2500 rows it reads
            // pages 1, 2 and 3, and stops when 2500 > 3000 fails; with 0 rows it reads page 1
            // once. totalCount is refreshed from every page.
            int totalCount;
            do
            {
                var result = CustomerMemberRouter.GetRaldalinCustomerRelationList(database, param);
                if (result == null)
                {
                    throw new ApiException("分页获取往来单位/会员关系信息失败");
                }
                List<RaldalinCustomerRelations> oneList = result.data;
                totalCount = result.rowCount;
                if (null != oneList && oneList.Any())
                    retItemList.AddRange(oneList);
                param.pageIndex++;
            } while (totalCount > ((param.pageIndex - 1) * pageSize));

            return retItemList;
        }

        /// <summary>
        /// Mirrors GetCustomerCanNot for the export: the same allowed-reason set and the same
        /// messages. It pages 2000 rows at a time and returns an empty list in the cases where the
        /// on-screen handler answers with a null list.
        /// </summary>
        private List<RaldalinCustomerRelations> _getExportCanNotUser(int shopId, String erpNo, String erpName, String reasonType, int? multiDbId)
        {
            var database = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            if (multiDbId.HasValue)
            {
                database.MultiDb = database.GetMultiDb(multiDbId.Value);
            }
            RaldalinConfig cfg = GetRaldalinConfig(shopId);
            List<RaldalinCustomerRelations> retItemList = new List<RaldalinCustomerRelations>();
            var pageSize = 2000;

            //查询出未开通同步的情况下直接返回
            if (cfg.isSyncCustomer == 0 && cfg.isSyncDeleteCustomer == false && cfg.isSyncUpdateCustomer == false)
            {
                return retItemList;
            }
            // The set starts at "4,5" and gains 1, 2 or 3 for each enabled flag. A reasonType
            // outside the set returns nothing, and a valid one narrows the query to that code
            // alone.
            var querySelectType = "4,5";

            if (cfg.isSyncCustomer > 0)
            {
                querySelectType += ",1";//自动新增
            }
            if (cfg.isSyncUpdateCustomer)
            {
                querySelectType += ",2";//自动更新
            }
            if (cfg.isSyncDeleteCustomer)
            {
                querySelectType += ",3";//删除
            }
            if (reasonType != "0" && reasonType != "" && !querySelectType.Split(',').Contains(reasonType))
            {
                return retItemList;
            }
            if (reasonType != "0" && reasonType != "")
            {
                querySelectType = reasonType;
            }

            //分页查询
            var param = new QueryPageParam()
            {
                shopId = shopId,
                pageIndex = 1,
                pageSize = pageSize,
                dicWhere = new Dictionary<string, string>
                {
                    { "ErpCustomerNo", erpNo },
                    { "ErpCustomerName", erpName },
                    { "ReasonType", querySelectType }
                },
                cfg = cfg
            };
            int totalCount;
            // Same stop rule as _getExportUser with 2000 rows per page. For example, 4100 rows
            // need pages 1 to 3, since 4100 > 6000 fails after the third page.
            do
            {
                var result = CustomerMemberRouter.GetCustomerCanNot(database, param);
                if (result == null || result.data == null)
                {
                    throw new ApiException("分页获取未同步往来单位/会员列表失败");
                }
                List<RaldalinCustomerRelations> oneList = result.data;
                totalCount = result.rowCount;
                if (null != oneList && oneList.Any())
                    retItemList.AddRange(oneList);
                param.pageIndex++;

            } while (totalCount > ((param.pageIndex - 1) * pageSize));

            // Messages are filled in after all pages are gathered, using the same code mapping as
            // the on-screen list.
            foreach (var obj in retItemList)
            {
                if (obj.Reason == "1")
                {
                    obj.message = "ERP新增的往来单位,后台系统已查询到,等待同步中!";
                }
                else if (obj.Reason == "2")
                {
                    obj.message = "ERP修改的往来单位,后台系统已查询到,等待同步中!";
                }
                else if (obj.Reason == "3")
                {
                    obj.message = "ERP删除的往来单位,后台系统已查询到,等待同步中!";
                }
                else if (obj.Reason == "4")
                {
                    obj.message = "ERP重复的往来单位,该条信息在ERP中的【" + obj.message + "】,同步系统将自动排除,请在ERP中修改重复的信息!";
                }
            }

            return retItemList;
        }

        /// <summary>
        /// Builds the relation export sheet: ERP number and name beside the linked mall store
        /// number and name, one row per relation. A null or empty list returns an ExcelData with
        /// nothing set.
        /// </summary>
        private ExcelData _buildExcel(List<RaldalinCustomerRelations> list, String filePath)
        {
            ExcelData ex = new ExcelData();
            if (list == null || !list.Any())
                return ex;
            ex.filePath = filePath;
            ex.sheetName = @"往来单位信息";
            //设置Excel标题
            ex.RowHead = new List<String>()
            {
                "ERP往来单位编号","ERP往来单位名称","对应商城商家编号","对应商城商家名称"
            };
            //设置Excel信息
            ex.RowData = list.Select(i => new List<String>()
            {
                i.ErpBtypeNo,
                i.ErpBtypeName,
                i.EcShopStoreNo,
                i.EcShopStoreName,
            }).ToList();
            return ex;
        }

        /// <summary>
        /// Builds the unsynced export sheet: ERP number, ERP name and the reason message filled in
        /// by _getExportCanNotUser. A null or empty list returns a blank ExcelData.
        /// </summary>
        private ExcelData _buildCanNotExcel(List<RaldalinCustomerRelations> list, String filePath)
        {
            ExcelData ex = new ExcelData();
            if (list == null || !list.Any())
                return ex;
            ex.filePath = filePath;
            ex.sheetName = @"未同步往来单位";
            //设置Excel标题
            ex.RowHead = new List<String>()
            {
                "ERP往来单位编号","ERP往来单位名称","未同步原因"
            };
            //设置Excel信息
            ex.RowData = list.Select(i => new List<String>()
            {
                i.ErpBtypeNo,
                i.ErpBtypeName,
                i.message,
            }).ToList();
            return ex;
        }


        /// <summary>
        /// Maps pageType to one of two export keys. Only the exact, case-sensitive string
        /// "CustomerCanNot" selects the unsynced key, so any other spelling or an empty value falls
        /// to the relation key.
        /// </summary>
        private String _getCacheKeyByPageType(String pageType)
        {
            switch (pageType)
            {
                case "CustomerCanNot":
                    return _exportCanNotUserCacheKey;
                case "SetCustomer":
                default:
                    return _exportUserCacheKey;
            }
        }
        #endregion 往来单位/会员


        #region 价格轨迹相关
        /// <summary>
        /// 获取价格轨迹集合
        /// </summary>
        /// <returns></returns>
        private void getPriecTrace()
        {
            //获取参数
            String keyword = WebHelper.GetRequestParam("keyword");
            // The three filters go to RaldalinPriceTraceDal.GetList as strings. The page comes
            // from the "page" parameter, not "pageCurrent", with 0 when it does not parse.
            String productKey = WebHelper.GetRequestParam("productKey");
            int selectType = WebHelper.GetRequestParam("selectType").ToInt32IfNullOrEmpty(0);   //商品选择类型，0为全部，1为智能，2为品牌，3为分类

            var dic = new Dictionary<string, string>()
            {
                ["keyword"] = keyword,
                ["productKey"] = productKey,
                ["selectType"] = selectType.ToString()
            };

            //获取数据库对象
            var database = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());

            //获取页码和页面大小
            int pageCurrent = WebHelper.GetRequestParam("page").ToInt(0);
            int pageSize = 15;

            //获取店铺ID
            int shopid = LoginUser.getLoginShopId;

            //查询价格轨迹集合
            QueryListResult<RaldalinPriceTrace> priceData = new RaldalinPriceTraceDal().GetList(database, dic, shopid, pageSize, pageCurrent);
            // pagesize on the result is overwritten with the fixed size, so the response always
            // reports 15.
            priceData.pagesize = pageSize;

            #region Dal
            RaldalinDal raldalinDal = new RaldalinDal();
            // isOpenSync reads extCfg from the base config through ?., so a null extCfg gives
            // false rather than an exception. IsOpenMatchMutiGoods comes from the config loaded
            // from the shop database.
            RaldalinConfig cfg = raldalinDal.GetRaldalinConfig(database, LoginUser.getLoginShopId.ToString());
            #endregion
            //返回结果
            WebHelper.ResponseWrite(new
            {
                pageSize = priceData.pagesize,
                rowCount = priceData.count,
                list = priceData.list,
                isOpenSync = GetRaldalinConfig().extCfg?.isSyncPriceTrace > 0,
                IsOpenMatchMutiGoods = cfg.IsOpenMatchMutiGoods
            }.GetJsonByObj(), true);
        }
        #region 根据商城价格同步类型进行转换价格
        /// <summary>
        /// Reads the price sync type from the ExtInfo entry whose KeyWord is the name of
        /// EnumIdentification.商城价格同步价格类型. A missing entry gives PriceTrackSyncTypeEnum.不同步, and
        /// KeyValue is converted with ToEnum using that same fallback. For the discount type, each
        /// non-negative price is multiplied by its DisCount; for example, 100 at 0.85 becomes 85.
        /// Negative prices are left untouched.
        /// </summary>
        private void getShowPriecTraceByCfg(IDataBase db, int shopID, List<RaldalinPriceTrace> list)
        {
            RaldalinDal bll = new RaldalinDal();
            var cfg = bll.GetRaldalinConfig(db, shopID.ToString())?.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.商城价格同步价格类型.ToString());
            var _curPriceType = cfg == null ? PriceTrackSyncTypeEnum.不同步 : cfg.KeyValue.ToEnum(PriceTrackSyncTypeEnum.不同步);

            foreach (var obj in list)
            {
                if (obj.Price < 0)
                {
                    continue;
                }
                if (_curPriceType == PriceTrackSyncTypeEnum.ERP折扣后价格同步商城)
                {
                    obj.Price = obj.Price * obj.DisCount;
                }
            }
        }
        #endregion
        /// <summary>
        /// 获取未同步价格轨迹集合
        /// </summary>
        /// <returns></returns>
        private void getUnPriceTrace()
        {

            //获取参数
            var database = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // The config comes from the shop database, and extCfg is read without a null check
            // here.
            int shopid = LoginUser.getLoginShopId;
            #region 参数
            RaldalinDal bll = new RaldalinDal();
            RaldalinConfig cfg = bll.GetRaldalinConfig(database, shopid.ToString());
            #endregion 参数
            QueryListResult<RaldalinPriceTrace> erpobj = new QueryListResult<RaldalinPriceTrace>();
            //查询出未开通价格轨迹的情况下直接返回
            if (cfg.extCfg.isSyncPriceTrace == 0)
            {
                // With isSyncPriceTrace at 0, the empty QueryListResult is written directly. This
                // early answer therefore carries the result's own property names rather than
                // pageSize, rowCount and list.
                WebHelper.ResponseWrite(erpobj.GetJsonByObj(), true);
                return;
            }

            String PostKeyword = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("keyword");
            var dic = new Dictionary<string, string>();
            dic["keyword"] = PostKeyword;
            //获取页码和页面大小
            int pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = 15;


            // A setting of 2 reads the pending list through the GetPrice3 helper; any other
            // non-zero value uses GetPrice. Both receive the keyword, the config, the page and the
            // size of 15.
            if (cfg.extCfg.isSyncPriceTrace == 2)
            {
                erpobj = SyncFactory.GetPrice3(shopid.ToString()).GetPriceTrack(database, PostKeyword, cfg, pageCurrent, pageSize);
            }
            else { erpobj = SyncFactory.GetPrice(shopid.ToString()).GetPriceTrack(database, PostKeyword, cfg, pageCurrent, pageSize); }

            //根据配置的价格同步类型切换显示价格
            getShowUnPriceTraceByCfg(cfg, erpobj.list);


            WebHelper.ResponseWrite(new
            {
                pageSize = erpobj.pagesize,
                rowCount = erpobj.count,
                list = erpobj.list,
                isOpenSync = cfg.extCfg?.isSyncPriceTrace > 0
            }.GetJsonByObj(), true);
        }
        /// <summary>
        /// ERP轨迹对价格进行处理
        /// </summary>
        /// <param name="list"></param>
        private void getShowUnPriceTraceByCfg(RaldalinConfig cfg, List<RaldalinPriceTrace> list)
        {
            // The same ExtInfo lookup decides which ERP price is shown. The taxed type replaces
            // Price with TaxedPrice, the discount type replaces it with DisPrice, and any other
            // type leaves Price as loaded. Unlike getShowPriecTraceByCfg, this copies a ready-made
            // field instead of multiplying, and it does not skip negative prices.
            var cfgExt = cfg?.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.商城价格同步价格类型.ToString());
            var _curPriceType = cfgExt == null ? PriceTrackSyncTypeEnum.不同步 : cfgExt.KeyValue.ToEnum(PriceTrackSyncTypeEnum.不同步);

            foreach (var obj in list)
            {
                if (_curPriceType == PriceTrackSyncTypeEnum.ERP使用含税价格同步商城)
                {
                    obj.Price = obj.TaxedPrice;
                }
                else if (_curPriceType == PriceTrackSyncTypeEnum.ERP折扣后价格同步商城)
                {
                    obj.Price = obj.DisPrice;
                }
            }

        }

        /// <summary>
        /// 同步价格轨迹
        /// </summary>
        /// <returns></returns>
        private void synPriceTrace()
        {
            //获取数据库对象
            var database = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // The config comes from the shop database. flag 1 is written both when the jobs ran
            // and when price trace is switched off.
            int shopid = LoginUser.getLoginShopId;
            #region 参数
            RaldalinDal bll = new RaldalinDal();
            RaldalinConfig cfg = bll.GetRaldalinConfig(database, shopid.ToString());
            #endregion 参数
            var erpobj = new { flag = 1 };
            //查询出未开通价格轨迹的情况下直接返回
            if (cfg.extCfg.isSyncPriceTrace == 0)
            {
                WebHelper.ResponseWrite(erpobj.GetJsonByObj(), true);
                return;
            }

            // SyncPriceTrack runs first and SyncDeletePriceTrack second, both synchronously on
            // this request with the same config.
            SyncPriceTrack _obj = new SyncPriceTrack(cfg);
            _obj.TimeCallBack(cfg);
            SyncDeletePriceTrack synDelTrack = new SyncDeletePriceTrack(cfg);
            synDelTrack.TimeCallBack(cfg);
            WebHelper.ResponseWrite(erpobj.GetJsonByObj(), true);
        }
        #endregion

        #region erp供应商
        public void GetErpSupplier()
        {
            // Suppliers are read through the sync config's GetRaldalinSupplierRelations, which
            // returns the page and sets totalCount through its out parameter. isopen reflects only
            // the add-supplier flag, not the update or delete flags.
            String ErpNo = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpNo");//往来单位编号
            String ErpName = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpName");//往来单位名称
            String RelationType = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("RelationsType");//往来单位类型
            int pageCurrent = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("pageCurrent").ToInt(0);//分页
            int pageSize = 15;//分页大小
            int totalCount;
            var database = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            IConfig _config = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            RaldalinConfig cfg = GetRaldalinConfig();

            int shopid = LoginUser.getLoginShopId;
            //获取未匹配往来单位
            List<RaldalinSupplierRelations> erpobj = _config.GetRaldalinSupplierRelations(database, ErpNo, ErpName, RelationType, shopid, pageCurrent, pageSize, out totalCount);
            WebHelper.ResponseWrite(new { pageSize = pageSize, total = totalCount, list = erpobj, isopen = cfg.isSyncSupplier }.GetJsonByObj(), true);
        }
        #endregion
        #region 商城供应商
        /// <summary>
        /// 关闭往来单位/供应商关系
        /// </summary>
        /// <returns></returns>
        public void CloseSupplierRelations()
        {
            //erp商家编码
            String ID = WebHelper.GetRequestParam("ID");
            // ID is passed unparsed to ClearSupplierRelations for the login shop, and its return
            // value is echoed as flag.
            var database = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal _dal = new RaldalinDal();
            var flag = _dal.ClearSupplierRelations(database, ID, LoginUser.getLoginShopId);
            WebHelper.ResponseWrite(new
            {
                flag = flag,
            }.GetJsonByObj(), true);
        }
        /// <summary>
        /// 获取EC供应商列表
        /// </summary>
        public void GetEcShopSupplier()
        {
            #region 执行代码
            // pageCurrent is passed as the raw string and the size is fixed at 10. When the
            // response has no result, total becomes the string "0" and list becomes null.
            String EcSupplierNo = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("EcSupplierNo");
            String EcSupplierName = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("EcSupplierName");
            String pageCurrent = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("pageCurrent");
            //商城设置的分页大小
            int pageSize = 10;
            var result = GetEcshopSupplierList(EcSupplierNo, EcSupplierName,
                pageCurrent, pageSize);  //gc分页是从1开始的
            //输出数据
            WebHelper.ResponseWrite(new
            {
                pageSize = pageSize,
                total = result.result == null ? "0" : result.result.total,
                list = result.result == null ? null : result.result.suppliersList
            }.GetJsonByObj(), true);
            #endregion
        }

        /// <summary>
        /// 获取Ec供应商列表
        /// </summary>
        /// <param name="EcSupplierNo">供应商编号</param>
        /// <param name="EcSupplierName">供应商名称</param>
        /// <param name="pageCurrent">当前页</param>
        /// <param name="pageSize">分页大小</param>
        /// <returns></returns>
        private RALDALIN.Client.Model.APIResult.CoreAPIResult<RALDALIN.Client.Model.APIResult.SuppliersResult> GetEcshopSupplierList(String EcSupplierNo, String EcSupplierName, String pageCurrent, int pageSize)
        {
            // Unlike GetEcShopStoreList there is no catch here, so an exception from the API call
            // reaches the calling handler. The filters are sent as suppliersNo and suppliersName.
            SDK.RaldalinServiceAPI Api = new SDK.RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.AccessToken, LoginUser.getLoginShopId);
            Dictionary<String, String> dic = new Dictionary<string, string>();
            dic["suppliersNo"] = EcSupplierNo;
            dic["suppliersName"] = EcSupplierName;
            dic["page"] = pageCurrent;
            dic["pageSize"] = pageSize.ToString();
            return Api.GetSuppliersList(dic);
        }
        /// <summary>
        /// 设置往来单位/会员关系 , 此方法适用于普通版和旗舰版
        /// </summary>
        /// <returns></returns>
        public void SetSupplierRelations()
        {
            // When LoginUser.IsQP() is true, the posted ErpBtypeID is stored in ERPType and
            // ErpBtypeID stays unset; otherwise the value goes to ErpBtypeID. The mall supplier ID
            // stays a string, unlike the store ID in SetCustomerRelations.
            RaldalinSupplierRelations PostObj = new RaldalinSupplierRelations();
            //检验当前是否为旗舰版，如果是，则需要将对应的往来单位ID给ERPType
            if (LoginUser.IsQP())
            {
                PostObj.ERPType = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpBtypeID");
            }
            else
            {
                PostObj.ErpBtypeID = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpBtypeID");
            }

            PostObj.ErpBtypeNo = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpBtypeNo");
            PostObj.ErpBtypeName = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpBtypeName");
            PostObj.EcShopSupplierID = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("EcShopSupplierID");
            PostObj.EcShopSupplierName = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("EcShopSupplierName");
            PostObj.EcShopSupplierNo = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("EcShopSupplierNo");

            PostObj.shopID = LoginUser.getLoginShopId;

            String Post_Type = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("Type");
            var database = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal _dal = new RaldalinDal();
            var flag = _dal.SetSupplierRelations(database, PostObj, Post_Type);
            WebHelper.ResponseWrite(new
            {
                flag = flag,
            }.GetJsonByObj(), true);
            return;
        }

        /// <summary>
        /// 获取Ec店铺ID
        /// </summary>
        public void CheckEcShopSupplier()
        {
            //EC店铺ID
            String EcShopSupplierID = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("EcShopSupplierID");
            //判断是否是已经选择了的,
            string flag = CheckEcShopSupplierID(EcShopSupplierID);
            // state is whatever string CheckEcShopSupplier returns. GetEcShopSupplierAuto reads
            // "0" as "not yet linked".
            var ojb = new { state = flag };
            WebHelper.ResponseWrite(ojb.GetJsonByObj(), true);
        }
        /// <summary>
        /// 检查EC供货商是否已经存在
        /// </summary>
        /// <param name="EcShopSupplierID">ECShopID</param>
        /// <returns></returns>
        private String CheckEcShopSupplierID(String EcShopSupplierID)
        {
            // Looks up the mall supplier ID for the login shop through
            // RaldalinDal.CheckEcShopSupplier and returns its string answer unchanged.
            int shopid = LoginUser.getLoginShopId;
            var database = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            return new RaldalinDal().CheckEcShopSupplier(database, EcShopSupplierID, shopid);
        }
        /// <summary>
        /// 自动匹配往来单位
        /// </summary>
        /// <returns></returns>
        public void GetEcShopSupplierAuto()
        {
            // The lists are split on commas, and position i of each describes the same ERP unit.
            // The loop runs over the numbers, so the ID and name lists must be at least as long.
            String jsonStr = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpBtypeIDs");//ERP往来单位ID拼接
            String btypeNos = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpBtypeNos");//ERP往来单位编号拼接
            String btypeNames = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpBtypeNames");//ERP往来单位名称拼接
            string pageCurrent = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("pageCurrent");//页码
            int pageSize = 15;
            //首先分割出ERP往来单位ID、编号、名称
            String[] jsonStrAry = jsonStr.Split(',');
            String[] ErpBtypeNosAry = btypeNos.Split(',');
            String[] ErpBtypeNamesAry = btypeNames.Split(',');

            //定义一个数据保存查询后的数据
            List<RaldalinSupplierRelations> ResultObjModelAry = new List<RaldalinSupplierRelations>();
            //请求api，把ERP往来单位编号当做查询条件，精准查询
            for (int i = 0; i < ErpBtypeNosAry.Count(); i++)
            {
                RaldalinSupplierRelations Obj = new RaldalinSupplierRelations();
                var ApiJson = GetEcshopSupplierList(ErpBtypeNosAry[i], "", pageCurrent, pageSize);

                //保存ERP往来单位信息
                Obj.ErpBtypeID = jsonStrAry[i];
                Obj.ErpBtypeNo = ErpBtypeNosAry[i];
                Obj.ErpBtypeName = ErpBtypeNamesAry[i];

                //看看这条记录能不能匹配上，不能匹配上也要提交，以便NULL点清除
                if (ApiJson != null && ApiJson.result.suppliersList != null && ApiJson.result.suppliersList.Count() != 0)
                {
                    // Among the returned suppliers, the one whose suppliersNo equals the ERP
                    // number exactly is taken, rather than simply the first row. It is filled in
                    // only when CheckEcShopSupplierID answers "0". Units without a match are still
                    // returned with empty mall fields.
                    var suppliers = ApiJson.result.suppliersList.FirstOrDefault(j => j.suppliersNo.Equals(ErpBtypeNosAry[i]));
                    if (suppliers != null)
                    {
                        if (CheckEcShopSupplierID(suppliers.suppliersID) == "0")
                        {
                            //保存商城往来单位信息
                            Obj.EcShopSupplierID = suppliers.suppliersID;
                            Obj.EcShopSupplierNo = suppliers.suppliersNo;
                            Obj.EcShopSupplierName = suppliers.suppliersName;
                        }
                    }
                }
                ResultObjModelAry.Add(Obj);
            }
            WebHelper.ResponseWrite((new { pageSize = pageSize, rowCount = ResultObjModelAry.Count, data = ResultObjModelAry }).GetJsonByObj(), true);
        }

        /// <summary>
        /// 获取已匹配往来单位/会员关系集合
        /// </summary>
        /// <returns></returns>
        public void GetSupplierCan()
        {
            // The matched list is queried only when at least one supplier sync flag is on.
            // Otherwise list is null and total keeps its initial value of 1.
            String ErpNo = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpSupplierNo");
            String ErpName = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpSupplierName");
            int pageCurrent = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = 15;
            int totalCount = 1;
            var database = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal _user = new RaldalinDal();
            RaldalinConfig cfg = _user.GetRaldalinConfig(database, LoginUser.getLoginShopId.ToString());
            IConfig _config = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            int shopid = LoginUser.getLoginShopId;
            List<RaldalinSupplierRelations> erpobj = new List<RaldalinSupplierRelations>();
            if (cfg.isSyncSupplier || cfg.isSyncDeleteSupplier || cfg.isSyncUpdateSupplier)
            {
                erpobj = _config.GetSupplierCan(database, ErpNo, ErpName, shopid, pageCurrent, pageSize, out totalCount);
            }
            else
            {
                erpobj = null;
            }
            WebHelper.ResponseWrite(new { pageSize = pageSize, total = totalCount, list = erpobj, isopen = cfg.isSyncSupplier || cfg.isSyncDeleteSupplier || cfg.isSyncUpdateSupplier }.GetJsonByObj(), true);
        }
        /// <summary>
        /// 获取未同步往来单位/会员关系集合
        /// </summary>
        /// <returns></returns>
        public void GetSupplierCanNot()
        {
            // ReasonType is checked against the same kind of reason set as in GetCustomerCanNot,
            // built from the supplier flags: 4 and 5 always, plus 1, 2 and 3 for add, update and
            // delete.
            String ErpNo = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpSupplierNo");
            String ErpName = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpSupplierName");
            String ReasonType = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ReasonType");
            int pageCurrent = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = 15;
            int totalCount = 1;
            var database = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinConfig cfg = GetRaldalinConfig();
            IConfig _config = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            int shopid = LoginUser.getLoginShopId;
            List<RaldalinSupplierRelations> erpobj = new List<RaldalinSupplierRelations>();
            //查询出未开通同步的情况下直接返回
            if (cfg.isSyncSupplier == false && cfg.isSyncDeleteSupplier == false && cfg.isSyncUpdateSupplier == false)
            {
                erpobj = null;
                WebHelper.ResponseWrite(new
                {
                    pageSize = pageSize,
                    total = totalCount,
                    list = erpobj
                }.GetJsonByObj(), true);
            }
            // With add and update on, the set is "4,5,1,2", so a ReasonType of "3" answers with a
            // null list, while "0" or an empty value queries all four codes.
            var querySelectType = "4,5";
            if (cfg.isSyncSupplier == true)
            {
                querySelectType += ",1";//自动新增
            }
            if (cfg.isSyncUpdateSupplier == true)
            {
                querySelectType += ",2";//自动更新
            }
            if (cfg.isSyncDeleteSupplier == true)
            {
                querySelectType += ",3";//删除
            }
            if (ReasonType != "0" && ReasonType != "" && !querySelectType.Split(',').Contains(ReasonType))
            {
                erpobj = null;
                WebHelper.ResponseWrite(new
                {
                    pageSize = pageSize,
                    total = totalCount,
                    list = erpobj
                }.GetJsonByObj(), true);
                return;
            }
            if (ReasonType != "0" && ReasonType != "")
            {
                querySelectType = ReasonType;
            }
            erpobj = _config.GetSupplierCanNot(database, ErpNo, ErpName, querySelectType, shopid, pageCurrent, pageSize, out totalCount);


            // Messages follow the same code mapping as the customer list, worded for suppliers.
            // Code 4 wraps the detail already stored in message.
            foreach (var obj in erpobj)
            {
                if (obj.Reason == "1")
                {
                    obj.message = "ERP新增的供应商,后台系统已查询到,等待同步中!";
                }
                else if (obj.Reason == "2")
                {
                    obj.message = "ERP修改的供应商,后台系统已查询到,等待同步中!";
                }
                else if (obj.Reason == "3")
                {
                    obj.message = "ERP删除的供应商,后台系统已查询到,等待同步中!";
                }
                else if (obj.Reason == "4")
                {
                    obj.message = "ERP重复的供应商,该条信息在ERP中的【" + obj.message + "】,同步系统将自动排除,请在ERP中修改重复的信息!";
                }
            }
            WebHelper.ResponseWrite(new { pageSize = pageSize, total = totalCount, list = erpobj, isopen = cfg.isSyncSupplier || cfg.isSyncDeleteSupplier || cfg.isSyncUpdateSupplier }.GetJsonByObj(), true);
        }
        /// <summary>
        /// 往来单位同步往来单位/会员关系集合
        /// </summary>
        /// <returns></returns>
        public void syncSupplier()
        {
            RaldalinConfig cfg = GetRaldalinConfig();
            //触发同步
            if (cfg.isSyncSupplier || cfg.isSyncDeleteSupplier || cfg.isSyncUpdateSupplier)
            {
                // A single SyncSupplier job covers add, update and delete, and runs when any of
                // the three flags is on; the customer side runs a separate job per flag instead.
                // flag 1 is written either way.
                SyncSupplier syncSupplier = new SyncSupplier(cfg);
                syncSupplier.TimeCallBack(cfg);
            }

            WebHelper.ResponseWrite(new
            {
                flag = 1
            }.GetJsonByObj(), true);
        }
        /// <summary>
        /// 重置供应商往来单位
        /// </summary>
        public void resetSupplierCannot()
        {
            // Removes the failure record for one ERP supplier unit, read from ErpBtypeId, for the
            // config's shop. flag is 1 only when DeleteSupplierFail returns true.
            String btypeid = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpBtypeId");
            RaldalinConfig cfg = GetRaldalinConfig();
            var database = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinDal raldalinDal = new RaldalinDal();
            int flag = 0;
            if (raldalinDal.DeleteSupplierFail(database, btypeid, cfg.shopID))
            {
                flag = 1;
            }
            WebHelper.ResponseWrite(new
            {
                flag = flag
            }.GetJsonByObj(), true);
        }
        #endregion
        #region 商城自营店
        /// <summary>
        /// 获取Ec员工列表
        /// </summary>
        public void GetEcShopEmployee()
        {
            #region 执行代码
            // Unlike the supplier version, a response without result gives an empty EmployeeModel
            // list instead of null. total becomes "0" in that case.
            String EcEmployeeNo = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("EcEmployeeNo");
            String EcEmployeeName = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("EcEmployeeName");
            String pageCurrent = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("pageCurrent");
            //商城设置的分页大小
            int pageSize = 10;
            var result = GetEcshopEmployeeList(EcEmployeeNo, EcEmployeeName,
                pageCurrent, pageSize);  //gc分页是从1开始的
            //输出数据
            WebHelper.ResponseWrite(new
            {
                pageSize = pageSize,
                total = result.result == null ? "0" : result.result.total,
                list = result.result == null ? new System.Collections.Generic.List<RALDALIN.Client.Model.APIResult.EmployeeModel>() : result.result.employeeList
            }.GetJsonByObj(), true);
            #endregion
        }

        /// <summary>
        /// 获取Ec员工列表
        /// </summary>
        /// <param name="EcEmployeeNo">员工账户编号</param>
        /// <param name="EcEmployeeName">员工账户名</param>
        /// <param name="pageCurrent">当前页</param>
        /// <param name="pageSize">分页大小</param>
        /// <returns></returns>
        private RALDALIN.Client.Model.APIResult.CoreAPIResult<RALDALIN.Client.Model.APIResult.EmployeeResult> GetEcshopEmployeeList(String EcEmployeeNo, String EcEmployeeName, String pageCurrent, int pageSize)
        {
            // There is no catch here, so an exception from the employee API call reaches
            // GetEcShopEmployee. The filters are sent as employeeNo and employeeName.
            SDK.RaldalinServiceAPI Api = new SDK.RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.AccessToken, LoginUser.getLoginShopId);
            Dictionary<String, String> dic = new Dictionary<string, string>();
            dic["employeeNo"] = EcEmployeeNo;
            dic["employeeName"] = EcEmployeeName;
            dic["page"] = pageCurrent;
            dic["pageSize"] = pageSize.ToString();
            return Api.GetEmployeeList(dic);
        }

        /// <summary>
        /// 获取Ec店铺ID
        /// </summary>
        public void CheckEcShopEmployee()
        {
            //EC店铺ID
            String EcShopEmployeeID = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("EcShopEmployeeID");
            //判断是否是已经选择了的,
            System.Data.DataRow dr = CheckEcShopEmployeeID(EcShopEmployeeID);
            // As in CheckEcShopStore, both objects share one anonymous type because their property
            // names, types and order match. state 1 carries the linked row's ERP and mall employee
            // fields.
            var ojb = new { state = 0, ErpEtypeName = "", ErpEtypeNo = "", ErpEtypeID = "", EcShopEmployeeID = "", EcShopEmployeeName = "", EcShopEmployeeNo = "" };
            if (dr != null)
            {
                ojb = new { state = 1, ErpEtypeName = dr["ErpEtypeName"].ToString(), ErpEtypeNo = dr["ErpEtypeNo"].ToString(), ErpEtypeID = dr["ErpEtypeID"].ToString(), EcShopEmployeeID = dr["EcShopEmployeeID"].ToString(), EcShopEmployeeName = dr["EcShopEmployeeName"].ToString(), EcShopEmployeeNo = dr["EcShopEmployeeNo"].ToString() };
            }
            WebHelper.ResponseWrite(ojb.GetJsonByObj(), true);
        }
        /// <summary>
        /// 检查EC员工是否已经存在
        /// </summary>
        /// <param name="EcShopEmployeeID">ECShopID</param>
        /// <returns></returns>
        private System.Data.DataRow CheckEcShopEmployeeID(String EcShopEmployeeID)
        {
            // Returns the existing relation row for that mall employee in the login shop, or null
            // when none exists.
            int shopid = LoginUser.getLoginShopId;
            var database = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            return new RaldalinDal().CheckEcShopEmployee(database, EcShopEmployeeID, shopid);
        }
        /// <summary>
        /// 设置职员/会员关系
        /// </summary>
        /// <returns></returns>
        public void SetEmployeeRelations()
        {

            // Here the ERP side ID is parsed to an int (0 when it does not parse), while the mall
            // employee ID stays a string, which is the reverse of SetCustomerRelations. Type goes
            // to SetEmployeeRelations unchanged.
            RaldalinEmployeeRelations PostObj = new RaldalinEmployeeRelations();
            PostObj.ErpEtypeID = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpEtypeID").ToInt(0);
            PostObj.ErpEtypeNo = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpEtypeNo");
            PostObj.ErpEtypeName = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpEtypeName");
            PostObj.EcShopEmployeeID = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("EcShopEmployeeID");
            PostObj.EcShopEmployeeName = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("EcShopEmployeeName");
            PostObj.EcShopEmployeeNo = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("EcShopEmployeeNo");
            PostObj.shopID = LoginUser.getLoginShopId;
            String Post_Type = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("Type");
            var database = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var flag = new RaldalinDal().SetEmployeeRelations(database, PostObj, Post_Type);
            WebHelper.ResponseWrite(new
            {
                flag = flag,
            }.GetJsonByObj(), true);
        }
        /// <summary>
        /// 获取已匹配职员/会员关系集合
        /// </summary>
        /// <returns></returns>
        public void GetEmployeeCan()
        {
            String ErpNo = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpEmployeeNo");
            String ErpName = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpEmployeeName");
            int pageCurrent = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = 15;
            int totalCount = 1;
            var database = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal _user = new RaldalinDal();
            RaldalinConfig cfg = _user.GetRaldalinConfig(database, LoginUser.getLoginShopId.ToString());
            IConfig _config = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            int shopid = LoginUser.getLoginShopId;
            List<RaldalinEmployeeRelations> erpobj = new List<RaldalinEmployeeRelations>();
            // The matched list is fetched only when isSyncEmployee is on, while isopen also counts
            // the update and delete flags.
            if (cfg.isSyncEmployee)
            {
                erpobj = _config.GetEmployeeCan(database, ErpNo, ErpName, shopid, pageCurrent, pageSize, out totalCount);
            }
            else
            {
                erpobj = null;
            }
            WebHelper.ResponseWrite(new { pageSize = pageSize, total = totalCount, list = erpobj, isopen = cfg.isSyncEmployee || cfg.isSyncUpdateEmployee || cfg.isSyncDeleteEmployee }.GetJsonByObj(), true);
        }
        /// <summary>
        /// 获取未同步职员/会员关系集合
        /// </summary>
        /// <returns></returns>
        public void GetEmployeeCanNot()
        {
            // The reason filter is built the same way as for suppliers, using the employee flags
            // to decide which of codes 1, 2 and 3 join the fixed "4,5".
            String ErpNo = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpEmployeeNo");
            String ErpName = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpEmployeeName");
            String ReasonType = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ReasonType");
            int pageCurrent = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = 15;
            int totalCount = 1;
            var database = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinConfig cfg = GetRaldalinConfig();
            IConfig _config = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            int shopid = LoginUser.getLoginShopId;
            List<RaldalinEmployeeRelations> erpobj = new List<RaldalinEmployeeRelations>();
            //查询出未开通同步的情况下直接返回
            if (cfg.isSyncEmployee == false && cfg.isSyncDeleteEmployee == false && cfg.isSyncUpdateEmployee == false)
            {
                erpobj = null;
                WebHelper.ResponseWrite(new
                {
                    pageSize = pageSize,
                    total = totalCount,
                    list = erpobj
                }.GetJsonByObj(), true);
            }
            // For example, with only update on the set is "4,5,2", so a ReasonType of "1" answers
            // with a null list.
            var querySelectType = "4,5";
            if (cfg.isSyncEmployee == true)
            {
                querySelectType += ",1";//自动新增
            }
            if (cfg.isSyncUpdateEmployee == true)
            {
                querySelectType += ",2";//自动更新
            }
            if (cfg.isSyncDeleteEmployee == true)
            {
                querySelectType += ",3";//删除
            }
            if (ReasonType != "0" && ReasonType != "" && !querySelectType.Split(',').Contains(ReasonType))
            {
                erpobj = null;
                WebHelper.ResponseWrite(new
                {
                    pageSize = pageSize,
                    total = totalCount,
                    list = erpobj
                }.GetJsonByObj(), true);
                return;
            }
            if (ReasonType != "0" && ReasonType != "")
            {
                querySelectType = ReasonType;
            }
            erpobj = _config.GetEmployeeCanNot(database, ErpNo, ErpName, querySelectType, shopid, pageCurrent, pageSize, out totalCount);


            // Messages follow the same code mapping as the customer list, worded for employees.
            foreach (var obj in erpobj)
            {
                if (obj.Reason == "1")
                {
                    obj.message = "ERP新增的职员,后台系统已查询到,等待同步中!";
                }
                else if (obj.Reason == "2")
                {
                    obj.message = "ERP修改的职员,后台系统已查询到,等待同步中!";
                }
                else if (obj.Reason == "3")
                {
                    obj.message = "ERP删除的职员,后台系统已查询到,等待同步中!";
                }
                else if (obj.Reason == "4")
                {
                    obj.message = "ERP重复的职员,该条信息在ERP中的【" + obj.message + "】,同步系统将自动排除,请在ERP中修改重复的信息!";
                }
            }
            WebHelper.ResponseWrite(new
            {
                pageSize = pageSize,
                total = totalCount,
                list = erpobj,
                isopen = cfg.isSyncEmployee || cfg.isSyncUpdateEmployee || cfg.isSyncDeleteEmployee
            }.GetJsonByObj(), true);
        }
        /// <summary>
        /// 关闭职员关系
        /// </summary>
        /// <returns></returns>
        public void CloseEmployeeRelations()
        {
            //erp商家编码
            String ID = WebHelper.GetRequestParam("ID");
            // ID is passed unparsed to ClearEmployeeRelations for the login shop, and its return
            // value is echoed as flag.
            var database = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal _user = new RaldalinDal();
            var flag = _user.ClearEmployeeRelations(database, ID, LoginUser.getLoginShopId);
            WebHelper.ResponseWrite(new
            {
                flag = flag,
            }.GetJsonByObj(), true);
        }
        /// <summary>
        /// 职员同步职员/会员关系集合
        /// </summary>
        /// <returns></returns>
        public void syncEmployee()
        {
            // A single SyncEmployee job runs when any of the three employee flags is on; flag 1 is
            // written either way.
            RaldalinConfig cfg = GetRaldalinConfig();
            //触发同步
            if (cfg.isSyncEmployee || cfg.isSyncDeleteEmployee || cfg.isSyncUpdateEmployee)
            {
                SyncEmployee SyncEmployee = new SyncEmployee(cfg);
                SyncEmployee.TimeCallBack(cfg);
            }

            WebHelper.ResponseWrite(new
            {
                flag = 1
            }.GetJsonByObj(), true);
        }

        /// <summary>
        /// Removes the failure record for one ERP employee, read from ErpEtypeId, for the config's
        /// shop. flag is 1 only when DeleteEmployeeFail returns true.
        /// </summary>
        public void resetEmployeeCannot()
        {
            String etypeid = RALDALIN.Client.Infrastructure.WebHelper.GetRequestParam("ErpEtypeId");
            RaldalinConfig cfg = GetRaldalinConfig();
            var database = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinDal _user = new RaldalinDal();
            int flag = 0;
            if (_user.DeleteEmployeeFail(database, etypeid, cfg.shopID))
            {
                flag = 1;
            }
            WebHelper.ResponseWrite(new
            {
                flag = flag
            }.GetJsonByObj(), true);
        }
        #endregion

        #region 逻辑删除不存在的QctCustomerRelation

        /// <summary>
        /// Step one of three: this caches every linked mall store ID, GetDeletedStoreIdList finds
        /// which of them the mall has deleted, and LogicDeleteRaldalinCustomerRelationByEcShopStoreId
        /// flags those relations.
        /// </summary>
        public void GetAllEcShopStoreId()
        {
            // The cached list is deleted first, so a run that finds no linked stores leaves no
            // stale IDs behind for the next step. The response is the count that was cached, or 0
            // when nothing was.
            var shopId = LoginUser.getLoginShopId;
            var database = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var customerSyncHelper = SyncFactory.GetCustomer(shopId.ToString());

            //先清空缓存
            CacheSQLiteHelper.Instance.Delete(shopId, ALLECSHOPSTOREIDCACHEKEY);

            var allEcShopStoreId = customerSyncHelper.GetAllEcShopStoreId(database, shopId);

            if (allEcShopStoreId == null || !allEcShopStoreId.Any())
            {
                write(0, true);
                return;
            }
            CacheSQLiteHelper.Instance.Set(shopId, ALLECSHOPSTOREIDCACHEKEY, allEcShopStoreId);
            write(allEcShopStoreId.Count, true);
        }

        /// <summary>
        /// Clears the deleted-ID cache first, then asks SyncGetEcDeleteCustomer which of the cached
        /// linked IDs the mall has deleted. If nothing is cached or nothing is found deleted, the
        /// answer is 0 and the deleted cache stays empty, which sends the next step down its reset
        /// path.
        /// </summary>
        public void GetDeletedStoreIdList()
        {
            var shopId = LoginUser.getLoginShopId;
            var database = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var cfg = new RaldalinDal().GetRaldalinConfig(database, shopId.ToString());
            var syncGetEcDeleteRaldalinCustomerRelation = new SyncGetEcDeleteCustomer(cfg);

            //先清空缓存
            CacheSQLiteHelper.Instance.Delete(shopId, ECSHOPDELETEDSTOREIDCACHEKEY);

            var listCache = CacheSQLiteHelper.Instance.Get<List<int>>(shopId, ALLECSHOPSTOREIDCACHEKEY);

            if (listCache == null || !listCache.Any())
            {
                write(0, true);
                return;
            }
            var deletedStoreId = syncGetEcDeleteRaldalinCustomerRelation.GetDeletedStoreIdList(database, listCache, cfg);
            if (deletedStoreId == null || !deletedStoreId.Any())
            {
                write(0, true);
                return;
            }
            CacheSQLiteHelper.Instance.Set(shopId, ECSHOPDELETEDSTOREIDCACHEKEY, deletedStoreId);
            write(deletedStoreId.Count, true);
        }



        /// <summary>
        /// With no deleted IDs cached, all relations of the shop are reset through
        /// ResetAllIsEcDeleteRaldalinCustomerRelation. Otherwise only the relations whose store ID
        /// is in the cached list are passed to LogicDeleteRaldalinCustomerRelationByEcShopStoreId.
        /// Either way the boolean result is written, so this step depends on GetDeletedStoreIdList
        /// having run first for the same shop.
        /// </summary>
        public void LogicDeleteRaldalinCustomerRelationByEcShopStoreId()
        {
            var shopId = LoginUser.getLoginShopId;
            var database = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var customerSyncHelper = SyncFactory.GetCustomer(shopId.ToString());

            var listCache = CacheSQLiteHelper.Instance.Get<List<int>>(shopId, ECSHOPDELETEDSTOREIDCACHEKEY);
            if (listCache == null || !listCache.Any())
            {
                bool logicFlag = customerSyncHelper.ResetAllIsEcDeleteRaldalinCustomerRelation(database, shopId);
                write(logicFlag, true);
            }
            else
            {
                bool flag = customerSyncHelper.LogicDeleteRaldalinCustomerRelationByEcShopStoreId(database, shopId, listCache);
                write(flag, true);
            }

        }


        #endregion
    }
}

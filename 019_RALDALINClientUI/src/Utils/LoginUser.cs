/*
 * Keeps the logged-in user and the selected shop in session, and rebuilds them from a cookie token
 * when the session has been lost. SetCacheInfo runs after the first login. It creates a new GUID
 * token, saves the user record in a local SQLite "user" table and remotely through CoreAPI, and
 * writes the token to the "raldalin_session" cookie. ReSetLoginInfo later reads that cookie and
 * looks the token up locally first, then remotely. It then puts the user and the first shop back
 * in session. Most other members work from the selected shop: its id drives the ERP version and
 * service helpers, and its authority JSON drives the permission checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using RALDALIN.Client.UI.API;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using RALDALIN.Client.Business.Sync.WinServiceWork;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Model;
using System.Threading;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.UI.Utils
{
    //登录信息封装与验证
    public class LoginUser
    {
        private const string userSessionKey = "userSessionKey";       //供应商session_key
        private const string userSelectShopkey = "userSelectShopKey";       //用户登录后选择店铺的session_key
        private const string raldalin_cookie_session = "raldalin_session";
        private const string raldalin_cookie_forward = "raldalin_forward";
        private const string loginTmpKey = "DES_KEY_PLACEHOLDER";
        //系统登录信息
        public static RaldalinUserResult getInfo
        {
            get
            {
                return WebHelper.GetSession<RaldalinUserResult>(userSessionKey);
            }
        }
        /// <summary>
        /// 保存当前会话登录信息
        /// </summary>
        /// <param name="info"></param>
        public static void setLoginInfo(RaldalinUserResult info)
        {
            WebHelper.SetSession<RaldalinUserResult>(userSessionKey, info);
        }
        /// <summary>
        /// 清除登录信息
        /// </summary>
        public static void clearSession()
        {
            // Only the user entry and the cookie are removed. The selected shop stays in session,
            // and the local SQLite row is left in place.
            WebHelper.RemoveSession(userSessionKey);
            WebHelper.RemoveCookie(raldalin_cookie_session);
        }
        /// <summary>
        /// 保存当前登录的店铺信息
        /// </summary>
        /// <param name="shop"></param>
        public static void setLoginShop(RaldalinUserEcshopResult shop)
        {
            WebHelper.SetSession<RaldalinUserEcshopResult>(userSelectShopkey,shop);
        }
        /// <summary>
        /// 当前选中的店铺ID
        /// </summary>
        public static int getLoginShopId
        {
            get
            {
                // Returns 0 when no shop is selected, so every version helper below then passes
                // "0" as the shop id.
                if (GetLoginShop == null)
                {
                    return 0;
                }
                return GetLoginShop.ID;
            }
        }
        /// <summary>
        /// 获取当前选中的店铺缓存信息
        /// </summary>
        public static RaldalinUserEcshopResult GetLoginShop
        {
            get {
                return WebHelper.GetSession<RaldalinUserEcshopResult>(userSelectShopkey);
            }
        }
        public static Authority GetLoginAuthority {
            get {
                // Needs a selected shop, because a null shop throws here. haveExtrace checks for a
                // shop before calling this.
                return GetLoginShop.EcshopAuthorityText.ParseFormJson<Authority>();
            }
        }
        /// <summary>
        /// 检测当前登录用户是否有采购员和销售员权限
        /// </summary>
        /// <returns></returns>
        public static bool haveExtrace {
            get
            {
                if (GetLoginShop == null)
                {
                    return false;
                }
                // True when either the order-extraction flag or the stock-extraction flag converts
                // to true.
                Authority Authority = GetLoginAuthority;
                if (Authority.isExtractOrder.ToBool())//是否是采购订单提单员
                {
                    return true;
                }
                if (Authority.isExtractStock.ToBool())
                {
                    return true;
                }
                return false;
            }
        }
        public static string AccessToken
        {
            get
            {
                // Fetched lazily. When the session token is blank, a new one is requested with the
                // stored app secret and app id and saved back to the session. Later calls then
                // reuse it. A user must be in session.
                var info = getInfo;
                if (string.IsNullOrWhiteSpace(info.AccessToken))
                {
                    var accessToken = new RaldalinServiceAPI(getInfo.appsercet).GetRaldalinAccessToken(getInfo.appId);
                    info.AccessToken = accessToken.result.newAccessToken;
                    setLoginInfo(info);
                }
                return info.AccessToken;
            }
        }
        /// <summary>
        /// 尝试重置登录状态
        /// </summary>
        public static bool ReSetLoginInfo(bool showJson=false)
        {
            string code = WebHelper.GetCookieValue(raldalin_cookie_session);
            // Without the cookie, nothing in session is touched and the caller gets false.
            if (string.IsNullOrEmpty(code))
            {
                return false;
            }
            // The local SQLite table is checked first. The remote user cache is asked only when
            // the token is not stored on this machine.
            var info = GetLocalLoginTmp(code);
            if (info == null)//防止在其他客户端中操作
            {
                info = new CoreAPI().GetUserCache(code);
            }
            if (info == null)
            {
                // API callers get an ApiException with the numeric code shown. Page callers get a
                // message, a redirect to /Login.aspx after five seconds, and an ended response.
                if (showJson)
                {
                    throw new API.ApiException(88888888);

                }
                HttpContext.Current.Response.Write("<div style='text-align:center;font-size:16px; width:100%; padding:30px 0px;'>检测到您的账户在其它客户端中使用，您的即将被退出系统！</div>" +
                       "<script>setTimeout(function(){top.location.href='/Login.aspx'},5000)</script>");
                HttpContext.Current.Response.End();
                return false;
            }
            if (info != null)
            {
                LoginUser.setLoginInfo(info);
            }
            // Only the first shop is restored. SetCacheInfo stores at most one shop, so that list
            // has zero or one entries.
            if (info.RaldalinUserEcshop != null && info.RaldalinUserEcshop.Count > 0)
            {
                LoginUser.setLoginShop(info.RaldalinUserEcshop[0]);
            }
            return true;
        }
        /// <summary>
        /// 第一次登录设置缓存
        /// </summary>
        /// <param name="isAdmin"></param>
        public static void SetCacheInfo(bool isAdmin=false) {
            // Needs a user in session. The user's shop list is replaced by the current selection
            // alone, so the cached record reflects only the chosen shop.
            var info = getInfo;
            info.RaldalinUserEcshop = new List<RaldalinUserEcshopResult>();
            var shop = GetLoginShop;
            if (shop != null)
            {
                info.RaldalinUserEcshop.Add(shop);
            }
            var userCache = getInfo;
            // The JSON snapshot is taken before the new token is assigned, so webClientCache does
            // not contain the new webClientCookie.
            info.webClientCache = info.GetJsonByObj();
            info.webClientCookie = Guid.NewGuid().ToString();
            SetLocalLoginTmp(userCache, isAdmin);
            new CoreAPI().SetUserWebClientCookie(info);
            // The cookie value is the new GUID. This is the token that ReSetLoginInfo and
            // GetLocalLoginTmp later look up.
            HttpContext.Current.Response.Cookies[raldalin_cookie_session].Value = info.webClientCookie;
            //转发链接
            string url = shop == null ? null : shop.Client_forward;
            if (!string.IsNullOrWhiteSpace(url))
            {
                HttpContext.Current.Response.Cookies[raldalin_cookie_forward].Value = url;
            }
        }
        #region 本地缓存
        /// <summary>
        /// Keeps one local row per user id and admin flag. When the multi-user site setting is "1",
        /// it delegates to SetMultipleLocalLoginTmp instead. Any exception, including one from that
        /// delegate, is logged and swallowed, so login goes ahead and later restores fall back to
        /// the remote cache.
        /// </summary>
        public static void SetLocalLoginTmp(RaldalinUserResult userCahe, bool isAdmin=false)
        {
            try
            {
                if (WebConfigHelper.GetSiteAppSetting("isMultiUser") == "1")
                {
                     SetMultipleLocalLoginTmp(userCahe, isAdmin);
                     return;
                }
                var db = GetDB();
                var Id = isAdmin ? 1 : 0;
                // Example: user 42, not an admin, with an existing row whose id is 7 gives Id 7
                // and an update. With no row, Id is 0, and the delete-then-insert branch creates a
                // new row.
                var dt = db.GetDataTable(string.Format("select Id from user where userId={0} and isAdmin={1}", userCahe.ID, Id));
                if (dt != null && dt.Rows.Count > 0)
                    Id = dt.Rows[0]["id"].ToString().ToInt32IfNull(0);
                else
                    Id = 0;
                var Cmd = "";
                if (Id > 0)
                    Cmd = "update user set userId=@userId,token=@token,shopId=shopId,loginInfo=@loginInfo,isAdmin=@isAdmin where id=@Id;";
                else
                   Cmd = @"
                delete from user where Id=@Id;
                insert into user(userId,token,shopId,loginInfo,isAdmin) values(@userId,@token,@shopId,@loginInfo,@isAdmin);";
                db.AddParamter("Id", Id);
                db.AddParamter("userId", userCahe.ID);
                db.AddParamter("token", userCahe.webClientCookie);
                // shopId is always stored as 0; the shop is recorded only inside the loginInfo
                // JSON.
                db.AddParamter("shopId", 0);
                db.AddParamter("isAdmin", isAdmin ? 1 : 0);
                db.AddParamter("loginInfo", userCahe.GetJsonByObj());
                db.ExecSQLWithOpen(Cmd);
            }
            catch (Exception er)
            {
                ILog log = new LogHelper();
                log.Caption = "登录写入缓存失败";
                log.WriteTraceLog(er);
                log.WriteLog();
            }
        }
        public static SQLiteHelper GetDB()
        {
          return RaldalinSysInitHelper.GetDB();
        }
        /// <summary>
        /// Returns the login JSON from the first row whose token matches, deserialized. It returns
        /// null when no row matches or when the query fails; the failure is logged.
        /// </summary>
        public static RaldalinUserResult GetLocalLoginTmp(string raldalin_cookie_token)
        {
            try
            {
                var db = LoginUser.GetDB();
                var sql = "select userId,token,shopId,loginInfo from user where token=@token;";
                db.AddParamter("token", raldalin_cookie_token);
                var dt = db.GetDataTable(sql);
                if (dt == null || dt.Rows.Count == 0)
                {
                    return null;
                }
                var loginInfo = dt.Rows[0]["loginInfo"].ToString().ParseFormJson<RaldalinUserResult>();
                return loginInfo;
            }
            catch (Exception er)
            {
                ILog log = new LogHelper();
                log.Caption = "登录写入缓存失败";
                log.WriteTraceLog(er);
                log.WriteLog();
                return null;
            }
        }
        private static object _lck = new object();
        /// <summary>
        /// Lets each user and admin-flag pair hold up to ten rows, one per login token. This method
        /// has no try/catch of its own. When it is called from SetLocalLoginTmp, its errors are
        /// caught there.
        /// </summary>
        public static void SetMultipleLocalLoginTmp(RaldalinUserResult userCahe, bool isAdmin)
        {
                var db = GetDB();
                var Id = isAdmin ? 1 : 0;
                var dt = db.GetDataTable(string.Format("select Id from user where userId={0} and isAdmin={1} ORDER BY CreateTime asc", userCahe.ID, Id));//asc先登录的在前 desc先登录的在后
                // Rows are sorted by creation time, oldest first. With ten or more rows, the
                // oldest one is reused. Example: nine rows lead to an insert, making ten, and the
                // next login overwrites the oldest of those ten with the new token and time.
                if (dt != null && dt.Rows.Count > 9)
                {
                    Id = dt.Rows[0]["id"].ToString().ToInt32IfNull(0);
                }
                else
                {
                    Id = 0;
                }
                var Cmd = "";
                if (Id > 0)
                {
                    Cmd = "update user set userId=@userId,token=@token,shopId=shopId,loginInfo=@loginInfo,isAdmin=@isAdmin,CreateTime=@CreateTime where id=@Id;";
                }
                else
                {
                    // When reached through SetLocalLoginTmp, the multi-user setting is "1", so the
                    // delete is skipped and only the insert runs.
                    if (WebConfigHelper.GetSiteAppSetting("isMultiUser") != "1")// 系统设置为多用户时，不删用户缓存。该功能用于多个用户同时登录，需要删除过期用户时使用
                    {
                        Cmd = @"delete from user where Id=@Id;";
                    }
                    Cmd += @"insert into user(userId,token,shopId,loginInfo,isAdmin,CreateTime) values(@userId,@token,@shopId,@loginInfo,@isAdmin,@CreateTime);";
                }
                db.AddParamter("Id", Id);
                db.AddParamter("userId", userCahe.ID);
                db.AddParamter("token", userCahe.webClientCookie);
                db.AddParamter("shopId", 0);
                db.AddParamter("isAdmin", isAdmin ? 1 : 0);
                db.AddParamter("loginInfo", userCahe.GetJsonByObj());
                // The millisecond timestamp is what the ascending sort above uses to choose the
                // row to overwrite.
                db.AddParamter("CreateTime", TimeHelper.MilliTimeStamp());
                db.ExecSQLWithOpen(Cmd);
        }
        #endregion
        #region 获取系统配置信息

        /// <summary>
        /// 当前用户是否是A8
        /// </summary>
        /// <returns></returns>
        public static bool IsA8()
        {
            // Each version check passes the selected shop's id as a string to ErpVersion.
            return ErpVersion.IsA8(LoginUser.getLoginShopId.ToString());
        }
        public static bool IsV3()
        {
            return ErpVersion.IsV3(LoginUser.getLoginShopId.ToString());
        }
        public static bool IsS3()
        {
            return ErpVersion.IsS3(LoginUser.getLoginShopId.ToString());
        }
        public static bool IsD9()
        {
            return ErpVersion.IsD9(LoginUser.getLoginShopId.ToString());
        }
        public static bool IsV1()
        {
            return ErpVersion.IsV1(LoginUser.getLoginShopId.ToString());
        }
        public static bool IsCM()
        {
            return ErpVersion.IsCM(LoginUser.getLoginShopId.ToString());
        }
        public static bool IsGM()
        {
            return ErpVersion.IsGM(LoginUser.getLoginShopId.ToString());
        }
        public static bool IsHH()
        {
            return ErpVersion.IsHH(LoginUser.getLoginShopId.ToString());
        }
        public static bool IsKingdee()
        {
            return ErpVersion.IsKingdee(LoginUser.getLoginShopId.ToString());
        }
        public static bool IsKingdeeKIS()
        {
            return ErpVersion.IsKingdeeKIS(LoginUser.getLoginShopId.ToString());
        }
        public static bool IsKingdeeK3()
        {
            return ErpVersion.IsKingdeeK3(LoginUser.getLoginShopId.ToString());
        }
        public static bool IsFZ()
        {
            return ErpVersion.IsFZ(LoginUser.getLoginShopId.ToString());
        }
        public static bool IsSP()
        {
            return ErpVersion.IsSP(LoginUser.getLoginShopId.ToString());
        }
        public static bool IsYY()
        {
            return ErpVersion.IsYY(LoginUser.getLoginShopId.ToString());
        }
        public static bool IsJalveVan()
        {
            return ErpVersion.IsJalveVan(LoginUser.getLoginShopId.ToString());
        }
        public static bool IsQF()
        {
            return ErpVersion.IsQF(LoginUser.getLoginShopId.ToString());
        }
        public static bool IsQP()
        {
            return ErpVersion.IsQP(LoginUser.getLoginShopId.ToString());
        }

        #endregion
        /// <summary>
        /// 获取当前的服务名称
        /// </summary>
        /// <returns></returns>
        public static string getServiceName(bool alone = false)
        {
            // alone is passed straight through, and the name depends on the selected shop's id.
            return ServiceHelper.getServiceName(LoginUser.getLoginShopId, alone);
        }
        public static string getServiceFileName() { 
        return ServiceHelper.getServiceFileName(getLoginShopId);
        }
        public static EnumErpType GetErpType(string shopId) {
            return ErpVersion.GetErpType(shopId);
        }
        public static EnumErpType GetErpType() {
            return GetErpType(LoginUser.getLoginShopId.ToString());
        }
        /// <summary>
        /// 登录后对应的页面
        /// </summary>
        /// <returns></returns>
        public static string GetHomeUrl(string shopId) {
            // Shops with multi-database mode switched on go to the multi-database setup route; all
            // others go to the site root.
            if (!Business.Sync.Utils.MultiHelper.IsOpenMultiByShopId(shopId.ToInt32IfNull(0)))
                return "/";
            else
                return "/#/main/setup/multidb";
        }
        /// <summary>
        /// The port is read on the request thread, because HttpContext.Current is normally not
        /// available on thread-pool threads. The report is sent in the background, and the caller
        /// does not wait for it.
        /// </summary>
        public static void PostClientInfo(CoreAPI sdk,int shopId) {
            var port = HttpContext.Current.Request.Url.Port.ToString();
            ThreadPool.QueueUserWorkItem(x => {
                  var hostip = WebHelper.GetAddressIP();
                port = port == "80" ? "" : ":" + port;
                string url = string.Format("http://{0}{1}?check=1", hostip, port);
                var param = "";
                param = new ClientInfoModel() { ErpVersion = WebConfigHelper.GetappSettings(shopId.ToString(), "VersionName"), DBName = WebConfigHelper.GetappSettings(shopId.ToString(), "dbname"), OS = OSInfomation.GetOsVersion() }.GetJsonByObj();
                 sdk.updateClientUrl(url, shopId, param);
            });
        }
    }
    /// <summary>
    /// Turns a product's price fields into list items. A fixed field is labelled from
    /// PriceFieldNameList and skipped when its index has no name; any other field uses its own
    /// PriceTypeName. The value is always the RaldalinIndex as a string.
    /// </summary>
    public class PriceHelper
    {
        [Obsolete("销售价/市场价已和成本价做了区分，请使用IProduct.GetPriceItemResult()和IProduct.GetCostPriceItemResult()方法")]
        public static System.Web.UI.WebControls.ListItem[] GetPriceFields(RALDALIN.Client.Infrastructure.DataBase.IDataBase db, RALDALIN.Client.Business.Sync.ERP.Interface.IProduct product)
        {
            var dic = product.PriceFieldNameList;
            List<ListItem> items = new List<ListItem>();
            foreach (RALDALIN.Client.Model.Price.PriceFieldConfig price in product.GetPriceFieldList(db))
            {
                ListItem item;
                if (price.IsFixed)
                {
                    if (!dic.ContainsKey(price.RaldalinIndex))
                        continue;
                    item = new ListItem(dic[price.RaldalinIndex], price.RaldalinIndex.ToString());
                }
                else
                {
                    item = new ListItem(price.PriceTypeName, price.RaldalinIndex.ToString());
                }
                items.Add(item);
            }
            return items.ToArray();
        }
    }
}

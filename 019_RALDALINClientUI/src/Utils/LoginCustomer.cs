/*
 * Restores or creates a customer login from a cookie or a signed request, keeps it in session, and
 * reports the shop's ERP version. ReSetLoginInfo first tries to rebuild the login from the
 * "raldalin_customer_session" cookie, which holds a DES-encrypted JSON CustomerLoginInfo. If that
 * login conflicts with the cid or shopId request parameters, it checks the request's signature and
 * timestamp instead. It then confirms, through toSettingPage, that the shop's database is set up
 * and reachable. It looks up the customer's ERP record and writes the new login to both the cookie
 * and the session. The version checks read the shop id from getInfo, so they need a login to be in
 * session already.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using RALDALIN.SDK;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.UI.Utils
{
    //登录信息封装与验证
    public class LoginCustomer
    {
        private const string CustomerSessionKey = "CustomerSessionKey";      //供应商session_key
        private const string userSelectShopkey = "userSelectShopKey";       //用户登录后选择店铺的session_key
        private const string raldalin_cookie_customer_session = "raldalin_customer_session";
        /// <summary>
        /// The cookie is decrypted and encrypted with this one key, so a cookie written under a
        /// different key cannot be read back.
        /// </summary>
        private const string  deskey = "DES_KEY_PLACEHOLDER";
        public static CustomerLoginInfo getInfo {
            get
            {
                return WebHelper.GetSession<CustomerLoginInfo>(CustomerSessionKey);
            }
        }
        public static void setLoginInfo(CustomerLoginInfo info)
        {
            WebHelper.SetSession<CustomerLoginInfo>(CustomerSessionKey, info);
        }
        /// <summary>
        /// Returns true only when a login ends up in session. When the page has written a response
        /// or redirected, it returns false.
        /// </summary>
        public static bool ReSetLoginInfo()
        {
            string customerId = WebHelper.GetRequestParam("cid");
            string shopId = WebHelper.GetRequestParam("shopId");
            CustomerLoginInfo info = null;
            string code = WebHelper.GetCookieValue(raldalin_cookie_customer_session);
            string returnUrl = WebHelper.GetRequestParam("returnUrl"); 
            //登录状态保持持久化
            if (!string.IsNullOrEmpty(code)) {
                code = EncryptHelper.DecodeDES(code, deskey);
                info = WebHelper.JSONToObject<CustomerLoginInfo>(code);
                //admin跳转客户端--无商家店铺信息设置仓储
                if (string.IsNullOrEmpty(customerId) && info != null)
                {
                    WebHelper.SetSession<CustomerLoginInfo>(CustomerSessionKey, info);
                    return true;
                }
                else if (info != null && ((!string.IsNullOrEmpty(customerId) && customerId != info.ecshopCustomerId) ||  //session不为空用户ID做比较
                       (!string.IsNullOrEmpty(shopId) && shopId != info.shopId)))
                {
                    WebHelper.ClearSession();
                    info = null;
                }
                // Past the early return, a non-null info here means cid was given, so any customer
                // mismatch drops the cookie login.
                if (info != null && customerId != info.ecshopCustomerId)
                {
                    info = null; WebHelper.ClearSession();
                }
            }
            // Clears a session login that belongs to a different customer, even when no cookie was
            // present.
            if (!string.IsNullOrEmpty(customerId) &&
                     LoginCustomer.getInfo != null &&
                    customerId != getInfo.ecshopCustomerId)
            {
                WebHelper.ClearSession();
            }
            string timeSpan = WebHelper.GetRequestParam("timeSpan");
            string sign = WebHelper.GetRequestParam("sign");
            // The timestamp is not required here, but it is converted further down.
            if (string.IsNullOrEmpty(customerId) ||
                string.IsNullOrEmpty(shopId) ||
                string.IsNullOrEmpty(sign))
            {
                 //错误的请求
                 return false;
            }
            // The signature covers every request parameter except "sign" and must match the sent
            // value exactly.
            string dbsign = Infrastructure.SignHelper.Sign(WebHelper.GetAllParamData("sign"), "SIGN_KEY_PLACEHOLDER");
            if (dbsign != sign)
            {
                //签名验证失败
                return false;
            }
            DateTime tm = TimeHelper.StampToDateTime(timeSpan);
            TimeSpan ts = DateTime.Now-tm;
            // Convert.ToInt32 rounds the age to the nearest minute. An age of 0.4 minutes becomes
            // 0 and passes, while 0.6 minutes becomes 1 and is rejected. A timestamp in the future
            // gives a negative age and also passes.
            if (Convert.ToInt32(ts.TotalMinutes) > 0)
            {
                string style = "style='text-align: center;'";
                // returnUrl is escaped for use inside a JavaScript string. The page sends the top
                // window back to it after three seconds.
                System.Web.HttpContext.Current.Response.Write(
                       "<html><head><meta name='viewport' content='width=device-width,initial-scale=1.0'></head><body><div " + style + ">请求过期！哈哈您还是从哪里来回到哪里去吧！</div>" +
                       "<script> setTimeout(function(){ top.location.href='"+System.Web.HttpUtility.JavaScriptStringEncode(returnUrl)+"';},3000);</script></body></html>");
                 // Ends the response so that nothing after this point is rendered.
                 System.Web.HttpContext.Current.Response.End();
                 return false;
            }
            //验证成功
            //1.记录session
            info = new CustomerLoginInfo();
            info.shopId = shopId;
            info.ecshopCustomerId = customerId;
            // Checked before any database access, because GetDB and the ERP lookup below depend on
            // the shop's configuration.
            if (!toSettingPage(shopId))
            {
                System.Web.HttpContext.Current.Response.Redirect("/Customer/WLZDisAble.aspx?returnUrl=" + System.Web.HttpUtility.UrlEncode(returnUrl));
                return false;
            }
            var db= DataBaseHelper.GetDB(shopId);
            // int.Parse throws if shopId is not numeric. A null result means the customer has no
            // matching ERP record.
            var b = SyncFactory.GetConfig(shopId).GetErpBtypeByEcShopUserId(db, int.Parse(shopId), customerId);
            if (b != null)
            {
                info.btypeId = b.Brec.ToString();
                // The cookie is written with btypeId already set, so a later cookie restore
                // carries all three ids.
                string cookieValue = EncryptHelper.EncodeDES(WebHelper.ToJSON(info), deskey);
                WebHelper.SetCookie(raldalin_cookie_customer_session, cookieValue);
                setLoginInfo(info);
                return true;
            }
            System.Web.HttpContext.Current.Response.Redirect("/Customer/WLZDisAble.aspx?returnUrl=" + System.Web.HttpUtility.UrlEncode(returnUrl));
            return false;
        }
        /// <summary>
        /// Returns true only when the shop's own Web.config exists, its decoded dbserver and
        /// connection string are not empty, and a test connection succeeds.
        /// </summary>
        private static bool toSettingPage(string shopId)
        {
            string webconfig_str = "~/App_Data/User/" + shopId + "/Web.config";
            webconfig_str =System.Web.HttpContext.Current.Server.MapPath(webconfig_str);
            if (!System.IO.File.Exists(webconfig_str))
            {
                return false;
            }
            var dbserver = DataBaseHelper.GetDecodeStrByShopId(shopId.ToInt32IfNullOrEmpty(0), "dbserver");
            var dbname = DataBaseHelper.GetDecodeStrByShopId(shopId.ToInt32IfNullOrEmpty(0), "dbUser");
            var dbpsw = DataBaseHelper.GetDecodeStrByShopId(shopId.ToInt32IfNullOrEmpty(0), "dbpsw");
            if (string.IsNullOrEmpty(dbserver))
                return false;
            if (string.IsNullOrEmpty(WebConfigHelper.GetConnectionString(shopId)))
            {
                return false;
            }
            // The catalog comes from the shop's Web.config. The value read under "dbUser" is
            // passed as the second argument to ValidateConn.
            var dbCatalog = WebConfigHelper.GetAppSetting(webconfig_str, "dbname");
            if (!DataBaseHelper.ValidateConn(dbserver, dbname, dbpsw,dbCatalog))
                return false;
            return true;
        }
        #region 获取系统配置信息
        /// <summary>
        /// 当前用户是否是A8
        /// </summary>
        /// <returns></returns>
        public static bool IsA8()
        {
            // Throws if no customer login is in session. The checks are plain substring tests on
            // the "Version" setting.
            return WebConfigHelper.GetappSettings(LoginCustomer.getInfo.shopId, "Version").Contains("A8");
        }
        public static bool IsV3()
        {
            return WebConfigHelper.GetappSettings(LoginCustomer.getInfo.shopId, "Version").Contains("V3");
        }
        public static bool IsV1()
        {
            // The trailing dot matters: a version such as "V10" does not contain "V1." and so is
            // not treated as V1.
            return WebConfigHelper.GetappSettings(LoginCustomer.getInfo.shopId, "Version").Contains("V1.");
        }
        public static bool IsFZ()
        {
            return WebConfigHelper.GetappSettings(LoginCustomer.getInfo.shopId, "Version").Contains("FZ.");
        }
        #endregion
    }
    /// <summary>
    /// Stored in session and turned into JSON for the encrypted cookie, so renaming a property
    /// makes existing cookies unreadable.
    /// </summary>
    [Serializable]
    public class CustomerLoginInfo
    {
        public string ecshopCustomerId { get; set; }
        public string btypeId { get; set; }
        public string shopId { get; set; }
        public string loginTime { get; set; }
    }
}

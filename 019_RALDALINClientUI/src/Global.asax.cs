/*
 * Handles application startup and global error pages for the web client, plus the login,
 * shop-selection, logout and single sign-on pages. Login and sso both store the user, and then the
 * chosen shop, in the shared LoginUser state; setShop reads the user stored by an earlier login,
 * so login has to come first. Login replies to the client with JSON, and sso ends by redirecting.
 * sso trusts a request only when its MD5 signature and timestamp check out.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;
using RALDALIN.SDK.HH;

namespace RALDALIN.Client.UI
{
    public class Global : System.Web.HttpApplication
    {

        /// <summary>
        /// Startup initialization runs inside a catch that ignores every exception, so a failure
        /// here does not stop the application from starting.
        /// </summary>
        protected void Application_Start(object sender, EventArgs e)
        {
            try
            {
                new RaldalinSysInitHelper().init();
            }
            catch
            {
                
            }
           
        }

        /// <summary>
        /// Logs the last server error under a fixed caption, then writes an error page. Both pages
        /// carry a script that sends the top window to the shop setup page after 3000 ms. Any
        /// request whose raw URL contains wlz.aspx, in any letter case, is redirected to the
        /// disabled page first.
        /// </summary>
        void Application_Error(object sender, EventArgs e)
        {
            Exception objError = Server.GetLastError();
            StringHelper content = new StringHelper();
            content.Append("程序全局捕获异常：");

            ILog helper = new LogHelper();
            helper.Content = content;
            helper.WriteTraceLog(objError);

            string rawUrl = WebHelper.RawUrl;
            // The database-connection branch is chosen only when the inner exception's message
            // contains this Chinese text. Every other error shows the configuration-read message.
            if (objError.InnerException != null && objError.InnerException.Message.Contains("建立连接时出现与网络相关"))
            {
                if (rawUrl.ToLower().IndexOf("wlz.aspx") > -1)
                {
                    Response.Redirect("/Customer/WLZDisAble.aspx");
                }
                HttpContext.Current.Response.Write("<div style='text-align:center;font-size:16px; width:100%; padding:30px 0px;'>数据库链接错误！请您重新进行配置</div><script>setTimeout(function(){top.location.href='/UI/shop/SetShop.aspx'},3000)</script>");
            }
            else
            {
                if (rawUrl.ToLower().IndexOf("wlz.aspx") > -1)
                {
                    Response.Redirect("/Customer/WLZDisAble.aspx");
                }

                HttpContext.Current.Response.Write("<div style='text-align:center;font-size:16px; width:100%; padding:30px 0px;'>读取配置信息错误！请您重新进行配置</div><script>setTimeout(function(){top.location.href='/UI/shop/SetShop.aspx'},3000)</script>");
            }
        }
    }

    public class Login : System.Web.UI.Page
    {
        /// <summary>
        /// Only POST requests are handled. mth is compared without regard to case: "setshop"
        /// selects a shop, and any other value tries a login.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (WebHelper.IsPost)
            {
                string mth = WebHelper.GetRequestParam("mth");
                if (mth.ToLower() == "setshop")
                {
                    setShop();
                }
                else
                {
                    login();
                }
                
            }
        }

        /// <summary>
        /// 系統登錄
        /// </summary>
        private void login()
        {
            string username = WebHelper.GetRequestParam("username");
            // The password arrives URL-encoded Base64, so it is URL-decoded first and
            // Base64-decoded second.
            string psw = EncryptHelper.DecodeBase64(WebHelper.UrlDecode(WebHelper.GetRequestParam("psw")));
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(psw))
            {
                WebHelper.ResponseWrite(new { code = 10001, message = "请输入用户名和密码" }.GetJsonByObj(), true);
                return;
            }
            var core = new SDK.CoreAPI();
            var v = core.Login(username, psw);

            // The user counts as logged in only when the core call returns code 0. Otherwise the
            // core's code and message are sent back, with a default message when the message is
            // empty.
            var user = v.code == 0 ? v.result : null;

            if (user != null)
            {
                LoginUser.setLoginInfo(user);
                // Shops whose EcshopType is in DisableLoginEcshopType, and shops of type
                // EnumShopType.No, are dropped. The client receives only each remaining shop's id
                // and name.
                var shopList = core.GetShopListByUserId(LoginUser.getInfo.ID).Where(x=>!DefaultData.DisableLoginEcshopType.Contains(x.EcshopType)).Where(q=>q.EcshopType != (int)EnumShopType.No).Select(q=>new {id=q.ID,name=q.EcshopName});
                WebHelper.ResponseWrite(new { code = 0,shopList=shopList }.GetJsonByObj(), true);
            }
            else
            {
                WebHelper.ResponseWrite(new { code = v.code, message = string.IsNullOrEmpty(v.message) ? "登录失败！" : v.message }.GetJsonByObj(), true);
            }
        }

        /// <summary>
        /// 选择店铺
        /// </summary>
        private void setShop()
        {
            // The shop id is parsed with ToInt, and a zero or negative result is answered with
            // code 1.
            var shopId = WebHelper.GetRequestParam("shop").ToInt();
            var err = new { code = 1 };
            if (shopId <= 0)
            {
                WebHelper.ResponseWrite(err.GetJsonByObj(), true);
            }
          
            
            // A login earlier in the session must have stored the user; without one the answer is
            // code 1000000.
            var user = LoginUser.getInfo;
            if (user == null)
            {
                err = new { code = 1000000};
                WebHelper.ResponseWrite(err.GetJsonByObj(), true);
            }
            var core = new SDK.CoreAPI();
            // The shop is looked up only in this user's own shop list, so an id from another
            // account gives code 1.
            var shop = core.GetShopListByUserId(user.ID).Find(x=>x.ID == shopId);
            if (shop == null)
            {
                err = new { code = 1 };
                WebHelper.ResponseWrite(err.GetJsonByObj(), true);
            }
            // An empty authority text gives code 2. That text is written into the shop database
            // later in this method.
            if (string.IsNullOrEmpty(shop.EcshopAuthorityText))
            {
                err = new { code = 2 };
                WebHelper.ResponseWrite(err.GetJsonByObj(), true);
            }
            // Client info is posted first, then the shop is stored, and then the cache is built
            // from both.
            LoginUser.PostClientInfo(core, shopId);//补充状态
            LoginUser.setLoginShop(shop);
            LoginUser.SetCacheInfo();
            IDataBase db;
            try
            {
                // If toSettingPage raises ApiException, its error code and message go back to the
                // client.
                new BasePage().toSettingPage(true);//检测是否运行 web.config文件
            }
            catch (API.ApiException ex)
            {
                WebHelper.ResponseWrite(new { code = ex.ErrorCode, message = ex.Message }.GetJsonByObj(), true);
            }
            // The database is chosen by the shop id as a string. A failed connection check answers
            // with whatever err was assigned last.
            db = DataBaseHelper.GetDB(shopId.ToString());
            if (!db.CheckConnection())
            {
                WebHelper.ResponseWrite(err.GetJsonByObj(), true);
                return;
            }
            //更新数据权限
            try
            {
                // A failure to update the authority is only logged. The client still gets code 0
                // and the home URL.
                new RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal().UpdateConfigAuthority(db,shopId, shop.EcshopAuthorityText);
            }
            catch (Exception ex)
            {
                writeErrorLog(ex);
            }
            WebHelper.ResponseWrite(new { code = 0, home = LoginUser.GetHomeUrl(shopId.ToString())}.GetJsonByObj(), true);
        }

        private void writeErrorLog(Exception ex)
        {
            lock (this)
            {
                ILog log = new LogHelper();
                log.Caption = "登录失败";
                log.WriteTraceLog(ex);
                log.WriteLog();
            }
        }
    }

    public class logout : System.Web.UI.Page
    {
        /// <summary>
        /// Clears the session state and then redirects to the site root.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            LoginUser.clearSession();
            Response.Redirect("/");
        }
    }
    /// <summary>
    /// 单点登录接口
    /// </summary>
    public class sso : System.Web.UI.Page
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {
            Redicrt();
        }
        /// <summary>
        /// Checks the signed link, loads the user by client id, stores the user and shop in
        /// LoginUser, and redirects either to the shop home page or to an accepted toPath.
        /// </summary>
        private void Redicrt()
        {
            var clientId = WebHelper.GetRequestParam("clientId");
            var sign = WebHelper.GetRequestParam("sign");
            var timeSpan = WebHelper.GetRequestParam("timeSpan");
            var shopId = WebHelper.GetRequestParam("shopId");
            int isAdmin = WebHelper.GetRequestParam("isAdmin").ToInt32IfNull(0);
            var toPath = WebHelper.GetRequestParam("toPath");
            // The signature covers only three lowercase key=value pairs. For example, clientId=abc
            // gives "clientid=abc". isAdmin and toPath are not part of the signed string.
            var values=new []{
                            string.Format("{0}={1}", "clientid".ToLower(), clientId),
                            string.Format("{0}={1}", "timeSpan".ToLower(), timeSpan),
                            string.Format("{0}={1}", "shopId".ToLower(), shopId)
                        };
            // A signed link is refused once its timeSpan is more than half a minute old, as the
            // customer link is.
            if (SDK.SignHelper.GetMD5(SDK.SignHelper.getSignStr(values, "YOUR_SSO_SIGN_KEY")) != sign
                || Convert.ToInt32((DateTime.Now - TimeHelper.StampToDateTime(timeSpan)).TotalMinutes) > 0)
            {             
                 WebHelper.ResponseWrite("非法操作", true); 
                 WebHelper.ResponseEnd();
                 return;
            }

            var core = new SDK.CoreAPI();
            // A client id that matches no user is answered with the "用户不存在" text.
            var user = core.GetUserByClientId(clientId);
            if (user == null)
            {
                WebHelper.ResponseWrite("用户不存在", true);
                WebHelper.ResponseEnd();
                return;
            }

            // Only an IsLocked value of 1 blocks the login. Any other value continues.
            if (user.IsLocked == 1)
            {
                HttpContext.Current.Response.Write("<div style='text-align:center;font-size:16px; width:100%; padding:30px 0px;'>您的账户已被禁用！</div>");
                HttpContext.Current.Response.End();
                return;
            }
            LoginUser.setLoginInfo(user);
            // The shop is chosen from the user's RaldalinUserEcshop by id. A missing or
            // non-numeric shopId is treated as 0.
            LoginUser.setLoginShop(user.RaldalinUserEcshop.Find(x => x.ID == shopId.ToInt32IfNull(0))); 
            // An isAdmin value of 1 sets the admin flag in the cache. A missing or non-numeric
            // value becomes 0.
            LoginUser.SetCacheInfo(isAdmin == 1);
            string homeUrl=LoginUser.GetHomeUrl(shopId);
            // toPath replaces the home URL only when it is non-blank after trimming and passes
            // IsLocalUrl.
            if (!string.IsNullOrWhiteSpace(toPath) && IsLocalUrl(toPath.Trim()))
            {
                homeUrl = toPath.Trim();
            }
            Response.Redirect(homeUrl);
        }

        private static bool IsLocalUrl(string url)
        {
            if (url.StartsWith("//") || url.StartsWith("/\\") || url.StartsWith("\\"))
            {
                return false;
            }
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Relative, out uri))
            {
                return true;
            }
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                && string.Equals(uri.Host, HttpContext.Current.Request.Url.Host, StringComparison.OrdinalIgnoreCase);
        }
    }
}

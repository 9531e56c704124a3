/*
 * Page base class for customer pages that checks the customer's login in OnPreInit, before the
 * page's own lifecycle runs. A customer who is, or can be, logged in continues, unless IsFZ()
 * holds, in which case the request is redirected to NotSupport.aspx. Without a login, the response
 * is replaced by an expiry message, optionally followed by a script that sends the top frame to
 * returnUrl.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;
using RALDALIN.Client.Business;
using RALDALIN.Client.Infrastructure;
namespace RALDALIN.Client.UI.Utils
{
    /// <summary>
    /// 通用Page基类
    /// </summary>
    public class BaseCustomerPage : System.Web.UI.Page
    {
        protected override void OnPreInit(EventArgs e)
        {
            // toLogin runs before base.OnPreInit, so a failed login ends the response before any
            // page code executes.
            toLogin();
            base.OnPreInit(e);
        }

        /// <summary>
        /// 返回地址只允许http/https或相对地址
        /// </summary>
        private static bool IsSafeReturnUrl(string url)
        {
            if (url.StartsWith("/"))
                return true;
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri))
                return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
            return Uri.IsWellFormedUriString(url, UriKind.Relative);
        }

        /// <summary>
        /// 重新登录,如果登录失败则跳往登录页面
        /// </summary>
        private void toLogin()
        {
            // The session is cleared on every request, and only then is LoginCustomer consulted.
            WebHelper.ClearSession();

            string returnUrl = WebHelper.GetRequestParam("returnUrl");
            if (LoginCustomer.getInfo != null)
            {
                if (LoginCustomer.IsFZ())
                {
                    // Response.Redirect(string) ends the response, so the following return is
                    // reached only when IsFZ() is false.
                    HttpContext.Current.Response.Redirect("/Customer/NotSupport.aspx?returnUrl=" + HttpUtility.UrlEncode(returnUrl));
                }
                return;
            }
            if (LoginCustomer.ReSetLoginInfo())
            {
                if (LoginCustomer.IsFZ())
                {
                    HttpContext.Current.Response.Redirect("/Customer/NotSupport.aspx?returnUrl=" + HttpUtility.UrlEncode(returnUrl));
                }
                return;
            }
            // An empty or rejected returnUrl gets only a plain message. JavaScriptStringEncode
            // escapes quotes in the accepted URL before it goes inside the script's string
            // literal.
            if (string.IsNullOrEmpty(returnUrl) || !IsSafeReturnUrl(returnUrl))
            {
                Response.Clear();
                Response.Write("<div>登录过期</div>");
            }
            else
            {
                Response.Write("<div>登录过期！将返回原有系统</div><script>top.location.href='" + HttpUtility.JavaScriptStringEncode(returnUrl) + "'</script>");
            }
            Response.End();
        }
    }
}

/*
 * Base class for session-enabled HTTP handlers that serve a logged-in customer. ProcessRequest
 * first requires LoginCustomer info. If that info is absent and cannot be restored, it writes a
 * JSON error with code -1 and stops. Otherwise it dispatches on the "mth" request parameter to the
 * subclass method of that name, or falls back to the abstract handler.
 */
using System.Web;
using System.Reflection;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.UI.Utils
{
    public abstract class BaseCustomerHandler : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        public static object _lock = new object();

        public abstract void handler(HttpContext context);
        public void ProcessRequest(HttpContext context)
        {
            // Because of the short-circuit, ReSetLoginInfo is attempted only when no customer info
            // is loaded yet.
            if (LoginCustomer.getInfo == null && !LoginCustomer.ReSetLoginInfo())
            {
                WebHelper.ResponseWrite(new { code = -1, message = "未登录" }.GetJsonByObj(), true);
                return;
            }

            string mth = WebHelper.GetRequestParam("mth");

            // GetMethod searches the runtime subclass for a public method with exactly this
            // case-sensitive name. Invoke passes no arguments, so the matched method must be
            // parameterless.
            MethodInfo method = this.GetType().GetMethod(mth);
            if (method != null)
            {
                method.Invoke(this, null);
            }
            else
            {
                handler(context);
            }
           
        }
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 获取当前店铺的系统配置
        /// </summary>
        protected RaldalinConfig GetRaldalinConfig()
        {
            // The shop id, as a string, selects both the shop's database and the config row read
            // from it.
            var db = DataBaseHelper.GetDB(LoginCustomer.getInfo.shopId.ToString());
            RaldalinDal regDal = new RaldalinDal();
            return regDal.GetRaldalinConfig(db, LoginCustomer.getInfo.shopId.ToString());
        }
    }
}

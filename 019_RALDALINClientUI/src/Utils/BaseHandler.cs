/*
 * Base class for session-enabled JSON handlers that require a logged-in user. ProcessRequest
 * checks the login and the shop settings, records an operation log, and then calls the subclass
 * method named by the "mth" parameter, or handler() when no method matches. Results go out as
 * {code:0,result} through write, and failures as {code,message} through writeError. ApiException
 * codes pass through unchanged; any other exception is logged and reported with code -1. Further
 * helpers read the shop's RaldalinConfig, lazily load the extended config list, and report which
 * price fields the current ERP type has.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Reflection;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.UI.API;
namespace RALDALIN.Client.UI.Utils
{
    /// <summary>
    /// 基础一般处理程序 需要登录
    /// </summary>
    public abstract class BaseHandler : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        public static object _lock = new object();

        /// <summary>
        /// Set at the start of each request. Since IsReusable is false, the instance is not pooled,
        /// so this holds the current request's context.
        /// </summary>
        protected HttpContext  currentctx;

        /// <summary>
        /// The default does nothing, so a request whose mth matches no public method produces no
        /// output unless a subclass overrides this.
        /// </summary>
        public virtual void handler(HttpContext context) { }
        public void ProcessRequest(HttpContext context)
        {
            currentctx = context;
            // mth is read outside the try so that the general catch can include it in the log
            // caption.
            string mth = WebHelper.GetRequestParam("mth");
            // Response.End and Response.Redirect raise ThreadAbortException. Its empty catch
            // clause keeps that exception from being turned into an error response on top of
            // output already written.
            try
            {
                // Login failure becomes an ApiException with code 88888888, which the first catch
                // sends to the client through writeError.
                if (LoginUser.getInfo == null && !LoginUser.ReSetLoginInfo(true))
                {
                    throw new ApiException(88888888);
                }
                if (!new BasePage().checkSettingPage())
                {
                    // Passing true makes toSettingPage throw ApiException codes instead of
                    // redirecting, so handler clients receive JSON.
                    new BasePage().toSettingPage(true);
                }
                RaldalinOperationHelper.recordOperatLog();

                // If mth is null, Trim throws a NullReferenceException, which the general catch
                // logs and reports as code -1.
                MethodInfo method = GetType().GetMethod(mth.Trim());
                if (method != null)
                {
                    method.Invoke(this, null);
                }
                else
                {
                    handler(context);
                }
            }
            catch (ApiException ex)
            {
                writeError(ex.ErrorCode, ex.Message);
            }
            catch (System.Threading.ThreadAbortException)
            {
                
            }
            catch (Exception ex)
            {
                // Reflection wraps exceptions from the invoked method in
                // TargetInvocationException, so the inner ApiException is unwrapped here. The
                // check is an exact type comparison, so subclasses of ApiException fall through to
                // the logging path.
                if (ex.InnerException != null && ex.InnerException.GetType() == typeof(ApiException))
                {
                    var apiEx = (ApiException)ex.InnerException;
                    writeError(apiEx.ErrorCode, apiEx.Message);
                    return;
                }

                // The client sees the inner exception's message when there is one, e.g. the real
                // error behind a reflection wrapper.
                string errMsg = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                var logger = LogHelper.GetLogger();
                logger.Caption = string.Format("==执行{0}方法失败shopid:{1}==", mth, LoginUser.getLoginShopId);
                logger.Content.AppendNewLine(errMsg);
                logger.WriteTraceLog(ex.InnerException ?? ex);
    
                writeError(-1, errMsg);
            }
        }

        /// <summary>
        /// isEnd false lets the caller keep writing to the response after the envelope.
        /// </summary>
        public void write(object result, bool isEnd=true)
        {
            WebHelper.ResponseWrite(new { code = 0, result = result }.GetJsonByObj(), isEnd);
        }

        public void writeError(int code, string msg)
        {
            // isEnd is passed as true, so each error response is meant to be the last write.
            WebHelper.ResponseWrite(new {code= code, message =msg}.GetJsonByObj(), true);
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 获取调试信息
        /// </summary>
        public bool isDebug
        {
            get
            {
                // The comparison is case-insensitive, so "True" and "TRUE" both enable debug mode.
                return WebConfigHelper.GetSiteAppSetting("isdebug").ToLower() == "true";
            }
        }

        /// <summary>
        /// 获取当前店铺的系统配置
        /// </summary>
        protected virtual RaldalinConfig GetRaldalinConfig()
        {
            return GetRaldalinConfig(LoginUser.getLoginShopId);
        }

        /// <summary>
        /// The config is read from the supplied database, but the shop id used in the query is
        /// still the logged-in shop.
        /// </summary>
        protected virtual  RaldalinConfig GetRaldalinConfig(IDataBase db)
        {
            RaldalinDal regDal = new RaldalinDal();
            return regDal.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
        }

        protected virtual RaldalinConfig GetRaldalinConfig(int shopId)
        {
            var db = DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal regDal = new RaldalinDal();
            return regDal.GetRaldalinConfig(db, shopId.ToString());
        }

        /// <summary>
        /// Cached per handler instance, which means per request. A null result is not cached and
        /// triggers a new query on the next read.
        /// </summary>
        List<RaldalinExtConfig> _raldalinExtConfigList;
        public List<RaldalinExtConfig> RaldalinExtConfigList
        {
            get
            {
                if (_raldalinExtConfigList != null)
                {
                    return _raldalinExtConfigList;
                }
       
                var db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
                RaldalinDal regDal = new RaldalinDal();
                _raldalinExtConfigList = regDal.GetRaldalinExtConfigList(db, Convert.ToInt32(LoginUser.getLoginShopId));
                return _raldalinExtConfigList;
            }
            set { _raldalinExtConfigList = value; }
        }

        /// <summary>
        /// 获取是否有批发价
        /// </summary>
        /// <returns></returns>
        protected bool getIsPrice()
        {
            // This handler-side rule excludes one ERP type. BasePage.getIsPrice instead allows a
            // listed set of LoginUser types.
            if (LoginUser.GetErpType() == EnumErpType.YonyouU8pNet)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取是否有吊牌价
        /// </summary>
        /// <returns></returns>
        protected bool getIsMktPrice()
        {
            if (LoginUser.GetErpType() == EnumErpType.YonyouU8pNet)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取是否有成本价
        /// </summary>
        /// <returns></returns>
        protected bool getIsCostPrice()
        {
            EnumErpType erpType = LoginUser.GetErpType();
            // Four ERP types have no cost price here; every other type reports true.
            if (erpType == EnumErpType.Feizhu || erpType == EnumErpType.WangDingYT || erpType == EnumErpType.XiaoYunOld || erpType == EnumErpType.YonyouU8pNet)
            {
                return false;
            }
            return true;
        }
       
    }
}

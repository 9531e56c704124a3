/*
 * Runs the HTTP handler pipeline for certificate-signed open-platform calls: ProcessRequest
 * validates the request signature, calls the subclass's Load, and turns any exception into a JSON
 * error response. Validation looks up the caller by accessToken, signs the request parameters with
 * that caller's appsercet and compares the result with the Sign parameter. The caller found this
 * way is stored in the user field for Load to use. ResponseError, ResponseMsg and ResponseObj each
 * pass their JSON through APILog before writing it. For WMS and stop-bill methods, APILog may push
 * a failure message and queues a database log entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.MyDBHelper;

/// <summary>
/// 类说明：开放平台API接口（需要证书认证）
/// </summary>
namespace RALDALIN.Client.UI.API
{
    /// <summary>
    /// Subclasses implement Load and can answer through ResponseMsg, ResponseObj or ResponseError;
    /// the user and shopId fields hold per-request state.
    /// </summary>
    public abstract class SecurityCertificateApiBase : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// Set by CreateSign(string) before the signature result is checked, so it is filled even
        /// when valite then throws for a mismatch.
        /// </summary>
        protected RaldalinUserResult user;
        /// <summary>
        /// Passed by every response method to APILog as the shop the log entry belongs to.
        /// </summary>
        protected int shopId;

        /// <summary>
        /// 打开请求方法
        /// </summary>
        public abstract void Load();
        
        #region 接口
        /// <summary>
        /// 设置 <see cref="T:System.Web.UI.HttpContextBase"></see> 对象，该对象提供对用于为 HTTP 请求提供服务的服务器特定方法的引用。
        /// </summary>
        /// <param name="context">一个 <see cref="T:System.Web.UI.HttpContextBase"></see> 对象，它指向提供对用于为 HTTP 请求服务的服务器方法的引用。</param>
        ///
        public void ProcessRequest(HttpContext context)
        {
            // valite either returns true or throws, so Load runs only for a signed request and
            // every failed check lands in the ApiException catch below.
            try
            {
                if (valite())
                {
                    Load();
                }
            }
            catch (ApiException entity)
            {
                ResponseError(entity.ErrorCode, entity.Message);
            }
            catch (Exception entity)
            {
                // Any other exception is matched on the exact runtime type of its InnerException
                // (GetType() ==). A subclass of a listed type, or an exception with no inner one,
                // falls through to the generic message at the end.
                if (entity.InnerException != null)
                {
                    if (entity.InnerException.GetType() == typeof(ApiException)) {
                        ApiException ex = (ApiException)entity.InnerException;
                        ResponseError(ex.ErrorCode, ex.Message);
                        return;
                    }
                    // NotImplementedException and BusinessException carry no error code of their
                    // own here and are reported as -10000000.
                    if (entity.InnerException.GetType() == typeof(NotImplementedException)) {
                        NotImplementedException ex = (NotImplementedException)entity.InnerException;
                        ResponseError(-10000000, ex.Message);
                        return;
                    }
                    if (entity.InnerException.GetType() == typeof(RALDALIN.Client.Business.Sync.CustomEx.CustomReportException)) {
                        RALDALIN.Client.Business.Sync.CustomEx.CustomReportException ex = (RALDALIN.Client.Business.Sync.CustomEx.CustomReportException)entity.InnerException;
                        ResponseError(ex.ErrorCode, ex.Message);
                        return;
                    }
                    if (entity.InnerException.GetType() == typeof(RALDALIN.Client.Business.Sync.CustomEx.BusinessException)) {
                        RALDALIN.Client.Business.Sync.CustomEx.BusinessException ex = (RALDALIN.Client.Business.Sync.CustomEx.BusinessException)entity.InnerException;
                        ResponseError(-10000000, ex.Message);
                        return;
                    }

                    // WMSException is the only case that also passes an ERP bill number, which
                    // ResponseError adds to the reply under ext.
                    if (entity.InnerException.GetType() == typeof(RALDALIN.Client.Business.Sync.CustomEx.WMSException))
                    {
                        RALDALIN.Client.Business.Sync.CustomEx.WMSException ex = (RALDALIN.Client.Business.Sync.CustomEx.WMSException)entity.InnerException;
                        ResponseError(ex.ErrorCode, ex.Message, ex.ErpBillCode);
                        return;
                    }
                    
                    if (entity.InnerException.GetType() == typeof(Exception)) {
                        Exception ex = entity.InnerException;
                        // Long messages are cut: a 250-character message becomes its first 199
                        // characters plus "...", 202 characters in all; a message of 200
                        // characters or fewer is sent unchanged.
                        ResponseError(-1, ex.Message.Length > 200 ? ex.Message.Substring(0, 199) + "..." : ex.Message);
                        return;
                    }
                }
                // Reached for any unmatched inner type and for exceptions with no inner exception.
                ResponseError(-1, "星桥公共接口系统开小差中！");
            }
        }

        /// <summary>
        /// 输出Log日志
        /// </summary>
        /// <param name="tit">标题</param>
        /// <param name="logStr">日志字符串</param>
        /// <param name="ex">异常</param>
        protected void WriteLog(string tit, string logStr, Exception ex)
        {
            // Builds one error-level entry: the caption wraps the title in dashes, so "Sync"
            // becomes "---Sync---", and a trace is added only when ex is not null.
            ILog log = LogHelper.GetLogger();
            log.Caption = "---" + tit + "---";
            log.Content.AppendNewLine(logStr);
            if (ex != null)
            {
                log.WriteTraceLog(ex);
            }
            log.WriteLog(LogType.Error);
        }

        #endregion

        public bool IsReusable
        {
            get
            {
                // False keeps ASP.NET from reusing one handler instance across requests, which
                // matters because user and shopId are instance fields filled per request.
                return false;
            }
        }

        /// <summary>
        /// 验证API请求是否合法
        /// </summary>
        /// <returns>返回验证结果</returns>
        protected virtual bool valite()
        {
            // Error codes follow the order of the checks: 4 when Sign is missing, 3 (from
            // CreateSign) when the token is missing or unknown, 1 when the computed signature
            // differs.
            string sign = WebHelper.GetRequestParam("Sign");
            if (string.IsNullOrEmpty(sign))
            {
                throw new ApiException(4);
            }

            if (!CreateSign(sign))
            {
                throw new ApiException(1);
            }

            return true;
        }

        /// <summary>
        /// API签名验证
        /// </summary>
        /// <param name="sign">API签名字符串</param>
        /// <returns>返回验证结果</returns>
        protected bool CreateSign(string sign)
        {
            // Resolves the caller through APIBase's token cache; its appsercet is the key that the
            // request parameters are signed with.
            string token = WebHelper.GetRequestParam("accessToken");
            if (string.IsNullOrEmpty(token))
            {
                throw new ApiException(3);
            }
            APIBase baseApi = new APIBase();
            RaldalinUserResult t_user = baseApi.GetUserByCacheToken(token);
            if (t_user == null)
            {
                throw new ApiException(3);
            }
            string Secret = t_user.appsercet;
            string[] p = WebHelper.GetAllParamData("sign");
            // The request is accepted only when SignHelper.Sign over the parameter array returned
            // for "sign" equals the supplied Sign exactly (string.Compare returns 0).
            bool b = string.Compare(SignHelper.Sign(p, Secret), sign) == 0;
            user = t_user;
            return b;
        }

        /// <summary>
        /// Variant for callers that already hold the secret: it throws ApiException(1) on a
        /// mismatch instead of returning false, so it only ever returns true.
        /// </summary>
        protected bool CreateSign(string sign, string Secret)
        {
            string[] param = WebHelper.GetAllParamData("sign");
            bool b = string.Compare(SignHelper.Sign(param, Secret), sign) == 0;
            if (!b)
            {
                string signStr = SignHelper.getSignStr(param, Secret);
                throw new ApiException(1);
            }
            return b;
        }


        #region 请求错误代码
        /// <summary>
        /// 返回请求错误代码
        /// </summary>
        /// <param name="errorCode">错误代码</param>
        /// <param name="errorMsg">错误说明</param>
        /// <param name="erpBillCode">erp系统下单错误才返回此参数</param>
        public virtual void ResponseError(int errorCode, string errorMsg, string erpBillCode = "")
        {
            // Two reply shapes: with an empty erpBillCode the JSON is {errorCode, errorMsg};
            // otherwise it adds ext: {erpBillCode}. The reply is logged before it is written, and
            // APILog catches its own exceptions, so the write below still happens.
            object obj = null;
            if (erpBillCode.IsNullOrEmpty())
            {
                obj = new { errorCode = errorCode, errorMsg = errorMsg };
            }
            else
            {
                obj = new { errorCode = errorCode, errorMsg = errorMsg, ext = new { erpBillCode = erpBillCode } };
            }
            //ApiLog
            APILog(shopId, obj.GetJsonByObj(), errorCode);
            WebHelper.writJsonByObj(obj);
        }
        #endregion
        #region 请求返回信息
        /// <summary>
        /// 请求成功的返回方法
        /// </summary>
        /// <param name="obj">要返回的数据对象</param>
        public virtual void ResponseMsg(object obj)
        {
            // Success replies are wrapped as {code: 200, data: obj} and logged with code 200.
            object objResult = new { code = 200, data = obj };
            APILog(shopId, objResult.GetJsonByObj(), 200);
            WebHelper.writJsonByObj(objResult);
        }
        public virtual void ResponseObj(object obj)
        {
            // Writes obj unwrapped, and logs it with code 0, so it never triggers the failure push
            // in APILog.
            APILog(shopId, obj.GetJsonByObj(), 0);
            WebHelper.writJsonByObj(obj);
        }
        #endregion

        #region APILog
        /// <summary>
        /// Logging is best effort: the whole body is inside a try whose catch discards the
        /// exception, so no logging or push failure reaches the caller's response.
        /// </summary>
        protected void APILog(int shopId, string result, int code)
        {
            try
            {
                string data = WebHelper.GetRequestParam("data");
                string wmsBillNo = "", erpBillNo = "";
                string method = WebHelper.GetRequestParam("method");
                // Pulls the WMS and ERP bill numbers out of the request's "data" JSON, whose shape
                // depends on the method; any method not listed leaves both numbers empty.
                switch (method)
                {
                    case "LANMENEX.WMS.CallBack"://单据回写
                        RALDALIN.Client.Model.APIParam.ParamCallBack callBack = data.ParseFormJson<RALDALIN.Client.Model.APIParam.ParamCallBack>();
                        wmsBillNo = callBack.WMSBillNo;
                        erpBillNo = callBack.ERPBillNo;
                        break;
                    case "LANMENEX.WMS.AddInventoryBill"://盘赢盘亏
                        RALDALIN.Client.Model.APIParam.ParamInventoryBill ibill = data.ParseFormJson<RALDALIN.Client.Model.APIParam.ParamInventoryBill>();
                        wmsBillNo = ibill.WMSBillNo;
                        erpBillNo = ibill.ERPBillNo;
                        break;
                    case "LANMENEX.Order.StopBill"://停用单据通知
                        RALDALIN.Client.Model.LANMENEX.StopBillParam stopBillParam= data.ParseFormJson<RALDALIN.Client.Model.LANMENEX.StopBillParam>();
                        erpBillNo = stopBillParam.billNo;
                        break;
                    case "LANMENEX.WMS.AddSale":
                    case "LANMENEX.WMS.AddSaleOrder":
                    case "LANMENEX.WMS.AddSaleBack":
                    case "LANMENEX.WMS.AddBuy":
                    case "LANMENEX.WMS.AddBuyBack":
                    case "LANMENEX.WMS.AddReportOverflow":
                    case "LANMENEX.WMS.AddLossReport":
                    case "LANMENEX.WMS.AddOtherInBill":
                    case "LANMENEX.WMS.AddOtherOutBill":
                        RALDALIN.Client.Model.APIParam.ParamAddCallBack addCallBack = data.ParseFormJson<RALDALIN.Client.Model.APIParam.ParamAddCallBack>();
                        wmsBillNo = addCallBack.WMSBillNo;
                        erpBillNo = addCallBack.ERPBillNo;
                        break;
                    case "LANMENEX.WMS.AddPaymentBill":
                        RALDALIN.Client.Model.APIParam.ParamPayBill payBill = data.ParseFormJson<RALDALIN.Client.Model.APIParam.ParamPayBill>();
                        wmsBillNo = payBill.WMSBillNo;
                        // Several ERP bills are joined with commas, so entries X1 and X2 give
                        // "X1,X2"; a null or empty list gives "".
                        erpBillNo = payBill.ERPBillNos != null && payBill.ERPBillNos.Count > 0 ? string.Join(",", payBill.ERPBillNos.Select(p => p.erpBillNo)) : "";
                        break;
                    case "LANMENEX.WMS.SetBillStatus":
                        var billStatus = data.ParseFormJson<RALDALIN.Client.Model.LANMENEX.BillStatusParam>();
                        // Bill-status updates identify only the ERP-side bill.
                        wmsBillNo = "";
                        erpBillNo = billStatus.BillNo;
                        break;
                }
                var ip = WebHelper.GetAddressIP();
                var url = HttpContext.Current.Request.Url;
                var strUrl = url.Scheme + "://" + url.Authority + url.AbsolutePath;

                var bodyParam = WebHelper.GetReqBodyCtx;
                // From here data holds what gets logged: the raw request body, or the URL query
                // string when the body is empty.
                data = bodyParam.IsNullOrEmpty() ? url.Query : bodyParam;

                // Only methods passing isWriteWMSLog are pushed or stored. Negative codes, such as
                // the -1 and -10000000 set by ProcessRequest, also send a failure message. That
                // push runs synchronously, before the log entry is queued.
                if (isWriteWMSLog(method))
                {
                    if (code < 0) 
                    {
                        IDataBase idb = DataBaseHelper.GetDB(shopId.ToString());
                        RaldalinDal raldalinDal = new RaldalinDal();
                        RaldalinConfig config = raldalinDal.GetRaldalinConfig(idb, shopId.ToString());
                        RALDALIN.Client.Business.Sync.Utils.MsgPushHelper.instance(config).SendCallBackBillFail(shopId, erpBillNo, wmsBillNo, result, config.shopName);
                    }
                    // The database write runs on a thread-pool thread, using the locals computed
                    // above rather than reading from the request.
                    System.Threading.ThreadPool.QueueUserWorkItem(_ =>
                    {
                        AddAPILog(shopId, wmsBillNo, erpBillNo, strUrl, data, method, result, ip,code);
                    });
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// 是不是抓取WMS接口请求日志
        /// </summary>
        /// <param name="method"></param>
        /// <returns></returns>
        private bool isWriteWMSLog(string method)
        {
            // Prefix test against two entries, so "LANMENEX.WMS.AddSale" and
            // "LANMENEX.Order.StopBill" match while "LANMENEX.Order.Other" does not.
            var conditions = new List<string>();
            conditions.Add("LANMENEX.WMS");
            conditions.Add("LANMENEX.Order.StopBill");

            foreach (var item in conditions)
            {
                // Prefix match: any method starting with "LANMENEX.WMS" counts.
                if (method.StartsWith(item))
                {
                    return true;
                }
            }
            return false;
        }

        //接口日志
        private void AddAPILog(int shopId, string wmsBillNo, string erpBillNo, string url, string data, string method, string result, string ip,int code)
        {
            // Runs on the worker thread queued by APILog; an insert failure is dropped and nothing
            // is reported back.
            QCTAPILogDal logDal = new QCTAPILogDal();
            try
            {
                logDal.AddAPILog(shopId, wmsBillNo, erpBillNo, url, data, method, result, ip, code);
            }
            catch
            {

            }
        }
        #endregion APILog

        public bool IsDebug
        {
            get
            {
                // True only when the site's "isdebug" app setting equals "true" ignoring case, so
                // "True" and "TRUE" also count.
                return WebConfigHelper.GetSiteAppSetting("isdebug").ToLower() == "true";
            }
        }

    }
}

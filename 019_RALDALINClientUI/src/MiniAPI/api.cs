/*
 * Session-aware HTTP handler that dispatches mini-program calls. The "Class.Method" name comes
 * from the x-target-method header, and the JSON body is passed as the parameter. The call is made
 * through Factory.InvokeStartBase with the class prefixed by "MiniAPI.". Success is written as
 * {errorCode 0, errorMsg "", result}, and any exception as {errorCode, errorMsg}. LoginHandler
 * derives from this class.
 */
using System;
using System.Text;
using System.Web;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.UI.Models.MiniApi;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.UI.API;
using System.Web.SessionState;
using System.IO;

namespace RALDALIN.Client.UI.MiniAPI
{
    public class api : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// Writes only errorCode and errorMsg; erpBillCode is not included in the output.
        /// </summary>
        public virtual void ResponseError(int errorCode, string errorMsg, string erpBillCode = "")
        {
            WebHelper.writJsonByObj(new
            {
                errorCode = errorCode,
                errorMsg = errorMsg
            }, false);

        }

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                // A missing header gives "", which splits into one part and is rejected below.
                string targetMethod = GetMethodFromHeader(context);

                string param = GetBodyWebParam();
                //是否是直接的方法调用

                var values = targetMethod.Split('.');
                // "DataQueryHandler.GetProductRelation" splits into two parts and targets
                // MiniAPI.DataQueryHandler; "A" or "A.B.C" is rejected.
                if (values.Length != 2)
                    throw new ApiException("不支持接口类型:" + targetMethod);

                var result = Factory.InvokeStartBase("MiniAPI." + values[0], values[1], param);
                WebHelper.writJsonByObj(new
                {
                    errorCode = 0,
                    errorMsg = "",
                    result = result
                }, false);

            }
            catch (Exception ex)
            {

                // An ApiException wrapped as the inner exception keeps its own ErrorCode; any
                // other failure, including the unwrapped ApiException thrown above, is reported as
                // -1 with its message.
                if (ex.InnerException != null && ex.InnerException is ApiException)
                {
                    ApiException ap = (ApiException)ex.InnerException;

                    ResponseError(ap.ErrorCode, ap.Message);
                    return;
                }

                ResponseError(-1, ex.Message);
            }
        }

        protected string GetBodyWebParam()
        {
            if (HttpContext.Current == null ||
                HttpContext.Current.Request == null)
                return string.Empty;

            var context = HttpContext.Current;

            string body;
            // Exact string comparison, so "application/json; charset=utf-8" or any other content
            // type gives an empty body.
            if (context.Request.ContentType == "application/json")
            {

                // The body is always decoded as UTF-8.
                using (var sr = new StreamReader(context.Request.InputStream, System.Text.Encoding.UTF8))
                {
                    body = sr.ReadToEnd();
                }
            }
            else
            {
                return String.Empty;
            }
            return body;
        }

        protected string GetMethodFromHeader(HttpContext context)
        {
            return context.Request.Headers.Get("x-target-method") ?? "";
        }

        public bool IsReusable
        {
            get
            {
                // Returning false means ASP.NET does not reuse one handler instance across
                // requests.
                return false;
            }
        }
    }
}

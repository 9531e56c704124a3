/*
 * Shared plumbing for signed JSON POST calls to the service. Subclasses set apiUrl, shopId, appId
 * and secret, may add one-off headers, and then call SumbitToServer with a path and a body. post
 * builds the URL, takes the Authorization value from the overridable GetAuthorization, signs the
 * request through SymeViaSignHelper, and sends it on a new HttpClient stored in the http field.
 * HttpClient reports timeouts, web exceptions and successful bodies back through delegates bound
 * to the virtual timeOutLog, writeLogWebEx and successCallback. Exceptions raised while posting
 * are caught and returned as a result object with success set to false.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK.SymeVia.Result;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.SDK.SymeVia
{
    public abstract class SymeViaHttpRequestBase
    {
        /// <summary>
        /// 请求的api地址
        /// </summary>
        protected string apiUrl = "";

        /// <summary>
        /// 网店ID
        /// </summary>
        protected int shopId;

        /// <summary>
        /// 应用ID
        /// </summary>
        protected string appId = "";

        /// <summary>
        /// 云端应用秘钥，签名时使用
        /// </summary>
        protected string secret = "";

        /// <summary>
        /// 请求网络的超时时间
        /// </summary>
        protected int TimeOut = 30000;

        /// <summary>
        /// 自定义向接口传参的header
        /// </summary>
        protected Dictionary<string, string> headers;

        /// <summary>
        /// Adds or overwrites a header for the next SumbitToServer call only, because that call's
        /// finally block replaces the dictionary; the dictionary is created on first use.
        /// </summary>
        protected void AddCustomHead(string key, string value)
        {
            if (headers == null)
                headers = new Dictionary<string, string>();
            if (headers.ContainsKey(key))
                headers[key] = value;
            else
                headers.Add(key, value);
        }

        protected void ClearCustomHead()
        {
            headers = new Dictionary<string, string>();
        }

        /// <summary>
        /// 构造访问服务端的url
        /// </summary>
        /// <returns></returns>
        private string buildUrl(string path)
        {
            // Plain concatenation with no separator handling, so a trailing slash on apiUrl
            // followed by a path starting with a slash gives a doubled slash.
            var resultUrl = new System.Text.StringBuilder();
            resultUrl.Append(apiUrl);
            resultUrl.Append(path);
            return resultUrl.ToString();
        }

        /// <summary>
        /// A new instance is created for every request, and it is kept in this field so that
        /// writeErrorLog can report http.Url after the call.
        /// </summary>
        protected HttpClient http;

        protected SymeViaHttpRequestBase() { }

        /// <summary>
        /// 获取API授权Token，需要有Database、ShopId、AppId、Secret等内容
        /// </summary>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        protected virtual string GetAuthorization()
        {
            // Only SymeViaSDK overrides this; SymeViaTokenSDK sends its own request without
            // calling it.
            throw new NotImplementedException();
        }

        /// <summary>
        /// 服务端请求通用方式
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="path"></param>
        /// <param name="postParam"></param>
        /// <returns></returns>
        protected T SumbitToServer<T>(string path, object postParam)
            where T : SymeViaBaseResult, new()
        {
            try
            {
                return post<T>(path, postParam);
            }
            catch (Exception ex)
            {
                // Everything thrown inside post lands here, including token-fetch errors from
                // GetAuthorization and JSON parse errors; the body is logged, and the caller gets
                // success false, code -1 and the exception message.
                var msg = "postParam=" + postParam.GetJsonByObj();
                writeErrorLog(ex, msg);
                T result = new T();
                result.message = ex.Message;
                result.success = false;
                result.code = -1;
                return result;
            }
            finally
            {
                // Runs after success and failure alike, so custom headers never carry over to the
                // following request.
                ClearCustomHead();
            }
        }

        /// <summary>
        /// post方法
        /// </summary>
        private T post<T>(string path, object postParam)
            where T : SymeViaBaseResult, new()
        {
            string url = buildUrl(path);
            // The lower-case GUID becomes X-Nonce, and it and the timestamp are both part of the
            // signed string, so each request gets a new signature.
            var requestId = Guid.NewGuid().ToString().ToLower();
            var timestamp = DateTime.Now.ToTimeStamp(true).ToString();
            // The signature covers the JSON text from GetJsonByObj of the same postParam that is
            // handed to HttpClient as JSONData below.
            var sign = SymeViaSignHelper.GetSign(timestamp, requestId, postParam.GetJsonByObj(), secret);
            http = new HttpClient(url);

            // The token is looked up on every request, so a token removed from the cache after an
            // expiry response is fetched again on the next call.
            http.header.Add("Authorization", GetAuthorization());
            http.header.Add("X-ShopId", shopId.ToString());
            http.header.Add("X-App-Id", appId);
            http.header.Add("X-Timestamp", timestamp);
            http.header.Add("X-Nonce", requestId);
            http.header.Add("X-Signature", sign);
            //设置header信息
            if (headers != null &&
                headers.Count > 0)
            {
                // Custom headers are added after the six fixed ones.
                foreach (var key in headers.Keys)
                {
                    http.header.Add(key, headers[key]);
                }
            }
            http.Timeout = TimeOut;

            // An empty or missing WebProxy app setting means no proxy; the true argument makes
            // local addresses bypass the proxy.
            var webProxy = WebConfigHelper.GetAppSetting("WebProxy");
            if (!string.IsNullOrEmpty(webProxy)) http.webProxy = new System.Net.WebProxy(webProxy, true);

            http.IsJSON = true;
            http.Verb = HttpVerb.POST;
            http.JSONData = postParam;
            http.writeLogByTimeoutgDg = new HttpClient.writeLogByTimeoutDelegate(timeOutLog);
            http.writeLogDg = new HttpClient.writeLogDelegate(writeLogWebEx);
            http.successCallbackDg = new HttpClient.successCallbackDelegate(successCallback);
            string res = http.GetString();
            // A parse failure here propagates to the catch in SumbitToServer.
            return res.ParseFormJson<T>();

        }

        protected void timeOutLog()
        {
            writeLog("服务端超时");
        }
        protected virtual void writeLogWebEx(System.Net.WebException res)
        {
            writeErrorLog(res);
        }
        protected virtual void successCallback(string str)
        {
        }

        private void writeLog(string str)
        {
            // Serializes log writes made through this instance.
            lock (this)
            {
                var log = LogHelper.GetLogger();
                log.Caption = str;
                log.WriteLog(LogType.Warn);
            }
        }
        protected void writeErrorLog(Exception ex, string msg = null)
        {
            lock (this)
            {
                ILog log = new LogHelper();
                log.Caption = "请求接口失败";
                var content = new StringHelper();
                // http.Url is the URL of the most recent request this instance built.
                content.Append("请求地址：" + http.Url);
                if (!string.IsNullOrEmpty(msg)) content.Append(msg);
                log.Content = content;
                if (ex != null) log.WriteTraceLog(ex);
            }
        }

    }
}

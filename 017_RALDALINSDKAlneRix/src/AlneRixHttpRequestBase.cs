/*
 * Posts JSON requests to a remote API and returns the reply as text or as a typed object. Each
 * call builds the URL from APIUrl and a method path, sets up a new client with an optional proxy,
 * attaches three overridable callbacks and returns the response string, which the generic
 * overloads deserialize.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Text;
using System.Net;

namespace RALDALIN.SDK.AlneRix
{
    public class AlneRixHttpRequestBase
    {

        public String Token;
        public String UserName;
        public String APIUrl;
        protected HttpClient http;


        /// <summary>
        /// 客户端统一请求服务端
        /// </summary>

        public String SumbitToServer(String method, object postObj)
        {

            // APIUrl and method must be non-null because both are trimmed, so " base " and
            // "orders/add.do" give "base/orders/add.do".
            string url = string.Format("{0}/{1}", APIUrl.Trim(), method.Trim());
            http = new HttpClient(url);
            // A proxy is set only when the WebProxy app setting is non-empty, and the true
            // argument bypasses it for local addresses.
            string webProxy = WebConfigHelper.GetSiteAppSetting("WebProxy");
            if (!string.IsNullOrEmpty(webProxy))
            {
                http.webProxy = new WebProxy(webProxy, true);
            }
            http.IsJSON = true;
            http.JSONData = postObj;
            http.Verb = HttpVerb.POST;
            // The base versions of these hooks are empty, so subclasses override them to react to
            // errors, timeouts or results.
            http.writeLogDg = new HttpClient.writeLogDelegate(writeLog);
            http.writeLogByTimeoutgDg = new HttpClient.writeLogByTimeoutDelegate(writeLogByTimeout);
            http.successCallbackDg = new HttpClient.successCallbackDelegate(successCallback);
            return http.GetString();
        }


        protected virtual void writeLog(WebException res)
        {
            
        }
        protected virtual void writeLogByTimeout()
        {
           
        }
        protected virtual void successCallback(string result)
        {
            
        }

        public T SumbitToServer<T>(String method, object postObj)
        {
            return SumbitToServer(method, postObj).ParseFormJson<T>();
        }
        public T SumbitToServer<T>(String method)
        {
            return SumbitToServer(method, null).ParseFormJson<T>();
        }

       

    }





}

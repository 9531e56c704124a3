/*
 * Sends one signed JSON POST per call and returns the reply text. SumbitToServer joins APIUrl and
 * the method path and creates a new client, which it stores in the protected http field. It
 * applies an optional proxy from configuration, then sets the appKey, appSecret, timestamp, nonce
 * and signature headers, with SignHelper computing the signature from those same values and the
 * body. The generic overloads parse the reply text with ParseFormJson, and the virtual hooks let
 * subclasses react to errors, timeouts and successes.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Text;

namespace RALDALIN.SDK.SELDAZO
{
    public class SELDAZOHttpRequestBase
    {
        public string AppSecret;

        public string AppId;

        public string APIUrl;

        

        protected HttpClient http;

        public string SumbitToServer(string method, object postObj)
        {
            // One slash is always inserted. For example, APIUrl " base " and method "api/x" give
            // "base/api/x", and a trailing slash on APIUrl would be kept.
            string url = string.Format("{0}/{1}", APIUrl.Trim(), method.Trim());
            http = new HttpClient(url);

            string webProxy = WebConfigHelper.GetSiteAppSetting("WebProxy");
            if (!string.IsNullOrEmpty(webProxy))
            {
                // The second argument makes local addresses bypass the proxy.
                http.webProxy = new System.Net.WebProxy(webProxy, true);
            }
            var timeStamp = DateTimeHelper.ToMilliTimeStamp(DateTime.Now);
            var rd = new Random();
            // The nonce has 11 digits: rd.Next(0, 99999) padded to five digits followed by
            // rd.Next(0, 999999) padded to six. For example, 42 and 7 give "00042000007".
            var randStr
                = rd.Next(0, 99999).ToString("D5")
                + rd.Next(0, 999999).ToString("D6");

            http.IsJSON = true;
            http.JSONData = postObj;
            http.Verb = HttpVerb.POST;

            http.header["apiType"] = "client";

            http.header["appKey"] = AppId;
            http.header["appSecret"] = AppSecret;

            http.header["timestamp"] = timeStamp.ToString();

            http.header["nonce"] = randStr;

            // The signature must use the same timeStamp, randStr and postObj as the headers,
            // because it is computed over those values.
            http.header["signature"] = SignHelper.GetSignature(AppId, AppSecret, timeStamp, randStr, postObj);

            // The default successCallback writes the reply text to LogHelper, and the two error
            // hooks do nothing unless a subclass overrides them.
            http.writeLogDg = writeLog;
            http.writeLogByTimeoutgDg = writeLogByTimeout;


            http.successCallbackDg = successCallback;

            return http.GetString();
        }

        protected virtual void writeLog(System.Net.WebException res)
        {

        }

        protected virtual void writeLogByTimeout()
        {

        }

        protected virtual void successCallback(string result)
        {
            //返回值
            LogHelper.WriteLog(result);
        }

        public T SumbitToServer<T>(string method, object postObj)
        {
           return SumbitToServer(method, postObj).ParseFormJson<T>();
        }

        public T SumbitToServer<T>(string method)
        {
            // With a null body, SignHelper signs only the credentials, the timestamp and the
            // nonce.
            return SumbitToServer(method, null).ParseFormJson<T>();
        }
    }
}

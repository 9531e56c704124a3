/*
 * Sends a request object to APIUrl and returns the response text, which can also be parsed from
 * JSON into a typed result. Credentials and the logging switch are read from application settings
 * on every access, so a configuration change takes effect on the next call. SumbitToServer picks
 * the HTTP verb and body encoding from PostType, attaches an optional proxy and registers the
 * logging callbacks before sending. Each call replaces the shared http field, which
 * successCallback reads, so the logged URL and data belong to the request most recently started on
 * this instance.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Linq;
using System.Text;
using RALDALIN.SDK.RENMETRA.Enum;
using System.Net;

namespace RALDALIN.SDK.RENMETRA
{
    public class RENMETRAHttpRequestBase
    {
        /// <summary>
        /// 连接数据库的对象类别：CS标准、BS标准、CS简易版、BS简易版
        /// </summary>
        public RENMETRAStructureType structureType;
        public string AppKey
        {
            // Returns the CM_AppKey setting when it is not blank and otherwise falls back to the
            // built-in default string. SercretKey below follows the same rule with CM_SercretKey.
            get
            {
                string key = "YOUR_CM_APP_KEY";
                var _key = WebConfigHelper.GetAppSetting("CM_AppKey");
                if (!string.IsNullOrWhiteSpace(_key))
                {
                    key = _key;
                }
                return key;
            }
        }

        public string SercretKey
        {
            get
            {
                string key = "YOUR_CM_SECRET_KEY";
                var _key = WebConfigHelper.GetAppSetting("CM_SercretKey");
                if (!string.IsNullOrWhiteSpace(_key))
                {
                    key = _key;
                }
                return key;
            }
        }

        /// <summary>
        /// RawJson is the default, so unless a subclass changes it, requests are POSTed with the
        /// object serialized as JSON.
        /// </summary>
        protected RALDALIN.SDK.RENMETRA.Enum.RENMETRAPostType PostType = Enum.RENMETRAPostType.RawJson;
        public string ManageName = "GraspCMServerApi";
        public string NewManageName = "GraspCMServerApi.dll";

        public string APIUrl;
        protected RALDALIN.Client.Infrastructure.HttpClient http;

        /// <summary>
        /// 发送请求到服务端
        /// </summary>
        /// <param name="postObj"></param>
        /// <returns></returns>
        public string SumbitToServer(object postObj)
        {
            http = new RALDALIN.Client.Infrastructure.HttpClient(APIUrl);
            //是否使用代理
            var ProxyIP = WebConfigHelper.GetSiteAppSetting("WebProxy");
            if (!string.IsNullOrEmpty(ProxyIP))
            { 
                // The second argument makes requests to local addresses bypass the proxy. When the
                // WebProxy setting is empty or missing, requests go out directly.
                http.webProxy = new WebProxy(ProxyIP, true);
            }
        
            var timestamp = DateTimeHelper.ToMilliTimeStamp(DateTime.Now);
            switch (PostType)
            {
                // UrlQueryParam and form encoding both flatten the object into a dictionary with
                // ToDictionary. The only difference between them is the verb: GET for one, POST
                // for the other.
                case RALDALIN.SDK.RENMETRA.Enum.RENMETRAPostType.UrlQueryParam:
                    var _postDate = postObj.ToDictionary();
                    http.setPostData(_postDate);
                    http.Verb = RALDALIN.Client.Infrastructure.HttpVerb.GET;
                    break;
                case RALDALIN.SDK.RENMETRA.Enum.RENMETRAPostType.x_www_form_urlencoded:
                    var _JsonData = postObj.ToDictionary();
                    http.setPostData(_JsonData);
                    http.Verb = RALDALIN.Client.Infrastructure.HttpVerb.POST;
                    break;
                default:
                    http.IsJSON = true;
                    http.JSONData = postObj;
                    http.Verb = RALDALIN.Client.Infrastructure.HttpVerb.POST;
                    break;
            }
            // The callbacks are attached before GetString runs the request, so any notification it
            // raises reaches the virtual handlers below, which subclasses may override.
            http.writeLogDg = new RALDALIN.Client.Infrastructure.HttpClient.writeLogDelegate(writeLog);
            http.writeLogByTimeoutgDg = new RALDALIN.Client.Infrastructure.HttpClient.writeLogByTimeoutDelegate(writeLogByTimeout);
            http.successCallbackDg = new RALDALIN.Client.Infrastructure.HttpClient.successCallbackDelegate(successCallback);

            return http.GetString();
        }

        /// <summary>
        /// 连接错误
        /// </summary>
        /// <param name="res"></param>
        protected virtual void writeLog(System.Net.WebException res)
        {
            RALDALIN.Client.Infrastructure.LogHelper.WriteLog("CM接口连接错误："+ res.Message);
        }

        protected virtual void writeLogByTimeout()
        {
            RALDALIN.Client.Infrastructure.LogHelper.WriteLog("CM接口连接请求超时");
        }

        /// <summary>
        /// 接口请求
        /// </summary>
        /// <param name="result"></param>
        protected virtual void successCallback(string result)
        {
            // Success logging is off unless the sdklog setting is true. When it is on, it writes
            // the URL, any form data, any JSON body and the raw response, in that order.
            if (!sdklog)
            {
                return;
            }
            RALDALIN.Client.Infrastructure.LogHelper.WriteLog("接口地址：");
            if (http.Url != null)
            {
                RALDALIN.Client.Infrastructure.LogHelper.WriteLog(http.Url);
            }
            if (http.PostingData != null)
            {
                RALDALIN.Client.Infrastructure.LogHelper.WriteLog(http.PostingData.GetJsonByObj());
            }

            if (http.JSONData != null)
            {
                RALDALIN.Client.Infrastructure.LogHelper.WriteLog(http.JSONData.GetJsonByObj());
            }
            RALDALIN.Client.Infrastructure.LogHelper.WriteLog("返回结果：");
            RALDALIN.Client.Infrastructure.LogHelper.WriteLog(result);  
        }

        public T SumbitToServer<T>(object postObj)
        {
            // The raw response string is parsed as JSON into T by ParseFormJson.
            var resString = SumbitToServer(postObj);
            return resString.ParseFormJson<T>();
        }

        /// <summary>
        /// 返回是否打印sdk调试明细
        /// </summary>
        public bool sdklog
        {
            get
            {
                // The value is lowercased before the comparison, so "True" and "TRUE" also turn
                // logging on. Any other value turns it off.
                var sdklog = WebConfigHelper.GetSiteAppSetting("sdklog").ToLower();

                return sdklog == "true";
            }
        }

    }
}

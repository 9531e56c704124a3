using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// HTTP请求客户端：一次 GetString 发出一个请求。
    /// 有表单数据时用 POST；IsJSON 为真时把 JSONData 序列化为JSON作为请求体。
    /// 超时、其他网络错误和成功分别回调 writeLogByTimeoutgDg、writeLogDg、successCallbackDg。
    /// </summary>
    public class HttpClient
    {
        /// <summary>
        /// Never null: setPostData turns a null argument into an empty dictionary, and
        /// CreateRequest reads Count without a check.
        /// </summary>
        private Dictionary<string, string> postingData = new Dictionary<string, string>();

        /// <summary>
        /// 请求头，每项都加到请求上
        /// </summary>
        public Dictionary<string, string> header = new Dictionary<string, string>();

        /// <summary>
        /// 代理
        /// </summary>
        public IWebProxy webProxy = null;

        /// <summary>
        /// Verb starts as GET. CreateRequest may change it to POST, and that change stays on this
        /// instance.
        /// </summary>
        public HttpClient(string url)
        {
            Url = url;
            Verb = HttpVerb.GET;
        }

        #region 属性

        /// <summary>
        /// 请求地址
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// 请求方式
        /// </summary>
        public HttpVerb Verb { get; set; }

        /// <summary>
        /// 超时（毫秒），小于等于0时用框架默认值
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// 是否以JSON格式提交 JSONData
        /// </summary>
        public bool IsJSON { get; set; }

        /// <summary>
        /// 要提交的JSON对象，仅 IsJSON 为真时使用
        /// </summary>
        public object JSONData { get; set; }

        /// <summary>
        /// 表单数据
        /// </summary>
        public Dictionary<string, string> PostingData
        {
            get { return postingData; }
        }

        /// <summary>
        /// 设置表单数据
        /// </summary>
        public void setPostData(Dictionary<string, string> data)
        {
            postingData = data ?? new Dictionary<string, string>();
        }

        #endregion

        #region 请求

        /// <summary>
        /// 发出请求并返回响应文本（按响应头的 charset 解码，没有时用UTF-8）。
        /// 网络错误时回调相应的日志委托并返回空字符串；其他异常返回异常信息。
        /// </summary>
        public string GetString()
        {
            // Any exception ends up here and its message is returned as if it were the response
            // text. This includes a WebException thrown while writing the body, which never
            // reaches the log callbacks.
            try
            {
                HttpWebRequest request = CreateRequest();
                using (HttpWebResponse response = GetResponse(request))
                {
                    // GetResponse has already reported the failure through a callback, so callers
                    // only see an empty string.
                    if (response == null)
                        return "";

                    string result = ReadBody(response);
                    // Called only after the whole body has been read and decoded.
                    if (successCallbackDg != null)
                        successCallbackDg(result);
                    return result;
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private HttpWebRequest CreateRequest()
        {
            if (Url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                // ServicePointManager settings apply to the whole process, so every later HTTPS
                // request in it uses this protocol list and certificate check.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = CheckValidationResult;
            }

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            // Each request opens its own connection instead of reusing a pooled one.
            request.KeepAlive = false;
            foreach (KeyValuePair<string, string> item in header)
            {
                // The indexer replaces a header that has the same name. Restricted headers such as
                // Content-Type throw ArgumentException here.
                request.Headers[item.Key] = item.Value;
            }
            if (webProxy != null)
                request.Proxy = webProxy;
            if (Timeout > 0)
                request.Timeout = Timeout;

            // HEAD never sends a body, even when form data or JSONData is set.
            if (Verb == HttpVerb.HEAD)
            {
                request.Method = "HEAD";
                return request;
            }

            // Form fields force a POST even when Verb says GET.
            if (postingData.Count > 0)
                Verb = HttpVerb.POST;

            // Any verb other than HEAD and POST is sent as GET.
            if (Verb != HttpVerb.POST)
            {
                request.Method = "GET";
                return request;
            }

            request.Method = "POST";
            string body;
            if (IsJSON)
            {
                request.ContentType = "application/json;charset=UTF-8";
                // With IsJSON set, form fields still force POST but are not sent.
                body = JSONData == null ? string.Empty : JSONData.GetJsonByObj();
            }
            else
            {
                request.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
                StringBuilder form = new StringBuilder();
                foreach (KeyValuePair<string, string> item in postingData)
                {
                    if (form.Length > 0)
                        form.Append("&");
                    // Keys and values are UTF-8 URL-encoded. For example, a=1 and b="x y" become
                    // "a=1&b=x+y".
                    form.AppendFormat("{0}={1}", HttpUtility.UrlEncode(item.Key), HttpUtility.UrlEncode(item.Value));
                }
                body = form.ToString();
            }

            byte[] data = Encoding.UTF8.GetBytes(body);
            // ContentLength counts bytes, not characters: two Chinese characters take 6 bytes in
            // UTF-8.
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            return request;
        }

        private HttpWebResponse GetResponse(HttpWebRequest request)
        {
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                // Timeouts go only to writeLogByTimeoutgDg and other WebExceptions only to
                // writeLogDg. If that callback is null, the failure is not reported anywhere.
                if (ex.Status == WebExceptionStatus.Timeout)
                {
                    if (writeLogByTimeoutgDg != null)
                        writeLogByTimeoutgDg();
                }
                else if (writeLogDg != null)
                {
                    writeLogDg(ex);
                }
                // HTTP error statuses such as 404 or 500 also arrive here as WebException, so
                // their response bodies are never read.
                return null;
            }
        }

        private static string ReadBody(HttpWebResponse response)
        {
            Encoding encoding = Encoding.UTF8;
            if (!string.IsNullOrEmpty(response.CharacterSet))
            {
                try
                {
                    // Quotes around the charset are stripped. An unknown encoding name keeps
                    // UTF-8.
                    encoding = Encoding.GetEncoding(response.CharacterSet.Trim('"'));
                }
                catch (ArgumentException)
                {
                }
            }

            using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 只接受没有SSL策略错误的服务器证书
        /// </summary>
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            // A certificate with any chain, name or availability error is rejected.
            return errors == SslPolicyErrors.None;
        }

        #endregion

        #region 回调

        /// <summary>
        /// 三个回调都可为空
        /// </summary>
        public writeLogDelegate writeLogDg;//写错误日志
        public writeLogByTimeoutDelegate writeLogByTimeoutgDg; //超时写log
        public successCallbackDelegate successCallbackDg; //请求成功后的回调

        public delegate void writeLogDelegate(WebException res);
        public delegate void successCallbackDelegate(string str);
        public delegate void writeLogByTimeoutDelegate();

        #endregion
    }
}

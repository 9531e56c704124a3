/*
 * Provides two separate ways to call an HTTP endpoint. HttpPostData builds a multipart/form-data
 * body from a dictionary and posts it with HttpWebRequest; BaseApi uses this route. The
 * SumbitToServer family instead collects parameters in the shared data dictionary, optionally adds
 * timestamp, format and a sign, builds a query-string URL from APIUrl, and sends it through the
 * library HttpClient. Failures on both routes are logged and returned as a string rather than
 * thrown.
 */
using Newtonsoft.Json;
using RALDALIN.Client.Infrastructure;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using RALDALIN.Client.Infrastructure.Extension;
using System.Net;

namespace RALDALIN.SDK.BelvaLix
{
    public class HttpRequestBase
    {
        /// <summary>
        /// API请求的一些公共操作以及封装
        /// </summary>
        protected Dictionary<string, string> data;
        public HttpClient http;
        public bool IsAllParamIsPost = false;//是否全部是Post请求方式。三个公共Get参数是否和其他参数一起以Post方式调用。默认是分开的
        public string Secret;
        public string APIUrl;
        /// <summary>
        /// Timeout in milliseconds for the HttpClient route only; HttpPostData takes its timeout as
        /// an argument.
        /// </summary>
        protected int TimeOut = 30 * 1000;
        public HttpRequestBase()
        {
            data = new Dictionary<string, string>();
        }

        /// <summary>
        /// 生成URL，并提交到服务端
        /// </summary>
        public T SumbitToServer<T>()
        {
            // The sign is built after timestamp and format are stored, so both are covered by it;
            // the sign itself is computed before it is added.
            data["timestamp"] = TimeHelper.MilliTimeStamp().ToString();
            data["format"] = "json";
            data["sign"] = buildSign();
            return SumbitToServerNoToken<T>();
        }

        /// <summary>
        /// 不带签名验证
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T SumbitToServerNoToken<T>()
        {
            return SumbitToServerNoToken<T>(null);
        }

        /// <summary>
        /// 与SumbitToServerNoToken区别：用Post方式提交参数
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="postParam"></param>
        /// <returns></returns>
        public T SumbitToServerNoToken<T>(Dictionary<string, string> postParam)
        {
            return SumbitToServerNoToken(postParam).ParseFormJson<T>();
        }
        public T SumbitToServer<T>(Dictionary<string, string> postParam)
        {
            return SumbitToServer(postParam).ParseFormJson<T>();
        }

        /// <summary>
        /// Sends every entry of postParam as a multipart form field and returns the response body
        /// read as UTF-8. Any exception, including a timeout, an HTTP error status or a null
        /// postParam, is logged, and its message is returned in place of the body. The caller
        /// therefore receives a string either way.
        /// </summary>
        public string HttpPostData(string url, int timeOut, Dictionary<string, string> postParam)
        {
            string str = "";
            try
            {
                // The boundary is the current tick count in hex after a run of dashes, so it
                // changes with time.
                string strBoundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
                byte[] beginBoundary = Encoding.ASCII.GetBytes("--" + strBoundary + "\r\n");
                byte[] endBoundary = Encoding.ASCII.GetBytes("--" + strBoundary + "--\r\n");

                MemoryStream ms = new MemoryStream();
                HttpWebRequest request = ((HttpWebRequest)WebRequest.Create(url));
                // An optional proxy comes from the WebProxy app setting; requests to local
                // addresses bypass it.
                string WebProxy = WebConfigHelper.GetSiteAppSetting("WebProxy");
                if (!string.IsNullOrEmpty(WebProxy))
                {
                    request.Proxy = new WebProxy(WebProxy, true);
                }
                request.Method = "POST";
                request.Timeout = timeOut;
                request.ContentType = "multipart/form-data; boundary=" + strBoundary;

                string format = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n";
                // Each field is a boundary line, a Content-Disposition header naming the key, an
                // empty line, then the value and CRLF. The closing boundary ending in -- follows
                // the last field, so an empty dictionary gives a body holding only that closing
                // line.
                foreach (string key in postParam.Keys)
                {
                    ms.Write(beginBoundary, 0, beginBoundary.Length);
                    string formitem = string.Format(format, key, postParam[key]);
                    byte[] formitembytes = Encoding.UTF8.GetBytes(formitem);
                    ms.Write(formitembytes, 0, formitembytes.Length);
                }
                ms.Write(endBoundary, 0, endBoundary.Length);

                // The body is assembled in memory first so that ContentLength can be set before
                // the request stream is opened.
                request.ContentLength = ms.Length;
                ms.Position = 0;

                byte[] tempBuffer = new byte[ms.Length];
                ms.Read(tempBuffer, 0, (int)ms.Length);
                ////写入请求流
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(tempBuffer, 0, tempBuffer.Length);
                }

                //发送请求并获取相应回应数据
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var sr = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("utf-8")))
                {
                    str = sr.ReadToEnd();
                    response.Close();
                }
                ms.Close();
                request.Abort();
            }
            catch (Exception ex)
            {
                towriteLogTxt(url, ex.Message, ex);
                str = ex.Message;
            }
            return str;
        }


        /// <summary>
        /// 不带签名上传
        /// </summary>
        /// <returns></returns>
        public string SumbitToServerNoToken()
        {
            return SumbitToServerNoToken(null);
        }
        /// <summary>
        /// 不带签名上传 与SumbitToServerNoToken区别：用Post方式提交参数
        /// </summary>
        /// <param name="postParam"></param>
        /// <returns></returns>
        public string SumbitToServerNoToken(Dictionary<string, string> postParam)
        {
            // Sends the collected data through HttpClient and returns the raw body. On any
            // exception it logs and returns an empty string, unlike HttpPostData, which returns
            // the message.
            try
            {
                string url = buildUrl();
                http = new RALDALIN.Client.Infrastructure.HttpClient(url);
                http.Timeout = TimeOut;
                // In all-POST mode buildUrl leaves the URL bare, so the data entries have to
                // travel as posted fields instead.
                if (IsAllParamIsPost)
                {
                    foreach (var key in data.Keys)
                    {
                        http.PostingData[key] = data[key];
                    }
                }
                if (postParam != null)
                {
                    http.setPostData(postParam);
                }
                // HttpClient is given these callbacks so it can report timeouts and web exceptions
                // into this class's logs.
                http.writeLogByTimeoutgDg = timeOutLog;
                http.writeLogDg = writeLogWebEx;
                string html = http.GetString();
                //清理掉相关数据
                data.Clear();
                return html;
            }
            catch (Exception ex)
            {
                writeErrorLog(ex);
                return "";
            }
        }
        /// <summary>
        /// 超时记录日志
        /// </summary>
        public void timeOutLog()
        {
            // Passes no shop id, so the timeout entry is written regardless of any shop's logging
            // setting.
            writeLog("服务端超时", "", "");
        }
        /// <summary>
        /// http连接出错写日志
        /// </summary>
        /// <param name="res"></param>
        protected void writeLogWebEx(WebException res)
        {
            writeErrorLog(res);
        }

        /// <summary>
        /// Returns the built URL through url, but does not copy data into posted fields and does
        /// not clear data afterwards.
        /// </summary>
        public string SumbitToServerNoToken(ref string url)
        {
            try
            {
                url = buildUrl();
                http = new RALDALIN.Client.Infrastructure.HttpClient(url);
                http.Timeout = TimeOut;
                http.writeLogByTimeoutgDg = timeOutLog;
                http.writeLogDg = writeLogWebEx;
                string html = http.GetString();
                return html;
            }
            catch (Exception ex)
            {
                writeErrorLog(ex);
                return "";
            }
        }
        /// <summary>
        /// 带签名上传
        /// </summary>
        /// <returns></returns>
        public string SumbitToServer()
        {
            data["timestamp"] = TimeHelper.MilliTimeStamp().ToString();
            data["format"] = "json";
            data["sign"] = buildSign();
            return SumbitToServerNoToken();
        }
        /// <summary>
        /// 带签名上传，用Post方式提交参数
        /// </summary>
        /// <param name="postParam"></param>
        /// <returns></returns>
        public string SumbitToServer(Dictionary<string, string> postParam)
        {
            data["timestamp"] = TimeHelper.MilliTimeStamp().ToString();
            data["format"] = "json";
            data["sign"] = buildSign();
            return SumbitToServerNoToken(postParam);
        }
        /// <summary>
        /// 带签名上传，不指定返回格式
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public string SumbitToServerNoFormat(ref string url)
        {
            // Unlike SumbitToServer, no format entry is added, so the sign covers only the
            // existing data and the timestamp.
            data["timestamp"] = TimeHelper.MilliTimeStamp().ToString();
            data["sign"] = buildSign();
            return SumbitToServerNoToken(ref url);
        }
        /// <summary>
        /// 生成请求地址
        /// </summary>
        /// <returns></returns>
        private string buildUrl()
        {
            if (IsAllParamIsPost)
            {
                return APIUrl;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(APIUrl);
            sb.Append("?");
            int index = 0;
            // Values are URL-encoded, so values containing & or = keep the query intact.
            foreach (string key in data.Keys)
            {
                if (index > 0)
                {
                    sb.Append("&");
                }
                // Keys are written as they are; only values are escaped, and a null value becomes
                // empty. Example: data {page: 1, q: a&b} gives APIUrl?page=1&q=a%26b. With empty
                // data the URL ends in a bare ?.
                sb.AppendFormat("{0}={1}", key, Uri.EscapeDataString(data[key] ?? ""));
                index++;
            }
            return sb.ToString();
        }
        /// <summary>
        /// 生成签名
        /// </summary>
        /// <returns></returns>
        private string buildSign()
        {
            // Each pair becomes lowercased key = raw, unescaped value, in dictionary enumeration
            // order; for example, Format with json gives format=json. SignHelper.Sign combines the
            // pairs with Secret.
            string[] items = new string[data.Count];
            int index = 0;
            foreach (string key in data.Keys)
            {
                items[index] = string.Format("{0}={1}", key.ToLower(), data[key]);
                index++;
            }
            return SignHelper.Sign(items, Secret);
        }
        /// <summary>
        /// 设置请求参数
        /// </summary>
        /// <param name="_data"></param>
        public void Setdata(Dictionary<string, string> _data)
        {
            // Merges into data: existing keys are overwritten and all other keys are kept.
            foreach (string key in _data.Keys)
            {
                data[key] = _data[key];
            }
        }
        /// <summary>
        /// 生成异常日志
        /// </summary>
        /// <param name="ex"></param>
        protected void writeErrorLog(Exception ex, string msg = null)
        {
            // Locks on the instance so that error entries from one object are built one at a time.
            // The logged address comes from the HttpClient last created by the send methods. When
            // ex is null, nothing is written.
            lock (this)
            {
                ILog log = new LogHelper();
                log.Caption = "请求接口失败";
                StringHelper strHelper = new StringHelper();
                strHelper.Append("请求地址：" + http.Url);
                if (!string.IsNullOrEmpty(msg))
                    strHelper.Append(msg);
                log.Content = strHelper;
                if (ex != null)
                {
                    log.WriteTraceLog(ex);
                }
            }
        }
        /// <summary>
        /// 生成异常日志
        /// </summary>
        /// <param name="apiUrl"></param>
        protected void towriteLogTxt(string apiUrl, string msg, Exception ex = null)
        {
            // Writes with a stack trace when ex is given, otherwise as a plain log entry.
            lock (this)
            {
                ILog log = new LogHelper();
                log.Caption = "请求接口";
                StringHelper strHelper = new StringHelper();
                strHelper.Append("请求地址：" + apiUrl);
                if (!string.IsNullOrEmpty(msg))
                    strHelper.Append(msg);
                log.Content = strHelper;
                if (ex != null)
                {
                    log.WriteTraceLog(ex);
                }
                else
                {
                    log.WriteLog();
                }
            }
        }
        /// <summary>
        /// 写导购宝对接日志
        /// </summary>
        /// <param name="str"></param>
        protected void writeLog(string str, string apiUrl = "", string shopId = "")
        {
            //添加是否把日志写入文本文件的判断
            if(string.IsNullOrEmpty(shopId))
            {
                // Without a shop id the entry is always written; with one, it is written only when
                // the shop's isWriteLog setting is non-empty and converts to true.
                towriteLogTxt(apiUrl, str);
                return;
            }
            string Keyword = WebConfigHelper.GetShopAppSettings(shopId, "isWriteLog");
            if (!string.IsNullOrEmpty(Keyword) && Keyword.ToBool())
            {
                towriteLogTxt(apiUrl, str);
            }
        }
    }
}

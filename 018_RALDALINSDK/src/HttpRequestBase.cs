/*
 * Supplies the request pipeline shared by API clients. Callers fill the protected data dictionary,
 * and a SumbitToServer overload stamps timestamp, format and a signature over it. A
 * SumbitToServerNoToken overload then builds the URL, creates an HttpClient, applies timeout,
 * optional proxy and post data, sends, and clears data. The generic path also attaches device
 * headers and any subclass headers, and parses the reply as JSON. The device headers carry install
 * path, MAC, machine name and IP, each Base64 encoded outside debug. Every send path catches
 * exceptions, logs them and returns an empty string or default value instead of throwing.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.NetworkInformation;
using System.Net;

namespace RALDALIN.SDK
{
    public class HttpRequestBase
    {
        /// <summary>
        /// Keys, compared after lowercasing, whose values getSafeDataJson replaces with *** before
        /// logging.
        /// </summary>
        private static readonly string[] SensitiveKeys = { "data", "sign", "accesstoken", "webcookie" };

        /// <summary>
        /// Per-request parameters: subclasses write them, signing reads them, and every send clears
        /// them afterwards, on success or failure.
        /// </summary>
        protected Dictionary<string, string> data;

        /// <summary>
        /// Extra headers added only by the generic send; left null here.
        /// </summary>
        protected Dictionary<string, string> headers;

        /// <summary>
        /// Replaced by a new client on every send, so it refers to the most recent request.
        /// </summary>
        public HttpClient http;

        public bool IsDebug
        {
            get
            {
                return RALDALIN.Client.Infrastructure.WebConfigHelper.GetSiteAppSetting("isdebug").ToLower() == "true";
            }
        }

        /// <summary>
        /// When true all data goes into the POST body and the URL is APIUrl alone; when false data
        /// becomes the query string.
        /// </summary>
        public bool IsAllParamIsPost;

        public string AppId;

        public string Secret;

        public string APIUrl;

        /// <summary>
        /// Assigned to each new client's Timeout before sending.
        /// </summary>
        protected int TimeOut = 30000;

        public HttpRequestBase()
        {
            data = new Dictionary<string, string>();
        }
        public string EncodeBase64(string text)
        {
            // In debug the value is returned as plain text, so device headers are readable.
            if (IsDebug)
            {
                return text;
            }
            else
                return EncryptHelper.EncodeBase64(text);
        }
        /// <summary>
        /// 获取应用程序安装路径
        /// </summary>
        public string GetAppPath()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory;
            // GetParent of a base directory ending in a separator returns that directory itself.
            // So for …\site\bin\ the check looks for …\site\bin\App_Data, and if it is missing the
            // result becomes …\site; otherwise the base directory is returned unchanged.
            if (!System.IO.Directory.Exists(System.IO.Path.Combine(System.IO.Directory.GetParent(path).FullName, "App_Data")))
                path = System.IO.Path.Combine(System.IO.Directory.GetParent(path).Parent.FullName);
            return path;
        }
        /// <summary>
        /// 获取应用程序安装路径
        /// </summary>
        /// <returns></returns>
        public string GetRaldalinInstallPath()
        {
            // Stays empty if the path lookup or encoding throws; the failure is logged instead.
            string raldalinInstallPath = "";
            try
            {
                raldalinInstallPath = GetAppPath();
                raldalinInstallPath = EncodeBase64(raldalinInstallPath);
            }
            catch (Exception ex)
            {
                writeErrorLog(ex, "获取星辰安装地址失败");
            }
            return raldalinInstallPath;
        }

        /// <summary>
        /// 获取获取物理MAC地址
        /// </summary>
        /// <returns>返回:已Base64编码结果</returns>
        public string GetMacByNetworkInterface()
        {
            // Returned as is, not Base64 encoded, when no running Ethernet interface yields an
            // address.
            string macAddress = "00-00-00-00-00-00";
            try
            {
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Only interfaces that are up and of Ethernet type are considered; other
                    // adapter types are skipped.
                    if (ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        // Gives hyphenated hex such as 0A-1B-2C-3D-4E-5F; an empty address gives
                        // an empty string and the loop moves on.
                        string macTemp = BitConverter.ToString(ni.GetPhysicalAddress().GetAddressBytes());
                        if (!string.IsNullOrWhiteSpace(macTemp))
                        {
                            macAddress = EncodeBase64(macTemp);
                            // The first matching interface wins.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                writeErrorLog(ex, "获取MAC地址失败");
            }


            return macAddress;
        }

        /// <summary>
        /// 获取机器名
        /// </summary>
        /// <returns></returns>
        public string GetComputerName()
        {
            string computerName = "";
            try
            {
                computerName = EncodeBase64(Environment.MachineName);
            }
            catch (Exception ex)
            {
                writeErrorLog(ex, "获取机器名失败");
            }
            return computerName;
        }

        /// <summary>
        /// 获取IP地址
        /// </summary>
        /// <returns></returns>
        public string GetGetAddressIP()
        {
            string ip = "";
            try
            {
                ip = EncodeBase64(WebHelper.GetAddressIP());
            }
            catch (Exception ex)
            {
                writeErrorLog(ex, "获取IP地址失败");
            }
            return ip;
        }


        public T SumbitToServer<T>()
        {
            // Timestamp and format must be in data before buildSign so the signature covers them;
            // sign is added only after buildSign returns.
            data["timestamp"] = TimeHelper.MilliTimeStamp().ToString();
            data["format"] = "json";
            data["sign"] = buildSign();
            return SumbitToServerNoToken<T>();
        }


        public T SumbitToServerNoToken<T>()
        {
            return this.SumbitToServerNoToken<T>(null);
        }

        public T SumbitToServerNoToken<T>(Dictionary<string, string> postParam)
        {
            try
            {

                // Built while data is still full, because in query-string mode the parameters come
                // from data.
                var url = buildUrl();
                http = new HttpClient(url);
                // 设置安装地址
                http.header.Add("X-RaldalinInstallPath", GetRaldalinInstallPath());
                // 设置物理网卡地址（#MAC地址）
                http.header.Add("X-MacAddress", GetMacByNetworkInterface());
                // 设置机器名
                http.header.Add("X-ComputerName", GetComputerName());
                // 设置IP地址
                http.header.Add("X-AddressIP", GetGetAddressIP());
                // Fixed client tag sent with every generic request.
                http.header.Add("raldalin-client-app", "qctclient");

                // Subclass headers such as is-encrypt are appended after the device headers.
                if (headers != null && headers.Count > 0)
                {
                    foreach (var key in headers.Keys)
                    {
                        http.header.Add(key, headers[key]);

                    }
                }



                http.Timeout = TimeOut;
                // A non-empty WebProxy setting routes the request through that proxy, bypassing it
                // for local addresses.
                var proxyUrl = WebConfigHelper.GetSiteAppSetting("WebProxy");
                if (!string.IsNullOrEmpty(proxyUrl))
                    http.webProxy = new WebProxy(proxyUrl, true);
                // postParam is applied first, so same-named data entries overwrite it in
                // PostingData.
                if (postParam != null)
                    http.setPostData(postParam);

                if (this.IsAllParamIsPost)
                {
                    foreach (var key in data.Keys)
                    {
                        http.PostingData[key] = data[key];
                    }
                }

                // Timeout and WebException callbacks route into this class's logging.
                http.writeLogByTimeoutgDg = timeOutLog;

                http.writeLogDg = writeLogWebEx;
                var rtt = http.GetString();
                // Cleared as soon as the reply arrives, so the next call starts from an empty
                // parameter set.
                Cleatedata();
                return rtt.ParseFormJson<T>();
            }
            catch (Exception ex)
            {
                // Logged before clearing so the masked parameters of the failed request reach the
                // log; the type's default (null, 0 or false) is returned instead of an exception.
                this.writeErrorLog(ex, getSafeDataJson());
                Cleatedata();
                return default(T);
            }
        }


        public string SumbitToServerNoToken()
        {
            return this.SumbitToServerNoToken(null);
        }

        /// <summary>
        /// Unlike the generic overload, this path sends no device or subclass headers and returns
        /// the raw reply text, or an empty string on failure.
        /// </summary>
        public string SumbitToServerNoToken(Dictionary<string, string> postParam)
        {
            try
            {
                var url = buildUrl();
                http = new Client.Infrastructure.HttpClient(url);
                http.Timeout = TimeOut;
                if (postParam != null)
                    http.setPostData(postParam);

                if (this.IsAllParamIsPost)
                {
                    foreach (var key in data.Keys)
                    {
                        http.PostingData[key] = data[key];
                    }
                }
                var proxyUrl = WebConfigHelper.GetSiteAppSetting("WebProxy");
                if (!string.IsNullOrEmpty(proxyUrl))
                    http.webProxy = new WebProxy(proxyUrl, true);

                http.writeLogByTimeoutgDg = timeOutLog;

                http.writeLogDg = writeLogWebEx;
                var rtt = http.GetString();
                Cleatedata();
                return rtt;
            }
            catch (Exception ex)
            {
                Cleatedata();
                this.writeErrorLog(ex);
                return "";
            }

        }

        public void timeOutLog()
        {
            writeLog("服务端超时");
        }

        /// <summary>
        /// webrequest失败后的回调
        /// </summary>
        /// <param name="res"></param>
        protected void writeLogWebEx(WebException res)
        {
            writeErrorLog(res);
        }

        /// <summary>
        /// url receives the built address, so the caller sees the exact target, including the query
        /// string when not in POST mode.
        /// </summary>
        public string SumbitToServerNoToken(ref string url)
        {
            try
            {
                url = buildUrl();
                http = new Client.Infrastructure.HttpClient(url);

                http.Timeout = TimeOut;
                if (this.IsAllParamIsPost)
                {
                    // Starts an empty post body so the POST carries exactly the data entries.
                    http.setPostData(new Dictionary<string, string>());
                    foreach (var key in data.Keys)
                    {
                        http.PostingData[key] = data[key];
                    }
                }
                var proxyUrl = WebConfigHelper.GetSiteAppSetting("WebProxy");
                if (!string.IsNullOrEmpty(proxyUrl))
                    http.webProxy = new WebProxy(proxyUrl, true);
                http.writeLogByTimeoutgDg = timeOutLog;
                http.writeLogDg = writeLogWebEx;
                var rtt = http.GetString();
                Cleatedata();
                return rtt;
            }
            catch (Exception ex)
            {
                Cleatedata();
                this.writeErrorLog(ex);
                return "";
            }
        }

        public string SumbitToServer()
        {
            data["timestamp"] = TimeHelper.MilliTimeStamp().ToString();
            data["format"] = "json";
            data["sign"] = buildSign();
            return SumbitToServerNoToken();
        }

        public string SumbitToServer(Dictionary<string, string> postParam)
        {
            data["timestamp"] = TimeHelper.MilliTimeStamp().ToString();
            data["format"] = "json";

            // The signature covers both data and postParam entries, so the post fields are signed
            // too.
            data["sign"] = buildSign(postParam);
            return SumbitToServerNoToken(postParam);
        }

        public string SumbitToServerNoFormat(ref string url)
        {
            // Same as SumbitToServer but without the format entry, so neither the signature nor
            // the request carries it.
            data["timestamp"] = TimeHelper.MilliTimeStamp().ToString();
            data["sign"] = buildSign();
            return SumbitToServerNoToken(ref url);
        }

        private string buildUrl()
        {
            if (this.IsAllParamIsPost)
            {
                return APIUrl;
            }

            // With data method=A and format=json this yields APIUrl?method=A&format=json; values
            // are URI-escaped, keys are not, and a null value becomes empty.
            var s = new StringBuilder();
            s.Append(APIUrl);
            s.Append("?");
            int index = 0;
            foreach (var key in data.Keys)
            {
                if (index > 0)
                {
                    s.Append("&");
                }
                s.AppendFormat("{0}={1}", key, Uri.EscapeDataString(data[key] ?? ""));
                index++;
            }
            return s.ToString();
        }

        private string buildSign()
        {
            return buildSign(null);
        }

        private string buildSign(Dictionary<string, string> postParam)
        {
            var paramList = new List<string>();
            foreach (var key in data.Keys)
            {
                // Each pair is the lowercased key with the value untouched, data first and
                // postParam after, e.g. Method=X becomes method=X; any sorting or hashing is left
                // to SignHelper.Sign with Secret.
                paramList.Add(String.Format("{0}={1}", key.ToLower(), data[key]));
            }
            postParam = postParam ?? new Dictionary<string, string>();
            foreach (var key in postParam.Keys)
            {
                paramList.Add(String.Format("{0}={1}", key.ToLower(), postParam[key]));
            }

            return SignHelper.Sign(paramList.ToArray(), Secret);
        }

        /// <summary>
        /// Copies entries into data, overwriting existing keys, so several parameters can be merged
        /// before the method name is set.
        /// </summary>
        public void Setdata(Dictionary<string, string> _data)
        {
            foreach (var key in _data.Keys)
            {
                data[key] = _data[key];
            }
        }

        /// <summary>
        /// Virtual so subclasses can reset more state; every send calls it on both success and
        /// failure.
        /// </summary>
        public virtual void Cleatedata()
        {
            data.Clear();
        }

        private string getSafeDataJson()
        {
            var safeData = new Dictionary<string, string>();
            foreach (var key in data.Keys)
            {
                safeData[key] = SensitiveKeys.Contains(key.ToLower()) ? "***" : data[key];
            }
            return safeData.GetJsonByObj();
        }

        private void writeErrorLog(Exception ex, string msg = null)
        {
            // Locking on the instance keeps log writes from one client from running at the same
            // time.
            lock (this)
            {
                ILog log = new LogHelper();
                log.Caption = "请求接口失败";
                var sb = new StringHelper();

                // Each entry records the endpoint, then the caller's message (masked parameters or
                // a step description); the stack trace is written only when an exception is given.
                sb.Append("请求地址：" + APIUrl);
                if (!string.IsNullOrEmpty(msg))
                    sb.Append(msg);
                log.Content = sb;
                if (ex != null)
                    log.WriteTraceLog(ex);
            }
        }

        private void writeLog(string str)
        {
            lock (this)
            {
                // Uses the shared logger and writes only a caption at debug level.
                ILog log = Client.Infrastructure.LogHelper.GetLogger();
                log.Caption = str;
                log.WriteLog(LogType.Debug);
            }
        }
    }
}

/*
 * Builds one HTTP request per call over HttpWebRequest and returns the reply as a response,
 * stream, bytes or decoded text. Callers set the URL, verb, headers, form fields, attached files
 * or a JSON object, then call GetString, GetBytes, GetStream or GetResponse. Each of these goes
 * through GetResponse, which calls CreateRequest to assemble the headers and write any body before
 * sending. A PushHttpClientContext carries cookies, referer and origin from one request to the
 * next when KeepContext is on. GetResponse does not throw web errors: it hands them to the
 * writeLogDg or writeLogByTimeoutgDg delegates and returns null, which reaches callers as null
 * bytes or an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;


namespace RALDALIN.Msg.Push
{
    public class PushHttpClient
    {
        /// <summary>
        /// Sent as the Accept-Language header on every request; nothing here reads a language from
        /// the response.
        /// </summary>
        private string defaultLanguage = "zh-CN";
        /// <summary>
        /// GetString falls back to this when neither the Content-Type header nor the body names a
        /// charset, or when the named charset is unknown to Encoding.GetEncoding.
        /// </summary>
        private Encoding defaultEncoding = Encoding.UTF8;
        private string accept = "*/*";
        private string userAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
        /// <summary>
        /// Filled by AttachFile and cleared by Reset; any entry makes CreateRequest send a
        /// multipart POST.
        /// </summary>
        readonly List<PushHttpUploadingFile> files = new List<PushHttpUploadingFile>();
        /// <summary>
        /// A non-empty dictionary makes CreateRequest switch the verb to POST.
        /// </summary>
        private Dictionary<string, string> postingData = new Dictionary<string, string>();

        /// <summary>
        /// Milliseconds, copied to HttpWebRequest.Timeout only when greater than zero; otherwise
        /// the request keeps its own default.
        /// </summary>
        private int timeout;
        /// <summary>
        /// When true, GetResponse copies the response cookies and the requested URL into context,
        /// so the next request sends them.
        /// </summary>
        private bool keepContext;
        /// <summary>
        /// Starts as GET, the enum's first value; CreateRequest may overwrite it with POST, and
        /// that change stays for later calls.
        /// </summary>
        private PushHttpVerb verb;
        /// <summary>
        /// The constructors create an empty context when none is passed, because CreateRequest
        /// reads it without a null check.
        /// </summary>
        private PushHttpClientContext context;
        private string url;
        /// <summary>
        /// Headers of the last successful response; GetString reads the charset from here, so the
        /// same call's GetResponse must set them first.
        /// </summary>
        private WebHeaderCollection responseHeaders;
        /// <summary>
        /// Byte range for a partial download; the end of CreateRequest shows how zero values are
        /// treated.
        /// </summary>
        private int startPoint, endPoint;
        /// <summary>
        /// Extra request headers, added as they are by CreateRequest after Accept-Language.
        /// </summary>
        public Dictionary<string, string> header = new Dictionary<string, string>();

        //--是否进行字段UrlEncode
        public bool DataIsUrlEncode = true;
        /// <summary>
        /// Text of the last JSON or urlencoded body, exposed through ReqParam; multipart bodies
        /// don't update it.
        /// </summary>
        private string _reqParam = "";
        //--是否json 格式
        private bool isJSON = false;
        //--json的数据，仅IsJSON 为true
        private object _jsonObj;
        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }

        public object JSONData
        {
            get { return _jsonObj; }
            set { _jsonObj = value; }
        }

        /// <summary>
        /// 是否强制以json格式进行提交
        /// </summary>
        public bool IsJSON
        {
            get { return isJSON; }
            set { isJSON = value; }
        }
        /// <summary>
        /// 代理
        /// </summary>
        public IWebProxy webProxy = null;


        /// <summary>
        /// Installed as the process-wide certificate callback for https URLs; it accepts a server
        /// certificate only when no SSL policy errors were reported.
        /// </summary>
        bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain,
            SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }

        public PushHttpClient() : this(null)
        {
        }

        public PushHttpClient(string url) : this(url, null)
        {
        }

        public PushHttpClient(string url, PushHttpClientContext context) : this(url, context, false)
        {
        }


        /// <summary>
        /// The shorter constructors chain here with a null context and keepContext false. url may
        /// be null at this point but must be set through Url before any request, since
        /// CreateRequest calls StartsWith on it.
        /// </summary>
        public PushHttpClient(string url, PushHttpClientContext context, bool keepContext)
        {
            this.url = url;
            this.context = context;
            this.keepContext = keepContext;
            if (this.context == null)
            {
                this.context = new PushHttpClientContext();
            }
        }

        #region Events

        /// <summary>
        /// Raised by GetBytes after each chunk is read, with the bytes received so far and the
        /// Content-Length, which is -1 when the server omits it.
        /// </summary>
        public event EventHandler<PushStatusUpdateEventArgs> StatusUpdate;

        void OnStatusUpdate(PushStatusUpdateEventArgs e)
        {
            // Copying to a local avoids a race in which the last handler unsubscribes between the
            // null check and the call.
            var ev = StatusUpdate;

            if (ev != null)
                ev(this, e);
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets or sets the current stream context.
        /// </summary>
        public PushHttpClientContext Context
        {
            get { return context; }
            set { context = value; }
        }


        public string ReqParam { get { return _reqParam; } }


        /// <summary>
        /// Gets or sets the flag whether save the response context.
        /// </summary>
        public bool KeepContext
        {
            get { return keepContext; }
            set { keepContext = value; }
        }

        /// <summary>
        /// Gets or sets the default language if the remote host doesn't set them.
        /// </summary>
        public string DefaultLanguage
        {
            get { return defaultLanguage; }
            set { defaultLanguage = value; }
        }

        /// <summary>
        /// Gets or sets the default encoding if the remote host doesn't set them.
        /// </summary>
        public Encoding DefaultEncoding
        {
            get { return defaultEncoding; }
            set { defaultEncoding = value; }
        }

        /// <summary>
        /// Gets or sets the HTTP verb for the request.
        /// </summary>
        public PushHttpVerb Verb
        {
            get { return verb; }
            set { verb = value; }
        }

        public List<PushHttpUploadingFile> Files
        {
            get { return files; }
        }

        public Dictionary<string, string> PostingData
        {
            get { return postingData; }
        }
        /// <summary>
        /// 设置post数据
        /// </summary>
        /// <param name="data"></param>
        public void setPostData(Dictionary<string, string> data)
        {
            // Replaces the dictionary instead of merging into it, so a later Reset clears the
            // caller's own dictionary.
            postingData = data;
        }
        /// <summary>
        /// Gets or sets the url of the request.
        /// </summary>
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        public WebHeaderCollection ResponseHeaders
        {
            get { return responseHeaders; }
        }

        /// <summary>
        /// Gets or sets the HTTP ACCEPT header.
        /// </summary>
        public string Accept
        {
            get { return accept; }
            set { accept = value; }
        }

        /// <summary>
        /// Gets or sets the HTTP USER AGENT header.
        /// </summary>
        public string UserAgent
        {
            get { return userAgent; }
            set { userAgent = value; }
        }
        /// <summary>
        /// 开始爬取点
        /// </summary>
        public int StartPoint
        {
            get { return startPoint; }
            set { startPoint = value; }
        }

        /// <summary>
        /// 结束爬取点
        /// </summary>
        public int EndPoint
        {
            get { return endPoint; }
            set { endPoint = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The whole file is read into memory now, in PushHttpUploadingFile's constructor, so a
        /// missing file throws here and not at send time.
        /// </summary>
        public void AttachFile(string fileName, string fieldName)
        {
            PushHttpUploadingFile file = new PushHttpUploadingFile(fileName, fieldName);
            files.Add(file);
        }

        public void AttachFile(byte[] data, string fileName, string fieldName)
        {
            PushHttpUploadingFile file = new PushHttpUploadingFile(data, fileName, fieldName);
            files.Add(file);
        }

        /// <summary>
        /// Returns the client to a plain GET with no body, no range and no stored response headers.
        /// URL, custom headers, JSON settings, timeout and context are left unchanged.
        /// </summary>
        public void Reset()
        {
            verb = PushHttpVerb.GET;
            files.Clear();
            postingData.Clear();
            responseHeaders = null;
            startPoint = 0;
            endPoint = 0;
        }

        /// <summary>
        /// Builds the request and, for POST, already writes the body to the request stream;
        /// GetResponse then only collects the reply. The steps run in this order: TLS setup, fixed
        /// headers, context values, HEAD exit, body, range.
        /// </summary>
        private HttpWebRequest CreateRequest()
        {
            HttpWebRequest request;
            if (url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
            {
                // ServicePointManager settings are static, so they apply to every later request in
                // the process, not only this one.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckValidationResult);
                request = WebRequest.Create(url) as HttpWebRequest;
                request.ProtocolVersion = HttpVersion.Version11;
            }
            else
            {
                request = (HttpWebRequest)WebRequest.Create(url);
            }
            // Redirect responses are returned to the caller as they are and not followed.
            request.AllowAutoRedirect = false; //Disable auto redirecting
            // A fresh container is used each time, so cookies carry over only through
            // context.Cookies.
            request.CookieContainer = new CookieContainer();
            request.Headers.Add("Accept-Language", defaultLanguage);
            foreach (KeyValuePair<string, string> item in header)
            {
                request.Headers.Add(item.Key, item.Value);
            }

            #region JAVA ECAPI  过滤器 检查 是否是 APP API 的 Header

            // Sent on every request, HEAD and webhook posts included.
            request.Headers.Add("X-ClientType", "ECAPI");

            #endregion

            request.Accept = accept;
            request.UserAgent = userAgent; //must set, otherwise some sites will return empty content
            request.KeepAlive = false;
            if (this.webProxy != null) request.Proxy = this.webProxy; //设置代理

            if (this.Timeout > 0) request.Timeout = this.Timeout;
            if (context.Cookies != null)
                request.CookieContainer.Add(context.Cookies);
            if (!String.IsNullOrEmpty(context.Referer))
                request.Referer = context.Referer;
            if (!string.IsNullOrEmpty(context.Origin))
                request.Headers.Add("Origin", context.Origin);
            // HEAD returns before any body or Range header is added.
            if (verb == PushHttpVerb.HEAD)
            {
                request.Method = "HEAD";
                return request;
            }

            // Form fields or files override a GET verb; JSON alone does not, so JSON callers must
            // set Verb to POST themselves.
            if (postingData.Count > 0 || files.Count > 0)
                verb = PushHttpVerb.POST;
            if (verb == PushHttpVerb.POST)
            {
                request.Method = "POST";

                // The body is built in memory first and copied to the request stream in one step
                // after sw.Flush.
                MemoryStream formData = new MemoryStream();
                StreamWriter sw = new StreamWriter(formData);
                if (files.Count > 0)
                {//Multipart Form
                    String seperator = "\r\n";
                    // A GUID with its dashes removed, 32 hex characters, so the delimiter is
                    // unlikely to appear inside field or file data.
                    String boundary = Guid.NewGuid().ToString().Replace("-", "");
                    request.ContentType = "multipart/form-data; boundary=" + boundary;
                    // Each field becomes --boundary, CRLF, the Content-Disposition line, a blank
                    // line, the value and CRLF.
                    foreach (String key in postingData.Keys)
                    {
                        sw.Write("--" + boundary + seperator);
                        sw.Write(@"Content-Disposition: form-data; name=""{0}""{1}{1}", key, seperator);
                        sw.Write(postingData[key] + seperator);
                    }
                    foreach (PushHttpUploadingFile file in files)
                    {
                        sw.Write("--" + boundary + seperator);
                        sw.Write(@"Content-Disposition: form-data; name=""{0}""; filename=""{1}""{2}", file.FieldName,
                            file.FileName, seperator);
                        // The part's Content-Type value is written empty.
                        string contentType = "";
                        sw.Write("Content-Type:" + contentType + seperator + seperator);
                        // Flushing the writer before writing raw bytes keeps the buffered text
                        // headers ahead of the file data in formData.
                        sw.Flush();
                        formData.Write(file.Data, 0, file.Data.Length);
                        sw.Write(seperator);
                    }
                    // The closing delimiter is the boundary followed by --.
                    sw.Write("--" + boundary + "--" + seperator);
                }
                else
                {//Normal Form
                    // JSON is used only when no files are attached; postingData is ignored in this
                    // branch.
                    if (this.isJSON)
                    {

                        request.ContentType = "application/json;charset=UTF-8";
                        // With JSONData null, the POST goes out with an empty body and _reqParam
                        // keeps its previous value.
                        if (JSONData != null)
                        {
                            string jsondata = GetJsonByObj(JSONData);
                            _reqParam = jsondata;
                            sw.Write(jsondata);
                        }

                    }
                    else
                    {
                        request.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
                        StringBuilder postdata = new StringBuilder();
                        foreach (String key in postingData.Keys)
                        {
                            // Example: fields a="x y" and b="1&2" encode to a=x+y&b=1%262; with
                            // DataIsUrlEncode false they are written as a=x y&b=1&2.
                            if (!DataIsUrlEncode) postdata.AppendFormat("{0}={1}", key, postingData[key]);
                            else postdata.AppendFormat("{0}={1}", HttpUtility.UrlEncode(key), HttpUtility.UrlEncode(postingData[key]));

                            postdata.Append("&");
                        }

                        // An empty dictionary adds nothing to trim, giving an empty body.
                        if (postdata.Length > 0)
                            postdata.Length--; //去掉最后一个"&"分隔符


                        string tmpstr = postdata.ToString();
                        _reqParam = tmpstr;

                        sw.Write(postdata.ToString());
                    }
                }

                sw.Flush();
                // Disposing the request stream completes the body before GetResponse is called.
                using (Stream stream = request.GetRequestStream())
                {
                    formData.WriteTo(stream);
                }
            }

            //--设置发送的断点续传
            if (startPoint != 0 && endPoint != 0)
            {
                // With both bounds nonzero the range is inclusive; for example, 100 and 199
                // request 100 bytes.
                request.AddRange(startPoint, endPoint); //设置Range值
            }
            else if (startPoint != 0 && endPoint == 0)
            {
                // With only a start, the range is open-ended; for example, 100 requests from byte
                // 100 to the end. A zero start sends no Range even if EndPoint is set.
                request.AddRange(startPoint);
            }
            return request;
        }
        /// <summary>
        /// 对象转换为JSON
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string GetJsonByObj(object obj)
        {
            // MaxJsonLength is raised to int.MaxValue so large objects don't hit the serializer's
            // default length cap.
            JavaScriptSerializer javaScript = new JavaScriptSerializer();
            javaScript.MaxJsonLength = int.MaxValue;
            return javaScript.Serialize(obj);
        }

        /// <summary>
        /// Gets the http response of the request.
        /// </summary>
        /// <returns></returns>
        public HttpWebResponse GetResponse()
        {
            // CreateRequest runs outside the try, so its exceptions, such as one from a null Url,
            // reach the caller instead of the log delegates.
            HttpWebRequest request = CreateRequest();
            try
            {
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                // Stored before the body is read, for GetEncodingFromHeaders.
                responseHeaders = response.Headers;
                if (keepContext)
                {
                    // Replaces the context's cookies with this response's cookies alone and makes
                    // the requested URL the next Referer.
                    context.Cookies = response.Cookies;
                    context.Referer = url;
                }
                return response;
            }
            catch (WebException ex)
            {

                // HttpWebRequest throws WebException for 4xx and 5xx replies as well, so these
                // also end here. Timeouts and other errors go to different delegates, and both
                // return null.
                if (ex.Status == WebExceptionStatus.Timeout)
                {
                    writeLogByTimeout();
                    return null;
                }
                else
                {
                    writeLog(ex);
                    return null;
                }

            }
        }

        /// <summary>
        /// Gets the underlying stream of the response.
        /// </summary>
        /// <returns></returns>
        public Stream GetStream()
        {
            // GetResponse can return null, and then this method returns null.
            HttpWebResponse response = GetResponse();
            if (response == null)
            {
                return null;
            }
            // Closing the returned stream is left to the caller.
            return response.GetResponseStream();
        }

        /// <summary>
        /// Gets the binary data of the response.
        /// </summary>
        /// <returns></returns>
        public byte[] GetBytes()
        {
            HttpWebResponse response = GetResponse();
            if (response == null)
            {
                return null;
            }
            // ContentLength is -1 when the server sends none; it is used only for progress reports
            // and not to size the buffer.
            int length = (int)response.ContentLength;
            MemoryStream mem = new MemoryStream();

            // Reads 256 bytes at a time until Read returns 0; for example, a 1000-byte body takes
            // four reads and raises StatusUpdate with 256, 512, 768 and 1000.
            byte[] buffer = new byte[256];
            Stream stream = response.GetResponseStream();
            int readCount = stream.Read(buffer, 0, buffer.Length);
            while (readCount > 0)
            {
                mem.Write(buffer, 0, readCount);
                OnStatusUpdate(new PushStatusUpdateEventArgs((int)mem.Length, length));
                readCount = stream.Read(buffer, 0, buffer.Length);
            }
            stream.Close();
            return mem.ToArray();//bytes;
        }

        /// <summary>
        /// Gets the string content of the response.
        /// </summary>
        /// <returns></returns>
        public string GetString()
        {
            try
            {
                // GetBytes performs the whole request, so any failure, including ones from
                // CreateRequest, lands in the catch below.
                byte[] data = GetBytes();
                if (data == null)
                    return "";//增加try防止失败
                // The charset is looked up in this order: response header, then the body's own
                // text, then defaultEncoding.
                string encoding = GetEncodingFromHeaders();
                if (encoding == null)
                {
                    encoding = GetEncodingFromBody(data);
                }
                Encoding encodingObj;
                if (encoding == null)
                {
                    encodingObj = this.defaultEncoding;
                }
                else
                {
                    try
                    {
                        // An unknown or malformed name throws ArgumentException and falls back to
                        // defaultEncoding.
                        encodingObj = Encoding.GetEncoding(encoding);
                    }
                    catch (ArgumentException)
                    {
                        encodingObj = this.defaultEncoding;
                    }
                }
                string result = encodingObj.GetString(data);
                // Runs only after decoding succeeds; an exception thrown by the callback is caught
                // below like a request failure.
                successCallback(result);//代理成功时的回调
                return result;
            }
            catch (Exception ex)
            {

                writeErrorLog(ex);
                // On failure the exception's message is returned as the result instead of being
                // thrown.
                return ex.Message;
            }
        }
        private void writeErrorLog(Exception ex)
        {
            lock (this)
            {
            }
        }
        /// <summary>
        /// Gets the string content of the response by an specified encoding.
        /// </summary>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public string GetString(Encoding encoding)
        {
            // Unlike GetString(), this overload has no catch, so non-web exceptions propagate, and
            // successCallbackDg is not called.
            byte[] data = GetBytes();
            if (data == null)
            {
                return "";
            }
            return encoding.GetString(data);
        }

        /// <summary>
        /// To get the encoding in http header.
        /// </summary>
        /// <returns></returns>
        string GetEncodingFromHeaders()
        {
            // Example: a header of text/html; charset=utf-8 yields utf-8, because everything after
            // charset= up to the end of the header is taken.
            string encoding = null;
            string strContextType = responseHeaders != null ? responseHeaders["Content-Type"] : null;
            if (strContextType != null)
            {
                int charsetPos = strContextType.IndexOf("charset=");
                if (charsetPos != -1)
                {
                    encoding = strContextType.Substring(charsetPos + 8);
                }
            }
            return encoding;
        }
        /// <summary>
        /// To get the encoding in html head (<meta>).
        /// </summary>
        /// <returns></returns>
        string GetEncodingFromBody(byte[] data)
        {
            if (data == null)
                return "";
            string encoding = null;
            // The body is decoded as ASCII only to find the text charset=.
            string strContextType = Encoding.ASCII.GetString(data);
            if (strContextType != null)
            {
                int charsetPos = strContextType.IndexOf("charset=");
                if (charsetPos != -1)
                {
                    // Takes the text up to the next double quote, then trims that quote; for
                    // example, content="text/html; charset=gb2312" gives gb2312.
                    int result = strContextType.IndexOf(@"""", charsetPos);
                    if (result != -1)
                    {
                        int start = charsetPos + 8;
                        encoding = strContextType.Substring(start, result - start + 1);
                        encoding = encoding.TrimEnd(new char[] { '>', '\"' });
                    }
                }
            }
            return encoding;
        }
        /// <summary>
        /// Gets the http head content length.
        /// </summary>
        /// <returns></returns>
        public int HeadContentLength()
        {
            // Reset runs first, so the verb saved on the next line is always GET, and later calls
            // go out as GET.
            this.Reset();
            PushHttpVerb savedVerb = this.verb;
            this.verb = PushHttpVerb.HEAD;
            // Disposing the HEAD response releases it once the length has been read.
            using (HttpWebResponse headResp = GetResponse())
            {
                this.verb = savedVerb;
                // Returns -1 when the server sends no length. A failed request gives a null
                // response, and -1 is returned for it as well.
                if (headResp == null)
                {
                    return -1;
                }
                return (int)headResp.ContentLength;
            }
        }


        #endregion

        /// <summary>
        /// 请求源异常处理
        /// </summary>
        /// <param name="res"></param>
        protected void writeLog(WebException res)
        {
            // Does nothing when no delegate is assigned; the other two hooks follow the same
            // pattern.
            if (writeLogDg != null)
                writeLogDg(res);
        }
        /// <summary>
        /// 请求源超时
        /// </summary>
        protected void writeLogByTimeout()
        {
            if (writeLogByTimeoutgDg != null)
                writeLogByTimeoutgDg();
        }
        /// <summary>
        /// 请求后的代理
        /// </summary>
        /// <param name="str"></param>
        protected void successCallback(string str)
        {
            if (successCallbackDg != null)
            {
                successCallbackDg(str);
            }

        }

        /// <summary>
        /// Assigned directly by callers; leaving one null silences that report.
        /// </summary>
        public writeLogDelegate writeLogDg;//写错误日志
        public writeLogByTimeoutDelegate writeLogByTimeoutgDg; //超时写log
        public successCallbackDelegate successCallbackDg; //请求成功后的回调


        public delegate void writeLogDelegate(WebException res);
        public delegate void successCallbackDelegate(string str);
        public delegate void writeLogByTimeoutDelegate();

    }

    /// <summary>
    /// HeadContentLength sets HEAD, and CreateRequest picks POST on its own when fields or files
    /// are present.
    /// </summary>
    public enum PushHttpVerb
    {
        GET,
        POST,
        HEAD
    }

    /// <summary>
    /// Carries state across requests: CreateRequest sends Cookies, Referer and Origin from it, and
    /// GetResponse refills Cookies and Referer when KeepContext is true. PushHttpClient never reads
    /// Host.
    /// </summary>
    public class PushHttpClientContext
    {
        // Cookies associated with the context.
        private System.Net.CookieCollection cookies;
        // The target url of the html request.
        private string referer;

        // Html request host

        private string host;
        private string orign;

        /// <summary>
        /// Gets or sets the cookies associated with the context.
        /// </summary>
        public CookieCollection Cookies
        {
            get { return cookies; }
            set { cookies = value; }
        }

        /// <summary>
        /// Gets or sets the target url of the html request.
        /// </summary>
        public string Referer
        {
            get { return referer; }
            set { referer = value; }
        }

        /// <summary>
        /// Gets or sets the target url's host
        /// </summary>
        public string Host
        {
            get { return host; }
            set { host = value; }
        }


        /// <summary>
        /// //--设置请求头的 Origin
        /// </summary>
        public string Origin
        {
            get { return orign; }
            set { orign = value; }
        }
    }

    /// <summary>
    /// One part of a multipart body; FieldName becomes the form name and FileName the filename in
    /// its Content-Disposition header.
    /// </summary>
    public class PushHttpUploadingFile
    {

        string fileName;
        string fieldName;
        byte[] data;

        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        /// <summary>
        /// Gets or sets the name of the field in the html form.
        /// </summary>
        public string FieldName
        {
            get { return fieldName; }
            set { fieldName = value; }
        }

        /// <summary>
        /// Gets or sets the binary data of the uploading file
        /// </summary>
        public byte[] Data
        {
            get { return data; }
            set { data = value; }
        }

        public PushHttpUploadingFile(string fileName, string fieldName)
        {
            this.fileName = fileName;
            this.fieldName = fieldName;
            // FileMode.Open throws if the file does not exist.
            using (FileStream fs = new FileStream(fileName, FileMode.Open))
            {
                byte[] buff = new byte[fs.Length];
                // Reads the whole file with one Read into a buffer of the file's length; the
                // stream is closed when the using block ends.
                fs.Read(buff, 0, buff.Length);
                this.data = buff;
            }
        }

        public PushHttpUploadingFile(byte[] data, string fileName, string fieldName)
        {
            this.data = data;
            this.fileName = fileName;
            this.fieldName = fieldName;
        }
    }

    public enum PushFileExistsAction
    {
        /// <summary>
        /// Overwrites the local file.
        /// </summary>
        Overwrite,

        /// <summary>
        /// Appends the downloaded data to the local file.
        /// </summary>
        Append,

        /// <summary>
        /// Cancels current downloading.
        /// </summary>
        Cancel
    }

    /// <summary>
    /// Progress data for StatusUpdate: BytesGot is the running total so far, and BytesTotal is the
    /// Content-Length or -1 when unknown.
    /// </summary>
    public class PushStatusUpdateEventArgs : EventArgs
    {
        private readonly int bytesGot;
        private readonly int bytesTotal;

        public PushStatusUpdateEventArgs(int got, int total)
        {
            bytesGot = got;
            bytesTotal = total;
        }

        public int BytesGot
        {
            get { return bytesGot; }
        }

        public int BytesTotal
        {
            get { return bytesTotal; }
        }
    }



}

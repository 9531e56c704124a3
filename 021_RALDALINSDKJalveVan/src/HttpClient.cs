/*
 * Sends one HTTP request built from this object's public fields and returns the response body as
 * text. Callers set requestUrl, Method, headers and Content, then call SysncRequest. These fields
 * keep their values between calls, so anything not reset carries over to the next request. Error
 * responses that carry a body are returned as cleaned text instead of being thrown.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
namespace RALDALIN.SDK.JalveVan
{
    public class HttpClient
    {
        public HttpClient()
        {
        }

        public string Method = "POST";

        public string requestUrl { get; set; }

        public ConcurrentDictionary<string, string> headers = new ConcurrentDictionary<string, string>();

        public string appUrl;
        public string secretkey;
        public string Content { get; set; }

        private bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            // A server certificate is accepted only when validation reported no SSL policy errors.
            return errors == System.Net.Security.SslPolicyErrors.None;
        }

        public string SysncRequest()
        {
            // ServicePointManager is static, so this callback applies to every request in the
            // process, not just this one.
            ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
            HttpWebRequest req = WebRequest.Create(this.requestUrl) as HttpWebRequest;
            req.Method = this.Method;
            req.ContentType = "application/json";

            foreach (KeyValuePair<string, string> header in this.headers)
            {
                req.Headers[header.Key] = header.Value;
            }

            // The timeout is in milliseconds: 60000 is 60 seconds.
            req.Timeout = 60000;

            string webProxy = WebConfigHelper.GetSiteAppSetting("WebProxy");

            if (!string.IsNullOrEmpty(webProxy))
            {
                // The second argument makes local addresses bypass the proxy.
                req.Proxy = new WebProxy(webProxy, true);
            }


            if (!Content.IsNullOrEmpty())
            {
                // The body has to be written before GetResponse is called. When Content fails the
                // check, no body is sent at all.
                using (Stream stream = req.GetRequestStream())
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(this.Content);
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                }
            }
            try
            {
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (WebException webEx)
            {
                // webEx.Response is null for failures with no HTTP response, such as a timeout or
                // DNS error, and then the original WebException is rethrown.
                if (webEx.Response == null)
                {
                    throw;
                }
                using (var response = webEx.Response)
                {
                    using (Stream data = response.GetResponseStream()) 
                    using (var reader = new StreamReader(data))
                    {
                        string text = reader.ReadToEnd();
                        // Strips NUL, LF, CR and backslash characters, so a body of {\"a\":1}
                        // followed by CRLF comes back as {"a":1}.
                        return text.Replace("\0", "").Replace("\n", "").Replace("\r", "").Replace("\\", "");
                    }
                }
            }
        }
    }
}

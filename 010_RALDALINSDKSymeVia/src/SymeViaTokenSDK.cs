/*
 * Fetches an access token for one shop. The constructor checks every setting, and GetToken posts a
 * signed request with an empty body to apiUrl plus the token path, returning the Token and
 * ExpireTime. Unlike the bill calls, it sends X-ErpDataBase instead of an Authorization header and
 * does not go through SumbitToServer, so failures reach the caller as exceptions rather than as a
 * result object.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK.SymeVia.Result;
using System;
using System.Net;

namespace RALDALIN.SDK.SymeVia
{
    public class SymeViaTokenSDK : SymeViaHttpRequestBase
    {
        /// <summary>
        /// 数据库-节点标识
        /// </summary>
        protected string database = "";

        /// <summary>
        /// Appended directly to apiUrl with no separator handling.
        /// </summary>
        protected readonly string GetToken_URL = "/raldalin/api/v1/token/get";

        /// <summary>
        /// Validates every setting up front so that configuration gaps surface as SymeViaException
        /// with a readable message.
        /// </summary>
        public SymeViaTokenSDK(string apiUrl, string database, int shopId, string appId, string secret)
        {
            if (string.IsNullOrWhiteSpace(apiUrl))
            {
                throw new SymeViaException("未配置星河商贸接口地址，请ERP中配置经销商信息");
            }
            if (string.IsNullOrWhiteSpace(database))
            {
                throw new SymeViaException("未获取到数据库信息，请重新初始化全程通");
            }
            // Zero or negative IDs are rejected; the shop ID is also the key of the token cache in
            // SymeViaTokenSDkHelper.
            if (shopId <= 0)
            {
                throw new SymeViaException("未获取到网店信息");
            }
            if (string.IsNullOrWhiteSpace(appId))
            {
                throw new SymeViaException("未获取到应用信息");
            }
            if (string.IsNullOrWhiteSpace(secret))
            {
                throw new SymeViaException("未获取到应用信息，参数缺失");
            }

            this.apiUrl = apiUrl;
            this.database = database;
            this.shopId = shopId;
            this.appId = appId;
            this.secret = secret;
        }

        /// <summary>
        /// 获取Token
        /// </summary>
        /// <returns></returns>
        public SymeViaTokenResult GetToken()
        {
            var url = apiUrl + GetToken_URL;

            // Called directly, so custom headers and ClearCustomHead play no part in token
            // requests.
            var result = SumbitToken(url);

            if (result == null ||
                result.data == null ||
                string.IsNullOrWhiteSpace(result.data.Token))
            {
                // A missing body, missing data or blank Token all throw; the server's message is
                // used when one was parsed, and a fixed fallback text otherwise.
                throw new SymeViaException(result?.message ?? "获取token失败");
            }

            return result.data;
        }

        /// <summary>
        /// 获取Token专用
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private SymeViaBaseResult<SymeViaTokenResult> SumbitToken(string url)
        {
            // TimeOut is never assigned to this client, so the HttpClient default governs token
            // requests.
            http = new HttpClient(url);
            var webProxy = WebConfigHelper.GetAppSetting("WebProxy");
            if (!string.IsNullOrEmpty(webProxy)) http.webProxy = new System.Net.WebProxy(webProxy, true);


            var timestamp = DateTime.Now.ToTimeStamp(true).ToString();
            var requestId = Guid.NewGuid().ToString().ToLower();
            // No JSON body is sent, so the signature is computed over an empty body string.
            var sign = SymeViaSignHelper.GetSign(timestamp, requestId, "", secret);

            // The database identifier is sent here in place of an Authorization header.
            http.header.Add("X-ErpDataBase", database);
            http.header.Add("X-ShopId", shopId.ToString());
            http.header.Add("X-App-Id", appId);
            http.header.Add("X-Timestamp", timestamp);
            http.header.Add("X-Nonce", requestId);
            http.header.Add("X-Signature", sign);

            http.IsJSON = true;
            http.Verb = HttpVerb.POST;
            http.writeLogByTimeoutgDg = new HttpClient.writeLogByTimeoutDelegate(timeOutLog);
            http.writeLogDg = new HttpClient.writeLogDelegate(writeLogWebEx);
            http.successCallbackDg = new HttpClient.successCallbackDelegate(successCallback);
            // The base-class hooks are bound, so failures of the token request are logged but
            // clear no cached token; there is no try/catch, so errors from GetString or parsing
            // reach the caller.
            var result = http.GetString().ParseFormJson<SymeViaBaseResult<SymeViaTokenResult>>();
            return result;
        }
    }
}

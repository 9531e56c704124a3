using RALDALIN.Client.Infrastructure;
using RALDALIN.SDK.JalveVan.Model;
using System;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK.JalveVan.Param;

namespace RALDALIN.SDK.JalveVan
{
    /// <summary>
    /// Wraps one shared HttpClient, so every call on an instance reuses the same headers, URL and
    /// method state; calls on one instance are not meant to run in parallel.
    /// </summary>
    public class JalveVanSDK2
    {
        private HttpClient http;

        /// <summary>
        /// Not read by any method of this class; it is carried for callers.
        /// </summary>
        public int shopId;

        /// <summary>
        /// Sent as redirectUri when exchanging an authorization code, so it has to match the
        /// callback the code was issued for.
        /// </summary>
        public string callbackUrl = "";

        /// <summary>
        /// 初始化API
        /// </summary>
        /// <param name="appUrl">服务器地址</param>
        /// <param name="appKey">应用ID</param>
        /// <param name="appSecret">应用秘钥</param>
        /// <param name="secretkey">秘钥</param>
        /// <param name="openToken">授权开放令牌</param>
        /// <param name="_callBackUrl">回调地址</param>
        public JalveVanSDK2(string appUrl, string appKey, string appSecret, string secretkey, string openToken,string _callBackUrl)
        {
            http = new HttpClient();
            http.appUrl = appUrl.TrimEnd('/');
            http.headers["appKey"] = appKey;
            http.headers["appSecret"] = appSecret;
            // openToken is optional: with null or empty the header is left out, which suits the
            // token calls made before any open token exists.
            if (!string.IsNullOrEmpty(openToken))
            {
                http.headers["openToken"] = openToken;
            }
            http.secretkey = secretkey;
            this.callbackUrl = _callBackUrl;
        }
        /// <summary>
        /// 获取授权码
        /// </summary>
        /// <param name="tempCode"> </param>
        /// <returns></returns>
        public ResultBase<TokenResult> GetPerpetualUserToken(string tempCode)
        {
            // Method is a shared field, so it is set back after this call and later
            // Request calls keep the method they had before.
            string previousMethod = http.Method;
            http.Method = "GET";
            http.Content = "";
            // callbackUrl and tempCode are concatenated without URL encoding, so any '&', '?' or
            // '#' in them would split the query string.
            http.requestUrl = http.appUrl + "/auth/v2/getToken?redirectUri="+ callbackUrl + "&code=" + tempCode + "&grantType=authorization_code";
            // The body is whatever the server returned, including error bodies, which SysncRequest
            // reads from the WebException.
            string resultStr;
            try { resultStr = http.SysncRequest(); } finally { http.Method = previousMethod; }
            return resultStr.ParseFormJson<ResultBase<TokenResult>>();
        }
        /// <summary>
        /// 以刷新Token
        /// </summary>
        /// <param name="refreshToken"> </param>
        /// <returns></returns>
        public ResultBase<TokenResult> GetRefreshToken(string refreshToken)
        {
            string previousMethod = http.Method;
            http.Method = "GET";
            http.Content = "";
            // refreshToken goes into the query unencoded, like the code in GetPerpetualUserToken.
            http.requestUrl = http.appUrl + "/auth/v2/refreshToken?grantType=refresh_token&refreshToken=" + refreshToken;
            string resultStr;
            try { resultStr = http.SysncRequest(); } finally { http.Method = previousMethod; }
            return resultStr.ParseFormJson<ResultBase<TokenResult>>();
        }
        /// <summary>
        /// 创建发货单
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public string SaleDeliveryCreate(string content)
        {
            return Request("/tplus/api/v2/saleDelivery/Create", content);
        }

        /// <summary>
        /// 删除发货单
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public string DeleteSaleDeliveryCreate(string content)
        {
            // This path uses a different controller name from the create call, so the two cannot
            // be derived from one another.
            return Request("/tplus/api/v2/SaleDeliveryOpenApi/Delete", content);
        }

        /// <summary>
        /// 创建销售订单
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public string SaleOrderCreate(string content)
        {
            return Request("/tplus/api/v2/saleOrder/Create", content);
        }

        /// <summary>
        /// 删除销售订单
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public string SaleOrderDelete(string content)
        {
            return Request("/tplus/api/v2/saleOrder/Delete", content);
        }

        /// <summary>
        /// 创建快捷收款单
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public string ReceiveVoucherCreate(string content)
        {
            return Request("/tplus/api/v2/receiveVoucher/Create", content);
        }

        /// <summary>
        /// 创建存货
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public string InventoryCreate(string content)
        {
            return Request("/tplus/api/v2/inventory/Create", content);
        }
        /// <summary>
        /// 新增采购订单
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public string PurchaseOrderCreate(string content)
        {
            return Request("/tplus/api/v2/purchaseOrder/Create", content);
        }

        /// <summary>
        /// 创建进仓单
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public string PurchaseReceiveCreate(string content)
        {
            return Request("/tplus/api/v2/purchaseReceive/Create", content);
        }

        /// <summary>
        /// 采购到货单
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public string PurchaseArrivalCreate(string content)
        {
            return Request("/tplus/api/v2/purchaseArrival/Create", content);
        }
        /// <summary>
        /// 查询自定义单据体
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public string QueryUserdefInfo(string content)
        {
            // This is a query but it still goes through Request, so it uses the current Method and
            // sends content as the body.
            return Request("/tplus/api/v2/UserDefineItemAPI/QueryUserdefInfo", content);
        }
        /// <summary>
        /// 创建往来单位
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public string PartnerCreate(string content)
        {
            return Request("/tplus/api/v2/partner/Create", content);
        }
        /// <summary>
        /// 公共请求
        /// </summary>
        /// <param name="appUrl"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        private string Request(string appUrl, string content)
        {
            http.requestUrl = http.appUrl + appUrl;
            // An empty or null content sends no body at all, because SysncRequest skips writing
            // when Content is empty.
            http.Content = content;
            return http.SysncRequest();
        }

        /// <summary>
        /// 创建银行账户
        /// </summary>
        /// <param name="reqAccount"></param>
        public string BankAccountCreate(string reqAccount)
        {
            return Request("/tplus/api/v2/BankAccount/Create", reqAccount);
        }
    }
}

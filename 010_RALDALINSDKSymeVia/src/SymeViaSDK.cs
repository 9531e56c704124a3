/*
 * Client for bill operations: each public method wraps one bill or a list into a SymeViaBaseParam
 * under items and posts it through SumbitToServer to a fixed path. Authorization comes from a
 * SymeViaTokenSDkHelper built from the same login user, whose token cache is shared per shop ID.
 * Two response hooks keep that cache current: an HTTP 401 carried by a WebException, or a parsed
 * body with code -401, removes the cached token so the next call fetches a new one. The failing
 * call is not retried, and the caller receives its result as is.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.ErpAPI;
using RALDALIN.SDK.SymeVia.Param;
using RALDALIN.SDK.SymeVia.Result;
using System.Collections.Generic;
using System.Net;

namespace RALDALIN.SDK.SymeVia
{
    public class SymeViaSDK : SymeViaHttpRequestBase
    {
        /// <summary>
        /// Source of the Authorization header for every bill request.
        /// </summary>
        private SymeViaTokenSDkHelper tokenHelper;

        /// <summary>
        /// The token helper is created first. Its constructor validates the user's settings and
        /// throws SymeViaException when any of them is missing.
        /// </summary>
        public SymeViaSDK(SymeViaLoginUser currentUser)
        {
            // The fields copied below are the same settings the helper validated, so bill requests
            // and token requests share URL, shop, app and secret.
            tokenHelper = new SymeViaTokenSDkHelper(currentUser);

            apiUrl = currentUser.apiUrl;
            shopId = currentUser.shopId;
            appId = currentUser.appId;
            secret = currentUser.secret;
        }

        protected override void writeLogWebEx(WebException webEx)
        {
            // Response is null when no HTTP reply arrived, so only a real 401 status clears the
            // token; logging happens in every case.
            var response = webEx.Response as HttpWebResponse;
            if (response != null &&
                response.StatusCode == HttpStatusCode.Unauthorized)
            {
                //Token过期
                tokenHelper.RemoveToken();
            }
            base.writeLogWebEx(webEx);
        }

        protected override void successCallback(string str)
        {
            // The body HttpClient reports as successful is parsed again here only to check the
            // code, separately from post's own parse into the caller's result type.
            SymeViaBaseResult result = str.ParseFormJson<SymeViaBaseResult>();
            if (result != null &&
                result.code == -401)
            {
                //Token过期
                tokenHelper.RemoveToken();
            }
        }

        protected override string GetAuthorization()
        {
            // Returns the cached token for this shop or fetches one; a failed fetch throws
            // SymeViaException, which SumbitToServer turns into a failed result.
            return tokenHelper.GetToken();
        }

        #region 单据
        /// <summary>
        /// 保存销售出库单
        /// </summary>
        /// <param name="bill"></param>
        /// <returns></returns>
        public SymeViaBaseResult<List<SymeViaBillAddResult>> SaveSaleBill(SymeViaBillAddParam bill)
        {
            // Single-bill overload: it wraps the bill in a one-element list, so data still comes
            // back as a list.
            return SaveSaleBill(new List<SymeViaBillAddParam>() { bill });
        }

        /// <summary>
        /// 销售出库单保存
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public SymeViaBaseResult<List<SymeViaBillAddResult>> SaveSaleBill(List<SymeViaBillAddParam> list)
        {
            // Every bill endpoint wraps its list in an object under "items". Each bill's own
            // outcome comes back as one SymeViaBillAddResult in data.
            var param = new SymeViaBaseParam<List<SymeViaBillAddParam>>();
            param.items = list;
            // Posted to the sale path; the path alone tells the server which bill type this is.
            return SumbitToServer<SymeViaBaseResult<List<SymeViaBillAddResult>>>("/raldalin/api/v1/bill/sale", param);
        }

        /// <summary>
        /// 取消销售出库单
        /// </summary>
        /// <param name="bill"></param>
        /// <returns></returns>
        public SymeViaBaseResult<List<SymeViaBillAddResult>> CancelSaleBill(SymeViaBillCancelParam bill)
        {
            // Same one-element list wrapping as the save overloads.
            return CancelSaleBill(new List<SymeViaBillCancelParam>() { bill });
        }

        /// <summary>
        /// 销售出库单取消
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public SymeViaBaseResult<List<SymeViaBillAddResult>> CancelSaleBill(List<SymeViaBillCancelParam> list)
        {
            var param = new SymeViaBaseParam<List<SymeViaBillCancelParam>>();
            param.items = list;
            // Cancellations take SymeViaBillCancelParam but return the same SymeViaBillAddResult
            // list as saves.
            return SumbitToServer<SymeViaBaseResult<List<SymeViaBillAddResult>>>("/raldalin/api/v1/bill/sale-cancel", param);
        }

        /// <summary>
        /// 保存销售订单
        /// </summary>
        /// <param name="bill"></param>
        /// <returns></returns>
        public SymeViaBaseResult<List<SymeViaBillAddResult>> SaveOrderBill(SymeViaOrderBillAddParam bill)
        {
            // Single order wrapped in a one-element list.
            return SaveOrderBill(new List<SymeViaOrderBillAddParam>() { bill });
        }

        /// <summary>
        /// 销售订单保存
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public SymeViaBaseResult<List<SymeViaBillAddResult>> SaveOrderBill(List<SymeViaOrderBillAddParam> list)
        {
            var param = new SymeViaBaseParam<List<SymeViaOrderBillAddParam>>();
            param.items = list;
            // Orders use their own SymeViaOrderBillAddParam, while the response shape matches sale
            // bills.
            return SumbitToServer<SymeViaBaseResult<List<SymeViaBillAddResult>>>("/raldalin/api/v1/bill/order", param);
        }

        /// <summary>
        /// 取消销售订单
        /// </summary>
        /// <param name="bill"></param>
        /// <returns></returns>
        public SymeViaBaseResult<List<SymeViaBillAddResult>> CancelOrderBill(SymeViaBillCancelParam bill)
        {
            // One-element list wrapping for order cancellation.
            return CancelOrderBill(new List<SymeViaBillCancelParam>() { bill });
        }

        /// <summary>
        /// 销售订单取消
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public SymeViaBaseResult<List<SymeViaBillAddResult>> CancelOrderBill(List<SymeViaBillCancelParam> list)
        {
            var param = new SymeViaBaseParam<List<SymeViaBillCancelParam>>();
            param.items = list;
            // Shares the cancel parameter type with sale cancellation; only the path differs.
            return SumbitToServer<SymeViaBaseResult<List<SymeViaBillAddResult>>>("/raldalin/api/v1/bill/order-cancel", param);
        }

        /// <summary>
        /// 销售订单用户完结
        /// </summary>
        /// <param name="bill"></param>
        /// <returns></returns>
        public SymeViaBaseResult<List<SymeViaBillAddResult>> UserFinishOrderBill(SymeViaBillCancelParam bill)
        {
            // One-element list wrapping for finishing an order.
            return UserFinishOrderBill(new List<SymeViaBillCancelParam>() { bill });
        }

        /// <summary>
        /// 销售订单完结
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public SymeViaBaseResult<List<SymeViaBillAddResult>> UserFinishOrderBill(List<SymeViaBillCancelParam> list)
        {
            var param = new SymeViaBaseParam<List<SymeViaBillCancelParam>>();
            param.items = list;
            // Finishing reuses SymeViaBillCancelParam, so the same parameter object can cancel or
            // finish an order depending on which method is called.
            return SumbitToServer<SymeViaBaseResult<List<SymeViaBillAddResult>>>("/raldalin/api/v1/bill/order-UserFinish", param);
        }

        /// <summary>
        /// 保存退货单
        /// </summary>
        /// <param name="bill"></param>
        /// <returns></returns>
        public SymeViaBaseResult<List<SymeViaBillAddResult>> SaveReturnBill(SymeViaBillAddParam bill)
        {
            // One-element list wrapping for returns.
            return SaveReturnBill(new List<SymeViaBillAddParam>() { bill });
        }

        /// <summary>
        /// 退货单保存
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public SymeViaBaseResult<List<SymeViaBillAddResult>> SaveReturnBill(List<SymeViaBillAddParam> list)
        {
            var param = new SymeViaBaseParam<List<SymeViaBillAddParam>>();
            param.items = list;
            // Returns are saved with the same SymeViaBillAddParam as sales; only the path decides
            // the bill type.
            return SumbitToServer<SymeViaBaseResult<List<SymeViaBillAddResult>>>("/raldalin/api/v1/bill/return", param);
        }

        /// <summary>
        /// 取消退货单
        /// </summary>
        /// <param name="bill"></param>
        /// <returns></returns>
        public SymeViaBaseResult<List<SymeViaBillAddResult>> CancelReturnBill(SymeViaBillCancelParam bill)
        {
            // One-element list wrapping for return cancellation.
            return CancelReturnBill(new List<SymeViaBillCancelParam>() { bill });
        }

        /// <summary>
        /// 退货单取消
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public SymeViaBaseResult<List<SymeViaBillAddResult>> CancelReturnBill(List<SymeViaBillCancelParam> list)
        {
            var param = new SymeViaBaseParam<List<SymeViaBillCancelParam>>();
            param.items = list;
            // Posted to the return-cancel path with the usual items wrapper.
            return SumbitToServer<SymeViaBaseResult<List<SymeViaBillAddResult>>>("/raldalin/api/v1/bill/return-cancel", param);
        }
        #endregion
    }
}

/*
 * Sends each ERP online-sales operation as one multipart POST to the configured URL and turns the
 * reply into a typed result. Every method follows the same path: ParameterInformation.GetDic wraps
 * the request with an interface-type name and signs it, HttpPostData posts it,
 * StringExt.Base64ToStr decodes the Base64 reply, and ParseFormJson maps the JSON onto the result
 * type. The ParameterInformation given to the constructor supplies the URL, key and password for
 * all calls. Some methods also log the decoded reply through writeLog, which checks the shop's
 * logging setting.
 */
using Newtonsoft.Json;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK.BelvaLix.Enum;
using RALDALIN.SDK.BelvaLix.Model;
using RALDALIN.SDK.BelvaLix.Param;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.SDK.BelvaLix
{
    public class BaseApi : HttpRequestBase, IBaseApi
    {
        /// <summary>
        /// EAS网上销售接口API基类
        /// </summary>
        
        private ParameterInformation _parameter;
        public BaseApi(ParameterInformation parameter)
        {
            _parameter = parameter;
        }
        /// <summary>
        /// Timeout in milliseconds for every call here except GetGoodsStock, which passes 10000
        /// directly.
        /// </summary>
        int timeOut = 20000;
        /// <summary>
        /// Generic form of the push methods: the caller names the interface type and the result
        /// type. Unlike the typed methods, it logs the request (via GetJsonByObj) and the decoded
        /// reply against the URL and shop.
        /// </summary>
        public T2 BasePush<T, T2>(T request, string interfaceType,string ShopId)
        {
            //base上传接口通用处理方式，适用于入库单等无特殊处理的接口
            var retStr = StringExt.Base64ToStr(HttpPostData(_parameter.Url, timeOut, _parameter.GetDic<T>(request, interfaceType)));
            writeLog("时间：" + DateTime.Now.ToString() + "\r\n参数：" + request.GetJsonByObj() + "\r\n结果：" + retStr + "\r\n",_parameter.Url,ShopId);
            return retStr.ParseFormJson<T2>();
        }
        /// <summary>
        /// shopId is not used here and nothing is logged; the same holds for PushOrder,
        /// CancelOrder, PushReturnOrder and FindOrderStatus.
        /// </summary>
        public IBasePageApiResult<GoodsResult> PushGoods(GoodsRequest request,string shopId)
        {
            return StringExt.Base64ToStr(HttpPostData(_parameter.Url, timeOut, _parameter.GetDic(request, InterfaceType.商品信息增量.ToString()))).ParseFormJson<BasePageApiResult<GoodsResult>>();
        }
        /// <summary>
        /// 推送订单
        /// </summary>
        /// <param name="request">订单信息</param>
        /// <returns></returns>
        public IBaseApiResult PushOrder(OrderRequest request,string shopId)
        {
            return StringExt.Base64ToStr(HttpPostData(_parameter.Url, timeOut, _parameter.GetDic(request, InterfaceType.网上销售订单.ToString()))).ParseFormJson<BaseApiResult>();
        }
        /// <summary>
        /// 取消订单
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public IBaseApiResult CancelOrder(OrderStatesRequest request,string shopId)
        {
            return StringExt.Base64ToStr(HttpPostData(_parameter.Url, timeOut, _parameter.GetDic(request, InterfaceType.网上销售订单取消.ToString()))).ParseFormJson<BaseApiResult>();
        }
        /// <summary>
        /// 推送退货订单
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public IBaseApiResult PushReturnOrder(ReturnOrderRequest request,string shopId)
        {
            return StringExt.Base64ToStr(HttpPostData(_parameter.Url, timeOut, _parameter.GetDic(request, InterfaceType.网上销售退货.ToString()))).ParseFormJson<BaseApiResult>();
        }
        public OrderStatusResult FindOrderStatus(OrderStatesRequest request,string shopId)
        {
            return StringExt.Base64ToStr(HttpPostData(_parameter.Url, timeOut, _parameter.GetDic(request, InterfaceType.网上销售订单状态.ToString()))).ParseFormJson<OrderStatusResult>();
        }
        /// <summary>
        /// Splits the stock query by company organization, sends one request per organization, and
        /// merges the detail rows of each successful reply. Success on the returned result is
        /// always true; a reply that fails to parse or reports Success false adds no rows. Example:
        /// details for organizations A, B, A give two calls, one with the two A rows and one with
        /// the B row.
        /// </summary>
        public GoodsStockResult GetGoodsStock(GoodsStockRequest request, string shopId)
        {
            var details = request.Details;

            var list = details.GroupBy(s => new { s.CorporateInstitutions }).Select(g => new { g.Key, Num = g.Count() });
            //返回结果
            GoodsStockResult result = new GoodsStockResult();
            result.Success = true;
            result.details = new List<GoodsStockDetailResult>();
            foreach (var o in list)
            {
                var orgId = o.Key.CorporateInstitutions.ToString();
                //获取该组织机构的数据
                var requestData = new GoodsStockRequest()
                {
                    Details = details.Where(x => x.CorporateInstitutions == orgId).ToList()
                };
                //调用易graph接口处理该组织机构的数据
                if (requestData.Details != null && requestData.Details.Count > 0)
                {
                    var datas = _parameter.GetDic(requestData, InterfaceType.商品实时库存.ToString());
                    string PostStr = HttpPostData(_parameter.Url, 10000, datas);
                    PostStr = StringExt.Base64ToStr(PostStr);
                    var temp = PostStr.ParseFormJson<GoodsStockResult>();
                    if (temp != null && temp.Success)
                    {
                        if (temp.details != null)
                        {
                            //将处理结果追加入返回结果
                            result.details.AddRange(temp.details);
                        }
                    }
                    // Each decoded reply is logged whether or not it succeeded, subject to the
                    // shop's logging setting.
                    writeLog(PostStr,"",shopId);
                }
            }
            return result;
        }
        public GoodsPriceResult GetGoodsPrice(GoodsPriceRequest request, string shopId)
        {
            var datas = _parameter.GetDic(request, InterfaceType.商品价格信息.ToString());
            string PostStr = HttpPostData(_parameter.Url, timeOut, datas);
            PostStr = StringExt.Base64ToStr(PostStr);
            var temp = PostStr.ParseFormJson<GoodsPriceResult>();
            writeLog(PostStr,"",shopId);
            return temp;

        }
        /// <summary>
        /// Same pattern as GetGoodsPrice against the incremental customer/supplier interface; the
        /// parsed paged result is logged and returned as it is.
        /// </summary>
        public BasePageApiResult<BTypeResult> GetBType(BTypeRequest request,string shopId)
        {
            var datas = _parameter.GetDic(request, InterfaceType.客商信息增量.ToString());
            string PostStr = HttpPostData(_parameter.Url, timeOut, datas);
            PostStr = StringExt.Base64ToStr(PostStr);
            var temp = PostStr.ParseFormJson<BasePageApiResult<BTypeResult>>();
            writeLog(PostStr,"",shopId);
            return temp;
        }
    }

}

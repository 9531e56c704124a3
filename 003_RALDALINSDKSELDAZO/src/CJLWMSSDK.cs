/*
 * Client for the remote service's order, consignor, storage, product and waybill endpoints, built
 * on SELDAZOHttpRequestBase. Each public method picks a relative path and a request body, then
 * calls the inherited SumbitToServer<T>, which joins the path to APIUrl, signs the body with AppId
 * and AppSecret, posts it and parses the reply into the requested type. The three values set in
 * the constructor are the only state, so one instance can serve every call. All calls except the
 * product searches get their reply wrapped in WMSResultBase, whose result flag and msg sit beside
 * data.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK.SELDAZO.Model;
using RALDALIN.SDK.SELDAZO.ModelParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.SDK.SELDAZO
{
    public class CJLWMSSDK: SELDAZOHttpRequestBase
    {

        /// <summary>
        /// The second argument is stored as AppSecret and the third as AppId, so argument order
        /// matters; apiUrl must be non-null because SumbitToServer trims it.
        /// </summary>
        public CJLWMSSDK(string apiUrl, string _token, string _name)
        {
            APIUrl = apiUrl;
            AppSecret = _token;
            AppId = _name;
        }

        /// <summary>
        /// 销售出库
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public WMSResultBase<WMSOrderResult> Sale_OrderAdd(WMSParamSaleOrderAdd model)
        {
            return SumbitToServer<WMSResultBase<WMSOrderResult>>("api/outbound/order/add", model);
        }



        /// <summary>
        /// 销售出库-取消
        /// </summary>
        /// <param name="StoreOrderCode"></param>
        /// <param name="ConsignorCode"></param>
        /// <param name="Storage_Id"></param>
        /// <returns></returns>
        public WMSResultBase<int> Sale_OrderCancel(string StoreOrderCode, string ConsignorCode, string Storage_Id)
        {

            // Cancellation has no typed parameter class: the three identifiers go into an
            // anonymous object, which becomes both the posted JSON and part of the signed string.
            var once = new
            {
                StoreOrderCode = StoreOrderCode,
                ConsignorCode= ConsignorCode,
                Storage_Id=Storage_Id
            };
            return SumbitToServer<WMSResultBase<int>>("api/outbound/order/cancel", once);

        }


        /// <summary>
        /// 获取货主列表
        /// </summary>
        /// <returns></returns>
        public WMSResultBase<List<WMSConsignor>> GetConsignorList()
        {
            // The body is never empty: a fixed ConsignorCode = true value is posted and signed,
            // with no input from the caller.
            var once = new
            {
                ConsignorCode = true
            };
            return SumbitToServer<WMSResultBase<List<WMSConsignor>>>("api/basicInfo/base/consignor/getList", once);

        }


        /// <summary>
        /// 新增货主信息
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public WMSResultBase<int> AddConsignor(object obj)
        {
            // obj is passed through untyped, so whatever shape it has is serialized and signed as
            // it is.
            return SumbitToServer<WMSResultBase<int>>("api/Base_Consignor/Add", obj);
        }


        /// <summary>
        /// 采购入库
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public WMSResultBase<WMSOrderResult> Purchase_Order(WMSParamPurchaseOrderAdd model)
        {
            return SumbitToServer<WMSResultBase<WMSOrderResult>>("api/Purchase_Order/Add", model);
        }


        /// <summary>
        /// WMS采购入库单接口
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public WMSResultBase<WMSInboundOrderResult> InboundOrderAdd(WMSParamInboundOrderAdd model)
        {
            return SumbitToServer<WMSResultBase<WMSInboundOrderResult>>("api/inbound/order/add", model);
        }

        /// <summary>
        /// 获取仓库列表
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public WMSResultBase<List<StorageResult>> GetStorageList(string name)
        {

            var once = new
            {
                name = name
            };

            return SumbitToServer<WMSResultBase<List<StorageResult>>>("api/basicInfo/base/storage/getList", once);

        }


        /// <summary>
        /// 同步商品
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public System.Collections.Generic.List<ProductResult> GetProduct(object obj)
        {
            // Unlike the other calls, the reply is parsed straight into a list without the
            // WMSResultBase envelope, so there is no result flag or msg to check.
            return SumbitToServer<List<ProductResult>>("api/Base_ProductInfo/Search", obj);
        }


        /// <summary>
        /// 同步商品
        /// </summary>
        /// <param name="skuNo"></param>
        /// <returns></returns>
        public System.Collections.Generic.List<ProductResult> GetProductBySkuNo(String skuNo)
        {
            var obj = new
            {
                ProductCode = skuNo
            };

            // Example: skuNo "A100" sends an object whose only property is ProductCode = "A100" to
            // the same search path that GetProduct uses.
            return GetProduct(obj);
        }

        /// <summary>
        /// 直通物流下单  (兼容旧版 下单程序保持不变)
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public WMSResultBase<WMSResultModel> AddWayBill(WMSParamWayBillAdd obj)
        {
            // The data in the reply is a WMSResultModel that holds the waybill id as an integer.
            return SumbitToServer<WMSResultBase<WMSResultModel>>("api/open/wayBillAdd", obj);
        }
    }
}

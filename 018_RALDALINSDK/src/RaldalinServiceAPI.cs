/*
 * Wraps a remote HTTP API. Each public method writes an endpoint name into the inherited data
 * dictionary under "method", adds its parameters, and sends the request through the inherited
 * SumbitToServer, typed to the expected result shape. The constructors take the server address
 * from configuration and put the version, access token and shop id into data; Cleatedata writes
 * those three back after the base reset. Most endpoint methods pass their parameters through
 * Setdata, which throws unless a method name, access token and shop id are present, so "method"
 * must be assigned before Setdata is called. All calls on one instance share the same data
 * dictionary, timeout and post flag.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.SDK
{
    /// <summary>
    /// Instance state is the inherited data dictionary plus the three public fields below. No
    /// endpoint method here removes keys from data, and several change TimeOut, so entries and
    /// settings written by one call are still on the instance when the next call runs.
    /// </summary>
    public class RaldalinServiceAPI : HttpRequestBase
    {
        /// <summary>
        /// Copied into data["accessToken"] by the three-argument constructor and by Cleatedata.
        /// Assigning the field later does not change data until Cleatedata runs. It stays null with
        /// the one-argument constructor, so Setdata then rejects every method except
        /// Token.GetAccessToken.
        /// </summary>
        public string AccessToken = null;

        /// <summary>
        /// Shop id as text, written to data["ecshop"] at the same points as AccessToken and with
        /// the same timing. It stays empty with the one-argument constructor, so Setdata then
        /// throws for any method other than Token.GetAccessToken.
        /// </summary>
        public string ShopId = "";

        /// <summary>
        /// Field initializers run before the constructor body, so the constructor puts "1" into
        /// data["version"] unless this value is changed. A later change reaches data only when
        /// Cleatedata writes it back.
        /// </summary>
        public string version = "1";

        /// <summary>
        /// Sets APIUrl, stores the secret, seeds data with the version and turns on the post flag.
        /// It never writes accessToken or ecshop into data, so on an instance built only this way
        /// Setdata throws for every method except Token.GetAccessToken.
        /// </summary>
        public RaldalinServiceAPI(string appSercet)
        {
            if (IsDebug)
            {
                APIUrl = "http://open.test.example";
                // GetServerUrl lowercases the configured text, so a debug override reaches APIUrl
                // entirely in lower case, path included.
                if (!string.IsNullOrEmpty(GetServerUrl))
                {
                    APIUrl = GetServerUrl;
                }
            }
            else
            {
                // Release mode ignores the "apiurl" setting at this point, though the
                // three-argument constructor can still replace this address with a per-shop one.
                APIUrl = enableSSL ? "https://api.shop.example" : "http://api.shop.example";
            }
            // The same secret is later passed to EncryptHelper.EncryptAES by addExtractErrorLog.
            Secret = appSercet;
            data["version"] = version;
            IsAllParamIsPost = true;
        }

        /// <summary>
        /// True only when the site setting "enableSSL" equals "true" with case ignored, so "TRUE"
        /// and "True" both count. Any other text, such as "1" or "yes", leaves the plain http host
        /// in place.
        /// </summary>
        public bool enableSSL
        {
            get
            {
                return WebConfigHelper.GetSiteAppSetting("enableSSL").ToLower() == "true";
            }
        }

        public string GetServerUrl
        {
            get
            {
                return WebConfigHelper.GetSiteAppSetting("apiurl").ToLower();
            }
        }

        /// <summary>
        /// When data holds a non-empty "ecshop" entry, returns the per-shop "apiurl" read through
        /// GetappSettings, keyed by that shop id. Otherwise it returns the lowercased site-wide
        /// value. Once a shop id is present the site value is not used as a fallback, so an empty
        /// per-shop setting gives an empty result. The per-shop value is not lowercased.
        /// </summary>
        public string getAreaServerUrl
        {
            get
            {
                var siteurl = WebConfigHelper.GetSiteAppSetting("apiurl").ToLower();
                if (data.ContainsKey("ecshop"))
                {
                    var Ecshop = data["ecshop"].ToString();
                    if (!string.IsNullOrEmpty(Ecshop))
                    {
                        return WebConfigHelper.GetappSettings(Ecshop, "apiurl");
                    }
                }
                return siteurl;
            }
        }


        /// <summary>
        /// Chains to the one-argument constructor first, so APIUrl already holds the debug or
        /// release address. It then stores the token and shop id in both the fields and data.
        /// Because data["ecshop"] now comes from an int and is never empty, getAreaServerUrl always
        /// takes its per-shop branch: shopId 42 looks up GetappSettings("42", "apiurl"). A
        /// non-empty result replaces APIUrl even in release mode; an empty one keeps the earlier
        /// address.
        /// </summary>
        public RaldalinServiceAPI(string appSercet, string AccessToken, int shopId)
            : this(appSercet)
        {
            this.AccessToken = AccessToken;
            this.ShopId = shopId.ToString();
            data["accessToken"] = AccessToken;
            data["ecshop"] = shopId.ToString();
            var apiurl = getAreaServerUrl;
            if (!string.IsNullOrEmpty(apiurl))
            {
                APIUrl = apiurl;
            }
        }


        #region 徽标服务客户端接口信息



        /// <summary>
        /// Sends BI.Bill.GetDesensitizeData without calling Setdata, so the method, token and shop
        /// checks do not run. No new parameters are added, and data keeps whatever earlier calls
        /// left in it apart from "method".
        /// </summary>
        public BIBillGetDesensitizeDataResult GetDesensitizeData()
        {
            IsAllParamIsPost = true;
            data["method"] = "BI.Bill.GetDesensitizeData";
            return SumbitToServer<BIBillGetDesensitizeDataResult>();
        }

        #endregion

        #region 授权接口

        /// <summary>
        /// 获取接口令牌权限
        /// </summary>
        /// <param name="AppID"></param>
        /// <returns></returns>
        public CoreAPIResult<AccessToken> GetRaldalinAccessToken(string AppID)
        {
            // AppID is written straight into data rather than through Setdata, so this request
            // skips the token and shop checks. The "AppID" entry also stays in data for later
            // calls on this instance.
            data["AppID"] = AppID.ToString();
            data["method"] = "Token.GetAccessToken";
            return SumbitToServer<CoreAPIResult<AccessToken>>();
        }

        #endregion

        #region 订单处理接口

        /// <summary>
        /// This is the usual endpoint shape. Set the method name first, because Setdata throws when
        /// "method" is missing or empty. Then hand the caller's parameters to Setdata and submit
        /// with the expected result type. This method does not set the post flag itself, so it uses
        /// whatever value the instance holds, which the constructor set to true.
        /// </summary>
        public CoreAPIResult<OrdersListResult> OrderGetAll(Dictionary<string, string> param)
        {
            data["method"] = "Order.GetAllOrder";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<OrdersListResult>>();
        }

        /// <summary>
        /// 获取EC指定区间的订单状态
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<List<OrderIndexResult>> OrderGetStatus(Dictionary<string, string> param)
        {
            // Returns the status list exactly as deserialized; this class does not filter or check
            // it.
            data["method"] = "Order.GetStatus";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<List<OrderIndexResult>>>();
        }

        /// <summary>
        /// 根据订单编码获取单个订单信息
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public OrderIndexResult OrderGetByOrderNo(string orderID, string orderState)
        {
            // Reuses the Order.GetAllOrder endpoint as a single-order lookup, filtered by order id
            // and state, with timeType fixed at "2".
            var param = new Dictionary<string, string>();
            param["orderID"] = orderID;
            param["orderState"] = orderState;
            param["timeType"] = "2";
            data["method"] = "Order.GetAllOrder";
            Setdata(param);
            var result = SumbitToServer<CoreAPIResult<OrdersListResult>>();
            // If result.result is null, the lifted comparison null > 0 is false and the method
            // returns null. If total is 1 or more, the first entry of orders is returned and any
            // others are ignored.
            if (result.result?.total > 0)
            {
                return result.result?.orders[0];
            }
            return null;
        }


        /// <summary>
        /// 本地订单出库
        /// </summary>
        /// <param name="param"></param>
        public CoreAPIResult<OrderOutStorageResult> OrderOutStorage(Dictionary<string, string> param)
        {
            data["method"] = "Order.OutStorage";
            Setdata(param);
            // The constructor already set this flag. Setting it again just before the submit makes
            // this call post regardless of any change made to the flag since construction.
            IsAllParamIsPost = true; //强制转Post
            return SumbitToServer<CoreAPIResult<OrderOutStorageResult>>();
        }
        /// <summary>
        /// 停止发货
        /// </summary>
        /// <param name="param"></param>
        public CoreAPIResult<int> OrderStopOutStorage(Dictionary<string, string> param)
        {
            data["method"] = "Order.StopOutStorage";
            Setdata(param);
            IsAllParamIsPost = true; //强制转Post
            return SumbitToServer<CoreAPIResult<int>>();
        }


        /// <summary>
        /// Passes the server's integer result back unchanged; this class gives it no meaning.
        /// </summary>
        public CoreAPIResult<int> UpdateOrderItem(Dictionary<string, string> param)
        {
            data["method"] = "Order.UpdateOrderItem";
            Setdata(param);
            IsAllParamIsPost = true; //强制转Post
            return SumbitToServer<CoreAPIResult<int>>();
        }



        #endregion

        #region 商品接口
        /// <summary>
        /// 根据商品SKU获取商品信息接口
        /// </summary>
        /// <param name="skuId"></param>
        /// <returns></returns>
        public SkuModel GetSkuById(string skuId)
        {
            // Wraps GetSkuList with a single skuID filter, so this lookup also leaves TimeOut at
            // 60000.
            var param = new Dictionary<string, string>();
            param["skuID"] = skuId;
            var result = GetSkuList(param);
            // A null response, null payload, null list and empty list all give null. When several
            // SKUs come back, only index 0 is returned.
            if (result == null || result.result == null || result.result.skuList == null || result.result.skuList.Count == 0)
            {
                return null;
            }
            return result.result.skuList[0];
        }

        /// <summary>
        /// 根据商品SKU获取商品信息接口
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<SkuListResult> GetSkuList(Dictionary<string, string> param)
        {
            // Nothing in this class sets TimeOut back, so later calls on the same instance also
            // run with 60000 unless another method changes it.
            TimeOut = 60000;
            data["method"] = "Product.GetSkuList";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<SkuListResult>>();
        }



        /// <summary>
        /// Same pattern as GetSkuById: a single productID filter through GetAllProduct, null for
        /// any missing layer or an empty list, otherwise the first product. Unlike GetSkuList, this
        /// path leaves TimeOut unchanged.
        /// </summary>
        public Product GetProductByProductId(string productID)
        {
            var param = new Dictionary<string, string>();
            param["productID"] = productID;
            var result = GetAllProduct(param);
            if (result == null || result.result == null || result.result.productsList == null || result.result.productsList.Count == 0)
            {
                return null;
            }
            return result.result.productsList[0];
        }

        public CoreAPIResult<ProductListResult> GetAllProduct(Dictionary<string, string> param)
        {
            data["method"] = "Product.GetAllProduct";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<ProductListResult>>();
        }

        /// <summary>
        /// 根据仓库相关id获取仓库列表
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<StorageResult> GetStorageList(Dictionary<string, string> param)
        {
            // Uses the shared timeout and post flag as they stand on the instance.
            data["method"] = "Storage.GetAllStorage";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<StorageResult>>();
        }
        /// <summary>
        /// 设置商品的可发库存
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<UpdateSkuStockResult> UpdateSkuStock(Dictionary<string, string> param)
        {
            // The stock values are whatever the caller put in param; this method only names the
            // endpoint and validates the session entries.
            data["method"] = "Product.UpdateSkuStock";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<UpdateSkuStockResult>>();
        }

        #endregion

        #region 系统设置接口
        /// <summary>
        /// 获取EC后台的服务器时间
        /// </summary>
        /// <returns></returns>
        public DateTime ServerDataTime()
        {
            // Does not call Setdata. The untyped result field goes through
            // ToDateTimeIfNullOrEmpty, with this machine's DateTime.Now passed as the fallback
            // argument.
            data["method"] = "Tool.datetime";
            return SumbitToServer<CoreAPIResult>().result.ToDateTimeIfNullOrEmpty(DateTime.Now);
        }
        /// <summary>
        /// Writes key and module straight into data, skipping Setdata and its checks, and discards
        /// the response. Exceptions thrown by SumbitToServer still reach the caller. Both entries
        /// stay in data afterwards.
        /// </summary>
        public void SetTag(string key, string module)
        {
            data["method"] = "Tool.SetTag";
            data["key"] = key;
            data["module"] = module;
            SumbitToServer<CoreAPIResult>();
        }
        #endregion

        /// <summary>
        /// Validation step used by most endpoint methods before they hand parameters to
        /// base.Setdata. It needs a non-empty "method" entry, so callers assign the method name
        /// first. For every method except Token.GetAccessToken it also needs non-empty accessToken
        /// and ecshop entries, which only the three-argument constructor or Cleatedata put there. A
        /// failed check throws a plain Exception before base.Setdata is reached, so param is not
        /// applied.
        /// </summary>
        public void Setdata(Dictionary<string, string> param)
        {
            if (!data.ContainsKey("method") || string.IsNullOrEmpty(data["method"]))
            {
                throw new Exception("未指定方法方法名称");
            }
            if (data["method"] != "Token.GetAccessToken")
            {
                if (!data.ContainsKey("accessToken") || string.IsNullOrEmpty(data["accessToken"]))
                {
                    throw new Exception("请使用构造函数将accessToken传入");
                }
            }
            if (data["method"] != "Token.GetAccessToken")
            {
                if (!data.ContainsKey("ecshop") || string.IsNullOrEmpty(data["ecshop"]))
                {
                    throw new Exception("请使用构造函数将shopId传入");
                }
            }
            base.Setdata(param);
        }

        /// <summary>
        /// Runs the base reset first, then writes the current AccessToken, ShopId and version
        /// fields back into data. On an instance from the three-argument constructor, Setdata's
        /// token and shop checks pass again after this, and any field changes made since
        /// construction take effect. With the one-argument constructor, accessToken becomes null
        /// and Setdata still rejects non-token methods.
        /// </summary>
        public override void Cleatedata()
        {
            base.Cleatedata();
            data["accessToken"] = AccessToken;
            data["ecshop"] = ShopId;
            data["version"] = version;
        }

        /// <summary>
        /// 门店接口
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<StoreResult> GetStoreList(Dictionary<string, string> param)
        {

            // Does not set the post flag; it relies on the instance value.
            data["method"] = "Store.GetAllStore";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<StoreResult>>();
        }

        /// <summary>
        /// 供应商接口
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<SuppliersResult> GetSuppliersList(Dictionary<string, string> param)
        {

            // Same flow as GetStoreList, with a supplier result shape.
            data["method"] = "Suppliers.GetAllSuppliers";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<SuppliersResult>>();
        }

        /// <summary>
        /// /获取退货单列表接口
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<ReturnedResult> ReturnedOrderGetAll(Dictionary<string, string> param)
        {
            // Reads returned orders with the shared instance settings; the post flag is not
            // touched.
            data["method"] = "Returned.GetAllReturnedOrder";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<ReturnedResult>>();
        }

        /// <summary>
        /// 资金账户发货接口
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<VendorDelivery> VendorDelivery(Dictionary<string, string> param)
        {
            // This method and the returned-order listing share the Returned endpoint group, but
            // the result type names the delivery model.
            data["method"] = "Returned.VendorDelivery";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<VendorDelivery>>();
        }

        /// <summary>
        /// 获取退款单列表
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<RefundOrderResult> GetAllRefundOrder(Dictionary<string, string> param)
        {
            // The filter keys come entirely from the caller's dictionary.
            data["method"] = "Refund.GetAllRefundOrder";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<RefundOrderResult>>();
        }

        /// <summary>
        /// 添加商品
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<UpdateProductResult> AddProduct(Dictionary<string, string> param)
        {
            // Raises TimeOut and sets the post flag before naming the endpoint. Both settings
            // remain on the instance after the call.
            TimeOut = 60000;
            IsAllParamIsPost = true;
            data["method"] = "Product.AddProduct";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<UpdateProductResult>>();
        }

        /// <summary>
        /// 批量添加商品
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<List<UpdateProductResult>> BatchAddProduct(List<ParamProductsBatchAdd> param)
        {
            // The whole product list is sent as one value under "Products", produced by
            // GetJsonByObj and written straight into data without Setdata, so the token and shop
            // checks are skipped. The 90000 timeout is the largest set in this class and stays on
            // the instance.
            TimeOut = 90000;
            IsAllParamIsPost = true;
            data["method"] = "Product.BatchAddProduct";
            data["Products"] = param.GetJsonByObj();
            return SumbitToServer<CoreAPIResult<List<UpdateProductResult>>>();
        }


        /// <summary>
        /// 添加多属性商品
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<MoreSpecUpdateProductResult> AddMoreSpecProduct(Dictionary<string, string> param)
        {
            // Same settings as AddProduct; only the endpoint and result shape differ.
            TimeOut = 60000;
            IsAllParamIsPost = true;
            data["method"] = "Product.AddMoreSpecProduct";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<MoreSpecUpdateProductResult>>();
        }

        /// <summary>
        /// 编辑商品
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<UpdateProductResult> UpdateProduct(Dictionary<string, string> param)
        {
            TimeOut = 60000;
            IsAllParamIsPost = true;
            data["method"] = "Product.UpdateProduct";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<UpdateProductResult>>();
        }

        /// <summary>
        /// 删除商品
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<UpdateProductResult> DeleteProduct(Dictionary<string, string> param)
        {
            // Raises TimeOut but leaves the post flag as it stands on the instance.
            TimeOut = 60000;
            data["method"] = "Product.DeleteProduct";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<UpdateProductResult>>();
        }

        /// <summary>
        /// 删除全部商品
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<ResultBase> DeleteAllProduct(Dictionary<string, string> param)
        {
            // Here the post flag is set after Setdata; it is still set before the submit, like in
            // the other methods.
            data["method"] = "Product.DeleteAllProduct";
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<ResultBase>>();
        }

        /// <summary>
        /// 获取目录接口
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<ProductCatalogResult> GetProductCatalog(Dictionary<string, string> param)
        {
            // Shares the Product.GetProductCatalog endpoint with GetEcProductCatalog. This one
            // runs Setdata with the caller's parameters and reads a different result shape.
            IsAllParamIsPost = true;
            data["method"] = "Product.GetProductCatalog";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<ProductCatalogResult>>();
        }

        /// <summary>
        /// 批量设置商品价格
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<List<ParamPriceTrace>> PriceTrace(Dictionary<string, string> param)
        {
            // The response is read back as the same parameter type the name suggests, a list of
            // ParamPriceTrace.
            data["method"] = "Store.PriceTrace";
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<List<ParamPriceTrace>>>();
        }

        /// <summary>
        /// 调价接口
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>       
        public CoreAPIResult<UpdateProductResult> UpdatePrice(Dictionary<string, string> param)
        {
            // Any exception is caught and turned into a null return. That includes the ones
            // Setdata throws for a missing token or shop id and anything SumbitToServer throws, so
            // a null here covers all of these alike.
            try
            {
                data["method"] = "Product.UpdatePrice";
                Setdata(param);
                IsAllParamIsPost = true;
                return SumbitToServer<CoreAPIResult<UpdateProductResult>>();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 调价接口
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<List<UpdateProductResult>> BatchUpdatePrice(Dictionary<string, string> param)
        {
            // Same catch-all as UpdatePrice: validation or submit exceptions all become null.
            try
            {
                data["method"] = "Product.BatchUpdatePrice";
                Setdata(param);
                IsAllParamIsPost = true;
                return SumbitToServer<CoreAPIResult<List<UpdateProductResult>>>();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 获取EC商品多属性类别
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<EcPlusAPIProductSpecResult> GetProductSpec(Dictionary<string, string> param)
        {
            // Reads product spec categories with the post flag set after Setdata.
            data["method"] = "Product.GetProductSpec";
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<EcPlusAPIProductSpecResult>>();
        }

        /// <summary>
        /// 获取EC商品多属性值
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<EcPlusAPIProductSpecValueResult> GetEcPlusSpecValue(Dictionary<string, string> param)
        {
            // Same flow as GetProductSpec, for spec values.
            data["method"] = "Product.GetProductSpecValue";
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<EcPlusAPIProductSpecValueResult>>();
        }
        /// <summary>
        /// /设置排序值
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<string> SetProductSort(Dictionary<string, string> param)
        {
            // The response payload is read as plain text.
            data["method"] = "Product.SetProductSort";
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<string>>();
        }

        /// <summary>
        /// 添加门店接口
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<AddStoreResult> AddStore(Dictionary<string, string> param)
        {
            // The store maintenance calls set TimeOut to 60000 and leave it there for later calls.
            TimeOut = 60000;
            data["method"] = "Store.AddStore";
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<AddStoreResult>>();
        }

        /// <summary>
        /// 编辑门店接口
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<AddStoreResult> UpdateStore(Dictionary<string, string> param)
        {
            TimeOut = 60000;
            data["method"] = "Store.UpdateStore";
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<AddStoreResult>>();
        }

        /// <summary>
        /// 删除门店接口
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<string> DeleteStore(Dictionary<string, string> param)
        {
            // Same settings as AddStore; the payload is plain text.
            TimeOut = 60000;
            data["method"] = "Store.DeleteStore";
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<string>>();
        }

        /// <summary>
        /// 删除全部门店接口
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<ResultBase> DeleteAllStore(Dictionary<string, string> param)
        {
            // Unlike the other store maintenance calls, this one does not raise TimeOut.
            data["method"] = "Store.DeleteAllStore";
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<ResultBase>>();
        }

        /// <summary>
        /// 添加仓库接口
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<AddStorageResult> AddStorage(Dictionary<string, string> param)
        {
            // The storage calls do not change TimeOut, so they run with whatever value an earlier
            // call left.
            data["method"] = "Storage.AddStorage";
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<AddStorageResult>>();
        }

        /// <summary>
        /// 编辑仓库接口
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<AddStorageResult> UpdateStorage(Dictionary<string, string> param)
        {
            data["method"] = "Storage.UpdateStorage";
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<AddStorageResult>>();
        }

        /// <summary>
        /// 删除仓库接口
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<string> DeleteStorage(Dictionary<string, string> param)
        {
            data["method"] = "Storage.DeleteStorage";
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<string>>();
        }

        /// <summary>
        /// 采购单列表
        /// </summary>
        /// <param name="param"></param>
        public CoreAPIResult<BuyResult> BuyGetList(Dictionary<string, string> param)
        {
            // Lists purchase orders with the post flag set after Setdata.
            data["method"] = "Buy.GetList";
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<BuyResult>>();
        }


        /// <summary>
        /// 获取退仓单列表
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<BuyReturnResult> GetBuyReturnList(Dictionary<string, string> param)
        {
            data["method"] = "Buy.GetReturnList";
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<BuyReturnResult>>();
        }
        #region  供应商相关
        /// <summary>
        /// 添加供应商
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<AddSupplierResult> AddSupplier(Dictionary<string, string> param)
        {
            // The supplier calls follow one pattern: name the endpoint, validate through Setdata,
            // set the post flag, submit.
            data["method"] = "Suppliers.AddSupplier";
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<AddSupplierResult>>();
        }
        /// <summary>
        /// 编辑供应商
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<AddSupplierResult> UpdateSupplier(Dictionary<string, string> param)
        {
            data["method"] = "Suppliers.UpdateSupplier";
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<AddSupplierResult>>();
        }
        /// <summary>
        /// 删除供应商
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<string> DeleteSupplier(Dictionary<string, string> param)
        {
            data["method"] = "Suppliers.DeleteSupplier";
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<string>>();
        }

        #endregion
        #region 系统设置

        /// <summary>
        ///  获取业务员
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<SalesManResult> GetSalesManList(Dictionary<string, string> param)
        {
            // Sets neither TimeOut nor the post flag; both come from the instance.
            data["method"] = "Employee.GetSalesMan";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<SalesManResult>>();
        }
        #endregion
        #region 收银接口
        /// <summary>
        /// 获取员工列表
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<EmployeeResult> GetEmployeeList(Dictionary<string, string> param)
        {
            // Same pattern as GetSalesManList, for the full employee list.
            data["method"] = "Employee.GetEmployeeList";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<EmployeeResult>>();
        }
        /// <summary>
        /// 添加员工
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<AddEmployeeResult> AddEmployee(Dictionary<string, string> param)
        {
            // Employee writes set the post flag; the listing above does not.
            data["method"] = "Employee.AddEmployee";
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<AddEmployeeResult>>();
        }
        /// <summary>
        /// 编辑员工信息
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<AddEmployeeResult> UpdateEmployee(Dictionary<string, string> param)
        {
            data["method"] = "Employee.UpdateEmployee";
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<AddEmployeeResult>>();
        }
        /// <summary>
        /// 删除员工
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<string> DeleteEmployee(Dictionary<string, string> param)
        {
            data["method"] = "Employee.DeleteEmployee";
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<string>>();
        }
        #endregion
        #region 获取门店等级信息


        /// <summary>
        /// 获取门店等级信息
        /// </summary>
        /// <returns></returns>
        public CoreAPIResult<PriceType> GetEcShopPriceType()
        {
            // Skips Setdata, so no caller parameters are added and the token and shop checks do
            // not run.
            data["method"] = "Suppliers.GetStoreType";
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<PriceType>>();
        }
        #endregion

        #region 设置EC商品会员等级
        /// <summary>
        /// 设置EC商品会员等级
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public List<ProcutTypePriceResult> SetTypePrice(Dictionary<string, string> param)
        {
            // Unwraps the response. A code other than 0 gives null and drops any message. Code 0
            // returns the inner result, which may itself be null.
            data["method"] = "Product.SetTypePrice";
            Setdata(param);
            IsAllParamIsPost = true;
            var result = SumbitToServer<CoreAPIResult<List<ProcutTypePriceResult>>>();
            if (result.code != 0)
            {
                return null;
            }
            return result.result;
        }
        #endregion
        #region 初化化数据
        /// <summary>
        /// This and the next two clearing calls take no parameters and do not go through Setdata,
        /// so they are sent without the token and shop checks.
        /// </summary>
        public CoreAPIResult<int> ProductClearAllSkuStock()
        {
            data["method"] = "Product.ClearAllSkuStock";
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<int>>();
        }
        public CoreAPIResult<int> ClearPriceTrace()
        {
            data["method"] = "Product.ClearPriceTrace";
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<int>>();
        }
        public CoreAPIResult<int> ClearTypePrice()
        {
            data["method"] = "Product.ClearTypePrice";
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<int>>();
        }
        #endregion
        #region 收款单有关
        /// <summary>
        /// 获取收款列表
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<PayListResult> GetPayList(Dictionary<string, string> param)
        {
            // Shares the Pay.GetList endpoint with PayGetByPayNo but returns the whole wrapped
            // response.
            data["method"] = "Pay.GetList";
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<PayListResult>>();
        }

        /// <summary>
        /// Looks up a payment through Pay.GetList, filtered by number, status and tag type. A
        /// positive count returns the first entry; zero returns null.
        /// </summary>
        public PayListItemResult PayGetByPayNo(string payNO, string payStatus, string tagType)
        {
            var param = new Dictionary<string, string>();
            param["payNO"] = payNO;
            param["payStatus"] = payStatus;
            param["tagType"] = tagType;
            data["method"] = "Pay.GetList";
            Setdata(param);
            IsAllParamIsPost = true;
            var result = SumbitToServer<CoreAPIResult<PayListResult>>();
            if (result.result.pays.Count > 0)
            {
                return result.result.pays[0];
            }
            return null;
        }
        #endregion
        #region 支付方式
        /// <summary>
        /// 获取支付方式
        /// </summary>
        /// <returns></returns>
        public List<OrderGetPayMannerResult> GetPayManner()
        {
            // An empty dictionary still goes through Setdata, so the token and shop checks run.
            // Only the inner payMannerList is returned, not the wrapper.
            var param = new Dictionary<string, string>();
            data["method"] = "Order.GetPayManner";
            Setdata(param);
            IsAllParamIsPost = true;
            var result = SumbitToServer<CoreAPIResult<OrderGetPayMannerOutnerResult>>();
            return result.result.payMannerList;
        }
        #endregion
        #region 设置门店等级
        /// <summary>
        /// 设置门店等级
        /// </summary>
        /// <returns></returns>
        public CoreAPIResult<List<StoreSetTypeResult>> StoreSetType(List<ParamStoreSetType> types)
        {
            // The type list becomes one "data" parameter produced by GetJsonByObj. The
            // object-taking methods below use the same shape.
            var param = new Dictionary<string, string>();
            param["data"] = types.GetJsonByObj();
            data["method"] = "Store.SetStoreType";
            Setdata(param);
            IsAllParamIsPost = true;
            var result = SumbitToServer<CoreAPIResult<List<StoreSetTypeResult>>>();
            return result;
        }
        #endregion
        #region 设置会员卡信息
        /// <summary>
        /// 设置会员卡信息
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public CoreAPIResult<AddVipCardResult> AddVipCard(ParamAddVipCard model)
        {
            // The card model is sent as a single "data" value; its fields are not validated here.
            var param = new Dictionary<string, string>();
            param["data"] = model.GetJsonByObj();
            data["method"] = "User.AddVIPCard";
            Setdata(param);
            IsAllParamIsPost = true;
            var result = SumbitToServer<CoreAPIResult<AddVipCardResult>>();
            return result;
        }
        #endregion

        #region 设置扩展属性
        /// <summary>
        /// 设置扩展属性
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public CoreAPIResult<SetExtAttrResult> SetExtAttr(ParamSetExtAttr model)
        {
            // Same single "data" value pattern, for extended attributes.
            var param = new Dictionary<string, string>();
            param["data"] = model.GetJsonByObj();
            data["method"] = "Product.SetExtAttr";
            Setdata(param);
            IsAllParamIsPost = true;
            var result = SumbitToServer<CoreAPIResult<SetExtAttrResult>>();
            return result;
        }
        #endregion
        #region 经营范围接口
        /// <summary>
        /// 获取经营范围
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public CoreAPIResult<GetScopeListResult> StoreGetScopeList(ParamStoreGetScopelist model)
        {
            // The paging fields of the model travel inside the "data" value rather than as
            // separate parameters.
            var param = new Dictionary<string, string>();
            param["data"] = model.GetJsonByObj();
            data["method"] = "Store.GetScopeList";
            Setdata(param);
            IsAllParamIsPost = true;
            var result = SumbitToServer<CoreAPIResult<GetScopeListResult>>();
            return result;
        }

        /// <summary>
        /// 获取所有经营范围
        /// </summary>
        /// <returns></returns>
        public CoreAPIResult<GetScopeListResult> StoreGetScopeAllList()
        {
            // Pages through StoreGetScopeList from page 1, 500 per page, until a page comes back
            // null or empty. A short page does not end the loop, so pages of 500, 500 and 120 take
            // a fourth request that returns nothing, for 1120 items in all. A null response
            // partway through also ends the loop, and the items gathered so far are returned as
            // the full list.
            var allList = new List<GetScopeListItemResult>();
            var next = true;
            var index = 1;
            var result = new CoreAPIResult<GetScopeListResult>();
            do
            {
                var newresult = StoreGetScopeList(new ParamStoreGetScopelist() { PageIndex = index, PageSize = 500 });
                if (newresult == null || newresult.result == null || newresult.result.scope == null || newresult.result.scope.Count == 0)
                {
                    // next is cleared only right before break, so the loop always exits through
                    // the break.
                    next = false;
                    break;
                }
                allList.AddRange(newresult.result.scope);
                index++;
            } while (next);
            // The combined result reports one page that holds everything. total and pageSize are
            // both the item count as text, such as "1120", and currentPage is "1". Fields of the
            // outer result other than result keep their defaults.
            result.result = new GetScopeListResult();
            result.result.total = allList.Count().ToString();
            result.result.scope = allList;
            result.result.pageSize = allList.Count().ToString();
            result.result.currentPage = "1";

            return result;
        }

        /// <summary>
        /// 增加经营范围
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public CoreAPIResult<AddScopeResult> StoreAddScope(ParamStoreAddScope model)
        {
            // Adds scope entries using the same "data" value shape as the scope listing.
            var param = new Dictionary<string, string>();
            param["data"] = model.GetJsonByObj();
            data["method"] = "Store.AddScope";
            Setdata(param);
            IsAllParamIsPost = true;
            var result = SumbitToServer<CoreAPIResult<AddScopeResult>>();
            return result;
        }
        #endregion
        #region 经营许可证接口
        /// <summary>
        /// 增加经营许可证
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public CoreAPIResult<AddScopeResult> StoreSetCertificates(ParamStoreSetCertificates model)
        {
            // Reads the response with AddScopeResult, the same type the scope add uses.
            var param = new Dictionary<string, string>();
            param["data"] = model.GetJsonByObj();
            data["method"] = "Store.SetCertificates";
            Setdata(param);
            IsAllParamIsPost = true;
            var result = SumbitToServer<CoreAPIResult<AddScopeResult>>();
            return result;
        }
        #endregion
        #region 获取医药企业类型
        /// <summary>
        /// An empty dictionary still passes through Setdata, so the token and shop checks apply.
        /// </summary>
        public CoreAPIResult<List<StoreFirmTypeResult>> GetMedFirmType()
        {
            var param = new Dictionary<string, string>();
            data["method"] = "Store.GetMedFirmType";
            Setdata(param);
            IsAllParamIsPost = true;
            var result = SumbitToServer<CoreAPIResult<List<StoreFirmTypeResult>>>();
            return result;
        }

        #endregion
        #region 判断商品是否存在
        /// <summary>
        /// The existence results come back as a list, so several keys can be checked in one call.
        /// </summary>
        public CoreAPIResult<List<ProductGetGoodsExistsResult>> GetGoodsExists(Dictionary<string, string> param)
        {
            data["method"] = "Product.GetGoodsExists";
            Setdata(param);
            IsAllParamIsPost = true;
            var result = SumbitToServer<CoreAPIResult<List<ProductGetGoodsExistsResult>>>();
            return result;
        }
        #endregion
        #region 判断客户是否存在

        /// <summary>
        /// Calls Store.GetStoreExists and shares the ProductGetObjectExistsResult type with
        /// GetStroageExists.
        /// </summary>
        public CoreAPIResult<List<ProductGetObjectExistsResult>> GetCustomerExists(Dictionary<string, string> param)
        {
            data["method"] = "Store.GetStoreExists";
            Setdata(param);
            IsAllParamIsPost = true;
            var result = SumbitToServer<CoreAPIResult<List<ProductGetObjectExistsResult>>>();
            return result;
        }
        #endregion
        #region 判断仓库是否存在
        public CoreAPIResult<List<ProductGetObjectExistsResult>> GetStroageExists(Dictionary<string, string> param)
        {
            // Calls Storage.GetDepotExists with the same result shape as the customer check.
            data["method"] = "Storage.GetDepotExists";
            Setdata(param);
            IsAllParamIsPost = true;
            var result = SumbitToServer<CoreAPIResult<List<ProductGetObjectExistsResult>>>();
            return result;
        }
        #endregion
        #region 仓库移库记录
        /// <summary>
        /// 仓库移库记录
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<MoveBillResult> GetMoveBill(Dictionary<string, string> param)
        {
            // Does not set the post flag, so it uses the instance value.
            data["method"] = "Storage.GetMoveBill";
            Setdata(param);
            var result = SumbitToServer<CoreAPIResult<MoveBillResult>>();
            return result;
        }
        #endregion
        #region 获取类别信息
        /// <summary>
        /// 获取类别信息
        /// </summary>
        /// <returns></returns>
        public CoreAPIResult<ProductCategoryResult<List<ProductCategoryDetail>>> GetEcProductCatalog()
        {
            // Same endpoint as GetProductCatalog but with no caller parameters and no Setdata
            // checks, read into the nested ProductCategoryResult shape.
            data["method"] = "Product.GetProductCatalog";
            IsAllParamIsPost = true;
            var result = SumbitToServer<CoreAPIResult<ProductCategoryResult<List<ProductCategoryDetail>>>>();
            return result;
        }
        #endregion
        #region 维护EC商品类别

        /// <summary>
        /// 维护商品类别
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<ProductCategoryResult<string>> SetEcProductCatalog(Dictionary<string, string> param)
        {
            // Writes catalog entries from the caller's dictionary; the result payload is plain
            // text inside ProductCategoryResult.
            data["method"] = "Product.SetProductCatalog";
            Setdata(param);
            IsAllParamIsPost = true;
            var result = SumbitToServer<CoreAPIResult<ProductCategoryResult<string>>>();
            return result;
        }
        #endregion
        #region 商品类别绑定
        /// <summary>
        /// 商品类别绑定
        /// </summary>
        /// <returns></returns>
        public CoreAPIResult<List<ProductBatchAddCategoryResult>> BatchAddCategory(Dictionary<string, string> param)
        {
            // Category bindings come back as a per-item list.
            data["method"] = "Product.BatchAddCategory";
            Setdata(param);
            IsAllParamIsPost = true;
            var result = SumbitToServer<CoreAPIResult<List<ProductBatchAddCategoryResult>>>();
            return result;
        }
        #endregion
        #region 客户业务员更新
        public CoreAPIResult<string> SetEcCustomerSalesMan(Dictionary<string, string> param)
        {
            // Updates salesman links for stores; the payload is plain text.
            data["method"] = "Store.SetSalesMan";
            Setdata(param);
            IsAllParamIsPost = true;
            var result = SumbitToServer<CoreAPIResult<string>>();
            return result;
        }
        #endregion
        #region 订单签量相关
        /// <summary>
        /// 更新订单签量
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<OrderReceiptResult> OrderReceipt(Dictionary<string, string> param)
        {
            // Receipt quantities come from the caller's parameters unchanged.
            data["method"] = "Order.Receipt";
            Setdata(param);
            IsAllParamIsPost = true;
            var result = SumbitToServer<CoreAPIResult<OrderReceiptResult>>();
            return result;
        }
        #endregion
        #region 最近采购时间推送
        /// <summary>
        /// 最近采购时间推送
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public CoreAPIResult<List<StoreSetOrderLastTimeResult>> SetOrderLastTime(List<ParamStoreSetOrderLastTime> list)
        {
            // The method name is assigned before the parameter dictionary is built. Only its
            // presence when Setdata is called matters.
            data["method"] = "Store.SetOrderLastTime";
            var param = new Dictionary<string, string>();
            param.Add("data", list.GetJsonByObj());
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<List<StoreSetOrderLastTimeResult>>>();
        }
        #endregion
        #region 商品上下架推送
        /// <summary>
        /// 商品上下架推送
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<ProductShelvedResult> ProductShelved(Dictionary<string, string> param)
        {
            // This and the SKU variant differ only in endpoint name; both read
            // ProductShelvedResult.
            data["method"] = "Product.Shelved";
            Setdata(param);
            IsAllParamIsPost = true;
            var result = SumbitToServer<CoreAPIResult<ProductShelvedResult>>();
            return result;
        }
        /// <summary>
        /// 商品SKU上下架推送
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<ProductShelvedResult> ProductSkuShelved(Dictionary<string, string> param)
        {
            data["method"] = "Product.SkuShelved";
            Setdata(param);
            IsAllParamIsPost = true;
            var result = SumbitToServer<CoreAPIResult<ProductShelvedResult>>();
            return result;
        }
        #endregion
        #region 电商订单自定义字段
        /// <summary>
        /// 获取订单自定义字段
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<List<APIOrderCustomFieldResult>> GetOrderCustomField(Dictionary<string, string> param)
        {
            // Custom order fields are returned as a list.
            data["method"] = "Tool.GetOrderCustomField";
            Setdata(param);
            IsAllParamIsPost = true;
            var result = SumbitToServer<CoreAPIResult<List<APIOrderCustomFieldResult>>>();
            return result;
        }
        #endregion

        #region v3插件新增

        /// <summary>
        /// 添加更新或者
        /// 接口传递的数据库(订单、库存)通过接口传入到mysql
        /// </summary>
        /// <returns></returns>
        public CoreAPIResult AddExtractOrder(Dictionary<string, string> param)
        {
            // The ExTract calls below each set the post flag and method name, then go through
            // Setdata. Several return the untyped CoreAPIResult, which leaves the payload for the
            // caller to read.
            IsAllParamIsPost = true;
            data["method"] = "ExTract.AddExtractOrderLog";
            Setdata(param);
            return SumbitToServer<CoreAPIResult>();
        }



        /// <summary>
        /// 删除订单，传入mysql orderID
        /// </summary>
        /// <returns></returns>
        public CoreAPIResult<bool> PushDelExtractOrder(Dictionary<string, string> param)
        {
            // The deletion outcome is read as a bool inside the wrapper.
            IsAllParamIsPost = true;
            data["method"] = "ExTract.DeleteErpOrders";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<bool>>();
        }


        /// <summary>
        /// 领取订单
        /// </summary>
        /// <returns></returns>
        public CoreAPIResult<List<RaldalinUploadExtractOrder>> GetExtractOrder(Dictionary<string, string> param)
        {
            // Collects stored order logs as a typed list.
            IsAllParamIsPost = true;
            data["method"] = "ExTract.GetExtractOrderLog";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<List<RaldalinUploadExtractOrder>>>();
        }

        /// <summary>
        /// 插入状态更新日志
        /// </summary>
        /// <returns></returns>
        public CoreAPIResult AddExtractStock(Dictionary<string, string> param)
        {
            IsAllParamIsPost = true;
            data["method"] = "ExTract.AddExtractStockLog";
            Setdata(param);
            return SumbitToServer<CoreAPIResult>();
        }


        /// <summary>
        /// 检查中心日志是否有数据
        /// </summary>
        /// <returns></returns>
        public CoreAPIResult ExTractCheckDataInfo(Dictionary<string, string> param)
        {
            // Returns the untyped wrapper; the caller reads the outcome from it.
            IsAllParamIsPost = true;
            data["method"] = "ExTract.CheckDataInfo";
            Setdata(param);
            return SumbitToServer<CoreAPIResult>();
        }


        /// <summary>
        /// 删除库存
        /// </summary>
        /// <returns></returns>
        public CoreAPIResult<bool> PushDelExtractStocks(Dictionary<string, string> param)
        {
            // This and RemoveServiceExtratStocks call different endpoints but share the bool
            // result type.
            IsAllParamIsPost = true;
            data["method"] = "ExTract.DeleteExtractStocks";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<bool>>();
        }
        /// <summary>
        /// 删除库存
        /// </summary>
        /// <returns></returns>
        public CoreAPIResult<bool> RemoveServiceExtratStocks(Dictionary<string, string> param)
        {
            IsAllParamIsPost = true;
            data["method"] = "ExTract.RemoveServiceExtratStocks";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<bool>>();
        }

        /// <summary>
        /// 领取库存
        /// </summary>
        /// <returns></returns>
        public CoreAPIResult<List<RaldalinUploadExtractStock>> GetExtractStock(Dictionary<string, string> param)
        {
            // Collects stored stock logs as a typed list.
            IsAllParamIsPost = true;
            data["method"] = "ExTract.GetExtractStockLog";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<List<RaldalinUploadExtractStock>>>();
        }
        /// <summary>
        /// EC同步给心跳数据接口数据
        /// </summary>
        /// <returns></returns>
        public CoreAPIResult AddDataEarlyWarning(Dictionary<string, string> param)
        {
            IsAllParamIsPost = true;
            data["method"] = "ExTract.AddDataEarlyWarning";
            Setdata(param);
            return SumbitToServer<CoreAPIResult>();
        }

        /// <summary>
        /// Reads the response as a bare ResultBase. ExtractHeartBeatV2 calls the same endpoint name
        /// and differs only in reading CoreAPIResult&lt;object&gt;.
        /// </summary>
        public ResultBase ExtractHeartBeat(Dictionary<string, string> param)
        {
            IsAllParamIsPost = true;
            data["method"] = "ExTract.ExtractHeartBeat";
            Setdata(param);
            return SumbitToServer<ResultBase>();
        }

        public CoreAPIResult<object> ExtractHeartBeatV2(Dictionary<string, string> param)
        {
            IsAllParamIsPost = true;
            data["method"] = "ExTract.ExtractHeartBeat";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<object>>();
        }


        /// <summary>
        /// 新增入库单
        /// </summary>
        public string AddInStock(Dictionary<string, string> param)
        {
            // Uses the non-generic SumbitToServer and returns its string unchanged, so the caller
            // does its own parsing. AddOutStock works the same way.
            IsAllParamIsPost = true;
            data["method"] = "UploadInBill.InStock";
            Setdata(param);
            return SumbitToServer();
        }

        /// <summary>
        /// 作废入库单
        /// </summary>
        public CoreAPIResult CancelInBill(Dictionary<string, string> param)
        {
            IsAllParamIsPost = true;
            data["method"] = "UploadInBill.CancelBill";
            Setdata(param);
            return SumbitToServer<CoreAPIResult>();
        }

        /// <summary>
        /// 获取入库单列表
        /// </summary>
        public CoreAPIResult<string> GetInStockList(Dictionary<string, string> param)
        {
            // The list comes back as a string payload inside the wrapper, not as typed rows.
            IsAllParamIsPost = true;
            data["method"] = "InBill.GetList";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<string>>();
        }

        /// <summary>
        /// 新增出库单
        /// </summary>
        public string AddOutStock(Dictionary<string, string> param)
        {
            IsAllParamIsPost = true;
            data["method"] = "UploadOutBill.OutStock";
            Setdata(param);
            return SumbitToServer();
        }

        /// <summary>
        /// 作废出库单
        /// </summary>
        public CoreAPIResult CancelOutBill(Dictionary<string, string> param)
        {
            IsAllParamIsPost = true;
            data["method"] = "UploadOutBill.CancelBill";
            Setdata(param);
            return SumbitToServer<CoreAPIResult>();
        }

        /// <summary>
        /// 获取出库单列表
        /// </summary>
        public CoreAPIResult<string> GetOutStockList(Dictionary<string, string> param)
        {
            // Raises TimeOut to 60000 for the outbound list, and the value stays on the instance
            // afterwards.
            TimeOut = 60000;
            IsAllParamIsPost = true;
            data["method"] = "OutBill.GetList";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<string>>();
        }

        /// <summary>
        /// 订单已收信息变更
        /// </summary>
        public CoreAPIResult Collectionamount(Dictionary<string, string> param)
        {
            // Collected-amount changes return only the untyped wrapper.
            IsAllParamIsPost = true;
            data["method"] = "Order.Collectionamount";
            Setdata(param);
            return SumbitToServer<CoreAPIResult>();
        }


        #region 物流
        /// <summary>
        /// 获取物流详情
        /// </summary>
        /// <param name="logisNumber"></param>
        /// <returns></returns>
        public CoreAPIResult<List<ResultLogisticsInfo>> GetLogisticsInfo(string logisNumber)
        {
            // The tracking number goes in under the key "LogisNumber". param.Add cannot hit a
            // duplicate key because the dictionary is new.
            IsAllParamIsPost = true;
            data["method"] = "Logistics.GetLogisticsInfo";
            var param = new Dictionary<string, string>();
            param.Add("LogisNumber", logisNumber);
            Setdata(param);
            return SumbitToServer<CoreAPIResult<List<ResultLogisticsInfo>>>();
        }

        /// <summary>
        /// 推送物流单号
        /// </summary>
        /// <param name="keys"></param>
        /// <param name="pushShopId"></param>
        /// <returns></returns>
        public CoreAPIResult PushToShopLogisticsNumber(List<Dictionary<string, string>> keys, string pushShopId)
        {
            // The list of key dictionaries becomes one "Data" value. PushShopId names a target
            // shop separate from this instance's own ecshop entry, which Setdata still requires.
            IsAllParamIsPost = true;
            data["method"] = "Logistics.PushToShopLogisticsNumber";
            var param = new Dictionary<string, string>();
            param.Add("Data", keys.GetJsonByObj());
            param.Add("PushShopId", pushShopId);
            Setdata(param);
            return SumbitToServer<CoreAPIResult>();
        }

        /// <summary>
        /// 推送批量已收货状态
        /// </summary>
        public CoreAPIResult PushToShopSaleReceipted(List<Dictionary<string, string>> keys, string pushShopId)
        {
            // Same shape as PushToShopLogisticsNumber, for received status.
            IsAllParamIsPost = true;
            data["method"] = "Logistics.PushToShopSaleReceipted";
            var param = new Dictionary<string, string>();
            param.Add("Data", keys.GetJsonByObj());
            param.Add("PushShopId", pushShopId);
            Setdata(param);
            return SumbitToServer<CoreAPIResult>();
        }

        #endregion

        #region 仓储盘点
        /// <summary>
        /// 仓储盘点查询
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<string> GetInventoryList(Dictionary<string, string> param)
        {
            // Unlike the other inventory calls, this one does not set the post flag.
            data["method"] = "Storage.GetInventoryList";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<string>>();
        }

        /// <summary>
        /// 获取盘点单 
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<string> GetInventory(Dictionary<string, string> param)
        {
            // The inventory document comes back as a string payload.
            IsAllParamIsPost = true;
            data["method"] = "Storage.GetInventory";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<string>>();
        }

        /// <summary>
        /// 过账盘点明细（审核让库存变化）
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult AuditInventory(Dictionary<string, string> param)
        {
            // Posting the inventory returns only the untyped wrapper.
            IsAllParamIsPost = true;
            data["method"] = "Storage.AuditInventory";
            Setdata(param);
            return SumbitToServer<CoreAPIResult>();
        }

        /// <summary>
        /// 获取某商品某仓库当前库存
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult GetPtypeQty(Dictionary<string, string> param)
        {
            // Stock quantity is returned in the untyped wrapper; GetLastGoodsNumber reads a typed
            // result instead.
            IsAllParamIsPost = true;
            data["method"] = "Storage.GetPtypeQty";
            Setdata(param);
            return SumbitToServer<CoreAPIResult>();
        }

        /// <summary>
        /// 获取单商品最新库存
        /// </summary>
        public CoreAPIResult<WMSPyteLastGoodsQtyResult> GetLastGoodsNumber(Dictionary<string, string> param)
        {
            IsAllParamIsPost = true;
            data["method"] = "Storage.GetLastGoodsNumber";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<WMSPyteLastGoodsQtyResult>>();
        }

        #endregion


        /// <summary>
        /// 客户流水列表
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<PaymentListResult> PaymentGetList(Dictionary<string, string> param)
        {
            // Customer payment records use the same pattern as GetPayList.
            data["method"] = "Pay.GetPaymentList";
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<PaymentListResult>>();
        }

        #region 仓储盘点概览
        /// <summary>
        ///  获取入库概览
        /// </summary>
        public CoreAPIResult<string> GetInOverviewInfo(Dictionary<string, string> param)
        {
            // The inbound and outbound overviews both return string payloads.
            IsAllParamIsPost = true;
            data["method"] = "UploadInBill.GetOverviewInfo";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<string>>();
        }

        /// <summary>
        ///  获取出库概览
        /// </summary>
        public CoreAPIResult<string> GetOutOverviewInfo(Dictionary<string, string> param)
        {
            IsAllParamIsPost = true;
            data["method"] = "UploadOutBill.GetOverviewInfo";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<string>>();
        }
        #endregion

        #region 获取自定义字段
        /// <summary>
        /// 获取自定义字段
        /// </summary>
        public CoreAPIResult<CustomFieldsResult> GetGetCustomFields(Dictionary<string, string> param)
        {
            // Reads custom field definitions into CustomFieldsResult.
            IsAllParamIsPost = true;
            data["method"] = "Config.GetCustomFields";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<CustomFieldsResult>>();
        }
        #endregion

        #region  订单更新
        /// <summary>
        /// 订单更新
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public CoreAPIResult<OderUpdateResult> OrderUpdate(ParamUpdateEcOrderIndex order)
        {
            // The whole order model is sent as one "data" value.
            var param = new Dictionary<string, string>();
            param["data"] = order.GetJsonByObj();
            data["method"] = "Order.Update";
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<OderUpdateResult>>();
        }
        #endregion
        #region 商品设置默认仓库
        public CoreAPIResult<string> SetProductDefStorageID(ParamProductSetDefStorageID param)
        {
            // The dictionary is named paramList because param already holds the model that becomes
            // its "data" value.
            var paramList = new Dictionary<string, string>();
            paramList["data"] = param.GetJsonByObj();
            data["method"] = "Product.SetDefStorageID";
            Setdata(paramList);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<string>>();
        }
        #endregion
        #region  导出EC数据中心错误日志


        /// <summary>
        /// 导出EC数据中心错误日志
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public CoreAPIResult<bool> addExtractErrorLog(string appId, RALDALINExtractErrorLogParam param)
        {
            // The log is serialized, then passed with Secret and appId to
            // EncryptHelper.EncryptAES. Only the resulting text is sent, marked by IsEncrypt "1".
            // Secret is the value given to the constructor, so instances built with different
            // secrets produce different ciphertext for the same log.
            IsAllParamIsPost = true;
            data["method"] = "ExTract.addExtractErrorLog";
            var errorLog = EncryptHelper.EncryptAES(param.GetJsonByObj(), Secret, appId);
            var paramTmp = new Dictionary<string, string>
            {
                ["errorLog"] = errorLog,
                ["IsEncrypt"] = "1"
            };
            Setdata(paramTmp);
            return SumbitToServer<CoreAPIResult<bool>>();
        }
        #endregion
        #region 库存不足


        /// <summary>
        /// Low-stock warnings are read back as a bool inside the wrapper.
        /// </summary>
        public CoreAPIResult<bool> WarningStockTotal(Dictionary<string, string> param)
        {
            IsAllParamIsPost = true;
            data["method"] = "ExTract.warningStockTotal";
            Setdata(param);
            return SumbitToServer<CoreAPIResult<bool>>();

        }


        #endregion

        #region ERP连接信息
        /// <summary>
        /// 获取ERP连接信息
        /// </summary>
        /// <returns></returns>
        public CoreAPIResult<string> GetErpConnectInfo(Dictionary<string, string> param)
        {
            // The method name has one more leading segment than the others and is sent exactly as
            // written.
            data["method"] = "LANMENEX.Shop.GetErpConnectInfo";
            Setdata(param);
            IsAllParamIsPost = true;
            return SumbitToServer<CoreAPIResult<string>>();

        }
        #endregion

        #endregion
    }



}

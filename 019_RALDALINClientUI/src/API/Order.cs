/*
 * Exposes order queries for the current shop: sales delivery lists, sales lists, return lists and
 * product sales history, plus an endpoint for reversing a bill. Each handler parses the "data"
 * parameter into a parameter object and clamps paging. Query handlers copy the request fields into
 * a QueryOrderParam, open the shop's database and ask the SyncFactory order service for rows,
 * returning rowCount and data. GetSaleList uses the GetOrderM2 service, while the other order
 * handlers use GetOrder.
 */
using System;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.UI.API
{
    public class Order : APIBase
    {
        /// <summary>
        /// Start and end times in the product sales history are written back into the request in
        /// this format before the history query runs.
        /// </summary>
        private const string dateTimeFormatStr = "yyyy-MM-dd HH:mm:ss";
        #region 出库类
        /// <summary>
        /// 获取销售出库单列表
        /// </summary>
        /// <returns></returns>
        public object GetSaleDeliveryList()
        {
            var data = WebHelper.GetRequestParam("data");
            // No separate empty check is made on data; a missing or unparseable body shows up as a
            // null param just below.
            var param = data.ParseFormJson<OrderQueryParam>();
            if (param == null)
            {
                throw new ApiException(3000001, "请传入data参数信息");
            }
            var shopId = shop.ID;
            var wmsShopId = 0;
            var wmsAppId = "";
            // When the current shop has EcshopType 17, it supplies WmsShopId and WmsAppId itself.
            // Otherwise the first entry of that type in User.RaldalinUserEcshop is used. If there
            // is none, WmsShopId stays 0 and WmsAppId stays empty.
            if (shop.EcshopType == 17)
            {
                wmsShopId = shop.ID;
                wmsAppId = shop.AppID;
            }
            else
            {
                var obj = User.RaldalinUserEcshop.Where(p => p.EcshopType == 17).FirstOrDefault();
                if (obj != null)
                {
                    wmsShopId = obj.ID;
                    wmsAppId = obj.AppID;
                }
            }
            var query = new QueryOrderParam
            {
                EcCustomerId = param.ecCustomerId,
                EcEmployeeId = param.ecEmployeeId,
                ErpCustomerId = param.erpCustomerId,
                ErpCustomerNo = param.erpCustomerNo,
                ErpEmployeeId = param.erpEmployeeId,
                ErpEmployeeNo = param.erpEmployeeNo,
                ErpBillNoSearchType = param.erpBillNoSearchType,
                ErpBillNo = param.erpBillNo,
                StartDate = param.startDate.ToDateTimeNullable(),
                EndDate = param.endDate.ToDateTimeNullable(),
                IsDraft = param.isDraft.ToBoolean(false),
                RedWord = param.RedWord,
                ShopId = shopId,
                WmsShopId = wmsShopId,
                WmsAppId = wmsAppId,
                PageIndex = param.pageIndex < 1 ? 1 : param.pageIndex,
                PageSize = param.pageSize < 0 || param.pageSize > 200 ? 200 : param.pageSize,
            };
            var db = DataBaseHelper.GetDB(shop.ID.ToString());

            var orderM3 = SyncFactory.GetOrder((shop.ID).ToString());
            var result = orderM3.GetSaleDeliveryWmsbillList(db, query);
            return new { rowCount = result.rowCount, data = result.data };
        }
        #endregion

        #region 销售退货类
        /// <summary>
        /// 获取销售列表
        /// </summary>
        /// <returns></returns>
        public object GetSaleList()
        {
            var data = WebHelper.GetRequestParam("data");
            var param = data.ParseFormJson<OrderQueryParam>();
            if (param == null)
            {
                throw new ApiException(3000001, "请传入data参数信息");
            }
            var shopId = shop.ID;
            // This query leaves out the bill-number search, RedWord and the WMS shop fields that
            // the delivery list sets; only customer, employee, date, draft and paging filters
            // apply.
            var query = new QueryOrderParam
            {
                EcCustomerId = param.ecCustomerId,
                EcEmployeeId = param.ecEmployeeId,
                ErpCustomerId = param.erpCustomerId,
                ErpCustomerNo = param.erpCustomerNo,
                ErpEmployeeId = param.erpEmployeeId,
                ErpEmployeeNo = param.erpEmployeeNo,
                StartDate = param.startDate.ToDateTimeNullable(),
                EndDate = param.endDate.ToDateTimeNullable(),
                IsDraft = param.isDraft.ToBoolean(false),
                ShopId = shopId,
                PageIndex = param.pageIndex < 1 ? 1 : param.pageIndex,
                PageSize = param.pageSize < 0 || param.pageSize > 200 ? 200 : param.pageSize,
            };

            var db = DataBaseHelper.GetDB(shop.ID.ToString());

            // The sales list comes from the service returned by GetOrderM2, not from the GetOrder
            // service the other order queries use.
            var orderM3 = SyncFactory.GetOrderM2((shop.ID).ToString());
            var result = orderM3.GetSaleOrderList(db, query);
            return new { rowCount = result.rowCount, data = result.data };
        }




        /// <summary>
        /// 获取退货列表
        /// </summary>
        /// <returns></returns>
        public object GetReturnedList()
        {
            var data = WebHelper.GetRequestParam("data");
            var param = data.ParseFormJson<OrderQueryParam>();
            if (param == null)
            {
                throw new ApiException(3000001, "请传入data参数信息");
            }
            var shopId = shop.ID;
            // The fields match the delivery list's query, including the bill-number search, but
            // without RedWord or the WMS shop lookup.
            var query = new QueryOrderParam
            {
                EcCustomerId = param.ecCustomerId,
                EcEmployeeId = param.ecEmployeeId,
                ErpCustomerId = param.erpCustomerId,
                ErpCustomerNo = param.erpCustomerNo,
                ErpEmployeeId = param.erpEmployeeId,
                ErpEmployeeNo = param.erpEmployeeNo,
                ErpBillNoSearchType = param.erpBillNoSearchType,
                ErpBillNo = param.erpBillNo,
                StartDate = param.startDate.ToDateTimeNullable(),
                EndDate = param.endDate.ToDateTimeNullable(),
                IsDraft = param.isDraft.ToBoolean(false),
                ShopId = shopId,
                PageIndex = param.pageIndex < 1 ? 1 : param.pageIndex,
                PageSize = param.pageSize < 0 || param.pageSize > 200 ? 200 : param.pageSize,
            };

            var db = DataBaseHelper.GetDB(shop.ID.ToString());

            var orderM3 = SyncFactory.GetOrder((shop.ID).ToString());
            var result = orderM3.GetReturnedList(db, query);
            return new { rowCount = result.rowCount, data = result.data };
        }
        #endregion


        /// <summary>
        /// 单据红冲
        /// </summary>
        /// <returns></returns>
        public object StopBill()
        {
            var data = WebHelper.GetRequestParam("data");
            var param = data.ParseFormJson<StopBillParam>();
            if (param == null)
            {
                throw new ApiException(-1, "请传入data参数信息");
            }
            var shopId = shop.ID;
            // Unlike the query handlers, StopBill reports every validation failure with code -1.
            if (param.billNo.IsNullOrEmpty())
            {
                throw new ApiException(-1, "请传入单据编号");
            }
            if (param.billNoType.IsNullOrEmpty())
            {
                throw new ApiException(-1, "请传入单据编号类型");
            }
            // The comparison is exact and case-sensitive, so only "ERP" and "EC" are accepted;
            // "erp" is rejected.
            if (param.billNoType != "ERP" && param.billNoType != "EC")
            {
                throw new ApiException(-1, "单据编号类型错误:" + param.billNoType);
            }
            if (param.billType.IsNullOrEmpty())
            {
                throw new ApiException(-1, "请传入单据类型");
            }
            // A null remark is allowed; a non-null remark of 21 or more characters is rejected.
            if(param.remark != null && param.remark.Length > 20)
            {
                throw new ApiException(-1, "备注长度不能超过20");
            }

            var db = DataBaseHelper.GetDB(shop.ID.ToString());

            var qdal = new RaldalinDal();
            var c = qdal.GetRaldalinConfig(db, shopId.ToString());

            var orderM = SyncFactory.GetOrder((shopId).ToString());
            var results = orderM.StopBill(db, shopId, c, param);
            // The service's boolean result is returned as a plain success or failure string rather
            // than as an exception.
            if (!results) return "失败";
            return "成功";
        }

        /// <summary>
        /// 获取商品销售历史记录
        /// </summary>
        /// <returns></returns>
        public object GetProductSalesHistory()
        {
            var data = WebHelper.GetRequestParam("data");
            var param = data.ParseFormJson<OrderGetProductSalesHistoryParam>();
            if (param == null)
            {
                throw new ApiException(3000001, "请传入data参数信息");
            }
            if (string.IsNullOrWhiteSpace(param.ecSkuId))
            {
                throw new ApiException(3000001, "请传入线上货品id");
            }
            if (string.IsNullOrWhiteSpace(param.ecCusId))
            {
                throw new ApiException(3000001, "请传入线上客户id");
            } 
            // The result object is built after CheckParamPage, so its pageIndex and pageSize are
            // whatever that call leaves in param.
            CheckParamPage(param);
            var result = new OrderGetProductSalesHistoryPageResult
            {
                pageIndex = param.pageIndex,
                pageSize = param.pageSize
            };

            var db = DataBaseHelper.GetDB(shop.ID.ToString());

            // The online SKU ID is mapped to a local product through the shop's product service,
            // using shop.extobj.fk_id as an extra key.
            var ptype = SyncFactory.GetProduct(shop.ID.ToString()).GetPtypeBySkuID(db, shop.ID, param.ecSkuId, shop.extobj.fk_id);
            if (ptype == null)
            {
                // When no product matches, the response is an empty result that carries only the
                // paging values and no records.
                return result;
            }
            //1. 起始时间默认为近3个月
            var firstDate = DateTime.Now.AddDays(-90);
            // Both times end up as strings in dateTimeFormatStr, so the history query always
            // receives a filled-in, uniformly formatted range.
            param.startTime = param.startTime.ToDateTimeIfNull(firstDate).ToString(dateTimeFormatStr);
            param.endTime = param.endTime.ToDateTimeIfNull(DateTime.Now).ToString(dateTimeFormatStr);
            // A sortType that does not convert to OrderGetProductSalesHistoryType falls back to
            // saleNum, and the enum name is stored back as text.
            param.sortType = param.sortType.ToEnum(OrderGetProductSalesHistoryType.saleNum).ToString();
            //2. 获取记录
            result = SyncFactory.GetOrder((shop.ID).ToString()).GetProductSalesHistory(db, GetRaldalinConfig(), param);
            if (result == null)
            {
                throw new ApiException("获取商品销售历史记录接口异常");
            }

            return result;
        }
    }
}

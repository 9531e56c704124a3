/*
 * HTTP API handlers for product lookups and product sync on the current shop. Each handler reads
 * the JSON `data` request parameter and checks it. It then opens the shop's database from the
 * inherited `shop.ID` and asks `SyncFactory` for a shop-specific service that does the real work.
 * The sync handlers also load the shop's `RaldalinConfig` through `RaldalinDal` and pass it to
 * that service. Results are either reshaped into anonymous paging objects or `CategoryInfo` lists,
 * or returned as they come.
 */
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;

using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;


using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;

using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;

using RALDALIN.SDK;

using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceProcess;
using System.Web.Script.Serialization;

namespace RALDALIN.Client.UI.API
{
    public class PType : APIBase
    {

        /// <summary>
        /// Returns one page of unit SKUs for the current shop. When the service gives back null
        /// data, the reply has zeroed paging fields and no `results` property at all, so callers
        /// must allow for a missing key rather than an empty array.
        /// </summary>
        public object GetPageUnitSkuList()
        {
            var r = WebHelper.GetRequestParam("data").ParseFormJson<ErpSkuListQueryParam>();
            if (r == null || r.pageSize > 1000)
                throw new ApiException("100", "参数异常");
            if (r.pageSize > 1000)
                throw new ApiException("100", "每页大小不能超过1000");
            var shopId = shop.ID.ToString();
            var db = DataBaseHelper.GetDB(shopId);
            // The shop id in the parsed query is overwritten with the current shop, so the service
            // always queries this shop whatever the JSON carried.
            r.shopId = shop.ID;
            IExtractProduct server = SyncFactory.GetExtractProduct(shopId);

            // The SKU filter reaches the service through `dicWhere` under the key `skus`, as well
            // as through `r.skus`.
            r.dicWhere.Add("skus", r.skus);
            var list = server.GetPageUnitSkuList(db, r);
            if (list.data != null)
            {
                return new
                {
                    rowCount = list.rowCount,
                    pageSize = list.pageSize,
                    pageCount = list.pageCount,
                    pageIndex = r.pageIndex,
                    results = list.data
                };
            }
            else
                return new
                {
                    rowCount = 0,
                    pageSize = 0,
                    pageCount = 0,
                    pageIndex = 0
                };
        }



       /// <summary>
       /// Lists the categories under the requested `parId`, with `OnlyType` set on the query. Each
       /// row becomes a `CategoryInfo`, and its `id` and `hasChild` let a caller walk the tree one
       /// level at a time.
       /// </summary>
       public object GetCategoryList()
        {
            var listParam= WebHelper.GetRequestParam("data").ParseFormJson<CategoryQueryParam>();
            if (listParam == null)
                throw new ApiException(3000001, "请传入data参数信息");
             

            var shopId = shop.ID.ToString();
            var db = DataBaseHelper.GetDB(shopId);
            IConfig server = SyncFactory.GetConfig(shopId);
            var queryParam = new QueryPtypeInfoListParam
            {
                ShopId = shop.ID,
                ParId = listParam.parId,
                OnlyType = true
            };
            var list = server.GetPtypeInfoListByParID(db, queryParam);
            // Only a null list is treated as failure; an empty list is returned as an empty array.
            if (list == null)
                throw new ApiException("获取往来单位分类失败");
            return list.Select(i => new CategoryInfo
            {
                id = i.PtypeID,
                parId=i.ParID,
                code=i.PUserCode,
                name = i.PFullName,
                hasChild=i.IsHasChild
            }).ToList();
        }
        /// <summary>
        /// Returns one page of product sync records, capped at 50 rows a page.
        /// </summary>
        public object GetPtypeSyncInfoList()
        {
            var r = WebHelper.GetRequestParam("data").ParseFormJson<ErpPtypeSyncInfoList>();
            if (r == null)
                throw new ApiException("100", "参数异常");
            // A larger request is clamped, for example 200 becomes 50. Zero or negative sizes pass
            // through unchanged.
            r.pageSize = r.pageSize > 50 ? 50 : r.pageSize;
            int shopId = shop.ID;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal bll = new RaldalinDal();
            RaldalinConfig sysConfig = bll.GetRaldalinConfig(db, shopId.ToString());

            var list = SyncFactory.GetProduct(shopId.ToString()).GetPtypeSyncInfoList(db, shopId, sysConfig,r);
            // The paging values are read back from `r` after the service call, not from the list.
            // A null or empty list gives zeroed paging and an empty `results` array.
            if (list != null && list.Count > 0)
            {
                return new{
                    rowCount = r.rowCount,
                    pageSize = r.pageSize,
                    pageCount = r.pageCount,
                    pageIndex = r.pageIndex,
                    results = list.Select(p => new
                    {
                        erpPtypeId = p.ErpProductID,
                        erpPtypeNo = p.ErpProductNo,
                        erpPtypeName = p.ErpProductName,
                        ecShopProductID= p.EcShopProductID,
                        ecShopSkuID = p.EcShopSkuID,
                        ecShopSkuNo = p.EcShopSkuNo,
                        ecShopSkuName = p.EcShopSkuName,
                        reason = p.Reason,
                        message = p.message
                    }).ToList()
                };
            }
            else
                return new
                {
                    rowCount = 0,
                    pageSize = 0,
                    pageCount = 0,
                    pageIndex = 0,
                    results = new List<RaldalinProductRelations>()

                };
        }
        /// <summary>
        /// Runs the requested product sync operation through the shop's product service and returns
        /// an empty object. Any failure can only reach the caller as an exception from the service.
        /// </summary>
        public object PtypeSyncOperation()
        {
            var r = WebHelper.GetRequestParam("data").ParseFormJson<ErpPtypeSyncOperation>();
            if (r == null)
                throw new ApiException("100", "参数异常");
            int shopId = shop.ID;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal bll = new RaldalinDal();
            RaldalinConfig sysConfig = bll.GetRaldalinConfig(db, shopId.ToString());
            SyncFactory.GetProduct(shopId.ToString()).PtypeSyncOperation(db, bll, shopId, sysConfig, r);
            return new object();
        }

        /// <summary>
        /// Gets bill prices for up to 50 products. Problems with the request's shape raise
        /// `ApiException` with code -1, and missing required fields raise `WMSException` with code
        /// -2, checked in this order.
        /// </summary>
        public object GetBillPtypePrice()
        {
            var r = WebHelper.GetRequestParam("data").ParseFormJson<BillPTypePriceParam>();
            if (r == null)
                                   throw new ApiException(-1, "参数异常");
            if (r.products == null || r.products.Count == 0)
                throw new ApiException(-1,"请传入商品信息");
            if (r.products.Count>50)
                throw new ApiException(-1, "获取商品信息价格不能大于50个");

            if (r.orderTypeCode.IsNullOrEmpty())
                throw new WMSException(-2, "请传入单据类型编号");
            if (r.userNo.IsNullOrEmpty())
                throw new WMSException(-2, "请传入往来单位编号"); 

            if (r.userType.IsNullOrEmpty())
                throw new WMSException(-2, "请传入往来单位类型"); 

            if (r.warehouseNo.IsNullOrEmpty())
                throw new WMSException(-2, "请传入仓库编号");

            // Every product must carry a `skuNo`; a single blank one rejects the whole request.
            if (r.products.Where(p=>p.skuNo.IsNullOrEmpty()) .Any() )
                throw new WMSException(-2, "有商品编号为空");
            int shopId = shop.ID;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal bll = new RaldalinDal();
            RaldalinConfig sysConfig = bll.GetRaldalinConfig(db, shopId.ToString());

            // The service's result is returned to the caller without changes.
            return SyncFactory.GetProduct(shopId.ToString()).GetBillPtypePrice(db, shopId, sysConfig, r);
        }

    }
}

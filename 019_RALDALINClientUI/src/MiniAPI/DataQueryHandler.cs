/*
 * Mini-program query endpoints, marked [CheckLogin], each scoped to the logged-in user's shop
 * database. IndexStatistics checks the date strings and hands them straight to RaldalinDal. The
 * two relation queries build a dictionary of filters and wrap it with paging settings in a
 * QueryPageParam. They call a service, then map rows into API result objects. The total row count
 * is read back from the QueryPageParam after the call, not from the returned rows. When no rows
 * come back, both return a default page with an empty list, total 0 and pageCount 1.
 */
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.UI.Models.MiniApi;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.APIResult;
using System.Data;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.UI.API;

namespace RALDALIN.Client.UI.MiniAPI
{
    /// <summary>
    /// 查询数据的接口
    /// </summary>
    [CheckLogin]
    public class DataQueryHandler
    {

        /// <summary>
        /// 首页综合统计
        /// </summary>
        /// <returns></returns>
        public WechatIndexStatisticsResult IndexStatistics(TimeQueryParam param)
        {
            // Rejected before any database work if either date string is null or empty; the
            // strings are passed on unparsed.
            if (string.IsNullOrEmpty(param.startTime) || string.IsNullOrEmpty(param.endTime))
                throw new ApiException("开始时间和时间参数异常");
            // GetDB takes the shop id as a string, while the DAL call below takes it in its
            // original type.
            var db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var raldalinDal = new RaldalinDal();
            var info = raldalinDal.WechatIndexStatistics(db, LoginUser.getLoginShopId, param.startTime, param.endTime);
            return info;
        }


        /// <summary>
        /// 商品对应关系列表
        /// </summary>
        /// <returns></returns>
        public ApiPageResult<MiniRaldalinProductRelationResult> GetProductRelation(PageQueryBaseParam param)
        {
            var db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var service = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());


            // The keyword filters on EcShopSkuNo, and the other three filters are fixed literals;
            // Dictionary.Add would throw on a repeated key, so each key must stay distinct.
            Dictionary<string, string> where = new Dictionary<string, string>();
            where.Add("EcShopSkuNo", param.keyword);
            where.Add("RelationsType", "0");
            where.Add("isShowStop", "1");
            where.Add("EcShopState", "0");

            // The same page object is handed to the service and read again afterwards for
            // rowCount.
            var page = new QueryPageParam()
            {
                shopId = LoginUser.getLoginShopId,
                pageIndex = param.pageIndex,
                pageSize = param.pageSize,
                dicWhere = where
            };
            var tmp = service.GetRaldalinProductRelations(db, page);
            // The default result returned when the service gives null or no rows.
            var msg = new ApiPageResult<MiniRaldalinProductRelationResult>()
            {
                list = new List<MiniRaldalinProductRelationResult>(),
                pageCount = 1,
                pageIndex = param.pageIndex,
                pageSize = param.pageSize,
                total = 0
            };

            if (tmp == null || !tmp.Any())
                return msg;

            // Total and pageCount use page.rowCount as left by the service call, so they describe
            // the whole filtered set rather than this page.
            msg.total = page.rowCount;
            msg.pageCount = pageHelper.getPageCount(page.rowCount, param.pageSize);
            // Null EC names and numbers, and a null ERP number, become empty strings;
            // erpProductName is copied as is and may stay null.
            msg.list = tmp.Select(n => new MiniRaldalinProductRelationResult()
            {
                ecProductName = n.EcShopSkuName ?? "",
                ecProductNo = n.EcShopSkuNo ?? "",
                erpProductId = n.ErpProductID,
                erpProductNo = n.ErpProductNo ?? "",
                erpProductName = n.ErpProductName
            }).ToList();

            return msg;
        }
        /// <summary>
        /// 往来单位对应关系
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public ApiPageResult<MiniRaldalinCustomerRelationResult> GetCustomerRelation(PageQueryBaseParam param)
        {


            var shopId = LoginUser.getLoginShopId;


            // Unlike the product query, the keyword goes under the key "keyword", and there is no
            // EcShopState filter.
            Dictionary<string, string> where = new Dictionary<string, string>();
            where.Add("keyword", param.keyword);
            where.Add("RelationsType", "0");
            where.Add("isShowStop", "1");
            var db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // The shop's config is loaded from the same database and travels in page.cfg alongside
            // the filters.
            var cfg = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());

            var page = new QueryPageParam()
            {
                shopId = shopId,
                pageIndex = param.pageIndex,
                pageSize = param.pageSize,
                dicWhere = where,
                cfg = cfg
            };

            var msg = new ApiPageResult<MiniRaldalinCustomerRelationResult>()
            {
                list = new List<MiniRaldalinCustomerRelationResult>(),
                pageCount = 1,
                pageIndex = param.pageIndex,
                pageSize = param.pageSize,
                total = 0
            };

            // The router returns an object carrying both rowCount and the row data, instead of a
            // plain list.
            var tmp = CustomerMemberRouter.GetRaldalinCustomerRelationList(db, page);
            // Emptiness is judged by tmp.rowCount, while the totals below come from page.rowCount.
            if (tmp == null || tmp.rowCount <= 0)
                return msg;

            msg.total = page.rowCount;
            msg.pageCount = pageHelper.getPageCount(page.rowCount, param.pageSize);
            // Null EC store numbers and names become empty strings; the ERP btype number and name
            // are copied as is.
            msg.list = tmp.data.Select(n => new MiniRaldalinCustomerRelationResult()
            {
                ecCustomerNo = n.EcShopStoreNo ?? "",
                ecCustomerName = n.EcShopStoreName ?? "",
                ErpCustomerId = n.ErpBtypeID,
                ErpCustomerNo = n.ErpBtypeNo,
                ErpCustomerName = n.ErpBtypeName
            }).ToList();
            return msg;
        }
    }
}

/*
 * Static helpers that query product relations for the logged-in shop. GetAutoEcShopProduct may
 * first run a deletion step, then builds a paged filter from request parameters and returns a
 * slimmed projection of the relations. GetErpProductSpecResultList reloads the shop configuration
 * from the database and queries ERP product specifications with a copied parameter object. Both
 * resolve the database and product provider from LoginUser.getLoginShopId, so they need a
 * logged-in request.
 */
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.UI.Utils;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.UI.UI.Products
{
    public class ProductHelper
    {
        /// <summary>
        /// 获取自动销售商品（编码、名称、条码）
        /// </summary>
        public static IEnumerable<Object> GetAutoEcShopProduct(RaldalinConfig qctconfig)
        {
            IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());

            //同步后先删掉的记录
            IProduct ip = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());
            // When isSyncDeleteProduct is false, the deletion step runs before the listing query
            // below.
            if (!qctconfig.isSyncDeleteProduct)
            {
                ip.GetErpDeleteRaldalinProductRelations(db, LoginUser.getLoginShopId);
            }
            int shopId = LoginUser.getLoginShopId;

            var EcShopSkuNo = WebHelper.GetRequestParam("EcShopSkuNo");
            var RelationsType = WebHelper.GetRequestParam("RelationsType");
            var ecShopState = WebHelper.GetRequestParam("ecShopState");

            var parID = WebHelper.GetRequestParam("parID");
            // Paging and filter values come straight from the request; isShowStop is stored in the
            // filter as "True" or "False" by bool.ToString().
            var pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt();
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(15);
            var isShowStop = WebHelper.GetRequestParam("isShowStop").ToBool();

            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            dicWhere.Add("EcShopSkuNo", EcShopSkuNo);
            dicWhere.Add("RelationsType", RelationsType);
            dicWhere.Add("EcShopState", ecShopState);
            dicWhere.Add("ParID", parID);
            dicWhere.Add("isShowStop", isShowStop.ToString());


            QueryPageParam dto = new QueryPageParam()
            {
                shopId = shopId,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere
            };
            // Each relation is reduced to eight fields and returned as anonymous objects through a
            // deferred Select.
            return ip.GetRaldalinProductRelations(db, dto).Select(q => new
            {
                ErpProductID = q.ErpProductID,
                ErpProductNo = q.ErpProductNo,
                ErpProductName = q.ErpProductName,
                EcShopSkuID = q.EcShopSkuID,
                itemUserCode = q.itemUserCode,
                ItemTypeId = q.ItemTypeId,
                itemFullName = q.itemFullName,
                IsStop = q.IsStop
            });
        }

        /// <summary>
        ///  获取ERP商品规格
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public static List<RaldalinProductRelations> GetErpProductSpecResultList(QuerySpecParam dto)
        {
            // A negative Prec returns an empty list before any database work is done; a Prec of 0
            // or more continues.
            if (dto.Prec < 0)
            {
                return new List<RaldalinProductRelations>();
            }
            IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            IProduct ip = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());

            //获取配置
            var raldalinDal = new RaldalinDal();
            // The configuration is read fresh from the database on each call, and its shopID
            // replaces whatever shop the caller set in dto.
            var raldalinConfig = raldalinDal.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());

            // Only these six fields are copied, so any other field set on dto is not passed on.
            QuerySpecParam newDto = new QuerySpecParam()
            {
                ShopId = raldalinConfig.shopID,
                HaveSetRelation = dto.HaveSetRelation,
                ErpProductName = dto.ErpProductName,
                Prec = dto.Prec,
                AnlysisType = dto.AnlysisType,
                SRec = dto.SRec,
            };
            // A null result is replaced by an empty list, so callers never receive null.
            return ip.GetErpProductSpecReusltList(db, newDto) ?? new List<RaldalinProductRelations>();
        }
    }
}

/*
 * Serves two paged price lists of 15 rows for the logged-in shop, one from GetSyncPreSalePrice and
 * one from GetUnSyncPreSalePrice. Both read the master config through GetMasterRaldalinConfig and
 * load that shop's price relations from DB.MultiDb.DB. Each runs its query through the shop's
 * IPrice implementation and returns the rows with those relations and the master's
 * isSyncProductPrice and IsOpenMatchMutiGoods flags.
 */
using System;
using System.Data;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.UI.API;
using RALDALIN.Client.UI.Utils;
using System.Collections.Generic;
using System.Web;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure.DataBase;
namespace RALDALIN.Client.UI.UI.Handler
{
    /// <summary>
    /// MultiPrice 的摘要说明
    /// </summary>
    public class MultiPrice : MultiBaseHandler
    {
        public void GetPrePriceSyncedList()
        {
            var shopID = LoginUser.getLoginShopId;
            var DB = DataBaseHelper.GetDB(shopID.ToString());
            RaldalinDal RaldalinDal = new RaldalinDal();
            var config = GetMasterRaldalinConfig();
            // Price relations are keyed by the master config's shopID, not by the login shop ID
            // used for the queries.
            List<RaldalinPriceRelations> prices = RaldalinDal.GetPriceRelations(DB.MultiDb.DB, config.shopID);
            string ErpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            string ErpProductName = WebHelper.GetRequestParam("ErpProductName");
            string selectType = WebHelper.GetRequestParam("selectType");
            // The client passes the page number as pageCurrent; the page size is fixed here, not
            // taken from the request.
            int pageIndex = WebHelper.GetRequestParam("pageCurrent").ToInt();
            int pageSize = 15;

            IPrice sale = SyncFactory.GetPrice(shopID.ToString());
            // An empty selectType means PriceType 0; a non-numeric value makes Convert.ToInt32
            // throw FormatException.
            QuerySyncPreSalePriceParam queryParam = new QuerySyncPreSalePriceParam() {ErpProductNo = ErpProductNo,
                ErpProductName = ErpProductName, PriceType = string.IsNullOrWhiteSpace(selectType) ? 0 : Convert.ToInt32(selectType),
                pageIndex = pageIndex, pageSize = pageSize};
            // The total for this list is read from queryParam.rowCount after the call, whereas the
            // unsynced list gets its total from the returned PageResult.
            DataTable table = sale.GetSyncPreSalePrice(DB, shopID, queryParam);
            var json = new
            {
                pageSize = pageSize,
                totalCount = queryParam.rowCount,
                rows = table.ToDictionaryList(true),
                prices = prices,
                isSyncProduct = config.isSyncProductPrice,
                IsOpenMatchMutiGoods = config.IsOpenMatchMutiGoods

            };
            write(json, true);
        }

        public void GetPrePriceUnSyncedList()
        {
            var shopID = LoginUser.getLoginShopId;
            var DB = DataBaseHelper.GetDB(shopID.ToString());
            RaldalinDal RaldalinDal = new RaldalinDal();
            var config = GetMasterRaldalinConfig();
            List<RaldalinPriceRelations> prices = RaldalinDal.GetPriceRelations(DB.MultiDb.DB, config.shopID);
            string ErpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            string ErpProductName = WebHelper.GetRequestParam("ErpProductName");
            int pageIndex = WebHelper.GetRequestParam("pageCurrent").ToInt();
            int pageSize = 15;

            IPrice sale = SyncFactory.GetPrice(LoginUser.getLoginShopId.ToString());
            QueryUnSyncPreSalePriceParam queryParam = new QueryUnSyncPreSalePriceParam()
            {pageIndex = pageIndex, pageSize = pageSize, ErpProductNo = ErpProductNo, ErpProductName = ErpProductName};
            // Receives the master config itself and the filter values, and returns both the page
            // of rows and the total count.
            PageResult<DataTable> result = sale.GetUnSyncPreSalePrice(DB, config, queryParam);
            DataTable table = result.data;
            var json = new
            {
                pageSize = pageSize,
                totalCount = result.rowCount,
                rows = table.ToDictionaryList(true),
                prices = prices,
                isSyncProduct = config.isSyncProductPrice,
                IsOpenMatchMutiGoods = config.IsOpenMatchMutiGoods
            };
            write(json, true);
        }
    }
}

/*
 * Returns paged lists of pre-sale prices for the logged-in shop as JSON: one list for prices
 * already synced and one for prices not yet synced. Each method gets the shop's database from the
 * login shop id and loads price relations through RaldalinDal, keyed by the config's shopID. It
 * then reads filters and the page number from the request and runs the query on the IPrice object
 * that SyncFactory returns for that shop. The response holds the rows, the row count, the
 * relations and two config flags.
 */
using System;
using System.Web;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.UI.API;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.UI.UI.Handler
{
    public class Price : BaseHandler
    {
        /// <summary>
        /// The override has an empty body, so a call to it writes nothing.
        /// </summary>
        public override void handler(HttpContext context)
        {
        }

        #region 价格&&规格

        //获取已经同步之后的价格列表
        public void GetPrePriceSyncedList()
        {
            int shopId = LoginUser.getLoginShopId;
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            var raldalinDal = new RaldalinDal();

            // The config here comes from the base-class helper, while the unsynced list reads it
            // through RaldalinDal; either way its shopID, not the login id, keys the relation
            // lookup.
            var spec = GetRaldalinConfig();
            var relations = raldalinDal.GetPriceRelations(db, spec.shopID);


            string ErpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            string ErpProductName = WebHelper.GetRequestParam("ErpProductName");
            string selectType = WebHelper.GetRequestParam("selectType");
            int pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = 15;

            IPrice price = SyncFactory.GetPrice(shopId.ToString());

            var pageParam=new QuerySyncPreSalePriceParam()
            {
                ErpProductNo = ErpProductNo,
                ErpProductName = ErpProductName,
                PriceType =string.IsNullOrWhiteSpace(selectType)?0:Convert.ToInt32(selectType),
                pageIndex = pageCurrent,
                pageSize = pageSize
            };
            
            // The row count is read back from pageParam after this call, not taken from the
            // returned table.
            var dataTable = price.GetSyncPreSalePrice(db, shopId, pageParam);
          
            // total carries the fixed page size of 15, and rowCount carries the count from the
            // query.
            var pageResult = new
            {
                total = pageSize,
                rowCount = pageParam.rowCount,
                rows = dataTable.ToDictionaryList(),
                relations=relations,
                cfgIsSyncProductPrice=spec.isSyncProductPrice,
                cfgIsOpenMatchMutiGoods=spec.IsOpenMatchMutiGoods
            };

            write(pageResult, true);
        }

        //获取未同步的价格列表
        public void GetPrePriceUnSyncedList()
        {
            int shopId = LoginUser.getLoginShopId;
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            var raldalinDal = new RaldalinDal();

            var spec = raldalinDal.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            var relations = raldalinDal.GetPriceRelations(db, spec.shopID);

            string ErpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            string ErpProductName = WebHelper.GetRequestParam("ErpProductName");
            int pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = 15;

            var price = SyncFactory.GetPrice(LoginUser.getLoginShopId.ToString());

            var pageParam = new QueryUnSyncPreSalePriceParam();
            pageParam.pageIndex = pageCurrent;
            pageParam.pageSize = pageSize;
            pageParam.ErpProductNo = ErpProductNo;
            pageParam.ErpProductName = ErpProductName;
            // Unlike the synced query, this one takes the whole config instead of the shop id and
            // returns an object that carries both the table and rowCount.
            var pageResult = price.GetUnSyncPreSalePrice(db, spec,pageParam);
            var dataTable = pageResult.data;
            var page=new
            {
                total = pageSize,
                rowCount = pageResult.rowCount,
                rows = dataTable.ToDictionaryList(),
                relations=relations,
                cfgIsSyncProductPrice = spec.isSyncProductPrice,
                cfgIsOpenMatchMutiGoods=spec.IsOpenMatchMutiGoods
            };
            write(page, true);
        }

        #endregion
    }
}

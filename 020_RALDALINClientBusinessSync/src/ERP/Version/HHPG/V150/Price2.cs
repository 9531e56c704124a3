/*
 * Returns channel product prices as a PageResult by calling the same stored procedure as
 * Price.GetUnSyncProductPrice, with one extra flag parameter. The shop's price, market-price and
 * cost-price settings are resolved first. Filters from param.dicWhere and the paging values are
 * then registered on db before the procedure runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Price;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;

using RALDALIN.Client.Model.QueryParam;


namespace RALDALIN.Client.Business.Sync.ERP.Version.HHPG.V150
{
    public class Price2 : Version.HH.V133.Price2
    {
        /// <summary>
        /// 根据店铺的规则获取鸿宝ERP产品价格 (后台自动定时同步只获取基础价格)
        /// </summary>
        public override PageResult<List<RaldalinProductRelations>> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, QueryPageParam param)
        {
            Product pdal = new Product();
            pdal.CurrentShopId = cfg.shopID;
            PriceFieldConfig fieldConfig = pdal.GetPriceFieldConfigByRaldalinIndex(db, cfg.PriceType);
            PriceFieldConfig mktPriceFieldConfig = pdal.GetPriceFieldConfigByRaldalinIndex(db, cfg.MktPriceType);
            // A cost price type that does not convert falls back to OutSync.
            ECostPriceType costPriceType = cfg.CostPriceType.ToEnum<ECostPriceType>(ECostPriceType.OutSync);

            string ErpProductNo = "";
            string ErpProductName = "";
            string State = "";
            // A missing key leaves its variable null through TryGetValue, so the procedure
            // receives null rather than "".
            if (param.dicWhere != null && param.dicWhere.Any())
            {
                param.dicWhere.TryGetValue("ErpProductNo", out ErpProductNo);
                param.dicWhere.TryGetValue("ErpProductName", out ErpProductName);
                param.dicWhere.TryGetValue("State", out State);

            }

            db.AddInParam("p_shopId", cfg.shopID);
            db.AddInParam("p_PriceField", fieldConfig.PriceTypeId);
            db.AddInParam("p_MktPriceField", mktPriceFieldConfig.PriceTypeId);
            db.AddInParam("p_costPriceType", costPriceType.ToString());
            db.AddInParam("p_ErpProductNo", ErpProductNo);
            db.AddInParam("p_ErpProductName", ErpProductName);
            db.AddInParam("p_State", State);
            db.AddInParam("p_pageIndex", param.pageIndex);
            db.AddInParam("p_pageSize", param.pageSize);
            // This flag is the only parameter not sent by Price.GetUnSyncProductPrice.
            db.AddInParam("p_IsBase", 1);


            int rowCount = 0;
            List<RaldalinProductRelations> modes = db.GetDataTableByProc("raldalin_get_un_sync_product_price").ToEntitiyListForPgSql<RaldalinProductRelations>(out rowCount);
            // The procedure returns the total row count; the page count is derived from it and
            // pageSize.
            int pageCount = pageHelper.getPageCount(rowCount, param.pageSize);
            return new PageResult<List<RaldalinProductRelations>>()
            {
                pageCount = pageCount,
                pageSize = param.pageSize,
                rowCount = rowCount,
                data=modes
            };
        }
    }
}

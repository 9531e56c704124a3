using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.Base
{
    /// <summary>
    /// 商品: the related products of shop SKUs and the products to add or update. CM has GM's
    /// tables and price fields, so the price fields (PriceTypeTest) are GM's.
    /// </summary>
    public class Product : GM.Base.Product
    {
        /// <summary>
        /// Products still to be added to the shop (uploadType 0 of the unsynced-product procedure), first page of size top.
        /// </summary>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            return GetUnSyncProduct(db, raldalinConfig, shopID, 0, top);
        }

        /// <summary>
        /// Linked products whose shop data needs updating (uploadType 1).
        /// </summary>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            return GetUnSyncProduct(db, raldalinConfig, shopID, 1, top);
        }

        private List<RaldalinProductRelations> GetUnSyncProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int uploadType, int top)
        {
            db.AddInParam("shopId", shopID.ToString());
            db.AddInParam("PriceField", PriceTypeTest[raldalinConfig.PriceType]);
            db.AddInParam("MktPriceField", PriceTypeTest[raldalinConfig.MktPriceType]);
            db.AddInParam("costPriceField", PriceTypeTest[raldalinConfig.CostPriceType]);
            db.AddInParam("uploadType", uploadType);
            db.AddInParam("pageIndex", 1);
            db.AddInParam("size", top);
            return db.GetDataTableByProc("Raldalin_GetUnSyncProduct").ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// The ERP products related to the given shop SKUs, with their units and tax; null when no SKU is given.
        /// </summary>
        public override PtypeQuery GetProductByEcshopSkuIds(IDataBase db, QueryPtypeParam queryParam)
        {
            var skuIds = queryParam.skuIds;
            if (skuIds == null || skuIds.Count == 0)
            {
                return null;
            }
            db.AddInParam("shopID", queryParam.shopID);
            var names = new List<string>();
            for (int i = 0; i < skuIds.Count; i++)
            {
                db.AddInParam("sku" + i, skuIds[i]);
                names.Add("@sku" + i);
            }
            string sql = @"select p.typeId as ERPType,p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,
                    p.unit1 as unit,p.unit2 as bigUnit1,p.UnitRate1 as UnitRate1,p.unit3 as bigUnit2,p.Unitrate2 as UnitRate2,p.tax,
                    r.shopID,r.EcShopSkuID
                from ptype p inner join RaldalinProductRelations r on r.ErpProductID=p.rec
                where r.shopID=@shopID and r.EcShopSkuID in (" + string.Join(",", names) + ")";
            return new PtypeQuery { ptype = db.GetDataTable(sql) };
        }
    }
}

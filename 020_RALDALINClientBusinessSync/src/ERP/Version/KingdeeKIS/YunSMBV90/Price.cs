/*
 * Price-sync queries for this ERP variant, overriding the YunV70 price class. Both queries read
 * ERP items that have a relation row for the configured shop. The SQL goes to the IDataBase helper
 * as derived table y keyed on y.ErpProductID, and the requested page comes back as
 * RaldalinProductRelations rows. Price column names come from the sibling Product's PriceTypeTest
 * map, so both classes read the same T_ItemPrice columns.
 */
#region

using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunV70;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

#endregion

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunSMBV90
{
    public class Price : global::RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunV70.Price
    {
        private Dictionary<int, string> _PriceTypeTest;
        /// <summary>
        /// Built on first read from a new Product of this namespace, which maps only PT_FXS and
        /// PT_CG. A config price type outside those two makes the indexers below throw
        /// KeyNotFoundException before any SQL runs.
        /// </summary>
        protected override Dictionary<int, string> PriceTypeTest
        {
            get
            {
                if (_PriceTypeTest == null)
                {
                    _PriceTypeTest = new Product().PriceTypeTest;
                }
                return _PriceTypeTest;
            }
        }

        /// <summary>
        /// Returns one row per item and T_ItemPrice unit where the current price, market price or
        /// cost price differs from the stored base price for that item, unit and shop, or where no
        /// stored row exists. The where test on qp.ErpProductID drops items without a relation.
        /// </summary>
        public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg,
            Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            var timestamp = new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID).LongToMSSqlTimeSpan();
            var priceWhere = GetProductWhereByDcWhere(db, dicWhere);

            // Example: an item with no T_ItemPrice row has null t columns, so all three prices
            // become 0 and UnitID is null. The base-price join on t.FUnitID then matches nothing,
            // so qbp.id is null and the row is returned. The != tests alone are unknown against a
            // null qbp row.
            string sql = $@"
                select  
                    p.FItemID as ErpProductID,
                    p.FNumber as ErpProductNo,
                    p.FName as ErpProductName,
                    p.FBarCode as barCode,
                    ISNULL(t.{PriceTypeTest[cfg.PriceType]},0) as Price,
                    ISNULL(t.{PriceTypeTest[cfg.MktPriceType]},0) as MktPrice,
                    ISNULL(t.{PriceTypeTest[cfg.CostPriceType]},0) as CostPrice,
                    convert(bigint, getdate()) PriceUpdateTime,
                    qp.EcShopProductID,
                    qp.EcShopSkuID,
                    qp.ShopId,
                    t.FUnitID as UnitID,
                    u.FName as unit
                from t_ICItem p 
                left join T_ItemPrice t on p.FItemID=t.FItemID
                left join t_MeasureUnit u on t.FUnitID=u.FMeasureUnitID
                LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={cfg.shopID}
                LEFT join raldalin_sys_data..RaldalinProductBasePrice qbp on p.FItemID=qbp.erpProductId and t.FUnitID=qbp.unitId and qbp.shopId={cfg.shopID}
                where p.FDeleted=0 and qp.ErpProductID=p.FItemID 
                AND (ISNULL(t.{PriceTypeTest[cfg.PriceType]},0)!=qbp.Price or ISNULL(t.{PriceTypeTest[cfg.MktPriceType]},0)!=qbp.MktPrice or ISNULL(t.{PriceTypeTest[cfg.CostPriceType]},0)!=qbp.CostPrice or qbp.id is null  )
                {priceWhere}";

            // The query, sort and page size are set on db before GetResultToTable fetches the page
            // and fills both counts.
            db.AddSelect($"({sql})y", "y.ErpProductID");
            // Sorted on the item and unit keys so the order stays the same between pages.
            db.SortColumnNames = "y.ErpProductID asc,y.UnitID asc";
            db.PageSize = pageSize;
            var priceTable = db.GetResultToTable(pageIndex, out rowCount, out pageCount);

            return priceTable.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Reads back stored base prices with unit and remark. The shop filter on qbp sits in the
        /// t_ICItem join, so another shop's rows get a null item and are dropped by p.FDeleted=0.
        /// Prices of deleted or removed items are dropped the same way.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg,
            Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            var priceWhere = GetProductWhereByDcWhere(db, dicWhere);
            string sql = $@"
                select  
                    p.FItemID as ErpProductID,
                    p.FNumber as ErpProductNo,
                    p.FName as ErpProductName,
                    qbp.Price,
                    qbp.MktPrice,
                    qbp.CostPrice,
                    qbp.unit,
                    qbp.unitId,
                    qbp.remark
                from raldalin_sys_data..raldalinProductBasePrice qbp
                left join t_ICItem p on p.FItemID=qbp.erpProductId  and qbp.shopId={cfg.shopID}
                LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={cfg.shopID}
                where p.FDeleted=0 and qp.ErpProductID=p.FItemID and qp.shopID={cfg.shopID}
                {priceWhere}";

            db.AddSelect($"({sql})y", "y.ErpProductID");
            db.PageSize = pageSize;
            var priceTable = db.GetResultToTable(pageIndex, out rowCount, out pageCount);

            return priceTable.ToEntitiyList<RaldalinProductRelations>();
        }
    }
}

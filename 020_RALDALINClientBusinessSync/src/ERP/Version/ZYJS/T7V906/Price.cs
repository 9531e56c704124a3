/*
 * Pages through ERP products whose prices should be pushed to a shop, using column names for the
 * sale, market and cost price types taken from PriceTypeTest. A product is selected when it is
 * linked to the shop, not deleted, and either its price row changed after the shop's last synced
 * price time or it has no base-price record yet for that unit. Results are ordered oldest change
 * first and mapped to RaldalinProductRelations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.T7V906
{
    public class Price : Base.Price
    {
        /// <summary>
        /// Lazily filled cache of the price-type-to-column map, reused for the lifetime of this
        /// instance.
        /// </summary>
        private Dictionary<int, string> _priceTypeTest;
        protected override Dictionary<int, string> PriceTypeTest
        {
            // The map is built once from Product on first access; later reads return the same
            // dictionary.
            get { return _priceTypeTest ?? (_priceTypeTest = new Product().PriceTypeTest); }
        }

        /// <summary>
        /// 获取待同步价格的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="dicWhere"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            // The shop's latest synced price time, converted into a form the SQL can compare with
            // ModifyDate.
            string maxTime = ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID));
            // Extra filters from dicWhere, inserted as placeholder 5 after the fixed conditions.
            string where = GetProductWhereByDcWhere(db, dicWhere);
            // Placeholders 1 to 3 are column names looked up through PriceTypeTest. A price type
            // with no entry throws before any query runs. Because the WHERE clause requires
            // qp.ErpProductID, the LEFT JOIN to RaldalinProductRelations keeps only linked products.
            string sql = string.Format(@"
                select  p.product_id as ErpProductID,p.serial_number as ErpProductNo,p.name as ErpProductName,(select top 1 barcode from barcode b where p.product_id=b.p_id order by BarcodeType desc) as barCode,
                d.{1} as Price,d.{2} as MktPrice,d.{3} as CostPrice,convert(bigint,d.ModifyDate) PriceUpdateTime,
                qp.EcShopProductID,qp.EcShopSkuID,qp.ShopId,u.unit_id as UnitID,u.name as unit
                from Products p 
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.product_id and qp.shopID={0}
                left join Price d on d.p_id=p.product_id 
                LEFT JOIN unit u ON d.u_id=u.unit_id 
                LEFT join raldalinProductBasePrice qbp on p.product_id=qbp.erpProductId AND u.unit_id=qbp.unitId and qbp.shopId={0}
                where p.deleted=0  and qp.ErpProductID=p.product_id AND (d.ModifyDate>{4} or qbp.id is null  )
                {5}
                ", cfg.shopID, PriceTypeTest[cfg.PriceType], PriceTypeTest[cfg.MktPriceType], PriceTypeTest[cfg.CostPriceType],
                 maxTime, where);

            // The query is wrapped as derived table y, with ErpProductID given as the key column
            // for paging.
            db.AddSelect(string.Format("({0})y", sql), "y.ErpProductID");
            // Oldest price changes come first, so a page-by-page sync works forward in time.
            db.SortColumnNames = "y.PriceUpdateTime asc";
            db.PageSize = pageSize;
            // rowCount and pageCount are filled by the paged query, and each row becomes one
            // RaldalinProductRelations entry.
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }
    }
}

/*
 * Finds ERP products linked to a shop whose unit prices differ from the values last synced, and
 * returns them in pages. GetUnSyncProductPrice builds an optional filter through
 * GetProductWhereByDcWhere, reads price column names from the lazily loaded PriceTypeFiledName
 * map, and compares unit table prices with the shop's base price rows. GetUnSyncPreSalePrice does
 * the same for fifteen trade price slots against the stored pre-sale prices. Both register their
 * SQL parameters on the passed db, hand the query to db.AddSelect as a subquery aliased y, and let
 * GetResultToTable do the paging, so the db object carries state from the first AddInParam to the
 * final read.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.Base
{
    using global::RALDALIN.Client.Business.Sync.ERP.Interface;
    using global::RALDALIN.Client.Business.Sync.RALDALIN;
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Model;
    using global::RALDALIN.Client.Model.QueryParam;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web;
    using global::RALDALIN.Client.Model.APIResult;

    /// <summary>
    ///  price business class.
    /// </summary>
    public class Price2 : IPrice2
    {
        #region Property

        /// <summary>
        /// Property of dictionary,store price typesname.
        /// </summary>
        private Dictionary<int, string> _PriceTypeFiledName;

        /// <summary>
        /// Gets the priceTypeFiledName property.
        /// </summary>
        protected Dictionary<int, string> PriceTypeFiledName
        {
            get
            {
                // If product prices are empty,then create price. 
                if (this._PriceTypeFiledName == null)
                {
                    // The map is built once per instance from a new Price object, and later reads
                    // return the same dictionary.
                    _PriceTypeFiledName = new Price().PriceTypeFiledName;
                }

                return this._PriceTypeFiledName;
            }
        }

        #endregion

        #region Get Unsync Product Price

        /// <summary>
        /// Gets the string of product where and get Dictionary of "dicWhere" that where are added.
        /// </summary>
        /// <param name="db">db of database</param>
        /// <param name="dicWhere">dicWhere is condition of where</param>
        /// <returns>string of product where</returns>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // Local variable,store append data.
            string where = "";

            // If Dictionary is null,then return where.
            if (dicWhere != null)
            {
                // Get value of erpProductNo,and add value of where and inparam.
                if (dicWhere.ContainsKey("ErpProductNo"))
                {
                    // The key alone turns this filter on, so an empty value becomes LIKE '%%' and
                    // matches every non-null code. The parameter is registered on db here, so the
                    // caller must run the returned clause on this same db object.
                    db.AddInParam("ErpProductNo", dicWhere["ErpProductNo"]);
                    where += " AND p.usercode like '%'+@ErpProductNo+'%' ";
                }

                // Get value of  productName,and add value of where and inparam.
                if (dicWhere.ContainsKey("ErpProductName"))
                {
                    db.AddInParam("ErpProductName", dicWhere["ErpProductName"]);
                    where += " AND p.fullname like '%'+@ErpProductName+'%'";
                }

                // Get state from Dictionary,and set where.
                if (dicWhere.ContainsKey("State") && !string.IsNullOrWhiteSpace(dicWhere["State"]))
                {
                    // Unlike the two name filters, State is skipped when it is blank, so an empty
                    // state does not restrict rows.
                    db.AddInParam("State", dicWhere["State"]);
                    where += " AND qbp.state = @State";
                }
            }

            // Each fragment starts with AND so the result can be appended after an existing WHERE;
            // a null or empty dictionary yields an empty string.
            return where;
        }

        /// <summary>
        /// Gets the un sync product price.
        /// </summary>
        /// <param name="db">db of database</param>
        /// <param name="cfg">configuration of qctconfig</param>
        /// <param name="param">param of queryPageParam</param>
        public override PageResult<List<RaldalinProductRelations>> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, QueryPageParam param)
        {
            RaldalinDal _RaldalinBll = new RaldalinDal();
            long maxtime = _RaldalinBll.GetMaxSyncProductPriceTime(db, cfg.shopID);

            // This must run before GetResultToTable so that the @ErpProductNo, @ErpProductName and
            // @State parameters exist when the query executes.
            string where = this.GetProductWhereByDcWhere(db, param.dicWhere);


            // The configured price types index the column map directly; a type missing from the
            // map makes the indexer throw KeyNotFoundException.
            string fieldPrice = "pu." + this.PriceTypeFiledName[cfg.CostPriceType] + " as CostPrice,";
            string fieldwhere = "pu." + this.PriceTypeFiledName[cfg.CostPriceType] + "!=qbp.CostPrice";
            // Cost type 2 is read from the product table through Product.PriceTypeTest instead of
            // the unit table. The view gets that cost only for unit 1 and 0 for other units, and
            // the change test also requires the base price row to be for unit 1.
            if (cfg.CostPriceType == 2)
            {
                Product _dc = new Product() { CurrentShopId = cfg.shopID };
                string costField = "p." + _dc.PriceTypeTest[cfg.CostPriceType];
                fieldPrice = "case pu.nUnit when 1 then " + costField + " else 0 end as CostPrice,";
                fieldwhere = "(" + costField + "!=qbp.CostPrice and qbp.unitId=1)";
            }

            // Rows are kept only for unit 1 of products that are not deleted, have sonnum 0 and
            // have a relation for this shop. They count as unsynced when no base price row exists
            // (qbp.id is null from the left join), or when the price, market price or cost differs
            // from it.
            string viewPrice = string.Format(@"
            select p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,
                pu.{0} as Price,
                pu.{1} as MktPrice,
                {2}
                0 as PriceUpdateTime,  qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.ShopId,
                pu.UnitName as unit,pu.nUnit as UnitID 
            from T_Jxc_PtypeUnit  pu
            left join ptype p on pu.PtypeId=p.typeId
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={3}
            LEFT join raldalinProductBasePrice qbp on p.rec=qbp.erpProductId and pu.nUnit=qbp.unitId and qbp.shopId={4}
            where p.deleted=0 and p.sonnum=0 and qp.ErpProductID=p.rec and qp.shopID={5} 
            AND pu.nUnit=1
            AND (qbp.id is null 
                or pu.{6}!=qbp.Price 
                or pu.{7}!=qbp.MKtPrice 
                or {8})
            {9}
            ", PriceTypeFiledName[cfg.PriceType],
                PriceTypeFiledName[cfg.MktPriceType],
                fieldPrice,
                cfg.shopID,
                cfg.shopID,
                cfg.shopID,
                PriceTypeFiledName[cfg.PriceType],
                PriceTypeFiledName[cfg.MktPriceType],
                fieldwhere,
                where);

            // The view is wrapped as subquery y and paged by y.ErpProductID; GetResultToTable
            // takes the page index and also returns the total row and page counts.
            db.AddSelect(string.Format("({0}){1}", viewPrice, "y"), "y.ErpProductID");
            db.SortColumnNames = "y.PriceUpdateTime asc";
            db.PageSize = param.pageSize;

            int rowCount;
            int pageCount;
            DataTable dt = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount);

            return new PageResult<List<RaldalinProductRelations>>
            {
                pageCount = pageCount,
                pageSize = param.pageSize,
                rowCount = rowCount,
                data = dt.ToEntitiyList<RaldalinProductRelations>()
            };
        }

        #endregion

        #region Pre-sale Price and Unsync
        /// <summary>
        /// Gets the products whose erp pre-sale prices differ from the synced pre-sale prices.
        /// </summary>
        /// <param name="db">数据库连接对象</param>
        /// <param name="cfg">configuration</param>
        /// <param name="param">query parameters</param>
        /// <returns>null when no price relations are configured</returns>
        public override PageResult<DataTable> GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, QueryUnSyncPreSalePriceParam param)
        {

            int rowCount = 0;
            var bll = new RaldalinDal();
            List<RaldalinPriceRelations> list = bll.GetPriceRelations(db, cfg.shopID);

            // Without price relations for the shop there is nothing to compare, so the caller gets
            // null rather than an empty page.
            if (list == null || list.Count == 0)
            {
                return null;
            }

            long maxticks = bll.GetMaxPreSalePriceUpdateTime(db, cfg.shopID);
            string maxtimespan = ConvertHelper.LongToMSSqlTimeSpan(maxticks);

            string where = string.Empty;

            // Here each filter is added only when its value is non-empty, unlike the
            // dictionary-based filter above.
            if (!string.IsNullOrEmpty(param.ErpProductNo))
            {
                db.AddInParam("ErpProductNo", param.ErpProductNo);
                where += " AND p.usercode like '%'+@ErpProductNo+'%' ";
            }

            if (!string.IsNullOrEmpty(param.ErpProductName))
            {
                db.AddInParam("ErpProductName", param.ErpProductName);
                where += " AND p.fullname like '%'+@ErpProductName+'%'";
            }

            // A row qualifies when any of the fifteen trade prices differs from its stored
            // pre-sale price and that stored value is above -1, or when no pre-sale row exists
            // yet. For a missing row every comparison is unknown, so only the qpp.ID is null
            // branch admits it. Example: TradePrice3 12 with PrePrice3 10 matches, while PrePrice3
            // -1 never matches, whatever TradePrice3 is.
            string query = string.Format(@"
                 select qpp.ID,p.Rec as ErpProductID,qpr.ErpProductNo,qpr.ErpProductName,qpr.ID as ProductRelationsID,qpr.EcshopSkuID,qpr.shopID,
                 price.TradePrice1,price.TradePrice2,price.TradePrice3,price.TradePrice4,price.TradePrice5,price.TradePrice6,price.TradePrice7,
                 price.TradePrice8,price.TradePrice9,price.TradePrice10,price.TradePrice11,price.TradePrice12,price.TradePrice13,price.TradePrice14,price.TradePrice15,
                 price.UnitName as ErpUnit,price.nUnit as ErpUnitID 
                 from  ptype p
                 inner join T_Jxc_PtypeUnit price on p.typeId=price.PtypeId
                 LEFT JOIN RaldalinProductRelations qpr on p.Rec=qpr.erpproductid  and qpr.shopId={0}
                 LEFT JOIN RaldalinProductPrice qpp on qpp.ErpProductId=p.rec and price.nUnit=qpp.ErpUnitId and qpp.shopId={1}
                 where  p.typeId=price.PtypeId and qpr.ErpProductID=p.Rec
                 and price.nUnit=1
                 and(
                    (price.TradePrice1!=qpp.PrePrice1 and qpp.PrePrice1>-1)
                    or (price.TradePrice2!=qpp.PrePrice2 and qpp.PrePrice2>-1)
                    or (price.TradePrice3!=qpp.PrePrice3 and qpp.PrePrice3>-1)
                    or (price.TradePrice4!=qpp.PrePrice4 and qpp.PrePrice4>-1)
                    or (price.TradePrice5!=qpp.PrePrice5 AND qpp.PrePrice5>-1)
                    or (price.TradePrice6!=qpp.PrePrice6 AND qpp.PrePrice6>-1)
                    OR (price.TradePrice7!=qpp.PrePrice7 AND qpp.PrePrice7>-1)
                    OR (price.TradePrice8!=qpp.PrePrice8 AND qpp.PrePrice8>-1)
                    OR (price.TradePrice9!=qpp.PrePrice9 AND qpp.PrePrice9>-1)
                    OR (price.TradePrice10!=qpp.PrePrice10 AND qpp.PrePrice10>-1)
                    OR (price.TradePrice11!=qpp.PrePrice11 AND qpp.PrePrice11>-1)
                    OR (price.TradePrice12!=qpp.PrePrice12 AND qpp.PrePrice12>-1)
                    OR (price.TradePrice13!=qpp.PrePrice13 AND qpp.PrePrice13>-1)
                    OR (price.TradePrice14!=qpp.PrePrice14 AND qpp.PrePrice14>-1)
                    OR (price.TradePrice15!=qpp.PrePrice15 AND qpp.PrePrice15>-1)
                    or qpp.ID is null)
                 and qpr.shopId={2}
                ", cfg.shopID, cfg.shopID, cfg.shopID) + where;

            // The extra filters were appended after the closing shop clause, so they sit inside
            // subquery y, which is paged by y.Id and sorted by ErpProductID.
            db.AddSelect("(" + query + ") y", "y.Id");
            db.SortColumnNames = "y.ErpProductID asc";
            db.PageSize = param.pageSize;

            int pageCount;
            DataTable dt = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount);

            return new PageResult<DataTable>
            {
                rowCount = rowCount,
                pageCount = pageCount,
                data = dt
            };
        }



        #endregion
    }
}

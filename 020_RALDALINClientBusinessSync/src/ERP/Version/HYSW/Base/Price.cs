/*
 * Reads ERP product prices for one marketplace shop as paged lists. GetUnSyncProductPrice returns
 * products whose price or market price differs from the shop's stored base price; GetProductPrice
 * returns the stored base prices. Both get optional filters from GetProductWhereByDcWhere, which
 * adds its parameters to the same db. The SQL is then handed to db.AddSelect, and GetResultToTable
 * returns the page with row and page counts. The price columns to read come from the shop's
 * configured price types.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Price;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HYSW.Base
{
    public class Price : Interface.IPrice
    {
        public override PageResult<List<RaldalinProductRelations>> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, QueryPageParam param)
        {
            // A Product helper bound to this shop maps each configured price type to a field
            // config. Its PriceTypeId is written into the SQL as an SPXX column name.
            var inner = new Product()
            {
                CurrentShopId = cfg.shopID
            };
            var newPrice = inner.GetPriceFieldConfigByRaldalinIndex(db, cfg.PriceType);
            var newMktPrice = inner.GetPriceFieldConfigByRaldalinIndex(db, cfg.MktPriceType);

            var dic = param.dicWhere;
            var where = GetProductWhereByDcWhere(db, dic);

            // Picks shop-mapped products whose price column differs from qbp.price or whose market
            // price column differs from qbp.MktPrice, or that have no base price row yet.
            // CostPrice is fixed at -1.00 and the unit fields are blank. ISNULL turns missing
            // prices into 0 in the output only.
            var tableSql = string.Format(@"
                select p.[YZ-ID] as ErpProductID,p.SP_ID as ErpProductNo,p.PMGG as ErpProductName,
                iSNull(p.{0},0) as Price,ISNULL(p.{1},0) as MktPrice,-1.00 as CostPrice,
                0 as PriceUpdateTime,qp.EcShopProductID,qp.EcShopSkuID,qp.ShopId,
                '' as unit,0 as UnitID 
                from SPXX p 
                INNER JOIN {2}RaldalinProductRelations qp on qp.ErpProductID=p.[YZ-ID] and qp.shopID={3}
                LEFT join {4}raldalinProductBasePrice qbp on p.[YZ-ID]=qbp.erpProductId  and qbp.shopId={5}
                 where  qp.ErpProductID=p.[YZ-ID] and qp.shopID={6}
                AND ( p.{7}!=qbp.price or p.{8}!=qbp.MktPrice  or qbp.id is null)
                {9}
                ", newPrice.PriceTypeId, newMktPrice.PriceTypeId, "raldalin_sys_data..", cfg.shopID, "raldalin_sys_data..", cfg.shopID
                , cfg.shopID, newPrice.PriceTypeId, newMktPrice.PriceTypeId, where);

            // The query is wrapped as derived table y and paged in ascending ErpProductID order;
            // the totals come back through the out values.
            db.AddSelect($"({tableSql})y", "y.ErpProductID");
            db.SortColumnNames = "y.ErpProductID asc";
            db.PageSize = param.pageSize;
            var rowCount = 0;
            var pageCount = 0;
            var table = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount);

            return new PageResult<List<RaldalinProductRelations>>()
            {
                data = table.ToEntitiyList<RaldalinProductRelations>(),
                rowCount = rowCount,
                pageCount = pageCount,
                pageSize = param.pageSize
            };
        }

        /// <summary>
        /// Lists stored base prices with product number and name, limited to products mapped for
        /// the shop. Unlike GetUnSyncProductPrice, no sort column is set here.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            var where = GetProductWhereByDcWhere(db, dicWhere);

            var tableSql = $@"
                select  p.[YZ-ID] as ErpProductID,p.SP_ID as ErpProductNo,p.PMGG as ErpProductName,
                qbp.Price,qbp.MktPrice,qbp.CostPrice,qbp.unit,qbp.unitId,qbp.remark
                from {"raldalin_sys_data.."}raldalinProductBasePrice qbp
                left join SPXX p on p.[YZ-ID]=qbp.erpProductId  and qbp.shopId={cfg.shopID}
                LEFT JOIN {"raldalin_sys_data.."}RaldalinProductRelations qp on qp.ErpProductID=p.[YZ-ID] and qp.shopID={cfg.shopID}
                where qp.ErpProductID=p.[YZ-ID] and qp.shopID={cfg.shopID}
                {where}
                ";

            db.AddSelect($"({tableSql})y", "y.ErpProductID");
            db.PageSize = pageSize;

            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Builds AND clauses for the keys present and returns "" for a null or empty dictionary.
        /// ErpProductNo and ErpProductName match anywhere in the text, so "12" matches "A123".
        /// State is used only when it is not blank. Values are bound as parameters on db, so this
        /// must be called on the db that later runs the query, before it runs.
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            var where = "";
            if (dicWhere != null)
            {
                if (dicWhere.ContainsKey("ErpProductNo"))
                {
                    db.AddInParam("ErpProductNo", dicWhere["ErpProductNo"]);
                    where += " AND p.SP_ID like '%'+@ErpProductNo+'%' ";
                }
                if (dicWhere.ContainsKey("ErpProductName"))
                {
                    db.AddInParam("ErpProductName", dicWhere["ErpProductName"]);
                    where += " AND p.PMGG like '%'+@ErpProductName+'%'";
                }
                if (dicWhere.ContainsKey("State") && !string.IsNullOrWhiteSpace(dicWhere["State"]))
                {
                    db.AddInParam("State", dicWhere["State"]);
                    where += " AND qbp.state = @State";
                }
            }

            return where;
        }
    }

}

/*
 * Answers price queries against the ERP's Inventory table joined with the relation and base-price
 * tables held in the raldalin_sys_data database. The two working queries share one pattern: the
 * filter builder registers parameters on the same IDataBase and returns SQL text. The query is
 * then wrapped as derived table y, and paging is handed to GetResultToTable. The other IPrice
 * members throw NotImplementedException.
 */
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YYU8.Base
{
    public class Price : IPrice
    {
        /// <summary>
        /// Cached map from a config price-type number to the SQL expression that yields that price.
        /// </summary>
        Dictionary<int, string> _PriceType;
        protected Dictionary<int, string> PriceType
        {
            get
            {
                // Loaded on first access only; later reads reuse the same dictionary.
                if (_PriceType == null)
                {
                    _PriceType = new Product().GetPriceTypeTest();
                }
                return _PriceType;
            }
        }
        public override string GetDBTS(IDataBase db)
        {
            throw new NotImplementedException();
        }

        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 获取商品价格配置
        /// </summary>
        /// <param name="db"></param>
        /// <param name="keyWord"></param>
        /// <param name="RelationsType"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinPriceRelations> GetRaldalinPriceRelations(IDataBase db, string keyWord, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override DataTable GetSyncPreSalePrice(IDataBase db, int shopID, QuerySyncPreSalePriceParam query)
        {
            throw new NotImplementedException();
        }

        public override DataTable GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, string ErpProductNo, string ErpProductName, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override bool SetRaldalinProductPrice(IDataBase db, DataRow dr)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 取产品基本价格(查询哪些产品不存在或哪些产品的价格需要同步)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            // Called before AddSelect so the filter's parameters are already registered on db when
            // the query runs.
            string strWhere = GetProductWhereByDcWhere(db, dicWhere);
            // Returns products that have a relation row for this shop and whose base price for the
            // main unit is missing or differs in price, market price or cost price. The where on
            // qp turns its LEFT JOIN into a required match. A PriceType lookup throws
            // KeyNotFoundException when the config holds a number not in the map.
            string cSql = string.Format(@"
                select p.I_id as ErpProductID,p.cInvCode as ErpProductNo,p.cInvName as ErpProductName,
                {0} as Price,{1} as MktPrice,{2} as CostPrice,
                0 as PriceUpdateTime,qp.EcShopProductID,qp.EcShopSkuID,qp.ShopId,
                u.cComUnitName as unit,u.cComunitCode as UnitID 
                from Inventory p 
                LEFT JOIN computationUnit u ON u.cGroupCode=p.cGroupCode and bMainUnit=1 
                LEFT JOIN {3}RaldalinProductRelations qp on qp.ErpProductID=p.I_id and qp.shopID={4}
                LEFT join {5}raldalinProductBasePrice qbp on p.I_id=qbp.erpProductId AND qbp.unit=u.cComUnitName and qbp.shopId={6}
                where  qp.ErpProductID=p.I_id and qp.shopID={7}
                AND (  {8}!=qbp.price or
                      {9}!=qbp.MktPrice  or
                      {10}!=qbp.CostPrice  
                      or qbp.id is null
                    )
                {11}
                ", PriceType[cfg.PriceType], PriceType[cfg.MktPriceType], PriceType[cfg.CostPriceType],
             "raldalin_sys_data..", cfg.shopID, "raldalin_sys_data..", cfg.shopID, cfg.shopID,
             PriceType[cfg.PriceType], PriceType[cfg.MktPriceType], PriceType[cfg.CostPriceType], strWhere);
            // The whole statement becomes subquery y so that paging and sorting can use its output
            // columns.
            db.AddSelect(string.Format("({0})y", cSql), "y.ErpProductID");

            // PriceUpdateTime is the constant 0 in the query, so rows are sorted on the key column
            // to keep page order stable.
            db.SortColumnNames = "y.ErpProductID asc";
            db.PageSize = pageSize;

            // Each row of the returned page is mapped to a RaldalinProductRelations by column
            // name.
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            string maxTime = ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID));
            string strWhere = GetProductWhereByDcWhere(db, dicWhere);
            // Starts from the stored base prices rather than live ERP prices. The where on qp
            // keeps only products related to this shop. Placeholder {2} reuses one database prefix
            // for both system tables.
            string cSql = string.Format(@"
                select  p.I_id as ErpProductID,p.cInvCode as ErpProductNo,p.cInvName as ErpProductName,
                qbp.Price,qbp.MktPrice,qbp.CostPrice,qbp.unit,qbp.unitId,qbp.remark
                from {2}raldalinProductBasePrice qbp
                left join Inventory p on p.I_id=qbp.erpProductId  and qbp.shopId={0}
                LEFT JOIN {2}RaldalinProductRelations qp on qp.ErpProductID=p.I_id and qp.shopID={0}
                where qp.ErpProductID=p.I_id and qp.shopID={0}
                {1}
                ", cfg.shopID, strWhere, "raldalin_sys_data..");
            // No sort order is set here, unlike GetUnSyncProductPrice.
            db.AddSelect(string.Format("({0})y", cSql), "y.ErpProductID");

            db.PageSize = pageSize;

            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Builds AND clauses for the optional filters and adds each matching value to db as a
        /// parameter. Both callers use the aliases p and qbp, which this SQL relies on.
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // With a null or empty dictionary the result is an empty string, so the query runs
            // without extra filters.
            string strWhere = "";
            if (dicWhere != null)
            {
                if (dicWhere.ContainsKey("ErpProductNo"))
                {
                    db.AddInParam("ErpProductNo", dicWhere["ErpProductNo"]);
                    // Substring match. For example, "A1" becomes like '%A1%', which matches
                    // "XA10". An empty value becomes '%%', which matches every non-null code.
                    strWhere += " AND p.cInvCode like '%'+@ErpProductNo+'%' ";
                }

                if (dicWhere.ContainsKey("ErpProductName"))
                {
                    db.AddInParam("ErpProductName", dicWhere["ErpProductName"]);
                    // Unlike State, this filter is applied even when the value is blank.
                    strWhere += " AND p.cInvName like '%'+@ErpProductName+'%'";
                }
                // Blank or whitespace State values are skipped, so the state column is not
                // filtered.
                if (dicWhere.ContainsKey("State") && !string.IsNullOrWhiteSpace(dicWhere["State"]))
                {
                    db.AddInParam("State", dicWhere["State"]);
                    // Refers to the base-price alias qbp, so it only filters rows that have a
                    // base-price match.
                    strWhere += " AND qbp.state = @State";
                }
            }
            return strWhere;
        }
    }
}

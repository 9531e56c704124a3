/*
 * Builds paged queries that find products whose ERP prices differ from what was last stored for a
 * shop. GetUnSyncProductPrice compares base-unit sale, market and cost prices against
 * raldalinProductBasePrice. GetUnSyncPreSalePrice compares fifteen trade prices against
 * RaldalinProductPrice. Price type codes from the shop config become column names through the
 * lazily cached PriceTypeFiledName map. Optional name, code and state filters are added as SQL
 * fragments whose parameters are bound on the same db object before the query runs.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.Base
{
    public class Price2 : IPrice2
    {
        private Dictionary<int, string> _PriceTypeFiledName;

        protected Dictionary<int, string> PriceTypeFiledName
        {
            get 
            {
                // The map is built from a new Price on first read and then reused for the life of
                // this object.
                if (_PriceTypeFiledName == null)
                    _PriceTypeFiledName = new Price().PriceTypeFiledName;
                return _PriceTypeFiledName; 
            }
        }

        /// <summary>
        /// Returns AND fragments that use aliases p and qbp, so only a query defining both can use
        /// them; a null dictionary gives an empty string. Code and name filters are added whenever
        /// their key exists, even with an empty value, which gives the pattern '%%'. State is added
        /// only when not blank.
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db,Dictionary<string, string> dicWhere)
        {
            string where = "";
            if (dicWhere != null)
            {
                if (dicWhere.ContainsKey("ErpProductNo"))
                {
                    db.AddInParam("ErpProductNo", dicWhere["ErpProductNo"]);
                    where = where + " AND p.usercode like '%'+@ErpProductNo+'%' ";
                }

                if (dicWhere.ContainsKey("ErpProductName"))
                {
                    db.AddInParam("ErpProductName", dicWhere["ErpProductName"]);
                    where = where + " AND p.fullname like '%'+@ErpProductName+'%'";
                }

                if (dicWhere.ContainsKey("State") && !string.IsNullOrWhiteSpace(dicWhere["State"]))
                {
                    db.AddInParam("State", dicWhere["State"]);
                    where += " AND qbp.state = @State";
                }
            }
            return where;
        }

        /// <summary>
        /// Lists shop-linked products whose base-unit prices differ from the last uploaded snapshot
        /// in raldalinProductBasePrice, or that have no snapshot yet, one page at a time.
        /// </summary>
        public override PageResult<List<RaldalinProductRelations>> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, QueryPageParam param)
        {
            RaldalinDal qdal = new RaldalinDal();
            long time = qdal.GetMaxSyncProductPriceTime(db,cfg.shopID);
            string where = GetProductWhereByDcWhere(db, param.dicWhere);
            // A price type code missing from the map makes the indexer throw. By default the cost
            // is read from T_Jxc_PtypeUnit (alias pu) and counts as changed when it differs from
            // the stored qbp.CostPrice.
            string str_costPriceFiledName = "pu."+PriceTypeFiledName[cfg.CostPriceType];
            string str_costPrice = str_costPriceFiledName + " as CostPrice,";
            string str_where = str_costPriceFiledName + "!=qbp.CostPrice";

            //成本是双单位  取零售价
            if (cfg.CostPriceType == 2)
            {
                // For cost type 2 the cost column comes from ptype (alias p) via
                // Product.PriceTypeTest. It is reported only on unit 1, is 0 otherwise, and counts
                // as changed only against a unit-1 snapshot.
                Product pd = new Product();
                pd.CurrentShopId = cfg.shopID;
                str_costPriceFiledName = "p."+pd.PriceTypeTest[cfg.CostPriceType];
                str_costPrice = "case pu.nUnit when 1 then "+str_costPriceFiledName+" else 0 end as CostPrice,";
                str_where = "("+str_costPriceFiledName+"!=qbp.CostPrice and qbp.unitId=1)";
            }
            // {0} and {6} are the sale column, {1} and {7} the market column, {2} the cost select
            // ending in a comma, {3} to {5} the shop id, {8} the cost test and {9} the filters. A
            // row is listed when it has no snapshot (qbp.id is null) or any of the three prices
            // differs. Only base-unit rows (nUnit 1) of undeleted leaf products (sonnum 0) linked
            // to this shop qualify, since qp.ErpProductID=p.rec in WHERE drops unlinked rows
            // despite the LEFT JOIN.
            string str = string.Format(@"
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
            ", PriceTypeFiledName[cfg.PriceType], PriceTypeFiledName[cfg.MktPriceType], str_costPrice, cfg.shopID, cfg.shopID, cfg.shopID, PriceTypeFiledName[cfg.PriceType], PriceTypeFiledName[cfg.MktPriceType],str_where, where);
            // Paging is keyed on ErpProductID, and the sort column PriceUpdateTime is the constant
            // 0 in every row.
            db.AddSelect(string.Format("({0})y", str),"y.ErpProductID");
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

        public override PageResult<DataTable> GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, QueryUnSyncPreSalePriceParam param)
        {
            int rowCount = 0;
            RaldalinDal qdal = new RaldalinDal();
            var PriceRe = qdal.GetPriceRelations(db, cfg.shopID);
            if (PriceRe == null || PriceRe.Count == 0)
            {
                // With no price relations for the shop the method returns null instead of an empty
                // page, so callers must test for null.
                return null;
            }
            string maxPreSalePriceUpdateTime = ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxPreSalePriceUpdateTime(db, cfg.shopID));

            string where = "";
            // The code and name filters match GetProductWhereByDcWhere but apply only when
            // non-empty, and there is no State filter.
            if (!string.IsNullOrEmpty(param.ErpProductNo))
            {
                db.AddInParam("ErpProductNo", param.ErpProductNo);
                where = where + " AND p.usercode like '%'+@ErpProductNo+'%' ";
            }

            if (!string.IsNullOrEmpty(param.ErpProductName))
            {
                db.AddInParam("ErpProductName", param.ErpProductName);
                where = where + " AND p.fullname like '%'+@ErpProductName+'%'";
            }

             // Lists base-unit rows of products linked to the shop when no RaldalinProductPrice
             // row exists for that unit or any of the fifteen trade prices differs from its stored
             // PrePrice. A stored PrePrice of -1 or less leaves that slot out: for example,
             // PrePrice3 = -1 with a changed TradePrice3 does not list the row alone, while
             // PrePrice3 = 5 against TradePrice3 = 6 does. The shop id fills all three
             // placeholders, and the filters are appended after the last condition.
             string str_where = string.Format(
                 @" select qpp.ID,p.Rec as ErpProductID,qpr.ErpProductNo,qpr.ErpProductName,qpr.ID as ProductRelationsID,qpr.EcshopSkuID,qpr.shopID,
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
                ", cfg.shopID, cfg.shopID, cfg.shopID)
                 + where;
            // The page is keyed on Id, the RaldalinProductPrice ID, and sorted by ErpProductID.
            db.AddSelect("(" + str_where + ") y", "y.Id");
            db.SortColumnNames = "y.ErpProductID asc";
            db.PageSize = param.pageSize;
            int pageCount;

            DataTable dc = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount);
            // The caller gets the raw DataTable columns named in the query, not mapped entities.
            return new PageResult<DataTable>
            {
                rowCount = rowCount,
                pageCount = pageCount,
                data = dc
            };
        }
    }
}

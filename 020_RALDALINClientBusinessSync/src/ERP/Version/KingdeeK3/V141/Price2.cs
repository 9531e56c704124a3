/*
 * Pages the shop's items whose current Kingdee K3 prices differ from the stored base prices,
 * returning the rows together with their counts in a PageResult. GetUnSyncProductPrice takes its
 * filters and paging from a QueryPageParam, builds the condition through GetProductWhereByDcWhere,
 * which adds parameters to the same db object, and then runs the paged query. Price columns are
 * looked up through PriceTypeTest.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V141
{
    public class Price2 : IPrice2
    {
        private Dictionary<int, string> _PriceTypeTest;


        /// <summary>
        /// Lazily built map from config price type numbers to item column names, taken from a new
        /// Product; an unknown type throws while the query is built.
        /// </summary>
        protected Dictionary<int, string> PriceTypeTest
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
        /// Returns items with a relation for cfg.shopID whose chosen price, market or cost price
        /// column differs from the stored base price, or that have no base price row yet. An item
        /// whose three prices equal the stored ones is left out; changing any one of them brings it
        /// back.
        /// </summary>
        public override PageResult<List<RaldalinProductRelations>> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, QueryPageParam param)
        {
            // Counts start at zero and are overwritten once the query has run; pageSize echoes the
            // request.
            PageResult<List<RaldalinProductRelations>> result = new PageResult<List<RaldalinProductRelations>>() { rowCount = 0, pageCount = 0, pageSize = param.pageSize };

            string queryTimespan = ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID));
            string sqlWhere = GetProductWhereByDcWhere(db, param.dicWhere);
            //成本价为系统值
            string where = $@"
                select  
                    p.FItemID as ErpProductID,
                    p.FNumber as ErpProductNo,
                    p.FName as ErpProductName,
                    p.FBarCode as barCode,
                    p.{PriceTypeTest[cfg.PriceType]} as Price,
                    p.{PriceTypeTest[cfg.MktPriceType]} as MktPrice,
                    p.{PriceTypeTest[cfg.CostPriceType]} as CostPrice,
                    convert(bigint, getdate()) PriceUpdateTime,
                    qp.EcShopProductID,
                    qp.EcShopSkuID,
                    qp.ShopId,
                    p.FUnitID as UnitID,
                    u.FName as unit
                from t_ICItem p 
                left join t_MeasureUnit u on p.FUnitID=u.FMeasureUnitID
                LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={cfg.shopID}
                LEFT join raldalin_sys_data..RaldalinProductBasePrice qbp on p.FItemID=qbp.erpProductId and qbp.shopId={cfg.shopID}
                where p.FDeleted=0 and qp.ErpProductID=p.FItemID 
                AND (p.{PriceTypeTest[cfg.PriceType]}!=qbp.Price or p.{PriceTypeTest[cfg.MktPriceType]}!=qbp.MktPrice or p.{PriceTypeTest[cfg.CostPriceType]}!=qbp.CostPrice or qbp.id is null  )
                {sqlWhere}";

            // The query is paged as derived table y keyed on y.ErpProductID, sorted on the item
            // key so the order stays the same between pages.
            db.AddSelect($"({where})y", "y.ErpProductID");
            db.SortColumnNames = "y.ErpProductID asc";
            db.PageSize = param.pageSize;
            // Runs the paged query for param.pageIndex; the counts it reports are copied into
            // result below.
            DataTable dt = db.GetResultToTable(param.pageIndex, out int rowCount, out int pageCount);
            result.data = dt.ToEntitiyList<RaldalinProductRelations>();
            result.rowCount = rowCount;
            result.pageCount = pageCount;
            return result;
        }


        /// <summary>
        /// 获取查询条件
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // Builds AND clauses from dicWhere with values passed as db parameters, matching
            // ErpProductNo and ErpProductName as substrings of the item number and name; unlike
            // Price it has no State filter, and an empty string comes back when dicWhere is null
            // or holds neither key.
            string sqlWhere = "";
            if (dicWhere != null)
            {
                if (dicWhere.ContainsKey("ErpProductNo"))
                {
                    db.AddInParam("ErpProductNo", dicWhere["ErpProductNo"]);
                    sqlWhere += " AND p.FNumber like '%'+@ErpProductNo+'%' ";
                }
                if (dicWhere.ContainsKey("ErpProductName"))
                {
                    db.AddInParam("ErpProductName", dicWhere["ErpProductName"]);
                    sqlWhere += " AND p.FName like '%'+@ErpProductName+'%'";
                }
            }
            return sqlWhere;
        }
    }
}

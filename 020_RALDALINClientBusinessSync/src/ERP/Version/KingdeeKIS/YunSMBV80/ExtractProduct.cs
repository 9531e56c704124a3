/*
 * Lists ERP items for product selection and lists item-unit rows, both through the paged select
 * helper on IDataBase. GetPtypeList builds a filter from dicWhere and keyword, hides items already
 * recorded as selected for the shop, and pages by item id. GetPageUnitSkuList tries a query that
 * joins items to vw_Unit and, if that throws for any reason, falls back to joining t_MeasureUnit
 * by unit group. Each query binds its parameters on the same db object before AddSelect and
 * GetResultToTable run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunSMBV80
{
    public class ExtractProduct : IExtractProduct
    {
        /// <summary>
        /// 获取
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            int rowCount, pageCount;
            // Items with an empty number are always excluded; optional conditions are appended to
            // this text.
            string where = " AND A.FNumber<>'' ";
            // pareId filters to one exact item number, bound as a parameter.
            if (query.dicWhere.Keys.Contains("pareId") && !string.IsNullOrEmpty(query.dicWhere["pareId"].ToString()))
            {
                where = where + " and A.FNumber=@PID";
                db.AddInParam("PID", query.dicWhere["pareId"].ToString());
            }
            // The value is converted to int, with -1 when it does not convert, and placed inside
            // the NOT EXISTS subquery, so only selections with that flag hide an item.
            var whereEx = string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));
            // The keyword matches any part of the item name, e.g. "ab" becomes "%ab%".
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                where = where + string.Format(" and (a.FName like @ErpProductName)", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }
            // Lists items that have no selection record for this shop; shopId and the filter
            // fragments are formatted straight into the text, while user values travel as
            // parameters.
            var sql = string.Format(@"
                        SELECT A.FItemID Prec,a.FItemID PtypeID,a.FName PFullName,0 Soncount ,
                        0 IsGroup,a.FNumber PUserCode
                        FROM dbo.t_ICItem A (nolock) 
                      where not exists(select b.erpproductid from {3}RaldalinExtractProductSelect b where a.FItemID = b.erpProductId and b.shopId = {0} {2}) {1} ", query.shopId, where, whereEx, "raldalin_sys_data..");
            db.PageSize = query.pageSize;
            // Paging runs over the query as a derived table, ordered by item id.
            db.AddSelect("(" + sql + ")y", "y.PtypeID");
            // Returns one page and reports the total row and page counts through the out
            // parameters.
            var tRes = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            var result = new PageResult<List<PtypeInfo>>()
            {
                data = tRes.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
            return result;
        }

        /// <summary>
        /// 获取商品规格单位列表
        /// </summary>
        /// <param name="query">查询条件</param>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // Any exception from the newer query, including its own "no columns" check, makes the
            // older query run instead.
            try
            {
                return GetPageUnitSkuListLatest(db, query);
            }
            catch
            {
                return GetPageUnitSkuListOld(db, query);
            }
        }
        private PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuListLatest(IDataBase db, QueryPageParam query)
        {
            var where = "A.FNumber<>'' ";
            // A blank value means no filter; otherwise one item number is compared with =.
            var skus = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skus))
            {
                where += " and (a.FNumber = @skus)";
                db.AddInParam("skus", skus);
            }
            db.PageSize = query.pageSize;
            var sql = $@"
                    select 
                    A.FItemID skuId,
                    A.FNumber skuCode,
                    A.FName skuName,
                    B.FName skuUnitName,
                    B.FCoefficient  skuUnitRate
                    from dbo.t_ICItem A with(nolock)
                    INNER JOIN dbo.vw_Unit B WITH(NOLOCK) ON A.FItemID=B.FSrcItemId 
                    WHERE {where}  
                ";
            // The join gives one row per item and unit, so paging orders by unit name and rate
            // after skuId to keep those rows in a fixed order across pages.
            db.AddSelect("(" + sql + ")y", "y.skuId,y.skuUnitName,y.skuUnitRate");
            var tRes = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            // A result with no columns is treated as an incompatible version and thrown so the
            // fallback runs.
            if (tRes.Columns.Count <= 0)
            {
                throw new Exception("查询异常,版本不兼容");
            }
            return new PageResult<List<ErpSkuUnitInfo>>()
            {
                data = tRes.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
        /// <summary>
        /// Joins by unit group, so each unit of the item's group gives one row; paging uses the
        /// same ordering as the newer query.
        /// </summary>
        private PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuListOld(IDataBase db, QueryPageParam query)
        {
            var where = "A.FNumber<>'' ";
            var skus = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skus))
            {
                where += " and (a.FNumber = @skus)";
                db.AddInParam("skus", skus);
            }
            db.PageSize = query.pageSize;
            var sql = $@"
                        select 
                        A.FItemID skuId,
                        A.FNumber skuCode,
                        A.FName skuName,
                        B.FName skuUnitName,
                        B.FCoefficient  skuUnitRate
                        from dbo.t_ICItem A with(nolock)
                        INNER JOIN dbo.t_MeasureUnit B WITH(NOLOCK) ON A.FUnitGroupID=B.FUnitGroupID  
                        WHERE {where}  
                    ";
            db.AddSelect("(" + sql + ")y", "y.skuId,y.skuUnitName,y.skuUnitRate");
            var tRes = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            return new PageResult<List<ErpSkuUnitInfo>>()
            {
                data = tRes.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
    }
}

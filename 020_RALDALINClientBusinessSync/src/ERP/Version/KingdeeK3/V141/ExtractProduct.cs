/*
 * Lists ERP products and their units for selection by querying the ERP item table directly and
 * paging the result through the IDataBase helper. GetPtypeList returns products not yet selected
 * for the shop, with optional code and name filters. GetPageUnitSkuList returns SKU rows with unit
 * name and rate. It tries the unit-view join first and, if that attempt throws for any reason,
 * repeats the query with the measure-unit-group join. Each query method sets PageSize, registers
 * its SQL as a subquery aliased y, and then reads one page together with record and page counts.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V141
{
    public class ExtractProduct : IExtractProduct
    {

        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            int recordCount;
            int pageCount;
            #region sql

            // Items with an empty code are always excluded; the optional filters below are
            // appended to this string.
            string condition = " AND A.FNumber<>'' ";

            // pareId filters by exact item code (FNumber), not by item id.
            if (query.dicWhere.Keys.Contains("pareId") && !string.IsNullOrEmpty(query.dicWhere["pareId"].ToString()))
            {
                condition += " and A.FNumber=@PID";
                db.AddInParam("PID", query.dicWhere["pareId"].ToString());
            }

            // A value that ToInt32IfNull cannot convert becomes -1, and the number is written
            // straight into the SQL text.
            string condition2 = $" and b.IsIncludeReverse ={query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1)}";

            // The keyword matches any part of the item name through the LIKE pattern %keyword%.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                condition += $" and (a.FName like @ErpProductName)";
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }

            //筛选已经选择的
            string sql = $@"
                        SELECT A.FItemID Prec,a.FItemID PtypeID,a.FName PFullName,0 Soncount ,
                        0 IsGroup,a.FNumber PUserCode
                        FROM dbo.t_ICItem A (nolock) 
                      where not exists(select b.erpproductid from raldalin_sys_data..RaldalinExtractProductSelect b where a.FItemID = b.erpProductId and b.shopId = {query.shopId} {condition2}) {condition} ";

            // Items already recorded in RaldalinExtractProductSelect for this shop with the same
            // IsIncludeReverse value are left out, so the list shrinks as products get selected.
            db.PageSize = query.pageSize;
            db.AddSelect(@"(" + sql + ")y", "y.PtypeID");

            var dt = db.GetResultToTable(query.pageIndex, out recordCount, out pageCount);
            return new PageResult<List<PtypeInfo>>
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = recordCount,
                pageSize = query.pageSize
            };

            #endregion
        }

        /// <summary>
        /// Any exception from the vw_Unit query makes it retry with the t_MeasureUnit join,
        /// including the compatibility error thrown for an empty column set. An exception from that
        /// second query goes to the caller.
        /// </summary>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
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
 
            #region sql
            string condition = "A.FNumber<>'' ";
            string skuNo = query.dicWhere["skus"].ToStringIfNull();
            if (!string.IsNullOrEmpty(skuNo))
            {
                condition += " and (a.FNumber = @skus)";

                db.AddInParam("skus", skuNo);
            }

            db.PageSize = query.pageSize;

            // One row per item and unit: vw_Unit rows are linked by FSrcItemId, and FCoefficient
            // is returned as skuUnitRate.
            string sql = @"
                    select 
                    A.FItemID skuId,
                    A.FNumber skuCode,
                    A.FName skuName,
                    B.FName skuUnitName,
                    B.FCoefficient  skuUnitRate
                    from dbo.t_ICItem A with(nolock)
                    INNER JOIN dbo.vw_Unit B WITH(NOLOCK) ON A.FItemID=B.FSrcItemId 
                    WHERE " + condition + @"  
                ";

            db.AddSelect("(" + sql + ")y", "y.skuId,y.skuUnitName,y.skuUnitRate");

            int recordCount;
            int pageCount;

            var dt = db.GetResultToTable(query.pageIndex, out recordCount, out pageCount);
            // A null table, or one without columns, is taken as this query not fitting the ERP
            // database and raised so that the caller falls back.
            if (dt == null || dt.Columns.Count <= 0)
            {
                throw new Exception("兼容性错误");
            }
            return new PageResult<List<ErpSkuUnitInfo>>
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = recordCount,
                pageSize = query.pageSize
            };
            #endregion
        }

        private PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuListOld(IDataBase db, QueryPageParam query)
        {
            #region sql
            string condition = "A.FNumber<>'' ";
            string skuNo = query.dicWhere["skus"].ToStringIfNull();
            if (!string.IsNullOrEmpty(skuNo))
            {
                condition += " and (a.FNumber = @skus)";

                db.AddInParam("skus", skuNo);
            }

            db.PageSize = query.pageSize;

            // Here units come through the item's unit group, so an item yields one row for every
            // unit in its FUnitGroupID group.
            string sql = @"
                        select 
                        A.FItemID skuId,
                        A.FNumber skuCode,
                        A.FName skuName,
                        B.FName skuUnitName,
                        B.FCoefficient  skuUnitRate
                        from dbo.t_ICItem A with(nolock)
                        INNER JOIN dbo.t_MeasureUnit B WITH(NOLOCK) ON A.FUnitGroupID=B.FUnitGroupID  
                        WHERE " + condition + @"  
                    ";

            db.AddSelect("(" + sql + ")y", "y.skuId,y.skuUnitName,y.skuUnitRate");

            int recordCount;
            int pageCount;

            var dt = db.GetResultToTable(query.pageIndex, out recordCount, out pageCount);
            return new PageResult<List<ErpSkuUnitInfo>>
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = recordCount,
                pageSize = query.pageSize
            };
            #endregion
        }
    }
}

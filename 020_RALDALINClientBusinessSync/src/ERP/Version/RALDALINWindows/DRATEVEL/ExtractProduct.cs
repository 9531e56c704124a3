/*
 * Reads product records from the invoicing.goods_s1054 table for this ERP variant, overriding the
 * two product queries of the base extractor. Each method builds a WHERE clause, adds any filter
 * value as a named parameter on db.MultiDb.DB, sets that object's PageSize, registers the wrapped
 * query with AddSelect and then calls GetResultToTable for the requested page, so parameter, page
 * size and select must all be set on the same db object before the fetch. The returned table is
 * mapped by column alias onto PtypeInfo or ErpSkuUnitInfo and wrapped with the page and row
 * counts.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.DRATEVEL
{
    /// <summary>
    /// Inherits everything not overridden here from the BRARIVEL ExtractProduct.
    /// </summary>
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.BRARIVEL.ExtractProduct
    {
        #region 商品档案导出
        /// <summary>
        /// 取商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // Products whose code is empty are left out, so the row count only counts coded
            // products.
            string strWhere = $" A.code<>'' ";
            string strkw =$" and b.IsIncludeReverse ={query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1)}";

            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The keyword is matched as a substring through a bound parameter: keyword "tea"
                // becomes "%tea%" and matches a name such as "green tea bags". A blank or
                // whitespace-only keyword adds no filter.
                strWhere += $" and (a.name like @ErpProductName)";
                db.MultiDb.DB.AddInParam("ErpProductName", $"%{query.keyword}%");
            }

            // id fills both Prec and PtypeID, and Soncount and IsGroup are the constant '0' for
            // every row, so products come back as a flat list with no grouping.
            string sql = $@"select id as Prec,id as PtypeID,name as PFullName,'0' Soncount,'0' IsGroup,code as PUserCode 
                      from  invoicing.goods_s1054 a
                      where {strWhere}";

            db.MultiDb.DB.PageSize = query.pageSize;
            // The query is wrapped as the derived table y, with y.PtypeID passed as the second
            // AddSelect argument.
            db.MultiDb.DB.AddSelect($"({sql})y", "y.PtypeID");
            DataTable dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            PageResult<List<PtypeInfo>> result = new PageResult<List<PtypeInfo>>
            {

                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
            return result;
        }
        #endregion


        /// <summary>
        /// 获取商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {

            // Same empty-code exclusion as the product list.
            string strWhere = $"c.code<>'' ";
            var strskus = ObjectExtensions.ToStringIfNull(query.dicWhere["skus"], "");
            // A missing or null "skus" value becomes "" and adds no filter.
            if (!string.IsNullOrEmpty(strskus))
            {
                // The value is compared as one exact code, so "A001" returns only the row whose
                // code is A001; the whole string is treated as a single code.
                strWhere += $" and (c.code = @skus)";
                db.MultiDb.DB.AddInParam("skus", strskus);
            }


            db.MultiDb.DB.PageSize = query.pageSize;
            // Each product is reported with a single unit: main_unit is the unit name and
            // skuUnitRate is always 1.
            string sql = $@"
                             select  
                            id as skuId,
                            name as skuName,
                            code as skuCode,
                            main_unit as  skuUnitName,
                            1 as skuUnitRate
                            from  invoicing.goods_s1054 c
                          WHERE {strWhere}  
                    ";

            db.MultiDb.DB.AddSelect($"({sql})y", "y.SKUID");
            DataTable dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            PageResult<List<ErpSkuUnitInfo>> result = new PageResult<List<ErpSkuUnitInfo>>
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
            return result;
        }
    }
}

/*
 * Serves product and SKU lookups for ZalneRen from its cp table, paging results through
 * db.MultiDb.DB. Each method builds a where clause, binds named parameters, wraps its select as
 * derived table y, and maps the returned page to model objects along with page and row counts.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.ZalneRen
{
    /// <summary>
    /// ZalneRen product listing, read straight from the cp table; every product is reported as a
    /// single, non-group item.
    /// </summary>
    public class ExtractProduct : Base.ExtractProduct
    {
        #region  获取组合后的产品列表

        /// <summary>
        /// 获取组合后的产品列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // Rows with an empty cpbh code are always excluded; the keyword filter is added on top
            // of this base condition.
            string where = " A.cpbh<>'' ";
            //关键词
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                where = where + string.Format(" and (a.cpmc like @ErpProductName)", query.keyword);
                // The keyword is matched as a substring through the @ErpProductName parameter, so
                // "tea" becomes "%tea%" and is never spliced into the SQL text.
                db.MultiDb.DB.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }

            // Prec and PtypeID both carry cpxxid, and Soncount and IsGroup are the constant '0'.
            string sql = string.Format(@"select a.cpxxid as Prec,a.cpxxid as PtypeID,a.cpmc as PFullName,'0' as Soncount,'0' as IsGroup,a.cpbh as PUserCode 
                      from  cp a 
                      where {1}", query.shopId, where);

            db.MultiDb.DB.PageSize = query.pageSize;
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.PtypeID");
            int rowCount;
            int pageCount;

            DataTable dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<PtypeInfo>>
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
        #endregion

        #region  组合包获取SKU列表
        /// <summary>
        /// 组合获取分页SKU列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        public override PageResult<List<Model.LANMENEX.ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            string where = "c.cpbh<>'' ";

            // The "skus" entry of dicWhere becomes an empty string when null and then adds no
            // filter; a non-empty value must equal cpbh exactly, so it selects one code rather
            // than a list.
            var skus = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skus))
            {
                where += " and (c.cpbh = @skus)";
                db.MultiDb.DB.AddInParam("skus", skus);
            }

            db.MultiDb.DB.PageSize = query.pageSize;
            // Each cp row yields one SKU in its own unit jldw with a fixed rate of 1.
            var sql = $@"                             
                            select  
                            cpxxid as skuId,
                            cpmc as skuName,
                            cpbh as skuCode,
                            jldw as  skuUnitName,
                            1 as skuUnitRate
                            from  cp c 
                          WHERE {where}  
                    ";

            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.SKUID");

            int rowCount;
            int pageCount;

            DataTable dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<Model.LANMENEX.ErpSkuUnitInfo>>
            {
                data = dt.ToEntitiyList<Model.LANMENEX.ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
        #endregion

    }
}

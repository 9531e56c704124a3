/*
 * Serves product and SKU lists from goods_002@sellplus through the paged query builder on
 * db.MultiDb.DB. Each method starts with a non-empty VGNO filter and may add one bound parameter.
 * It wraps its SQL as derived table y keyed on an id column and reads one page using the caller's
 * pageIndex and pageSize. The returned rows are mapped into PtypeInfo or ErpSkuUnitInfo entities,
 * along with the row and page counts.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HPHNS3
{
    public class ExtractProduct : Base.ExtractProduct
    {
        /// <summary>
        /// 获取商品信息
        /// </summary>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // Products with an empty VGNO are always excluded, whether or not a keyword is given.
            string strWhere = " A.VGNO<>'' ";
            if (!string.IsNullOrWhiteSpace(query.keyword) )
            {
                // The format string has no placeholder, so the keyword is never spliced into the
                // SQL. It is bound as @ErpProductName with wildcards on both sides, e.g. "abc"
                // becomes "%abc%".
                strWhere += string.Format(@" and (a.GName like @ErpProductName)",query.keyword);
                db.MultiDb.DB.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }
            
            //查询商品信息
            var sql = $@"select VGNO as Prec,VGNO as PtypeID,GName as PFullName,'0' Soncount,'0' IsGroup,GOODSNO as PUserCode 
                      from  goods_002@sellplus a
                      where { strWhere }";

            db.MultiDb.DB.PageSize = query.pageSize;
            // Pages on y.PtypeID, which is the VGNO value.
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.PtypeID");
            var dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            return new PageResult<List<PtypeInfo>>
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize,
            };
        }

        /// <summary>
        /// 获取商品规格
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            string strWhere = @"c.VGNO<>'' ";
            // ToStringIfNull("") turns a null entry into an empty string, which then skips the
            // filter.
            var skus = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skus))
            {
                // Exact match on GOODSNO for the single skus value, with no wildcard.
                strWhere += " and (c.GOODSNO = @skus)";
                // This parameter is added on db.MultiDb.DB, which is where the query runs.
                db.MultiDb.DB.AddInParam("skus",skus);
            }
            db.MultiDb.DB.PageSize = query.pageSize;
            var sql = $@"
                             select  
                            VGNO as skuId,
                            GName as skuName,
                            CUSTOMNO as skuCode,
                            UName as  skuUnitName,
                            1 as skuUnitRate
                            from  goods_002@sellplus c
                          WHERE {strWhere}  
                    ";
            // Pages on the SKU id column, which is the VGNO value.
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.SKUID");
            var dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            return new PageResult<List<ErpSkuUnitInfo>>
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize,
            };
        }

    }
}

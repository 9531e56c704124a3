/*
 * Serves paged product queries against the ERP's AA_Inventory table by overriding two base
 * methods. Each builds a SQL filter and any parameters on db.MultiDb.DB, then wraps its query as
 * derived table y for the pager. It calls GetResultToTable for the requested page and maps the
 * rows into a PageResult with page and row counts.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.JalveVan
{
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base.ExtractProduct
    {
        /// <summary>
        /// 获取分类产品接口
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // Rows whose code column is empty are excluded.
            string whereSql = " A.code<>'' ";
            // The keyword is matched anywhere in the name through a bound parameter with % on both
            // sides. The format string has no placeholder, so string.Format leaves whereSql
            // unchanged by the keyword.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                whereSql += string.Format(" and (a.name like @ErpProductName)", query.keyword);
                db.MultiDb.DB.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }
            // Each product is returned as a flat, ungrouped entry with no children. Prec is the id
            // as text, and the pager keys on PtypeID.
            string sql = string.Format(@"SELECT CAST (a.id AS varchar(50)) Prec,a.id PtypeID,a.name PFullName,0 Soncount ,
                                0 IsGroup,a.code PUserCode 
						   FROM AA_Inventory A (nolock) 
                      where {0}",
                      whereSql
                       );
            db.MultiDb.DB.PageSize = query.pageSize;
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.PtypeID");
            int recordCount, pageCount;
            DataTable dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out recordCount, out pageCount);
            return new PageResult<List<PtypeInfo>>
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = recordCount,
                pageSize = query.pageSize
            };
        }

        /// <summary>
        /// 获取sku信息接口
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            String skuWhereSql = "  a.code <>'' and a.name <>''  ";
            // A null or empty skus value leaves only the non-empty code and name filter; otherwise
            // the code must equal it exactly.
            var skus = query.dicWhere["skus"].ToStringIfNull("");//skuId
            if (!string.IsNullOrEmpty(skus))
            {
                skuWhereSql += " and (a.code = @skus)";
                // This parameter is added on db.MultiDb.DB, like the other queries in this class.
                db.MultiDb.DB.AddInParam("skus", skus);
            }
            db.MultiDb.DB.PageSize = query.pageSize;

            // The unit comes from a left join on the item's idunit, so items without a unit still
            // appear with null unit name and rate. The EC columns are empty strings.
            String skuSql = @"                             
                          SELECT 
                    CAST (a.id AS varchar(50)) skuId,
                    a.code skuCode, 
                    a.name  skuName,
                    b.name skuUnitName,
                    b.changeRate skuUnitRate,
                    '' ecSkuId ,
                    '' ecSkuCode ,
                    '' ecSkuName 
                    from AA_Inventory a LEFT JOIN AA_Unit b ON a.idunit = b.id 
                          WHERE " + skuWhereSql + "  \r\n                    ";

            db.MultiDb.DB.AddSelect("(" + skuSql + ")y", "y.SKUID");
            int recordCount, pageCount;
            DataTable dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out recordCount, out pageCount);
            return new PageResult<List<ErpSkuUnitInfo>>
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = recordCount,
                pageSize = query.pageSize
            };
        }
    }
}

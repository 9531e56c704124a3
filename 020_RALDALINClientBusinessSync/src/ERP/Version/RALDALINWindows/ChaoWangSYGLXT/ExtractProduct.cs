/*
 * Serves paged product lookups against the dm_ypjbxx table on the remote connection db.MultiDb.DB.
 * Each method builds a WHERE fragment and registers its parameter on that same connection. It then
 * wraps the query as derived table y, sorted by the code column, and asks the connection for one
 * page. The rows are mapped to entities and returned with the page count, row count and requested
 * page size. GetPtypeList lists products as flat entries, optionally filtered by name;
 * GetPageUnitSkuList gives one unit row per product, optionally narrowed to a single code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.ChaoWangSYGLXT
{
    public class ExtractProduct : Base.ExtractProduct
    {
        #region 商品

        /// <summary>
        /// 获取商品基本信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // The base condition excludes empty codes, and later clauses are appended with " and".
            string ProductWhere = " A.Code_Drug<>'' ";
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The format text has no placeholder, so the keyword reaches the query only
                // through the parameter, as a contains match; for example, "ab" becomes "%ab%".
                ProductWhere += string.Format(" and (a.Name like @ErpProductName)", query.keyword);

                db.MultiDb.DB.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }
            // Code_Drug fills all three id columns. Soncount and IsGroup are '0', so every product
            // is returned as a leaf entry.
            string sql =
                @"
                      select 
                        Code_Drug as Prec,
                        Code_Drug as PtypeID,
                        Code_Drug as PUserCode, 
                        Name as PFullName,
                        '0' Soncount,
                        '0' IsGroup
                      from  dm_ypjbxx a
                      where " + ProductWhere;

            // The page size must be set on the connection before GetResultToTable, which pages by
            // it.
            db.MultiDb.DB.PageSize = query.pageSize;
            //根据表名、查询条件获取数据
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.PtypeID");
            int recordCount, pageCount;
            var tableSource = db.MultiDb.DB.GetResultToTable(query.pageIndex, out recordCount, out pageCount);
            PageResult<List<PtypeInfo>> result = new PageResult<List<PtypeInfo>>()
            {
                data = tableSource.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = recordCount,
                pageSize = query.pageSize
            };

            return result;
        }
        /// <summary>
        /// 获取分页单位商品列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // The base condition excludes empty codes, and the optional SKU clause is appended
            // with " and".
            string sqlWhere = " c.Code_Drug<>'' ";
            // The dictionary indexer requires a "skus" key; an absent key throws instead of
            // meaning "no filter".
            string erpSkus = query.dicWhere["skus"].ToStringIfNull(""); ;
            if (!string.IsNullOrEmpty(erpSkus))
            {
                // This is an exact match, not a LIKE, so "123" matches only the product whose code
                // is exactly 123.
                sqlWhere += " and (c.Code_Drug = @skus)";
                db.MultiDb.DB.AddInParam("skus", erpSkus);
            }

            db.MultiDb.DB.PageSize = query.pageSize;
            // The unit column supplies the unit name and the rate is fixed at 1, so each product
            // yields one SKU row in its base unit.
            string sql = @"
                          select  
                            Code_Drug as skuId,
                            Code_Drug as skuCode,
                            Name as skuName,
                            unit as  skuUnitName,
                            1 as skuUnitRate
                            from  dm_ypjbxx c
                          WHERE " + sqlWhere + @"  
                    ";
            //根据表名、查询条件获取数据
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.skuId");
            int recordCount, pageCount;
            var tableSource = db.MultiDb.DB.GetResultToTable(query.pageIndex, out recordCount, out pageCount);
            PageResult<List<ErpSkuUnitInfo>> result = new PageResult<List<ErpSkuUnitInfo>>()
            {
                data = tableSource.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = recordCount,
                pageSize = query.pageSize
            };
            return result;
        }




        #endregion
    }
}

/*
 * Serves paged product and unit lookups from the goods_msjp table. Both methods build a filtered
 * query and wrap it as subquery y with a key column for the shared paged reader. Each then maps
 * the resulting page into a PageResult carrying the row count, page count and page size.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.NORTATEC
{
    /// <summary>
    /// 提取原始商品数据
    /// </summary>
    public class ExtractProduct : BRARIVEL.ExtractProduct
    {
       
        /// <summary>
        /// Lists products with a non-empty goodsId, using goodsId for Prec, PtypeID and PUserCode.
        /// Soncount and IsGroup are fixed at '0', so every row is a flat entry rather than a group.
        /// </summary>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            string selectWhere = " A.goodsId<>'' ";
            // The keyword is bound as a parameter and wrapped in %, so 'bolt' matches any goods
            // name containing bolt.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                selectWhere += string.Format(" and (a.goodsname like @ErpProductName)", query.keyword);
                db.MultiDb.DB.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }

            string sql = string.Format(@"select goodsId as Prec,goodsId as PtypeID,goodsname as PFullName,'0' Soncount,'0' IsGroup,goodsId as PUserCode 
                      from  goods_msjp a
                      where {0}",selectWhere);
            db.MultiDb.DB.PageSize = query.pageSize;
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.PtypeID");
            int rowCount;
            int pageCount;
            var dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            var result = new PageResult<List<PtypeInfo>>
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
            return result;
        }


        /// <summary>
        /// Returns one unit row per product, using goodsId as both the sku id and the sku code,
        /// with a fixed unit rate of 1.
        /// </summary>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            string selectWhere = "c.goodsId<>'' ";
            var skus = query.dicWhere["skus"].ToStringIfNull();
            // A non-empty skus value restricts the result to one exact goodsId. The whole value is
            // bound as a single parameter and is not split into a list.
            if (!string.IsNullOrEmpty(skus))
            {
                selectWhere += " and (c.goodsId = @skus)";
                db.MultiDb.DB.AddInParam("skus", skus);
            }
            db.MultiDb.DB.PageSize = query.pageSize;

            string sql = @"
                             select  
                             goodsId AS skuId,
                             goodsName AS skuName,
                             goodsId AS skuCode,
                             unitname AS  skuUnitName,
                            1 as skuUnitRate
                            from  goods_msjp c
                          WHERE " + selectWhere + @"  
                    ";
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.SKUID");
            int rowCount;
            int pageCount;
            DataTable dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            var result = new PageResult<List<ErpSkuUnitInfo>>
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

/*
 * Serves paged product lists from the ERP item view IdsInf.Mv_Mtl_Item_Mst, one list of product
 * types and one of SKU units. Both methods build a plain SELECT with an optional parameterised
 * filter and wrap it as the derived table y. They then set PageSize and let GetResultToTable
 * return the requested page together with the row and page counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;
using RALDALIN.Client.Model.QueryParam;
using System.Linq.Expressions;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.SXIDS
{
    /// <summary>
    /// 上行商品增量抽取
    /// </summary>
    public class ExtractProduct : Base.ExtractProduct
    {
        #region 实现商品基类方法

        /// <summary>
        /// 获取ERP对应的商品类型
        /// </summary>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            string whereSql = "";
            // A keyword turns into a contains-match, because it is wrapped in % on both sides. A
            // blank or whitespace-only keyword applies no filter.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                whereSql += string.Format(@" where (a.item_name like @ErpProductName)", query.keyword); 
                db.MultiDb.DB.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }
            // Every item is returned as a leaf with no children and no group flag. item_id fills
            // both Prec and PtypeID, and brandName is always empty.
            string sql = @"select 
                             a.item_id as Prec,a.item_id as PtypeID,a.item_num as PUserCode,a.item_name as PFullName,'' as brandName,
                                                '0' Soncount,'0' IsGroup
                            from IdsInf.Mv_Mtl_Item_Mst a "
                         + whereSql;
            db.MultiDb.DB.PageSize = query.pageSize;
            string strSql = "(" + sql + ")y";
            db.MultiDb.DB.AddSelect(strSql, "y.PtypeID");
            int rowCount; int pageCount;
            DataTable dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<PtypeInfo>>()
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }

        /// <summary>
        /// 获取ERP对于的商品编码规格
        /// </summary>
        /// <returns></returns>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // Items with an empty item_num are always excluded.
            string where = "where a.item_num<>'' ";
            string skus = query.dicWhere["skus"].ToStringIfNull("");
            // A non-empty skus value is compared for equality with item_num, so it matches exactly
            // one code. It is not treated as a list.
            if (!string.IsNullOrEmpty(skus))
            {
                where += " and (a.item_num = @skus)";
                db.MultiDb.DB.AddInParam("skus", skus);
            }
            db.MultiDb.DB.PageSize = query.pageSize;
            // Every SKU is reported with a unit rate of 1, and piece_uom is used as the unit name.
            string sql = @"
                        select a.item_id as skuId,a.item_num as skuCode,a.item_name as skuName,
                          a.piece_uom as skuUnitName,
                          '1' as skuUnitRate
                        from IdsInf.Mv_Mtl_Item_Mst a
                         " + where + @"  
                    ";
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.SKUID");
            int rowCount; int pageCount;
            DataTable dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<ErpSkuUnitInfo>>()
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
        #endregion 实现商品基类方法
    }
}

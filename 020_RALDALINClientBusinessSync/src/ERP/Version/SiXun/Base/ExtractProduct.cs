/*
 * Lists ERP items from t_bd_item_info for the product settings. GetPtypeList returns the items
 * that have no row in the product selection table for the given shop, and GetPageUnitSkuList
 * returns one base-unit row per item. Both methods register parameters on the passed IDataBase,
 * set its page size, wrap the query with AddSelect and fetch one page along with its row and page
 * counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.QueryParam;
using System.Data.SqlClient;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SiXun.Base
{
    public class ExtractProduct : IExtractProduct
    {
        #region 获取商品表与关系表差集(产品设置)
        /// <summary>
        /// 获取商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            int pageCount;
            int rowCount;
            // No stop-use filter applies here, so every item in the table is a candidate.
            string erpwhere = " ";
            // The dictionary must hold the IsIncludeReverse key, because indexing a missing key
            // throws. Its value, with -1 as the fallback given to ToInt32IfNull, is written into
            // the SQL as a number.
            string isIncludeReverseWhere = string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));

            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The keyword matches part of the item name or the exact item number; "abc" gives
                // the parameters "%abc%" and "abc".
                erpwhere += string.Format(" and (a.item_name like @ErpProductName or a.item_no = @code) ", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
                db.AddInParam("code", query.keyword ?? "");
            }
            #region
            // Here {0} is the database prefix, {1} the shop id, {2} the reverse filter and {3} the
            // keyword filter. An item already selected for the shop with the requested reverse
            // flag is left out.
            string objcmd = string.Format(@" 	select a.item_no as Prec,a.item_no as PtypeID,a.item_name as PFullName,
                            0 Soncount,0 IsGroup, a.item_no as PUserCode 
                            from t_bd_item_info a (NOLOCK)
                            where not exists(select b.erpproductid from {0}RaldalinExtractProductSelect b where a.item_no = b.erpProductId and b.shopId = {1} {2}) {3} ",
                                  "raldalin_sys_data..", query.shopId, isIncludeReverseWhere, erpwhere);
            db.PageSize = query.pageSize;

            // Pages are ordered by item number.
            db.AddSelect("(" + objcmd + ")y", "y.PtypeID");
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            return new PageResult<List<PtypeInfo>>()
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
            #endregion
        }
        #endregion
        #region 获取商品sku数据
        /// <summary>
        /// 获取商品sku列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            #region 准备新增SQL
            // The "1=1" lets the optional filter start with "and"; skus matches the item number
            // exactly.
            string sqlWhere = " 1=1  ";
            string skuCode = query.dicWhere["skus"].ToStringIfNull("");

            if (!string.IsNullOrEmpty(skuCode))
            {
                sqlWhere += " and (a.skuCode = @skus)";
                db.AddInParam("skus", skuCode);
            }

            db.PageSize = query.pageSize;

            // Every item gives exactly one row with its own unit and rate 1. The shop SKU fields
            // are always empty strings, because no mapping table is joined.
            var sqlcmd = @"
                          
                           SELECT A.* FROM (
                                SELECT 
                                a.item_no    skuId ,
                                a.item_no  skuCode ,
                                a.item_name  skuName,
                                a.unit_no  skuUnitName,
                                1       skuUnitRate,
                                ''      ecSkuId,
                                ''      ecSkuCode,
                                ''      ecSkuName
                                FROM    t_bd_item_info a (NOLOCK)   )
                          A
                          WHERE " + sqlWhere + @"  
                    ";
            #endregion
            db.AddSelect("(" + sqlcmd + ")y", "y.SKUID");

            int pageCount = 0;
            int rowCount = 0;
            var mlist = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<ErpSkuUnitInfo>();

            return new PageResult<List<ErpSkuUnitInfo>>()
            {
                data = mlist,
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
        #endregion
    }
}

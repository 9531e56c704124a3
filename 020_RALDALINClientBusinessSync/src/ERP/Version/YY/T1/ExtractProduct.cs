/*
 * Pages ERP product rows out of the PRODUCT table for extraction into a shop, using the IDataBase
 * helper. Each method adds its SQL parameters to db first, then wraps its query as a derived table
 * y with AddSelect, and only then calls GetResultToTable. The first method lists products not yet
 * recorded as selected for the shop. The second lists one row per product unit, with the shop SKU
 * mapped to it if there is one.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;
namespace RALDALIN.Client.Business.Sync.ERP.Version.YY.T1
{
    /// <summary>
    /// 商品操作类
    /// </summary>
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Interface.IExtractProduct
    {
        #region—————————————————————查询相关sql——————————————  
        #region 获取erp商品列表
        ///<param name="db">数据库</param>
        ///<param name="query">查询条件</param>
        /// <summary>
        /// 获取erp商品信息列表
        /// </summary>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            int total, totalPage;
            // The flag is formatted into the SQL text as an integer rather than bound as a
            // parameter, so it has to stay an int.
            int isIncludeReverse = query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1);
            // Only rows whose s_SonCount is 0 are listed, which is why Soncount and IsGroup come
            // back as constant 0.
            string whereSql = " a.s_SonCount=0 ";
            // With keyword "AB" the filter becomes u_Code = 'AB' or u_Name like '%AB%', so the
            // code must match exactly while the name may match anywhere.
            if (!string.IsNullOrEmpty(query.keyword))
            {
                db.AddInParam("ErpProductName", '%' + query.keyword + '%');
                db.AddInParam("ErpProductCode", query.keyword ?? "");
                whereSql += " and (a.u_Code = @ErpProductCode or a.u_Name like @ErpProductName)";
            }
            // @shopId is used in both queries, so it is always added, even when no keyword is
            // given.
            db.AddInParam("shopId", query.shopId);

            // The {1} prefix is a three-part SQL Server name, so the selection table is read from
            // the raldalin_sys_data database. A product is dropped once a row for it exists there
            // with the same shopId and the same IsIncludeReverse value.
            var sql = string.Format(@"SELECT
                            CAST (a.s_ID AS varchar(50)) Prec,a.s_ID PtypeID,a.u_Name PFullName,0 Soncount ,
                            0 IsGroup,a.u_Code PUserCode 
                            FROM PRODUCT a (nolock) 
                      where {0} 
                            and not exists(select b.erpproductid from {1}RaldalinExtractProductSelect b where a.s_ID = b.erpProductId 
                            and b.IsIncludeReverse={2} and b.shopId = {3}) ",
                    whereSql, "raldalin_sys_data..", isIncludeReverse, "@shopId");
            // PageSize has to be set before GetResultToTable, which pages by it.
            db.PageSize = query.pageSize;
            // PtypeID is passed to AddSelect as the paging key for the wrapped query y.
            db.AddSelect("(" + sql + ")y", "y.PtypeID");
            var dt = db.GetResultToTable(query.pageIndex, out total, out totalPage);
            return new PageResult<List<PtypeInfo>>
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = totalPage,
                rowCount = total,
                pageSize = query.pageSize
            };
        }
        #endregion

        #region 单位sku商品列表

        /// <summary>
        /// 单位sku商品列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            //erp商品data
            var whereSql = "  a.skuCode <>'' and a.skuName <>'' ";
            //指定sku获取
            var skus = query.dicWhere["skus"].ToStringIfNull("");
            // skus is compared with a single '=', so a value such as "A,B" matches only a code
            // that is literally "A,B".
            if (!string.IsNullOrEmpty(skus))
            {
                whereSql += " and a.skuCode = @skus";
                db.AddInParam("skus", skus);
            }


            // Every parameter the SQL below uses must be on db before GetResultToTable runs it.
            db.PageSize = query.pageSize;
            db.AddInParam("shopId", query.shopId);

            // The three UNION branches give the base unit with rate 1 and each assist unit with
            // its own rate. For example, a product with assist unit 1 at rate 12 yields two rows.
            // UNION also folds identical rows into one. NULL or empty codes and names are dropped
            // by the outer filter. Unmapped units get '' as their shop SKU fields. Each mapping
            // row for the same product repeats every one of its unit rows.
            string sql = string.Format(@"
                            SELECT 
                            a.*,
                            isnull(d.EcShopSkuID,'') ecSkuId ,
                            isnull(d.EcShopSkuNo,'') ecSkuCode ,
                            isnull(d.EcShopSkuName,'') ecSkuName 
                            FROM (
                            select  
                            CAST (a.s_ID AS varchar(50)) skuId ,
                            a.u_Code skuCode,
                            a.u_name  skuName,
                            b.u_Name  skuUnitName,
                            1 skuUnitRate
                            from 
                            product as a
                            left join dbo.CommonInfo  b on a.ProdDW=b.S_id
                            UNION 
                            SELECT
                            CAST (a.s_ID AS varchar(50)) skuId ,
                            a.u_Code skuCode,
                            a.u_name  skuName,
                            b.u_Name  skuUnitName,
                            A.AssitUnit1Rate skuUnitRate
                            from 
                            product as a
                            left join dbo.CommonInfo  b on a.AssitUnit1Id=b.S_id
                            WHERE A.AssitUnit1ID IS NOT NULL AND A.AssitUnit1Rate IS NOT NULL					
                            UNION 
                            SELECT
                            CAST (a.s_ID AS varchar(50)) skuId ,
                            a.u_Code skuCode,
                            a.u_name  skuName,
                            b.u_Name  skuUnitName,
                            A.AssitUnit2Rate skuUnitRate
                            from 
                            product as a
                            left join dbo.CommonInfo  b on a.AssitUnit2ID=b.S_id
                            WHERE A.AssitUnit2ID IS NOT NULL AND A.AssitUnit2Rate IS NOT NULL			
                            ) a
                            LEFT JOIN {0}RaldalinProductRelations d ON d.ErpProductID = a.skuId AND d.shopId = {1} 
                    where {2} ", "raldalin_sys_data..", "@shopId", whereSql);

            // Paging orders by skuId, then unit name, rate and shop SKU id, so the unit rows of a
            // product keep a fixed order across pages.
            db.AddSelect("(" + sql + ")y", "y.skuId,y.skuUnitName,y.skuUnitRate,y.ecSkuId");
            var dt = db.GetResultToTable(query.pageIndex, out int total, out int totalPage);

            // Each returned row is one unit of one product, so a product with both assist units
            // takes three rows of a page.
            return new PageResult<List<ErpSkuUnitInfo>>
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = totalPage,
                rowCount = total,
                pageSize = query.pageSize
            };
        }
        #endregion
        #endregion
    }
}

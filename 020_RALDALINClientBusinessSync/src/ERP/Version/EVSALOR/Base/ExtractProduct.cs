/*
 * Lists ERP products for a shop from t_bp_shop and leaves out stopped products. GetPtypeList
 * returns the products that have no row in the product selection table for the given shop.
 * GetPageUnitSkuList expands each product into one row per sale unit and joins any shop SKU
 * mapping. Both methods register their parameters on the passed IDataBase, set its page size, wrap
 * the query as a derived table with AddSelect and fetch one page, so the parameters and AddSelect
 * must be in place before GetResultToTable runs.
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

namespace RALDALIN.Client.Business.Sync.ERP.Version.EVSALOR.Base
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
            // Products whose stop_use is not 0 are never offered.
            string erpwhere = " AND A.stop_use = 0 ";
            // The dictionary must hold the IsIncludeReverse key, because indexing a missing key
            // throws. Its value is converted with -1 as the fallback given to ToInt32IfNull and
            // written into the SQL as a number.
            string isIncludeReverseWhere = string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));

            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The keyword matches either part of the full name or the exact product id; for
                // keyword "abc" the parameters become "%abc%" and "abc".
                erpwhere += string.Format(" and (a.name_full like @ErpProductName or  a.shopid = @productCode)", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
                db.AddInParam("productCode", query.keyword ?? "");
            }
            #region
            // The placeholders map as {0} shop id, {1} keyword filter, {2} reverse filter and {3}
            // database prefix. With shop 5 and IsIncludeReverse 1, the subquery reads b.shopId = 5
            // and b.IsIncludeReverse =1, so a product already selected for shop 5 with that flag
            // is left out.
            string objcmd = string.Format(@"SELECT A.shopid AS Prec, A.shopid AS PtypeID,a.name_full AS PFullName,0 Soncount,0 IsGroup,a.shopid AS PUserCode ,a.txm AS BarCode
                                    from  dbo.t_bp_shop  a WITH(NOLOCK)
                      where not exists(select b.erpproductid from {3}RaldalinExtractProductSelect b where a.shopid = b.erpProductId and b.shopId = {0} {2}) {1} "
                                   , query.shopId, erpwhere, isIncludeReverseWhere, "raldalin_sys_data..");
            db.PageSize = query.pageSize;


            // Pages are ordered by product id (Prec), and GetResultToTable fills the total row and
            // page counts through its out parameters.
            db.AddSelect("(" + objcmd + ")y", "y.Prec");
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
        #region 获取左联商品sku数据
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // Rows with an empty unit code are dropped, and the optional skus filter below is an
            // exact match on that code.
            string sqlWhere = "a.skuCode <> '' ";
            string skuCode = query.dicWhere["skus"].ToStringIfNull("");

            if (!string.IsNullOrEmpty(skuCode))
            {
                sqlWhere += " and (a.skuCode = @skus)";
                db.AddInParam("skus", skuCode);
            }

            db.PageSize = query.pageSize;
            #region
            // Each product gives a base-unit row with rate 1. It also gives a pack row with rate
            // num_pack when num_pack is not 1, and a box row with rate num_box when num_box is not
            // 1. For num_pack 6 and num_box 24 that makes three rows, with rates 1, 6 and 24.
            // UNION drops identical rows. The left join keeps units that have no mapping for this
            // shop and returns empty strings for their shop SKU fields.
            var sqlcmd = @"
                          
                            SELECT A.*,
                            ISNULL(R.EcShopSkuID,'') ecSkuId,
                            ISNULL(R.EcShopSkuNo,'') ecSkuCode,
                            ISNULL(R.EcShopSkuName,'') ecSkuName
                            FROM (
                                        select  
                                               a.shopid skuId,
                                               a.shopid skuCode,
                                               a.name_full skuName,
                                               a.unit_sale skuUnitName,
                                               1 skuUnitRate,
						                       a.txm barcode
                                               from t_bp_shop a (nolock) where  a.stop_use = 0
						                       UNION 
						                       SELECT  
                                               a.shopid skuId,
                                               a.shopid skuCode,
                                               a.name_full skuName,
                                               '中装' skuUnitName,
                                               a.num_pack skuUnitRate,
						                       a.txm barcode
                                               FROM t_bp_shop a (NOLOCK)
						                       WHERE a.num_pack <> 1  and a.stop_use = 0
						                       UNION                            
                                               SELECT  
                                               a.shopid skuId,
                                               a.shopid skuCode,
                                               a.name_full skuName,
                                               '箱' skuUnitName,
                                               a.num_box skuUnitRate,
						                       a.txm barcode
                                               from t_bp_shop a (nolock)
						                       WHERE a.num_box <> 1 and a.stop_use = 0
                            ) A
                            LEFT JOIN raldalin_sys_data..RaldalinProductRelations R WITH (NOLOCK) ON  a.skuId=R.ErpProductID AND R.ShopId='" + query.shopId.ToString() + @"'
                          WHERE " + sqlWhere + @"  
                    ";
            #endregion
            // Several rows can share the same SKUID, so paging sorts on unit name, rate and shop
            // SKU id as well.
            db.AddSelect("(" + sqlcmd + ")y", "y.SKUID,y.skuUnitName,y.skuUnitRate,y.ecSkuId");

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

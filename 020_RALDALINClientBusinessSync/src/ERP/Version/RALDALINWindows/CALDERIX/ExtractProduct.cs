/*
 * Pages ERP item data out of API_GD_ITEMS for two lookups: a product list filtered by an optional
 * name-or-code keyword, and a SKU list that expands each item into one row per packaging unit.
 * Both methods work on the shared db.MultiDb.DB object in the same order. They bind parameters,
 * set PageSize, register the inner SQL and its key columns with AddSelect, then call
 * GetResultToTable for one page. The resulting DataTable is mapped into a PageResult. Parameters
 * and PageSize have to be in place before GetResultToTable runs the page query.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.CALDERIX
{
    public class ExtractProduct : Base.ExtractProduct
    {
        /// <summary>
        /// 货品分页查询
        /// </summary>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // GetResultToTable fills these through out parameters, and they become the result's
            // rowCount and pageCount.
            int totalCount = 0;
            int pageCount = 0;
            //查询条件
            string strWhere = " 1=1 ";


            string strWhere_2 = string.Format(" and B.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));

            // A keyword matches items whose name contains it (wrapped as %keyword% for LIKE) or
            // whose item number equals it exactly. For "A12", both a name like "Bolt A12" and item
            // number "A12" are returned. Without a keyword the filter stays 1=1 and every item is
            // paged.
            if (!String.IsNullOrWhiteSpace(query.keyword))
            {
                strWhere += string.Format(" and (a.ITEM_NAME like :ErpProductName or  A.ITEM_NUM = :productCode)", query.keyword);
                db.MultiDb.DB.AddInParam("ErpProductName", "%" + query.keyword + "%");
                db.MultiDb.DB.AddInParam("productCode", query.keyword ?? "");

            }

            //实例化SQL
            string sql = string.Format(@"SELECT A.ITEM_ID AS PREC, A.ITEM_ID AS PTYPEID,A.ITEM_NAME AS PFULLNAME,0 SONCOUNT,0 ISGROUP,A.ITEM_NUM  PUSERCODE ,A.SINGLE_BAR_CODE  BARCODE
			                FROM  API_GD_ITEMS A 
                            WHERE  {0} ", strWhere);


            // PageSize is set on the shared DB object before the query is registered and run.
            db.MultiDb.DB.PageSize = query.pageSize;


            //关联主键
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.Prec");

            //获取对应结果集

            var dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out totalCount, out pageCount);

            // ITEM_ID fills both PREC, which is the paging key given to AddSelect, and PTYPEID.
            // SONCOUNT and ISGROUP are constant 0, so no mapped PtypeInfo row is marked as a
            // group.
            return new PageResult<List<PtypeInfo>>()
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = totalCount,
                pageSize = query.pageSize
            };
        }

        /// <summary>
        /// 获取商品信息
        /// </summary>
        /// <returns></returns>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            //查询条件
            string strWhere = "  1=1 ";



            // The skus value is compared to SKUCODE as one value for equality. It returns every
            // unit row of that item number.
            string skus = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skus))
            {
                strWhere += " and (a.SKUCODE = :skus)";
                db.MultiDb.DB.AddInParam("skus", skus);
            }

            // The inner query yields one row per unit level. The single unit has rate 1. The inner
            // pack uses INNER_CONTENTS as its rate, but only when INNER_UOM is set, and the outer
            // pack likewise uses OUTER_CONTENTS when OUTER_UOM is set. Pack rows fall back to the
            // single barcode through NVL when their own barcode is null. An item with single unit
            // "pcs", inner "box" of 12 and no outer unit gives two rows, with rates 1 and 12.
            // UNION also drops rows that come out identical across levels.
            db.MultiDb.DB.PageSize = query.pageSize;
            //实例化SQL
            string sql = string.Format(@"        
                            SELECT A.* FROM (
                                SELECT  
                                A.ITEM_ID SKUID,
                                A.ITEM_NUM SKUCODE,
                                A.ITEM_NAME SKUNAME,
                                A.SINGLE_UOM SKUUNITNAME,
                                1 SKUUNITRATE,
                                A.SINGLE_BAR_CODE BARCODE
                                FROM api_gd_items A
                                UNION 
                                SELECT  
                                A.ITEM_ID SKUID,
                                A.ITEM_NUM SKUCODE,
                                A.ITEM_NAME SKUNAME,
                                A.INNER_UOM SKUUNITNAME,
                                A.INNER_CONTENTS SKUUNITRATE,
                                NVL(A.INNER_BAR_CODE,  A.SINGLE_BAR_CODE) BARCODE
                                FROM api_gd_items A  WHERE A.INNER_UOM  IS NOT NULL
                                UNION
                                SELECT  
                                A.ITEM_ID SKUID,
                                A.ITEM_NUM SKUCODE,
                                A.ITEM_NAME SKUNAME,
                                A.OUTER_UOM SKUUNITNAME,
                                A.OUTER_CONTENTS SKUUNITRATE,
                                NVL(A.OUTER_BAR_CODE,  A.SINGLE_BAR_CODE) BARCODE
                                FROM api_gd_items A  WHERE A.OUTER_UOM  IS NOT NULL
                            ) A
                          WHERE {0}  
                    ", strWhere);

            //关联主键
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.SKUID,y.SKUUNITNAME,y.SKUUNITRATE,y.BARCODE");

            // The key list given to AddSelect is SKUID plus unit name, rate and barcode, because
            // one SKUID can appear on up to three rows.
            int totalCount, pageCount;


            //获取对应结果集

            var dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out totalCount, out pageCount);

            // rowCount counts unit rows rather than items, so an item with inner and outer packs
            // adds 3.
            return new PageResult<List<ErpSkuUnitInfo>>()
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = totalCount,
                pageSize = query.pageSize
            };
        }
    }
}

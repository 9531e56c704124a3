/*
 * Builds Oracle-style paged queries over the ERP's WAREINFO table, one for picking products and
 * one for listing SKUs by unit. Both methods bind ':' parameters and set a page size on the shared
 * IDataBase object. They then register the SQL as a derived table with AddSelect and call
 * GetResultToTable, which returns the rows and fills the total row and page counts through out
 * parameters. ToEntitiyList maps the DataTable to entities. The db object carries this state
 * between calls, so parameters and paging have to be set before the query runs.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JALLAREX.Base
{
    /// <summary>
    /// SMT 表结构文档
    /// </summary>
    public class ExtractProduct : IExtractProduct
    {
        /// <summary>
        /// Lists ERP products the shop has not yet selected, paged by Prec (the product ID). A
        /// product is left out when RaldalinExtractProductSelect already holds it for this shop with
        /// the same IsIncludeReverse value.
        /// </summary>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            int num;
            int num2;
            var whereStr = "";
            // The flag is read from dicWhere, with -1 handed to ToInt32IfNull, and written
            // straight into the exclusion subquery. So only selections stored with exactly this
            // IsIncludeReverse value hide a product.
            var isIncludeReverse = query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1);//1、勾选 2、不勾选 0、全部
            var otherWhere = String.Format(" and B.IsIncludeReverse ={0}", isIncludeReverse);

            // A keyword that is empty or only whitespace adds no filter, so every unselected
            // product is listed.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The keyword matches either part of the name or the whole code; both placeholders
                // are bound on the lines below.
                whereStr += String.Format(" and (A.NAME like :ErpProductName or  A.CODE = :productCode)", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
                db.AddInParam("productCode", query.keyword ?? "");
            }

            //////////防止重复输出
            var sqlFormat = string.Format(@"SELECT 
                                A.ID AS PREC, 
                                A.ID AS PTYPEID,
                                A.NAME AS PFULLNAME,
                                0 AS SONCOUNT,
                                0 AS ISGROUP,
                                A.CODE AS PUSERCODE,
                                A.IBARCODE AS BARCODE
			                FROM WAREINFO A		
                            WHERE NOT EXISTS(
                                SELECT B.ErpProductId FROM RaldalinExtractProductSelect B 
                                WHERE A.ID = B.ErpProductId AND B.ShopId={0} {1}
                            ) {2} ", query.shopId, otherWhere, whereStr);

              
            // The page size and the derived-table select are stored on db and used by the next
            // GetResultToTable call. The wrapper alias y lets the ordering key refer to the inner
            // PREC column.
            db.PageSize = query.pageSize;
            db.AddSelect("(" + sqlFormat + ")y", "y.Prec");

            ////正式读取

            var table = db.GetResultToTable(query.pageIndex, out  num, out  num2);

            // num holds the total matching rows and num2 the page count, as filled in by
            // GetResultToTable.
            return new PageResult<List<PtypeInfo>>
            {
                data = table.ToEntitiyList<PtypeInfo>(),
                pageCount = num2,
                rowCount = num,
                pageSize = query.pageSize
            };
        }

        /// <summary>
        /// 获取商品sku信息
        /// </summary>
        /// <param name="db">DB</param>
        /// <param name="query">参数：skus过滤skucode : { "ID" : "SKU唯一标识","CODE" : "SKU商家编码","NAME" : "SKU名称"}</param>
        /// <returns></returns>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
  
            //商品列表    
            var whereStr = "  1=1 ";
            // An empty or null skus value leaves the filter at 1=1, so every unit row of every
            // product is paged.
            var skus = query.dicWhere["skus"].ToStringIfNull("");

            if (!string.IsNullOrEmpty(skus))
            {
                // skuCode is the product CODE, so one code returns every unit row of that product.
                whereStr += " and (a.skuCode = :skus)";
                db.AddInParam("skus", skus);
            }
            db.PageSize = query.pageSize;
          
            // Each product gives a base-unit row with rate 1 and its IBARCODE. It also gives one
            // row for SNDUNIT and one for FSTUNIT when these are set, each with its pack rate and
            // its own barcode, or the base barcode when that is null. Example: a product with
            // SNDUNIT set, SNDPACKGENE 12 and FSTUNIT null gives two rows, with rates 1 and 12.
            // UNION drops rows that come out identical.
            var sqlFormat = @"        
                            SELECT A.* FROM (
                                SELECT  
                                    A.ID skuId,
                                    A.CODE skuCode,
                                    A.NAME skuName,
                                    A.SMALLUNIT skuUnitName,
                                    1 skuUnitRate,
                                    A.IBARCODE barCode
                                FROM WAREINFO A
                                UNION 
                                SELECT  
                                    A.ID skuId,
                                    A.CODE skuCode,
                                    A.NAME skuName,
                                    A.SNDUNIT skuUnitName,
                                    A.SNDPACKGENE skuUnitRate,
                                    NVL(A.SNDIBARCODE,  A.IBARCODE) barCode
                                FROM WAREINFO A  WHERE A.SNDUNIT IS NOT NULL
                                UNION
                                SELECT  
                                    A.ID skuId,
                                    A.CODE skuCode,
                                    A.NAME skuName,
                                    A.FSTUNIT skuUnitName,
                                    A.FSTPACKGENE skuUnitRate,
                                    NVL(A.FSTIBARCODE,  A.IBARCODE) barCode
                                FROM WAREINFO A  WHERE A.FSTUNIT  IS NOT NULL
                            ) A
                          WHERE " + whereStr + @"  
                    ";

            int listCount, pageCount;
            // Paging is by skuId, then unit name, rate and barcode, so the unit rows of a product
            // keep a fixed order across pages.
            db.AddSelect("(" + sqlFormat + ")y", "y.SKUID,y.SKUUNITNAME,y.SKUUNITRATE,y.BARCODE");
            var table = db.GetResultToTable(query.pageIndex, out listCount, out pageCount);

            return new PageResult<List<ErpSkuUnitInfo>>
            {
                data = table.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = listCount,
                pageSize = query.pageSize
            };

        }
    }
}

/*
 * Pages goods out of the ERP's T_goods table as product rows and as SKU unit rows. Both methods
 * build a SQL subquery, bind the optional filter values as parameters, and pass it to the database
 * helper's AddSelect with a sort key. GetResultToTable then returns one page along with the total
 * row and page counts. The rows are mapped onto model types with ToEntitiyList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JJSMB.Base
{
    /// <summary>
    /// 抽取商品
    /// </summary>
    public class ExtractProduct : IExtractProduct
    {
        /// <summary>
        ///  抽取商品列表
        /// </summary>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            string extWhere = " ";
            int isIncludeReverse = query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1);
            // The flag is compared with IsIncludeReverse in the exclusion subquery, so a good is
            // hidden only by a selection stored with the same flag.
            var where2 = string.Format(" and b.IsIncludeReverse ={0}", isIncludeReverse);

            //关键字搜索
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The keyword matches anywhere inside C_desc or equals C_code exactly; for keyword
                // "A1" the name pattern becomes %A1%.
                extWhere += string.Format(" and (a.C_desc like @ErpProductName or a.C_code = @erpNo )", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
                db.AddInParam("erpNo", query.keyword ?? "");
            }

            // Goods already recorded in RaldalinExtractProductSelect for this shop are left out.
            // C_code fills the ID, Prec and user-code columns, and Soncount and IsGroup are fixed
            // at 0.
            var sql = string.Format(@"  select a.C_code as Prec,a.C_code as PtypeID,a.C_desc as PFullName,
                            0 Soncount,0 IsGroup, a.C_code as PUserCode 
                            from T_goods a (NOLOCK)
                            where not exists(select b.erpproductid from {0}RaldalinExtractProductSelect b where a.C_code = b.erpProductId and b.shopId = {1} {2}) {3} ", "raldalin_sys_data..", query.shopId.ToString(), where2, extWhere);



            db.PageSize = query.pageSize;
            // Rows are ordered by PtypeID for paging.
            db.AddSelect("(" + sql + ")y", "y.PtypeID");

            int recordCount, pageCount;
            var dt = db.GetResultToTable(query.pageIndex, out recordCount, out pageCount);



            return new PageResult<List<PtypeInfo>>()
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = recordCount,
                pageSize = query.pageSize
            };
        }

        public override PageResult<List<Model.LANMENEX.ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // The 1=1 seed lets the optional filter be appended with a leading and.
            string wherestr = " 1=1  ";
            string skus = (query.dicWhere["skus"]).ToStringIfNull("");


            // An empty skus value lists every good; otherwise skuCode must equal it exactly.
            if (!string.IsNullOrEmpty(skus))
            {
                wherestr += " and (a.skuCode = @skus)";
                db.AddInParam("skus", skus);
            }

            db.PageSize = query.pageSize;

            // Each good yields a base-unit row with rate 1 and a '箱' row whose rate is f_pag.
            // UNION drops exact duplicates, so a good whose own unit is '箱' with f_pag 1 gives a
            // single row. The ec columns come back empty.
            string sql = @"
                          
                           SELECT A.* FROM (
                                    SELECT 
                                    a.C_code    skuId ,
                                    a.C_code  skuCode ,
                                    a.C_desc  skuName,
                                    a.c_unit  skuUnitName,
                                    1       skuUnitRate,
                                    ''      ecSkuId,
                                    ''      ecSkuCode,
                                    ''      ecSkuName,
                                    a.c_barcode AS barCode
                                    FROM  dbo.T_goods a (NOLOCK)   
                                    UNION 
                                    SELECT 
                                    a.C_code    skuId ,
                                    a.C_code  skuCode ,
                                    a.C_desc  skuName,
                                    '箱'  skuUnitName,
                                    a.f_pag      skuUnitRate,
                                    ''      ecSkuId,
                                    ''      ecSkuCode,
                                    ''      ecSkuName,
                                    a.c_barcode AS barCode
                                    FROM  dbo.T_goods a (NOLOCK) 
                            )
                          A
                          WHERE " + wherestr + @"  
                    ";

            // The sort key is SKUID, then unit name and rate, so both unit rows of a good keep a
            // fixed order across pages.
            db.AddSelect("(" + sql + ")y", "y.SKUID,y.skuUnitName,y.skuUnitRate");

            int recordCount, pageCount;
            var dt = db.GetResultToTable(query.pageIndex, out recordCount, out pageCount);



            return new PageResult<List<Model.LANMENEX.ErpSkuUnitInfo>>()
            {
                data = dt.ToEntitiyList<Model.LANMENEX.ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = recordCount,
                pageSize = query.pageSize
            };

        }
    }
}

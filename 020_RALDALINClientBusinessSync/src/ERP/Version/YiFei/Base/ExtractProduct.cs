/*
 * Serves two paged ERP lookups, both built as SQL text and run through db.PageSize, db.AddSelect
 * and db.GetResultToTable, with user text passed as parameters. GetPtypeList returns leaf
 * categories when no pareId is given. Given a pareId, it returns the products of that category
 * that are not yet listed in RaldalinExtractProductSelect. GetPageUnitSkuList lists each product
 * once per packing unit, with the unit's conversion rate, and can be narrowed to one code.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YiFei.Base
{
    public class ExtractProduct : IExtractProduct
    {
        /// <summary>
        /// The pareId branch decides which query runs. With no usable pareId, the method returns
        /// categories and never reaches the product query below.
        /// </summary>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            int total, pageCount;
            // This non-empty code filter is kept only on the product path; the category path
            // clears it.
            string keyword = " AND A.gdscode<>'' ";
            if (query.dicWhere.Keys.Contains("pareId") && !string.IsNullOrEmpty(query.dicWhere["pareId"].ToString()))
            {
                keyword += " and gdsclass=@PID";
                db.AddInParam("PID", query.dicWhere["pareId"].ToString());
            }
            else
            {
                keyword = "";
                if (!string.IsNullOrWhiteSpace(query.keyword))
                {
                    keyword = string.Format(" and (a.classname like @ErpProductName)", query.keyword);
                    db.AddInParam("ErpProductName", "%" + query.keyword + "%");
                }
                // Only categories with havechild=0 are listed, each marked as a group with
                // Soncount 1 and IsGroup 1.
                var sql1 = @"    SELECT a.classcode Prec,a.classcode PtypeID,a.classname PFullName,1 Soncount ,
						  1 IsGroup,a.classcode PUserCode
						   FROM [inf_goodsclass] A (nolock) where a.havechild=0 "+ keyword;
                db.PageSize = query.pageSize;
                // Paging is ordered by PtypeID.
                db.AddSelect("(" + sql1 + ")y", "y.PtypeID");
                DataTable pageTable1 = db.GetResultToTable(query.pageIndex, out total, out pageCount);
                return new PageResult<List<PtypeInfo>>()
                {
                    data = pageTable1.ToEntitiyList<PtypeInfo>(),
                    pageCount = pageCount,
                    rowCount = total,
                    pageSize = query.pageSize,
                };
            }
            // A missing or non-numeric IsIncludeReverse becomes -1, giving the filter text " and
            // b.IsIncludeReverse =-1".
            string strIsIncludeReverse = string.Format(" and b.IsIncludeReverse ={0}",
                query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));

            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The keyword matches the product name anywhere in the text, through the %keyword%
                // parameter.
                keyword += string.Format(" and (a.gdsname like @ErpProductName)", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }
            // Products already present in RaldalinExtractProductSelect for this shop and reverse
            // flag are left out. {3} is the prefix of the database that holds that table.
            var sqlProduct = string.Format(@"SELECT a.gdscode Prec,a.gdsclass PtypeID,a.gdsname PFullName,0 Soncount ,
						  0 IsGroup,a.gdscode PUserCode
						   FROM inf_gdscode A (nolock) 
                      where not exists(select b.erpproductid from {3}RaldalinExtractProductSelect b where a.gdscode = b.erpProductId and b.shopId = {0} {2}) {1} ",
                query.shopId, keyword, strIsIncludeReverse, "raldalin_sys_data..");
            db.PageSize = query.pageSize;
            // Paging is ordered by PtypeID, then Prec, so products within a category keep a stable
            // order.
            db.AddSelect("(" + sqlProduct + ")y", "y.PtypeID,y.Prec");

            DataTable pageTable = db.GetResultToTable(query.pageIndex, out total, out pageCount);

            return new PageResult<List<PtypeInfo>>()
            {
                data = pageTable.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = total,
                pageSize = query.pageSize,
            };
        }

        /// <summary>
        /// Returns one row per product for the base unit with rate 1, plus a row for each extra
        /// unit whose rate is not 1.
        /// </summary>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            string keyword = "A.SKUID<>'' ";

            // Despite the plural name, this holds one code, matched by equality against skuCode.
            string skus = query.dicWhere["skus"].ToStringIfNull("");

            if (!string.IsNullOrEmpty(skus))
            {
                keyword += " and (a.skuCode = @skus)";
                db.AddInParam("skus", skus);
            }

            db.PageSize = query.pageSize;

            // Example: a product with boxstd 12 and packstd 1 gives two rows, its baseUnit at rate
            // 1 and the '中盒' label at rate 12. The '箱' row is left out because packstd equals 1.
            string sql = @"
                    select * from (
                    select 
                    gdscode skuId,
                    gdscode skuCode,
                    gdsname skuName,
                    baseUnit skuUnitName,
                    1  skuUnitRate
                    from inf_gdscode with(nolock)
                    UNION  all

                    select 
                    gdscode skuId,
                    gdscode skuCode,
                    gdsname skuName,
                    '中盒' skuUnitName,
                    boxstd  skuUnitRate
                    from inf_gdscode with(nolock)
                    where boxstd<>1
                    UNION  all
                    select 
                    gdscode skuId,
                    gdscode skuCode,
                    gdsname skuName,
                    '箱' skuUnitName,
                    packstd  skuUnitRate
                    from inf_gdscode with(nolock)
                    where packstd<>1
                    ) A 
                    WHERE " + keyword + @"  
                    ";

            // Paging is ordered by SKUID, then unit name and rate, so the unit rows of a product
            // keep a fixed order across pages.
            db.AddSelect("(" + sql + ")y", "y.SKUID,y.skuUnitName,y.skuUnitRate");
            DataTable pageTable = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);

            return new PageResult<List<ErpSkuUnitInfo>>
            {
                data = pageTable.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize,
            };
        }

    }
}

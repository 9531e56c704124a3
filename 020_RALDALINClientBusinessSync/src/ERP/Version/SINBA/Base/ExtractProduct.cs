/*
 * Reads products and their units from the ERP tables through an IDataBase, returning one page at a
 * time. Each method first adds its named parameters to db and sets db.PageSize. It then registers
 * the wrapped query with AddSelect and a key column. Last, it calls GetResultToTable and copies
 * the row and page counts it reports into the PageResult.
 */
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SINBA.Base
{
    public class ExtractProduct : IExtractProduct
    {
        /// <summary>
        /// Lists products with a non-empty code that are not yet recorded for this shop in
        /// RaldalinExtractProductSelect under the requested IsIncludeReverse value. Prec and
        /// PtypeID both carry SelfID, and every row is reported with Soncount and IsGroup set to 0.
        /// </summary>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            var whereSql = " and a.CodeName<>'' ";
            // A null IsIncludeReverse becomes -1 before it is placed in the exclusion subquery.
            var whereSql2 = string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                whereSql = whereSql + string.Format(" and (a.LongName like @ErpProductName or a.CodeName = @erpNo )", 
                    query.keyword);
                // For keyword "abc", ErpProductName is bound to "%abc%" for a substring match on
                // LongName, and erpNo is bound to "abc" for an exact CodeName match.
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
                db.AddInParam("erpNo", query.keyword??"");
            }
            string sSql = string.Format( @" select a.SelfID as Prec,a.SelfID as PtypeID,a.LongName as PFullName,
                            0 Soncount,0 IsGroup, a.CodeName as PUserCode 
                            from AAAAAFT a (NOLOCK)
                            where not exists(select b.erpproductid from {0}RaldalinExtractProductSelect b where a.SelfID = b.erpProductId and b.shopId = {1} {2}) {3} ",
                            "raldalin_sys_data..",
                            query.shopId,
                            whereSql2,
                            whereSql
                            );

            db.PageSize = query.pageSize;
            // The whole statement is wrapped as derived table y so the paging layer can page over
            // it keyed on PtypeID.
            db.AddSelect("(" + sSql + ")y", "y.PtypeID");
            int rowCount;
            int pageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<PtypeInfo>>
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
        /// <summary>
        /// Lists every product as its own SKU with a unit rate of 1 and empty ec fields. The left
        /// join keeps products that have no unit, leaving skuUnitName null for them.
        /// </summary>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            string whereSql = " 1=1  ";
            string skusCode = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skusCode))
            {
                // The filter is an exact skuCode match and is added only when a skus value is
                // given; otherwise every product row is returned.
                whereSql = whereSql + " and (a.skuCode = @skus)";
                db.AddInParam("skus", skusCode);
            }
            db.PageSize = query.pageSize;
            var sSql = @"
                          
                           SELECT A.* FROM (
                               SELECT 
                          a.SelfID  skuId ,
                          a.CodeName  skuCode ,
                          a.LongName  skuName,
                          b.LongName  skuUnitName,
                          1       skuUnitRate,
                          ''      ecSkuId,
                          ''      ecSkuCode,
                          ''      ecSkuName,
                          a.BarCode AS barCode
                          FROM  dbo.AAAAAFT a (NOLOCK) 
                          LEFT JOIN dbo.AAAAAFN b (NOLOCK)  ON a.UnitID=b.SelfID
                            )
                          A
                          WHERE " + whereSql + @"  
                    ";

            db.AddSelect("(" + sSql + ")y", "y.SKUID");
            int rowCount;
            int pageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<ErpSkuUnitInfo>>
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
    }
}

/*
 * Pages ERP products from jsptab for selection and for unit listings. GetPtypeList returns
 * products not yet recorded in RaldalinExtractProductSelect for the shop, optionally filtered by a
 * name keyword. GetPageUnitSkuList returns two unit rows per product and can filter by SKU code.
 * Both wrap their SQL as derived table y for db's paging helper and return the page with its row
 * and page counts.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JWPOS.Base
{ 
    public class ExtractProduct : IExtractProduct
    {
        /// <summary>
        /// 获取商品  与商品规格资料
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {

            // Products whose sx# is 0 are excluded.
            string sqlwhere = " AND A.sx#<>0 ";

            // dicWhere must contain "IsIncludeReverse", or the indexer throws
            // KeyNotFoundException. A null value becomes -1, and "1" yields " and
            // b.IsIncludeReverse =1".
            string IsIncludeReverse = string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The keyword is matched as a substring, so "tea" is bound as "%tea%".
                sqlwhere += string.Format(" and (a.na like @ErpProductName)", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }

            // sx# serves as Prec, PtypeID and PUserCode. Soncount and IsGroup are 0 for every row.
            // The NOT EXISTS drops products already recorded for this shop with the same
            // IsIncludeReverse value.
            string sql = $@"SELECT a.sx# Prec,a.sx# PtypeID,a.na PFullName,0 Soncount ,
                        0 IsGroup,a.sx# PUserCode
                        FROM jsptab A (nolock) 
                      where not exists(select b.erpproductid from {"raldalin_sys_data.."}RaldalinExtractProductSelect b where a.sx# = b.erpProductId and b.shopId = {query.shopId} {IsIncludeReverse}) {sqlwhere} ";

            db.PageSize = query.pageSize;
            db.AddSelect($"({sql})y", "y.PtypeID");
            int rowCount, pageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            return new PageResult<List<PtypeInfo>>()
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }

        /// <summary>
        /// 获取商品规格数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // Rows with an empty SKUID are excluded. The "skus" key must exist in dicWhere.
            string sqlwhere = "A.SKUID<>'' ";
            string skus = query.dicWhere["skus"].ToStringIfNull("");

            if (!string.IsNullOrEmpty(skus))
            {
                // This is an exact match on skuCode.
                sqlwhere += " and (a.skuCode = @skus)";
                db.AddInParam("skus", skus);
            }
            db.PageSize = query.pageSize;
            
            //仅普通单位
            string sql = $@"
                SELECT * FROM (
                        select 
                        sx# skuId,
                        sx# skuCode,
                        na skuName,
                        dw skuUnitName,
                        1  skuUnitRate
                        from jsptab with(nolock)
					    UNION
                        select 
                        sx# skuId,
                        sx# skuCode,
                        na skuName,
                        '箱' skuUnitName,
                        hz  skuUnitRate
                        from jsptab with(nolock)
                    ) A 
                    WHERE {sqlwhere}  
                    ";

            // The three columns are passed together because one SKU appears once per unit.
            db.AddSelect($"({sql})y", "y.SKUID,y.skuUnitName,y.skuUnitRate");
            int rowCount, pageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            return new PageResult<List<ErpSkuUnitInfo>>()
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }


    }
}

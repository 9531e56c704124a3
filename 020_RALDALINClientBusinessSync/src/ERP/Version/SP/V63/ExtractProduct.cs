/*
 * Builds paged SQL over the ERP ptype data to list products, unit rows per SKU and product
 * categories. Each method assembles a subquery text and registers its parameters on db. It then
 * sets db.PageSize, hands the subquery and its ordering column to AddSelect, and reads one page
 * with GetResultToTable. PageSize and AddSelect therefore have to come before that call. In the
 * product and category lists, rows already recorded in RaldalinExtractProductSelect for the shop
 * are excluded.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SP.V63
{
   public class ExtractProduct : IExtractProduct
    {
        /// <summary>
        /// 调用ERP商品存储过程分页获取ERP商品信息列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // Only items with a non-empty user code and no children (soncount 0) are listed.
            var where = " AND A.usercode<>'' and a.soncount=0 ";
            // ToInt32IfNull(-1) supplies the IsIncludeReverse value. The clause sits inside the
            // NOT EXISTS subquery, so only selections of that kind hide a product.
            var where1 = string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));

            // The keyword is bound as a parameter wrapped in % signs, so abc matches any full name
            // that contains abc.
            if (!String.IsNullOrWhiteSpace(query.keyword))
            {
                where += string.Format(" and (a.fullname like @ErpProductName)", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }

            // Placeholder {0} is the shop id and {2} the IsIncludeReverse clause, both inside the
            // exclusion subquery; {1} is the outer filter on ptype, and rec is the key compared
            // with erpProductId.
            var sql1 = string.Format(
@"select rec as Prec,typeid as PtypeID,fullname as PFullName,0 Soncount,0 IsGroup,usercode as PUserCode 
                      from ptype a with (nolock)
                      where not exists(select b.erpproductid from RaldalinExtractProductSelect b where a.rec = b.erpProductId and b.shopId = {0} {2}) {1} ", query.shopId, where, where1);
            db.PageSize = query.pageSize;
            // The subquery becomes derived table y and is paged in PtypeID order.
            db.AddSelect(
           "(" + sql1 + ")y",
               "y.PtypeID"
                );
            // row and totalpageCount come from the paging call and go straight into the result.
            var dt = db.GetResultToTable(query.pageIndex, out int row, out int totalpageCount);
            var ptypeInfos = dt.ToEntitiyList<PtypeInfo>();
            return new PageResult<List<PtypeInfo>>() { data = ptypeInfos, pageCount = totalpageCount, rowCount = row, pageSize = query.pageSize };
        }

        /// <summary>
        /// 获取ERP SKU 规格单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // These filters are shared by both halves of the union below; the optional skus value
            // is an exact match on usercode, so it selects at most one code.
            var where = "c.usercode<>'' and  c.soncount=0  ";

            var skus = query.dicWhere["skus"].ToStringIfNull("");

            if (!string.IsNullOrEmpty(skus))
            {
                where += " and (c.usercode = @skus)";
                db.AddInParam("skus", skus);
            }

            var sql1 = $@"
                             SELECT 
                            c.rec skuId,
                            c.usercode skuCode,
                            c.fullname skuName,
                            Unit1 skuUnitName,
                            UnitRate1 skuUnitRate,
                            '' ecSkuId,
                            '' ecSkuCode,
                            '' ecSkuName
                            FROM ptype C
                          WHERE {where}  
                    ";
            // Each product appears once with Unit1/UnitRate1 and again with Unit2/UnitRate2 when it
            // has a second unit.
            sql1 = sql1 + $@"

                union all
                             SELECT 
                            c.rec skuId,
                            c.usercode skuCode,
                            c.fullname skuName,
                            Unit2 skuUnitName,
                            UnitRate2 skuUnitRate,
                            '' ecSkuId,
                            '' ecSkuCode,
                            '' ecSkuName
                            FROM ptype C
                          WHERE {where} and isnull(Unit2,'')<>'' 
                    ";
            db.PageSize = query.pageSize;
            // The page is ordered by SKUID, then unit name and rate, so both unit rows of a
            // product keep a fixed order.
            db.AddSelect(
          "(" + sql1 + ")y",
              "y.SKUID,y.skuUnitName,y.skuUnitRate"
               );

            var dt = db.GetResultToTable(query.pageIndex, out int row, out int totalpageCount);

            // A product with two units gives two rows here, so rowCount counts unit rows, not
            // products.
            return new PageResult<List<ErpSkuUnitInfo>>() { data = dt.ToEntitiyList<ErpSkuUnitInfo>(), pageCount = totalpageCount, rowCount = row, pageSize = query.pageSize };
        }

        /// <summary>
        /// 调用ERP商品存储过程分页获取ERP商品信息列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> getPtypeCategory(IDataBase db, QueryPageParam query)
        {
            // Categories are excluded only by selections whose IsIncludeReverse is 2, the same
            // value that ValidateCategory in ExtractOrder requires on share rules.
            var where = " AND A.usercode<>'' ";
            var where1 = " and b.IsIncludeReverse =2";
           
            if (!String.IsNullOrWhiteSpace(query.keyword))
            {
                where += string.Format(" and (a.fullname like @ErpProductName)", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }

            // Category rows are those with children (sonnum > 0) and a parent other than '0'.
            // typeid serves as both Prec and PtypeID, and it is what the exclusion compares with
            // erpProductId, unlike the product list, which uses rec.
            var sql1 = string.Format(
@"
                     select typeid as Prec, typeid as PtypeID, fullname as PFullName, 0 Soncount, 0 IsGroup, usercode as PUserCode
                     from ptype a with (nolock)
                     where sonnum > 0
                       and parId <> '0' and
                      not exists(select b.erpproductid from RaldalinExtractProductSelect b where a.typeid = b.erpProductId and b.shopId = {0} {2}) {1} ", query.shopId, where, where1);
            db.PageSize = query.pageSize;
            // Categories are paged in PtypeID order, which here is typeid.
            db.AddSelect(
           "(" + sql1 + ")y",
               "y.PtypeID"
                );
            var dt = db.GetResultToTable(query.pageIndex, out int row, out int totalpageCount);
            var ptypeInfos = dt.ToEntitiyList<PtypeInfo>();
            return new PageResult<List<PtypeInfo>>() { data = ptypeInfos, pageCount = totalpageCount, rowCount = row, pageSize = query.pageSize };
        }
    }
}

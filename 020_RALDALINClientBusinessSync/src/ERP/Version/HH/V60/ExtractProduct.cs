/*
 * Pages ERP products from table ptype for two views: products not yet selected for a shop, and
 * each product unit as a SKU row. Both methods build SQL text plus parameters on db, wrap the SQL
 * as a derived table sorted by a key, and let db return the requested page.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;

using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V60
{
    public class ExtractProduct : Interface.IExtractProduct
    {

        /// <summary>
        /// 获取erp商品表分页
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            #region 拼打组条件  
            // Rows with an empty usercode are always excluded. A keyword adds a contains match on
            // the name or an exact match on the code.
            string whereStr = " AND A.usercode<>'' ";
            // Because dicWhere is indexed directly, the IsIncludeReverse key must be present; -1
            // is the fallback passed to the conversion.
            string isIncludeReverseStr = string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull( -1));
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                whereStr += string.Format(" and (a.fullname like @ErpProductName or A.usercode=@ErpProductNo)", query.keyword);

                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
                db.AddInParam("ErpProductNo", query.keyword == null ? "" : query.keyword);
            }
            #endregion
            // NOT EXISTS drops products already in RaldalinExtractProductSelect for this shop with
            // the same IsIncludeReverse value, so a product selected under one setting still
            // appears under the other.
            string SQL = string.Format(
                 @"select rec as Prec,typeId as PtypeID,fullname as PFullName,0 Soncount,0 IsGroup,usercode as PUserCode 
                      from ptype a with (nolock)
                      where not exists(select b.erpproductid from RaldalinExtractProductSelect b where a.rec = b.erpProductId and b.shopId = {0} {2}) {1} ",
                     query.shopId, whereStr, isIncludeReverseStr);
            db.PageSize = query.pageSize;
            // Products are paged in PtypeID order, and Soncount and IsGroup are a constant 0 on
            // every row.
            db.AddSelect("(" + SQL + ")y", "y.PtypeID");
            int pageCount, rowCount;
            DataTable _dtable = db.GetResultToTable(query.pageIndex, out pageCount, out rowCount);
            return new PageResult<List<PtypeInfo>>()
            {
                data = _dtable.ToEntitiyList<PtypeInfo>(),
                pageCount = rowCount,
                rowCount = pageCount,
                pageSize = query.pageSize
            };
        }



        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // Only leaf products (soncount=0) with a non-empty usercode are listed, and the same
            // filter applies to both halves of the union below.
            string whereStr = "c.usercode<>'' and  c.soncount=0  ";
            // The skus key must be present in dicWhere. An empty value lists all leaf products;
            // otherwise skus is matched as one exact usercode.
            string skus = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skus))
            {
                whereStr += " and (c.usercode = @skus)";
                db.AddInParam("skus", skus);

            }
            db.PageSize = query.pageSize;
            // ecSkuId, ecSkuCode and ecSkuName come back as empty strings on every row.
            string SQL = @"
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
                          WHERE " + whereStr + @"  
                    ";
            // Each product appears once with its first unit and rate and again with its second
            // when it has one, so a product with two units gives two rows that share one skuId.
            SQL += @"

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
                          WHERE " + whereStr + @" and isnull(Unit2,'')<>'' 
                    ";
            // Sorting by SKUID, then unit name and rate, keeps the two unit rows of one product in
            // a fixed order across pages.
            db.AddSelect("(" + SQL + ")y", "y.SKUID,y.skuUnitName,y.skuUnitRate");
            int pageCount = 0, rowCount = 0;
            DataTable dt = db.GetResultToTable(query.pageIndex, out pageCount, out rowCount);

            // The page size in the result is the requested size, not the number of rows returned.
            return new PageResult<List<ErpSkuUnitInfo>>()
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = rowCount,
                rowCount = pageCount,
                pageSize = query.pageSize
            };
        }
    }




}

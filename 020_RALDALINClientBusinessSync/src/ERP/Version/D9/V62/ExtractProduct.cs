/*
 * Pages through D9 goods in BD_Goods on SQL Server, using "@" parameters and NOLOCK hints. It
 * returns goods not yet selected for a shop and each goods item's priced units together with the
 * shop's mapped EC SKU. Both methods register parameters on db, set PageSize and AddSelect, and
 * then call GetResultToTable for query.pageIndex. Goods with an empty GoodsNo are excluded from
 * both lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.D9.V62
{
    /// <summary>
    /// 抽取D9商品资料
    /// </summary>
    public class ExtractProduct : IExtractProduct
    {
        /// <summary>
        /// The keyword matches GoodsName by substring only. Goods already in
        /// RaldalinExtractProductSelect for this shop with the same IsIncludeReverse value are left
        /// out, and the rows are ordered by PtypeID.
        /// </summary>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            int totalRecords;
            int totalPages;
            string whereSql = " AND A.GoodsNo<>'' ";
            var skuFiter = string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                whereSql += string.Format(" and (a.GoodsName like @ErpProductName)", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }
            // {0} and {2} go into the NOT EXISTS subquery and {1} is appended to the outer WHERE,
            // so the keyword and GoodsNo conditions filter the goods themselves.
            string sql = string.Format(@"select GoodsID as Prec,GoodsID as PtypeID,GoodsName as PFullName,
                            0 Soncount,0 IsGroup,GoodsNo as PUserCode 
                            from BD_Goods a with(nolock)
                            where not exists(select b.erpproductid from RaldalinExtractProductSelect b where a.GoodsID = b.erpProductId and b.shopId = {0} {2}) {1} ",
                                        query.shopId,
                                        whereSql, skuFiter);

            db.PageSize = query.pageSize;
            db.AddSelect("(" + sql + ")y", "y.PtypeID");

            DataTable dt = db.GetResultToTable(query.pageIndex, out totalRecords, out totalPages);

            var result = new PageResult<List<PtypeInfo>>()
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = totalPages,
                rowCount = totalRecords,
                pageSize = query.pageSize
            };
            return result;
        }



        /// <summary>
        /// Returns one row per goods item and BD_Goods_Price row. A goods item with no price row
        /// still appears, with a null unit name and rate.
        /// </summary>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            string whereSql = "a.GoodsNo<>'' ";
            string skuStr = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skuStr))
            {
                // The skus value is compared with "=", so it selects a single GoodsNo exactly.
                whereSql += " and (a.GoodsNo = @skus)";
                db.AddInParam("skus", skuStr);
            }
            db.PageSize = query.pageSize;
            // The relations join is limited to the shop, with shopId quoted as text. Missing EC
            // fields become empty strings through ISNULL.
            string sql = string.Format(@"
                            SELECT 
                            a.GoodsID skuId ,
                            a.GoodsNo skuCode ,
                            a.GoodsName  skuName,
                            gpr.Unit skuUnitName,
                            gpr.Convfactor skuUnitRate,
                            ISNULL(R.EcShopSkuID,'') ecSkuId,
                            ISNULL(R.EcShopSkuNo,'') ecSkuCode,
                            ISNULL(R.EcShopSkuName,'') ecSkuName
                            FROM  BD_Goods  a WITH (NOLOCK)
                            LEFT JOIN BD_Goods_Price gpr WITH (NOLOCK) ON a.GoodsID = gpr.GoodsID
                            LEFT JOIN RaldalinProductRelations R WITH (NOLOCK) ON  a.GoodsID=R.ErpProductID AND R.ShopId='{1}'
                          WHERE {0}  
                    ", whereSql, query.shopId.ToString());
            // Because one goods item can have several units, paging orders by SKUID and then by
            // unit name and rate.
            db.AddSelect("(" + sql + ")y", "y.SKUID,y.skuUnitName,y.skuUnitRate");

            int totalRecords;
            int totalPages;
            // The page, total row count and total page count all come from this one call, which
            // uses the parameters and ordering registered above.
            DataTable dt = db.GetResultToTable(query.pageIndex, out totalRecords, out totalPages);

            var result = new PageResult<List<ErpSkuUnitInfo>>()
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = totalPages,
                rowCount = totalRecords,
                pageSize = query.pageSize
            };
            return result;
        }
    }
}

/*
 * Builds paged lists from the ERP ptype table for product extraction. The three lists are goods
 * not yet selected for a shop, per-unit SKU rows with any existing shop mapping, and category rows
 * that have children. Each method adds filters and named parameters to the supplied db object. It
 * wraps its SELECT as derived table y, sets PageSize and then calls GetResultToTable for one page,
 * so parameters and page size must be set before that call. The page is mapped into model objects
 * along with the row and page counts.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using RALDALIN.Client.Infrastructure;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;
using System.Collections.Generic;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Base
{
    /// <summary>
    /// 货品管理
    /// </summary>
    public class ExtractProduct : IExtractProduct
    {
        /// <summary>
        /// ERP货品(未启用和已拉取并已上传的货品不显示)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // Rows with an empty pusercode are always excluded; later filters are appended to this
            // string with AND.
            string whereString = " AND A.pusercode<>'' ";

            // The exclusion subquery only counts selections whose IsIncludeReverse equals this
            // value, converted with ToInt32IfNull using -1 as its fallback.
            string QueryColumn = string.Format(@" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));

            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The keyword is bound as @ErpProductName wrapped in %, so 'tea' matches any full
                // name containing tea.
                whereString += string.Format(" and (a.pfullname like @ErpProductName)", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }

            // A goods row is listed only when no RaldalinExtractProductSelect row for this shop
            // and IsIncludeReverse has its prec as erpProductId; Soncount and IsGroup are fixed at
            // 0.
            string productSql = string.Format(
                    @"select prec as Prec,ptypeid as PtypeID,pfullname as PFullName,0 Soncount,0 IsGroup,pusercode as PUserCode 
                      from ptype a with (nolock)
                      where not exists(select b.erpproductid from RaldalinExtractProductSelect b where a.prec = b.erpProductId and b.shopId = {0} {2}) {1} ", query.shopId, whereString,QueryColumn);

            db.PageSize = query.pageSize;
            // The SELECT becomes derived table y, and y.PtypeID is passed as the second argument
            // of AddSelect for the paged read.
            db.AddSelect("(" + productSql + ")y", "y.PtypeID");
            int rowCount, pageCount;
            // Only the requested page comes back, with rowCount and pageCount as out values.
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            PageResult<List<PtypeInfo>> result = new PageResult<List<PtypeInfo>>()
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
            return result;
        }

        /// <summary>
        /// 操作单位列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // Only leaf items (soncount 0) with a non-empty code are listed.
            string whereString = "c.pusercode<>'' and  c.soncount=0  ";
            string skulist = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skulist))
            {
                // The whole skus value is compared by equality, so 'A01' returns only the unit
                // rows of the item coded A01.
                whereString += " and (c.pusercode = @skus)";
                db.AddInParam("skus", skulist);
            }
            db.PageSize = query.pageSize;

            // The inner join gives one row per xw_PtypeUnit row and drops items with none; the
            // left join keeps unmapped units, and ISNULL turns their ec columns into empty
            // strings.
            string ProductSql = @"
                             SELECT 
                            c.prec skuId,
                            c.pusercode skuCode,
                            c.pfullname skuName,
                            d.Unit1 skuUnitName,
                            d.URate skuUnitRate,
                            ISNULL(R.EcShopSkuID,'') ecSkuId,
                            ISNULL(R.EcShopSkuNo,'') ecSkuCode,
                            ISNULL(R.EcShopSkuName,'') ecSkuName
                            FROM ptype C
                            inner join xw_PtypeUnit d on c.ptypeid=d.PtypeID
                            LEFT JOIN RaldalinProductRelations R WITH (NOLOCK) ON  c.prec=R.ErpProductID AND R.ShopId='" + query.shopId.ToString() + @"'
                          WHERE " + whereString + @"  
                    ";

            // The second argument lists skuId, unit name, rate and ecSkuId, since skuId alone
            // repeats across an item's units and mappings.
            db.AddSelect("(" + ProductSql + ")y", "y.SKUID,y.skuUnitName,y.skuUnitRate,y.ecSkuId");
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

        /// <summary>
        /// 拉取平台分类
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> getPtypeCategory(IDataBase db, QueryPageParam query)
        {
            string whereString = " AND A.pusercode<>'' ";
            // Categories use a fixed IsIncludeReverse of 2 in the exclusion check instead of a
            // value from dicWhere.
            string QueryColumn = @" and b.IsIncludeReverse =2";
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                whereString += string.Format(" and (a.pfullname like @ErpProductName)", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }

            // Only rows with psonnum above 0 and parId not '0' are listed; ptypeid fills both Prec
            // and PtypeID, and the exclusion matches on PtypeID rather than prec.
            string productSql = string.Format(
                    @"select ptypeid as Prec,ptypeid as PtypeID,pfullname as PFullName,0 Soncount,0 IsGroup,pusercode as PUserCode 
                      from ptype a with (nolock)
                      where 
                      psonnum>0 and parId<>'0' and
                      not exists(select b.erpproductid from RaldalinExtractProductSelect b where a.PtypeID = b.erpProductId and b.shopId = {0} {2}) {1} ", query.shopId, whereString,QueryColumn);

            db.PageSize = query.pageSize;
            db.AddSelect("(" + productSql + ")y", "y.PtypeID");
            int rowCount, pageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            PageResult<List<PtypeInfo>> result = new PageResult<List<PtypeInfo>>()
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
            return result;
        }
    }
}

/*
 * Reads inventory tables directly with SQL to list product categories, products and per-unit SKUs
 * as paged results. Each query is wrapped as a derived table y and passed to db.AddSelect with a
 * sort column. db.GetResultToTable then pages it using db.PageSize and the requested page index,
 * and its two out values fill rowCount and pageCount. The unit listing also rewrites the
 * conversion rates of SKUs that have several units, so that the smallest unit reads 1.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YYU8.V101
{
    /// <summary>
    /// 抽取商品类
    /// </summary>
    public class ExtractProduct : Interface.IExtractProduct
    {
        /// <summary>
        /// 获得商品类别
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db,
            Model.QueryParam.QueryPageParam query)
        {
            int allpages, pages;
            // Excludes products whose name contains 作废; it applies only to the product listing,
            // because the category branch resets where.
            string where = " AND A.cInvName not like '%作废%' ";
            // A non-empty pareId means a category node is being expanded, so its products are
            // listed; otherwise the category list itself is returned.
            if (query.dicWhere.Keys.Contains("pareId") && !string.IsNullOrEmpty(query.dicWhere["pareId"].ToString()))
            {//节点展开值不为空
                where += " and cInvCCode=@PID";
                db.AddInParam("PID", query.dicWhere["pareId"].ToString());
            }
            else
            {
                where = "";
                if (!string.IsNullOrWhiteSpace(query.keyword))
                {
                    where = string.Format(" and (a.cInvCName like @ErpProductName)", query.keyword);
                    // The keyword is wrapped in % for a contains match on the category name.
                    db.AddInParam("ErpProductName", "%" + query.keyword + "%");
                }

                // Only categories used by at least one inventory row are listed; the rows are
                // flagged IsGroup 1 and Soncount 1, and Prec and PtypeID both carry the category
                // code.
                var inv = @" SELECT a.cInvCCode Prec,a.cInvCCode PtypeID,a.cInvCName PFullName,1 Soncount ,
						  1 IsGroup,a.cInvCCode PUserCode
						   from InventoryClass   a with(nolock)
	                       where a.cInvCCode in (select distinct cInvCCode from Inventory with(nolock)) " + where;
                db.PageSize = query.pageSize;
                // Categories are paged in PtypeID order.
                db.AddSelect("(" + inv + ")y", "y.PtypeID");
                var dt = db.GetResultToTable(query.pageIndex, out allpages, out pages);
                return new PageResult<List<PtypeInfo>>
                {
                    data = dt.ToEntitiyList<PtypeInfo>(),
                    pageCount = pages,
                    rowCount = allpages,
                    pageSize = query.pageSize
                };
            }

            // Products already recorded in RaldalinExtractProductSelect for this shop with the
            // same IsIncludeReverse value are excluded by the NOT EXISTS below; the value is
            // converted with a fallback of -1.
            var selWhr = $" and b.IsIncludeReverse ={query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1)}";
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                where += string.Format(" and (a.cInvName like @ErpProductName)", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }

            //商品（非分组）
            var sql = string.Format(@"SELECT a.cInvCode Prec,a.cInvCCode PtypeID,a.cInvName PFullName,0 Soncount ,
						  0 IsGroup,a.cInvCode PUserCode
						   FROM Inventory A with(nolock) 
                      where not exists(select b.erpproductid from {3}RaldalinExtractProductSelect b where a.cInvCode = b.erpProductId and b.shopId = {0} {2}) {1} ", query.shopId, where, selWhr, "raldalin_sys_data..");
            db.PageSize = query.pageSize;
            // Products are paged in inventory code order.
            db.AddSelect("(" + sql + ")y", "y.Prec");
            var dt2 = db.GetResultToTable(query.pageIndex, out allpages, out pages);

            return new PageResult<List<PtypeInfo>>
            {
                data = dt2.ToEntitiyList<PtypeInfo>(),
                pageCount = pages,
                rowCount = allpages,
                pageSize = query.pageSize
            };
        }

        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db,
            Model.QueryParam.QueryPageParam query)
        {
            string where = "a.cInvName not like '%(作废)%'  AND b.cComUnitName not like '%(作废)%' ";
            // An empty skus value lists every SKU; otherwise the list is limited to the one
            // inventory code that matches it exactly.
            string skus = query.dicWhere["skus"].ToStringIfNull("");

            if (!string.IsNullOrEmpty(skus))
            {
                where += " and (a.cInvCode = @skus)";
                db.AddInParam("skus", skus);
            }

            db.PageSize = query.pageSize;
            // Each inventory row joins every unit in its unit group whose code appears in any of
            // its unit columns, so one SKU can yield several rows, one per unit. A missing rate
            // counts as 1, and a missing shop mapping gives empty ec fields.
            string sql = $@"
                            select  
                            cInvCode skuId,
                            cInvCode skuCode,
                            cInvName skuName,
                            b.cComUnitName skuUnitName,
                            ISNULL(b.iChangRate,1) skuUnitRate,
                            ISNULL(R.EcShopSkuID,'') ecSkuId,
                            ISNULL(R.EcShopSkuNo,'') ecSkuCode,
                            ISNULL(R.EcShopSkuName,'') ecSkuName
                            from Inventory a (nolock)
                            LEFT JOIN ComputationUnit b  (nolock) on A.cGroupCode=B.cGroupCode AND B.cComunitCode IN (A.cProductUnit,A.cComUnitCode,A.cPUComUnitCode,A.cSTComUnitCode,A.cSAComUnitCode,A.cShopUnit,A.cPurPersonCode) 
                            LEFT JOIN raldalin_sys_data..RaldalinProductRelations R WITH (NOLOCK) ON  a.cInvCode=R.ErpProductID AND R.ShopId='" + query.shopId.ToString() + @"'
                          WHERE " + where + @"  
                    ";
            // Sorting by SKU first keeps the unit rows of one SKU next to each other.
            db.AddSelect("(" + sql + ")y", "y.SKUID,y.skuUnitName,y.skuUnitRate,y.ecSkuId");
            int allpages, pages;
            var dt = db.GetResultToTable(query.pageIndex, out allpages, out pages);

            PageResult<List<ErpSkuUnitInfo>> model = new PageResult<List<ErpSkuUnitInfo>>
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pages,
                rowCount = allpages,
                pageSize = query.pageSize
            };

            // 调整单位倍数
            if (model.data != null && model.data.Any())
            {
                ChangeUnitRate(model);
            }

            return model;
        }

        /// <summary>
        /// For each SKU with more than one unit row, rows at the largest rate become
        /// ceiling(1/smallest) and rows at the smallest rate become 1; rows in between keep their
        /// rate. For rates 0.25 and 1, the 1 becomes 4 and the 0.25 becomes 1. Only rows in the
        /// current page are grouped.
        /// </summary>
        private void ChangeUnitRate(PageResult<List<ErpSkuUnitInfo>> result)
        {
            result.data.GroupBy(n => n.skuId).ToList().ForEach(n =>
            {
                if (n.Count() > 1)
                {
                    // 最小单位的值 <= 1     
                    var minUnitRate = n.Min(N => N.skuUnitRate);
                    // A SKU whose smallest rate is above 1 is left unchanged.
                    if (minUnitRate > 1) return;
                    // 最大单位的值
                    var maxUnitRate = n.Max(N => N.skuUnitRate);
                    // 最大单位改为大与1
                    n.Where(m => m.skuUnitRate == maxUnitRate).ToList().ForEach(m => m.skuUnitRate = Math.Ceiling(1 / minUnitRate));
                    // 最小单位改为1
                    n.Where(m => m.skuUnitRate == minUnitRate).ToList().ForEach(m => m.skuUnitRate = 1);
                }
            });

        }
    }
}

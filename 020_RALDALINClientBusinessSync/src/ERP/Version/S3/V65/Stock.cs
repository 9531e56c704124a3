/*
 * Builds paged warehouse and stock queries for this ERP version on top of the V53 stock class.
 * Each query method follows the same steps. It wraps its SQL as a derived table aliased y and sets
 * db.PageSize. It passes the wrapper and the paging order columns to db.AddSelect, and adds
 * filters or table parameters on db. Last, it calls GetResultToTable with a page index, which
 * returns one page plus the total row and page counts. These steps build up on the same db object,
 * so the setup calls have to come before GetResultToTable. GetStockPageList sends shops whose
 * ecshopType is 17 to GetStockPageListToKMC. That method sums quantities per product, shop
 * warehouse and batch rather than listing per ERP warehouse.
 */
#region

using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System.Collections.Generic;
using System.Data;
using System.Linq;

#endregion

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65
{
    public class Stock : V53.Stock
    {
        public override PageResult<List<KtypeInfo>> GetKtypePageList(IDataBase db, QueryKtypeInfoParam param)
        {
          
            // Only warehouses that are not deleted and have no children (sonnum=0) are listed. kid
            // is exposed as Krec and used as the paging order.
            string sql = @"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec 
                     from Bas_Stock 
                      where  deleted=0 and sonnum=0  ";
            db.PageSize = param.pageSize;
            db.AddSelect(string.Format(@"
                ({0}) y", sql.ToString()), "y.Krec");

            if (!string.IsNullOrEmpty(param.KIds))
            {
                // excludeKIds turns the id filter from "in" into "not in".
                var exp = param.excludeKIds ? " not in " : "in";
                // Entries are trimmed, and any entry that does not parse as an int is dropped, so
                // "3, x,7" becomes "3,7". If nothing is left, no id filter is added.
                var kids = string.Join(",", param.KIds.Split(',').Select(k => k.Trim()).Where(k => { int n; return int.TryParse(k, out n); }));
                if (kids.Length > 0)
                {
                    db.AddFilter(" y.krec " + exp + " (" + kids + ") ");
                }
            }

            if (!string.IsNullOrEmpty(param.keyword))
            {
                // The keyword is matched as a contains search on the warehouse full name.
                db.AddWhereByTextBox("y.kfullname", param.keyword, QueryOperator.Contains);
            }

            var allcount = 0;
            var pagecount = 0;
            // Here both the row count and the page count come from GetResultToTable's out values.
            DataTable listDt = db.GetResultToTable(param.pageIndex, out allcount, out pagecount);
            var result = new PageResult<List<KtypeInfo>>
            {
                data = listDt.ToEntitiyList<KtypeInfo>(),
                rowCount = allcount,
                pageCount = pagecount,
                pageSize = param.pageSize
            };

            return result;
        }


        public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, QueryStockCanParam param)
        {
            int count, pagecount;
            // The inner stock SQL comes from getAllSkuStockSql for the shop and is paged by gskid.
            var sql = getAllSkuStockSql(param.shopID);
            sql = string.Format("({0}) y", sql);
            db.PageSize = param.pageSize;
            db.AddSelect(sql, "y.gskid");
            // Each non-empty text parameter adds its own contains filter on the matching column of
            // y, so several filters combine.
            if (!string.IsNullOrEmpty(param.ErpProductNo))
            {
                db.AddWhereByTextBox("y.ErpProductNo", param.ErpProductNo, QueryOperator.Contains);
            }
            if (!string.IsNullOrEmpty(param.ErpProductName))
            {
                db.AddWhereByTextBox("y.ErpProductName", param.ErpProductName, QueryOperator.Contains);
            }
            if (!string.IsNullOrEmpty(param.ErpStorageNo))
            {
                db.AddWhereByTextBox("y.ErpStorageNo", param.ErpStorageNo, QueryOperator.Contains);
            }
            if (!string.IsNullOrEmpty(param.ErpStorageName))
            {
                db.AddWhereByTextBox("y.ErpStorageName", param.ErpStorageName, QueryOperator.Contains);
            }

            // This method pages by pageCurrent, not pageIndex. The page count is recomputed by
            // pageHelper from the row count and page size, and the pagecount out value is ignored.
            var list = db.GetResultToTable(param.pageCurrent, out count, out pagecount).ToEntitiyList<StockInfo>();
            var result = new PageResult<List<StockInfo>>
            {
                data = list,
                pageSize = param.pageSize,
                rowCount = count,
                pageCount = pageHelper.getPageCount(count, param.pageSize)
            };
            return result;
        }
        public override PageResult<List<StockInfo>> GetUnSyncActualStockTotal(IDataBase db, QueryStockCanParam param)
        {
            // Returns a new PageResult with its default values and runs no query.
            var result = new PageResult<List<StockInfo>>();
            return result;
        }


        public override PageResult<List<ErpStockInfo>> GetStockPageList(IDataBase db, QueryPageParam query)
        {
            // ecshopType 17 goes to the grouped query. All other shop types use the per-warehouse
            // listing below.
            if (query.RaldalinConfig.ecshopType == 17)
            {
                return GetStockPageListToKMC(db, query);
            }

            int count, pagecount;


            // whereSql starts as "1=1" so that each shop-side filter can be appended with " and ".
            // It applies to the outer query over the relation joins. filterSql instead goes inside
            // the derived table p.
            string whereSql = "1=1";

            string ecSkus = null;
            string ecStockNo = null;
            string skus = null;
            string stocks = null;
            string filterSql = "";
            if (query.dicWhere.TryGetValue("ecSkus", out ecSkus) && !string.IsNullOrWhiteSpace(ecSkus))
            {
                // Each comma list becomes a table parameter with one ecId row per entry, so
                // "A01,A02" gives two rows. Entries are not trimmed before loading.
                db.addRaldalinParamTable(ecSkus.Split(',').ToList(), "ecId", "RaldalinTableParam_ecSkus");
                whereSql += " and e.EcShopSkuNo in (select ecId from @RaldalinTableParam_ecSkus) ";
            }
            if (query.dicWhere.TryGetValue("ecStockNo", out ecStockNo) && !string.IsNullOrWhiteSpace(ecStockNo))
            {
                db.addRaldalinParamTable(ecStockNo.Split(',').ToList(), "ecId", "RaldalinTableParam_ecStockNo");
                // When a shop-side filter is set, rows without a matching relation row have NULL
                // in that column and drop out of the result.
                whereSql += " and d.EcShopStorageNo in (select ecId from @RaldalinTableParam_ecStockNo) ";
            }
            if (query.dicWhere.TryGetValue("skus", out skus) && !string.IsNullOrWhiteSpace(skus))
            {
                db.addRaldalinParamTable(skus.Split(',').ToList(), "ecId", "RaldalinTableParam_skus");
                // The ERP product and warehouse code filters narrow the derived table p before
                // stock and relations are joined.
                filterSql += " and c.UserCode in (select ecId from @RaldalinTableParam_skus) ";
            }
            if (query.dicWhere.TryGetValue("stockNo", out stocks) && !string.IsNullOrWhiteSpace(stocks))
            {
                db.addRaldalinParamTable(stocks.Split(',').ToList(),"ecId", "RaldalinTableParam_stockNo");
                filterSql += " and b.UserCode in (select ecId from @RaldalinTableParam_stockNo) ";
            }

            // p pairs every leaf, non-deleted warehouse with every leaf product. The left joins
            // keep pairs that have no stock row, and isnull turns their Qty and Price into 0. The
            // relation joins are limited to this shop, so unmapped products or warehouses show
            // NULL shop ids and codes.
            string sql = string.Format(@"SELECT p.PID skuid,p.UserCode skuCode,p.FullName skuName,e.EcShopSkuID ecSkuId,e.EcShopSkuNo ecSkuCode,e.EcShopSkuName ecSkuName,p.KID stockId,p.kusercode stockNo,p.kfullname stockName,d.EcShopStorageID ecStockId,d.EcShopStorageNo ecstockNo,d.EcShopStorageName ecStockName,isnull(a.Qty,0) as Qty,isnull(a.CostPrice,0) as Price,a.GoodsNumber as JobNumber,a.ProduceDate productionDate,a.ValidDate effectivePeriod FROM  (select b.KID,b.UserCode as KUserCode,b.FullName as KFullName,c.* from Bas_stock b,Bas_ptype c where b.sonnum=0 and c.sonnum=0 and b.deleted=0 {0}) p left join Main_GoodsStocks a on a.PID = p.PID and a.KID = p.KID LEFT JOIN RaldalinProductRelations e on e.ErpProductID=p.pid and e.shopID={1}  LEFT JOIN RaldalinStorageRelations d on d.ErpStorageID=p.kid and d.shopID={2}  where {3} ", filterSql, query.shopId, query.shopId, whereSql);

            sql = string.Format(@"({0}) y", sql);
            db.PageSize = query.pageSize;
            // Paging is ordered by skuid, warehouse, shop relations and batch, so each row has a stable position.
            db.AddSelect(sql, "y.skuid,y.stockId,y.ecSkuId,y.ecStockId,y.JobNumber,y.productionDate,y.effectivePeriod");
            var list = db.GetResultToTable(query.pageIndex, out count, out pagecount).ToEntitiyList<ErpStockInfo>();
            var result = new PageResult<List<ErpStockInfo>>
            {
                data = list,
                pageSize = query.pageSize,
                rowCount = count,
                pageCount = pageHelper.getPageCount(count, query.pageSize)
            };
            return result;
        }

        /// <summary>
        /// Uses inner joins throughout, so only products that have stock rows and both a product
        /// and a storage relation for this shop appear. Filters are applied as inner joins against
        /// the table parameters rather than IN lists.
        /// </summary>
        public virtual PageResult<List<ErpStockInfo>> GetStockPageListToKMC(IDataBase db, QueryPageParam query)
        {
            int count, pagecount;
            string ecSkus = null, skus = null, ecStockNo = null, stockNo = null;
            string filterSql = "";
            if (query.dicWhere.TryGetValue("ecSkus", out ecSkus) && !string.IsNullOrWhiteSpace(ecSkus))
            {

                db.addRaldalinParamTable(ecSkus.Split(',').ToList(), "ecId", "RaldalinTableParam_ecSkus");
                // Each optional filter adds another join that keeps only rows whose code appears
                // in the matching table parameter.
                filterSql += @" inner join @RaldalinTableParam_ecSkus ecSkus on e.EcShopSkuNo=ecSkus.ecId";
            }
            if (query.dicWhere.TryGetValue("ecStockNo", out ecStockNo) && !string.IsNullOrWhiteSpace(ecStockNo))
            {

                db.addRaldalinParamTable(ecStockNo.Split(',').ToList(), "ecId", "RaldalinTableParam_ecStockNo");
                filterSql += @" inner join @RaldalinTableParam_ecStockNo ecSkNo on d.EcShopStorageNo=ecSkNo.ecId";
            }
            if (query.dicWhere.TryGetValue("skus", out skus) && !string.IsNullOrWhiteSpace(skus))
            {
                db.addRaldalinParamTable(skus.Split(',').ToList(), "ecId", "RaldalinTableParam_skus");
                filterSql += @" inner join @RaldalinTableParam_skus skus on p.UserCode=skus.ecId";
            }
            if (query.dicWhere.TryGetValue("stockNo", out stockNo) && !string.IsNullOrWhiteSpace(stockNo))
            {
                db.addRaldalinParamTable(stockNo.Split(',').ToList(), "ecId", "RaldalinTableParam_stockNo");
                // The warehouse code filter compares against the relation's ErpStorageNo.
                // GetStockPageList compares against the warehouse UserCode instead.
                filterSql += @" inner join @RaldalinTableParam_stockNo stockNo on d.ErpStorageNo=stockNo.ecId";
            }
            // Quantities are summed across all ERP warehouses mapped to the same shop warehouse.
            // The ERP warehouse columns come back empty and Price is 0. Null batch, production and
            // expiry values are turned into '' in both the select and the group by, so they group
            // together.
            string sql = string.Format(@"select p.Pid skuid,p.UserCode skuCode,p.FullName skuName,e.EcShopSkuID ecSkuId,e.EcShopSkuNo ecSkuCode,e.EcShopSkuName ecSkuName,
                            '' stockId,'' stockNo,'' stockName,d.EcShopStorageID ecStockId,d.EcShopStorageNo ecstockNo,d.EcShopStorageName ecStockName,
                            isnull(a.GoodsNumber,'') JobNumber,sum(isnull(a.Qty,0)) Qty,0 Price,isnull(a.ProduceDate,'') productionDate,isnull(a.ValidDate,'') effectivePeriod
                           from Bas_ptype p  
						    inner join Main_GoodsStocks a on a.PID = p.PID 
			                inner join Bas_stock k on k.KId=a.KId
						    inner join RaldalinStorageRelations d on d.ErpStorageID = k.Kid  and d.shopID = {0}  
                            inner join RaldalinProductRelations e on e.ErpProductID = p.Pid  and e.shopID = {1}  
                            {2}
                             where p.sonnum= 0
							group by p.Pid,p.UserCode,p.FullName,e.EcShopSkuID,e.EcShopSkuNo,e.EcShopSkuName,d.EcShopStorageID,d.EcShopStorageNo,d.EcShopStorageName,
                            isnull(a.GoodsNumber,''),isnull(a.ProduceDate,''),isnull(a.ValidDate,'')", query.shopId, query.shopId, filterSql);
            db.PageSize = query.pageSize;
            // The paging order leaves out stockId because it is a constant empty string in this
            // query.
            db.AddSelect("(" + sql + ")y", "y.skuid,y.ecSkuId,y.ecStockId,y.JobNumber,y.productionDate,y.effectivePeriod");
            var dt = db.GetResultToTable(query.pageIndex, out count, out pagecount);
            // The page count here is taken from GetResultToTable's out value, not from pageHelper.
            return new PageResult<List<ErpStockInfo>>
            {
                data = dt.ToEntitiyList<ErpStockInfo>(),
                pageCount = pagecount,
                rowCount = count,
                pageSize = query.pageSize
            };
        }
    }
}

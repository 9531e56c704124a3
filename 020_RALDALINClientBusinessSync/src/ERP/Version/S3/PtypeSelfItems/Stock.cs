/*
 * Builds SQL over the ERP stock table Main_GoodsStocks_Qty, the product, warehouse and item
 * tables, the shop's product and storage relation tables, and the RaldalinStock table of stored
 * per-SKU, per-storage quantities, and pages the results. Most methods follow one order on the
 * shared IDataBase object: set PageSize, AddSelect a source with its key columns, add filters,
 * then call GetResultToTable with a page number and map the rows to entities. getAllSkuStockSql
 * supplies the source for both GetActualStockCan and GetStockCan, and getTimeStampAllSkuStockSql
 * builds a variant limited by the stock table's timestamp column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Business.Sync.Utils;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.PtypeSelfItems
{
    public class Stock : S3.V65.Stock
    {
        #region 移出同步通用方法


        /// <summary>
        /// Pages leaf warehouses (sonnum=0) that are not deleted, keyed on kid exposed as Krec.
        /// KIds can either restrict the list to those ids or exclude them.
        /// </summary>
        public override PageResult<List<KtypeInfo>> GetKtypePageList(IDataBase db, QueryKtypeInfoParam param)
        {
            //读取所有仓库的Sql语句
            string sql = string.Format(@"select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,kid as Krec 
                     from Bas_Stock   with(nolock) 
                      where  deleted=0 and sonnum=0  ");
            db.PageSize = param.pageSize;

            // Wrapping the query as derived table y lets the filters below use its aliases, such
            // as Krec and kfullname.
            db.AddSelect(string.Format(@"
                ({0}) y", sql.ToString()), "y.Krec");

            if (!string.IsNullOrEmpty(param.KIds))
            {
                string tempstr = param.excludeKIds ? " not in " : "in";
                // Only entries that parse as long are kept, so the list can go into the SQL text
                // directly; for example "3, 7,abc" becomes "3,7".
                string safeKIds = string.Join(",", param.KIds.Split(',')
                    .Select(k => k.Trim())
                    .Where(k => { long id; return long.TryParse(k, out id); })
                    .ToArray());
                // If no entry survives, -1 stands in so the IN list is never empty, because "in
                // ()" is a SQL syntax error.
                if (safeKIds.Length == 0)
                    safeKIds = "-1";
                db.AddFilter(" y.krec " + tempstr + " (" + safeKIds + ") ");
            }
            if (!string.IsNullOrEmpty(param.keyword))
            {
                db.AddWhereByTextBox("y.kfullname", param.keyword, QueryOperator.Like);
            }


            int rowCount, pageCount;
            // rowCount and pageCount are passed on exactly as the db helper computed them, whereas
            // the later methods recompute pageCount from rowCount.
            DataTable dt = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<KtypeInfo>>()
            {
                data = dt.ToEntitiyList<KtypeInfo>(),
                rowCount = rowCount,
                pageCount = pageCount,
                pageSize = param.pageSize
            };
        }

        /// <summary>
        /// Returns two SELECTs joined by UNION ALL. The first sums ERP stock by product, warehouse
        /// and item for SKUs and storages mapped to this shop, and keeps a row only when the stored
        /// RaldalinStock quantity differs or is missing. The second returns stored rows with
        /// non-zero quantity that no longer have any ERP stock row, and reports them with Qty 0.
        /// For example, stored 5 against ERP 3 gives a row with 3, stored 5 with no ERP row gives
        /// 0, and stored 0 with no ERP row gives nothing. In item codes and names, 'я' is replaced
        /// with '-'.
        /// </summary>
        public override string getAllSkuStockSql(int shopId)
        {
            // A stock row with ItemID 0 matches every relation of its product, while a non-zero
            // ItemID matches only the relation whose ErpColorIds equals it. The inner JOINs drop
            // products or warehouses without a relation for the shop.
            string sql = string.Format(@"SELECT qp.EcShopSkuID,p.usercode as ErpProductNo,p.fullname as ErpProductName,qs.EcShopStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qp.OwnerID,gs.Qty as Qty ,REPLACE(item.UserCode,'я','-') itemUserCode,
                                item.ItemID ItemTypeId,
                                  REPLACE(item.FullName,'я','-')  itemFullName
            FROM (select PID,KID,ItemID,SUM(qty) as qty 
			from Main_GoodsStocks_Qty with(nolock) group by PID,KID,ItemID) gs
            LEFT JOIN Bas_ptype p with(nolock)  on p.pid=gs.pid 
            LEFT JOIN Bas_stock s with(nolock)  on s.kid=gs.kid
            JOIN RaldalinProductRelations qp with(nolock)  on qp.ErpProductID=p.pid and (qp.ErpColorIds=gs.ItemID or gs.ItemID=0) 
            JOIN RaldalinStorageRelations qs with(nolock)  on qs.ErpStorageID=s.kid and qs.shopID=qp.shopID
            left join Bas_PType_Item item with(nolock)  on item.ItemID = qp.ErpColorIds
            left join RaldalinStock gsk with(nolock)  on gsk.EcShopSkuID= qp.EcShopSkuID and gsk.ErpStorageID=gs.KID and gsk.ShopID=qp.shopID
            where  qp.shopID= {0} 
            and (gsk.Qty!=gs.qty or gsk.Qty is null)
            union all
			SELECT qp.EcShopSkuID,p.usercode as ErpProductNo,p.fullname as ErpProductName,qs.EcShopStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qp.OwnerID,0 as Qty ,REPLACE(item.UserCode,'я','-') itemUserCode,
                                item.ItemID ItemTypeId,
                                  REPLACE(item.FullName,'я','-')  itemFullName
            FROM RaldalinStock gsk  with(nolock) 
            LEFT JOIN Bas_ptype p with(nolock)  on p.pid=gsk.ErpProductID 
            LEFT JOIN Bas_Stock s  with(nolock) on s.kid=gsk.ErpStorageID
            LEFT JOIN RaldalinProductRelations qp  with(nolock) on qp.EcShopSkuID=gsk.EcShopSkuID and qp.shopID={0}
            LEFT JOIN RaldalinStorageRelations qs  with(nolock) on qs.ErpStorageID=s.kid and qs.shopID={0}
            left join Bas_PType_Item item with(nolock)  on item.ItemID = qp.ErpColorIds
            LEFT JOIN (select pid,kid,ItemID,SUM(qty) as qty from Main_GoodsStocks_Qty  with(nolock) group by pid,kid,ItemID) gs 
            on gs.pid=p.pid and gs.kid=s.kid and (qp.ErpColorIds=gs.ItemID or gs.ItemID=0)
            where  qp.ErpProductID=p.pid
            and qs.ErpStorageID=s.kid
            and gs.pid is  NULL
            and gsk.qty!=0", shopId);

            return sql;

        }
        
        /// <summary>
        /// Pages the getAllSkuStockSql result keyed on EcShopSkuID, adding a Like filter only for
        /// search fields that are not empty. pageCount is recomputed with pageHelper.getPageCount
        /// from rowCount and the page size.
        /// </summary>
        public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, QueryStockCanParam param)
        {
            int rowCount, pageCount;

            string sql = getAllSkuStockSql(param.shopID);
            sql = string.Format(@"({0}) y", sql.ToString());
            db.PageSize = param.pageSize;
            db.AddSelect(sql, "y.EcShopSkuID");

            if (!string.IsNullOrEmpty(param.ErpProductNo))
            {
                db.AddWhereByTextBox("y.ErpProductNo", param.ErpProductNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(param.ErpProductName))
            {
                db.AddWhereByTextBox("y.ErpProductName", param.ErpProductName, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(param.ErpStorageNo))
            {
                db.AddWhereByTextBox("y.ErpStorageNo", param.ErpStorageNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(param.ErpStorageName))
            {
                db.AddWhereByTextBox("y.ErpStorageName", param.ErpStorageName, QueryOperator.Like);
            }

            List<StockInfo> StockCan_Data = db.GetResultToTable(param.pageCurrent, out rowCount, out pageCount).ToEntitiyList<StockInfo>();

            var result = new PageResult<List<StockInfo>>
            {
                data = StockCan_Data,
                pageSize = param.pageSize,
                rowCount = rowCount,
                pageCount = pageHelper.getPageCount(rowCount, param.pageSize)
            };


            return result;
        }

        public override PageResult<List<StockInfo>> GetUnSyncActualStockTotal(IDataBase db, QueryStockCanParam param)
        {
            var result = new PageResult<List<StockInfo>>
            {
            };


            return result;
        }

        /// <summary>
        /// Lists the stored RaldalinStock rows for one shop, keyed on qsk.id, with their ERP
        /// product, warehouse and item names. Qty here is the stored quantity, returned together
        /// with state, message and timestamps rather than live ERP stock.
        /// </summary>
        public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<StockInfo> StockCan_Data = new List<StockInfo>();

            db.PageSize = pageSize;
            db.AddSelect(@"RaldalinStock qsk with(nolock) 
                LEFT JOIN RaldalinProductRelations qp with(nolock)  on qsk.ecshopskuid=qp.ecshopskuid and qsk.ShopID=qp.shopid
                LEFT JOIN RaldalinStorageRelations qs  with(nolock) on qsk.ErpStorageID=qs.ErpStorageID and qsk.ShopID=qs.shopid
                left join Bas_PType_Item item with(nolock)  on item.ItemID = qp.ErpColorIds
                LEFT JOIN Bas_ptype p  with(nolock) on p.pid = qsk.ErpProductID
                LEFT JOIN Bas_stock s  with(nolock) on s.kid = qsk.ErpStorageID ", "qsk.id");

            db.AddWhere("qsk.shopid", shopID);
            // ColumnNames sets the projection over the joined tables. The LEFT JOINs keep stored
            // rows whose relation or ERP record is gone, with those columns null.
            db.ColumnNames = @"p.Pid as prec ,p.usercode as ErpProductNo,p.fullname as ErpProductName,s.kid as krec,
s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qsk.qty as Qty,qsk.createtime,qsk.updatetime,qsk.msg,qsk.State,REPLACE(item.UserCode,'я','-') itemUserCode,item.ItemID ItemTypeId,REPLACE(item.FullName,'я','-')  itemFullName";


            // Unlike the other list methods, these filters are added without an emptiness check,
            // so the outcome for empty values rests on AddWhereByTextBox.
            db.AddWhereByTextBox("p.usercode", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.fullname", ErpProductName, QueryOperator.Like);
            db.AddWhereByTextBox("s.usercode", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.fullname", ErpStorageName, QueryOperator.Like);
            int pageCount;
            StockCan_Data = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<StockInfo>();


            return StockCan_Data;
        }

        /// <summary>
        /// Looks up the name of the column of type timestamp on Main_GoodsStocks_Qty in the system
        /// catalog and falls back to RaldalinUpdateTime when none is found. The first SELECT (type
        /// 1) sums only stock rows whose column is greater than storageTime, so a product-warehouse
        /// pair where only one item row changed is summed over that row alone. The second SELECT
        /// (type 3) returns stored non-zero quantities with no ERP row as Qty 0. storageTime goes
        /// into the SQL as written, without quotes, so it must already be a literal that compares
        /// with that column.
        /// </summary>
        public override string getTimeStampAllSkuStockSql(IDataBase db, int shopID, string storageTime, int top)
        {

            string timestampName = db.GetString("SELECT a.Name FROM sysCOLUMNs a,systypes b WHERE a.xtype=b.xtype and  a.id =object_id('Main_GoodsStocks_Qty') and b.name = 'timestamp'");

            if (string.IsNullOrWhiteSpace(timestampName))
            {
                timestampName = "RaldalinUpdateTime";
            }

            // A top of 0 means no limit. Otherwise, for example, top=500 yields "top 500", which
            // is placed at {4} and so limits only the second SELECT of the UNION ALL.
            string selecttop = "";
            if (top != 0)
                selecttop = "top " + top.ToString();

            string sql = string.Format(
                @"SELECT qp.EcShopSkuID,p.usercode as ErpProductNo,p.fullname as ErpProductName,qs.EcShopStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qp.OwnerID,sum(gs.Qty) as Qty,1 as type 
            FROM Main_GoodsStocks_Qty gs with(nolock)
            LEFT JOIN Bas_ptype p  with(nolock) on p.pid=gs.pid 
            LEFT JOIN Bas_stock s with(nolock) on s.kid=gs.kid
            LEFT JOIN RaldalinProductRelations qp with(nolock) on qp.ErpProductID=p.pid and (qp.ErpColorIds=gs.ItemID or gs.ItemID=0)  and qp.shopID={0}
            left join Bas_PType_Item item with(nolock)  on item.ItemID = qp.ErpColorIds
            LEFT JOIN RaldalinStorageRelations qs with(nolock) on qs.ErpStorageID=s.kid and qs.shopID={1}
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and {2}>{3}
            GROUP BY qp.EcShopSkuID,qp.OwnerID,p.usercode,p.fullname,qs.EcShopStorageID,s.usercode,s.fullname,item.UserCode, item.ItemID, item.FullName
            UNION ALL
            SELECT {4} qp.EcShopSkuID,p.usercode as ErpProductNo,p.fullname as ErpProductName,qs.EcShopStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qp.OwnerID,0 as Qty,3 as type 
            FROM RaldalinStock gsk with(nolock) 
            LEFT JOIN Bas_ptype p with(nolock) on p.pid=gsk.ErpProductID 
            LEFT JOIN Bas_stock s with(nolock) on s.kid=gsk.ErpStorageID
            LEFT JOIN RaldalinProductRelations qp with(nolock) on qp.ecshopskuid=gsk.ecshopskuid and qp.shopID={5}
            left join Bas_PType_Item item with(nolock)  on item.ItemID = qp.ErpColorIds
            LEFT JOIN RaldalinStorageRelations qs with(nolock) on qs.ErpStorageID=s.kid and qs.shopID={6}
            LEFT JOIN Main_GoodsStocks_Qty gs with(nolock) on gs.pid=p.pid and gs.kid=s.kid and (qp.ErpColorIds=gs.ItemID or gs.ItemID=0)
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and gs.pid is NULL
            and gsk.qty!=0
            GROUP BY qp.EcShopSkuID,qp.OwnerID,p.usercode,p.fullname,qs.EcShopStorageID,s.usercode,s.fullname,item.UserCode , item.ItemID, item.FullName",
                shopID,
                shopID,
                timestampName,
                storageTime,
                selecttop,
                shopID,
                shopID);

            return sql;
        }

        /// <summary>
        /// Returns the same filtered, paged getAllSkuStockSql rows as GetActualStockCan, but takes
        /// loose arguments, returns only the list and gives the total through rowCount.
        /// </summary>
        public override List<StockInfo> GetStockCan(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, string StorageTime, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<StockInfo> StockCan_Data = new List<StockInfo>();
            int pageCount;

            string sql = getAllSkuStockSql(shopID);
            sql = string.Format(@"({0}) y", sql);
            db.PageSize = pageSize;
            db.AddSelect(sql, "y.EcShopSkuID");

            if (!string.IsNullOrEmpty(ErpProductNo))
            {
                db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpProductName))
            {
                db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpStorageNo))
            {
                db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpStorageName))
            {
                db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName, QueryOperator.Like);
            }

            StockCan_Data = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<StockInfo>();

            return StockCan_Data;
        }

        /// <summary>
        /// Lists ERP stock summed per product, warehouse and item where the product has no relation
        /// for this shop or the warehouse has none. The product relation is joined on the product
        /// alone, ignoring items, so a product with a relation for any item counts as mapped. Item
        /// columns come from the relation's ErpColorIds, so they are null when the product has no
        /// relation.
        /// </summary>
        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<StockInfo> StockCan_Data = new List<StockInfo>();

            db.PageSize = pageSize;
            db.AddSelect(@"Main_GoodsStocks_Qty gs with(nolock)
                LEFT JOIN Bas_ptype p with(nolock) on p.pid = gs.pid
                LEFT JOIN Bas_stock s with(nolock) on s.kid = gs.kid
                LEFT JOIN RaldalinProductRelations qp with(nolock) on qp.ErpProductID = p.pid and qp.shopID=" + shopID.ToString() + @"
                left join Bas_PType_Item item with(nolock)  on item.ItemID = qp.ErpColorIds
                LEFT JOIN RaldalinStorageRelations qs with(nolock) on qs.ErpStorageID = s.kid and qs.shopID=" + shopID.ToString(), "p.pid");

            // AddFilter is used because this condition is an OR of two NULL tests rather than a
            // single column comparison.
            db.AddFilter("(qp.EcShopSkuID is NULL or qs.EcShopStorageID is NULL)");
            // Group has to list every column in ColumnNames that is not aggregated, so that
            // sum(gs.Qty) is valid SQL.
            db.Group = "p.pid,p.usercode,p.fullname,s.kid,s.usercode,s.fullname,item.UserCode,item.ItemID,item.FullName";
            db.ColumnNames = @"p.Pid as Prec ,p.usercode as ErpProductNo,p.fullname as ErpProductName,s.kid as Krec,
s.usercode as ErpStorageNo,s.fullname as ErpStorageName,sum(gs.Qty) as Qty ,REPLACE(item.UserCode,'я','-') itemUserCode,item.ItemID ItemTypeId, REPLACE(item.FullName,'я','-')  itemFullName";

            db.AddWhereByTextBox("p.usercode", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.fullname", ErpProductName, QueryOperator.Like);
            db.AddWhereByTextBox("s.usercode", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.fullname", ErpStorageName, QueryOperator.Like);
            int pageCount;
            StockCan_Data = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<StockInfo>();

            return StockCan_Data;
        }
        #endregion


        /// <summary>
        /// Reads the item id from extParam["itemid"] with Convert.ToInt64, so the value must
        /// convert to a 64-bit integer. It then runs stored procedure Web_StockGoodsNumber, putting
        /// warehouse, product, item and stypeid into the text at fixed positions among constant
        /// arguments.
        /// </summary>
        protected override DataTable GetGoodsBatch(IDataBase db, QueryGoodsBatchParam param)
        {
            long itemId = Convert.ToInt64(param.extParam["itemid"]);
            string sql = $@"exec Web_StockGoodsNumber 2,{param.ktypeId},{param.ptypeId},
                                                        0,11,'',
                                                        0,0,{itemId},
                                                        0,{param.stypeid},0,
                                                        '',1";
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// Builds every pair of a leaf, non-deleted warehouse and a leaf product, left-joins the
        /// ERP stock rows and the shop's relations, and pages the result keyed on the listed y
        /// columns. For example, 2 warehouses and 3 products give 6 pairs, and a pair with two
        /// stock rows gives two result rows. A pair with no stock row still appears, with Qty and
        /// Price 0 and null batch fields.
        /// </summary>
        public override PageResult<List<ErpStockInfo>> GetStockPageList(IDataBase db, QueryPageParam query)
        {
            int pageCount, rowCount;

            string filter = "1=1";

            #region Filter
            string ecSkus;
            string skus;
            string ecStocks;
            string stocks;
            string sku_table = "";

            // Each list is split on commas and handed to the db as a table parameter under its own
            // name, so the codes are never pasted into the SQL text.
            if (query.dicWhere.TryGetValue("ecSkus", out ecSkus) && !string.IsNullOrWhiteSpace(ecSkus))
            {
                RaldalinTableParamHelper.addRaldalinParamTable(db, ecSkus.Split(',').ToList(), "ecId", "RaldalinTableParam_ecSkus");
                // ecSkus and ecStockNo filter relation columns in the outer WHERE, so pairs
                // without a matching relation are dropped.
                filter += " and e.EcShopSkuNo in (select ecId from @RaldalinTableParam_ecSkus) ";
            }
            if (query.dicWhere.TryGetValue("ecStockNo", out ecStocks) && !string.IsNullOrWhiteSpace(ecStocks))
            {
                RaldalinTableParamHelper.addRaldalinParamTable(db, ecStocks.Split(',').ToList(), "ecId", "RaldalinTableParam_ecStockNo");
                filter += " and d.EcShopStorageNo in (select ecId from @RaldalinTableParam_ecStockNo) ";
            }

            if (query.dicWhere.TryGetValue("skus", out skus) && !string.IsNullOrWhiteSpace(skus))
            {
                RaldalinTableParamHelper.addRaldalinParamTable(db, skus.Split(',').ToList(), "ecId", "RaldalinTableParam_skus");
                // skus and stockNo go into sku_table, inside the inner select, because c.UserCode
                // and b.UserCode exist only there. They shrink the product-warehouse set before
                // any join.
                sku_table += " and c.UserCode in (select ecId from @RaldalinTableParam_skus) ";
            }
            if (query.dicWhere.TryGetValue("stockNo", out stocks) && !string.IsNullOrWhiteSpace(stocks))
            {
                RaldalinTableParamHelper.addRaldalinParamTable(db, stocks.Split(',').ToList(), "ecId", "RaldalinTableParam_stockNo");
                sku_table += " and b.UserCode in (select ecId from @RaldalinTableParam_stockNo) ";
            }

            #endregion
            string sql = $@"SELECT p.PID skuid,p.UserCode skuCode,p.FullName skuName,e.EcShopSkuID ecSkuId,e.EcShopSkuNo ecSkuCode,e.EcShopSkuName ecSkuName,
p.KID stockId,p.kusercode stockNo,p.kfullname stockName,d.EcShopStorageID ecStockId,d.EcShopStorageNo ecstockNo,d.EcShopStorageName ecStockName,
isnull(a.Qty,0) as Qty,isnull(a.CostPrice,0) as Price,a.GoodsNumber as JobNumber,a.ProduceDate productionDate,a.ValidDate effectivePeriod
FROM  (select b.KID,b.UserCode as KUserCode,b.FullName as KFullName,c.* 
from Bas_stock b,Bas_ptype c 
where b.sonnum=0 and c.sonnum=0 and b.deleted=0 {sku_table}) p 
left join Main_GoodsStocks_Qty a on a.PID = p.PID and a.KID = p.KID
LEFT JOIN RaldalinProductRelations e on e.ErpProductID=p.pid and e.shopID={query.shopId} 
LEFT JOIN RaldalinStorageRelations d on d.ErpStorageID=p.kid and d.shopID={query.shopId} 
where {filter} ";
            sql = $"({sql}) y";
            db.PageSize = query.pageSize;
            db.AddSelect(sql, "y.skuid,y.stockId,y.ecSkuId,y.ecStockId,y.JobNumber,y.productionDate,y.effectivePeriod");
            var list = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<ErpStockInfo>();

            var result = new PageResult<List<ErpStockInfo>>
            {
                data = list,
                pageSize = query.pageSize,
                rowCount = rowCount,
                pageCount = pageHelper.getPageCount(rowCount, query.pageSize)
            };
            return result;
        }
    }
}

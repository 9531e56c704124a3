/*
 * Compares Kingdee on-hand inventory with the stock recorded for a shop, and returns paged lists
 * of differing quantities, stored stock records, and inventory that cannot be matched. On-hand
 * quantity is the sum of t_cc_inventory.FQty per item and warehouse. The relation tables in
 * raldalin_sys_data link ERP items to shop SKUs and ERP warehouses to shop storages. Every method
 * sets PageSize and the source on the shared IDataBase, adds its filters, and then calls
 * GetResultToTable.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunSMBV90
{
    /// <summary>
    /// 库存
    /// </summary>
    public class Stock : global::RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunV70.Stock
    {
        /// <summary>
        /// 实际数据库库存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param">查询条件（商品、仓库、店铺及分页）</param>
        /// <returns></returns>
        public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, QueryStockCanParam param)
        {
            // Each non-empty field registers a parameter wrapped in % for a contains-match and
            // appends a clause that uses it. The parameters must be on db before the query runs.
            int shopID = param.shopID;
            StringBuilder filterString = new StringBuilder();
            if (!string.IsNullOrEmpty(param.ErpProductNo))
            {
                db.AddInParam("ErpProductNo", "%" + param.ErpProductNo + "%");
                filterString.Append(" and p.FNumber like @ErpProductNo");
            }
            if (!string.IsNullOrEmpty(param.ErpProductName))
            {
                db.AddInParam("ErpProductName", "%" + param.ErpProductName + "%");
                filterString.Append(" and p.FName like @ErpProductName");
            }
            if (!string.IsNullOrEmpty(param.ErpStorageNo))
            {
                db.AddInParam("ErpStorageNo", "%" + param.ErpStorageNo + "%");
                filterString.Append(" and s.FNumber like @ErpStorageNo");
            }
            if (!string.IsNullOrEmpty(param.ErpStorageName))
            {
                db.AddInParam("ErpStorageName", "%" + param.ErpStorageName + "%");
                filterString.Append(" and s.FName like @ErpStorageName");
            }
            string RaldalinDataBaseName = "raldalin_sys_data..";

            // Products and storages are joined only on shopId, so each linked product pairs with
            // each linked storage. For example, 3 products and 2 storages give 6 rows. A pair with
            // no inventory counts as 0. Rows are kept when the recorded RaldalinStock quantity
            // differs from that total or is missing. For example, a recorded 10 against no
            // inventory compares 10 with 0 and is listed. RowKey gives each row a unique paging
            // key.
            string sql = string.Format(
                @"
            SELECT 
                qp.EcShopSkuID,
                p.FNumber as ErpProductNo,
                p.FName as ErpProductName,
                qp.OwnerID,
                qs.EcShopStorageID,
                s.FNumber as ErpStorageNo,
                s.FName as ErpStorageName,
                isnull(gs.Qty,0) as Qty,
                1 as type,
                ROW_NUMBER() OVER (ORDER BY qp.EcShopSkuID, qs.EcShopStorageID, p.FItemID, s.FItemID) as RowKey 
            FROM {0}RaldalinProductRelations qp
            inner join {1}RaldalinStorageRelations qs on qp.shopId=qs.shopId
            inner JOIN t_ICItem p on qp.ErpProductID=p.FItemID
            inner JOIN t_Stock s on qs.ErpStorageID=s.FItemID
            left join
            (
              select FItemID,FStockID,SUM(Fqty) as qty 
			  from t_cc_inventory group by FItemID,FStockID
			) gs on gs.FItemID=p.FItemID and gs.FStockID=s.FItemID
            left join {2}RaldalinStock gsk on gsk.ErpProductID=p.FItemID and gsk.ErpStorageID=s.FItemID and gsk.EcShopSkuID=qp.EcShopSkuID and gsk.ShopID={3}
            where qp.shopID={4} and qs.shopID={5}
            and (gsk.Qty!=isnull(gs.qty,0) or gsk.Qty is null){6}",
            RaldalinDataBaseName, RaldalinDataBaseName, RaldalinDataBaseName, shopID, shopID, shopID, filterString.ToString());
            
            // The query is wrapped as y and paged on RowKey.
            db.AddSelect("(" + sql + ")y", "y.RowKey");
            db.PageSize = param.pageSize;
            int recordCount, totalPageNumber;

            DataTable dt = db.GetResultToTable(param.pageCurrent, out recordCount, out totalPageNumber);
            // pageCount is computed by pageHelper.getPageCount from recordCount and the page size.
            return new PageResult<List<StockInfo>>
            {
                data = dt.ToEntitiyList<StockInfo>(),
                rowCount = recordCount,
                pageSize = param.pageSize,
                pageCount = pageHelper.getPageCount(recordCount, param.pageSize)
            };
        }

        /// <summary>
        /// 获取无法更新的Erp库存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpProductNo">Qct商品编号</param>
        /// <param name="ErpProductName">Qct商品名称</param>
        /// <param name="ErpStorageNo">Qct仓库编号</param>
        /// <param name="ErpStorageName">Qct仓库名称</param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent">分页的第几页</param>
        /// <param name="pageSize">一页显示的数量</param>
        /// <returns></returns>
        public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Starts from the shop's RaldalinStock records and left joins the relations and ERP
            // tables. A record whose item or warehouse no longer exists still appears, with NULL
            // number and name. Such rows are dropped once any text filter is given, because a LIKE
            // on NULL does not match. Rows are paged on qsk.id.
            List<StockInfo> canDataList = new List<StockInfo>();
            db.PageSize = pageSize;
            db.AddSelect("raldalin_sys_data..RaldalinStock qsk\r\n            LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on qsk.ErpProductID=qp.ErpProductID and qsk.ShopID=qp.shopid\r\n            LEFT JOIN raldalin_sys_data..RaldalinStorageRelations qs on qsk.ErpStorageID=qs.ErpStorageID and qsk.ShopID=qs.shopid\r\n            LEFT JOIN t_ICItem p on p.FItemID = qsk.ErpProductID\r\n            LEFT JOIN t_Stock s on s.FItemID = qsk.ErpStorageID ", "qsk.id");
            db.AddWhere("qsk.shopid", shopID);
            // ColumnNames replaces the select list, and its aliases must match StockInfo
            // properties for ToEntitiyList to fill them.
            db.ColumnNames = @"p.FItemID as prec ,p.FNumber as ErpProductNo,p.FName as ErpProductName,s.FItemID as krec,
            s.FNumber as ErpStorageNo,s.FName as ErpStorageName,qsk.qty as Qty,qsk.createtime,qsk.updatetime,qsk.msg,qsk.State,qsk.ErpCostPrice";
            if (!string.IsNullOrEmpty(ErpProductNo)) { db.AddWhereByTextBox("p.FNumber", ErpProductNo, QueryOperator.Like); }
            if (!string.IsNullOrEmpty(ErpProductName)) { db.AddWhereByTextBox("p.FName", ErpProductName, QueryOperator.Like); }
            if (!string.IsNullOrEmpty(ErpStorageNo)) { db.AddWhereByTextBox("s.FNumber", ErpStorageNo, QueryOperator.Like); }
            if (!string.IsNullOrEmpty(ErpStorageName)) { db.AddWhereByTextBox("s.FName", ErpStorageName, QueryOperator.Like); }

            int totalPageNumber;
            // rowCount is passed straight to the caller as the total number of matching records.
            canDataList = db.GetResultToTable(pageCurrent, out rowCount, out totalPageNumber).ToEntitiyList<StockInfo>();
            return canDataList;
        }

        /// <summary>
        /// 获取无法导入OR无法更新的ERP库存列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpProductNo">ERP商品编号</param>
        /// <param name="ErpProductName">ERP商品名称</param>
        /// <param name="ErpStorageNo">ERP仓库货位编号</param>
        /// <param name="ErpStorageName">ERP仓库货位名称</param>
        /// <param name="pageCurrent">分页的第几页</param>
        /// <param name="pageSize">一页显示的数量</param>
        /// <returns></returns>
        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<StockInfo> canDataList = new List<StockInfo>();
            // Every item-warehouse inventory total is considered, including totals of zero,
            // whether or not it is linked to the shop.
            db.PageSize = pageSize;
            // Paging key is gs.RowKey, one value per item and warehouse row.
            db.AddSelect(string.Format(@"(select FItemID,FStockID,SUM(FQty) as Qty,ROW_NUMBER() OVER (ORDER BY FItemID,FStockID) as RowKey from t_cc_inventory group by FItemID,FStockID) gs 
                LEFT JOIN t_ICItem p on p.FItemID = gs.FItemID
                LEFT JOIN t_Stock s on s.FItemID = gs.FStockID
                LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID = p.FItemID and qp.shopID={1}
                LEFT JOIN {2}RaldalinStorageRelations qs on qs.ErpStorageID = s.FItemID and qs.shopID={3}", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID), "gs.RowKey");
            // A row is listed when either link is missing. For example, an item linked to a SKU in
            // a warehouse with no storage relation still appears.
            db.AddFilter("(qp.EcShopSkuID is NULL or qs.EcShopStorageID is NULL)");
            // Prec and Krec expose the ERP item and warehouse IDs, and gs.Qty is the summed
            // inventory quantity.
            db.ColumnNames = @"p.FItemID as Prec ,p.FNumber as ErpProductNo,p.FName as ErpProductName,s.FItemID as Krec,
            s.FNumber as ErpStorageNo,s.FName as ErpStorageName,gs.Qty as Qty";
            if (!string.IsNullOrEmpty(ErpProductNo)) { db.AddWhereByTextBox("p.FNumber", ErpProductNo, QueryOperator.Like); }
            if (!string.IsNullOrEmpty(ErpProductName)) { db.AddWhereByTextBox("p.FName", ErpProductName, QueryOperator.Like); }
            if (!string.IsNullOrEmpty(ErpStorageNo)) { db.AddWhereByTextBox("s.FNumber", ErpStorageNo, QueryOperator.Like); }
            if (!string.IsNullOrEmpty(ErpStorageName)) { db.AddWhereByTextBox("s.FName", ErpStorageName, QueryOperator.Like); }

            int totalPageNumber;
            // rowCount is filled from the paged query and returned through the out parameter.
            canDataList = db.GetResultToTable(pageCurrent, out rowCount, out totalPageNumber).ToEntitiyList<StockInfo>();
            return canDataList;
        }


    }
}

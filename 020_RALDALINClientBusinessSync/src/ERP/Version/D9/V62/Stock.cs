/*
 * Implements the stock interface for one ERP schema by building SQL over the ERP tables
 * (PD_GoodsStock, BD_Goods, BD_Whs) joined to the per-shop link tables (RaldalinProductRelations,
 * RaldalinStorageRelations, RaldalinStock, RaldalinStorageFail). Most listing methods configure
 * the shared IDataBase query builder step by step and then call GetResultToTable: PageSize,
 * AddSelect, filters, then ColumnNames. The state they build lives on that db object, so every
 * setup call must come before the final execute. Stock sync rows come from two SQL builders, one
 * incremental by timestamp and one full difference against the RaldalinStock snapshot. The three
 * batch lookups share one batch query and one row mapper and differ only in how they pick the row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.D9.V62
{
    /// <summary>
    /// 库存处理接口
    /// </summary>
    public class Stock : IStock
    {
        /// <summary>
        /// 获取所有关联库存同步列表
        /// </summary>
        /// <returns></returns>
        public override List<UpdateStockParam> GetAllSkuStock(IDataBase db, int shopID, string storageTime, int top = 0)
        {
            // The empty list is replaced by whatever GetEntityList returns, so the result is
            // exactly the rows of the generated SQL.
            List<UpdateStockParam> list = new List<UpdateStockParam>();
            // Uses the timestamp-based SQL, so only stock changed after storageTime and stale
            // snapshot rows come back; top 0 leaves out the TOP clause entirely.
            string sql = getTimeStampAllSkuStockSql(shopID,storageTime,top);
            list = db.GetEntityList<UpdateStockParam>(sql);
            return list;
        }
        /// <summary>
        /// Virtual so a derived version can swap the SQL; all five placeholders receive the same
        /// shopId. GetStockCan wraps this text as a derived table, so the column aliases here
        /// become the filterable columns there.
        /// </summary>
        public virtual string getAllSkuStockSql(int shopId)
        {
            // The first branch returns linked goods and warehouse pairs whose summed ERP quantity
            // differs from the RaldalinStock snapshot, or that have no snapshot yet. The second
            // branch returns snapshot pairs with no stock row left and a non-zero snapshot,
            // reporting Qty 0. For example, a snapshot of 5 with the stock row gone yields one row
            // with Qty 0. A snapshot of 5 with ERP stock of 3 plus 4 yields Qty 7.
            return string.Format(@"SELECT qp.EcShopSkuID,p.GoodsNo as ErpProductNo,p.GoodsName as ErpProductName,qs.EcShopStorageID,s.WhsNO as ErpStorageNo,s.WhsName as ErpStorageName,qp.OwnerID,gs.Qty as Qty 
            FROM (select GoodsID,WhsID,SUM(qty) as qty from PD_GoodsStock group by GoodsID,WhsID) gs
            LEFT JOIN BD_Goods p on p.GoodsID=gs.GoodsID 
            LEFT JOIN BD_Whs s on s.WhsID=gs.WhsID
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.GoodsID and qp.shopID={0}
            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.WhsID and qs.shopID={1}
            left join RaldalinStock gsk on gsk.ErpProductID=p.GoodsID and gsk.ErpStorageID=s.WhsID and gsk.ShopID={2}
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and (gsk.Qty!=gs.qty or gsk.Qty is null)
            union all
			SELECT qp.EcShopSkuID,p.GoodsNo as ErpProductNo,p.GoodsName as ErpProductName,qs.EcShopStorageID,s.WhsNO as ErpStorageNo,s.WhsName as ErpStorageName,qp.OwnerID,0 as Qty 
            FROM RaldalinStock gsk 
            LEFT JOIN BD_Goods p on p.GoodsID=gsk.ErpProductID 
            LEFT JOIN BD_Whs s on s.WhsID=gsk.ErpStorageID
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.GoodsID and qp.shopID={3}
            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.WhsID and qs.shopID={4}
            LEFT JOIN (select GoodsID,WhsID,SUM(qty) as qty from PD_GoodsStock group by GoodsID,WhsID) gs 
            on gs.GoodsID=p.GoodsID and gs.WhsID=s.WhsID
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and gs.GoodsID is  NULL
            and gsk.qty!=0", shopId, shopId, shopId, shopId, shopId);
        }

        /// <summary>
        /// 增量获取库存的方法
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="storageTime"></param>
        /// <returns></returns>
        public virtual string getTimeStampAllSkuStockSql(int shopID ,string storageTime,int top)
        {
            // The first branch (type 1) sums stock per linked SKU and warehouse for rows changed
            // after the timestamp. The second branch (type 3) sends Qty 0 for pairs still recorded
            // in RaldalinStock with a non-zero quantity but with no PD_GoodsStock row left. This
            // lets the shop zero out stock that disappeared from the ERP.
            string sql = @"SELECT qp.EcShopSkuID,p.GoodsNo as ErpProductNo,p.GoodsName as ErpProductName,qs.EcShopStorageID,s.WhsNO as ErpStorageNo,s.WhsName as ErpStorageName,qp.OwnerID,sum(gs.Qty) as Qty,1 as type 
            FROM PD_GoodsStock gs 
            LEFT JOIN BD_Goods p on p.GoodsID=gs.GoodsID 
            LEFT JOIN BD_Whs s on s.WhsID=gs.WhsID
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.GoodsID and qp.shopID={0}
            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.WhsID and qs.shopID={0}
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and RaldalinUpdateTime>{2}
            GROUP BY qp.EcShopSkuID,qp.OwnerID,p.GoodsNo,p.GoodsName,qs.EcShopStorageID,s.WhsNO,s.WhsName
            UNION ALL
            SELECT {1} qp.EcShopSkuID,p.GoodsNo as ErpProductNo,p.GoodsName as ErpProductName,qs.EcShopStorageID,s.WhsNO as ErpStorageNo,s.WhsName as ErpStorageName,qp.OwnerID,0 as Qty,3 as type FROM RaldalinStock gsk 
            LEFT JOIN BD_Goods p on p.GoodsID=gsk.ErpProductID 
            LEFT JOIN BD_Whs s on s.WhsID=gsk.ErpStorageID
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.GoodsID and qp.shopID={0}
            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.WhsID and qs.shopID={0}
            LEFT JOIN PD_GoodsStock gs on gs.GoodsID=p.GoodsID and gs.WhsID=s.WhsID
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and gs.GoodsID is NULL
            and gsk.qty!=0
            GROUP BY qp.EcShopSkuID,qp.OwnerID,p.GoodsNo,p.GoodsName,qs.EcShopStorageID,s.WhsNO,s.WhsName";
            // Stays empty when top is 0, so the placeholder vanishes and the SELECT is unlimited.
            string topsql = "";
            if(top != 0)
            {
                // Any non-zero value is inserted as written, e.g. top 50 gives "top 50" in front
                // of the column list.
                topsql = "top "+ top.ToString();
            }
            // 时间戳只允许十六进制/数字字符
            storageTime = new string((storageTime ?? "").Where(c => Uri.IsHexDigit(c) || c == 'x' || c == 'X').ToArray());
            // {0} is the shop ID for both relation joins in both branches. {1} is the optional TOP
            // clause, which sits only in the second SELECT of the union. {2} is the filtered
            // timestamp compared with RaldalinUpdateTime in the first branch.
            return string.Format(sql, shopID, topsql,storageTime);
        }


        /// <summary>
        /// 根据条件获取仓库关联关系 
        /// </summary>
        /// <param name="db"></param>
        /// <param name="EcShopStorageNo">仓库编号</param>
        /// <param name="EcShopStorageName">仓库名称</param>
        /// <param name="RelationsType">0 所有1已关联 2未关联</param>
        /// <param name="StypeType">仓库类型 0所有</param>
        /// <param name="shopID">店铺ID</param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName,string RelationsType, string StypeType,int shopID, int pageCurrent,
            int pageSize, out int rowCount)
        {
            // Page size must be set on the builder before GetResultToTable, which pages by it.
            db.PageSize = pageSize;
            // The shop ID sits in the join condition rather than in a WHERE, so warehouses without
            // a link for this shop still appear with null qs columns; the RelationsType filters
            // below depend on that.
            db.AddSelect("BD_Whs s LEFT JOIN RaldalinStorageRelations qs on s.WhsID=qs.ErpStorageID and qs.shopID=" + shopID, "s.WhsID");
            // Restricts the list to BD_Whs rows with Stt=1, the same condition GetStorageCanNot
            // uses for its warehouse checks.
            db.AddFilter("Stt=1");
            // "1" keeps linked warehouses and "2" keeps unlinked ones; any other value, including
            // "0" or null, adds no filter and lists both.
            if (RelationsType == "1")
            {
                db.AddFilter("qs.ID is not null");
            }else if (RelationsType == "2")
            {
                db.AddFilter("qs.ID is null");
            }
            
            // Aliases map the ERP columns onto RaldalinStorageRelations properties for
            // ToEntitiyList; for unlinked warehouses the qs fields (ID, EcShopStorageID,
            // CreateTime and so on) stay null.
            db.ColumnNames = @"qs.ID,qs.EcShopStorageID,qs.EcShopStorageNo,qs.EcShopStorageName,qs.IsEcDelete,s.WhsID as ErpStorageID,
s.WhsNO as ErpStorageNo,s.WhsName as ErpStorageName,qs.CreateTime";
            // The EcShopStorageNo and EcShopStorageName arguments are matched against the ERP
            // warehouse number and name (s.WhsNO, s.WhsName), not against relation columns.
            db.AddWhereByTextBox("s.WhsNO", EcShopStorageNo, QueryOperator.LikeFormat);
            db.AddWhereByTextBox("s.WhsName", EcShopStorageName, QueryOperator.LikeFormat);
            // The column count output is required by GetResultToTable but not used; rowCount
            // receives the total match count for paging.
            int dt1ColumnCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out dt1ColumnCount).ToEntitiyList<RaldalinStorageRelations>();
        }

        /// <summary>
        /// 获取可上架库存（ERP上的库存）关联的数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpProductNo">ERP商品编号</param>
        /// <param name="ErpProductName">ERP商品名称</param>
        /// <param name="ErpStorageNo">ERP仓库编号</param>
        /// <param name="ErpStorageName">ERP仓库名称</param>
        /// <param name="StorageTime">库存时间</param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<StockInfo> GetStockCan(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName,string StorageTime, int shopID,int pageCurrent,
            int pageSize, out int rowCount)
        {
            // Wrapping the full-difference SQL as derived table y lets the filters below refer to
            // its aliases such as ErpProductNo, which a WHERE on the inner union could not.
            int dt1ColumnCount;
            string sql = getAllSkuStockSql(shopID);
            sql = string.Format("({0}) y", sql);
            db.PageSize = pageSize;
            // Rows are keyed on y.EcShopSkuID, the linked shop SKU that every row of both union
            // branches carries.
            db.AddSelect(sql, "y.EcShopSkuID");

            // Each text filter is added only when its value is non-empty, so blank search fields
            // leave the result unfiltered on that column.
            if(!string.IsNullOrEmpty(ErpProductNo))
            {
                db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.LikeFormat);
            }

            if(!string.IsNullOrEmpty(ErpProductName))
            {
                db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.LikeFormat);
            }

            if(!string.IsNullOrEmpty(ErpStorageNo))
            {
                db.AddWhereByTextBox("y.ErpStorageNo",ErpStorageNo, QueryOperator.LikeFormat);
            }

            if(!string.IsNullOrEmpty(ErpStorageName))
            {
                db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName, QueryOperator.LikeFormat);
            }

           return db.GetResultToTable(pageCurrent, out rowCount, out dt1ColumnCount).ToEntitiyList<StockInfo>();
        }

        /// <summary>
        /// 获取实际库存（ERP上的库存）关联的数据
        /// </summary>
        /// <returns></returns>
        public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db ,QueryStockCanParam param)
        {
            // Stays empty when no SKU IDs are given, and the stored procedure receives an empty
            // string.
            string skuIdStr = "";
            if (!string.IsNullOrEmpty(param.EcshopSkuIds)) {
                // The comma-separated text is parsed to integers and rejoined, so the procedure
                // sees only the values ToInt32List returns, joined by commas.
                var intSkuIds = param.EcshopSkuIds.ToInt32List(new char[] { ',' });
                if (intSkuIds != null && intSkuIds.Any()) {
                    skuIdStr = intSkuIds.ToJoinString<int>(',');
                }

            }

            // All eight parameters are registered on db before the procedure call, which consumes
            // them; names must match the procedure's parameter names.
            db.AddInParam("shopId", param.shopID);
            db.AddInParam("EcShopSkuIDs", skuIdStr);
            db.AddInParam("ErpProductNo", param.ErpProductNo);
            db.AddInParam("ErpProductName", param.ErpProductName);
            db.AddInParam("ErpStorageNo", param.ErpStorageNo);
            db.AddInParam("ErpStorageName", param.ErpStorageName);
            db.AddInParam("pageIndex", param.pageCurrent);
            db.AddInParam("pageSize", param.pageSize);

            // The procedure is expected to return the page rows in table 0 and the total count in
            // the first cell of table 1.
            DataSet ds = db.GetDataSetByProc("Raldalin_GetUnSyncActualStock");
            // A null result or no tables raises BusinessException with code -1 instead of
            // returning an empty page.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) {
                throw new BusinessException("存储过程Qct_GetUnSyncActualStock执行失败",-1);
            }

            var dt = ds.Tables[0];
            // The total is read as text from table 1 and falls back to 0 through ToInt32IfNull.
            var rowcount = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            var result = dt.ToEntitiyList<StockInfo>();

            // pageCount is derived by pageHelper from the total and the requested page size, not
            // taken from the procedure.
            return new PageResult<List<StockInfo>>() {
                data = result,
                pageSize = param.pageSize,
                rowCount = rowcount,
                pageCount = pageHelper.getPageCount(rowcount,param.pageSize)
            };
        }

        /// <summary>
        ///  获取可上架库存（ERP上的库存）没关联的数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpProductNo">ERP商品编号</param>
        /// <param name="ErpProductName">ERP商品名称</param>
        /// <param name="ErpStorageNo">ERP仓库编号</param>
        /// <param name="ErpStorageName">ERP仓库名称</param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID,  int pageCurrent,
            int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            // Starts from ERP stock rows and joins both link tables for this shop; the shop ID is
            // in the join conditions so missing links show as nulls.
            db.AddSelect("PD_GoodsStock gs \r\n" +
"LEFT JOIN BD_Goods p on p.GoodsID = gs.GoodsID\r\n" +
"LEFT JOIN BD_Whs s on s.WhsID = gs.WhsID\r\n" +
"LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID = p.GoodsID and qp.shopID=" + shopID +
"\r\nLEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID = s.WhsID and qs.shopID=" + shopID, "p.GoodsID");

            // A row counts as unlinked when either the product or the warehouse has no link; e.g.
            // a linked product in an unlinked warehouse still appears here.
            db.AddFilter("(qp.EcShopSkuID is NULL or qs.EcShopStorageID is NULL)");
            // Grouping per goods and warehouse merges several PD_GoodsStock rows into one, so rows
            // of 3 and 4 for the same pair give Qty 7.
            db.Group = "p.GoodsID,p.GoodsNo,p.GoodsName,s.WhsID,s.WhsNO,s.WhsName";
            // Prec and Krec carry the ERP goods and warehouse IDs; Qty is the summed ERP quantity,
            // not a snapshot value.
            db.ColumnNames = @"p.GoodsID as Prec ,p.GoodsNo as ErpProductNo,p.GoodsName as ErpProductName,s.WhsID as Krec,
s.WhsNO as ErpStorageNo,s.WhsName as ErpStorageName,sum(gs.Qty) as Qty";

            db.AddWhereByTextBox("p.GoodsNo", ErpProductNo, QueryOperator.LikeFormat);
            db.AddWhereByTextBox("p.GoodsName", ErpProductName, QueryOperator.LikeFormat);
            db.AddWhereByTextBox("s.WhsNO", ErpStorageNo, QueryOperator.LikeFormat);
            db.AddWhereByTextBox("s.WhsName", ErpStorageName, QueryOperator.LikeFormat);
            int dt1ColumnCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out dt1ColumnCount).ToEntitiyList<StockInfo>();
        }

        /// <summary>
        ///  获取可上架库存（ERP上的库存）已关联的数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpProductNo">ERP商品编号</param>
        /// <param name="ErpProductName">ERP商品名称</param>
        /// <param name="ErpStorageNo">ERP仓库编号</param>
        /// <param name="ErpStorageName">ERP仓库名称</param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent,
           int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            // Reads from the RaldalinStock snapshot, joining the link tables on the snapshot's own
            // ShopID so each row matches links of the same shop.
            db.AddSelect(@"RaldalinStock qsk
LEFT JOIN RaldalinProductRelations qp on qsk.ErpProductID=qp.ErpProductID and qsk.ShopID=qp.shopid
LEFT JOIN RaldalinStorageRelations qs on qsk.ErpStorageID=qs.ErpStorageID and qsk.ShopID=qs.shopid
LEFT JOIN BD_Goods p on p.GoodsID = qsk.ErpProductID
LEFT JOIN BD_Whs s on s.WhsID = qsk.ErpStorageID ", "qsk.id");

            // Both links must still exist, so snapshot rows whose product or warehouse link was
            // removed drop out.
            db.AddFilter("qp.EcShopSkuID is not NULL");
            db.AddFilter("qs.EcShopStorageID is not NULL");
            // Restricts the snapshot to the requested shop.
            db.AddWhere("qsk.shopid", shopID);

            // Qty here is the stored snapshot quantity together with its times, msg and State, not
            // the live ERP stock.
            db.ColumnNames = @"p.GoodsID as prec ,p.GoodsNo as ErpProductNo,p.GoodsName as ErpProductName,s.WhsID as krec,
s.WhsNO as ErpStorageNo,s.WhsName as ErpStorageName,qsk.qty as Qty,qsk.createtime,qsk.updatetime,qsk.msg,qsk.State";
            db.AddWhereByTextBox("p.GoodsNo", ErpProductNo, QueryOperator.LikeFormat);
            db.AddWhereByTextBox("p.GoodsName", ErpProductName, QueryOperator.LikeFormat);
            db.AddWhereByTextBox("s.WhsNO", ErpStorageNo, QueryOperator.LikeFormat);
            db.AddWhereByTextBox("s.WhsName", ErpStorageName, QueryOperator.LikeFormat);
            int dt1ColumnCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out dt1ColumnCount).ToEntitiyList<StockInfo>();
        }

        /// <summary>
        /// 获取仓库可上架的（ERP上的仓库）的数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpStorageNo">ERP仓库编号</param>
        /// <param name="ErpStorageName">ERP仓库名称</param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent,
            int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            // The shop ID is in the join condition, so links of other shops get null s columns;
            // the s.WhsID filter then drops them, along with links whose ERP warehouse no longer
            // exists.
            db.AddSelect("RaldalinStorageRelations qs LEFT JOIN BD_Whs s on s.WhsID=qs.ErpStorageID and qs.shopID=" + shopID, "qs.ErpStorageID");
            db.AddFilter("s.WhsID is not null");
            db.ColumnNames = @"s.WhsID as ErpStorageID,s.WhsNO as ErpStorageNo,s.WhsName as ErpStorageName ";

            db.AddWhereByTextBox("s.WhsNO", ErpStorageNo, QueryOperator.LikeFormat);
            db.AddWhereByTextBox("s.WhsName", ErpStorageName, QueryOperator.LikeFormat);
            int dt1ColumnCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out dt1ColumnCount).ToEntitiyList<RaldalinStorageRelations>();
        }

        /// <summary>
        /// 获取仓库不可上架的（ERP上的仓库）的数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpStorageNo">ERP仓库编号</param>
        /// <param name="ErpStorageName">ERP仓库名称</param>
        /// <param name="ReasonType">原因类型，逗号分隔，0或空为所有</param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName,string ReasonType, int shopID, 
            int pageCurrent,int pageSize, out int rowCount)
        {

            // Reason codes are comma-separated; "" or any list containing "0" selects all five
            // groups, while "2,3" builds only the modified and deleted branches.
            string[] ReasonArr = ReasonType.Split(',');
            bool isAll = ReasonArr.Length == 0 || ReasonArr.Contains("0")||ReasonArr.Contains("");

            StringBuilder filter = new StringBuilder();
            #region 组成一个虚拟数据集
            // Reason 1 (new): active warehouses with no link for this shop and no failure record.
            // g1 and g2 only match numbers or names used by more than one active warehouse, so
            // requiring both to be null keeps unique ones. Two active warehouses numbered alike
            // are left to reason 4 instead.
            if(isAll || ReasonArr.Contains("1"))
            {
                filter.AppendFormat(@"
                  select s.WhsID as ErpStorageID,s.WhsNO as ErpStorageNo,s.WhsName as ErpStorageName,1 as Reason,qs.EcShopStorageID,'新增' as message
                from BD_Whs s LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.WhsID and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=s.WhsID and qpf.shopID={0} 
                left join (select WhsNO,count(0) as num from BD_Whs s where s.Stt=1  GROUP BY s.WhsNO) g1 on g1.WhsNO=s.WhsNO and g1.num>1
                left join (select WhsName,count(0) as num from BD_Whs s where s.Stt=1  GROUP BY s.WhsName) g2 on g2.WhsName=s.WhsName and g2.num>1
                where s.Stt=1  and qs.ErpStorageID is NULL  and qpf.ErpStorageID is null
                and g1.WhsNO is null and g2.WhsName is null
               ", shopID);

            }


            // Reason 2 (modified): linked warehouses whose current ERP number or name differs from
            // the values stored in the link, with the same failure and uniqueness exclusions as
            // reason 1.
            if (isAll || ReasonArr.Contains("2"))
            {
                // The union separator is written only after an earlier branch, so the combined
                // text never starts with "union ALL" whichever codes are chosen.
                if(filter.Length > 0) {
                    filter.AppendLine(" union ALL ");
                }
                filter.AppendFormat(@" 
                --修改
                select s.WhsID as ErpStorageID,s.WhsNO as ErpStorageNo,s.WhsName as ErpStorageName,2 as Reason,qs.EcShopStorageID,'修改' as message
                from BD_Whs s 
                LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.WhsID and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=s.WhsID and qpf.shopID={0} 
                left join (select WhsNO,count(0) as num from BD_Whs s where s.Stt=1  GROUP BY s.WhsNO) g1 on g1.WhsNO=s.WhsNO and g1.num>1
                left join (select WhsName,count(0) as num from BD_Whs s where s.Stt=1  GROUP BY s.WhsName) g2 on g2.WhsName=s.WhsName and g2.num>1
                where s.Stt=1  and qs.ErpStorageID is not NULL   and qpf.ErpStorageID is null
                and (s.WhsName!=qs.ErpStorageName or s.WhsNO!=qs.ErpStorageNo) 
                and g1.WhsNO is null and g2.WhsName is null
                ", shopID);
            }

            // Reason 3 (deleted): links of this shop whose ERP warehouse no longer exists. The
            // number and name therefore come from the link row itself, because the s columns are
            // null.
            if (isAll || ReasonArr.Contains("3"))
            {
                if (filter.Length > 0) {
                    filter.AppendLine(" union ALL ");
                }
                filter.AppendFormat(@" 
                --删除
                 select qs.ErpStorageID,qs.ErpStorageNo,qs.ErpStorageName,3 as Reason,qs.EcShopStorageID,'删除' as message
                from RaldalinStorageRelations qs LEFT JOIN BD_Whs s on qs.ErpStorageID=s.WhsID and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=qs.ErpStorageID and qpf.shopID={0} 
                where s.WhsID is NULL and qs.shopID={0}  and qpf.ErpStorageID is null
                ", shopID);
            }

            // Reason 4 (duplicates): one row per active number or name shared by more than one
            // warehouse. TOP 1 subqueries pick a representative ID and the other field, and
            // EcShopStorageID is '0'. This branch has no placeholder, so plain Append is used, and
            // it is not limited to the shop.
            if (isAll || ReasonArr.Contains("4"))
            {
                if (filter.Length > 0) {
                    filter.AppendLine(" union ALL ");
                }
                filter.Append(@" 
               --编号重复
                select (select top 1 s1.WhsID from BD_Whs s1 where s1.WhsNO=s.WhsNO) as ErpStorageID,
                s.WhsNO as ErpStorageNo,
                (select top 1 s1.WhsName from BD_Whs s1 where s1.WhsNO=s.WhsNO) as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'编号重复' as message
                 from BD_Whs s 
                where s.Stt=1  GROUP BY s.WhsNO HAVING count(1)>1
                UNION all--名称重复
                select (select top 1 s1.WhsID from BD_Whs s1 where s1.WhsName=s.WhsName) as ErpStorageID,
                (select top 1 s1.WhsNO from BD_Whs s1 where s1.WhsName=s.WhsName) as ErpStorageNo,
                s.WhsName as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'名称重复' as message
                 from BD_Whs s 
                where s.Stt=1  GROUP BY s.WhsName HAVING count(1)>1 ");
            }

            // Reason 5 (failed): this shop's RaldalinStorageFail rows with their stored message.
            // The ERP number and name are null when the warehouse is gone.
            if (isAll || ReasonArr.Contains("5"))
            {
                if (filter.Length > 0) {
                    filter.AppendLine(" union ALL ");
                }
                filter.AppendFormat(@"
                 ---失败列表
                select qs.ErpStorageID,s.WhsNO as ErpStorageNo,s.WhsName as ErpStorageName,5 as Reason,0 as EcShopStorageID,message
                from RaldalinStorageFail qs 
                LEFT JOIN BD_Whs s on qs.ErpStorageID=s.WhsID and qs.shopID={0}
                where qs.shopID={0}
                ", shopID);
            }
            #endregion

            // Happens when ReasonType names only unknown codes such as "9". The method then
            // returns null, not an empty list, with rowCount 0, and skips the database.
            if (string.IsNullOrEmpty(filter.ToString())){
                rowCount = 0;
                return null;
            }

            db.PageSize = pageSize;
            // The union becomes derived table y keyed on ErpStorageID, so the paging and text
            // filters apply across all selected reason groups together.
            db.AddSelect(string.Format(@"
                ({0}) y", filter.ToString()),"y.ErpStorageID");
            db.AddWhereByTextBox("y.ErpStorageNo",ErpStorageNo, QueryOperator.LikeFormat);
            db.AddWhereByTextBox("y.ErpStorageName",ErpStorageName,QueryOperator.LikeFormat);

            int dt1ColumnCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out dt1ColumnCount).ToEntitiyList<RaldalinStorageRelations>();
        }

        /// <summary>
        /// 删除ERP中已不存在的仓库对应的仓库关联关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
        {
            // The subquery finds links whose ERP warehouse is missing for any shop, and the outer
            // shopId condition narrows the delete to this shop. E.g. a link to a removed warehouse
            // in shop 2 is kept when shopId is 3.
            string delsql = @"delete RaldalinStorageRelations where ID in 
                                         (select qs.ID from RaldalinStorageRelations qs left join BD_Whs s on s.WhsID=qs.ErpStorageID
                                          where s.WhsID is null) and shopId=" + shopId;
            db.ExecSQL(delsql);

        }

        /// <summary>
        /// 获取虚拟仓库
        /// </summary>
        /// <returns></returns>
        public override PageResult<List<StockInfo>> GetVirtualStockCan(IDataBase db, QueryStockCanParam param) {
            // No query runs; callers get a PageResult with default field values.
            return new PageResult<List<StockInfo>>();
        }

        /// <summary>
        /// 根据商城仓库ID获取ERP仓库ID
        /// </summary>
        /// <param name="EcShopStorageID"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override string GetStockTypeIDByEcShopStorageID(IDataBase db, string EcShopStorageID, int shopId)
        {
            // The result is a status-or-ID string: "-1" when no ERP warehouse is linked to the
            // shop warehouse, "-2" when the linked ID is missing from BD_Whs, otherwise the WhsID
            // itself.
            RaldalinDal dal = new RaldalinDal();
            
            string strKtypeid;
            // 首先根据商城仓库ID获取仓库ID
            string KTypeID = dal.GetErpStorageID(db, EcShopStorageID, shopId);

            // 判断仓库ID是否在ERP库中存在
            if (string.IsNullOrEmpty(KTypeID))
            {
                return strKtypeid = "-1";
            }
            // The ERP ID is bound as a parameter, so the lookup only checks that the warehouse row
            // exists and echoes its WhsID.
            db.AddInParam("Krec", KTypeID);
            string sql = "select WhsID from BD_Whs where WhsID=@Krec";

            string Krec = db.GetString(sql);

            if (string.IsNullOrEmpty(Krec))
            {
                return strKtypeid = "-2";
            }

            return strKtypeid = Krec;
        }

        /// <summary>
        /// Loads batch detail rows for one goods and warehouse pair and skips empty batch numbers.
        /// EndDateOrder replaces a null or empty end date with the CASE value so such batches sort
        /// after dated ones in ascending order.
        /// </summary>
        protected virtual DataTable GetGoodsBatch(IDataBase db, QueryGoodsBatchParam param) {

            string sql = @"select b.BatchNumber,b.ProductDate,b.EndDate,b.Qty 
                            ,case 
	                            when (EndDate is null or EndDate = '') then '9999-12-31'
	                            else EndDate
                            end as EndDateOrder
                            from PD_GoodsStock a 
                            inner join PD_GoodsStock_Detail b on a.StockID=b.StockID
                            where a.WhsID=@Ktypeid and a.GoodsID=@PtypeId and b.BatchNumber != '';";

            // ptypeId and ktypeId are converted with ToLong using 0 as the fallback argument
            // before binding.
            db.AddInParam("PtypeId", param.ptypeId.ToLong(0));
            db.AddInParam("Ktypeid", param.ktypeId.ToLong(0));
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// Copies only production date, end date and batch number. Qty and EndDateOrder are used
        /// solely for choosing the row, and a DBNull field becomes an empty string through
        /// ToString.
        /// </summary>
        protected virtual GoodsBatchQuery BatchToEntity(DataRow dr)
        {
            return new GoodsBatchQuery()
            {
                OutFactoryDate = dr["ProductDate"].ToString(),
                UsefulEndDate = dr["EndDate"].ToString(),
                JobNumber = dr["BatchNumber"].ToString()
            };
        }

        /// <summary>
        /// 获取最晚过期的批次
        /// </summary>
        /// <returns></returns>
        public override GoodsBatchQuery GetGoodsBatchInfoByEndDate(IDataBase db, QueryGoodsBatchParam param)
        {
            var dt = GetGoodsBatch(db,param);
            // Returns null when the goods has no batch rows in that warehouse; each of the three
            // lookups uses the same guard.
            if (dt == null || dt.Rows.Count == 0) { return null; }
            // An ascending sort on EndDateOrder puts the batch with the smallest end date first;
            // batches without an end date come last. ToTable materialises that order so Rows[0] is
            // the first sorted row.
            dt.DefaultView.Sort = "EndDateOrder ASC";
            dt = dt.DefaultView.ToTable();
            var dr = dt.Rows[0];
            return BatchToEntity(dr);
        }

        /// <summary>
        /// 获取最早入库的批次
        /// </summary>
        /// <returns></returns>
        public override GoodsBatchQuery GetGoodsBatchInfoByEarliest(IDataBase db, QueryGoodsBatchParam param)
        {
            var dt = GetGoodsBatch(db, param);
            if (dt == null || dt.Rows.Count == 0) { return null; }
            // No sort is applied, so the chosen batch is the first row in the order the query
            // returned them.
            var dr = dt.Rows[0];
            return BatchToEntity(dr);
        }

        /// <summary>
        /// 获取最大库存的批次
        /// </summary>
        /// <returns></returns>
        public override GoodsBatchQuery GetGoodsBatchInfoByQtyMax(IDataBase db, QueryGoodsBatchParam param)
        {
            var dt = GetGoodsBatch(db, param);
            if (dt == null || dt.Rows.Count == 0) { return null; }
            // A descending sort on Qty makes row 0 the batch with the largest quantity; e.g.
            // batches of 5, 12 and 8 pick the 12.
            dt.DefaultView.Sort = "Qty desc";
            dt = dt.DefaultView.ToTable();
            var dr = dt.Rows[0];
            return BatchToEntity(dr);
        }
    }
}

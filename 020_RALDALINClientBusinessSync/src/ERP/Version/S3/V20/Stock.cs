/*
 * Builds SQL Server queries over ERP stock, product and warehouse tables joined to per-shop
 * Raldalin relation tables, and runs them through the IDataBase passed in by the caller. The sync
 * query finds changed stock by comparing a timestamp column with the caller's storageTime. The
 * paging methods fill query-builder state on db (PageSize, AddSelect, filters, column names) and
 * then call GetResultToTable, which returns one page and sets a total row count. These setters and
 * GetResultToTable must therefore run in that order on the same db instance. Warehouse methods
 * list, classify or delete relations for one shop, and the batch methods run one stored procedure
 * and pick a single row by position, expiry or quantity.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V20
{
    /// <summary>
    /// 基础资料——库存信息操作类
    /// </summary>
    public class Stock : IStock
    {
        /// <summary>
        /// 获取需要更新的库存信息
        /// </summary>
        /// <returns></returns>
        public override List<UpdateStockParam> GetAllSkuStock(IDataBase db,int shopID,string storageTime, int top = 0)
        {
            var list = new List<UpdateStockParam>();
            // storageTime is spliced into the SQL text as it is, so it must already be a literal
            // the server can compare with the timestamp column; top limits only the second branch
            // of the union.
            var sql = getTimeStampAllSkuStockSql(db, shopID, storageTime, top);
            // Maps each row onto UpdateStockParam by column alias; type is 1 for summed current
            // quantities and 3 for zero-quantity rows of pairs that no longer have stock rows.
            return db.GetEntityList<UpdateStockParam>(sql);
        }
        /// <summary>
        /// Returns the SQL for stock whose ERP quantity differs from what RaldalinStock last
        /// recorded for the shop. The first branch sums Main_GoodsStocks per product and warehouse
        /// and keeps pairs mapped to both a shop SKU and a shop storage where the stored qty
        /// differs or no record exists. The second branch yields Qty 0 for RaldalinStock rows whose
        /// pair has no stock rows and whose stored qty is not 0. Example: stored 5 and summed 3
        /// gives a row with Qty 3; stored 5 with no stock rows gives Qty 0.
        /// </summary>
        public virtual string getAllSkuStockSql(int shopId)
        {
            return $@"SELECT  gsk.id gskid, qp.EcShopSkuID,p.usercode as ErpProductNo,p.fullname as ErpProductName,qs.EcShopStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qp.OwnerID,gs.Qty as Qty 
            FROM (select PID,KID,SUM(qty) as qty from Main_GoodsStocks with(nolock)  group by PID,KID) gs
            LEFT JOIN Bas_ptype p with(nolock)  on p.pid=gs.pid 
            LEFT JOIN Bas_stock s with(nolock)  on s.kid=gs.kid
            LEFT JOIN RaldalinProductRelations qp with(nolock)  on qp.ErpProductID=p.pid and qp.shopID={shopId}
            LEFT JOIN RaldalinStorageRelations qs with(nolock)  on qs.ErpStorageID=s.kid and qs.shopID={shopId}
            left join RaldalinStock gsk with(nolock)  on gsk.ErpProductID=p.pid and gsk.ErpStorageID=s.kid and gsk.ShopID={shopId}
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and (gsk.Qty!=gs.qty or gsk.Qty is null)
            union all
			SELECT gsk.id, qp.EcShopSkuID,p.usercode as ErpProductNo,p.fullname as ErpProductName,qs.EcShopStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qp.OwnerID,0 as Qty 
            FROM RaldalinStock gsk with(nolock)  
            LEFT JOIN Bas_ptype p with(nolock)  on p.pid=gsk.ErpProductID 
            LEFT JOIN Bas_Stock s with(nolock)  on s.kid=gsk.ErpStorageID
            LEFT JOIN RaldalinProductRelations qp with(nolock)  on qp.ErpProductID=p.pid and qp.shopID={shopId}
            LEFT JOIN RaldalinStorageRelations qs with(nolock)  on qs.ErpStorageID=s.kid and qs.shopID={shopId}
            LEFT JOIN (select pid,kid,SUM(qty) as qty from Main_GoodsStocks with(nolock)  group by pid,kid) gs 
            on gs.pid=p.pid and gs.kid=s.kid
            where  qp.ErpProductID=p.pid
            and qs.ErpStorageID=s.kid
            and gs.pid is  NULL
            and gsk.qty!=0";
        }
        /// <summary>
        /// 获取更新库存的SQL
        /// </summary>
        /// <param name="storageTime"></param>
        /// <returns></returns>
        public virtual string getTimeStampAllSkuStockSql(IDataBase db,int shopID,string storageTime, int top)
        {
            // Reads the system catalog for a column of SQL Server type timestamp on
            // Main_GoodsStocks; if the table has none, the query compares against a column named
            // RaldalinUpdateTime.
            var timeStamp = db.GetString("SELECT a.Name FROM sysCOLUMNs a,systypes b WHERE a.xtype=b.xtype and  a.id =object_id('Main_GoodsStocks') and b.name = 'timestamp'");
            if (string.IsNullOrWhiteSpace(timeStamp))
            {
                timeStamp = "RaldalinUpdateTime";
            }

            // An empty string leaves the second SELECT unlimited; top = 50 turns it into "SELECT
            // top 50 ...", which caps only the second branch, not the first.
            string tops = "";
            if (top != 0)
            {
                tops = "top " + top;
            }
            // The WHERE on the timestamp runs before GROUP BY, so the summed Qty covers only stock
            // rows changed after storageTime. The rows are grouped by shop SKU, owner and shop
            // storage. The second branch reports Qty 0 with type 3 for RaldalinStock entries that
            // still map to a shop SKU and storage, have no Main_GoodsStocks row and have a stored
            // qty other than 0.
            return $@"SELECT qp.EcShopSkuID,p.usercode as ErpProductNo,p.fullname as ErpProductName,qs.EcShopStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qp.OwnerID,sum(gs.Qty) as Qty,1 as type 
            FROM Main_GoodsStocks gs 
            LEFT JOIN Bas_ptype p on p.pid=gs.pid 
            LEFT JOIN Bas_stock s on s.kid=gs.kid
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.pid and qp.shopID={shopID}
            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.kid and qs.shopID={shopID}
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and {timeStamp}>{storageTime}
            GROUP BY qp.EcShopSkuID,qp.OwnerID,p.usercode,p.fullname,qs.EcShopStorageID,s.usercode,s.fullname
            UNION ALL
            SELECT {tops} qp.EcShopSkuID,p.usercode as ErpProductNo,p.fullname as ErpProductName,qs.EcShopStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qp.OwnerID,0 as Qty,3 as type 
            FROM RaldalinStock gsk 
            LEFT JOIN Bas_ptype p on p.pid=gsk.ErpProductID 
            LEFT JOIN Bas_stock s on s.kid=gsk.ErpStorageID
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.pid and qp.shopID={shopID}
            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.kid and qs.shopID={shopID}
            LEFT JOIN Main_GoodsStocks gs on gs.pid=p.pid and gs.kid=s.kid
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and gs.pid is NULL
            and gsk.qty!=0
            GROUP BY qp.EcShopSkuID,qp.OwnerID,p.usercode,p.fullname,qs.EcShopStorageID,s.usercode,s.fullname";
        }
        /// <summary>
        /// 获取可以绑定的库存信息
        /// </summary>
        /// <returns></returns>
        public override List<StockInfo> GetStockCan(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, string StorageTime, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var list = new List<StockInfo>();
            db.PageSize = pageSize;
            int sumRowCount;
            var sql = getAllSkuStockSql(shopID);
            // Wrapping the difference query as derived table y lets the text filters below target
            // its aliases; y.gskid fills the key argument that the other paging methods give a
            // table column.
            sql = $"({sql}) y";
            db.AddSelect(sql, "y.gskid");

            // Each filter is added only when text is given, so empty inputs leave the whole
            // difference set subject only to paging.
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
            // GetResultToTable returns the requested page and sets rowCount; sumRowCount is
            // discarded.
            return db.GetResultToTable(pageCurrent, out rowCount, out sumRowCount).ToEntitiyList<StockInfo>();
        }

        /// <summary>
        /// 获取不可绑定库存信息
        /// </summary>
        /// <returns></returns>
        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var list = new List<StockInfo>();
            db.PageSize = pageSize;
            // Lists ERP stock that is not mapped for this shop; the filter keeps a row when either
            // the product relation or the storage relation is missing.
            db.AddSelect(@"Main_GoodsStocks gs 
                LEFT JOIN Bas_ptype p on p.pid = gs.pid
                LEFT JOIN Bas_stock s on s.kid = gs.kid
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID = p.pid and qp.shopID=" + shopID + @"
                LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID = s.kid and qs.shopID="+shopID, "p.pid");
            db.AddFilter(@"(qp.EcShopSkuID is NULL or qs.EcShopStorageID is NULL)");
            // Grouping by product and warehouse columns makes Qty the sum over all stock rows of
            // that pair; for example, two rows of 4 and 6 give 10.
            db.Group = @"p.pid,p.usercode,p.fullname,s.kid,s.usercode,s.fullname";
            db.ColumnNames = @"p.Pid as Prec ,p.usercode as ErpProductNo,p.fullname as ErpProductName,s.kid as Krec,
s.usercode as ErpStorageNo,s.fullname as ErpStorageName,sum(gs.Qty) as Qty";
            // Unlike GetStockCan, these text filters are added unconditionally, so how empty input
            // is handled rests with AddWhereByTextBox.
            db.AddWhereByTextBox("p.usercode", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.fullname", ErpProductName, QueryOperator.Like);
            db.AddWhereByTextBox("s.usercode", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.fullname", ErpStorageName, QueryOperator.Like);
            int sumRowCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out sumRowCount).ToEntitiyList<StockInfo>();

        }

        /// <summary>
        /// 获取已同步成功库存信息
        /// </summary>
        /// <param name="ErpProductNo"></param>
        /// <param name="ErpProductName"></param>
        /// <param name="ErpStorageNo"></param>
        /// <param name="ErpStorageName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var list = new List<StockInfo>();
            db.PageSize = pageSize;
            // Starts from RaldalinStock records of earlier syncs and joins the relations of the
            // same shop through qsk.ShopID.
            db.AddSelect(@"RaldalinStock qsk
                LEFT JOIN RaldalinProductRelations qp on qsk.ErpProductID=qp.ErpProductID and qsk.ShopID=qp.shopid
                LEFT JOIN RaldalinStorageRelations qs on qsk.ErpStorageID=qs.ErpStorageID and qsk.ShopID=qs.shopid
                LEFT JOIN Bas_ptype p on p.pid = qsk.ErpProductID
                LEFT JOIN Bas_stock s on s.kid = qsk.ErpStorageID ", "qsk.id");
            // These two filters require both relations to exist, so the left joins to qp and qs
            // act as inner matches.
            db.AddFilter(@"qsk.ErpProductID=qp.ErpProductID");
            db.AddFilter(@"qsk.ErpStorageID=qs.ErpStorageID");
            db.AddWhere("qsk.shopid", shopID);
            // Shows the quantity, times, message and state stored with each sync record rather
            // than the live ERP quantity.
            db.ColumnNames = @"p.Pid as prec ,p.usercode as ErpProductNo,p.fullname as ErpProductName,s.kid as krec,
s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qsk.qty as Qty,qsk.createtime,qsk.updatetime,qsk.msg,qsk.State";
            db.AddWhereByTextBox("p.usercode", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.fullname", ErpProductName, QueryOperator.Like);
            db.AddWhereByTextBox("s.usercode", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.fullname", ErpStorageName, QueryOperator.Like);
            int sumRowCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out sumRowCount).ToEntitiyList<StockInfo>();
        }
        #region 仓库
        /// <summary>
        /// 获取所有仓储对应关系
        /// </summary>
        /// <param name="EcShopStorageNo"></param>
        /// <param name="EcShopStorageName"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName, string RelationsType, string StypeType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var list = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            // Starts from every ERP warehouse and left joins this shop's relation, so unmapped
            // warehouses appear with null relation columns.
            db.AddSelect(@"Bas_Stock s LEFT JOIN RaldalinStorageRelations qs on s.kid=qs.ErpStorageID and qs.shopID=" + shopID + "", "s.kid");
            // Only warehouses with deleted=0 and sonnum=0 are listed; the same pair of conditions
            // recurs in GetStorageCanNot.
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            // RelationsType "1" keeps mapped warehouses and "2" keeps unmapped ones; any other
            // value, null included, adds no relation filter.
            if (RelationsType == "1")
            {
                db.AddFilter("qs.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qs.ID is null");
            }
            db.ColumnNames = @"qs.ID,qs.EcShopStorageID,qs.EcShopStorageNo,qs.EcShopStorageName,qs.IsEcDelete,s.kid as ErpStorageID,
                                s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qs.CreateTime";
            // These inputs filter the ERP warehouse columns s.usercode and s.fullname.
            if (!string.IsNullOrEmpty(EcShopStorageNo))
            {
                db.AddWhereByTextBox("s.usercode", EcShopStorageNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(EcShopStorageName))
            {
                db.AddWhereByTextBox("s.fullname", EcShopStorageName, QueryOperator.Like);
            }
            int sumRowCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out sumRowCount).ToEntitiyList<RaldalinStorageRelations>();
        }

        /// <summary>
        /// 获取可以绑定的仓库信息
        /// </summary>
        /// <param name="ErpStorageNo"></param>
        /// <param name="ErpStorageName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var list = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            // shopID sits in the join condition rather than in a WHERE clause, so relations of
            // other shops still produce rows with null s columns; the s.kid filter drops them and
            // leaves this shop's relations whose ERP warehouse exists.
            db.AddSelect(@"RaldalinStorageRelations qs LEFT JOIN Bas_Stock s on s.kid=qs.ErpStorageID and qs.shopID=" + shopID + "", "qs.ErpStorageID");
            db.AddFilter("s.kid is not null");
            db.ColumnNames = @"s.kid as ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName ";
            db.AddWhereByTextBox("s.usercode", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.fullname", ErpStorageName, QueryOperator.Like);
            int sumRowCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out sumRowCount).ToEntitiyList<RaldalinStorageRelations>();
        }

        /// <summary>
        /// 获取不可绑定的仓库信息
        /// </summary>
        /// <param name="ErpStorageNo"></param>
        /// <param name="ErpStorageName"></param>
        /// <param name="ReasonType">0:全部,1:新增,2修改,3:删除</param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // ReasonType is a comma-separated list of reason codes; "1,3" builds only the first
            // and third branches. An empty string splits into one empty element, which counts as
            // all, and a null ReasonType throws at Split.
            var select = ReasonType.Split(',');
            bool iSAll = select.Length == 0 || select.Contains("0") || select.Contains("");
            StringBuilder sb = new StringBuilder();

            // Reason 1: active warehouses with no relation and no failure record for this shop
            // whose code and name are each unique among active warehouses; g1 and g2 match only
            // codes or names that occur more than once.
            if (iSAll || select.Contains("1"))
            {
                sb.AppendFormat(@"
                  select s.kid as ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,1 as Reason,qs.EcShopStorageID,'新增' as message
                from Bas_Stock s 
                LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.kid and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=s.kid and qpf.shopID={0} 
                left join (select usercode,count(0) as num from Bas_Stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.usercode) g1 on g1.usercode=s.usercode and g1.num>1
                left join (select FullName,count(0) as num from Bas_Stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.FullName) g2 on g2.FullName=s.FullName and g2.num>1
                where s.deleted=0 and s.sonnum=0 and qs.ErpStorageID is NULL  and qpf.ErpStorageID is null
                and g1.usercode is null and g2.fullname is null
               ", shopID);
            }
            if (iSAll || select.Contains("2"))
            {
                // union ALL is inserted only when a branch already exists, so any subset of codes
                // yields valid SQL. Reason 2 keeps mapped warehouses with no failure record and a
                // unique code and name whose current name or code differs from the values stored
                // in the relation.
                if (sb.Length > 0) sb.AppendLine(" union ALL ");
                sb.AppendFormat(@" 
                --修改
                select s.kid as ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,2 as Reason,qs.EcShopStorageID,'修改' as message
                from Bas_Stock s 
                LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.kid and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=s.kid and qpf.shopID={0} 
                left join (select usercode,count(0) as num from Bas_Stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.usercode) g1 on g1.usercode=s.usercode and g1.num>1
                left join (select FullName,count(0) as num from Bas_Stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.FullName) g2 on g2.FullName=s.FullName and g2.num>1
                where s.deleted=0 and s.sonnum=0 and qs.ErpStorageID is not NULL   and qpf.ErpStorageID is null
                and (s.FullName!=qs.ErpStorageName or s.UserCode!=qs.ErpStorageNo) 
                and g1.usercode is null and g2.fullname is null
                ", shopID);
            }
            // Reason 3: this shop's relations whose ERP warehouse no longer exists and which have
            // no failure record.
            if (iSAll || select.Contains("3"))
            {
                if (sb.Length > 0) sb.AppendLine(" union ALL ");
                sb.AppendFormat(@" 
                --删除
                 select qs.ErpStorageID,qs.ErpStorageNo,qs.ErpStorageName,3 as Reason,qs.EcShopStorageID,'删除' as message
                from RaldalinStorageRelations qs 
                LEFT JOIN Bas_Stock s on qs.ErpStorageID=s.kid and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=qs.ErpStorageID and qpf.shopID={0} 
                where s.kid is NULL and qs.shopID={0}  and qpf.ErpStorageID is null
                ", shopID);
            }
            // Uses Append rather than AppendFormat because this branch takes no shop. Reason 4
            // lists each code and each name shared by several active warehouses once, filling the
            // other columns from top 1 subqueries and '0' as the shop storage ID.
            if (iSAll || select.Contains("4"))
            {
                if (sb.Length > 0) sb.AppendLine(" union ALL ");
                sb.Append(@" 
               --编号重复
                select (select top 1 s1.kid from Bas_Stock s1 where s1.UserCode=s.UserCode) as ErpStorageID,
                s.UserCode as ErpStorageNo,
                (select top 1 s1.fullname from Bas_Stock s1 where s1.UserCode=s.UserCode) as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'编号重复' as message
                 from Bas_Stock s 
                where s.deleted=0 and s.sonnum=0 GROUP BY s.UserCode HAVING count(1)>1
                UNION all--名称重复
                select (select top 1 s1.kid from Bas_Stock s1 where s1.FullName=s.FullName) as ErpStorageID,
                (select top 1 s1.UserCode from Bas_Stock s1 where s1.FullName=s.FullName) as ErpStorageNo,
                s.FullName as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'名称重复' as message
                 from Bas_Stock s 
                where s.deleted=0 and s.sonnum=0 GROUP BY s.FullName HAVING count(1)>1 ");
            }
            // Reason 5 lists this shop's failure records with their stored message; code and name
            // come from Bas_Stock, so they are null when the warehouse no longer exists.
            if (iSAll || select.Contains("5"))
            {
                if (sb.Length > 0) sb.AppendLine(" union ALL ");
                sb.AppendFormat(@"
                 ---失败列表
                select qs.ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,5 as Reason,0 as EcShopStorageID,message
                from RaldalinStorageFail qs 
                LEFT JOIN Bas_Stock s on qs.ErpStorageID=s.kid and qs.shopID={0}
                where qs.shopID={0}
                ", shopID);
            }
            // Reached when no code matches a branch, for example ReasonType "9": the caller gets
            // null rather than an empty list, with rowCount 0.
            if (string.IsNullOrEmpty(sb.ToString()))
            {
                rowCount = 0;
                return null;
            }
            var list = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            // The union becomes derived table y so the code and name filters apply across every
            // branch at once.
            db.AddSelect(@"
                (" + sb.ToString() + ") y", "y.ErpStorageID");
            db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName, QueryOperator.Like);
            int sumRowCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out sumRowCount).ToEntitiyList<RaldalinStorageRelations>();
        }

        /// <summary>
        /// 删除ERP中已删除仓库的对应关系
        /// </summary>
        /// <param name="shopId"></param>
        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db,int shopId)
        {
            // Deletes this shop's relations whose ErpStorageID matches no Bas_Stock kid; the
            // subquery looks at all shops, and the outer shopId condition limits the delete to one
            // shop.
            string delsql = @"delete RaldalinStorageRelations where ID in 
                                         (select qs.ID from RaldalinStorageRelations qs left join Bas_Stock s on s.kid=qs.ErpStorageID
                                          where s.kid is null) and shopId="+shopId+"";
            db.ExecSQL(delsql);
        }

        public override string GetStockTypeIDByEcShopStorageID(IDataBase db, string EcShopStorageID, int shopId)
        {
            // Resolves the shop storage ID to an ERP warehouse kid through RaldalinDal and then
            // reads that warehouse's typeid. The method returns "-1" when no kid is found and "-2"
            // when the lookup yields null or an empty string, which lets callers tell both cases
            // apart from a real typeid.
            RaldalinDal dal = new RaldalinDal();
            string typeid;
            var kid = dal.GetErpStorageID(db, EcShopStorageID, shopId);
            if (string.IsNullOrEmpty(kid))
            {
                typeid = "-1";
            }
            else
            {
                // The kid is bound as parameter @Krec rather than spliced into the SQL text.
                db.AddInParam("Krec", kid);
                var sql = @"select typeid from Bas_Stock where kid=@Krec";
                var result = db.GetString(sql);
                if (string.IsNullOrEmpty(result))
                {
                    typeid = "-2";
                }
                else
                {
                    typeid = result;
                }
            }
            return typeid;
        }
        #endregion


        #region 商品批次
        /// <summary>
        /// The procedure's rows must carry produceDate, validDate and GoodsNumber; a DBNull value
        /// becomes an empty string through ToString.
        /// </summary>
        protected virtual GoodsBatchQuery BatchToEntity(DataRow dr)
        {
            return new GoodsBatchQuery()
            {
                OutFactoryDate = dr["produceDate"].ToString(),
                UsefulEndDate = dr["validDate"].ToString(),
                JobNumber = dr["GoodsNumber"].ToString()
            };
        }

        protected virtual DataTable GetGoodsBatch(IDataBase db, QueryGoodsBatchParam param)
        {
            // Passes param.ktypeId, param.ptypeId and param.stypeid to Web_StockGoodsNumber in
            // fixed positions, with constant values in the other positions; the ids are
            // concatenated into the command text.
            var sql = @"exec Web_StockGoodsNumber 2," + param.ktypeId + "," + param.ptypeId + ",\r\n" +
                                                    @"0,11,'',
                                                        0,0,0,
                                                        0," + param.stypeid + @",0,
                                                        '',1";
            return db.GetDataTable(sql);
        }
        /// <summary>
        /// 先进先出
        /// </summary>
        /// <returns></returns>
        public override GoodsBatchQuery GetGoodsBatchInfoByEarliest(IDataBase db, QueryGoodsBatchParam param)
        {
            DataTable table = GetGoodsBatch(db, param);
            // A null or empty result means no batch was found, and the caller receives null.
            if (table == null || table.Rows.Count == 0)
            {
                return null;
            }
            // Takes the first row in the order the procedure returns it; no sort is applied in
            // this method.
            DataRow row = table.Rows[0];
            return BatchToEntity(row);
        }

        /// <summary>
        /// 先过期先出
        /// </summary>
        /// <returns></returns>
        public override GoodsBatchQuery GetGoodsBatchInfoByEndDate(IDataBase db, QueryGoodsBatchParam param)
        {

            DataTable table = GetGoodsBatch(db, param);
            if (table == null || table.Rows.Count == 0)
            {
                return null;
            }
            // Sorting DefaultView and copying it with ToTable puts the row with the smallest
            // validDate first, so the first row is the batch that expires earliest.
            table.DefaultView.Sort = "validDate ASC";
            table = table.DefaultView.ToTable();

            DataRow row = table.Rows[0];
            return BatchToEntity(row);
        }
        /// <summary>
        /// 根据批次库存最多的出库
        /// </summary>
        /// <returns></returns>
        public override GoodsBatchQuery GetGoodsBatchInfoByQtyMax(IDataBase db, QueryGoodsBatchParam param)
        {
            DataTable table = GetGoodsBatch(db, param);
            if (table == null || table.Rows.Count == 0)
            {
                return null;
            }
            // A descending sort on qty puts the largest batch first; with batch quantities 3, 10
            // and 7 the batch with 10 is returned.
            table.DefaultView.Sort = "qty desc";
            table = table.DefaultView.ToTable();

            DataRow row = table.Rows[0];
            return BatchToEntity(row);
        }
        #endregion 
    }
}

/*
 * Builds paged lists of warehouses and stock for one shop by joining the ERP tables t_Stock,
 * t_ICItem, t_Item and ICInventory with the shop's mapping tables in raldalin_sys_data. Every
 * query method follows the same path: set PageSize on the IDataBase it receives, add a select
 * source with a paging key, add filters, columns and optional LIKE search terms, then call
 * GetResultToTable for one page and turn the rows into StockInfo or RaldalinStorageRelations. The
 * stock lists compare ICInventory quantities, summed per item and warehouse, with the
 * RaldalinStock table and with the product and storage relations. The warehouse lists filter
 * t_Stock to leaf rows. The class keeps no state of its own, and all query state lives on the db
 * object passed in.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunV70
{
    /// <summary>
    /// 仓库档案
    /// </summary>
    public class Stock : IStock
    {
        #region 参数
        /// <summary>
        /// 往来单位
        /// </summary>
        public byte BtypeItemClassID
        {
            // Fixed FItemClassID values for the t_Item classes. Of these six, only the product
            // value (4) and the warehouse value (5) are read in this class, and only by
            // GetStockCanNot.
            get
            {
                return 1;
            }
        }
        /// <summary>
        /// 部门
        /// </summary>
        public byte DtypeItemClassID
        {
            get
            {
                return 2;
            }
        }
        /// <summary>
        ///职员
        /// </summary>
        public byte EtypeItemClassID
        {
            get
            {
                return 3;
            }
        }
        /// <summary>
        /// 物料
        /// </summary>
        public byte PtypeItemClassID
        {
            get
            {
                return 4;
            }
        }
        /// <summary>
        /// 仓库
        /// </summary>
        public byte KtypeItemClassID
        {
            get
            {
                return 5;
            }
        }
        /// <summary>
        /// 部门
        /// </summary>
        public byte StypeItemClassID
        {
            get
            {
                return 10;
            }
        }
        #endregion

        /// <summary>
        /// Left empty for this ERP version, so calling it alters no storage relations; warehouses
        /// missing from t_Stock still show up as reason 3 in GetStorageCanNot.
        /// </summary>
        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
        {
        }

        #region 实际库存走平台数据库
        /// <summary>
        /// 已对仓已映射
        /// </summary>
        public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Pairs appear only when both mappings exist. The ERP tables supply numbers and names,
            // while Qty, createtime and updatetime come from RaldalinStock itself.
            var x = new List<StockInfo>();

            db.PageSize = pageSize;
            // Paged on qsk.id; only rows of the RaldalinStock table already written for this shop
            // are listed, not live ERP quantities.
            db.AddSelect(@"raldalin_sys_data..RaldalinStock qsk
            LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on qsk.ErpProductID=qp.ErpProductID and qsk.ShopID=qp.shopid
            LEFT JOIN raldalin_sys_data..RaldalinStorageRelations qs on qsk.ErpStorageID=qs.ErpStorageID and qsk.ShopID=qs.shopid
            LEFT JOIN t_ICItem p on p.FItemID = qsk.ErpProductID
            LEFT JOIN t_Stock s on s.FItemID = qsk.ErpStorageID ", "qsk.id");
            // Both relation joins are LEFT JOINs, so these two filters are what drop rows whose
            // product lacks a shop SKU or whose warehouse lacks a shop storage.
            db.AddFilter("qp.EcShopSkuID is not NULL");
            db.AddFilter("qs.EcShopStorageID is not NULL");
            // The relation joins also match their ShopID to qsk.ShopID, so filtering qsk alone
            // keeps every joined row within this shop.
            db.AddWhere("qsk.shopid", shopID);
            db.ColumnNames = @"p.FItemID as prec ,p.FNumber as ErpProductNo,p.FName as ErpProductName,s.FItemID as krec,
            s.FNumber as ErpStorageNo,s.FName as ErpStorageName,qsk.qty as Qty,qsk.createtime,qsk.updatetime";

            //进销存搜索
            if (!string.IsNullOrEmpty(ErpProductNo))//物料编号
            {
                // Each search term is added only when non-empty and is matched with LIKE against
                // the ERP number or name.
                db.AddWhereByTextBox("p.FNumber", ErpProductNo, QueryOperator.LIKE);
            }
            if (!string.IsNullOrEmpty(ErpProductName))//物料名称
            {
                db.AddWhereByTextBox("p.FName", ErpProductName, QueryOperator.LIKE);
            }
            if (!string.IsNullOrEmpty(ErpStorageNo))//仓库编号
            {
                db.AddWhereByTextBox("s.FNumber", ErpStorageNo, QueryOperator.LIKE);
            }
            if (!string.IsNullOrEmpty(ErpStorageName))//仓库名称
            {
                db.AddWhereByTextBox("s.FName", ErpStorageName, QueryOperator.LIKE);
            }
            int _rowCount;
            // The first out count from GetResultToTable is returned through rowCount, and the
            // second is discarded.
            return db.GetResultToTable(pageCurrent, out rowCount, out _rowCount).ToEntitiyList<StockInfo>();
        }
        #endregion

        #region 实际库存走ERP
        /// <summary>
        /// 可同步
        /// </summary>
        public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, QueryStockCanParam param)
        {
            // shopID is written straight into the SQL text by string.Format. The eleven arguments
            // fill placeholders {0} to {10} in order with either the raldalin_sys_data.. prefix or
            // shopID, so adding a placeholder means renumbering the later ones and their
            // arguments.
            int shopID = param.shopID;

            int _rowCount;
            // The union lists pairs whose shop stock differs from the ERP. Part one (type 1) sums
            // ICInventory per warehouse and item, and the WHERE equalities require both relations
            // for the shop. It keeps a pair when RaldalinStock has no row or a different Qty; for
            // example, inventory rows 5 and 2 sum to 7, so the pair is skipped if RaldalinStock
            // holds 7 and listed with Qty 7 if it holds 6 or nothing. Part two (type 3) lists
            // mapped RaldalinStock pairs with no ICInventory rows at all, with Qty 0.
            string sql = string.Format(@"select 
            qp.EcShopSkuID,p.FNumber as ErpProductNo,p.FName as ErpProductName,qp.OwnerID,
            qs.EcShopStorageID,s.FNumber as ErpStorageNo,s.FName as ErpStorageName,gs.FQty as Qty,1 as type 
            from (select FStockID,FItemID,SUM(Fqty) as FQty from  ICInventory group by FStockID,FItemID) gs
            LEFT JOIN t_ICItem p on p.FItemID=gs.FItemID 
            LEFT JOIN t_Stock s on s.FItemID=gs.FStockID
            LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={1}
            LEFT JOIN {2}RaldalinStorageRelations qs on qs.ErpStorageID=s.FItemID and qs.shopID={3}
            LEFT join {4}RaldalinStock gsk  on gsk.ErpProductID=p.FItemID and gs.FStockID=gsk.ErpStorageID and gsk.shopID={5}
            where 
            (gsk.Qty!=gs.FQty or gsk.qty is null)
            and qp.ErpProductID=p.FItemID and qs.ErpStorageID=s.FItemID
            UNION ALL
            SELECT qp.EcShopSkuID,p.FNumber as ErpProductNo,p.FName as ErpProductName,qp.OwnerID,
            qs.EcShopStorageID,s.FNumber as ErpStorageNo,s.FName as ErpStorageName,0 as Qty,3 as type
             FROM {6}RaldalinStock gsk 
            LEFT JOIN t_ICItem p on p.FItemID=gsk.ErpProductID 
            LEFT JOIN t_Stock s on s.FItemID=gsk.ErpStorageID
            LEFT JOIN {7}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={8}
            LEFT JOIN {9}RaldalinStorageRelations qs on qs.ErpStorageID=s.FItemID and qs.shopID={10}
            LEFT JOIN (select FStockID,FItemID,SUM(Fqty) as FQty from  ICInventory group by FStockID,FItemID) gs on gs.FItemID=p.FItemID and gs.FStockID=s.FItemID
            where qp.ErpProductID=p.FItemID and qs.ErpStorageID=s.FItemID
            and gs.FItemID is NULL ", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID
            , "raldalin_sys_data..", shopID, "raldalin_sys_data..", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID);


            db.PageSize = param.pageSize;
            // Wrapping the union as derived table y lets the search terms filter on its aliased
            // columns, paged on y.EcShopSkuID.
            db.AddSelect("(" + sql + ")y", "y.EcShopSkuID");
            db.SortColumnNames = "y.EcShopSkuID,y.EcShopStorageID,y.ErpProductNo,y.ErpStorageNo";
            //进销存搜索
            if (!string.IsNullOrEmpty(param.ErpProductNo))//物料编号
            {
                db.AddWhereByTextBox("y.ErpProductNo", param.ErpProductNo, QueryOperator.LIKE);
            }
            if (!string.IsNullOrEmpty(param.ErpProductName))//物料名称
            {
                db.AddWhereByTextBox("y.ErpProductName", param.ErpProductName, QueryOperator.LIKE);
            }
            if (!string.IsNullOrEmpty(param.ErpStorageNo))//仓库编号
            {
                db.AddWhereByTextBox("y.ErpStorageNo", param.ErpStorageNo, QueryOperator.LIKE);
            }
            if (!string.IsNullOrEmpty(param.ErpStorageName))//仓库名称
            {
                db.AddWhereByTextBox("y.ErpStorageName", param.ErpStorageName, QueryOperator.LIKE);
            }
            int rowCount;
            // Here the first out count, _rowCount, feeds both rowCount and the page count of the
            // result, and the second is unused.
            var dt = db.GetResultToTable(param.pageCurrent, out _rowCount, out rowCount);
            return new PageResult<List<StockInfo>>()
            {
                data = dt.ToEntitiyList<StockInfo>(),
                rowCount = _rowCount,
                pageSize = param.pageSize,
                pageCount = pageHelper.getPageCount(_rowCount, param.pageSize)
            };
        }

        /// <summary>
        /// 不可同步的库存
        /// </summary>
        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var x = new List<StockInfo>();

            db.PageSize = pageSize;
            // Inventory is summed per item and warehouse, then matched to t_Item twice: once as a
            // product of class PtypeItemClassID (4) and once as a warehouse of class
            // KtypeItemClassID (5). Each match is then joined to the shop's relation row.
            db.AddSelect(string.Format(@"(select FItemID as prec,FStockID as ktypeid,SUM(FQty) as Qty from ICInventory group by FItemID,FStockID) gs 
                LEFT JOIN t_Item p on p.FItemID = gs.prec and p.FItemClassID={0}
                LEFT JOIN t_Item s on s.FItemID = gs.ktypeid and s.FItemClassID={1}
                LEFT JOIN {2}RaldalinProductRelations qp on qp.ErpProductID = p.FItemID and qp.shopID={3}
                LEFT JOIN {4}RaldalinStorageRelations qs on qs.ErpStorageID = s.FItemID and qs.shopID={5}",
          PtypeItemClassID, KtypeItemClassID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID), "p.FItemID");
            db.SortColumnNames = "p.FItemID,s.FItemID";
            // The first two equalities require both t_Item matches, so a pair whose item or
            // warehouse is of the wrong class is dropped. Of the rest, a pair is listed when its
            // product, its warehouse or both are unmapped; for example, a mapped product in an
            // unmapped warehouse is listed.
            db.AddFilter("gs.prec=p.FItemID and gs.ktypeid=s.FItemID and (qp.EcShopSkuID is NULL or qs.EcShopStorageID is NULL)");
            db.ColumnNames = @"p.FItemID as Prec ,p.FNumber as ErpProductNo,p.FName as ErpProductName,s.FItemID as Krec,
            s.FNumber as ErpStorageNo,s.FName as ErpStorageName,gs.Qty as Qty";
            //进销存搜索
            db.AddWhereByTextBox("p.FNumber", ErpProductNo, QueryOperator.LIKE);//物料编号
            // These search calls, like the one above, run even for empty terms, so how an empty
            // term is treated is up to AddWhereByTextBox.
            db.AddWhereByTextBox("p.FName", ErpProductName, QueryOperator.LIKE);//物料名称
            db.AddWhereByTextBox("s.FNumber", ErpStorageNo, QueryOperator.LIKE);//仓库编号
            db.AddWhereByTextBox("s.FName", ErpStorageName, QueryOperator.LIKE);//仓库名称
            int _rowCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out _rowCount).ToEntitiyList<StockInfo>();
        }
        #endregion

        #region 已映射仓库
        /// <summary>
        /// 已对接仓库
        /// </summary>
        public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName, string RelationsType
            , string stypeType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var x = new List<RaldalinStorageRelations>();

            db.PageSize = pageSize;
            // Every t_Stock row is a source row, with the shop's relation row attached when one
            // exists, paged on s.FItemID.
            db.AddSelect(string.Format(@"t_Stock s LEFT JOIN {0}RaldalinStorageRelations qs on s.FItemID=qs.ErpStorageID and qs.shopID={1}", "raldalin_sys_data..", shopID), "s.FItemID");
            // Keeps only leaf warehouses: a row is dropped when any t_Stock row names it as
            // FParentID.
            db.AddFilter("not exists ( select FItemID from t_Stock where FParentID=s.FItemID)");
            // RelationsType "1" keeps mapped warehouses, "2" keeps unmapped ones, and any other
            // value, null included, keeps both.
            if (RelationsType == "1")//对接
            {
                db.AddFilter("qs.ID is not null");
            }
            else if (RelationsType == "2")//未对接
            {
                db.AddFilter("qs.ID is null");
            }
            db.ColumnNames = @"qs.ID,qs.EcShopStorageID,qs.EcShopStorageNo,qs.EcShopStorageName,qs.IsEcDelete,
            s.FItemID as ErpStorageID,s.FNumber as ErpStorageNo,s.FName as ErpStorageName,qs.CreateTime";

            // Despite their names, EcShopStorageNo and EcShopStorageName are matched against the
            // ERP warehouse number and name.
            if (!string.IsNullOrEmpty(EcShopStorageNo))//仓库编号
            {
                db.AddWhereByTextBox("s.FNumber", EcShopStorageNo, QueryOperator.LIKE);
            }
            if (!string.IsNullOrEmpty(EcShopStorageName))//仓库名称
            {
                db.AddWhereByTextBox("s.FName", EcShopStorageName, QueryOperator.LIKE);
            }
            int _rowCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out _rowCount).ToEntitiyList<RaldalinStorageRelations>();
        }

        /// <summary>
        /// 可同步的仓库
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID
           , int pageCurrent, int pageSize, out int rowCount)
        {
            var x = new List<RaldalinStorageRelations>();
            //ERP仓库是末级的数据
            db.PageSize = pageSize;
            // Starts from relation rows, with the shop test inside the join condition. Because
            // s.FItemID must be non-null, relation rows of other shops find no t_Stock match and
            // drop out, leaving this shop's mapped warehouses that still exist in t_Stock.
            db.AddSelect(@"raldalin_sys_data..RaldalinStorageRelations qs 
                            LEFT JOIN t_Stock s on s.FItemID=qs.ErpStorageID and qs.shopID=" + shopID + "", "qs.ErpStorageID");
            db.AddFilter("s.FItemID is not null");
            db.ColumnNames = @"s.FItemID as ErpStorageID,s.FNumber as ErpStorageNo,s.FName as ErpStorageName ";
            //进销存搜索
            if (!string.IsNullOrEmpty(ErpStorageNo))//仓库编号
            {
                db.AddWhereByTextBox("s.FNumber", ErpStorageNo, QueryOperator.LIKE);
            }
            if (!string.IsNullOrEmpty(ErpStorageName))//仓库名称
            {
                db.AddWhereByTextBox("s.FName", ErpStorageName, QueryOperator.LIKE);
            }
            db.AddFilter("NOT exists ( select FItemID from t_Stock where FParentID=s.FItemID) ");
            int _rowCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out _rowCount).ToEntitiyList<RaldalinStorageRelations>();


        }

        /// <summary>
        /// 不可同步的仓库
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName, string ReasonType, int shopID
            , int pageCurrent, int pageSize, out int rowCount)
        {
            // ReasonType is a comma list of reason codes 1 to 5 and must not be null. For example,
            // "" or "0" selects all five parts, "1,3" selects new and deleted only, and "9"
            // selects none, so the method returns null with rowCount 0.
            string[] Reasontype = ReasonType.Split(',');
            bool isZero = Reasontype.Length == 0 || Reasontype.Contains("0") || Reasontype.Contains("");
            //强制执行，已映射未映射 和新增修改删除都要执行查询
            StringBuilder sb = new StringBuilder();
            if (isZero || Reasontype.Contains("1"))//新增
            {
                // Reason 1, new: leaf warehouses with no relation row and no failure row for the
                // shop.
                sb.Append($@"
                   select s.FItemID as ErpStorageID,s.FNumber as ErpStorageNo,s.FName as ErpStorageName,1 as Reason,qs.EcShopStorageID,'新增' as message
                from t_Stock s LEFT JOIN raldalin_sys_data..RaldalinStorageRelations qs on qs.ErpStorageID=s.FItemID and qs.shopID={shopID}
                left join raldalin_sys_data..RaldalinStorageFail qpf on qpf.ErpStorageID=s.FItemID and qpf.shopID={shopID} 
                where  qs.ErpStorageID is NULL  and qpf.ErpStorageID is null
                AND NOT exists ( select FItemID from t_Stock where FParentID=s.FItemID)
               ");
            }
            if (isZero || Reasontype.Contains("2"))//修改
            {
                // UNION ALL is added only once a part has already been appended, so any subset of
                // reasons still forms one valid query.
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Reason 2, changed: mapped leaf warehouses whose current t_Stock name or number
                // differs from the values stored on the relation row, again leaving out failed
                // ones.
                sb.Append($@" 
                --修改
                 select s.FItemID as ErpStorageID,s.FNumber as ErpStorageNo,s.FName as ErpStorageName,2 as Reason,qs.EcShopStorageID,'修改' as message
                from t_Stock s 
                LEFT JOIN raldalin_sys_data..RaldalinStorageRelations qs on qs.ErpStorageID=s.FItemID and qs.shopID={shopID}
                left join raldalin_sys_data..RaldalinStorageFail qpf on qpf.ErpStorageID=s.FItemID and qpf.shopID={shopID} 
                where qs.ErpStorageID is not NULL   and qpf.ErpStorageID is null
                and (s.FName!=qs.ErpStorageName or s.FNumber!=qs.ErpStorageNo) 
                AND NOT exists ( select FItemID from t_Stock where FParentID=s.FItemID)
                ");
            }
            if (isZero || Reasontype.Contains("3"))//删除
            {

                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Reason 3, deleted: the shop's relation rows whose warehouse no longer exists in
                // t_Stock. Number and name come from the relation row because the t_Stock side is
                // null.
                sb.Append($@" 
                --删除
                 select qs.ErpStorageID,qs.ErpStorageNo,qs.ErpStorageName,3 as Reason,qs.EcShopStorageID,'删除' as message
                from raldalin_sys_data..RaldalinStorageRelations qs 
                LEFT JOIN t_Stock s on qs.ErpStorageID=s.FItemID and qs.shopID={shopID} 
                left join raldalin_sys_data..RaldalinStorageFail qpf on qpf.ErpStorageID=qs.ErpStorageID and qpf.shopID={shopID}
                where s.FItemID is NULL and qs.shopID={shopID}  and qpf.ErpStorageID is null
                ");
            }
            if (isZero || Reasontype.Contains("4"))//重复
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Reason 4 is not limited to the shop. It groups leaf warehouses by number, then
                // by name, and keeps groups with more than one row. For each group the ID and the
                // other field come from a TOP 1 subquery over all t_Stock rows without ORDER BY,
                // so which duplicate is shown is not fixed, and EcShopStorageID is the constant
                // '0'.
                sb.Append(@" 
               --编号重复
                select (select top 1 s1.FItemID from t_Stock s1 where s1.FNumber=s.FNumber) as ErpStorageID,
                s.FNumber as ErpStorageNo,
                (select top 1 s1.FName from t_Stock s1 where s1.FNumber=s.FNumber) as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'编号重复' as message
                 from t_Stock s 
                where  NOT exists ( select FItemID from t_Stock where FParentID=s.FItemID) GROUP BY s.FNumber HAVING count(1)>1
                UNION all--名称重复
                select (select top 1 s1.FItemID from t_Stock s1 where s1.FName=s.FName) as ErpStorageID,
                (select top 1 s1.FNumber from t_Stock s1 where s1.FName=s.FName) as ErpStorageNo,
                s.FName as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'名称重复' as message
                 from t_Stock s 
                where  not exists ( select FItemID from t_Stock where FParentID=s.FItemID) GROUP BY s.FName HAVING count(1)>1 ");
            }
            // Failed: every RaldalinStorageFail row for the shop with its stored message. Failed
            // warehouses are left out of the new, changed and deleted lists above.
            if (isZero || Reasontype.Contains("5"))//失败信息
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Reason 5 rows take number and name from t_Stock, so both are null when the
                // warehouse no longer exists there.
                sb.Append($@"
                 ---失败列表
                 select qs.ErpStorageID,s.FNumber as ErpStorageNo,s.FName as ErpStorageName,5 as Reason,0 as EcShopStorageID,message
                from raldalin_sys_data..RaldalinStorageFail qs 
                LEFT JOIN t_Stock s on qs.ErpStorageID=s.FItemID and qs.shopID={shopID}
                where   qs.shopID={shopID}
                ");
            }

            // The builder is empty only when no recognised code was given, and the caller then
            // gets null rather than an empty list.
            if (string.IsNullOrEmpty(sb.ToString()))
            {
                rowCount = 0;
                return null;
            }

            var x = new List<RaldalinStorageRelations>();
            //ERP仓库是末级的数据
            db.PageSize = pageSize;
            // The union becomes derived table y, paged on y.ErpStorageID, so the search terms
            // filter its ErpStorageNo and ErpStorageName columns.
            db.AddSelect($@"
                ({sb.ToString()}) y", "y.ErpStorageID");

            //进销存搜索
            if (!string.IsNullOrEmpty(ErpStorageNo))//仓库编号
            {
                db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo, QueryOperator.LIKE);
            }
            if (!string.IsNullOrEmpty(ErpStorageName))//仓库名称
            {
                db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName, QueryOperator.LIKE);
            }
            int _rowCount;
            // As in the other list methods, the first out count goes to rowCount and the second is
            // discarded.
            return db.GetResultToTable(pageCurrent, out rowCount, out _rowCount).ToEntitiyList<RaldalinStorageRelations>();
        }

        #endregion

    }
}

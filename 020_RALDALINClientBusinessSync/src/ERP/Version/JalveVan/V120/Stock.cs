/*
 * Builds SQL Server queries that join the ERP tables ST_CurrentStock, AA_Inventory and
 * AA_Warehouse with the Raldalin mapping, stock and fail tables for one shop. GetAllSkuStock
 * returns the stock rows to push to the e-shop. The paged list methods each set PageSize, the
 * source, filters and ColumnNames on the passed db, then make one GetResultToTable call that reads
 * that state, so the setup must come before the fetch. shopID is written into the SQL text as an
 * integer. GetErpDeleteRaldalinStorageRelations is the one method that changes data: it deletes
 * mapping rows whose ERP warehouse is gone.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V120
{
    /// <summary>
    /// Stock queries for one ERP database; sync tables are read across databases through the
    /// "raldalin_sys_data.." prefix, so both must live on the same server.
    /// </summary>
    public class Stock : IStock
    {
        #region 庫存同步

        /// <summary>
        /// 跟据商店获取所有库存
        /// </summary>
        /// <param name="shopID">商店ID</param>
        /// <returns>库存</returns>
        public override List<UpdateStockParam> GetAllSkuStock(IDataBase db, int shopID, string StorageTime, int top = 0)
        {
            // With top = 0, sqlTop stays empty, so placeholder {6} expands to nothing and the type
            // 3 branch returns every matching row.
            string sqlTop = "";
            if (top != 0)
            {
                // For example, top = 500 gives "top 500", placed right after the second SELECT.
                sqlTop = "top " + top;
            }
            // Two result sets are joined: type 1 rows are mapped stock never synced (no
            // RaldalinStock row), type 3 rows are synced stock whose recorded qty differs from the
            // current ERP total. Only the type 3 branch gets the top clause, so top never limits
            // type 1 rows.
            string sql = string.Format(@"SELECT qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID,gs.Qty,1 as type 
            FROM (select idinventory,idwarehouse,SUM(baseQuantity) as qty from ST_CurrentStock GROUP BY idinventory,idwarehouse) gs  
            LEFT JOIN AA_Inventory p on p.id=gs.idinventory 
            LEFT JOIN AA_Warehouse s on s.id=gs.idwarehouse
            LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={1}
            LEFT JOIN {2}RaldalinStorageRelations qs on qs.ErpStorageID=s.id and qs.shopID={3} 
            LEFT JOIN {4}RaldalinStock gsk  on gsk.ErpProductId=p.id and gsk.erpStorageId=s.id and gsk.shopId={5}
            where qp.ErpProductID=p.id
            and qs.ErpStorageID=s.id
            and  s.id=gs.idwarehouse
            and gsk.Id is  null
            UNION ALL
            SELECT {6} qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID,isnull(gs.Qty,0) as qty,3 as type
            FROM {7}RaldalinStock gsk 
            LEFT JOIN AA_Inventory p on p.id=gsk.ErpProductID 
            LEFT JOIN AA_Warehouse s on s.id=gsk.ErpStorageID
            LEFT JOIN {8}RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={9}
            LEFT JOIN {10}RaldalinStorageRelations qs on qs.ErpStorageID=s.id and qs.shopID={11}
            LEFT JOIN (select idinventory,idwarehouse,SUM(baseQuantity) as qty from ST_CurrentStock GROUP BY idinventory,idwarehouse) gs
            on gs.idinventory=p.id and gs.idwarehouse=s.id
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and gsk.shopID={9}
            and gsk.qty!=isnull(gs.qty,0)", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, sqlTop, "raldalin_sys_data..", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID);
            // The type column tells callers which branch a row came from. There is no ORDER BY, so
            // rows come back in whatever order the server returns the UNION ALL.
            return db.GetEntityList<UpdateStockParam>(sql);
        }



        /// <param name="ErpProductNo">ERP商品编号</param>
        /// <param name="ErpProductName">ERP商品编号名称</param>
        /// <param name="ErpStorageNo">ERP仓储编码</param>
        /// <param name="ErpStorageName">ERP仓储名称</param>
        /// <param name="shopID">连接商铺ID</param>
        /// <param name="pageCurrent">当前第几页</param>
        /// <param name="pageSize">当前页个数</param>
        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // PageSize must be set before GetResultToTable, which splits the result into pages of
            // this size.
            db.PageSize = pageSize;
            // Starts from raw ERP stock rows. The shop is tested inside the mapping joins, so a
            // product or warehouse mapped only for another shop still counts as unmapped here.
            db.AddSelect(@" ST_CurrentStock gs 
            LEFT JOIN AA_Inventory p on p.id = gs.idinventory
            LEFT JOIN AA_Warehouse s on s.id = gs.idwarehouse
            LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on qp.ErpProductID = p.id and qp.shopID=" + shopID +
            " LEFT JOIN raldalin_sys_data..RaldalinStorageRelations qs on qs.ErpStorageID = s.id and qs.shopID=" + shopID, "p.id");
            // A row qualifies when either mapping is missing. Stock rows with no warehouse are
            // excluded.
            db.AddFilter("(qp.EcShopSkuID is NULL or qs.EcShopStorageID is NULL) and gs.idwarehouse is not null");
            // Grouping by product and warehouse gives one row per pair. Two stock rows of 3 and 4
            // for the same pair show as Qty 7.
            db.Group = "p.id,p.code,p.name,s.id,s.code,s.name";
            // prec and krec carry the ERP product id and warehouse id.
            db.ColumnNames = @"p.id as prec ,p.code as ErpProductNo,p.name as ErpProductName,s.id as krec,
            s.code as ErpStorageNo,s.name as ErpStorageName,sum(gs.baseQuantity) as Qty";
            // Each text box adds a LIKE condition on the ERP code or name it names.
            db.AddWhereByTextBox("p.code", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.name", ErpProductName, QueryOperator.Like);
            db.AddWhereByTextBox("s.code", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.name", ErpStorageName, QueryOperator.Like);
            // Only products with isSale = 1 are listed.
            db.AddWhere("p.isSale", 1);
            int pagecount;
            // rowCount receives the total number of matching rows across all pages. The page count
            // is discarded.
            return db.GetResultToTable(pageCurrent, out rowCount, out pagecount).ToEntitiyList<StockInfo>();
        }


        /// <param name="ErpProductNo">ERP商品编号</param>
        /// <param name="ErpProductName">ERP商品编号名称</param>
        /// <param name="ErpStorageNo">ERP仓储编码</param>
        /// <param name="ErpStorageName">ERP仓储名称</param>
        /// <param name="shopID">连接商铺ID</param>
        /// <param name="pageCurrent">当前第几页</param>
        /// <param name="pageSize">当前页个数</param>
        public override List<StockInfo> GetStockCan(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, string StorageTime, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Runs the same two branches as GetAllSkuStock, with codes and names added and no top
            // clause, wrapped as derived table y. In the type 3 branch the shop test sits in the
            // AA_Inventory and AA_Warehouse joins. A RaldalinStock row of another shop therefore
            // gets null p and s, its mapping joins find nothing, and the not-NULL checks drop it.
            // The arguments fill placeholders 0 to 12 in order; shopID fills {7} and {8} back to
            // back.
            string select = string.Format(@"(SELECT qp.EcShopSkuID,p.code as ErpProductNo,p.name as ErpProductName,qp.OwnerID,
            qs.EcShopStorageID,s.code as ErpStorageNo,s.name as ErpStorageName,gs.Qty,1 as type 
            FROM (select idinventory,idwarehouse,SUM(baseQuantity) as qty from ST_CurrentStock GROUP BY idinventory,idwarehouse) gs   
            LEFT JOIN AA_Inventory p on p.id=gs.idinventory 
            LEFT JOIN AA_Warehouse s on s.id=gs.idwarehouse 
            LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={1}
            LEFT JOIN {2}RaldalinStorageRelations qs on qs.ErpStorageID=s.id and qs.shopID={3}
            LEFT JOIN {4}RaldalinStock gsk  on gsk.ErpProductId=p.id and gsk.erpStorageId=s.id and gsk.shopId={5}
            where qp.ErpProductID=p.id
            and qs.ErpStorageID=s.id
            and  s.id=gs.idwarehouse
            and gsk.Id is  null
            UNION ALL
            SELECT qp.EcShopSkuID,p.code as ErpProductNo,p.name as ErpProductName,qp.OwnerID,
            qs.EcShopStorageID,s.code as ErpStorageNo,s.name as ErpStorageName,isnull(gs.qty,0) as qty,3 as type
             FROM {6}RaldalinStock gsk 
            LEFT JOIN AA_Inventory p on p.id=gsk.ErpProductID  AND gsk.shopID={7} 
            LEFT JOIN AA_Warehouse s on s.id=gsk.ErpStorageID AND gsk.shopID={8} 
            LEFT JOIN {9}RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={10}
            LEFT JOIN {11}RaldalinStorageRelations qs on qs.ErpStorageID=s.id and qs.shopID={12}
            LEFT JOIN (select idinventory,idwarehouse,SUM(baseQuantity) as qty from ST_CurrentStock GROUP BY idinventory,idwarehouse) gs 
            on gs.idinventory=p.id and gs.idwarehouse=s.id
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and gsk.qty!=isnull(gs.qty,0) ) y", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID,
            "raldalin_sys_data..", shopID, shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID);
            db.PageSize = pageSize;
            // y.EcShopSkuID is passed with the derived table as the key column for paging.
            db.AddSelect(select, "y.EcShopSkuID");
            // The filters must use y's aliased columns, because the union is only visible through
            // the derived table.
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName, QueryOperator.Like);

            int pagecount;
            // rowCount receives the total count of the union after the text filters.
            return db.GetResultToTable(pageCurrent, out rowCount, out pagecount).ToEntitiyList<StockInfo>();
        }


        /// <param name="ErpProductNo">ERP商品编号</param>
        /// <param name="ErpProductName">ERP商品编号名称</param>
        /// <param name="ErpStorageNo">ERP仓储编码</param>
        /// <param name="ErpStorageName">ERP仓储名称</param>
        /// <param name="shopID">连接商铺ID</param>
        /// <param name="pageCurrent">当前第几页</param>
        /// <param name="pageSize">当前页个数</param>
        public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Page size is set before the source and filters, as in the other paged methods.
            db.PageSize = pageSize;
            // Lists rows already recorded in RaldalinStock for this shop whose product and warehouse
            // mappings both still exist; qty shown is the last synced value, not current ERP
            // stock.
            db.AddSelect(@"raldalin_sys_data..RaldalinStock qsk
            LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on qsk.ErpProductID=qp.ErpProductID and qsk.ShopID=qp.shopid
            LEFT JOIN raldalin_sys_data..RaldalinStorageRelations qs on qsk.ErpStorageID=qs.ErpStorageID and qsk.ShopID=qs.shopid
            LEFT JOIN AA_Inventory p on p.id = qsk.ErpProductID
            LEFT JOIN AA_Warehouse s on s.id = qsk.ErpStorageID ", "qsk.id");
            // An inner join would do the same. Because the joins are LEFT JOINs, rows are actually
            // removed only by these two filters.
            db.AddFilter("qp.EcShopSkuID is not NULL");
            db.AddFilter("qs.EcShopStorageID is not NULL");
            // The mapping joins match on qsk.ShopID, so once qsk is limited to this shop, the
            // mappings also come from this shop only.
            db.AddWhere("qsk.shopid", shopID);
            // prec and krec come from AA_Inventory and AA_Warehouse, so they are null when the ERP
            // product or warehouse no longer exists.
            db.ColumnNames = @"p.id as prec ,p.code as ErpProductNo,p.name as ErpProductName,s.id as krec,
            s.code as ErpStorageNo,s.name as ErpStorageName,qsk.qty as Qty,qsk.createtime,qsk.updatetime";
            // Each text filter is added only when its box has text.
            if (!string.IsNullOrEmpty(ErpProductNo))
            {
                db.AddWhereByTextBox("p.code", ErpProductNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpProductName))
            {
                db.AddWhereByTextBox("p.name", ErpProductName, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpStorageNo))
            {
                db.AddWhereByTextBox("s.code", ErpStorageNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpStorageName))
            {
                db.AddWhereByTextBox("s.name", ErpStorageName, QueryOperator.Like);
            }
            int pagecount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pagecount).ToEntitiyList<StockInfo>();
        }


        #endregion

        #region 仓库对应
        /// <param name="EcShopStorageNo">电商编码</param>
        /// <param name="EcShopStorageName">电商名称</param>
        /// <param name="RelationsType">是否对应 0;全部 1:对应 2:未对应</param>
        /// <param name="stypeType">库存类型</param>
        /// <param name="shopID">连接商铺ID</param>
        /// <param name="pageCurrent">当前第几页</param>
        /// <param name="pageSize">当前页个数</param>
        public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName, string RelationsType, string stypeType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Starts from every ERP warehouse and LEFT JOINs this shop's mapping, so qs columns
            // are null for unmapped warehouses.
            db.PageSize = pageSize;
            db.AddSelect("AA_Warehouse s LEFT JOIN raldalin_sys_data..RaldalinStorageRelations qs on s.id=qs.ErpStorageID and qs.shopID=" + shopID, "s.id");
            // RelationsType "1" keeps only mapped warehouses and "2" keeps only unmapped ones. Any
            // other value, including "0", adds no filter.
            if (RelationsType == "1")
            {
                db.AddFilter("qs.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qs.ID is null");
            }
            db.ColumnNames = @"qs.ID,qs.EcShopStorageID,qs.EcShopStorageNo,qs.EcShopStorageName,qs.IsEcDelete,s.id as ErpStorageID,
s.code as ErpStorageNo,s.name as ErpStorageName,qs.CreateTime";
            // These two parameters filter on the ERP warehouse code and name (s.code, s.name), not
            // on e-shop values.
            db.AddWhereByTextBox("s.code", EcShopStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.name", EcShopStorageName, QueryOperator.Like);
            int pagecount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pagecount).ToEntitiyList<RaldalinStorageRelations>();
        }

        /// <summary>
        /// 删除数据库中ErpStoraged的记录
        /// </summary>
        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
        {
            // The subquery finds mapping rows of any shop whose ERP warehouse no longer exists in
            // AA_Warehouse. The shopId test on the outer delete limits removal to this shop's
            // rows.
            string sql = @"delete raldalin_sys_data..RaldalinStorageRelations where ID in 
                                         (select qs.ID from raldalin_sys_data..RaldalinStorageRelations qs left join AA_Warehouse s on s.id=qs.ErpStorageID
                                          where s.id is null) and shopId=" + shopId;
            // Runs at once through ExecSQL. Nothing is returned.
            db.ExecSQL(sql);
        }

        /// <param name="ErpStorageNo">仓库编号</param>
        /// <param name="ErpStorageName">仓库名称</param>
        /// <param name="shopID">连接商铺ID</param>
        /// <param name="pageCurrent">当前第几页</param>
        /// <param name="pageSize">当前页个数</param>
        public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            // The shop test is in the warehouse join, so a mapping row of another shop gets a null
            // s. The s.id filter then drops it, along with mappings whose warehouse was deleted.
            db.AddSelect("raldalin_sys_data..RaldalinStorageRelations qs LEFT JOIN AA_Warehouse s on s.id=qs.ErpStorageID and qs.shopID=" + shopID, "qs.ErpStorageID");
            db.AddFilter("s.id is not null");
            // Only ERP warehouse columns are returned, as read from AA_Warehouse.
            db.ColumnNames = @"s.id as ErpStorageID,s.code as ErpStorageNo,s.name as ErpStorageName ";
            db.AddWhereByTextBox("s.code", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.name", ErpStorageName, QueryOperator.Like);
            int pagecount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pagecount).ToEntitiyList<RaldalinStorageRelations>();
        }
        /// <param name="ErpStorageNo">Erp仓储编码名称</param>
        /// <param name="ErpStorageName">Erp仓储名称</param>
        /// <param name="shopID">连接商铺ID</param>
        /// <param name="pageCurrent">当前第几页</param>
        /// <param name="pageSize">当前页个数</param>
        public override List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // ReasonType is a comma list of reason codes. "1,3" builds only the reason 1 and
            // reason 3 branches. "" splits into one empty element, and "" or any list containing
            // "0" selects every branch.
            string[] reasonTypeArr = ReasonType.Split(',');
            bool isAll = reasonTypeArr.Length == 0 || reasonTypeArr.Contains("0") || reasonTypeArr.Contains("");
            StringBuilder strSql = new StringBuilder();
            // Reason 1 (new): warehouses with no mapping and no fail record for this shop. Any
            // warehouse whose code or name appears more than once in AA_Warehouse is excluded,
            // because reason 4 reports those.
            if (isAll || reasonTypeArr.Contains("1"))
            {
                strSql.Append(string.Format(@"
                   select s.id as ErpStorageID,s.code as ErpStorageNo,s.name as ErpStorageName,1 as Reason,qs.EcShopStorageID,'新增' as message
                from AA_Warehouse s LEFT JOIN {0}RaldalinStorageRelations qs on qs.ErpStorageID=s.id and qs.shopID={1}
                left join {2}RaldalinStorageFail qpf on qpf.ErpStorageID=s.id and qpf.shopID={3} 
                where  qs.ErpStorageID is NULL  and qpf.ErpStorageID is null
                and s.code not in (select code from AA_Warehouse s GROUP BY s.code HAVING count(1)>1)
                and s.name not in (select name from AA_Warehouse s GROUP BY s.name HAVING count(1)>1)
               ", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID));
            }
            // Reason 2 (changed): mapped warehouses whose current code or name differs from the
            // values stored in the mapping row.
            if (isAll || reasonTypeArr.Contains("2"))
            {
                // The separator is added only after an earlier branch, so the SQL never begins
                // with UNION ALL.
                if (strSql.Length > 0)
                    strSql.AppendLine(" union ALL ");
                strSql.Append(string.Format(@" 
                --修改
                 select s.id as ErpStorageID,s.code as ErpStorageNo,s.name as ErpStorageName,2 as Reason,qs.EcShopStorageID,'修改' as message
                from AA_Warehouse s 
                LEFT JOIN {0}RaldalinStorageRelations qs on qs.ErpStorageID=s.id and qs.shopID={1}
                left join {2}RaldalinStorageFail qpf on qpf.ErpStorageID=s.id and qpf.shopID={3} 
                where qs.ErpStorageID is not NULL   and qpf.ErpStorageID is null
                and (s.name!=qs.ErpStorageName or s.code!=qs.ErpStorageNo) 
                and s.code not in (select code from AA_Warehouse s GROUP BY s.code HAVING count(1)>1)
                and s.name not in (select name from AA_Warehouse s GROUP BY s.name HAVING count(1)>1)
                ", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID));
            }
            // Reason 3 (deleted): this shop's mapping rows whose ERP warehouse is gone. The names
            // come from the mapping row, since AA_Warehouse has none.
            if (isAll || reasonTypeArr.Contains("3"))
            {
                if (strSql.Length > 0)
                    strSql.AppendLine(" union ALL ");
                strSql.Append(string.Format(@" 
                --删除
                 select qs.ErpStorageID,qs.ErpStorageNo,qs.ErpStorageName,3 as Reason,qs.EcShopStorageID,'删除' as message
                from {0}RaldalinStorageRelations qs LEFT JOIN AA_Warehouse s on qs.ErpStorageID=s.id and qs.shopID={1} 
                left join {2}RaldalinStorageFail qpf on qpf.ErpStorageID=qs.ErpStorageID and qpf.shopID={3}
                where s.id is NULL and qs.shopID={4}  and qpf.ErpStorageID is null
                ", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, shopID));
            }
            // Reason 4 (duplicates): one row per repeated code and one per repeated name. The id
            // and the other field come from the first row found (top 1). This branch is not
            // filtered by shop or by fail records.
            if (isAll || reasonTypeArr.Contains("4"))
            {
                if (strSql.Length > 0)
                    strSql.AppendLine(" union ALL ");
                strSql.Append(@" 
               --编号重复
                select (select top 1 s1.id from AA_Warehouse s1 where s1.code=s.code) as ErpStorageID,
                s.code as ErpStorageNo,
                (select top 1 s1.name from AA_Warehouse s1 where s1.code=s.code) as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'编号重复' as message
                 from AA_Warehouse s 
                GROUP BY s.code HAVING count(1)>1
                UNION all--名称重复
                select (select top 1 s1.id from AA_Warehouse s1 where s1.name=s.name) as ErpStorageID,
                (select top 1 s1.code from AA_Warehouse s1 where s1.name=s.name) as ErpStorageNo,
                s.name as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'名称重复' as message
                 from AA_Warehouse s 
                GROUP BY s.name HAVING count(1)>1 ");
            }
            // Reason 5 (failed): every fail record of this shop with its stored message. Code and
            // name are null when the warehouse no longer exists.
            if (isAll || reasonTypeArr.Contains("5"))
            {
                if (strSql.Length > 0)
                    strSql.AppendLine(" union ALL ");
                strSql.Append(string.Format(@"
                 ---失败列表
                 select qs.ErpStorageID,s.code as ErpStorageNo,s.name as ErpStorageName,5 as Reason,0 as EcShopStorageID,message
                from {0}RaldalinStorageFail qs 
                LEFT JOIN AA_Warehouse s on qs.ErpStorageID=s.id and qs.shopID={1}
                where   qs.shopID={2}
                ", "raldalin_sys_data..", shopID, shopID));
            }

            // When no branch is selected, for example ReasonType "7", nothing is queried. The
            // method returns null rather than an empty list, with rowCount 0.
            if (string.IsNullOrEmpty(strSql.ToString()))
            {
                rowCount = 0;
                return null;
            }

            db.PageSize = pageSize;
            // The combined union becomes derived table y, paged by y.ErpStorageID, so the text
            // filters apply to all branches alike.
            db.AddSelect(string.Format(@"
                ({0}) y", strSql.ToString()), "y.ErpStorageID");
            db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName, QueryOperator.Like);
            int pagecount;
            // rowCount is the total number of rows after filtering across every selected reason.
            return db.GetResultToTable(pageCurrent, out rowCount, out pagecount).ToEntitiyList<RaldalinStorageRelations>();
        }
        #endregion
    }
}

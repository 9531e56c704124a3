/*
 * Reads ERP stock, item and warehouse tables and checks them against the per-shop mapping and sync
 * tables kept in the raldalin_sys_data database, all through SQL Server queries. Stock lists fall
 * into three groups: pairs that need a sync, pairs that have no mapping, and pairs already synced.
 * Warehouse lists show mappings, warehouses that can be mapped, and warehouses that cannot be
 * mapped, each with a reason code. Each paged method sets PageSize, the FROM clause, filters and
 * columns on the IDataBase it is given before calling GetResultToTable. That call then fills
 * rowCount, and its rows become entity lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YYU8.Base
{
    /// <summary>
    /// The shop ID is joined into every SQL string, so each result only covers the mappings of that
    /// one shop.
    /// </summary>
    public class Stock : IStock
    {
        /// <summary>
        /// Runs the whole query in one call with no paging or text filters, and returns every
        /// pending pair for the shop.
        /// </summary>
        public override List<UpdateStockParam> GetAllSkuStock(IDataBase db, int shopID, string StorageTime, int top = 0)
        {
            // Pending stock changes. Quantities are summed per warehouse and item across
            // CurrentStock rows. The WHERE tests on qp and qs make those left joins act as inner
            // joins, so only items and warehouses mapped for this shop are returned. A row is kept
            // when nothing has been synced yet or the synced quantity differs. Example: rows of 3
            // and 5 give 8; if RaldalinStock already holds 8 for that pair, the pair is skipped.
            string sql = string.Format(@"SELECT qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID,gs.Qty,1 as type 
             FROM (select cWhCode,cInvCode,SUM(iQuantity) as qty from CurrentStock GROUP BY cWhCode,cInvCode) gs   
            LEFT JOIN Inventory p on p.cInvCode=gs.cInvCode 
            LEFT JOIN Warehouse s on s.cWhCode=gs.cWhCode 
            LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.I_id and qp.shopID={1}
            LEFT JOIN {2}RaldalinStorageRelations qs on qs.ErpStorageNo=s.cWhCode and qs.shopID={3} 
            LEFT JOIN {4}RaldalinStock gsk  on gsk.ErpProductId=p.I_id and gsk.erpStorageId=s.cWhCode and gsk.shopId={5}
            where qp.ErpProductID=p.I_id
            and qs.ErpStorageNo=s.cWhCode
            and s.cWhCode=gs.cWhCode
            and (gsk.Id is null or gsk.qty!=isnull(gs.qty,0))", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID);
            return db.GetEntityList<UpdateStockParam>(sql);
        }
        /// <summary>
        /// Lists ERP stock per item and warehouse where the item or the warehouse has no mapping
        /// for this shop, so that quantity cannot be synced.
        /// </summary>
        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            db.AddSelect(@"CurrentStock gs 
            LEFT JOIN Inventory p on p.cInvCode = gs.cInvCode
            LEFT JOIN Warehouse s on s.cWhCode = gs.cWhCode
            LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on qp.ErpProductID = p.I_id and qp.shopID=" + shopID + @"
            LEFT JOIN raldalin_sys_data..RaldalinStorageRelations qs on qs.ErpStorageNo = s.cWhCode and qs.shopID=" + shopID, "p.I_id");
            // One missing side is enough: an item that is mapped but sits in an unmapped warehouse
            // is still listed.
            db.AddFilter("(qp.EcShopSkuID is NULL or qs.EcShopStorageID is NULL) and gs.cWhCode is not null");//未关系表存在单据使用的仓库编号，不存在关系表
            // Grouping by item and warehouse sums iQuantity across all stock rows for that
            // pair.
            db.Group = "p.I_id,p.cInvCode,p.cInvName,s.cWhCode,s.cWhName";
            // prec and krec repeat the item ID and the warehouse code under other aliases next to
            // the readable code and name columns.
            db.ColumnNames = @"p.I_id as prec ,p.cInvCode as ErpProductNo,p.cInvName as ErpProductName,s.cWhCode as krec,
            s.cWhCode as ErpStorageNo,s.cWhName as ErpStorageName,sum(gs.iQuantity) as Qty";
            // Each search box adds a condition on its ERP column with QueryOperator.ContainsBegin.
            db.AddWhereByTextBox("p.cInvCode", ErpProductNo, QueryOperator.ContainsBegin);
            db.AddWhereByTextBox("p.cInvName", ErpProductName, QueryOperator.ContainsBegin);
            db.AddWhereByTextBox("s.cWhCode", ErpStorageNo, QueryOperator.ContainsBegin);
            db.AddWhereByTextBox("s.cWhName", ErpStorageName, QueryOperator.ContainsBegin);
            // Only items whose bSale flag is 1 are shown.
            db.AddWhere("p.bSale", 1);

            int totalPage;
            // rowCount gets the total across all pages; the page count is not used.
            return db.GetResultToTable(pageCurrent, out rowCount, out totalPage).ToEntitiyList<StockInfo>();
        }
        /// <summary>
        /// Pages and filters the same pending-stock set that GetAllSkuStock returns, adding ERP
        /// codes and names for display.
        /// </summary>
        public override List<StockInfo> GetStockCan(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, string StorageTime, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            int totalPage;
            
            // This matches the GetAllSkuStock query except for the added code and name columns, so
            // a change to one should be made to the other, or the screen and the sync will
            // disagree.
            string allKCsql = string.Format(@"(SELECT qp.EcShopSkuID,p.cInvCode as ErpProductNo,p.cInvName as ErpProductName,qp.OwnerID,
            qs.EcShopStorageID,s.cWhCode as ErpStorageNo,s.cWhName as ErpStorageName,gs.Qty,1 as type 
            FROM (select cWhCode,cInvCode,SUM(iQuantity) as qty from CurrentStock GROUP BY cWhCode,cInvCode) gs   
            LEFT JOIN Inventory p on p.cInvCode=gs.cInvCode 
            LEFT JOIN Warehouse s on s.cWhCode=gs.cWhCode 
            LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.I_id and qp.shopID={1}
            LEFT JOIN {2}RaldalinStorageRelations qs on qs.ErpStorageNo=s.cWhCode and qs.shopID={3}
            LEFT JOIN {4}RaldalinStock gsk  on gsk.ErpProductId=p.I_id and gsk.erpStorageId=s.cWhCode and gsk.shopId={5}
            where qp.ErpProductID=p.I_id
            and qs.ErpStorageNo=s.cWhCode
            and s.cWhCode=gs.cWhCode
            and (gsk.Id is null or gsk.qty!=isnull(gs.qty,0)) ) y", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID);
            db.PageSize = pageSize;
            // The query is wrapped as derived table y, so the filters below must use y's column
            // aliases, not the inner table aliases.
            db.AddSelect(allKCsql, "y.EcShopSkuID");
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.ContainsBegin);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.ContainsBegin);
            db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo, QueryOperator.ContainsBegin);
            db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName, QueryOperator.ContainsBegin);
            return db.GetResultToTable(pageCurrent, out rowCount, out totalPage).ToEntitiyList<StockInfo>();
        }
        /// <summary>
        /// Lists the quantities already stored in RaldalinStock for this shop, together with the
        /// item and warehouse mappings they were synced under.
        /// </summary>
        public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            // The mapping joins match on qsk.ShopID, so a row only picks up mappings of its own
            // shop. The left joins to Inventory and Warehouse keep rows whose ERP item or
            // warehouse has since been removed; those rows show null names.
            db.AddSelect(@"raldalin_sys_data..RaldalinStock qsk
            LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on qsk.ErpProductID=qp.ErpProductID and qsk.ShopID=qp.shopid
            LEFT JOIN raldalin_sys_data..RaldalinStorageRelations qs on qsk.ErpStorageID=qs.ErpStorageID and qsk.ShopID=qs.shopid
            LEFT JOIN Inventory p on p.I_id = qsk.ErpProductID
            LEFT JOIN Warehouse s on s.cWhCode = qsk.ErpStorageID ", "qsk.id");
            // Together these two filters drop any synced row whose item or warehouse mapping is
            // missing.
            db.AddFilter("qp.EcShopSkuID is not NULL");
            db.AddFilter("qs.EcShopStorageID is not NULL");
            // RaldalinStock is shared by all shops; this limits the rows to the current one.
            db.AddWhere("qsk.shopid", shopID);
            db.ColumnNames = @"p.I_id as prec ,p.cInvCode as ErpProductNo,p.cInvName as ErpProductName,s.cWhCode as krec,
            s.cWhCode as ErpStorageNo,s.cWhName as ErpStorageName,qsk.qty as Qty,qsk.createtime,qsk.updatetime";
            // Empty search text adds no condition.
            if (!string.IsNullOrEmpty(ErpProductNo))
            {
                db.AddWhereByTextBox("p.cInvCode", ErpProductNo, QueryOperator.ContainsBegin);
            }
            if (!string.IsNullOrEmpty(ErpProductName))
            {
                db.AddWhereByTextBox("p.cInvName", ErpProductName, QueryOperator.ContainsBegin);
            }
            if (!string.IsNullOrEmpty(ErpStorageNo))
            {
                db.AddWhereByTextBox("s.cWhCode", ErpStorageNo, QueryOperator.ContainsBegin);
            }
            if (!string.IsNullOrEmpty(ErpStorageName))
            {
                db.AddWhereByTextBox("s.cWhName", ErpStorageName, QueryOperator.ContainsBegin);
            }
            int totalPage;
            return db.GetResultToTable(pageCurrent, out rowCount, out totalPage).ToEntitiyList<StockInfo>();
        }

        /// <summary>
        /// 当前仓库关系表数据
        /// </summary>
        /// <param name="EcShopStorageNo">商店仓库编号</param>
        /// <param name="EcShopStorageName">商店仓库名称</param>
        /// <param name="RelationsType">关系类型(1 存在 2 不存在)</param>
        /// <param name="shopID">商店ID</param>
        /// <param name="pageCurrent">当前页</param>
        /// <param name="pageSize">页大小</param>
        /// <param name="rowCount">数据统计</param>
        public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName, string RelationsType, string stypeType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            db.AddSelect(@"Warehouse s LEFT JOIN raldalin_sys_data..RaldalinStorageRelations qs on s.cWhCode=qs.ErpStorageID and qs.shopID=" + shopID, "s.cWhCode");
            // "1" keeps only mapped warehouses and "2" keeps only unmapped ones. Any other value,
            // null included, returns both.
            if (RelationsType == "1")
            {
                db.AddFilter("qs.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qs.ID is null");
            }

            db.ColumnNames = @"qs.ID,qs.EcShopStorageID,qs.EcShopStorageNo,qs.EcShopStorageName,qs.IsEcDelete,s.cWhCode as ErpStorageID,
s.cWhCode as ErpStorageNo,s.cWhName as ErpStorageName,qs.CreateTime";
            // The EcShopStorage parameters filter the ERP warehouse code and name, not the
            // shop-side values.
            db.AddWhereByTextBox("s.cWhCode", EcShopStorageNo, QueryOperator.ContainsBegin);
            db.AddWhereByTextBox("s.cWhName", EcShopStorageName, QueryOperator.ContainsBegin);

            int totalPage;
            return db.GetResultToTable(pageCurrent, out rowCount, out totalPage).ToEntitiyList<RaldalinStorageRelations>();
        }

        /// <summary>
        /// Removes this shop's warehouse mappings whose ErpStorageID no longer matches any
        /// Warehouse code. Example: a mapping to "W9" is deleted once no warehouse has code "W9".
        /// It changes data and returns nothing.
        /// </summary>
        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
        {
            // The subquery looks at every shop, and the outer shopId condition limits the delete
            // to this shop's rows.
            string strSql = @"delete raldalin_sys_data..RaldalinStorageRelations where ID in 
                                         (select qs.ID from raldalin_sys_data..RaldalinStorageRelations qs left join Warehouse s on s.cWhCode=qs.ErpStorageID
                                          where s.cWhCode is null) and shopId=" + shopId;
            db.ExecSQL(strSql);
        }
        /// <summary>
        /// 可关联仓库数据
        /// </summary>
        /// <param name="ErpStorageNo">仓库编号</param>
        /// <param name="ErpStorageName">仓库名称</param>
        public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            // Because shopID sits in the ON clause, rows of other shops get null Warehouse
            // columns, and the filter below removes them. The result therefore covers this shop
            // only.
            db.AddSelect("raldalin_sys_data..RaldalinStorageRelations qs LEFT JOIN Warehouse s on s.cWhCode=qs.ErpStorageID and qs.shopID=" + shopID, "qs.ErpStorageID");
            db.AddFilter("s.cWhCode is not null");

            db.ColumnNames = @"s.cWhCode as ErpStorageID,s.cWhCode as ErpStorageNo,s.cWhName as ErpStorageName ";
            db.AddWhereByTextBox("s.cWhCode", ErpStorageNo, QueryOperator.ContainsBegin);
            db.AddWhereByTextBox("s.cWhName", ErpStorageName, QueryOperator.ContainsBegin);

            int totalPage;
            return db.GetResultToTable(pageCurrent, out rowCount, out totalPage).ToEntitiyList<RaldalinStorageRelations>();
        }

        /// <summary>
        /// 不可关联仓库数据
        /// </summary>
        /// <param name="ErpStorageNo">仓库编号</param>
        /// <param name="ErpStorageName">仓库名称</param>
        public override List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // ReasonType must not be null, because Split is called on it directly. Example: "1,3"
            // adds only the new and deleted sections.
            string[] types = ReasonType.Split(',');
            // The flag is true when ReasonType is empty or lists "0", and then all five sections
            // are added.
            bool isNewProduct = (types.Length == 0 || types.Contains("0") || types.Contains(""));
            System.Text.StringBuilder strSql = new System.Text.StringBuilder();
            // Reason 1: warehouses with no mapping for this shop and no recorded failure.
            if (isNewProduct || types.Contains("1"))
            {
                strSql.Append(string.Format(@"
                   select s.cWhCode as ErpStorageID,s.cWhCode as ErpStorageNo,s.cWhName as ErpStorageName,1 as Reason,qs.EcShopStorageID,'新增' as message
                from Warehouse s LEFT JOIN {0}RaldalinStorageRelations qs on qs.ErpStorageID=s.cWhCode and qs.shopID={1}
                left join {2}RaldalinStorageFail qpf on qpf.ErpStorageID=s.cWhCode and qpf.shopID={3} 
                where  qs.ErpStorageID is NULL  and qpf.ErpStorageID is null
               ", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID));//新增单据
            }
            // Reason 2: mapped warehouses whose current code or name differs from the values
            // stored in the mapping.
            if (isNewProduct || types.Contains("2"))
            {
                // " union ALL " is only added after an earlier section, so the SQL never starts
                // with it.
                if (strSql.Length > 0)
                { strSql.AppendLine(" union ALL "); }
                strSql.Append(string.Format(@" 
                 select s.cWhCode as ErpStorageID,s.cWhCode as ErpStorageNo,s.cWhName as ErpStorageName,2 as Reason,qs.EcShopStorageID,'修改' as message
                from Warehouse s 
                LEFT JOIN {0}RaldalinStorageRelations qs on qs.ErpStorageID=s.cWhCode and qs.shopID={1}
                left join {2}RaldalinStorageFail qpf on qpf.ErpStorageID=s.cWhCode and qpf.shopID={3} 
                where qs.ErpStorageID is not NULL   and qpf.ErpStorageID is null
                and (s.cWhName!=qs.ErpStorageName or s.cWhCode!=qs.ErpStorageNo) 
                ", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID));//修改单据
            }
            // Reason 3: this shop's mappings whose warehouse no longer exists. shopID also appears
            // in WHERE because the ON condition alone would keep other shops' rows.
            if (isNewProduct || types.Contains("3"))
            {
                if (strSql.Length > 0)
                { strSql.AppendLine(" union ALL "); }
                strSql.Append(string.Format(@"  
                 select qs.ErpStorageID,qs.ErpStorageNo,qs.ErpStorageName,3 as Reason,qs.EcShopStorageID,'删除' as message
                from {0}RaldalinStorageRelations qs LEFT JOIN Warehouse s on qs.ErpStorageID=s.cWhCode and qs.shopID={1} 
                left join {2}RaldalinStorageFail qpf on qpf.ErpStorageID=qs.ErpStorageID and qpf.shopID={3}
                where s.cWhCode is NULL and qs.shopID={4}  and qpf.ErpStorageID is null
                ", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, shopID));//删除单据
            }
            // Reason 4 checks every warehouse without regard to shop. Each code or name used more
            // than once gives one row, and the other columns come from a TOP 1 lookup. Example:
            // two warehouses named alike give one "名称重复" row carrying one of their codes.
            if (isNewProduct || types.Contains("4"))//编号或名称重复
            {
                if (strSql.Length > 0)
                { strSql.AppendLine(" union ALL "); }
                strSql.Append(@"  
                select (select top 1 s1.cWhCode from Warehouse s1 where s1.cWhCode=s.cWhCode) as ErpStorageID,
                s.cWhCode as ErpStorageNo,
                (select top 1 s1.cWhName from Warehouse s1 where s1.cWhCode=s.cWhCode) as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'编号重复' as message
                 from Warehouse s 
                GROUP BY s.cWhCode HAVING count(1)>1
                UNION all--名称重复
                select (select top 1 s1.cWhCode from Warehouse s1 where s1.cWhName=s.cWhName) as ErpStorageID,
                (select top 1 s1.cWhCode from Warehouse s1 where s1.cWhName=s.cWhName) as ErpStorageNo,
                s.cWhName as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'名称重复' as message
                 from Warehouse s 
                GROUP BY s.cWhName HAVING count(1)>1 ");
            }
            // Reason 5: failure records stored for this shop, shown with their saved message.
            if (isNewProduct || types.Contains("5"))
            {
                if (strSql.Length > 0)
                { strSql.AppendLine(" union ALL "); }
                strSql.Append(string.Format(@"
                 select qs.ErpStorageID,s.cWhCode as ErpStorageNo,s.cWhName as ErpStorageName,5 as Reason,0 as EcShopStorageID,message
                from {0}RaldalinStorageFail qs 
                LEFT JOIN Warehouse s on qs.ErpStorageID=s.cWhCode and qs.shopID={1}
                where   qs.shopID={2}
                ", "raldalin_sys_data..", shopID, shopID));
            }
            // This is reached only when no section matched, for example ReasonType "7". It returns
            // null rather than an empty list, with rowCount 0.
            if (string.IsNullOrEmpty(strSql.ToString()))
            {
                rowCount = 0;
                return null;
            }
            db.PageSize = pageSize;
            // Wrapping the union as y lets paging and the search filters apply to all sections at
            // once.
            db.AddSelect(string.Format(@"
                ({0}) y", strSql.ToString()), "y.ErpStorageID");

            db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo, QueryOperator.ContainsBegin);
            db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName, QueryOperator.ContainsBegin);
            int totalPage;
            return db.GetResultToTable(pageCurrent, out rowCount, out totalPage).ToEntitiyList<RaldalinStorageRelations>();
        }
    }
}

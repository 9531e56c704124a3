/*
 * Builds and runs the SQL for a per-shop stock and storage sync between the ERP's Storages,
 * Products and storehouse tables and the shop's RaldalinStorageRelations,
 * RaldalinProductRelations, RaldalinStock and RaldalinStorageFail tables. Most methods add a
 * source, filters, column names and a page size to the IDataBase instance passed in, then make one
 * GetResultToTable call and map the rows to entities with ToEntitiyList; the delete method sends
 * raw SQL through ExecSQL instead. The stock queries sum storehouse quantity per product and
 * storage and compare that total with the quantity last recorded in RaldalinStock. The storage
 * queries list mapped storages, unmapped storages and the reasons a storage cannot be synced. The
 * two virtual methods only return SQL text; GetStockCan wraps one of them as a derived table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base
{
    /// <summary>
    /// ZYJS implementation of the stock interface; it keeps no fields, so all state lives in the
    /// IDataBase passed to each call.
    /// </summary>
    public class Stock : Interface.IStock
    {
        /// <summary>
        /// Removes this shop's storage relations that point at an ERP storage id with no row in
        /// Storages.
        /// </summary>
        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
        {
            // The subquery finds orphaned relation ids across all shops, but the outer shopId
            // condition limits the delete to the given shop.
            string sql = @"delete RaldalinStorageRelations where ID in 
                                         (select qs.ID from RaldalinStorageRelations qs left join Storages s on s.storage_id=qs.ErpStorageID
                                          where s.storage_id is null) and shopId=" + shopId;

            db.ExecSQL(sql);
        }

        /// <summary>
        /// Pages ERP storages with their relation to this shop, if any; the result includes both
        /// mapped and unmapped storages.
        /// </summary>
        public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName, string RelationsType,string StypeType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinStorageRelations> lst = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            // shopID sits in the join condition, so a storage with no relation for this shop still
            // appears, with null qs columns, rather than being dropped.
            db.AddSelect("Storages s LEFT JOIN RaldalinStorageRelations qs on s.storage_id=qs.ErpStorageID and qs.shopID=" + shopID, "s.storage_id");
            // Only rows with deleted=0 and a parent_id other than '0' are listed; the same two
            // conditions define the active storage set in GetStorageCanNot.
            db.AddFilter("deleted=0");
            db.AddFilter("parent_id!='0'");
            // A StypeType of "0" or empty means no storage type filter.
            if (StypeType!="0"&&!string.IsNullOrEmpty(StypeType))
            {
                db.AddWhere("s.stypeid",StypeType);
            }
            // RelationsType "1" keeps only mapped storages and "2" keeps only unmapped ones; any
            // other value returns both.
            if (RelationsType == "1")
            {
                db.AddFilter("qs.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qs.ID is null");
            }
            db.ColumnNames = @"qs.ID,qs.EcShopStorageID,qs.EcShopStorageNo,qs.EcShopStorageName,qs.IsEcDelete,s.storage_id as ErpStorageID,
                                s.serial_number as ErpStorageNo,s.name as ErpStorageName,qs.CreateTime";
           
            // Number and name filters are added with Like on the ERP storage columns, even though
            // the parameters are named after the shop side.
            db.AddWhereByTextBox("s.serial_number", EcShopStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.name", EcShopStorageName, QueryOperator.Like);
            int pageCount;
            // The page count is read but not returned; only the list and rowCount reach the
            // caller.
            lst = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinStorageRelations>();

            return lst;
        }

        /// <summary>
        /// Pages the RaldalinStock records for this shop whose product and storage are both still
        /// mapped for the same shop.
        /// </summary>
        public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.AddSelect(@"RaldalinStock qsk
                                    LEFT JOIN RaldalinProductRelations qp on qsk.ErpProductID=qp.ErpProductID and qsk.ShopID=qp.shopid
                                    LEFT JOIN RaldalinStorageRelations qs on qsk.ErpStorageID=qs.ErpStorageID and qsk.ShopID=qs.shopid
                                    LEFT JOIN Products p on p.product_id = qsk.ErpProductID
                                    LEFT JOIN Storages s on s.storage_id = qsk.ErpStorageID ", "qsk.id");
            // These not-NULL filters on LEFT JOINed columns drop every stock record whose product
            // or storage relation is missing, so those joins act as inner joins.
            db.AddFilter("qp.EcShopSkuID is not NULL");
            db.AddFilter("qs.EcShopStorageID is not NULL");
            db.AddWhere("qsk.shopid", shopID);
            db.ColumnNames = @"p.product_id as prec,p.serial_number as ErpProductNo,p.name as ErpProductName,s.storage_id as krec,
                                s.serial_number as ErpStorageNo,s.name as ErpStorageName,qsk.qty as Qty,qsk.createtime,qsk.updatetime,qsk.msg,qsk.State";
            db.AddWhereByTextBox("p.serial_number", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.name", ErpProductName, QueryOperator.Like);
            db.AddWhereByTextBox("s.serial_number", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.name", ErpStorageName, QueryOperator.Like);

            db.PageSize = pageSize;
            int pageCount;
            var lst = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<StockInfo>();
            return lst;
        }

        /// <summary>
        /// Pages the stock rows that need pushing, using the SQL from GetAllSkuStockSql as a
        /// derived table named y.
        /// </summary>
        public override List<StockInfo> GetStockCan(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, string StorageTime, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<StockInfo> lst = new List<StockInfo>();
            int pageCount;
            string sql = GetAllSkuStockSql(shopID);
            // Wrapping the query as "(...) y" lets the filters below use the aliases ErpProductNo,
            // ErpStorageNo and so on through y.
            sql = string.Format("({0}) y", sql);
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
            lst = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<StockInfo>();
            return lst;
        }

        /// <summary>
        /// Same pending stock query as GetStockCan, taking a parameter object with an optional
        /// EcShopSkuID list and returning paging totals.
        /// </summary>
        public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, QueryStockCanParam param)
        {

            int pagecount = 0;
            int rowCount = 0;
            // First branch: the summed storehouse quantity per product and storage, for mapped
            // pairs whose RaldalinStock Qty differs or is absent. Example: storehouse rows of 5
            // and 4 for one pair give qty 9; a recorded Qty of 9 drops the pair, while 8 or no
            // record returns it with Qty 9. Second branch: a RaldalinStock record with no
            // storehouse rows and a nonzero qty is returned with Qty 0, so the shop side is
            // zeroed; a record already at 0 is not returned again.
            string sql = string.Format(@"SELECT qp.EcShopSkuID,p.serial_number as ErpProductNo,p.name as ErpProductName,qs.EcShopStorageID,s.serial_number as ErpStorageNo,s.name as ErpStorageName,qp.OwnerID,gs.Qty as Qty 
            FROM (select p_id,s_id,SUM(quantity) as qty from storehouse group by p_id,s_id) gs
            LEFT JOIN Products p on p.product_id=gs.p_id 
            LEFT JOIN Storages s on s.storage_id=gs.s_id
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.product_id and qp.shopID={0}
            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.storage_id and qs.shopID={0}
            left join RaldalinStock gsk on gsk.ErpProductID=p.product_id and gsk.ErpStorageID=s.storage_id and gsk.ShopID={0}
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and (gsk.Qty!=gs.qty or gsk.Qty is null)
            union all
			SELECT qp.EcShopSkuID,p.serial_number as ErpProductNo,p.name as ErpProductName,qs.EcShopStorageID,s.serial_number as ErpStorageNo,s.name as ErpStorageName,qp.OwnerID,0 as Qty 
            FROM RaldalinStock gsk 
            LEFT JOIN Products p on p.product_id=gsk.ErpProductID  AND gsk.shopId={0}
            LEFT JOIN Storages s on s.storage_id=gsk.ErpStorageID  AND gsk.shopId={0}
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.product_id and qp.shopID={0}
            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.storage_id and qs.shopID={0}
            LEFT JOIN (select p_id,s_id,SUM(quantity) as qty from storehouse group by p_id,s_id) gs 
            on gs.p_id=p.product_id and gs.s_id=s.storage_id
            where
            gsk.shopId={0}
            and qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and gs.p_Id is  NULL
            and gsk.qty!=0 ", param.shopID);
            // The appended IN condition ends up in the WHERE clause of the second union branch;
            // the first branch is narrowed only by the y.EcShopSkuID In filter added below.
            if (!string.IsNullOrEmpty(param.EcshopSkuIds))
            {
                // The SKU id list is bound as the parameter @EcShopSkuID.
                db.AddInParam("EcShopSkuID", param.EcshopSkuIds);
                sql += " and qp.EcShopSkuID in(@EcShopSkuID) ";
            }
            sql = string.Format("({0}) y", sql);
            db.PageSize = param.pageSize;

            // y.EcShopSkuID is the key column of the paged select.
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
            // This outer In filter applies to rows from both union branches.
            if (!string.IsNullOrEmpty(param.EcshopSkuIds))
            {
                db.AddWhereByTextBox("y.EcShopSkuID", param.EcshopSkuIds, QueryOperator.In);
            }
            List<StockInfo> lst = db.GetResultToTable(param.pageCurrent, out rowCount, out pagecount).ToEntitiyList<StockInfo>();
            // Unlike the list-returning methods, this result also carries pageCount and pageSize.
            return new PageResult<List<StockInfo>>()
            {
                pageSize=param.pageSize,
                pageCount=pagecount,
                rowCount=rowCount,
                data=lst
            };
        }

        /// <summary>
        /// Pages ERP stock that cannot be synced because its product or its storage has no relation
        /// for this shop.
        /// </summary>
        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<StockInfo> lst = new List<StockInfo>();
            db.PageSize = pageSize;
            db.AddSelect(@"storehouse gs 
                                    LEFT JOIN Products p on p.product_id = gs.p_id
                                    LEFT JOIN Storages s on s.storage_id = gs.s_id
                                    LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID = p.product_id and qp.shopID=" + shopID + @"
                                    LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID = s.storage_id and qs.shopID=" + shopID, "p.product_id");

            // A row is kept when either side is unmapped, so a mapped product in an unmapped
            // storage appears as well.
            db.AddFilter("(qp.EcShopSkuID is NULL or qs.EcShopStorageID is NULL)");
            // Grouping by product and storage turns the storehouse rows into one summed Qty per
            // pair, through the sum in ColumnNames.
            db.Group = "p.product_id,p.serial_number,p.name,s.storage_id,s.serial_number,s.name";

            db.ColumnNames = @"p.product_id as Prec ,p.serial_number as ErpProductNo,p.name as ErpProductName,s.storage_id as Krec,
                               s.serial_number as ErpStorageNo,s.name as ErpStorageName,sum(gs.quantity) as Qty";
            db.AddWhereByTextBox("p.serial_number", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.name", ErpProductName, QueryOperator.Like);
            db.AddWhereByTextBox("s.serial_number", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.name", ErpStorageName, QueryOperator.Like);
            int pageCount;
            lst = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<StockInfo>();
            return lst;
        }

        /// <summary>
        /// Returns the two-branch pending-stock SQL described in GetActualStockCan, with shopId
        /// substituted for every {0}; it is virtual, so a derived class can supply different SQL.
        /// </summary>
        public virtual string GetAllSkuStockSql(int shopId)
        {
            return string.Format(
@"SELECT qp.EcShopSkuID,p.serial_number as ErpProductNo,p.name as ErpProductName,qs.EcShopStorageID,s.serial_number as ErpStorageNo,s.name as ErpStorageName,qp.OwnerID,gs.Qty as Qty 
            FROM (select p_id,s_id,SUM(quantity) as qty from storehouse group by p_id,s_id) gs
            LEFT JOIN Products p on p.product_id=gs.p_id 
            LEFT JOIN Storages s on s.storage_id=gs.s_id
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.product_id and qp.shopID={0}
            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.storage_id and qs.shopID={0}
            left join RaldalinStock gsk on gsk.ErpProductID=p.product_id and gsk.ErpStorageID=s.storage_id and gsk.ShopID={0}
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and (gsk.Qty!=gs.qty or gsk.Qty is null)
            union all
			SELECT qp.EcShopSkuID,p.serial_number as ErpProductNo,p.name as ErpProductName,qs.EcShopStorageID,s.serial_number as ErpStorageNo,s.name as ErpStorageName,qp.OwnerID,0 as Qty 
            FROM RaldalinStock gsk 
            LEFT JOIN Products p on p.product_id=gsk.ErpProductID  AND gsk.shopId={0}
            LEFT JOIN Storages s on s.storage_id=gsk.ErpStorageID  AND gsk.shopId={0}
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.product_id and qp.shopID={0}
            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.storage_id and qs.shopID={0}
            LEFT JOIN (select p_id,s_id,SUM(quantity) as qty from storehouse group by p_id,s_id) gs 
            on gs.p_id=p.product_id and gs.s_id=s.storage_id
            where
            gsk.shopId={0}
            and qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and gs.p_Id is  NULL
            and gsk.qty!=0", shopId);
        }

        /// <summary>
        /// Returns a union SQL string for changed stock: type 1 rows give the summed quantity of
        /// mapped pairs matching RaldalinUpdateTime &gt; storageTime, and type 3 rows give Qty 0
        /// for RaldalinStock records with no matching storehouse row.
        /// </summary>
        public virtual string GetTimeStampAllSkuStockSql(int shopID, string storageTime, int top)
        {
            // {0} is the shop id, {1} the optional top clause and {2} storageTime, which is
            // inserted into the comparison as raw text, so the caller must pass it already in
            // valid SQL literal form.
            var sql = @"SELECT qp.EcShopSkuID,p.serial_number as ErpProductNo,p.name as ErpProductName,qs.EcShopStorageID,s.serial_number as ErpStorageNo,s.name as ErpStorageName,qp.OwnerID,sum(gs.quantity) as Qty,1 as type 
            FROM storehouse gs 
            LEFT JOIN Products p on p.product_id=gs.p_id 
            LEFT JOIN Storages s on s.storage_id=gs.s_id
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.product_id and qp.shopID={0}
            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.storage_id and qs.shopID={0}
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and RaldalinUpdateTime>{2}
            GROUP BY qp.EcShopSkuID,qp.OwnerID,p.serial_number,p.name,qs.EcShopStorageID,s.serial_number,s.name
            UNION ALL
            SELECT {1} qp.EcShopSkuID,p.serial_number as ErpProductNo,p.name as ErpProductName,qs.EcShopStorageID,s.serial_number as ErpStorageNo,s.name as ErpStorageName,qp.OwnerID,0 as Qty,3 as type 
            FROM RaldalinStock gsk 
            LEFT JOIN Products p on p.product_id=gsk.ErpProductID 
            LEFT JOIN Storages s on s.storage_id=gsk.ErpStorageID
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.product_id and qp.shopID={0}
            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.storage_id and qs.shopID={0}
            LEFT JOIN storehouse gs on p.product_id=gs.p_id  and s.storage_id=gs.s_id
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and gs.PtypeId is NULL
            and gsk.qty!=0
            GROUP BY qp.EcShopSkuID,qp.OwnerID,p.serial_number,p.name,qs.EcShopStorageID,s.serial_number,s.name";
            // A top of 0 means no row limit. Otherwise, for example, top 50 yields "top 50", and
            // it limits only the second SELECT, since {1} appears only there.
            var strTop = "";
            if (top != 0)
            {
                strTop = "top " + top;
            }
            return string.Format(sql, shopID, strTop, storageTime);

        }

        /// <summary>
        /// Pages the storages that have a relation and whose ERP storage still exists; these are
        /// the storages stock can be sent to.
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinStorageRelations> lst = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            // shopID is part of the join condition, so a relation belonging to another shop gets a
            // null s and is then removed by the storage_id not-null filter, leaving only this
            // shop's relations.
            db.AddSelect("RaldalinStorageRelations qs LEFT JOIN Storages s on s.storage_id=qs.ErpStorageID and qs.shopID=" + shopID, "qs.ErpStorageID");
            db.AddFilter("s.storage_id is not null");
            db.ColumnNames = @"s.storage_id as ErpStorageID,s.serial_number as ErpStorageNo,s.name as ErpStorageName ";
            
            db.AddWhereByTextBox("s.serial_number", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.name", ErpStorageName, QueryOperator.Like);
            int pageCount;
            lst = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinStorageRelations>();

            return lst;
        }

        /// <summary>
        /// Pages the storages that need attention, each tagged with a numeric Reason and a message,
        /// for the comma-separated reason codes in ReasonType.
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName,string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Split on an empty string returns one empty element, so an empty ReasonType selects
            // every reason, as "0" does; a null ReasonType throws before any query is built.
            var reasonTypes = ReasonType.Split(',');
            bool allType = reasonTypes.Length == 0 || reasonTypes.Contains("0") || reasonTypes.Contains("");
            StringBuilder parma = new StringBuilder();
            // Reason 1: active storages with no relation and no failure record for this shop,
            // whose serial number and name are each unique among active storages.
            if (allType || reasonTypes.Contains("1"))
            {
                parma.AppendFormat(@"
                  select s.storage_id as ErpStorageID,s.serial_number as ErpStorageNo,s.name as ErpStorageName,1 as Reason,qs.EcShopStorageID,'新增' as message
                from Storages s LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.storage_id and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=s.storage_id and qpf.shopID={0} 
                left join (select serial_number,count(0) as num from Storages s where s.deleted=0 and s.parent_id!='0' GROUP BY s.serial_number) g1 on g1.serial_number=s.serial_number and g1.num>1
                left join (select name,count(0) as num from Storages s where s.deleted=0 and s.parent_id!='0' GROUP BY s.name) g2 on g2.name=s.name and g2.num>1
                where s.deleted=0 and s.parent_id!='0' and qs.ErpStorageID is NULL  and qpf.ErpStorageID is null
                and g1.serial_number is null and g2.name is null
               ", shopID);
            }
            // Reason 2: mapped active storages, with no failure record, whose current name or
            // serial number differs from the one saved on the relation.
            if (allType || reasonTypes.Contains("2"))
            {
                // " union ALL " goes in only between branches, so whichever reason comes first
                // starts the SQL without a leading union.
                if (parma.Length > 0)
                {
                    parma.AppendLine(" union ALL ");
                }
                parma.AppendFormat(@" 
                --修改
                select s.storage_id as ErpStorageID,s.serial_number as ErpStorageNo,s.name as ErpStorageName,2 as Reason,qs.EcShopStorageID,'修改' as message
                from Storages s 
                LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.storage_id and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=s.storage_id and qpf.shopID={0} 
                left join (select serial_number,count(0) as num from Storages s where s.deleted=0 and s.parent_id!='0' GROUP BY s.serial_number) g1 on g1.serial_number=s.serial_number and g1.num>1
                left join (select name,count(0) as num from Storages s where s.deleted=0 and s.parent_id!='0' GROUP BY s.name) g2 on g2.name=s.name and g2.num>1
                where s.deleted=0 and s.parent_id!='0' and qs.ErpStorageID is not NULL   and qpf.ErpStorageID is null
                and (s.name!=qs.ErpStorageName or s.serial_number!=qs.ErpStorageNo) 
                and g1.serial_number is null and g2.name is null
                ", shopID);
            }
            // Reason 3: this shop's relations whose ERP storage is marked deleted=1; a relation
            // whose storage row is gone entirely has a null s.deleted and does not match.
            if (allType || reasonTypes.Contains("3"))
            {
                if (parma.Length > 0)
                {
                    parma.AppendLine(" union ALL ");
                }
                parma.AppendFormat(@" 
                --删除
                 select qs.ErpStorageID,qs.ErpStorageNo,qs.ErpStorageName,3 as Reason,qs.EcShopStorageID,'删除' as message
                from RaldalinStorageRelations qs LEFT JOIN Storages s on qs.ErpStorageID=s.storage_id and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=qs.ErpStorageID and qpf.shopID={0} 
                where s.deleted=1 and qs.shopID={0}  and qpf.ErpStorageID is null
                ", shopID);
            }
            // Reason 4 is not restricted by shop and has no placeholders, so it is added with
            // Append instead of AppendFormat.
            if (allType || reasonTypes.Contains("4"))
            {
                if (parma.Length > 0)
                {
                    parma.AppendLine(" union ALL ");
                }
               // Both halves group active storages by serial number or by name, keep groups with
               // more than one member, pick one storage id with top 1 and return the literal '0'
               // as EcShopStorageID.
               parma.Append(@" 
               --编号重复
                select (select top 1 s1.storage_id from Storages s1 where s1.serial_number=s.serial_number) as ErpStorageID,
                s.serial_number as ErpStorageNo,
                (select top 1 s1.name from Storages s1 where s1.serial_number=s.serial_number) as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'编号重复' as message
                 from Storages s 
                where s.deleted=0 and s.parent_id!='0' GROUP BY s.serial_number HAVING count(1)>1
                UNION all--名称重复
                select (select top 1 s1.storage_id from Storages s1 where s1.name=s.name) as ErpStorageID,
                (select top 1 s1.serial_number from Storages s1 where s1.name=s.name) as ErpStorageNo,
                s.name as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'名称重复' as message
                 from Storages s 
                where s.deleted=0 and s.parent_id!='0' GROUP BY s.name HAVING count(1)>1 ");
            }
            // Reason 5: every failure record stored for this shop, with its stored message and the
            // current ERP number and name.
            if (allType || reasonTypes.Contains("5"))
            {
                if (parma.Length > 0)
                {
                    parma.AppendLine(" union ALL ");
                }
                parma.AppendFormat(@"
                 ---失败列表
                select qs.ErpStorageID,s.serial_number as ErpStorageNo,s.name as ErpStorageName,5 as Reason,0 as EcShopStorageID,message
                from RaldalinStorageFail qs 
                LEFT JOIN Storages s on qs.ErpStorageID=s.storage_id and qs.shopID={0}
                where qs.shopID={0}
                ",shopID);
            }
            // An empty builder means none of codes 1 to 5 was requested (for example ReasonType
            // "9"); the method then returns null rather than an empty list, with rowCount 0.
            if (string.IsNullOrEmpty(parma.ToString()))
            {
                rowCount = 0;
                return null;
            }
            db.PageSize = pageSize;
            // The union is wrapped as the derived table y, so the Like filters and the
            // y.ErpStorageID key apply across all chosen reasons.
            db.AddSelect(string.Format(@"
                ({0}) y", parma.ToString()), "y.ErpStorageID");
            db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName, QueryOperator.Like);
            int pageCount;
            var lst = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinStorageRelations>();
            return lst;
        }

      
    }
}

/*
 * Builds SQL over the ERP tables GoodsStocks, ptype and stock, joined per shop with the Raldalin
 * relation, stock-record and failure tables, to pick stock rows to push and to page warehouse and
 * stock mapping lists. Rows to push come from GetAllSkuStock, which formats the SQL from
 * getTimeStampAllSkuStockSql and maps the rows to UpdateStockParam. The paging methods follow one
 * order on the passed IDataBase: set PageSize, AddSelect a table expression with its key column,
 * add filters, columns and grouping, then call GetResultToTable and convert the DataTable with
 * ToEntitiyList. Every builder setting must therefore come before that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

using System.Data;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QP.QP3SV41
{
    public class Stock : global::RALDALIN.Client.Business.Sync.ERP.Interface.IStock
    {
        #region 获取需要推送到WMS的商品和仓库列表 GetAllSkuStock()

        /// <summary>
        /// 获取需要推送到WMS的商品和仓库列表
        /// 2018-01-25 重新获取商品与仓库关系，将上次推送与本次不一样的也返回
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="top"></param>
        /// <returns></returns>
        public override List<UpdateStockParam> GetAllSkuStock(IDataBase db ,int shopID, string storageTime, int top = 0)
        {
            List<UpdateStockParam> list = new List<UpdateStockParam>();

            // The storage time is inserted unquoted as the right side of RaldalinUpdateTime>{2},
            // so the caller must pass text that is already a valid SQL value or expression; a top
            // of 0 adds no row limit.
            string sql = getTimeStampAllSkuStockSql(shopID, storageTime, top);

            // Each row of the two-branch query becomes one UpdateStockParam; its type column is 1
            // for a summed current quantity and 3 for a recorded pair that must be set to zero.
            return db.GetEntityList<UpdateStockParam>(sql);

        }
        /// <summary>
        /// 获取所有商品和仓库关系（新增，修改，删除）
        /// </summary>
        /// <returns></returns>
        public virtual string getAllSkuStockSql(int shopId)
        {
            //修改的
            return string.Format(@"SELECT qp.EcShopSkuID,p.usercode as ErpProductNo,p.fullname as ErpProductName,qs.EcShopStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qp.OwnerID,gs.Qty as Qty 
            FROM (select ptypeid,ktypeid,SUM(qty) as qty from GoodsStocks group by ptypeid,ktypeid) gs
            LEFT JOIN ptype p on p.typeid=gs.ptypeid 
            LEFT JOIN stock s on s.typeid=gs.ktypeid
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.rec and qs.shopID={0}
            left join RaldalinStock gsk on gsk.ErpProductID=p.rec and gsk.ErpStorageID=s.rec and gsk.ShopID={0}
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and (gsk.Qty!=gs.qty or gsk.Qty is null)
            union all
			SELECT qp.EcShopSkuID,p.usercode as ErpProductNo,p.fullname as ErpProductName,qs.EcShopStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qp.OwnerID,0 as Qty 
            FROM RaldalinStock gsk 
            LEFT JOIN ptype p on p.rec=gsk.ErpProductID 
            LEFT JOIN Stock s on s.rec=gsk.ErpStorageID
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.rec and qs.shopID={0}
            LEFT JOIN (select ptypeid,ktypeid,SUM(qty) as qty from GoodsStocks group by ptypeid,ktypeid) gs 
            on gs.ptypeid=p.typeid and gs.ktypeid=s.typeId
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and gs.ptypeId is  NULL
            and gsk.qty!=0",shopId);
        }
        /// <summary>
        /// 根据时间查询
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="storageTime"></param>
        /// <param name="top"></param>
        /// <returns></returns>
        public virtual string getTimeStampAllSkuStockSql(int shopID, string storageTime, int top)
        {
            // Branch type 1 sums GoodsStocks quantity per mapped SKU and shop warehouse, counting
            // only rows whose RaldalinUpdateTime is later than the given time; pairs whose product
            // or warehouse has no relation for the shop drop out on the NOT NULL checks. Branch
            // type 3 takes pairs recorded in RaldalinStock with a non-zero quantity that have no
            // GoodsStocks row left and reports them as 0. For example a recorded pair at quantity
            // 5 whose GoodsStocks row is gone comes back as type 3 with Qty 0.
            string sql =
                @"SELECT qp.EcShopSkuID,p.usercode as ErpProductNo,p.fullname as ErpProductName,qs.EcShopStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qp.OwnerID,sum(gs.Qty) as Qty,1 as type FROM GoodsStocks gs 
            LEFT JOIN ptype p on p.typeid=gs.ptypeid 
            LEFT JOIN stock s on s.typeid=gs.ktypeid
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.rec and qs.shopID={0}
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and RaldalinUpdateTime>{2}
            GROUP BY qp.EcShopSkuID,qp.OwnerID,p.usercode,p.fullname,qs.EcShopStorageID,s.usercode,s.fullname
            UNION ALL
            SELECT {1} qp.EcShopSkuID,p.usercode as ErpProductNo,p.fullname as ErpProductName,qs.EcShopStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qp.OwnerID,0 as Qty,3 as type FROM RaldalinStock gsk 
            LEFT JOIN ptype p on p.rec=gsk.ErpProductID 
            LEFT JOIN stock s on s.rec=gsk.ErpStorageID
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.rec and qs.shopID={0}
            LEFT JOIN GoodsStocks gs on gs.PtypeId=p.typeId and gs.KtypeId=s.typeid
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and gs.PtypeId is NULL
            and gsk.qty!=0
            GROUP BY qp.EcShopSkuID,qp.OwnerID,p.usercode,p.fullname,qs.EcShopStorageID,s.usercode,s.fullname";
            string top0 = "";
            // The TOP clause fills {1}, which stands only in the second SELECT, so top limits the
            // type 3 rows and not the type 1 rows; for top=50 that SELECT begins "SELECT top 50
            // qp.EcShopSkuID".
            if (top != 0)
            {
                top0 = "top " + top;
            }
            // Placeholders: {0} is the shop ID used in every relation join, {1} the TOP clause or
            // empty text, {2} the storage time as given.
            return string.Format(sql, shopID, top0, storageTime);

        }
        #endregion

        #region 获取商家仓库对应列表 GetRaldalinStorageRelations()

        /// <summary>
        /// 获取商家仓库对应列表
        /// </summary>
        /// <param name="EcShopStorageNo"></param>
        /// <param name="EcShopStorageName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db ,string EcShopStorageNo, string EcShopStorageName,string RelationsType,string StypeType,  int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinStorageRelations> list = new List<RaldalinStorageRelations>();

            {
                int tempRowCount;
                db.PageSize = pageSize;
                // Starts from every ERP warehouse and left-joins the shop's relations, so unmapped
                // warehouses also come back, with null relation columns; the shop ID sits in the
                // join condition, so relations of other shops never match.
                db.AddSelect("Stock s LEFT JOIN RaldalinStorageRelations qs on s.rec=qs.ErpStorageID and qs.shopID=" + shopID, "s.rec");
                // Only warehouses with deleted=0 and sonnum=0 are listed, the same condition
                // GetStorageCanNot uses for active warehouses.
                db.AddFilter("deleted=0");
				db.AddFilter("sonnum=0");

                // An empty or "0" StypeType leaves the STypeID filter off, so all types are
                // listed.
                if(StypeType !="0" && !string.IsNullOrEmpty(StypeType)){
                    db.AddWhere("s.STypeID", StypeType);
                }

                // RelationsType "1" keeps only mapped warehouses and "2" only unmapped ones; any
                // other value, null included, applies neither filter.
                if(RelationsType == "1"){
                    db.AddFilter("qs.ID is not null");
                }
                else if(RelationsType =="2"){
                    db.AddFilter("qs.ID is null");
                }
                db.ColumnNames = @"qs.ID,qs.EcShopStorageID,qs.EcShopStorageNo,qs.EcShopStorageName,qs.IsEcDelete,s.rec as ErpStorageID,
s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qs.CreateTime";
                // Both text filters match the ERP code and name columns, although the parameters
                // carry shop-side names.
                db.AddWhereByTextBox("s.usercode", EcShopStorageNo, QueryOperator.Like);
                db.AddWhereByTextBox("s.fullname", EcShopStorageName, QueryOperator.Like);

                // rowCount receives the total used for paging; the second count is not used here.
                DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out tempRowCount);

                list = dt.ToEntitiyList<RaldalinStorageRelations>();
            }
            return list;
        }
        #endregion

        #region 获取库存表可对应信息 StockCan

        public override List<StockInfo> GetStockCan(IDataBase db ,string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, string StorageTime, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            int tempRowCount;
            // getAllSkuStockSql returns pending changes with no time limit: mapped pairs whose
            // summed GoodsStocks quantity differs from the quantity last recorded in RaldalinStock
            // or has none recorded, plus recorded non-zero pairs with no GoodsStocks row, reported
            // as 0. For example summed 8 against recorded 5 is listed with Qty 8, while summed 5
            // against recorded 5 is left out.
            string sql = this.getAllSkuStockSql(shopID);
            // Wrapped as derived table y so the paging builder can filter on its aliased columns,
            // paging by y.EcShopSkuID.
            sql = string.Format(@"({0}) y", sql);
            db.PageSize = pageSize;

            db.AddSelect(sql, "y.EcShopSkuID");
            // Each text filter is added only when its value is non-empty, and matches with LIKE on
            // the columns of y.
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

            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out tempRowCount);
            List<StockInfo> list = new List<StockInfo>();
            list = dt.ToEntitiyList<StockInfo>();
            return list;
        }
        #endregion

        #region 获取库存表不可对应信息 StockCanNot

        /// <summary>
        /// 获取库存表不可对应信息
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
        public override List<StockInfo> GetStockCanNot(IDataBase db ,string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<StockInfo> list = new List<StockInfo>();

            int tempRowCount;
            db.PageSize = pageSize;
            // Every GoodsStocks row is joined to its ERP product and warehouse and to the shop's
            // relation for each of them.
            db.AddSelect(@"GoodsStocks gs 
LEFT JOIN ptype p on p.typeid = gs.ptypeid
LEFT JOIN stock s on s.typeid = gs.ktypeid
LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID = p.rec and qp.shopID=" + shopID + @"
LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID = s.rec and qs.shopID=" + shopID, "p.rec");
            // Keeps pairs where the product, the warehouse, or both lack a relation for the shop,
            // the opposite of the mapped pairs GetStockCan works on.
            db.AddFilter("(qp.EcShopSkuID is NULL or qs.EcShopStorageID is NULL)");
            // The group list must match the non-aggregated columns in ColumnNames, so Qty is the
            // sum over all GoodsStocks rows of one product and warehouse; a column added to one
            // must be added to the other.
            db.Group = "p.rec,p.usercode,p.fullname,s.rec,s.usercode,s.fullname";
            
            db.ColumnNames = @"p.rec as Prec ,p.usercode as ErpProductNo,p.fullname as ErpProductName,s.rec as Krec,
s.usercode as ErpStorageNo,s.fullname as ErpStorageName,sum(gs.Qty) as Qty";
            db.AddWhereByTextBox("p.usercode", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.fullname", ErpProductName, QueryOperator.Like);
            db.AddWhereByTextBox("s.usercode", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.fullname", ErpStorageName, QueryOperator.Like);
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out tempRowCount);
            list = dt.ToEntitiyList<StockInfo>();
            return list;
        }
        #endregion

        #region 获取已对应列表小工具Stock列表 GetStockAlready()

        public override List<StockInfo> GetStockAlready(IDataBase db ,string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {

            List<StockInfo> list = new List<StockInfo>();

            int tempRowCount;
            db.PageSize = pageSize;
            // Starts from the quantities recorded in RaldalinStock, matched to relations by
            // product or warehouse and the same shop, so Qty here is the last recorded value
            // rather than live GoodsStocks stock.
            db.AddSelect(@"RaldalinStock qsk
LEFT JOIN RaldalinProductRelations qp on qsk.ErpProductID=qp.ErpProductID and qsk.ShopID=qp.shopid
LEFT JOIN RaldalinStorageRelations qs on qsk.ErpStorageID=qs.ErpStorageID and qsk.ShopID=qs.shopid
LEFT JOIN ptype p on p.rec = qsk.ErpProductID
LEFT JOIN stock s on s.rec = qsk.ErpStorageID ", "qsk.id");
            // Records whose product or warehouse relation has since been removed drop out here.
            db.AddFilter("qp.EcShopSkuID is not NULL");
            db.AddFilter("qs.EcShopStorageID is not NULL");

            // The shop is filtered on the record itself; the relation joins follow it through
            // qsk.ShopID.
            db.AddWhere("qsk.shopid", shopID);
            db.ColumnNames = @"p.rec as prec ,p.usercode as ErpProductNo,p.fullname as ErpProductName,s.rec as krec,
s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qsk.qty as Qty,qsk.createtime,qsk.updatetime";
            db.AddWhereByTextBox("p.usercode", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.fullname", ErpProductName, QueryOperator.Like);
            db.AddWhereByTextBox("s.usercode", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.fullname", ErpStorageName, QueryOperator.Like);
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out tempRowCount);
            list = dt.ToEntitiyList<StockInfo>();
            return list;
        }
        #endregion

        #region 获取可对应仓库 GetStorageCan()

        /// <summary>
        /// 获取可对应仓库
        /// </summary>
        /// <param name="ErpStorageNo"></param>
        /// <param name="ErpStorageName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db ,string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinStorageRelations> list = new List<RaldalinStorageRelations>();

            int tempRowCount;
            db.PageSize = pageSize;
            // The shop ID is part of the join condition, so relations of other shops, and
            // relations whose ERP warehouse row is gone, get null s columns and are removed by the
            // s.rec filter below; what remains is the shop's mapped warehouses that still exist.
            db.AddSelect("RaldalinStorageRelations qs LEFT JOIN stock s on s.rec=qs.ErpStorageID and qs.shopID=" + shopID, "qs.ErpStorageID");
            db.AddFilter("s.rec is not null");

            db.ColumnNames = @"s.rec as ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName ";
            db.AddWhereByTextBox("s.usercode", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.fullname", ErpStorageName, QueryOperator.Like);

            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out tempRowCount);

            list = dt.ToEntitiyList<RaldalinStorageRelations>();
            return list;
        }
        #endregion

        #region 获取不可对应仓库 GetStorageCanNot()

        public override List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Calling Split on a null ReasonType throws, so callers must pass a string. An empty
            // item or "0" selects every reason: "" gives [""] and so all five, "1,3" gives only
            // new and deleted warehouses, and "1," gives all because of its empty item.
            string[] reasonArr = ReasonType.Split(',');
            bool all = reasonArr.Length == 0 || reasonArr.Contains("0") || reasonArr.Contains("");
            StringBuilder sql = new StringBuilder();
            if (all || reasonArr.Contains("1"))
            {
                // Reason 1, new: active warehouses with no relation and no failure record for the
                // shop. The g1 and g2 joins only match codes or names used by more than one active
                // warehouse, so requiring them null keeps duplicates out; those appear under
                // reason 4 instead.
                sql.AppendFormat(@"
                  select s.rec as ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,1 as Reason,qs.EcShopStorageID,'新增' as message
                from stock s LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.rec and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=s.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.usercode) g1 on g1.usercode=s.usercode and g1.num>1
                left join (select FullName,count(0) as num from stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.FullName) g2 on g2.FullName=s.FullName and g2.num>1
                where s.deleted=0 and s.sonnum=0 and qs.ErpStorageID is NULL  and qpf.ErpStorageID is null
                and g1.usercode is null and g2.fullname is null
               ", shopID);
            }
            if (all || reasonArr.Contains("2"))
            {
                // UNION ALL is inserted only after an earlier branch, so the text never starts
                // with it; every branch must return the same six columns in the same order.
                if (sql.Length > 0)
                {
                    sql.AppendLine(@" union ALL ");
                }
                // Reason 2, changed: mapped warehouses without a failure record whose current ERP
                // name or code differs from the ones stored in the relation, again with duplicates
                // excluded.
                sql.AppendFormat(@" 
                --修改
                select s.rec as ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,2 as Reason,qs.EcShopStorageID,'修改' as message
                from stock s 
                LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.rec and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=s.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.usercode) g1 on g1.usercode=s.usercode and g1.num>1
                left join (select FullName,count(0) as num from stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.FullName) g2 on g2.FullName=s.FullName and g2.num>1
                where s.deleted=0 and s.sonnum=0 and qs.ErpStorageID is not NULL   and qpf.ErpStorageID is null
                and (s.FullName!=qs.ErpStorageName or s.UserCode!=qs.ErpStorageNo) 
                and g1.usercode is null and g2.fullname is null
                ", shopID);
            }
            if (all || reasonArr.Contains("3"))
            {
                if (sql.Length > 0)
                {
                    sql.AppendLine(@" union ALL ");
                }
                // Reason 3, deleted: the shop's relations whose ERP warehouse row no longer
                // exists, reporting the code and name stored in the relation.
                sql.AppendFormat(@" 
                --删除
                 select qs.ErpStorageID,qs.ErpStorageNo,qs.ErpStorageName,3 as Reason,qs.EcShopStorageID,'删除' as message
                from RaldalinStorageRelations qs LEFT JOIN stock s on qs.ErpStorageID=s.rec and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=qs.ErpStorageID and qpf.shopID={0} 
                where s.rec is NULL and qs.shopID={0}  and qpf.ErpStorageID is null
                ", shopID);
            }
            if (all || reasonArr.Contains("4"))
            {
                if (sql.Length > 0)
                {
                    sql.AppendLine(@" union ALL ");
                }
                // Reason 4 lists one row per duplicated code and one per duplicated name among
                // active warehouses, taking the other fields from the first matching stock row
                // found; it uses Append because it has no shop placeholder and is not limited to a
                // shop.
                sql.Append(@" 
               --编号重复
                select (select top 1 s1.rec from stock s1 where s1.UserCode=s.UserCode) as ErpStorageID,
                s.UserCode as ErpStorageNo,
                (select top 1 s1.fullname from stock s1 where s1.UserCode=s.UserCode) as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'编号重复' as message
                 from stock s 
                where s.deleted=0 and s.sonnum=0 GROUP BY s.UserCode HAVING count(1)>1
                UNION all--名称重复
                select (select top 1 s1.rec from Stock s1 where s1.FullName=s.FullName) as ErpStorageID,
                (select top 1 s1.UserCode from stock s1 where s1.FullName=s.FullName) as ErpStorageNo,
                s.FullName as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'名称重复' as message
                 from stock s 
                where s.deleted=0 and s.sonnum=0 GROUP BY s.FullName HAVING count(1)>1 ");
            }
            if (all || reasonArr.Contains("5"))
            {
                if (sql.Length > 0)
                {
                    sql.AppendLine(@" union ALL ");
                }
                // Reason 5 lists every failure record of the shop with its stored message and the
                // warehouse's current code and name.
                sql.AppendFormat(@"
                 ---失败列表
                select qs.ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,5 as Reason,0 as EcShopStorageID,message
                from RaldalinStorageFail qs 
                LEFT JOIN stock s on qs.ErpStorageID=s.rec and qs.shopID={0}
                where qs.shopID={0}
                ", shopID);
            }
            // Reached when no listed reason code matched, for example ReasonType "6": rowCount is
            // 0 and the result is null, not an empty list, so callers must check for null.
            if (string.IsNullOrEmpty(sql.ToString()))
            {
                rowCount = 0;
                return null;
            }
            int tempRowCount;
            List<RaldalinStorageRelations> list = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;

            // The union is paged as derived table y by ErpStorageID, with LIKE filters on code and
            // name.
            db.AddSelect(string.Format(@"
                ({0}) y", sql.ToString()), "y.ErpStorageID");
            db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName, QueryOperator.Like);

            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out tempRowCount);

            list = dt.ToEntitiyList<RaldalinStorageRelations>();
            return list;
        }
        #endregion

        #region 获取ERP中删除的商家仓库对应记录 GetErpDeleteRaldalinStorageRelations()

        /// <summary>
        /// 获取ERP中删除的商家仓库对应记录
        /// </summary>
        /// <param name="shopId"></param>
        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db ,int shopId)
        {
            // Deletes, rather than returns, the shop's relations whose ERP warehouse row no longer
            // exists; the inner select looks across all shops and the outer shopId condition
            // limits the delete to this shop.
            string delSql = @"delete RaldalinStorageRelations where ID in 
                                         (select qs.ID from RaldalinStorageRelations qs left join Stock s on s.rec=qs.ErpStorageID
                                          where s.rec is null) and shopId=" + shopId;
            db.ExecSQL(delSql);
        }

        #endregion

        #region 根据店铺仓库ID获取对应ERP仓库分类ID GetStockTypeIDByEcShopStorageID()

        /// <summary>
        /// 获取对应ERP仓库分类ID
        /// </summary>
        /// <param name="EcShopStorageID"></param>
        /// <returns></returns>
        public override string GetStockTypeIDByEcShopStorageID(IDataBase db ,string EcShopStorageID, int shopId)
        {
            var raldalinDal = new RALDALIN.RaldalinDal();
            string result;
            // The ERP warehouse rec comes from the relation lookup in RaldalinDal.
            string krec = raldalinDal.GetErpStorageID(db, EcShopStorageID, shopId);
            // Results: "-1" when the shop warehouse has no ERP rec, "-2" when the rec has no stock
            // row with a type ID, otherwise the typeid text.
            if (string.IsNullOrEmpty(krec))
            {
                result = "-1";
            }
            else
            {
                // The parameter is added before GetString so the query can use @Krec.
                db.AddInParam("Krec", krec);
                string sql = "select typeid from stock where rec=@Krec";
                string typeid = db.GetString(sql);
                if (string.IsNullOrEmpty(typeid))
                {
                    result = "-2";
                }
                else
                {
                    result = typeid;
                }

            }
            return result;
        }

        #endregion

        #region 获取对应库存信息成本价 GetErpCostPrice()

        public override List<StockInfo> GetErpCostPrice(IDataBase db ,List<StockInfo> list)
        {
            //依据商家编码去查询成本价
            string skuNos = list.Select(x => x.ErpProductNo).ToJoinSqlString();
            // For every product whose code appears in the list, the cost is the stock-weighted
            // average over all warehouses, SUM(Total)/SUM(Qty), and 0 when the summed quantity is
            // 0. For example rows of quantity 2 with total 10 and quantity 3 with total 20 give
            // 30/5 = 6.
            string sql = @"select
                            a.ptypeid,
                            (select b.UserCode from ptype b where a.PtypeId=b.typeId) as UserCode,
                            case when SUM(Qty) =0 then 0 else (SUM(Total)/SUM(Qty))  end as CostPrice  
                            from 
                                GoodsStocks a
                            where 
                                PtypeId in (select typeId from ptype where usercode in (" + skuNos + @")) 
                            group by PtypeId ";
            DataTable dt = db.GetDataTable(sql);

            list.ForEach(i =>
            {
                // The code is matched in the DataTable filter expression with single quotes
                // doubled so a code containing a quote still parses; a null code is matched as an
                // empty string.
                DataRow[] drs = dt.Select("UserCode='" + (i.ErpProductNo ?? "").Replace("'", "''") + "'");
                if (drs == null || drs.Count() == 0)
                {
                    // Products with no GoodsStocks row get "-1", which callers can tell apart from
                    // a real cost of 0.
                    i.ErpCostPrice = "-1";
                    return;
                }
                // Uses the first matching row, passing the cost through ToKeepDecimalPlaces with 4
                // places and isIgnoreEndZero set before turning it into text.
                i.ErpCostPrice = drs[0]["CostPrice"].ToDecimalIfNull().ToKeepDecimalPlaces(4, isIgnoreEndZero: true).ToString();
            });

            // The items are changed in place, so the returned list is the same one passed in.
            return list;
        }

        #endregion
    }
}

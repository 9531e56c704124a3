/*
 * Reads and maintains the links between ERP warehouses and product stock on one side and one
 * online shop's warehouses and SKUs on the other. It serves the mapping screens and builds the
 * stock quantities to push. Most methods put a source, filters, columns and a paging key on the
 * caller's IDataBase, then call GetResultToTable for one page and map the DataTable to entities.
 * The other methods run stored procedures and read the rows from the first result table and the
 * total from the second. The mapping tables are joined on the shop id, and quantities come from
 * GoodsStocks summed per product and warehouse, compared against RaldalinStock, which holds the
 * last pushed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System.Data;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.Base
{
    /// <summary>
    /// Stock-side data access for one shop link: ERP warehouses (stock), their mapping rows
    /// (RaldalinStorageRelations), the pushed-stock table (RaldalinStock) and the quantities in
    /// GoodsStocks. Most methods build a paged query on the passed IDataBase and read the total row
    /// count through an out parameter.
    /// </summary>
    public class Stock : IStock
    {
        #region 删除无效的仓库对照
        /// <summary>
        /// Removes this shop's warehouse mappings whose ERP warehouse row no longer exists in
        /// Stock. For example, a mapping with ErpStorageID 7 is deleted when Stock has no row with
        /// rec 7.
        /// </summary>
        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db,int shopId)
        {
          // The subquery finds mapping IDs with no matching Stock row for any shop. The trailing
          // shopId condition then limits the delete to the given shop.
          string sql=@"delete RaldalinStorageRelations where ID in 
                                         (select qs.ID from RaldalinStorageRelations qs left join Stock s on s.rec=qs.ErpStorageID
                                          where s.rec is null) and shopId="+shopId;
            // Runs at once and returns nothing, so callers cannot tell how many mappings were
            // removed.
            db.ExecSQL(sql);
        }
        
        #endregion

        #region 获取仓库信息

        /// <summary>
        /// 获取ERP仓库表和对照表的关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="EcShopStorageNo"></param>
        /// <param name="EcShopStorageName"></param>
        /// <param name="RelationsType"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        override public List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName, string RelationsType, string stypeType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var relationsList = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            // Stock drives the query, so every listed ERP warehouse appears even without a
            // mapping. The shop id sits in the join condition rather than in WHERE, so a warehouse
            // mapped only to another shop still shows, with null mapping columns. s.rec is the
            // paging order key.
            db.AddSelect("Stock s LEFT JOIN RaldalinStorageRelations qs on s.rec=qs.ErpStorageID and qs.shopID=" + shopID, "s.rec");
            // Only Stock rows with deleted=0 and sonnum=0 are listed. The same pair of conditions
            // marks usable warehouses in the other queries here.
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            // RelationsType "1" keeps mapped warehouses only and "2" keeps unmapped ones only. Any
            // other value, including null or empty, applies no mapping filter.
            if (RelationsType == "1")
            {
                db.AddFilter("qs.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qs.ID is null");
            }
            // The ERP columns are aliased from Stock rather than from the mapping row, so unmapped
            // warehouses still fill ErpStorageID, ErpStorageNo and ErpStorageName while the qs
            // columns stay null.
            db.ColumnNames = @"qs.ID,qs.EcShopStorageID,qs.EcShopStorageNo,qs.EcShopStorageName,qs.IsEcDelete,s.rec as ErpStorageID,
s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qs.CreateTime";
            // The text filters search the ERP warehouse code and name, not the shop-side code and
            // name, even though the parameters are named after the shop side.
            db.AddWhereByTextBox("s.usercode", EcShopStorageNo);
            db.AddWhereByTextBox("s.fullname", EcShopStorageName);

            int rc_out;
            int pc_out;

            // rowCount receives the total number of matching rows across all pages; the page count
            // output is discarded.
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pc_out);
            var rt = dt.ToEntitiyList<RaldalinStorageRelations>();

            return rt;
        }

        /// <summary>
        /// Lists ERP warehouses that have a mapping and still exist. Because s.rec must be non-null
        /// and the shop condition is inside that join, only this shop's mappings with a live Stock
        /// row remain. Unlike the method above, this one does not check deleted or sonnum.
        /// </summary>
        override public List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var relationsList = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            db.AddSelect("RaldalinStorageRelations qs LEFT JOIN stock s on s.rec=qs.ErpStorageID and qs.shopID=" + shopID, "qs.ErpStorageID");
            db.AddFilter("s.rec is not null");
            db.ColumnNames = @"s.rec as ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName ";
            db.AddWhereByTextBox("s.usercode", ErpStorageNo);
            db.AddWhereByTextBox("s.fullname", ErpStorageName);

            int rc_out;
            int pc_out;

            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pc_out);

            var rt = dt.ToEntitiyList<RaldalinStorageRelations>();

            return rt;
        }

        /// <summary>
        /// Lists warehouses that need attention before a sync, as a union of up to five reason
        /// groups: 1 new, 2 changed, 3 deleted, 4 duplicate code or name, and 5 earlier failure.
        /// Each row carries its Reason number and message, and the result is paged like the other
        /// lists.
        /// </summary>
        override public List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // ReasonType is a comma-separated list of reason codes. For example, "1,3" builds only
            // the new and deleted branches. A string containing "0" or an empty element, such as
            // "" or "1,,3", selects every branch.
            string[] reasonTypeList = ReasonType.Split(new char[] { ',' });
            bool isAll = reasonTypeList.Length == 0 || reasonTypeList.Contains("0") || reasonTypeList.Contains("");
            StringBuilder sbSql = new StringBuilder();
            // Reason 1 covers active warehouses with no mapping and no failure record for this
            // shop. g1 and g2 join only on codes or names shared by more than one active
            // warehouse, so requiring them to be null keeps only warehouses whose code and name
            // are both unique.
            if (isAll || reasonTypeList.Contains("1"))
            {
                sbSql.AppendFormat(@"
                  select s.rec as ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,1 as Reason,qs.EcShopStorageID,'新增' as message
                from stock s LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.rec and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=s.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.usercode) g1 on g1.usercode=s.usercode and g1.num>1
                left join (select FullName,count(0) as num from stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.FullName) g2 on g2.FullName=s.FullName and g2.num>1
                where s.deleted=0 and s.sonnum=0 and qs.ErpStorageID is NULL  and qpf.ErpStorageID is null
                and g1.usercode is null and g2.fullname is null
               ", shopID);
            }
            // Reason 2 covers mapped warehouses whose current fullname or usercode differs from
            // the copy stored in the mapping row. Failed and duplicate warehouses are excluded the
            // same way as in reason 1.
            if (isAll || reasonTypeList.Contains("2"))
            {
                // UNION ALL is added only when an earlier branch was written, so the combined SQL
                // never starts with it and works for any subset of reasons.
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                sbSql.AppendFormat(@" 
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
            // Reason 3 covers this shop's mappings whose Stock row is gone. The ERP columns come
            // from the mapping row because the Stock side is null.
            if (isAll || reasonTypeList.Contains("3"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                sbSql.AppendFormat(@" 
                --删除
                 select qs.ErpStorageID,qs.ErpStorageNo,qs.ErpStorageName,3 as Reason,qs.EcShopStorageID,'删除' as message
                from RaldalinStorageRelations qs LEFT JOIN stock s on qs.ErpStorageID=s.rec and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=qs.ErpStorageID and qpf.shopID={0} 
                where s.rec is NULL and qs.shopID={0}  and qpf.ErpStorageID is null
                ", shopID);
            }
            // Reason 4 produces one row per warehouse code, and one per name, shared by more than
            // one active warehouse. For example, two warehouses coded A01 yield a single row. TOP
            // 1 without ORDER BY returns any one of the matching warehouses for the ID and other
            // column. These rows ignore the shop and carry EcShopStorageID '0'.
            if (isAll || reasonTypeList.Contains("4"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                // Append is used instead of AppendFormat because this branch has no shop
                // placeholder.
                sbSql.Append(@" 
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
            // Reason 5 lists this shop's failure records whose ERP warehouse still exists,
            // together with the stored failure message.
            if (isAll || reasonTypeList.Contains("5"))
            {
                if (sbSql.Length > 0)
                {
                    sbSql.AppendLine(" union ALL ");
                }
                sbSql.AppendFormat(@"
                 ---失败列表
                select s.rec as ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,5 as Reason,0 as EcShopStorageID,message
                from RaldalinStorageFail qs 
                LEFT JOIN stock s on qs.ErpStorageID=s.rec and qs.shopID={0}
                where s.rec is not NULL and qs.shopID={0}
                ", shopID);
            }
            // No branch is built when every code is unknown, for example "9". In that case the
            // method returns null, not an empty list, and sets rowCount to 0, so callers must
            // handle null.
            if (string.IsNullOrEmpty(sbSql.ToString()))
            {
                rowCount = 0;
                return null;
            }
            var relationsList = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            // The union is wrapped as derived table y so the text filters and paging apply to the
            // combined rows, ordered by ErpStorageID.
            db.AddSelect(string.Format(@"
                ({0}) y", sbSql.ToString()), "y.ErpStorageID");
            db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo);
            db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName);

            int pc_out = 0;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pc_out);

            var rt = dt.ToEntitiyList<RaldalinStorageRelations>();

            return rt;
        }

        #endregion

        #region 获取库存信息

        /// <summary>
        /// 获取当前网店全量库存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        override public List<UpdateStockParam> GetAllSkuStock(IDataBase db, int shopID, string StorageTime, int top = 0)
        {
            // Builds the full set of quantities to push for one shop. The first branch (type 1)
            // sums GoodsStocks per shop SKU, shop warehouse and OwnerID for products and
            // warehouses that are both mapped. The second branch (type 3) emits Qty 0 for pushed
            // pairs in RaldalinStock that still hold a non-zero quantity but no longer have a
            // GoodsStocks row. This lets stock removed in the ERP be pushed as zero.
            List<UpdateStockParam> relationsList = new List<UpdateStockParam>();
            // The first branch only counts rows whose RaldalinUpdateTime is later than the
            // @StorageTime parameter. The second branch does not use the time.
            string sqltemplate = @"SELECT qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID,sum(gs.Qty) as Qty,1 as type FROM GoodsStocks gs 
                        LEFT JOIN ptype p on p.typeid=gs.ptypeid 
                        LEFT JOIN stock s on s.typeid=gs.ktypeid
                        LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
                        LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.rec and qs.shopID={0}
                        where qp.EcShopSkuID is not NULL
                        and qs.EcShopStorageID is not NULL
                        and RaldalinUpdateTime>@StorageTime
                        GROUP BY qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID
                        UNION ALL
                        SELECT {1} qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID,0 as Qty,3 as type FROM RaldalinStock gsk 
                        LEFT JOIN ptype p on p.rec=gsk.ErpProductID 
                        LEFT JOIN stock s on s.rec=gsk.ErpStorageID
                        LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
                        LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.rec and qs.shopID={0}
                        LEFT JOIN GoodsStocks gs on gs.PtypeId=p.typeId and gs.KtypeId=s.typeid
                        where qp.EcShopSkuID is not NULL
                        and qs.EcShopStorageID is not NULL
                        and gs.PtypeId is NULL
                        and gsk.qty!=0
                        GROUP BY qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID";
            string sql1 = "";
            // top limits only the second branch. For example, top=100 inserts "top 100" into that
            // SELECT, and top=0 leaves it unlimited.
            if (top != 0)
            {
                sql1 = "top " + top;
            }
            // The parameter must be added before the query runs, because the SQL refers to
            // @StorageTime.
            db.AddInParam("StorageTime", StorageTime);
            // {0} becomes the shop id and {1} becomes the optional top clause.
            return db.GetEntityList<UpdateStockParam>(string.Format(sqltemplate, shopID, sql1));
        }

        /// <summary>
        /// 已同步的库存
        /// </summary>
        override public List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<StockInfo> relationsList = new List<StockInfo>();
            db.PageSize = pageSize;
            // RaldalinStock drives this query, so only pairs already pushed for the shop are shown.
            // The product join also matches on EcShopSkuID, so the qp columns are null if the SKU
            // mapping changed after the push.
            db.AddSelect(@"RaldalinStock qsk
LEFT JOIN RaldalinProductRelations qp on qsk.ErpProductID=qp.ErpProductID and qsk.ShopID=qp.shopid and qsk.EcShopSkuID=qp.EcShopSkuID
LEFT JOIN RaldalinStorageRelations qs on qsk.ErpStorageID=qs.ErpStorageID and qsk.ShopID=qs.shopid
LEFT JOIN ptype p on p.rec = qsk.ErpProductID
LEFT JOIN stock s on s.rec = qsk.ErpStorageID ", "qsk.id");
            // Rows are limited to this shop through RaldalinStock.shopid. The mapping joins also
            // match on the shop.
            db.AddWhere("qsk.shopid", shopID);
            // Qty, the times, msg, State and ErpCostPrice are the values stored when the stock was
            // pushed, not current ERP stock.
            db.ColumnNames = @"p.rec as prec ,p.usercode as ErpProductNo,p.fullname as ErpProductName,s.rec as krec,
s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qsk.qty as Qty,qsk.createtime,qsk.updatetime,qsk.msg,qsk.State,qsk.ErpCostPrice,
qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification";
            db.AddWhereByTextBox("p.usercode", ErpProductNo);
            db.AddWhereByTextBox("p.fullname", ErpProductName);
            db.AddWhereByTextBox("s.usercode", ErpStorageNo);
            db.AddWhereByTextBox("s.fullname", ErpStorageName);

            int rc_out;
            int pc_out;

            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pc_out);
            var rt = dt.ToEntitiyList<StockInfo>();

            return rt;
        }

        /// <summary>
        /// 能同步的实际库存（大于0的虚拟仓）
        /// </summary>
        override public List<StockInfo> GetStockCan(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, string StorageTime, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<StockInfo> relationsList = new List<StockInfo>();
            db.PageSize = pageSize;
            //增加EcShopSkuID的判断
            int rc_out;
            // The first branch sums GoodsStocks per product and warehouse and keeps mapped pairs
            // whose pushed quantity differs or that were never pushed. For example, stock rows of
            // 3 and 2 give 5: a pushed 5 is skipped, while a pushed 4 or no pushed row is listed.
            // The second branch lists pushed non-zero pairs that no longer have stock, with Qty 0.
            String strsql = @"(SELECT qp.EcShopSkuID,p.usercode as ErpProductNo,p.fullname as ErpProductName,qp.OwnerID,
            qs.EcShopStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,gs.Qty as Qty,1 as type 
            FROM (select ptypeid,ktypeid,SUM(qty) as qty from GoodsStocks group by ptypeid,ktypeid) gs
            LEFT JOIN ptype p on p.typeid=gs.ptypeid 
            LEFT JOIN stock s on s.typeid=gs.ktypeid
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.rec and qs.shopID={0}
            left join RaldalinStock gsk on gsk.ErpProductID=p.rec and gsk.ErpStorageID=s.rec and gsk.ShopID={0}
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and (gsk.Qty!=gs.qty or gsk.Qty is null)
            UNION ALL
            SELECT qp.EcShopSkuID,p.usercode as ErpProductNo,p.fullname as ErpProductName,qp.OwnerID,
            qs.EcShopStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,0 as Qty,3 as type
             FROM RaldalinStock gsk 
            LEFT JOIN ptype p on p.rec=gsk.ErpProductID and gsk.shopID={0}
            LEFT JOIN stock s on s.rec=gsk.ErpStorageID and gsk.shopID={0}
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.rec and qs.shopID={0}
            LEFT JOIN GoodsStocks gs on gs.PtypeId=p.typeId and gs.KtypeId=s.typeid
            where qp.EcShopSkuID is not NULL
            and qs.EcShopStorageID is not NULL
            and gs.PtypeId is NULL
            and gsk.qty!=0
            GROUP BY qp.EcShopSkuID,p.usercode,p.fullname,qs.EcShopStorageID,s.usercode,s.fullname,qp.OwnerID) y";
            // {0} in the template takes the shop id. Paging is ordered by y.EcShopSkuID.
            db.AddSelect(string.Format(strsql, shopID, StorageTime), "y.EcShopSkuID");
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName);
            db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo);
            db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName);

            // rowCount receives the total rows; the page count goes into rc_out and is not used.
            return db.GetResultToTable(pageCurrent, out rowCount, out rc_out).ToEntitiyList<StockInfo>(); ;
        }

        /// <summary>
        ///不能同步的实际库存（大于0的虚拟仓）
        /// </summary>
        override public List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<StockInfo> relationsList = new List<StockInfo>();
            db.PageSize = pageSize;
            int rc_out;

            // Lists stock that cannot be pushed because its product or its warehouse has no
            // mapping for this shop. The shop id is in each mapping join so that other shops'
            // mappings do not count.
            db.AddSelect(@"GoodsStocks gs 
            LEFT JOIN ptype p on p.typeid = gs.ptypeid
            LEFT JOIN stock s on s.typeid = gs.ktypeid
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID = p.rec and qp.shopID=" + shopID + @"
            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID = s.rec and qs.shopID=" + shopID, "p.rec");
            //增加EcShopSkuID的判断
            db.AddFilter("(qp.EcShopSkuID is NULL or qs.EcShopStorageID is NULL)");
            // Group must list every non-aggregated column in ColumnNames. It yields one row per
            // product and warehouse with the summed quantity.
            db.Group = "p.rec,p.usercode,p.fullname,s.rec,s.usercode,s.fullname";
            db.ColumnNames = @"p.rec as prec ,p.usercode as ErpProductNo,p.fullname as ErpProductName,s.rec as Krec,
            s.usercode as ErpStorageNo,s.fullname as ErpStorageName,sum(gs.Qty) as Qty";
            db.AddWhereByTextBox("p.usercode", ErpProductNo);
            db.AddWhereByTextBox("p.fullname", ErpProductName);
            db.AddWhereByTextBox("s.usercode", ErpStorageNo);
            db.AddWhereByTextBox("s.fullname", ErpStorageName);

            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out rc_out);

            return dt.ToEntitiyList<StockInfo>();
        }

        /// <summary>
        /// Translates a shop warehouse ID into the typeid of the mapped ERP Stock row. It returns
        /// "-1" when the shop warehouse has no mapping and "-2" when the mapped Stock row is
        /// missing or has an empty typeid, so callers must check for these strings before using the
        /// result as a typeid.
        /// </summary>
        override public string GetStockTypeIDByEcShopStorageID(IDataBase db, string EcShopStorageID, int shopId)
        {
            var raldalinDal = new RaldalinDal();
            var strEcShopStorageID = raldalinDal.GetErpStorageID(db, EcShopStorageID, shopId);
            string szEcShopStorage;//查询关联的实际仓库
            if (string.IsNullOrEmpty(strEcShopStorageID))
            {
                szEcShopStorage = "-1";
            }
            else
            {
                // @Krec is bound just before GetString, which reads the typeid of the Stock row
                // with that rec.
                db.AddInParam("Krec", strEcShopStorageID);
                string sql = "select typeid from stock where rec=@Krec";
                string typeID = db.GetString(sql);
                if (string.IsNullOrEmpty(typeID))
                {
                    szEcShopStorage = "-2";
                }
                else
                    szEcShopStorage = typeID;
            }
            return szEcShopStorage;
        }
        #region 存储过程//能同步的库存

        /// <summary>
        /// 不能同步的实际库存总量（经用存储过程）
        /// </summary>
        public override PageResult<List<StockInfo>> GetUnSyncActualStockTotal(IDataBase db, QueryStockCanParam param)
        {
            // The comma-separated SKU IDs are parsed to integers and joined again, so the
            // procedure receives only the parsed list. A null or empty input, or a list that
            // parses to nothing, sends an empty string.
            string szCheckIDs = "";
            //构造输入参数
            if (!string.IsNullOrEmpty(param.EcshopSkuIds))
            {
                List<int> skuList = param.EcshopSkuIds.ToInt32List(',');
                if (skuList != null && skuList.Any())
                {
                    szCheckIDs = skuList.ToJoinString(',');
                }
            }
            // These parameter names must match the parameters of the procedure
            // Raldalin_GetUnSyncActualStockTotal.
            db.AddInParam("shopId", param.shopID);
            db.AddInParam("EcShopSkuIDs", szCheckIDs);
            db.AddInParam("ErpProductNo", param.ErpProductNo);
            db.AddInParam("ErpProductName", param.ErpProductName);
            db.AddInParam("pageIndex", param.pageCurrent);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("isSyncTask", param.isSyncTask);

            //执行存储过程
            DataSet ds = db.GetDataSetByProc("Raldalin_GetUnSyncActualStockTotal");
            // The procedure returns the page rows in table 0 and the total row count in the first
            // cell of table 1. ToInt32IfNull(0) turns a value that cannot be read into 0.
            DataTable dataTable = ds.Tables[0];
            int total = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            List<StockInfo> datas = dataTable.ToEntitiyList<StockInfo>();
            // pageCount is derived from the total and pageSize by pageHelper.getPageCount;
            // pageIndex is not echoed back.
            return new PageResult<List<StockInfo>>() { data = datas, pageSize = param.pageSize, rowCount = total, pageCount = pageHelper.getPageCount(total, param.pageSize) };
        }
        /// <summary>
        /// 可同步的实际库存（经用存储过程）
        /// </summary>
        public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, QueryStockCanParam param)
        {
            // Same input preparation as the total query, but this procedure also takes ERP
            // warehouse code and name filters.
            string szCheckIDs = "";
            //构造输入参数
            if (!string.IsNullOrEmpty(param.EcshopSkuIds))
            {
                List<int> skuList = param.EcshopSkuIds.ToInt32List(',');
                if (skuList != null && skuList.Any())
                {
                    szCheckIDs = skuList.ToJoinString(',');
                }
            }
            db.AddInParam("shopId", param.shopID);
            db.AddInParam("EcShopSkuIDs", szCheckIDs);
            db.AddInParam("ErpProductNo", param.ErpProductNo);
            db.AddInParam("ErpProductName", param.ErpProductName);
            db.AddInParam("ErpStorageNo", param.ErpStorageNo);
            db.AddInParam("ErpStorageName", param.ErpStorageName);
            db.AddInParam("pageIndex", param.pageCurrent);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("isSyncTask", param.isSyncTask);

            //执行存储过程
            DataSet ds = db.GetDataSetByProc("Raldalin_GetUnSyncActualStock");
            // Throws BusinessException with code -1 when the procedure returns no result set. The
            // code below still expects a total in table 1.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                //处理返回错误
                throw new BusinessException("存储过程Qct_GetUnSyncActualStock执行失败", -1);
            }
            //表1存放id和对应的实际库存
            DataTable dataTable = ds.Tables[0];
            int total = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            List<StockInfo> datas = dataTable.ToEntitiyList<StockInfo>();
            return new PageResult<List<StockInfo>>() { data = datas, pageSize = param.pageSize, rowCount = total, pageCount = pageHelper.getPageCount(total, param.pageSize) };

        }

        /// <summary>
        /// 可同步的虚拟库存
        /// </summary>
        public override PageResult<List<StockInfo>> GetVirtualStockCan(IDataBase db, QueryStockCanParam param)
        {
            // Same SKU preparation, but Raldalin_GetUnSyncVirtualStock takes its own parameter
            // names, such as kusercode, pfullname and page, instead of the names used by the two
            // procedures above.
            string szCheckIDs = "";
            //构造输入参数
            if (!string.IsNullOrEmpty(param.EcshopSkuIds))
            {
                List<int> skuList = param.EcshopSkuIds.ToInt32List(',');
                if (skuList != null && skuList.Any())
                {
                    szCheckIDs = skuList.ToJoinString(',');
                }
            }
            // Parid is always sent as an empty string here.
            db.AddInParam("Parid", "");
            db.AddInParam("EcShopSkuIDs", szCheckIDs);
            db.AddInParam("kusercode", param.ErpStorageNo);
            db.AddInParam("kfullname", param.ErpStorageName);
            db.AddInParam("pusercode", param.ErpProductNo);
            db.AddInParam("pfullname", param.ErpProductName);
            db.AddInParam("page", param.pageCurrent);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("shopId", param.shopID);
            db.AddInParam("isSyncTask", param.isSyncTask);

            //执行存储过程
            DataSet ds = db.GetDataSetByProc("Raldalin_GetUnSyncVirtualStock");
            DataTable dataTable = ds.Tables[0];
            int total = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            List<StockInfo> datas = dataTable.ToEntitiyList<StockInfo>();
            return new PageResult<List<StockInfo>>() { data = datas, pageSize = param.pageSize, rowCount = total, pageCount = pageHelper.getPageCount(total, param.pageSize) };

        }

        /// <summary>
        /// Pages the ERP warehouses with sonnum=0 for a picker, aliasing the columns to the
        /// KtypeInfo names. No shop mapping is involved.
        /// </summary>
        public override PageResult<List<KtypeInfo>> GetKtypePageList(IDataBase db, QueryKtypeInfoParam param)
        {
            string sql = @" 
                        select 
                            typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,rec as Krec 
                         from stock
                         where sonnum=0 ";
            db.PageSize = param.pageSize;
            db.AddSelect(string.Format(@"
                ({0}) y", sql.ToString()), "y.Krec");
            // KIds is a comma-separated list of warehouse recs passed as a table parameter.
            // excludeKIds switches the condition from in to not in; for example, "3,8" with
            // excludeKIds true drops warehouses 3 and 8.
            if (!string.IsNullOrEmpty(param.KIds))
            {
                 var szInOrNotIN = param.excludeKIds ? " not in " : "in";
                 RaldalinTableParamHelper.addRaldalinParamTable(db, param.KIds.Split(',').ToList(), "ecId", "RaldalinTableParam_KIds");
                 db.AddFilter(" y.krec " + szInOrNotIN + " (select ecId from @RaldalinTableParam_KIds) ");
            }
            // The keyword matches only the warehouse full name.
            if (!string.IsNullOrEmpty(param.keyword))
            {
                db.AddWhereByTextBox("y.kfullname", param.keyword);
            }
            int rc, pc;
            // This method pages with param.pageIndex and returns both the total rows and the page
            // count from the database layer.
            DataTable dt = db.GetResultToTable(param.pageIndex, out rc, out pc);
            return new PageResult<List<KtypeInfo>>()
            {
                data = dt.ToEntitiyList<KtypeInfo>(),
                rowCount = rc,
                pageCount = pc,
                pageSize = param.pageSize
            };
        }
        /// <summary>
        /// Fills ErpCostPrice for each item from the RALDALIN_PKucunPandian procedure and returns
        /// the same list instance. An item gets "-1" when the procedure has no row for its product
        /// code or its quantity is 0. Otherwise it gets CostPrice kept to four decimal places.
        /// </summary>
        public override List<StockInfo> GetErpCostPrice(IDataBase db, List<StockInfo> list)
        {
            // A null or empty list is returned unchanged without calling the database.
            if (list == null || !list.Any())
            {
                return list;
            }

            // The mapper sends each item's ErpProductID property into the erpId column of the
            // table parameter.
            Dictionary<string, string> mapper = new Dictionary<string, string>();
            mapper["ErpProductID"] = "erpId";
            RaldalinTableParamHelper.addRaldalinParamTable(db, list, mapper, "RaldalinTableParam_ErpProductId");
            db.AddInParam("szparid", "00000");
            db.AddInParam("szKtypeID", "00000");
            // The end date is today in yyyy-MM-dd, and IsPaging 0 asks for unpaged rows.
            db.AddInParam("szEndData", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("lMode", 0);
            db.AddInParam("OperatorID", "00001");
            db.AddInParam("IsPaging", 0);
            db.AddInParam("PageSize", 50);
            db.AddInParam("PageIndex", 0);
            db.AddInParam("PageFilter", "");
            // PageTotal is a 4-byte Int32 output parameter read after the procedure runs.
            db.AddOutParam("PageTotal", DbType.Int32, 4);
            var ds = db.GetDataSetByProc("RALDALIN_PKucunPandian");
            var rowCount = db.GetOutParamValue<int>("PageTotal");
            // Parameters are cleared only after the output value is read, because clearing first
            // would lose it.
            db.ClearParam();
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return list;
            }
            DataTable dt = ds.Tables[0];
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return list;
            }
            list.ForEach(i =>
            {
                // Rows are matched on UserCode equal to ErpProductNo. Single quotes are doubled
                // for the DataTable.Select expression, so A'1 becomes 'A''1', and a null code is
                // searched as empty. Only the first matching row is used.
                DataRow[] dr = dt.Select("UserCode='" + (i.ErpProductNo ?? "").Replace("'", "''") + "'");
                if (dr == null || dr.Count() == 0)
                {
                    i.ErpCostPrice = "-1";
                }
                else
                {
                    // Zero stock counts as having no cost price, so it also produces "-1".
                    decimal qty = dr[0]["Qty"].ToDecimalIfNull(0);
                    if (qty == 0)
                    {
                        i.ErpCostPrice = "-1";
                    }
                    else
                    {
                        i.ErpCostPrice = dr[0]["CostPrice"].ToDecimalIfNull(0).ToKeepDecimalPlaces(4).ToString();
                    }
                }
            });
            return list;
        }
        public override PageResult<List<ErpStockInfo>> GetStockPageList(IDataBase db, QueryPageParam query)
        {
            int pagecount, pagetotal;
            // Shop-side filters (ecSkus, ecStockNo) and ERP-side filters (skus, stockNo) go into
            // the outer WHERE through filter. Every list is passed as a table parameter.
            string filter = "1=1";
            // Each filter value stays null when its key is absent from dicWhere.
            String ecSkus = null, skus = null, ecStockNo = null, stockNo = null;

            string wSql = "";
            // A present filter value is split on commas into a table parameter and matched with
            // IN. For example, ecSkus "S1,S2" keeps rows whose EcShopSkuNo is S1 or S2.
            if (query.dicWhere.TryGetValue("ecSkus", out ecSkus) && !string.IsNullOrWhiteSpace(ecSkus))
            {
                RaldalinTableParamHelper.addRaldalinParamTable(db, ecSkus.Split(',').ToList(), "ecId", "RaldalinTableParam_ecSkus");
                filter += " and e.EcShopSkuNo in (select ecId from @RaldalinTableParam_ecSkus) ";
            }
            if (query.dicWhere.TryGetValue("ecStockNo", out ecStockNo) && !string.IsNullOrWhiteSpace(ecStockNo))
            {
                RaldalinTableParamHelper.addRaldalinParamTable(db, ecStockNo.Split(',').ToList(), "ecId", "RaldalinTableParam_ecStockNo");
                filter += " and d.EcShopStorageNo in (select ecId from @RaldalinTableParam_ecStockNo) ";
            }
            
            if (query.dicWhere.TryGetValue("skus", out skus) && !string.IsNullOrWhiteSpace(skus))
            {
                RaldalinTableParamHelper.addRaldalinParamTable(db, skus.Split(',').ToList(), "ecId", "RaldalinTableParam_skus");
                filter += " and p.UserCode in (select ecId from @RaldalinTableParam_skus) ";
            }
            if (query.dicWhere.TryGetValue("stockNo", out stockNo) && !string.IsNullOrWhiteSpace(stockNo))
            {
                RaldalinTableParamHelper.addRaldalinParamTable(db, stockNo.Split(',').ToList(), "ecId", "RaldalinTableParam_stockNo");
                filter += " and d.ErpStorageNo in (select ecId from @RaldalinTableParam_stockNo) ";
            }

            PageResult<List<ErpStockInfo>> result = new PageResult<List<ErpStockInfo>>();
            // Shop type 17 uses the grouped variant below, with the same db and query.
            if(query.RaldalinConfig.ecshopType == 17)
            {
                return GetStockPageListToKMC(db, query);
            }
            // Combines every product and warehouse that both have soncount 0 (warehouses also
            // deleted=0), so a pair appears even without stock and gets Qty 0. Price is the
            // current-period cost Total divided by Qty, rounded to 4 places, or 0 when the cost
            // Qty is 0. The period is the year and month concatenated as strings. {0} is wSql,
            // which stays empty, while {3} carries the filters.
            string sql = string.Format(@"select p.Rec skuid,p.UserCode skuCode,p.FullName skuName,e.EcShopSkuID ecSkuId,e.EcShopSkuNo ecSkuCode,e.EcShopSkuName ecSkuName,
                                p.Krec stockId,p.Kusercode stockNo,p.Kfullname stockName,d.EcShopStorageID ecStockId,d.EcShopStorageNo ecstockNo,d.EcShopStorageName ecStockName,
                                a.BlockNo JobNumber,isnull(a.Qty,0) Qty,(case isnull(f.Qty,0) when 0 then 0 else ROUND(f.Total/f.Qty,4) end) Price,a.ProDate productionDate,'' effectivePeriod  
                                from (select b.typeId sktypeId,b.Rec Krec,b.FullName Kfullname,b.UserCode Kusercode,a.* from ptype a,Stock b where a.soncount= 0 and b.soncount = 0 and b.deleted=0 {0}) as p  
                                left join GoodsStocks a on a.KtypeId = p.sktypeId and a.PtypeId = p.typeId 
								left join GoodsStocksCost f on f.PtypeId = a.PtypeId and f.KTypeID = a.KtypeId and (convert(varchar,YEAR(getdate()))+CONVERT(varchar,MONTH(getdate()))) = Period  
                                left join RaldalinStorageRelations d on d.ErpStorageID = p.Krec  and d.shopID = {1} 
                                left join RaldalinProductRelations e on e.ErpProductID = p.Rec  and e.shopID = {2} 
                                where {3} ", wSql, query.shopId, query.shopId, filter);
            // When shop warehouse codes are filtered but ERP warehouse codes are not, quantities
            // are summed across ERP warehouses per product, shop warehouse, batch and production
            // date. The ERP warehouse columns are then blank and Price is 0.
            if (string.IsNullOrWhiteSpace(stockNo) && !string.IsNullOrWhiteSpace(ecStockNo))
            {
                sql = string.Format(@"select p.Rec skuid,p.UserCode skuCode,p.FullName skuName,e.EcShopSkuID ecSkuId,e.EcShopSkuNo ecSkuCode,e.EcShopSkuName ecSkuName,
                            '' stockId,'' stockNo,'' stockName,d.EcShopStorageID ecStockId,d.EcShopStorageNo ecstockNo,d.EcShopStorageName ecStockName,
                            isnull(a.BlockNo,'') JobNumber,sum(isnull(a.Qty,0)) Qty,0 Price,isnull(a.ProDate,'') productionDate,'' effectivePeriod  
                            from (select b.typeId sktypeId,b.Rec Krec,b.FullName Kfullname,b.UserCode Kusercode,a.* from ptype a,Stock b where a.soncount= 0 and b.soncount = 0  
                            {0}) as p  
                            left join GoodsStocks a on a.KtypeId = p.sktypeId and a.PtypeId = p.typeId 
                            left join GoodsStocksCost f on f.PtypeId = a.PtypeId and f.KTypeID = a.KtypeId and (convert(varchar,YEAR(getdate()))+CONVERT(varchar,MONTH(getdate()))) = Period  
                            left join RaldalinStorageRelations d on d.ErpStorageID = p.Krec  and d.shopID = {1} 
                            left join RaldalinProductRelations e on e.ErpProductID = p.Rec  and e.shopID = {2} 
                            where {3}
                            group by p.Rec,p.UserCode,p.FullName,e.EcShopSkuID,e.EcShopSkuNo,e.EcShopSkuName,
                            d.EcShopStorageID,d.EcShopStorageNo,d.EcShopStorageName,
                            isnull(a.BlockNo,''),isnull(a.ProDate,'') ", wSql, query.shopId, query.shopId, filter);
            }

            // The derived table y is paged with the page size and index from the query.
            db.PageSize = query.pageSize;
            // Paging is ordered by skuid, warehouse, shop relations and batch, so each row has a stable position.
            db.AddSelect("(" + sql + ")y", "y.skuid,y.stockId,y.ecSkuId,y.ecStockId,y.JobNumber,y.productionDate");
            var dt = db.GetResultToTable(query.pageIndex, out pagetotal, out pagecount);
            return new PageResult<List<ErpStockInfo>>()
            {
                data = dt.ToEntitiyList<ErpStockInfo>(),
                pageCount = pagecount,
                rowCount = pagetotal,
                pageSize = query.pageSize
            };
        }

        /// <summary>
        /// 库存查询
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public virtual PageResult<List<ErpStockInfo>> GetStockPageListToKMC(IDataBase db, QueryPageParam query)
        {
            int pagecount, pagetotal;
            String ecSkus = null, skus = null, ecStockNo = null, stockNo = null;
            string wSql = "";
            if (query.dicWhere.TryGetValue("ecSkus", out ecSkus) && !string.IsNullOrWhiteSpace(ecSkus))
            {
                RaldalinTableParamHelper.addRaldalinParamTable(db, ecSkus.Split(',').ToList(), "ecId", "RaldalinTableParam_ecSkus");
                // Here each filter is an inner join against its table parameter rather than an IN
                // condition, and it is placed through {2} before WHERE.
                wSql += " inner join @RaldalinTableParam_ecSkus ecSkus on e.EcShopSkuNo=ecSkus.ecId";

            }
            if (query.dicWhere.TryGetValue("ecStockNo", out ecStockNo) && !string.IsNullOrWhiteSpace(ecStockNo))
            {
                RaldalinTableParamHelper.addRaldalinParamTable(db, ecStockNo.Split(',').ToList(), "ecId", "RaldalinTableParam_ecStockNo");
                wSql += " inner join @RaldalinTableParam_ecStockNo ecSkNo on d.EcShopStorageNo=ecSkNo.ecId";
            }

            if (query.dicWhere.TryGetValue("skus", out skus) && !string.IsNullOrWhiteSpace(skus))
            {
                RaldalinTableParamHelper.addRaldalinParamTable(db, skus.Split(',').ToList(), "ecId", "RaldalinTableParam_skus");
                wSql += " inner join @RaldalinTableParam_skus skus on p.UserCode=skus.ecId";
            }
            if (query.dicWhere.TryGetValue("stockNo", out stockNo) && !string.IsNullOrWhiteSpace(stockNo))
            {
                RaldalinTableParamHelper.addRaldalinParamTable(db, stockNo.Split(',').ToList(), "ecId", "RaldalinTableParam_stockNo");
                // d.ErpStorageNo is read from the warehouse mapping row, so this filter compares
                // the ERP code stored there.
                wSql += " inner join @RaldalinTableParam_stockNo stockNo on d.ErpStorageNo=stockNo.ecId";


            }
            String sql3 = string.Format(@"select p.Rec skuid,p.UserCode skuCode,p.FullName skuName,e.EcShopSkuID ecSkuId,e.EcShopSkuNo ecSkuCode,e.EcShopSkuName ecSkuName,
                            '' stockId,'' stockNo,'' stockName,d.EcShopStorageID ecStockId,d.EcShopStorageNo ecstockNo,d.EcShopStorageName ecStockName,isnull(a.BlockNo,'') JobNumber,sum(isnull(a.Qty,0)) Qty,0 Price,isnull(a.ProDate,'') productionDate,'' effectivePeriod  from ptype p  
						    inner join GoodsStocks a on a.PtypeId = p.typeId 
                            left join GoodsStocksCost f on  f.PtypeId = p.typeId and f.KTypeID=a.KtypeId and (convert(varchar,YEAR(getdate()))+CONVERT(varchar,MONTH(getdate()))) = Period
			                inner join Stock k on k.typeId=a.KtypeId
						    inner join RaldalinProductRelations e on e.ErpProductID = p.Rec  and e.shopID ={0}   
							inner join RaldalinStorageRelations d on d.ErpStorageID = K.Rec  and d.shopID ={1}  
                            {2}
							 where p.soncount= 0
							 group by p.Rec,p.UserCode,p.FullName,e.EcShopSkuID,e.EcShopSkuNo,e.EcShopSkuName,
                            d.EcShopStorageID,d.EcShopStorageNo,d.EcShopStorageName,isnull(a.BlockNo,''),isnull(a.ProDate,'') ", query.shopId, query.shopId, wSql);
            db.PageSize = query.pageSize;
            // stockId is left out of the paging key because it is always blank in this variant.
            db.AddSelect("(" + sql3 + ")y", "y.skuid,y.ecSkuId,y.ecStockId,y.JobNumber,y.productionDate");
            var dt = db.GetResultToTable(query.pageIndex, out pagetotal, out pagecount);
            return new PageResult<List<ErpStockInfo>>()
            {
                data = dt.ToEntitiyList<ErpStockInfo>(),
                pageCount = pagecount,
                rowCount = pagetotal,
                pageSize = query.pageSize
            };
        }


        #endregion
        #endregion

        #region 批量查询
        /// <summary>
        /// 批量查询实际库存
        /// 存储过程入参stockCode传店铺仓库编号输入的时候
        /// </summary>
        /// <param name="ptypeCode">商品编号集合</param>
        /// <param name="stockCode">仓库编号</param>
        /// <returns></returns>
        public override List<StockGoodsQuery> GetGoodsPhysicalStocksBySkuNo(IDataBase db, List<string> ptypeCode, string stockCode)
        {
            // stockCode is the shop warehouse code; the procedure resolves it itself, and the
            // codes are passed as the RaldalinTableParam table.
            db.AddInParam("ktypeCode", stockCode);
            // The end date is today's date as formatted by ToDateStr.
            db.AddInParam("szEndData", DateTime.Now.ToDateStr());
            // The product codes go into a table parameter named RaldalinTableParam with column
            // ecId, which the procedure reads.
            RaldalinTableParamHelper.addRaldalinParamTable(db, ptypeCode, "ecId", "RaldalinTableParam");
            return db.GetDataTableByProc("RALDALIN_GetPhysicalStocksBySkuNo").ToEntitiyList<StockGoodsQuery>();
        }

        /// <summary>
        /// 根据skuCode获取虚拟实际库存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeCode"></param>
        /// <param name="stockCode"></param>
        /// <returns></returns>
        public override List<StockGoodsQuery> GetGoodsStocksBySkuNo(IDataBase db, List<string> ptypeCode, string stockCode)
        {
            // Sums GoodsStocks per product and warehouse and keeps the warehouse whose UserCode
            // equals stockCode, so here stockCode is an ERP warehouse code. Listed products
            // without a stock row for that warehouse are missing from the result rather than
            // returned with 0.
            string sql = @"SELECT  p.UserCode as skuCode,p.FullName as skuName,gs.Qty
                        FROM  
                        (
                           select ptypeid,ktypeid,SUM(qty) as qty 
	                          from GoodsStocks group by ptypeid,ktypeid
	                    ) gs 
                        LEFT JOIN stock s  on gs.KtypeId=s.typeId  
                        left join ptype p on  gs.PtypeId=p.typeId 
                        where s.UserCode=@kuserCode
                        and p.UserCode in (select ecId from @RaldalinTableParam_stockNo)";
            // The table parameter holds the product codes from ptypeCode and must exist before the
            // query that selects from it runs.
            RaldalinTableParamHelper.addRaldalinParamTable(db, ptypeCode, "ecId", "RaldalinTableParam_stockNo");
            // @kuserCode is bound to the warehouse code used in the WHERE clause.
            db.AddInParam("kuserCode", stockCode);
            return db.GetEntityList<StockGoodsQuery>(sql);
        }
        #endregion
    }
}

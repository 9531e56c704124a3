/*
 * Reads stock and warehouse data for one shop out of an ERP database and matches it to the shop's
 * SKU and storage IDs. Products come from ptype, warehouses from stock, and quantities from
 * GoodsStocks with Goodsstockdetail; mapping tables pair ERP product/size/color and warehouses
 * with shop IDs. GetAllSkuStock builds the list of quantities to push, while the other methods
 * page through blocked, pushable and already-pushed stock, warehouse mappings and warehouse
 * problems. Most paged methods set PageSize, AddSelect, filters, Group and ColumnNames on the
 * shared db object and then call GetResultToTable. Two methods call stored procedures that return
 * rows plus a separate count table.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET97
{
    /// <summary>
    /// Overrides the IStock members with SQL written for this ERP version's tables, keyed
    /// throughout by shopID so each shop has its own mappings.
    /// </summary>
    public class Stock : IStock
    {
        /// <summary>
        /// 得到需要同步的库存
        /// </summary>
        /// <param name="shopID">店铺编号</param>
        /// <param name="top">获取前几条</param>
        /// <returns></returns>
        public override List<UpdateStockParam> GetAllSkuStock(IDataBase db, int shopID,string StorageTime, int top = 0)
        {
            List<UpdateStockParam> stockList = new List<UpdateStockParam>();
            // Two result shapes are joined with UNION ALL. Type 1 sums detail quantities per shop
            // SKU and storage for details changed after StorageTime. Type 3 emits Qty 0 for pairs
            // in RaldalinStock with a non-zero pushed quantity that no longer match any detail
            // row, so the shop side can be cleared. Because the mapping columns are tested for not
            // NULL, the mapping LEFT JOINs act as inner joins. {0} is the shop ID; {1} is the
            // optional TOP clause, which lands only in the second SELECT.
            string allskustock = @"SELECT qpd.EcShopSkuID,qs.EcShopStorageID,qpd.OwnerID,sum(gsd.Qty) as Qty,1 as type 
                            FROM Goodsstockdetail gsd
                            LEFT JOIN GoodsStocks gs on gsd.OrderId=gs.OrderId
                            LEFT JOIN ptype p on p.typeid=gs.ptypeid 
                            LEFT JOIN stock s on s.typeid=gs.ktypeid
                            LEFT JOIN RaldalinProductRelationsDetail qpd on qpd.ErpProductID=p.rec and qpd.ErpSizeId=gsd.SizeId and qpd.ErpColorId =gsd.ColorId  and qpd.shopID={0}
                            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.rec and qs.shopID={0}
                            where qpd.ID is not NULL
                            and qs.EcShopStorageID is not NULL
                            and gsd.RaldalinUpdateTime>@StorageTime
                            GROUP BY qpd.EcShopSkuID,qs.EcShopStorageID,qpd.OwnerID
                            UNION ALL
                            SELECT {1} qpd.EcShopSkuID,qs.EcShopStorageID,qpd.OwnerID,0 as Qty,3 as type FROM RaldalinStock gsk 
                            LEFT JOIN ptype p on p.rec=gsk.ErpProductID 
                            LEFT JOIN stock s on s.rec=gsk.ErpStorageID
                            LEFT JOIN RaldalinProductRelationsDetail qpd on qpd.ErpProductID=p.rec and qpd.ErpSizeId=gsk.ErpSizeId and qpd.ErpColorId=gsk.ErpColorId and qpd.shopID={0}
                            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.rec and qs.shopID={0}
                            LEFT JOIN GoodsStocks gs on  gs.PtypeId=p.typeId and gs.KtypeId=s.typeid 
                            LEFT JOIN Goodsstockdetail gsd on gsd.OrderId=gs.OrderId  and gsk.ErpSizeId=gsd.SizeId and gsk.ErpColorId=gsd.ColorId
                            where qpd.ID is not NULL
                            and qs.EcShopStorageID is not NULL
                            and gsd.OrderId is NULL
                            and gsk.qty!=0
                            GROUP BY qpd.EcShopSkuID,qs.EcShopStorageID,qpd.OwnerID";

            // With top left at 0 the clause stays empty and the type-3 branch is unlimited; with
            // top 100 it becomes "top 100", giving "SELECT top 100 qpd.EcShopSkuID…". The type-1
            // branch is never limited.
            string sql = "";
            if (top != 0)
            {
                sql = "top " + top.ToString();
            }
            // StorageTime goes in as a parameter and is compared with '>', so details stamped
            // exactly at that time are not picked up again.
            db.AddInParam("StorageTime", StorageTime);
            // Both {0} placeholders receive the same shopID, so the product and storage mappings
            // are always read for the same shop.
            return db.GetEntityList<UpdateStockParam>(string.Format(allskustock, shopID, sql));
        }

        /// <summary>
        /// 获取不可以同步的库存记录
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
        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName,int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<StockInfo> stockInfoList = new List<StockInfo>();
            db.PageSize = pageSize;
            // As in GetAllSkuStock, the product mapping here also has to match the size, so a
            // mapped color with an unmapped size still counts as blocked.
            db.AddSelect($@"Goodsstockdetail gsd 
            LEFT JOIN GoodsStocks gs on gsd.OrderId=gs.OrderId
            LEFT JOIN ptype p on p.typeid = gs.ptypeid
            LEFT JOIN stock s on s.typeid = gs.ktypeid
            LEFT JOIN RaldalinProductRelationsDetail qpd on qpd.ErpProductID = p.rec and qpd.ErpSizeId=gsd.SizeId and qpd.ErpColorID=gsd.ColorID and qpd.shopID={shopID}
            LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID = s.rec and qs.shopID=" + shopID, "p.rec");
            // Because shopID sits in each mapping's ON clause, a mapping that exists only for
            // another shop still leaves these columns NULL, and the row counts as blocked.
            db.AddFilter("(qpd.EcShopSkuID is NULL or qs.EcShopStorageID is NULL)");
            // One row per ERP product, warehouse, size and color; Qty is the sum of that
            // combination's detail rows.
            db.Group = "p.rec,p.usercode,p.fullname,s.rec,s.usercode,s.fullname,gsd.SizeId,gsd.ColorId";
        
            // The display name joins the product full name, size name and color name with single
            // spaces. A missing size or color becomes an empty string, so a product "Coat" with no
            // size and color "Red" shows as "Coat  Red".
            db.ColumnNames = @"p.rec as prec ,p.usercode as ErpProductNo,
            p.fullname+' '+isnull((select name from [Size] s where s.SizeId=gsd.SizeId),'')+' '+
            isnull((select name from [color] c where c.colorid=gsd.ColorId),'') as ErpProductName,s.rec as Krec,
            s.usercode as ErpStorageNo,s.fullname as ErpStorageName,sum(gsd.Qty) as Qty";
            // The four search boxes filter on the ERP product code and name and the warehouse code
            // and name.
            db.AddWhereByTextBox("p.usercode",ErpProductNo);
            db.AddWhereByTextBox("p.fullname", ErpProductName);
            db.AddWhereByTextBox("s.usercode", ErpStorageNo);
            db.AddWhereByTextBox("s.fullname", ErpStorageName);
            int pageCount;
            // Only rowCount goes back to the caller; the page count worked out by the builder is
            // dropped.
            return db.GetResultToTable(pageCurrent,out rowCount, out pageCount).ToEntitiyList<StockInfo>();

        }

        /// <summary>
        /// 获取可以同步的具体库存记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, QueryStockCanParam param)
        {
            // The SKU ID text is parsed into integers and joined again with commas before it goes
            // to the procedure. If it is empty, or parsing yields null or no IDs, the procedure
            // receives an empty string.
            string EcshopSkuIds = "";
            if (!string.IsNullOrEmpty(param.EcshopSkuIds))
            {
                var ids = param.EcshopSkuIds.ToInt32List(',');
                if (ids != null && ids.Any())
                {
                    EcshopSkuIds = ids.ToJoinString(',');
                }
            }
            db.AddInParam("shopId", param.shopID);
            db.AddInParam("EcShopSkuIDs", EcshopSkuIds);

            db.AddInParam("ErpProductNo", param.ErpProductNo);
            db.AddInParam("ErpProductName", param.ErpProductName);
            db.AddInParam("ErpStorageNo", param.ErpStorageNo);
            db.AddInParam("ErpStorageName", param.ErpStorageName); 
            db.AddInParam("pageIndex", param.pageCurrent);
            db.AddInParam("pageSize", param.pageSize);
            // The procedure must return two tables: the page of rows first, and a single cell
            // holding the total row count second.
            System.Data.DataSet ds = db.GetDataSetByProc("Raldalin_GetUnSyncActualStock");
            var data = ds.Tables[0];
            // Reads the total from the first cell of the second table; the page rows in Tables[0]
            // do not affect it.
            int rowCount = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull();
            List<StockInfo> stockInfoList = data.ToEntitiyList<StockInfo>();

            return new PageResult<List<StockInfo>>()
            {
                data = stockInfoList,
                pageSize = param.pageSize,
                rowCount = rowCount,
                pageCount = pageHelper.getPageCount(rowCount, param.pageSize)
            };
        }

        /// <summary>
        /// 获取已同步的库存记录
        /// </summary>
        /// <param name="ErpProductNo"></param>
        /// <param name="ErpProductName"></param>
        /// <param name="ErpStorageNo"></param>
        /// <param name="ErpStorageName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<StockInfo> stockInfoList = new List<StockInfo>();
            db.PageSize = pageSize;
            // Starts from RaldalinStock, the record of quantities already pushed, and uses LEFT
            // JOINs. A pushed row therefore still lists after its mapping or ERP product is gone,
            // only with empty product or warehouse columns.
            db.AddSelect(@"RaldalinStock qsk
            left JOIN RaldalinProductRelationsDetail qpd on qsk.ErpProductID=qpd.ErpProductID and qsk.ShopID=qpd.shopid and qpd.ErpSizeID=qsk.ErpSizeID and qpd.erpColorID=qsk.ErpColorId
            left JOIN RaldalinStorageRelations qs on qsk.ErpStorageID=qs.ErpStorageID and qsk.ShopID=qs.shopid
            left JOIN ptype p on p.rec = qsk.ErpProductID
            left JOIN stock s on s.rec = qsk.ErpStorageID ", "qsk.id");
            // Only rows for this shop are listed.
            db.AddWhere("qsk.shopid", shopID);
            // Shows the stored quantity and its create and update times, not the current ERP
            // quantity, plus the same name-with-size-and-color display as GetStockCanNot.
            db.ColumnNames = "p.rec as prec ,p.usercode as ErpProductNo,p.fullname+' '+"+
             "isnull((select name from [Size] s where s.SizeId=qsk.ErpSizeID),'')+' '+"+
             " isnull((select name from [color] c where c.colorid=qsk.ErpColorID),'') as ErpProductName,s.rec as krec,"+
            "s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qsk.qty as Qty,qsk.createtime,qsk.updatetime";
            db.AddWhereByTextBox("p.usercode", ErpProductNo);
            db.AddWhereByTextBox("p.fullname", ErpProductName);
            db.AddWhereByTextBox("s.usercode", ErpStorageNo);
            db.AddWhereByTextBox("s.fullname", ErpStorageName);
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<StockInfo>();

        }

        /// <summary>
        /// 通过店铺仓库编号获取ERP仓库编号
        /// </summary>
        /// <param name="EcShopStorageID"></param>
        /// <returns></returns>
        public override string GetStockTypeIDByEcShopStorageID(IDataBase db, string EcShopStorageID, int shopId)
        {
            // Works in two steps: shop storage ID to ERP warehouse rec through the mapping, then
            // rec to the stock typeid.
            RaldalinDal d = new RaldalinDal();
            var ErpStorageID = d.GetErpStorageID(db, EcShopStorageID, shopId);
            if (string.IsNullOrEmpty(ErpStorageID))
            {
                // "-1" means the shop storage has no mapping for this shop, so callers must check
                // for it before using the result as a typeid.
                return "-1";
            }
            // Krec is added only after the mapping lookup succeeds, so the lookup query does not
            // see this parameter.
            db.AddInParam("Krec", ErpStorageID);
            var sql = "select typeid from stock where rec=@Krec";
            var typeid = db.GetString(sql);
            if (string.IsNullOrEmpty(typeid))
            {
                // "-2" means a mapping exists but no stock row with that rec returns a typeid.
                return "-2";
            }
            return typeid;
        }

        /// <summary>
        /// 从Erp中删除具体的无效QctStorageRelations关系表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
        {
            // The subquery finds mappings in every shop whose ErpStorageID matches no stock.rec.
            // The outer shopId condition then limits the delete to this shop's mappings.
            string sql = @"delete RaldalinStorageRelations where ID in 
                                         (select qs.ID from RaldalinStorageRelations qs left join Stock s on s.rec=qs.ErpStorageID
                                          where s.rec is null) and shopId="+shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取仓库关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="EcShopStorageNo"></param>
        /// <param name="EcShopStorageName"></param>
        /// <param name="RelationsType"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName, string RelationsType,string stypeType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinStorageRelations> storageInfoList = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            // Starts from the ERP warehouses, so a warehouse with no mapping for this shop still
            // appears, with its qs columns NULL.
            db.AddSelect(@"Stock s LEFT JOIN RaldalinStorageRelations qs on s.rec=qs.ErpStorageID and qs.shopID=" + shopID, "s.rec");
            db.AddFilter("deleted=0");
            // Together with deleted=0, this keeps only live warehouses whose sonnum is 0.
            db.AddFilter("sonnum=0");
            // RelationsType "1" lists mapped warehouses only and "2" unmapped only; any other
            // value, including null, lists both.
            if (RelationsType == "1")
            {
                db.AddFilter("qs.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qs.ID is null");
            }

            db.ColumnNames = @"qs.ID,qs.EcShopStorageID,qs.EcShopStorageNo,qs.EcShopStorageName,qs.IsEcDelete,s.rec as ErpStorageID,
s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qs.CreateTime";
            // The parameters named EcShopStorageNo and EcShopStorageName are applied to the ERP
            // code and name columns s.usercode and s.fullname.
            db.AddWhereByTextBox("s.usercode", EcShopStorageNo);
            db.AddWhereByTextBox("s.fullname", EcShopStorageName);
            int pageCount;
            return db.GetResultToTable(pageCurrent,out rowCount, out pageCount).ToEntitiyList<RaldalinStorageRelations>();

        }

        /// <summary>
        /// 获取销售平台仓库
        /// </summary>
        /// <param name="ErpStorageNo"></param>
        /// <param name="ErpStorageName"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinStorageRelations> storageInfoList = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            // Lists mapped warehouses by their ERP code and name.
            db.AddSelect(@"RaldalinStorageRelations qs LEFT JOIN stock s on s.rec=qs.ErpStorageID and qs.shopID=" + shopID, "qs.ErpStorageID");
            // Keeps only mappings whose ERP warehouse row was found through the join.
            db.AddFilter("s.rec is not null");
            db.ColumnNames = "s.rec as ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName ";
            db.AddWhereByTextBox("s.usercode", ErpStorageNo);
            db.AddWhereByTextBox("s.fullname", ErpStorageName);
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinStorageRelations>();

        }

        /// <summary>
        /// 获取销售平台仓库
        /// </summary>
        /// <param name="ErpStorageNo"></param>
        /// <param name="ErpStorageName"></param>
        /// <param name="ReasonType"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // ReasonType is a comma list that picks which reason blocks are combined. A "0" or an
            // empty entry, as in "" or "1,", selects all five. For example, "2,5" builds only the
            // modification and failure blocks, joined by one union ALL.
            var reasonArr = ReasonType.Split(',');
            var isQueryAll = (reasonArr.Length == 0 || reasonArr.Contains("0") || reasonArr.Contains(""));
            StringBuilder sb = new StringBuilder();
            if (isQueryAll || reasonArr.Contains("1"))
            {
                // Reason 1 (new) covers live warehouses with sonnum 0 in a branch whose BranchId
                // starts with '00001'. They have no mapping for this shop, no failure record, and
                // a unique code and name: g1 and g2 match only duplicated values, so requiring
                // them NULL keeps the unique ones.
                sb.AppendFormat(@"
                  select s.rec as ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,1 as Reason,qs.EcShopStorageID,'新增' as message
                from stock s 
                LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.rec and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=s.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.usercode) g1 on g1.usercode=s.usercode and g1.num>1
                left join (select FullName,count(0) as num from stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.FullName) g2 on g2.FullName=s.FullName and g2.num>1
                where s.deleted=0 and s.sonnum=0 and left(s.BranchId,5)='00001' and qs.ErpStorageID is NULL  and qpf.ErpStorageID is null 
                and g1.usercode is null and g2.fullname is null
               ", shopID);
            }
            if (isQueryAll || reasonArr.Contains("2"))
            {
                // The separator is added only once an earlier block exists, so whichever block
                // comes first starts the statement.
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Reason 2 (modified) uses the same warehouse and uniqueness rules as reason 1 but
                // requires a mapping. The ERP name or code must differ from what the mapping
                // stored.
                sb.AppendFormat(@" 
                --修改
                select s.rec as ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,2 as Reason,qs.EcShopStorageID,'修改' as message
                from stock s 
                LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.rec and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=s.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.usercode) g1 on g1.usercode=s.usercode and g1.num>1
                left join (select FullName,count(0) as num from stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.FullName) g2 on g2.FullName=s.FullName and g2.num>1
                where s.deleted=0 and s.sonnum=0 and left(s.BranchId,5)='00001' and qs.ErpStorageID is not NULL   and qpf.ErpStorageID is null
                and (s.FullName!=qs.ErpStorageName or s.UserCode!=qs.ErpStorageNo) 
                and g1.usercode is null and g2.fullname is null
                ", shopID);
            }
            if (isQueryAll || reasonArr.Contains("3"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Reason 3 (deleted) lists this shop's mappings without a failure record whose
                // warehouse is missing or marked deleted. Putting s.deleted=0 in the ON clause
                // turns a deleted warehouse into a NULL join.
                sb.AppendFormat(@" 
                --删除
                 select qs.ErpStorageID,qs.ErpStorageNo,qs.ErpStorageName,3 as Reason,qs.EcShopStorageID,'删除' as message
                from RaldalinStorageRelations qs LEFT JOIN stock s on qs.ErpStorageID=s.rec and qs.shopID={0} and s.deleted=0
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=qs.ErpStorageID and qpf.shopID={0} 
                where s.rec is NULL and qs.shopID={0}  and qpf.ErpStorageID is null
                ", shopID);
            }
            if (isQueryAll || reasonArr.Contains("4"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Reason 4 covers duplicate codes and duplicate names among all live warehouses
                // with sonnum 0, not limited to this shop or branch. Each group shows one member,
                // picked by "top 1" with no ordering. There is no shop placeholder, so Append is
                // used rather than AppendFormat.
                sb.Append(@" 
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
            if (isQueryAll || reasonArr.Contains("5"))
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                // Reason 5 lists this shop's failure records whose ERP warehouse still exists,
                // with the stored failure message.
                sb.AppendFormat(@"
                 ---失败列表
                select s.rec as ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,5 as Reason,0 as EcShopStorageID,message
                from RaldalinStorageFail qs 
                LEFT JOIN stock s on qs.ErpStorageID=s.rec and qs.shopID={0}
                where s.rec is not NULL and qs.shopID={0}
                ", shopID);
            }
            // If ReasonType holds only values outside 0–5, such as "9", no block is built. The
            // method then returns null with rowCount 0, not an empty list.
            if (string.IsNullOrEmpty(sb.ToString()))
            {
                rowCount = 0;
                return null;
            }

            List<RaldalinStorageRelations> storageInfoList = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            // The combined union is wrapped as derived table y so the code and name filters and
            // paging apply to all selected reasons together.
            db.AddSelect(String.Format(@"
                ({0}) y", sb.ToString()), "y.ErpStorageID");
            db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo);
            db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName);
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinStorageRelations>();

        }

        /// <summary>
        /// 获取可以同步的具体库存记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        public override PageResult<List<StockInfo>> GetUnSyncActualStockTotal(IDataBase db, QueryStockCanParam param)
        {
            // Normalizes the SKU IDs exactly as GetActualStockCan does.
            string EcshopSkuIds = "";
            if (!string.IsNullOrEmpty(param.EcshopSkuIds))
            {
                var ids = param.EcshopSkuIds.ToInt32List(',');
                if (ids != null && ids.Any())
                {
                    EcshopSkuIds = ids.ToJoinString(',');
                }
            }
            db.AddInParam("shopId", param.shopID);
            db.AddInParam("EcShopSkuIDs", EcshopSkuIds);

            db.AddInParam("ErpProductNo", param.ErpProductNo);
            db.AddInParam("ErpProductName", param.ErpProductName);
            // Unlike GetActualStockCan, no warehouse code or name is passed, because this
            // procedure filters only by shop, SKU IDs and product.
            db.AddInParam("pageIndex", param.pageCurrent);
            db.AddInParam("pageSize", param.pageSize);
            // Expects the same two-table shape: rows first, then the total count in the first cell
            // of the second table.
            System.Data.DataSet ds = db.GetDataSetByProc("Raldalin_GetUnSyncActualStockTotal");
            var data = ds.Tables[0];
            int rowCount = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull();
            List<StockInfo> stockInfoList = data.ToEntitiyList<StockInfo>();

            return new PageResult<List<StockInfo>>()
            {
                data = stockInfoList,
                pageSize = param.pageSize,
                rowCount = rowCount,
                pageCount = pageHelper.getPageCount(rowCount, param.pageSize)
            };
        }

        /// <summary>
        /// 获取符合条件的仓库(库存移动可用)/批发单可用
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<KtypeInfo>> GetKtypePageList(IDataBase db, QueryKtypeInfoParam param)
        {
            
            // Candidate warehouses are live, have sonnum 0 (exposed as soncount), and have a
            // BranchId starting with '00001'. The subquery renames the columns to the KtypeInfo
            // field names.
            var subSql = @" 
                       select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,rec as Krec 
                        from stock 
                        where deleted=0  and left(BranchId,5)='00001' and sonnum=0 ";
                     
                        
           
            db.PageSize = param.pageSize;
            db.AddSelect(String.Format(@"
                ({0}) y", subSql.ToString()), "y.Krec");
            if (!string.IsNullOrEmpty(param.KIds))
            {
                // excludeKIds switches the list between an exclusion ("not in") and an inclusion
                // ("in").
                var notIn = param.excludeKIds ? " not in " : "in";
                var kIdList = param.KIds.ToInt32List(',');
                // If KIds parses to no integers, the filter becomes "y.krec in (0)" or "y.krec not
                // in (0)".
                var kIds = kIdList != null && kIdList.Any() ? kIdList.ToJoinString(',') : "0";
                db.AddFilter($" y.krec {notIn} ({kIds}) ");
            }
            if (!string.IsNullOrEmpty(param.keyword))
            {
                // The keyword is matched with Like against the warehouse full name only, not its
                // code.
                db.AddWhereByTextBox("y.kfullname", param.keyword, QueryOperator.Like);
            }
            int rowCount = 0, pageCount = 0;
            // Paging here uses param.pageIndex, and the page count comes from the builder instead
            // of pageHelper.
            var data = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount);

            return new PageResult<List<KtypeInfo>>()
            {
                data = data.ToEntitiyList<KtypeInfo>(),
                rowCount = rowCount,
                pageCount = pageCount,
                pageSize = param.pageSize
            };
        }
    }
}

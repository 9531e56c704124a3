/*
 * Reads ERP stock, storage and relation data for one shop, so the sync layer can compare ERP
 * warehouses and quantities with the shop's mapped SKUs and storages. Most queries are built step
 * by step on the IDataBase helper. AddSelect sets the source, AddFilter and AddWhereByTextBox add
 * conditions, ColumnNames and Group shape the output, and GetResultToTable runs one page. All of
 * that builder state lives on the db object, so each method sets it before the final call. Two
 * paged stock views go through stored procedures instead. The shop id is formatted into several
 * SQL texts rather than bound as a parameter.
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
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88
{
    /// <summary>
    /// Stock lookups for this ERP schema. The stock table is joined by typeid from stock rows and
    /// by rec from the Raldalin relation tables, so each query picks the key that matches its source.
    /// </summary>
    public class Stock : IStock
    {
        /// <summary>
        /// Returns the rows whose shop stock should be pushed, as two blocks joined by UNION ALL.
        /// Type 1 sums ERP detail quantity per shop SKU, shop storage and owner, for detail rows
        /// changed after StorageTime. Type 3 reports Qty 0 for RaldalinStock rows with a non-zero
        /// qty whose ERP detail for the same product, storage, size and colour no longer exists.
        /// Both blocks keep only rows that have a SKU relation and a storage relation for this
        /// shop.
        /// </summary>
        public override List<UpdateStockParam> GetAllSkuStock(IDataBase db, int shopID, string StorageTime, int top = 0)
        {
            List<UpdateStockParam> list = new List<UpdateStockParam>();
            // {0} is the shop id and {1} is the optional top clause. {1} appears only in the
            // second SELECT, so a limit caps the type 3 rows while type 1 rows stay unlimited. The
            // ERP block joins stock by typeid and the RaldalinStock block joins by rec. The
            // gsd.OrderId is NULL test after the left joins is what picks stock rows that are
            // missing from the ERP.
            string sql = @"SELECT qpd.EcShopSkuID,qs.EcShopStorageID,qpd.OwnerID,sum(gsd.Qty) as Qty,1 as type 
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
            string topStr = "";
            // A top of 0 leaves {1} empty, so there is no row limit. A top of 200 puts 'top 200'
            // in front of the second select's column list.
            if (top != 0)
            {
                topStr = "top " + top;
            }
            // StorageTime is bound as a parameter, while the shop id and top text go in through
            // string.Format.
            db.AddInParam("StorageTime", StorageTime);
            return db.GetEntityList<UpdateStockParam>(string.Format(sql, shopID, topStr));
        }

        /// <summary>
        /// Pages non-deleted ERP storages with sonnum 0, each left joined to its storage relation
        /// for this shop, so unmapped storages appear with null relation columns.
        /// </summary>
        public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName
                   , string RelationsType, string stypeType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var dt = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            db.AddSelect("Stock s LEFT JOIN RaldalinStorageRelations qs on s.rec=qs.ErpStorageID and qs.shopID=" + shopID, "s.rec");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            // RelationsType '1' keeps only mapped storages and '2' only unmapped ones. Any other
            // value, null included, adds no relation filter.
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
            // Despite their names, EcShopStorageNo and EcShopStorageName are matched against the
            // ERP storage code and full name.
            db.AddWhereByTextBox("s.usercode", EcShopStorageNo, QueryOperator.LikeAll);
            db.AddWhereByTextBox("s.fullname", EcShopStorageName, QueryOperator.LikeAll);
            int pc;
            DataTable here = db.GetResultToTable(pageCurrent, out rowCount, out pc);
            return here.ToEntitiyList<RaldalinStorageRelations>();
        }
        /// <summary>
        /// Pages unsynced actual stock through a stored procedure. The first result table holds the
        /// rows and the first cell of the second table holds the total row count.
        /// </summary>
        public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, QueryStockCanParam param)
        {
            string skuids = "";
            // The comma list of shop SKU ids is parsed to integers and joined again, so only
            // parsed ids reach the procedure. An empty list, or one that parses to nothing, sends
            // an empty string.
            if (!string.IsNullOrEmpty(param.EcshopSkuIds))
            {
                List<int> ids = param.EcshopSkuIds.ToInt32List(',');
                if (ids != null && ids.Any())
                {
                    skuids = ids.ToJoinString(',');
                }
            }
            db.AddInParam("shopId", param.shopID);
            db.AddInParam("EcShopSkuIDs", skuids);
            db.AddInParam("ErpProductNo", param.ErpProductNo);
            db.AddInParam("ErpProductName", param.ErpProductName);
            db.AddInParam("ErpStorageNo", param.ErpStorageNo);
            db.AddInParam("ErpStorageName", param.ErpStorageName);
            db.AddInParam("pageIndex", param.pageCurrent);
            db.AddInParam("pageSize", param.pageSize);
            var reds = db.GetDataSetByProc("Raldalin_GetUnSyncActualStock_SII");
            
            var dt = reds.Tables[0];
            // The procedure must return a second table with at least one row, or indexing Rows[0]
            // throws. A null count becomes 0 through ToInt32IfNull. pageHelper derives pageCount
            // from that total and the page size.
            int rowCount = reds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            var lists= dt.ToEntitiyList<StockInfo>();
            return new PageResult<List<StockInfo>>()
            {
                data = lists,
                pageSize = param.pageSize,
                rowCount = rowCount,
                pageCount = pageHelper.getPageCount(rowCount, param.pageSize)
            };
        }

        /// <summary>
        /// Pages ERP stock detail that cannot be synced for this shop, summing quantity per
        /// product, storage, size and colour.
        /// </summary>
        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var dt = new List<StockInfo>();
          
            db.PageSize = pageSize;
            db.AddSelect(@"Goodsstockdetail gsd 
LEFT JOIN GoodsStocks gs on gsd.OrderId=gs.OrderId
LEFT JOIN ptype p on p.typeid = gs.ptypeid
LEFT JOIN stock s on s.typeid = gs.ktypeid
LEFT JOIN RaldalinProductRelationsDetail qpd on qpd.ErpProductID = p.rec and qpd.ErpSizeId=gsd.SizeId and qpd.ErpColorID=gsd.ColorID and qpd.shopID=" + shopID + @"
LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID = s.rec and qs.shopID=" + shopID,
                 "p.rec");
            // A row is listed when either relation is missing: the SKU relation for its size and
            // colour, or the storage relation. Rows with both relations are the ones
            // GetAllSkuStock can return.
            db.AddFilter("(qpd.EcShopSkuID is NULL or qs.EcShopStorageID is NULL)");
            db.Group = @"p.rec,p.usercode,p.fullname,s.rec,s.usercode,s.fullname,gsd.SizeId,gsd.ColorId";
            // The product name is composed from the full name, then '-', the size name, ',' and
            // the colour name, using two scalar lookups.
            db.ColumnNames = @"p.rec as prec ,p.usercode as ErpProductNo,p.fullname+'-'+(select name from [Size] s where s.SizeId=gsd.SizeId)+','+(select name from [color] c where c.colorid=gsd.ColorId) as ErpProductName,s.rec as Krec,
s.usercode as ErpStorageNo,s.fullname as ErpStorageName,sum(gsd.Qty) as Qty";
            db.AddWhereByTextBox("p.usercode", ErpProductNo, QueryOperator.LikeAll);
            db.AddWhereByTextBox("p.fullname", ErpProductName, QueryOperator.LikeAll);
            db.AddWhereByTextBox("s.usercode", ErpStorageNo, QueryOperator.LikeAll);
            db.AddWhereByTextBox("s.fullname", ErpStorageName, QueryOperator.LikeAll);
            int pc;
            DataTable here = db.GetResultToTable(pageCurrent, out rowCount, out pc);
            return here.ToEntitiyList<StockInfo>();
        }
        /// <summary>
        /// Lists stock already recorded as synced for this shop, which is read from RaldalinStock and
        /// not from the ERP detail.
        /// </summary>
        public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName
            , string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var dt = new List<StockInfo>();
            db.PageSize = pageSize;
            db.AddSelect(@"RaldalinStock qsk
LEFT JOIN RaldalinProductRelationsDetail qpd on qsk.ErpProductID=qpd.ErpProductID and qsk.ShopID=qpd.shopid and qpd.ErpSizeID=qsk.ErpSizeID and qpd.erpColorID=qsk.ErpColorId
LEFT JOIN RaldalinStorageRelations qs on qsk.ErpStorageID=qs.ErpStorageID and qsk.ShopID=qs.shopid
LEFT JOIN ptype p on p.rec = qsk.ErpProductID
LEFT JOIN stock s on s.rec = qsk.ErpStorageID "
                , "qsk.id");
            // Only RaldalinStock is filtered by shop. The relation tables are left joined on shop,
            // size and colour, so a stock row whose relation was removed is still listed with null
            // relation columns.
            db.AddWhere("qsk.shopid", shopID);
            db.ColumnNames = @"p.rec as prec ,p.usercode as ErpProductNo,p.fullname+'-'+(select name from [Size] s where s.SizeId=qsk.ErpSizeID)+','+(select name from [color] c where c.colorid=qsk.ErpColorID) as ErpProductName,s.rec as krec,
s.usercode as ErpStorageNo,s.fullname as ErpStorageName,qsk.qty as Qty,qsk.createtime,qsk.updatetime";
            db.AddWhereByTextBox("p.usercode", ErpProductNo, QueryOperator.LikeAll);
            db.AddWhereByTextBox("p.fullname", ErpProductName, QueryOperator.LikeAll);
            db.AddWhereByTextBox("s.usercode", ErpStorageNo, QueryOperator.LikeAll);
            db.AddWhereByTextBox("s.fullname", ErpStorageName, QueryOperator.LikeAll);
            int pc;
            DataTable here = db.GetResultToTable(pageCurrent, out rowCount, out pc);
            return here.ToEntitiyList<StockInfo>();
        }

        /// <summary>
        /// Resolves a shop storage id to the ERP storage typeid in two steps. RaldalinDal maps it
        /// to the ERP storage rec for this shop, then the stock table maps rec to typeid. It
        /// returns '-1' when no relation exists and '-2' when the related rec is not in stock, so
        /// callers can tell those cases from a real typeid.
        /// </summary>
        public override string GetStockTypeIDByEcShopStorageID(IDataBase db, string EcShopStorageID,int shopId)
        {
            RaldalinDal qd = new RaldalinDal();
            // Despite the variable name this holds the ERP rec, which is why it is bound as Krec
            // below.
            string typeID=qd.GetErpStorageID(db, EcShopStorageID,shopId);         
            if (string.IsNullOrEmpty(typeID))
            {
                return "-1";
            }
            else
            {
                db.AddInParam("Krec", typeID);
                string sql = @"select typeid from stock where rec=@Krec";
                var t = db.GetString(sql);
                if (string.IsNullOrEmpty(t))
                {
                    return "-2";
                }
                else
                {
                    return t;
                }
            }
        }

        /// <summary>
        /// Removes this shop's storage relations whose ERP storage rec no longer exists in Stock at
        /// all. The subquery spans every shop and the outer shopId narrows the delete. A storage
        /// that is only flagged deleted still has its row, so its relation is kept.
        /// </summary>
        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
        {
            string str = @"delete RaldalinStorageRelations where ID in 
                                         (select qs.ID from RaldalinStorageRelations qs left join Stock s on s.rec=qs.ErpStorageID
                                          where s.rec is null) and shopId=" + shopId;
            db.ExecSQL(str);
        }

        /// <summary>
        /// Lists ERP storages already mapped for this shop.
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var dt = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            // shopID sits in the join condition, so other shops' relations get a null s.rec. The
            // filter below drops those rows, along with relations whose storage rec is gone.
            db.AddSelect("RaldalinStorageRelations qs LEFT JOIN stock s on s.rec=qs.ErpStorageID and qs.shopID=" + shopID, "qs.ErpStorageID");
            db.AddFilter("s.rec is not null");
            db.ColumnNames = @"s.rec as ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName "; 
            db.AddWhereByTextBox("s.usercode", ErpStorageNo, QueryOperator.LikeAll);
            db.AddWhereByTextBox("s.fullname", ErpStorageName, QueryOperator.LikeAll);
            int pc;
            DataTable here = db.GetResultToTable(pageCurrent, out rowCount, out pc);
            return here.ToEntitiyList<RaldalinStorageRelations>();
        }
                
        /// <summary>
        /// Builds a UNION ALL of reason blocks describing why storages cannot be synced for this
        /// shop, then pages the combined set filtered by ERP code and name.
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName
            , string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            string[] types = ReasonType.Split(',');
            // ReasonType is a comma list of reason numbers, and an entry of '0' or an empty entry
            // selects all five blocks. For example, '' splits into one empty entry and selects
            // all, while '1,3' builds only blocks 1 and 3.
            var containsAll = types.Length == 0 || types.Contains("0") || types.Contains("");
            StringBuilder sb = new StringBuilder();
            if (containsAll || types.Contains("1"))
            {
                // Reason 1 covers non-deleted storages with sonnum 0 and BranchType 1 that have no
                // relation and no fail record for this shop. The g1 and g2 joins exclude storages
                // whose code or full name is shared by another such row, because reason 4 reports
                // those.
                sb.AppendFormat(@"
                  select s.rec as ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,1 as Reason,qs.EcShopStorageID,'新增' as message
                from stock s LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.rec and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=s.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.usercode) g1 on g1.usercode=s.usercode and g1.num>1
                left join (select FullName,count(0) as num from stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.FullName) g2 on g2.FullName=s.FullName and g2.num>1
                where s.deleted=0 and s.sonnum=0 and s.BranchType=1 and qs.ErpStorageID is NULL  and qpf.ErpStorageID is null 
                and g1.usercode is null and g2.fullname is null
               ", shopID);

            }

            if (containsAll || types.Contains("2"))
            {
                // The separator is added only after an earlier block, so the text never starts
                // with UNION ALL, whatever subset is chosen.
                if (sb.Length > 0) { sb.AppendLine(" union ALL "); }
                // Reason 2 covers mapped storages whose current full name or code differs from the
                // values stored in the relation. It uses the same fail-record and uniqueness
                // exclusions as reason 1.
                sb.AppendFormat(@" 
                --修改
                select s.rec as ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,2 as Reason,qs.EcShopStorageID,'修改' as message
                from stock s 
                LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.rec and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=s.rec and qpf.shopID={0} 
                left join (select usercode,count(0) as num from stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.usercode) g1 on g1.usercode=s.usercode and g1.num>1
                left join (select FullName,count(0) as num from stock s where s.deleted=0 and s.sonnum=0 GROUP BY s.FullName) g2 on g2.FullName=s.FullName and g2.num>1
                where s.deleted=0 and s.sonnum=0 and s.BranchType=1 and qs.ErpStorageID is not NULL   and qpf.ErpStorageID is null
                and (s.FullName!=qs.ErpStorageName or s.UserCode!=qs.ErpStorageNo) 
                and g1.usercode is null and g2.fullname is null
                ", shopID);
            }
            if (containsAll || types.Contains("3"))
            {
                if (sb.Length > 0) { sb.AppendLine(" union ALL "); }
                // Reason 3 covers relations of this shop whose storage is missing or now deleted
                // (s.deleted=0 is part of the join) and that have no fail record.
                sb.AppendFormat(@" 
                --删除
                 select qs.ErpStorageID,qs.ErpStorageNo,qs.ErpStorageName,3 as Reason,qs.EcShopStorageID,'删除' as message
                from RaldalinStorageRelations qs LEFT JOIN stock s on qs.ErpStorageID=s.rec and qs.shopID={0} and s.deleted=0
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=qs.ErpStorageID and qpf.shopID={0} 
                where s.rec is NULL and qs.shopID={0}  and qpf.ErpStorageID is null
                ", shopID);
            }
            if (containsAll || types.Contains("4"))
            {
                if (sb.Length > 0) { sb.AppendLine(" union ALL "); }
                // Reason 4 lists one row per duplicated code and per duplicated full name among
                // non-deleted storages with sonnum 0, with no shop condition. Its other columns
                // are taken from one matching row through top 1. It uses Append rather than
                // AppendFormat because this block has no {0} placeholder.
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
            if (containsAll || types.Contains("5"))
            {
                if (sb.Length > 0) { sb.AppendLine(" union ALL "); }
                // Reason 5 lists this shop's fail records whose storage still exists, carrying the
                // stored message instead of a fixed label.
                sb.AppendFormat(@"
                 ---失败列表
                select s.rec as ErpStorageID,s.usercode as ErpStorageNo,s.fullname as ErpStorageName,5 as Reason,0 as EcShopStorageID,message
                from RaldalinStorageFail qs 
                LEFT JOIN stock s on qs.ErpStorageID=s.rec and qs.shopID={0}
                where s.rec is not NULL and qs.shopID={0}
                ", shopID);
            }

            // If no reason is recognised, for example ReasonType '7', nothing is built and the
            // method returns null with rowCount 0, not an empty list.
            if (string.IsNullOrEmpty(sb.ToString()))
            {
                rowCount = 0;
                return null;
            }
            var dt = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            // The union is wrapped as derived table y so paging and the search filters apply to
            // every block at once.
            db.AddSelect(string.Format(@"
                ({0}) y",sb.ToString()),
               "y.ErpStorageID");
           
            db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo, QueryOperator.LikeAll);
            db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName, QueryOperator.LikeAll);
            int pc;
            DataTable here = db.GetResultToTable(pageCurrent, out rowCount, out pc);
            return here.ToEntitiyList<RaldalinStorageRelations>();

        }
      
        /// <summary>
        /// Follows the same flow as GetActualStockCan but calls a different procedure and sends no
        /// storage code or name filters.
        /// </summary>
        public override PageResult<List<StockInfo>> GetUnSyncActualStockTotal(IDataBase db, QueryStockCanParam param)
        {
            string skuids = "";
            if (!string.IsNullOrEmpty(param.EcshopSkuIds))
            {
                List<int> ids = param.EcshopSkuIds.ToInt32List(',');
                if (ids != null && ids.Any())
                {
                    skuids = ids.ToJoinString(',');
                }
            }
            db.AddInParam("shopId", param.shopID);
            db.AddInParam("EcShopSkuIDs", skuids);
            db.AddInParam("ErpProductNo", param.ErpProductNo);
            db.AddInParam("ErpProductName", param.ErpProductName);
            db.AddInParam("pageIndex", param.pageCurrent);
            db.AddInParam("pageSize", param.pageSize);
            var reds = db.GetDataSetByProc("Raldalin_GetUnSyncActualStockTotal");
            var dt = reds.Tables[0];
            int rowCount = reds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            var lists= dt.ToEntitiyList<StockInfo>();
            return new PageResult<List<StockInfo>>()
            {
                data = lists,
                pageSize = param.pageSize,
                rowCount = rowCount,
                pageCount = pageHelper.getPageCount(rowCount, param.pageSize)
            };
        }

        /// <summary>
        /// Pages ERP storages that are not deleted, have sonnum 0 and have a BranchId whose first
        /// five characters are '00001'. The list can be narrowed to, or away from, a set of recs
        /// and filtered by a keyword on the full name.
        /// </summary>
        public override PageResult<List<KtypeInfo>> GetKtypePageList(IDataBase db, QueryKtypeInfoParam param)
        {
            string sql = @" 
                       select typeid as ktypeid,usercode as kusercode,fullname as kfullname,sonnum as soncount,parid,rec as Krec 
                        from stock 
                        where deleted=0  and left(BranchId,5)='00001' and sonnum=0 ";
            db.PageSize = param.pageSize;
            db.AddSelect(string.Format(@"
                ({0}) y", sql.ToString()),
                "y.Krec");
            if (!string.IsNullOrEmpty(param.KIds))
            {
                string notInsql = param.excludeKIds ? " not in " : "in";
                List<int> kids = param.KIds.ToInt32List(',');
                // excludeKIds chooses not in over in. When no ids parse, -1 is used so the list is
                // never empty SQL. For example, '4,9' without exclusion adds y.krec in (4,9).
                string kidList = kids != null && kids.Any() ? kids.ToJoinString(',') : "-1";
                db.AddFilter(" y.krec " + notInsql + " (" + kidList + ") ");
            }

            if (!string.IsNullOrEmpty(param.keyword))
            {
                db.AddWhereByTextBox("y.kfullname", param.keyword, QueryOperator.LikeAll);
            }
            var rowCount = 0;
            var pageCount = 0;
            // This method pages by param.pageIndex and returns the page count from
            // GetResultToTable, while the other paged queries take pageCurrent.
            var dt = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<KtypeInfo>>
            {
                data = dt.ToEntitiyList<KtypeInfo>(),
                rowCount = rowCount,
                pageCount = pageCount,
                pageSize = param.pageSize
            };
        }
    }
}

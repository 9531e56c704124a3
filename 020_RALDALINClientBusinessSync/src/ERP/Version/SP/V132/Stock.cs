/*
 * Maps ERP warehouses (stock) and products (ptype) to e-shop storages and SKUs for one shop, and
 * works out which stock quantities must be sent. RaldalinStorageRelations and
 * RaldalinProductRelations hold the links. RaldalinStock holds the last stored quantity per
 * product, warehouse and kw entry, and GoodsStocks and GoodsStocksKwDetail hold live stock. Most
 * list methods follow one pattern on the passed IDataBase: set PageSize, give the source with
 * AddSelect, add filters, columns and like searches, then call GetResultToTable for the page and
 * map rows with ToEntitiyList. GetAllSkuStock and GetStockCan yield type 1 rows carrying live
 * totals and type 3 rows carrying 0 for stock that has disappeared. The storage methods list,
 * check and prune the warehouse links.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SP.V132
{
    /// <summary>
    /// Every method takes a shop ID and puts it on each join to the link tables and RaldalinStock,
    /// so links and stored quantities are read and changed one shop at a time.
    /// </summary>
    public class Stock : global::RALDALIN.Client.Business.Sync.ERP.Interface.IStock
    {
        /// <summary>
        /// 获取正在经营中仓库
        /// </summary>
        /// <param name="EcShopStorageNo"></param>
        /// <param name="EcShopStorageName"></param>
        /// <param name="RelationsType"></param>
        /// <param name="stypeType"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName, string RelationsType, string stypeType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinStorageRelations> list = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            // shopID sits in the ON clause rather than in a filter. Warehouses with no link for
            // this shop therefore still come back, with null qs columns, and links belonging to
            // other shops never match.
            db.AddSelect("Stock s LEFT JOIN RaldalinStorageRelations qs on s.krec=qs.ErpStorageID and qs.shopID=" + shopID, "s.krec");
            // Only rows with deleted=0 and ksonnum=0 are listed, the same pair of conditions the
            // other warehouse queries here put on stock.
            db.AddFilter("deleted=0");
            db.AddFilter("ksonnum=0");
            // RelationsType "1" keeps only linked warehouses and "2" only unlinked ones. Any other
            // value, including null, adds no link filter and lists both.
            if (RelationsType == "1")//已经匹配
            {
                db.AddFilter("qs.ID is not null");
            }
            else if (RelationsType == "2")//还没有匹配的
            {
                db.AddFilter("qs.ID is null");
            }
            // For unlinked warehouses ID, EcShopStorageID, EcShopStorageNo, EcShopStorageName,
            // IsEcDelete and CreateTime come back null, while the ERP columns are always filled
            // from stock.
            db.ColumnNames = @"qs.ID,qs.EcShopStorageID,qs.EcShopStorageNo,qs.EcShopStorageName,qs.IsEcDelete,s.krec as ErpStorageID,
s.kusercode as ErpStorageNo,s.kfullname as ErpStorageName,qs.CreateTime";
            // The code and name searches apply to the ERP warehouse columns, not to the shop
            // storage columns stored in the link row.
            db.AddWhereByTextBox("s.kusercode", EcShopStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.kfullname", EcShopStorageName, QueryOperator.Like);
            int colCount;
            // rowCount receives the total row count of the paged query; colCount is not used
            // afterwards.
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out colCount);

            return dt.ToEntitiyList<RaldalinStorageRelations>();
        }

        /// <summary>
        /// 获取有商品变化的sku的库存
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="StorageTime">商品上次同步时间</param>
        /// <returns></returns>
        public override List<UpdateStockParam> GetAllSkuStock(IDataBase db, int shopID,string StorageTime,int top = 0)
        {
            List<UpdateStockParam> list = new List<UpdateStockParam>();
            // The first part sends the summed GoodsStocks quantity for each linked SKU and
            // warehouse whose RaldalinUpdateTime is later than StorageTime; these rows carry type 1.
            // The second part sends a quantity of 0, with type 3, for pairs that the shop last got
            // as nonzero but that no longer have any GoodsStocks row. The {1} TOP only limits the
            // second part.
            string strSql = @"SELECT qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID,sum(gs.Qty) as Qty,1 as type FROM GoodsStocks gs 
LEFT JOIN ptype p on p.ptypeid=gs.ptypeid 
LEFT JOIN stock s on s.ktypeid=gs.ktypeid
LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.prec and qp.shopID={0}
LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.krec and qs.shopID={0}
where qp.EcShopSkuID is not NULL
and qs.EcShopStorageID is not NULL
and RaldalinUpdateTime>@StorageTime
GROUP BY qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID
UNION ALL
SELECT {1} qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID,0 as Qty,3 as type FROM RaldalinStock gsk 
LEFT JOIN ptype p on p.prec=gsk.ErpProductID 
LEFT JOIN stock s on s.krec=gsk.ErpStorageID
LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.prec and qp.shopID={0}
LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.krec and qs.shopID={0}
LEFT JOIN GoodsStocks gs on gs.PtypeId=p.ptypeId and gs.KtypeId=s.ktypeid
where qp.EcShopSkuID is not NULL
and qs.EcShopStorageID is not NULL
and gs.PtypeId is NULL
and gsk.qty!=0
GROUP BY qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID";
            // With top 0 the placeholder becomes empty and the second part is unlimited. For
            // example, top=50 gives "SELECT top 50 qp.EcShopSkuID,..." in the second part only.
            string strTop = "";
            if (top != 0)
            {
                strTop = "top " + top.ToString();
            }
            // string.Format fills {0} with shopID in all four relation joins and {1} with the TOP
            // text. Any literal brace added to this SQL would have to be doubled.
            strSql = string.Format(strSql, shopID, strTop);
            // StorageTime is bound as the @StorageTime parameter and compared in SQL against
            // RaldalinUpdateTime, so its text must be a value the database can compare with that
            // column.
            db.AddInParam("StorageTime", StorageTime);
            list = db.GetEntityList<UpdateStockParam>(strSql);
            return list;
        }
        /// <summary>
        /// 获取库存商品关联未成功的列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpProductNo"></param>
        /// <param name="ErpProductName"></param>
        /// <param name="ErpStorageNo"></param>
        /// <param name="ErpStorageName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<StockInfo> list = new List<StockInfo>();
            db.PageSize = pageSize;
            // GoodsStocks is first summed per ptypeid and KtypeId, so a product held in several
            // rows of one warehouse appears once with its total. For example, rows of 2 and 3 give
            // Qty 5.
            db.AddSelect(@"(select ptypeid,KtypeId,SUM(qty) as qty from GoodsStocks  GROUP BY ptypeid,KtypeId) gs 
                LEFT JOIN ptype p on p.ptypeid = gs.ptypeid
                LEFT JOIN stock s on s.ktypeid = gs.ktypeid
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID = p.prec and qp.shopID=" + shopID + @"
                LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID = s.krec and qs.shopID=" + shopID, "p.prec");
            // Repeating the join keys in the filter drops rows whose product or warehouse is
            // missing, so the left joins to ptype and stock act as inner joins. The rows that
            // remain are pairs where the product link or the warehouse link for this shop is
            // absent.
            db.AddFilter("gs.ptypeid=p.ptypeid and gs.KtypeId=s.ktypeid and (qp.EcShopSkuID is NULL or qs.EcShopStorageID is NULL)");

            // gs.Qty is the summed live quantity from the subquery, not a stored RaldalinStock
            // value.
            db.ColumnNames = @"p.prec ,p.pusercode as ErpProductNo,p.pfullname as ErpProductName,s.krec,
            s.kusercode as ErpStorageNo,s.kfullname as ErpStorageName,gs.Qty";

            db.AddWhereByTextBox("p.pusercode", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.pfullname", ErpProductName, QueryOperator.Like);
            db.AddWhereByTextBox("s.kusercode", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.kfullname", ErpStorageName, QueryOperator.Like);

            int colCount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out colCount);

            return dt.ToEntitiyList<StockInfo>();
        }

        /// <summary>
        /// 获取库存商品关联成功的列表
        /// </summary>
        /// <param name="db"></param>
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
            List<StockInfo> list = new List<StockInfo>();
            db.PageSize = pageSize;

            // RaldalinStock is the starting table, so only pairs that already have a stored
            // quantity are listed, and qsk.qty is that stored quantity rather than live stock.
            // KWDetail and KWtype attach the kw entry named by qsk.ErpKWId.
            db.AddSelect(@"RaldalinStock qsk
        LEFT JOIN RaldalinProductRelations qp on qsk.ErpProductID=qp.ErpProductID and qsk.ShopID=qp.shopid
        LEFT JOIN RaldalinStorageRelations qs on qsk.ErpStorageID=qs.ErpStorageID and qsk.ShopID=qs.shopid
        LEFT JOIN ptype p on p.prec = qsk.ErpProductID
        LEFT JOIN KWDetail kwd on kwd.ptypeid=p.ptypeid
        LEFT JOIN KWtype kw on kw.kwtypeid=kwd.kwtypeid and qsk.ErpKWId=kw.kwrec
        LEFT JOIN stock s on s.krec = qsk.ErpStorageID ", "qsk.id");
            // Both links must exist for the stored row; pairs that lost either link drop out of
            // this list.
            db.AddFilter("qp.EcShopSkuID is not NULL");
            db.AddFilter("qs.EcShopStorageID is not NULL");
            // Keeps rows whose ErpKWId matches one of the product's kw entries, plus rows stored
            // with ErpKWId 0, which carry no kw entry.
            db.AddFilter("kw.kwrec is not null or qsk.ErpKWId=0 ");
            // The name search is handled here instead of through AddWhereByTextBox so it can match
            // either the product name or the kw name. The % signs are added around the text, so
            // 'red' becomes '%red%'.
            if (!string.IsNullOrWhiteSpace(ErpProductName))
            {
                db.AddFilter("p.pfullname like @ErpProductName or kw.kwfullname like @ErpProductName ");
                db.AddInParam("ErpProductName", "%" + ErpProductName + "%");
            }
            // Limits the stored rows to the shop. The relation joins match on qsk.ShopID, so they
            // follow the same shop.
            db.AddWhere("qsk.shopid", shopID);

            // The shown name joins the product and kw names with a space, so 'Shirt' and 'Red'
            // give 'Shirt Red'. isnull turns a missing kw name into '' so the product name is not
            // lost to null concatenation.
            db.ColumnNames = @"p.prec ,p.pusercode as ErpProductNo,(p.pfullname+' '+isnull(kw.kwfullname,'')) as ErpProductName,s.krec,
s.kusercode as ErpStorageNo,s.kfullname as ErpStorageName,qsk.qty as Qty,qsk.createtime,qsk.updatetime";

            db.AddWhereByTextBox("p.pusercode", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.kusercode", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.kfullname", ErpStorageName, QueryOperator.Like);

            int colCount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out colCount);

            return dt.ToEntitiyList<StockInfo>();
        }

        /// <summary>
        /// 获取对应的库存是否有库存变化
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpProductNo"></param>
        /// <param name="ErpProductName"></param>
        /// <param name="ErpStorageNo"></param>
        /// <param name="ErpStorageName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<StockInfo> GetStockCan(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, string StorageTime, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<StockInfo> list = new List<StockInfo>();
            // Rows are chosen by comparing live summed stock with the quantity stored in
            // RaldalinStock for the same product, warehouse and kw entry. Stored 5 with live 3
            // gives a row with Qty 3 and type 1, stored 5 with live 5 gives no row, and no stored
            // row gives the live quantity. Stored 5 with no stock rows left gives Qty 0 and type
            // 3, while stored 0 with no stock rows gives nothing.
            db.PageSize = pageSize;
            // These are four parts. Parts 1 and 3 cover products with KWManCode=1, which keep
            // stock per kw entry. Parts 2 and 4 cover products with KWManCode=0, which keep stock
            // per product and warehouse and use ErpKWId 0. Parts 1 and 2 return live quantities
            // that differ from the last pushed RaldalinStock quantity or were never pushed. Parts 3
            // and 4 return 0 for pushed nonzero rows whose stock rows are gone.
            string sqlSelect = string.Format(@"(SELECT  qp.EcShopSkuID,p.pusercode as ErpProductNo,(p.pfullname+' '+isnull(kw.kwfullname,'')) as ErpProductName,qp.OwnerID,
                qs.EcShopStorageID,s.kusercode as ErpStorageNo,s.kfullname as ErpStorageName,gs.qty as Qty,1 as type, kw.kwrec as ErpKWId
                FROM (select ptypeid,ktypeid,Kwtypeid,SUM(qty) as qty from GoodsStocksKwDetail group by ptypeid,ktypeid,Kwtypeid) gs
                LEFT JOIN ptype p on p.ptypeid=gs.ptypeid 
                left join KWDetail kwd on gs.kwtypeid=kwd.kwtypeid and gs.ptypeid=kwd.ptypeId
                left join KWtype kw on kwd.KWtypeid=kw.kwtypeid
                LEFT JOIN stock s on s.ktypeid=gs.ktypeid
                LEFT JOIN RaldalinProductRelationsDetail qp on qp.ErpProductID=p.prec and qp.ErpKWId=kw.kwrec  and qp.shopID={0}
                LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.krec and qs.shopID={1}
                left join RaldalinStock gsk on gsk.ErpProductID=p.prec and gsk.ErpStorageID=s.krec and gsk.ErpKWId=kw.kwrec and gsk.ShopID={2} 
                where qp.EcShopSkuID is not NULL
                and qs.EcShopStorageID is not NULL
                and (gsk.Qty!=gs.qty or gsk.Qty is null)
                and p.KWManCode=1
                
                UNION ALL 

                SELECT  qp.EcShopSkuID,p.pusercode as ErpProductNo,p.pfullname as ErpProductName,qp.OwnerID,
                qs.EcShopStorageID,s.kusercode as ErpStorageNo,s.kfullname as ErpStorageName,gs.qty as Qty,1 as type, 0 as ErpKWId
                FROM (select ptypeid,ktypeid,SUM(qty) as qty from GoodsStocks group by ptypeid,ktypeid) gs
                LEFT JOIN ptype p on p.ptypeid=gs.ptypeid 
                LEFT JOIN stock s on s.ktypeid=gs.ktypeid
                LEFT JOIN RaldalinProductRelationsDetail qp on qp.ErpProductID=p.prec  and qp.shopID={3}
                LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.krec and qs.shopID={4}
                left join RaldalinStock gsk on gsk.ErpProductID=p.prec and gsk.ErpStorageID=s.krec and gsk.ShopID={5}
                where qp.EcShopSkuID is not NULL
                and qs.EcShopStorageID is not NULL
                and (gsk.Qty!=gs.qty or gsk.Qty is null)
                and p.KWManCode=0

                UNION ALL 
                
                SELECT qp.EcShopSkuID,p.pusercode as ErpProductNo,(p.pfullname+' '+isnull(kw.kwfullname,'')) as ErpProductName,qp.OwnerID,
                qs.EcShopStorageID,s.kusercode as ErpStorageNo,s.kfullname as ErpStorageName,0 as Qty,3 as type, kw.kwrec as ErpKWId
                FROM RaldalinStock gsk 
                LEFT JOIN ptype p on p.prec=gsk.ErpProductID 
                left join KWDetail kwd on p.ptypeid=kwd.Ptypeid
                left join KWtype kw on kwd.KWtypeid=kw.kwtypeid
                LEFT JOIN stock s on s.krec=gsk.ErpStorageID
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.prec and qp.shopID={6}
                LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.krec and qs.shopID={7}
                LEFT JOIN (select ptypeid,ktypeid,Kwtypeid,SUM(qty) as qty from GoodsStocksKwDetail group by ptypeid,ktypeid,Kwtypeid) gs on gs.ptypeid=p.ptypeid and gs.ktypeid=s.ktypeid and gs.kwtypeId=kwd.KWtypeid
                where qp.EcShopSkuID is not NULL
			    and qs.EcShopStorageID is not NULL
                and kwd.KWtypeid is not null
                and gs.PtypeId is NULL
                and gsk.qty!=0
                and p.KWManCode=1
                
                UNION ALL 
                
                SELECT qp.EcShopSkuID,p.pusercode as ErpProductNo,p.pfullname as ErpProductName,qp.OwnerID,
                qs.EcShopStorageID,s.kusercode as ErpStorageNo,s.kfullname as ErpStorageName,0 as Qty,3 as type, 0 as ErpKWId
                FROM RaldalinStock gsk 
                LEFT JOIN ptype p on p.prec=gsk.ErpProductID 
                LEFT JOIN stock s on s.krec=gsk.ErpStorageID
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.prec and qp.shopID={8}
                LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.krec and qs.shopID={9}
                LEFT JOIN (select ptypeid,ktypeid,SUM(qty) as qty from GoodsStocks group by ptypeid,ktypeid) gs on gs.ptypeid=p.ptypeid and gs.ktypeid=s.ktypeid 
                where qp.EcShopSkuID is not NULL
                and qs.EcShopStorageID is not NULL
                and gs.PtypeId is NULL
                and gsk.qty!=0
                and p.KWManCode=0
                
                ) y", shopID, shopID, shopID, shopID, shopID, shopID, shopID, shopID, shopID, shopID);
            // All ten placeholders receive the same shopID, so every relation and RaldalinStock
            // join is limited to one shop. The union is wrapped as derived table y so the search
            // filters below apply to all four parts alike.
            db.AddSelect(sqlSelect, "y.EcShopSkuID");

            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            // For kw-managed rows y.ErpProductName already includes the kw name, so a name search
            // can match either the product or the kw part.
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName, QueryOperator.Like);

            int colCount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out colCount);

            return dt.ToEntitiyList<StockInfo>();
        }

        /// <summary>
        /// 根据仓库编号获取库存类别
        /// </summary>
        /// <returns></returns>
        public override string GetStockTypeIDByEcShopStorageID(IDataBase db, string EcShopStorageID,int shopId)
        {
            // RaldalinDal resolves the shop storage ID to the linked ERP warehouse key (krec) for
            // this shop, using the same db object.
            global::RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal bll = new global::RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal();
            string stockTypeId;
            string ErpStorageID= bll.GetErpStorageID(db, EcShopStorageID, shopId);
            // The result is a string with two sentinel values. "-1" means no linked ERP warehouse
            // was found, and "-2" means the linked krec has no stock row or an empty ktypeid.
            // Callers must check for both before using the value as a ktypeid.
            if (string.IsNullOrEmpty(ErpStorageID))
            {
                stockTypeId = "-1";
            }
            else
            {
                // Krec is bound as a parameter and must be added before GetString runs the query
                // that refers to @Krec.
                db.AddInParam("Krec", ErpStorageID );
                string sql = "select ktypeid from stock where Krec=@Krec";
                string ktypeId = db.GetString(sql);
                if (string.IsNullOrEmpty(ktypeId))
                {
                    stockTypeId = "-2";
                }
                else
                {
                    stockTypeId = ktypeId;
                }                
            }
            return stockTypeId;
        
        }

        /// <summary>
        /// 删除ERP端没有的仓库关联关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
        {
            // Removes this shop's links whose ErpStorageID has no stock row at all. A warehouse
            // still present with deleted set is not matched, since the join ignores the deleted
            // flag. The subquery spans all shops, and the outer shopId condition limits what is
            // deleted. Nothing is returned.
            string sql = @"delete RaldalinStorageRelations where ID in 
                                         (select qs.ID from RaldalinStorageRelations qs left join Stock s on s.krec=qs.ErpStorageID
                                          where s.krec is null) and shopId=" + shopId;
            db.ExecSQL(sql);
            
        }



        /// <summary>
        /// 获取仓库关联列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinStorageRelations> list = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            // shopID is part of the ON clause, so links of other shops get null s columns and are
            // then dropped by the s.krec filter. The result is the ERP warehouses linked for this
            // shop.
            db.AddSelect("RaldalinStorageRelations qs LEFT JOIN stock s on s.krec=qs.ErpStorageID and qs.shopID=" + shopID, "qs.ErpStorageID");
            db.AddFilter("s.krec is not null");
            db.ColumnNames = @"s.krec as ErpStorageID,s.kusercode as ErpStorageNo,s.kfullname as ErpStorageName ";
            db.AddWhereByTextBox("s.kusercode", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("s.kfullname", ErpStorageName, QueryOperator.Like);
            // Adds the deleted and ksonnum conditions with value 0 that the other warehouse
            // queries here also use.
            db.AddInWhere("s.deleted", "0");
            db.AddInWhere("s.ksonnum", "0");
            int colCount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out colCount);
            return dt.ToEntitiyList<RaldalinStorageRelations>();
        }

        /// <summary>
        /// 获取异常的仓库关联列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpStorageNo"></param>
        /// <param name="ErpStorageName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // ReasonType is a comma list of reason codes and must not be null, since Split is
            // called on it. A "0" or an empty item selects every reason: "" splits to one empty
            // item and selects all, while "1,3" selects only the new and deleted parts.
            string[] ReasonTypeArry = ReasonType.Split(',');
            bool isall = ReasonTypeArry.Length == 0 || ReasonTypeArry.Contains("0") || ReasonTypeArry.Contains("");
            StringBuilder sb = new StringBuilder();
            // Reason 1 lists warehouses with deleted=0 and ksonnum=0 that have no link for this
            // shop and no failure entry. The g1 and g2 joins only match when a code or name occurs
            // more than once, so their null checks keep warehouses whose code and name are both
            // unique.
            if (isall || ReasonTypeArry.Contains("1"))//新增仓库
            {
                sb.AppendFormat(@"
                   select s.krec as ErpStorageID,s.kusercode as ErpStorageNo,s.kfullname as ErpStorageName,1 as Reason,qs.EcShopStorageID,'新增' as message
                from stock s LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.krec and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=s.krec and qpf.shopID={0} 
                left join (select kusercode,count(0) as num from stock s where s.deleted=0 and s.ksonnum=0 GROUP BY s.kusercode) g1 on g1.kusercode=s.kusercode and g1.num>1
                left join (select kFullName,count(0) as num from stock s where s.deleted=0 and s.ksonnum=0 GROUP BY s.kFullName) g2 on g2.kFullName=s.kFullName and g2.num>1
                where s.deleted=0 and s.ksonnum=0 and qs.ErpStorageID is NULL  and qpf.ErpStorageID is null
                and g1.kusercode is null and g2.kfullname is null
               ", shopID);
            }
            // Reason 2 lists linked warehouses whose current code or name differs from the copy
            // stored in the link row, with the same failure and uniqueness exclusions as reason 1.
            if (isall || ReasonTypeArry.Contains("2"))//修改仓库
            {

                // Each part after the first is preceded by union ALL. Every part must therefore
                // keep the same six columns in the same order: ErpStorageID, ErpStorageNo,
                // ErpStorageName, Reason, EcShopStorageID and message.
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.AppendFormat(@" 
                --修改
                 select s.krec as ErpStorageID,s.kusercode as ErpStorageNo,s.kfullname as ErpStorageName,2 as Reason,qs.EcShopStorageID,'修改' as message
                from stock s 
                LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID=s.krec and qs.shopID={0}
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=s.krec and qpf.shopID={0} 
                left join (select kusercode,count(0) as num from stock s where s.deleted=0 and s.ksonnum=0 GROUP BY s.kusercode) g1 on g1.kusercode=s.kusercode and g1.num>1
                left join (select kFullName,count(0) as num from stock s where s.deleted=0 and s.ksonnum=0 GROUP BY s.kFullName) g2 on g2.kFullName=s.kFullName and g2.num>1
                where s.deleted=0 and s.ksonnum=0 and qs.ErpStorageID is not NULL and qpf.ErpStorageID is null
                and (s.kFullName!=qs.ErpStorageName or s.kUserCode!=qs.ErpStorageNo) 
                and g1.kusercode is null and g2.kfullname is null
                ", shopID);
            }
            // Reason 3 lists links of this shop whose warehouse is gone or has deleted set,
            // because s.deleted=0 sits in the join. Code and name come from the link row, since
            // the stock row may be missing.
            if (isall || ReasonTypeArry.Contains("3"))//删除仓库
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.AppendFormat(@" 
                --删除
                 select qs.ErpStorageID,qs.ErpStorageNo,qs.ErpStorageName,3 as Reason,qs.EcShopStorageID,'删除' as message
                from RaldalinStorageRelations qs LEFT JOIN stock s on qs.ErpStorageID=s.krec and qs.shopID={0} and s.deleted=0 
                left join RaldalinStorageFail qpf on qpf.ErpStorageID=qs.ErpStorageID and qpf.shopID={0}
                where s.krec is NULL and qs.shopID={0}  and qpf.ErpStorageID is null
                ", shopID);
            }
            // Reason 4 gives one row per code and one per name shared by more than one warehouse
            // with deleted=0 and ksonnum=0. Each row takes its ID and other field from a stock row
            // with that value. The -- comments inside this SQL end at the line break, so the line
            // breaks must stay.
            if (isall || ReasonTypeArry.Contains("4"))//编号名称重复
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.Append(@" 
               --编号重复
                select (select top 1 s1.krec from stock s1 where s1.kUserCode=s.kUserCode) as ErpStorageID,
                s.kUserCode as ErpStorageNo,
                (select top 1 s1.kfullname from stock s1 where s1.kUserCode=s.kUserCode) as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'编号重复' as message
                 from stock s 
                where s.deleted=0 and s.ksonnum=0 GROUP BY s.kUserCode HAVING count(1)>1
                UNION all--名称重复
                select (select top 1 s1.krec from Stock s1 where s1.kFullName=s.kFullName) as ErpStorageID,
                (select top 1 s1.kUserCode from stock s1 where s1.kFullName=s.kFullName) as ErpStorageNo,
                s.kFullName as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'名称重复' as message
                 from stock s 
                where s.deleted=0 and s.ksonnum=0 GROUP BY s.kFullName HAVING count(1)>1 ");
            }
            // Reason 5 lists every failure entry stored for this shop, with its stored message and
            // the warehouse's current code and name when the warehouse still exists.
            if (isall || ReasonTypeArry.Contains("5"))//失败列表
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine(" union ALL ");
                }
                sb.AppendFormat(@"
                 ---失败列表
                 select qs.ErpStorageID,s.kusercode as ErpStorageNo,s.kfullname as ErpStorageName,5 as Reason,0 as EcShopStorageID,message
                from RaldalinStorageFail qs 
                LEFT JOIN stock s on qs.ErpStorageID=s.krec and qs.shopID={0}
                where   qs.shopID={0}
                ", shopID);
            }
            // When no requested code matches, for example ReasonType "7", no query runs: rowCount
            // is 0 and the result is null, not an empty list.
            if (string.IsNullOrEmpty(sb.ToString()))
            {
                rowCount = 0;
                return null;
            }
            List<RaldalinStorageRelations> list = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            // The selected parts become derived table y so the code and name searches apply to the
            // combined rows of every reason.
            db.AddSelect(string.Format(@"
                ({0}) y", sb.ToString()),"y.ErpStorageID");
            db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName, QueryOperator.Like);
            
            int colCount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out colCount);
            return dt.ToEntitiyList<RaldalinStorageRelations>();
        }
    }
}

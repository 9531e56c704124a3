/*
 * Reads the ERP's item and inventory tables next to the relation, stock and failure tables in the
 * raldalin_sys_data database, to list storage mappings, the stock to push to the shop, and
 * storages or stock rows that cannot be synced. Most methods load the passed IDataBase with a page
 * size, a FROM clause, filters, output columns and optional text-box filters, then call
 * GetResultToTable for one page and map the rows to entities. GetAllSkuStock,
 * GetStockTypeIDByEcShopStorageID and GetErpDeleteRaldalinStorageRelations run SQL directly, and
 * GetVirtualStockCan calls a stored procedure. The item class properties tell product rows from
 * storage rows in t_Item. Each relation join also matches on shopID, so every shop keeps its own
 * mapping.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.RALDALIN;
namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V141
{
        /// <summary>
        /// 仓库信息同步
        /// </summary>
        public  class Stock : IStock
        {
            /// <summary>
            /// These class IDs are matched against t_Item.FItemClassID. Only the product (4) and
            /// storage (5) values are used in the queries below.
            /// </summary>
            public Byte BtypeItemClassID { get { return 1; } }  //供应商类别编码
            public Byte DtypeItemClassID { get { return 2; } }  //部门类别
            public Byte EtypeItemClassID { get { return 3; } }  //员工类别编码
            public Byte PtypeItemClassID { get { return 4; } }  //商品类别编码
            public Byte KtypeItemClassID { get { return 5; } }  //仓库类别编码
            public Byte StypeItemClassID { get { return 10; } }  //计量单位类别编码


            /// <summary>
            /// 仓库关系表数据加载
            /// </summary>
            /// <param name="db"></param>
            /// <param name="EcShopStorageNo"></param>
            /// <param name="EcShopStorageName"></param>
            /// <param name="RelationsType"></param>
            /// <param name="stypeType">仓库类型：1门店2分销3代销4纠正</param>
            /// <param name="shopID"></param>
            /// <param name="pageCurrent"></param>
            /// <param name="pageSize"></param>
            /// <param name="rowCount"></param>
            /// <returns>RaldalinStorageRelations</returns>
            public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName, string RelationsType, string stypeType, int shopID, int pageCurrent, int pageSize, out Int32 rowCount)
            {
                List<RaldalinStorageRelations> entity = new List<RaldalinStorageRelations>();
                // The page size has to be set on db before GetResultToTable runs, because that
                // call reads it to return one page of rows.
                db.PageSize = pageSize;
                // The join matches shopID, so a storage mapped only for another shop looks
                // unmapped here. The FROM text is built by concatenation, so the string.Format
                // around it has no placeholders to fill.
                db.AddSelect(string.Format(@"t_Item s LEFT JOIN raldalin_sys_data..RaldalinStorageRelations qs on s.FItemID=qs.ErpStorageID and qs.shopID=" + shopID.ToString() + ""), "s.FItemID");
                // Keeps storages that are not deleted and are detail items of the storage class.
                // For example, class 5 gives FItemClassID=5.
                db.AddFilter(string.Format(@"FDeleted=0"));
                db.AddFilter(string.Format(@"FDetail=1"));
                db.AddFilter(string.Format(@"FItemClassID={0}", KtypeItemClassID));
                // RelationsType "1" keeps only storages that have a relation row for this shop,
                // and "2" keeps only those without one. Any other value, including null or empty,
                // adds no filter and returns both.
                if (RelationsType == "1")
                {
                    db.AddFilter(string.Format(@"qs.ID is not null"));
                }
                else if (RelationsType == "2")
                {
                    db.AddFilter(string.Format(@"qs.ID is null"));
                }
                // The qs columns come back null for unmapped storages, because they come from the
                // left-joined relation table.
                db.ColumnNames = @"qs.ID,qs.EcShopStorageID,qs.EcShopStorageNo,qs.EcShopStorageName,qs.IsEcDelete,s.FItemID as ErpStorageID,
s.FNumber as ErpStorageNo,s.FName as ErpStorageName,qs.CreateTime";
                // Both text filters apply to the ERP storage number and name columns of t_Item,
                // whatever the parameter names suggest.
                db.AddWhereByTextBox("s.FNumber", EcShopStorageNo);
                db.AddWhereByTextBox("s.FName", EcShopStorageName);
                int pageCount;
                // GetResultToTable runs the built query for pageCurrent and sets rowCount. The
                // page count it returns is discarded.
                return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinStorageRelations>();
            }

            /// <summary>
            /// 查询商品更新库存数据(金蝶K3)
            /// 该接口查询出来的数据需要注意多商家的发货仓库，少于定义的7个仓库，存在前7个仓库相同，后面不同的情况。需要过滤
            /// </summary>
            /// <param name="db"></param>
            /// <param name="shopID"></param>
            /// <param name="top">0不取最大值</param>
            /// <returns></returns>
            public override List<UpdateStockParam> GetAllSkuStock(IDataBase db, int shopID, string StorageTime, int top = 0)
            {
                List<UpdateStockParam> entity = new List<UpdateStockParam>();
                // The top limit is filled into placeholder {7}, which sits only in the second
                // SELECT. The first branch is never limited. For example, top=500 gives "top 500"
                // there, and top=0 leaves it empty.
                string sqltop = "";
                if (top != 0)
                    sqltop = "top " + top;
                // The RaldalinUpdateTime comparison uses the @StorageTime parameter, not inline
                // text, through placeholder {6}.
                db.AddInParam("StorageTime", StorageTime);
                // The first branch sums ICInventory quantity for each mapped SKU, shop storage and
                // owner, and marks the row type 1. It keeps only rows with RaldalinUpdateTime
                // after @StorageTime. The second branch finds pushed RaldalinStock rows with a
                // nonzero qty that no longer have any inventory row, and returns them as type 3
                // with Qty 0 so the shop stock can be zeroed. Placeholders {2}, {4}, {8}, {11} and
                // {13} are the database prefix, and {3}, {5}, {12} and {14} are shopID.
                string sql = string.Format(@"SELECT qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID,sum(gs.FQty) as Qty,1 as type 
                            FROM ICInventory gs 
                            LEFT JOIN t_Item p on p.FItemID=gs.FItemID and p.FItemClassID={0}
                            LEFT JOIN t_Item s on s.FItemID=gs.FStockID and s.FItemClassID={1}
                            LEFT JOIN {2}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={3}
                            LEFT JOIN {4}RaldalinStorageRelations qs on qs.ErpStorageID=s.FItemID and qs.shopID={5}
                            where qp.EcShopSkuID is not NULL
                            and qs.EcShopStorageID is not NULL
                            and RaldalinUpdateTime>{6}
                            GROUP BY qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID
                            UNION ALL
                            SELECT {7} qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID,0 as Qty,3 as type 
                            FROM {8}RaldalinStock gsk 
                            LEFT JOIN t_Item p on p.FItemID=gsk.ErpProductID and p.FItemClassID={9}
                            LEFT JOIN t_Item s on s.FItemID=gsk.ErpStorageID and s.FItemClassID={10}
                            LEFT JOIN {11}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={12}
                            LEFT JOIN {13}RaldalinStorageRelations qs on qs.ErpStorageID=s.FItemID and qs.shopID={14}
                            LEFT JOIN ICInventory gs on gs.FItemID=p.FItemID and gs.FStockID=s.FItemID
                            where qp.EcShopSkuID is not NULL
                            and qs.EcShopStorageID is not NULL
                            and gs.FItemID is NULL
                            and gsk.qty!=0
                            GROUP BY qp.EcShopSkuID,qs.EcShopStorageID,qp.OwnerID"
                             , PtypeItemClassID, KtypeItemClassID,"raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, "@StorageTime", sqltop, "raldalin_sys_data..",PtypeItemClassID, KtypeItemClassID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID);
                // The whole union runs at once, with no paging, and is mapped to UpdateStockParam.
                return db.GetEntityList<UpdateStockParam>(sql);
            }

            /// <summary>
            /// 查询商品库存不可用信息(金蝶K3)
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
            public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, Int32 shopID, int pageCurrent, int pageSize, out Int32 rowCount)
            {
                List<StockInfo> list = new List<StockInfo>();
                // Lists ERP stock lines that cannot be pushed because the product or the storage
                // has no shop mapping.
                db.PageSize = pageSize;

                // The derived table gs sums FQty for each item and storage pair, so a product
                // spread over several inventory rows in one storage shows as a single line.
                db.AddSelect(string.Format(@"(select FItemID as prec,FStockID as ktypeid,SUM(FQty) as Qty from ICInventory group by FItemID,FStockID) gs 
                LEFT JOIN t_Item p on p.FItemID = gs.prec and p.FItemClassID={0}
                LEFT JOIN t_Item s on s.FItemID = gs.ktypeid and s.FItemClassID={1}
                LEFT JOIN {2}RaldalinProductRelations qp on qp.ErpProductID = p.FItemID and qp.shopID={3}
                LEFT JOIN {4}RaldalinStorageRelations qs on qs.ErpStorageID = s.FItemID and qs.shopID={5}", PtypeItemClassID, KtypeItemClassID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID), "p.FItemID");
                db.SortColumnNames = "p.FItemID,s.FItemID";
                // Requiring gs.prec=p.FItemID and gs.ktypeid=s.FItemID drops lines whose item is
                // not a product or whose storage is not a storage. A failed class join leaves p or
                // s null, so the comparison is false. The OR clause then keeps lines where at
                // least one of the two shop mappings is missing.
                db.AddFilter("gs.prec=p.FItemID and gs.ktypeid=s.FItemID and (qp.EcShopSkuID is NULL or qs.EcShopStorageID is NULL)");
                // Prec and Krec carry the ERP item IDs of the product and the storage.
                db.ColumnNames = @"p.FItemID as Prec ,p.FNumber as ErpProductNo,p.FName as ErpProductName,s.FItemID as Krec,
            s.FNumber as ErpStorageNo,s.FName as ErpStorageName,gs.Qty as Qty";
                db.AddWhereByTextBox("p.FNumber", ErpProductNo);
                db.AddWhereByTextBox("p.FName", ErpProductName);
                db.AddWhereByTextBox("s.FNumber", ErpStorageNo);
                db.AddWhereByTextBox("s.FName", ErpStorageName);
                int pageCount;
                // rowCount counts all matching lines across pages, not just the returned page.
                return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<StockInfo>();
            }
            /// <summary>
            /// 订单虚拟库存获取
            /// </summary>
            /// <param name="db"></param>
            /// <param name="param"></param>
            /// <returns></returns>
            public override PageResult<List<StockInfo>> GetVirtualStockCan(IDataBase db, QueryStockCanParam param)
            {
                List<StockInfo> entity = new List<StockInfo>();
                // Stays the result when the procedure returns nothing: an empty list with zero
                // rows and pages and the requested page size.
                PageResult<List<StockInfo>> pagedata = new PageResult<List<StockInfo>>() { data = entity, pageCount=0,pageSize=param.pageSize, rowCount= 0 };

                // The same placeholder value goes to the warehouse, owner, product and sale point
                // parameters of the procedure. Only the paging values come from param.
                var fiktypeid = "00000";
                var fiptypeid = "00000";
                db.AddInParam("fiktypeid", fiktypeid);//金蝶仓库ID
                db.AddInParam("fiptypeid", fiptypeid);//金蝶货主ID
                db.AddInParam("ptypeid", "00000");//商品编号
                db.AddInParam("operatorid", "00000");//售点（参考存储过程说明）
                db.AddInParam("pageIndex", param.pageCurrent);
                db.AddInParam("pageSize", param.pageSize);
                // The procedure is read as two result sets. The first holds stock rows with
                // ptypeid and xyqty columns, and the second holds a single rowCountTotal value.
                DataSet ds = db.GetDataSetByProc("Raldalin_GetOrderVirtualStock");
              
                // A null DataSet or one without tables returns the empty page built above.
                if(ds == null || ds.Tables.Count == 0)
                {
                    return pagedata;
                }
                var contentDt = ds.Tables[0];
                var countDt = ds.Tables[1];
                if (contentDt != null && contentDt.Rows != null && contentDt.Rows.Count > 0)
                {

                    foreach (DataRow dr in contentDt.Rows)
                    {
                        // ErpProductNo and Qty are copied as text. The null-conditional only skips
                        // a null object, and a DBNull cell becomes an empty string through
                        // ToString.
                        StockInfo item = new StockInfo()
                        {
                            ErpProductNo = dr["ptypeid"]?.ToString(),
                            Qty = dr["xyqty"]?.ToString()
                        };
                        entity.Add(item);
                    }
                }


                int rowCount = 0;

                // The total is read only when the count table has exactly one row. Otherwise
                // rowCount stays 0, and the page count is worked out from 0.
                if (countDt != null && countDt.Rows != null && countDt.Rows.Count == 1)
                {
                    rowCount = countDt.Rows[0]["rowCountTotal"].ToInt32IfNull(0);
                }
                pagedata.data = entity;
                pagedata.rowCount = rowCount;
                // The page count is derived from the procedure's total row count and the requested
                // page size, not from the rows on this page.
                pagedata.pageCount = pageHelper.getPageCount(rowCount, param.pageSize);

                return pagedata;
            }
            /// <summary>
            /// 查询商品库存可用信息(金蝶K3)
            /// </summary>
            /// <param name="db"></param>
            /// <param name="ErpProductNo"></param>
            /// <param name="ErpProductName"></param>
            /// <param name="ErpStorageNo"></param>
            /// <param name="ErpStorageName"></param>
            /// <param name="StorageTime"></param>
            /// <param name="shopID"></param>
            /// <param name="pageCurrent"></param>
            /// <param name="pageSize"></param>
            /// <param name="rowCount"></param>
            /// <returns></returns>
            public override List<StockInfo> GetStockCan(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, string StorageTime, Int32 shopID, int pageCurrent, int pageSize, out Int32 rowCount)
            {

                List<StockInfo> list = new List<StockInfo>();
                db.PageSize = pageSize;

                int pageCount;
                // The type 1 rows are rows where the aggregated ERP quantity differs from the last
                // pushed RaldalinStock quantity or has never been pushed. The type 3 rows are
                // pushed, nonzero stock whose inventory row is gone. Wrapping both as y lets
                // paging and the filters act on the combined set.
                string sql1 = string.Format(@"(SELECT  qp.EcShopSkuID,p.FNumber as ErpProductNo,p.FName as ErpProductName,qp.OwnerID,
                qs.EcShopStorageID,s.FNumber as ErpStorageNo,s.FName as ErpStorageName,gs.Qty as Qty,1 as type 
                FROM (select FItemID as prec,FStockID as ktypeid,SUM(FQty) as Qty from ICInventory group by FItemID,FStockID) gs
                LEFT JOIN t_Item p on p.FItemID=gs.prec and p.FItemClassID={0}
                LEFT JOIN t_Item s on s.FItemID=gs.ktypeid and s.FItemClassID={1}
                LEFT JOIN {2}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={3}
                LEFT JOIN {4}RaldalinStorageRelations qs on qs.ErpStorageID=s.FItemID and qs.shopID={5}
                left join {6}RaldalinStock gsk on gsk.ErpProductID=p.FItemID and gsk.ErpStorageID=s.FItemID and gsk.ShopID={7}
                where qp.EcShopSkuID is not NULL
                and qs.EcShopStorageID is not NULL
                and (gsk.Qty!=gs.Qty or gsk.Qty is null)

                UNION ALL 
                SELECT qp.EcShopSkuID,p.FNumber as ErpProductNo,p.FName as ErpProductName,qp.OwnerID,
                qs.EcShopStorageID,s.FNumber as ErpStorageNo,s.FName as ErpStorageName,0 as Qty,3 as type
                FROM {8}RaldalinStock gsk 
                LEFT JOIN t_Item p on p.FItemID=gsk.ErpProductID and p.FItemClassID={9}
                LEFT JOIN t_Item s on s.FItemID=gsk.ErpStorageID and s.FItemClassID={10}
                LEFT JOIN {11}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={12}
                LEFT JOIN {13}RaldalinStorageRelations qs on qs.ErpStorageID=s.FItemID and qs.shopID={14}
                LEFT JOIN ICInventory gs on gs.FItemID=p.FItemID and gs.FStockID=s.FItemID
                where qp.EcShopSkuID is not NULL
                and qs.EcShopStorageID is not NULL
                and gs.FItemID is NULL
                and gsk.qty!=0
                GROUP BY qp.EcShopSkuID,p.FNumber,p.FName,qs.EcShopStorageID,s.FNumber,s.FName,qp.OwnerID) y", PtypeItemClassID, KtypeItemClassID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", PtypeItemClassID, KtypeItemClassID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID);

                // The derived table y has two branches. Type 1 rows are mapped stock whose summed
                // ERP quantity differs from the last pushed RaldalinStock qty, or that was never
                // pushed. For example, ERP 12 against pushed 10 returns 12, and 12 against 12 is
                // left out. Type 3 rows are pushed, nonzero stock with no inventory row left,
                // returned with Qty 0.
                db.AddSelect(sql1, "y.EcShopSkuID");
                // The sort keys put all storages of one SKU next to each other, which keeps paging
                // stable across calls.
                db.SortColumnNames = "y.EcShopSkuID,y.EcShopStorageID,y.ErpProductNo,y.ErpStorageNo";
                // These filters act on the column aliases of y, so they must match the names the
                // inner SELECTs produce.
                db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo);
                db.AddWhereByTextBox("y.ErpProductName", ErpProductName);
                db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo);
                db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName);
                // The whole union is paged as one set, so a page can mix type 1 and type 3 rows.
                return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<StockInfo>();
            }

            /// <summary>
            /// 查询商品库存可用信息(金蝶K3)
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
            public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, Int32 shopID, int pageCurrent, int pageSize, out Int32 rowCount)
            {
                List<StockInfo> list = new List<StockInfo>();
                db.PageSize = pageSize;

                // Starts from the stock rows already stored in RaldalinStock. The relation joins
                // use the stock row's own ShopID, so they only find mappings for the same shop.
                db.AddSelect(string.Format(@"{0}RaldalinStock qsk
        LEFT JOIN {1}RaldalinProductRelations qp on qsk.ErpProductID=qp.ErpProductID and qsk.ShopID=qp.shopid
        LEFT JOIN {2}RaldalinStorageRelations qs on qsk.ErpStorageID=qs.ErpStorageID and qsk.ShopID=qs.shopid
        LEFT JOIN t_Item p on p.FItemID = qsk.ErpProductID and p.FItemClassID={3}
        LEFT JOIN t_Item s on s.FItemID = qsk.ErpStorageID and s.FItemClassID={4} ", "raldalin_sys_data..", "raldalin_sys_data..", "raldalin_sys_data..", PtypeItemClassID, KtypeItemClassID), "qsk.id");
                // Together these filters drop stored stock whose product or storage mapping has
                // since been removed.
                db.AddFilter(@"qp.EcShopSkuID is not NULL");
                db.AddFilter(@"qs.EcShopStorageID is not NULL");
                // Limits the result to the requested shop. The relation joins already follow
                // qsk.ShopID, and this filter selects which shop's rows are read.
                db.AddWhere("qsk.shopid", shopID);

                // Besides the quantity, it returns the stored push bookkeeping: create and update
                // time, msg and State.
                db.ColumnNames = @"p.FItemID as Prec ,p.FNumber as ErpProductNo,p.FName as ErpProductName,s.FItemID as Krec,
s.FNumber as ErpStorageNo,s.FName as ErpStorageName,qsk.qty as Qty,qsk.createtime,qsk.updatetime,qsk.msg,qsk.State";
                db.AddWhereByTextBox("p.FNumber", ErpProductNo);
                db.AddWhereByTextBox("p.FName", ErpProductName);
                db.AddWhereByTextBox("s.FNumber", ErpStorageNo);
                db.AddWhereByTextBox("s.FName", ErpStorageName);
                int pageCount;
                return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<StockInfo>();
            }


            /// <summary>
            /// Maps a shop storage ID to its ERP storage item ID. It returns "-1" when this shop
            /// has no relation for the storage, "-2" when the related item no longer exists in
            /// t_Item, and the item ID as text otherwise.
            /// </summary>
            public override string GetStockTypeIDByEcShopStorageID(IDataBase db, string EcShopStorageID, int shopId)
            {
                RaldalinDal raldalinDal = new RaldalinDal();
                string ErpStorageID = raldalinDal.GetErpStorageID(db, EcShopStorageID, shopId);
                if (string.IsNullOrEmpty(ErpStorageID))
                {
                    return "-1";


                }
                else
                {
                    // The ERP ID goes in as the @Krec parameter, not spliced into the SQL. The
                    // lookup checks only that the FItemID exists, not its class or deleted flag.
                    db.AddInParam("Krec", ErpStorageID);
                    string sql = "select FItemID as ktypeid from t_Item where FItemID=@Krec";
                    string str = db.GetString(sql);
                    // GetString returning null or empty means no t_Item row matched the stored
                    // relation.
                    if (string.IsNullOrEmpty(str))
                        return "-2";
                    else
                        return str;
                }
            }
            /// <summary>
            /// 删除金蝶不存在的数据
            /// </summary>
            /// <param name="db"></param>
            /// <param name="shopId"></param>
            public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
            {
                // Deletes this shop's relation rows whose ERP storage ID no longer matches any
                // t_Item row. A storage that is only flagged deleted in t_Item still matches and
                // is kept. The shopId condition sits outside the subquery, so rows from other
                // shops are never touched.
                string sql = string.Format(@"delete {0}RaldalinStorageRelations where ID in 
                                         (select qs.ID from {1}RaldalinStorageRelations qs left join t_Item s on s.FItemID=qs.ErpStorageID
                                          where s.FItemID is null) and shopId={2}", "raldalin_sys_data..", "raldalin_sys_data..",shopId);
                db.ExecSQL(sql);
            }
            /// <summary>
            /// 可用仓库查询
            /// </summary>
            /// <param name="db"></param>
            /// <param name="ErpStorageNo"></param>
            /// <param name="ErpStorageName"></param>
            /// <param name="shopID"></param>
            /// <param name="pageCurrent"></param>
            /// <param name="pageSize"></param>
            /// <param name="rowCount"></param>
            /// <returns></returns>
            public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, Int32 shopID, int pageCurrent, int pageSize, out Int32 rowCount)
            {
                List<RaldalinStorageRelations> list = new List<RaldalinStorageRelations>();
                db.PageSize = pageSize;
                // Starts from this shop's relation rows. The shopID test sits in the join
                // condition, so the relation rows themselves are not filtered by shop.
                db.AddSelect("raldalin_sys_data..RaldalinStorageRelations qs LEFT JOIN t_Item s on s.FItemID=qs.ErpStorageID and qs.shopID=" + shopID + "", "qs.ErpStorageID");
                // Keeps only relations whose ERP storage item still exists.
                db.AddFilter("s.FItemID is not null");

                db.ColumnNames = @"s.FItemID as ErpStorageID,s.FNumber as ErpStorageNo,s.FName as ErpStorageName ";
                db.AddWhereByTextBox("s.FNumber", ErpStorageNo);
                db.AddWhereByTextBox("s.FName", ErpStorageName);
                //仓库
                db.AddInWhere("s.FDeleted", "0");
                // With the check above and the class check below, this keeps only live detail
                // items of the storage class.
                db.AddInWhere("s.FDetail", "1");
                db.AddInWhere("s.FItemClassID", KtypeItemClassID.ToString());
                int pageCount;
                return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinStorageRelations>();
            }
            /// <summary>
            /// 不可用仓库查询
            /// </summary>
            /// <param name="db"></param>
            /// <param name="ErpStorageNo"></param>
            /// <param name="ErpStorageName"></param>
            /// <param name="shopID"></param>
            /// <param name="pageCurrent"></param>
            /// <param name="pageSize"></param>
            /// <param name="rowCount"></param>
            /// <returns></returns>
            public override List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName, string ReasonType, Int32 shopID, int pageCurrent, int pageSize, out Int32 rowCount)
            {
                // ReasonType is a comma list of reason codes 1 to 5. A null value makes Split
                // throw. An empty string splits into one empty entry, which counts as asking for
                // all reasons, and so does "0".
                var reasonTypeList = ReasonType.Split(',');
                bool queryAll = reasonTypeList.Length == 0 || reasonTypeList.Contains("0") || reasonTypeList.Contains("");
                var sbwhere111 = new StringBuilder();
                // Reason 1 is a new storage: an active storage detail item with no relation and no
                // failure row for this shop. Its number and name must each be unique among active
                // storages. The g1 and g2 joins only match groups with a count above 1, so "is
                // null" means unique.
                if (queryAll || reasonTypeList.Contains("1"))
                {

                    //1.新增 《仓库在仓库关系表中未同步，也不在失败列表中，编号和名称在查询数据库里都只有一个。如编号和名称满足查询条件，则需要添加在查询结果列表》
                    sbwhere111.Append(string.Format(@"
                   select s.FItemID as ErpStorageID,s.FNumber as ErpStorageNo,s.FName as ErpStorageName,1 as Reason,qs.EcShopStorageID,'新增' as message
                from t_Item s LEFT JOIN {0}RaldalinStorageRelations qs on qs.ErpStorageID=s.FItemID and qs.shopID={1}
                left join {2}RaldalinStorageFail qpf on qpf.ErpStorageID=s.FItemID and qpf.shopID={3} 
                left join (select FNumber,count(0) as num from t_Item s where s.FItemClassID={4} and s.FDeleted=0 and s.FDetail=1 GROUP BY s.FNumber) g1 on g1.FNumber=s.FNumber and g1.num>1
                left join (select FName,count(0) as num from t_Item s where s.FItemClassID={5} and s.FDeleted=0 and s.FDetail=1 GROUP BY s.FName) g2 on g2.FName=s.FName and g2.num>1
                where s.FItemClassID={6} and s.FDeleted=0 and s.FDetail=1 and qs.ErpStorageID is NULL  and qpf.ErpStorageID is null
                and g1.FNumber is null and g2.FName is null", "raldalin_sys_data..", shopID,"raldalin_sys_data..", shopID, KtypeItemClassID, KtypeItemClassID, KtypeItemClassID));
                }
                // Reason 2 is a changed storage: one that is mapped for this shop and not in the
                // failure list, whose ERP name or number now differs from the stored relation. The
                // same uniqueness rule as reason 1 applies.
                if (queryAll || reasonTypeList.Contains("2"))
                {
                    //2.修改 《仓库已在仓库关系表中，编号和名称在查询数据库里都只有一个，且与QctStorageRelations中的ErpStorageName或ErpStorageNo不相同。如满足查询条件，需要添加在查询结果列表》
                    if (sbwhere111.Length > 0)
                    {
                        // " union ALL " is added only when an earlier branch already wrote SQL.
                        // For example, "2,5" gives branch 2, then the separator, then branch 5.
                        sbwhere111.AppendLine(" union ALL ");
                    }
                    sbwhere111.Append(string.Format(@" 
                --修改
                 select s.FItemID as ErpStorageID,s.FNumber as ErpStorageNo,s.FName as ErpStorageName,2 as Reason,qs.EcShopStorageID,'修改' as message
                from t_Item s 
                LEFT JOIN {0}RaldalinStorageRelations qs on qs.ErpStorageID=s.FItemID and qs.shopID={1}
                left join {2}RaldalinStorageFail qpf on qpf.ErpStorageID=s.FItemID and qpf.shopID={3} 
                left join (select FNumber,count(0) as num from t_Item s where s.FItemClassID={4} and s.FDeleted=0 and s.FDetail=1 GROUP BY s.FNumber) g1 on g1.FNumber=s.FNumber and g1.num>1
                left join (select FName,count(0) as num from t_Item s where s.FItemClassID={5} and s.FDeleted=0 and s.FDetail=1 GROUP BY s.FName) g2 on g2.FName=s.FName and g2.num>1
                where s.FItemClassID={6} and s.FDeleted=0 and s.FDetail=1 and qs.ErpStorageID is not NULL and qpf.ErpStorageID is null
                and (s.FName!=qs.ErpStorageName or s.FNumber!=qs.ErpStorageNo) 
                and g1.FNumber is null and g2.FName is null", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, KtypeItemClassID, KtypeItemClassID, KtypeItemClassID));
                }
                // Reason 3 is a removed storage: a relation row for this shop whose ERP item is
                // missing or flagged deleted, because s.FDeleted=0 sits in the join condition.
                // Rows in the failure list are skipped. The returned number and name come from the
                // stored relation, since the t_Item side is null.
                if (queryAll || reasonTypeList.Contains("3"))
                {
                    if (sbwhere111.Length > 0)
                    {
                        sbwhere111.AppendLine(" union ALL ");
                    }
                    //3.删除《本地有的仓库，金蝶没有》
                    sbwhere111.Append(string.Format(@" 
                --删除
                 select qs.ErpStorageID,qs.ErpStorageNo,qs.ErpStorageName,3 as Reason,qs.EcShopStorageID,'删除' as message
                from {0}RaldalinStorageRelations qs LEFT JOIN t_Item s on qs.ErpStorageID=s.FItemID and qs.shopID={1} and s.FDeleted=0 
                left join {2}RaldalinStorageFail qpf on qpf.ErpStorageID=qs.ErpStorageID and qpf.shopID={3}
                where s.FItemID is NULL and qs.shopID={4}  and qpf.ErpStorageID is null", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, shopID));
                }
                // Reason 4 lists each duplicate number group and each duplicate name group among
                // active storage detail items, with one representative ID per group.
                // EcShopStorageID is the literal '0'.
                if (queryAll || reasonTypeList.Contains("4"))
                {
                    if (sbwhere111.Length > 0)
                    {
                        sbwhere111.AppendLine(" union ALL ");
                    }
                    //4.重复数据
                    sbwhere111.Append(string.Format(@" 
               --编号重复
                select (select top 1 s1.FItemID from t_Item s1 where s1.FNumber=s.FNumber) as ErpStorageID,
                s.FNumber as ErpStorageNo,
                (select top 1 s1.FName from t_Item s1 where s1.FNumber=s.FNumber) as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'编号重复' as message
                 from t_Item s 
                where s.FItemClassID={0} and s.FDeleted=0 and s.FDetail=1 GROUP BY s.FNumber HAVING count(1)>1
                UNION all--名称重复
                select (select top 1 s1.FItemID from t_Item s1 where s1.FName=s.FName) as ErpStorageID,
                (select top 1 s1.FNumber from t_Item s1 where s1.FName=s.FName) as ErpStorageNo,
                s.FName as ErpStorageName,
                4 as Reason,'0' as EcShopStorageID,'名称重复' as message
                 from t_Item s 
                where s.FItemClassID={1} and s.FDeleted=0 and s.FDetail=1 GROUP BY s.FName HAVING count(1)>1 ", KtypeItemClassID, KtypeItemClassID));
                }
                // Reason 5 returns every failure row of this shop with its stored message. The
                // number and name come from t_Item and are null when the item is gone.
                if (queryAll || reasonTypeList.Contains("5"))
                {
                    if (sbwhere111.Length > 0)
                    {
                        sbwhere111.AppendLine(" union ALL ");
                    }
                    //5.失败列表
                    sbwhere111.Append(string.Format(@"
                 ---失败列表
                 select qs.ErpStorageID,s.FNumber as ErpStorageNo,s.FName as ErpStorageName,5 as Reason,0 as EcShopStorageID,message
                from {0}RaldalinStorageFail qs 
                LEFT JOIN t_Item s on qs.ErpStorageID=s.FItemID and qs.shopID={1}
                where   qs.shopID={2}", "raldalin_sys_data..", shopID,  shopID));
                }
                // Only codes outside 1 to 5, such as "9", leave the builder empty. The method then
                // returns null instead of an empty list, with rowCount set to 0.
                if (string.IsNullOrEmpty(sbwhere111.ToString()))
                {
                    rowCount = 0;
                    return null;
                }
                List<RaldalinStorageRelations> list = new List<RaldalinStorageRelations>();
                db.PageSize = pageSize;
                // The chosen branches are wrapped as the derived table y, so the text filters and
                // paging apply to their combined rows.
                db.AddSelect(string.Format(@"
                ({0}) y", sbwhere111.ToString()), "y.ErpStorageID");

                // These filter on the union's output columns. For reason 3 that means the stored
                // relation values, not the t_Item values.
                db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo);
                db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName);
                //仓库
                int pageCount;
                // Every branch outputs the same six columns in the same order, which the UNION ALL
                // needs, and these map onto RaldalinStorageRelations.
                return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinStorageRelations>();
            }

        }
    
}

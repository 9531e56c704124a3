/*
 * Reads stock and warehouse data from the ERP tables (stock, ptype, GoodsStocks, PJobGoodsStocks)
 * and sets it against the local relation tables that map ERP products and warehouses to e-commerce
 * SKUs and storages of one shop, plus the local RaldalinStock and RaldalinStorageFail records.
 * Most methods build a paged query on the IDataBase passed in: set PageSize, AddSelect a source
 * with its key column, add filters and ColumnNames, then call GetResultToTable and map rows to
 * entities. Others register named in-params and run a stored procedure whose first table holds the
 * rows and whose second table holds a total count. Every parameter, filter or table parameter must
 * be registered on db before the executing call, because that call is what consumes them. Cost
 * prices come from GetErpCostPrice, which calls GetStockStatusTable once per warehouse; that
 * method picks one of two stock-count procedures depending on which one exists in the database.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using System.Data;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Business.Sync.Utils;
using QueryParam = RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Base
{
    /// <summary>
    /// Has no fields, so every method depends only on its arguments and on the IDataBase it is
    /// given.
    /// </summary>
    public class Stock : IStock
    {

        /// <summary>
        /// 获取本地ErpStorageID,ErpStorageNo,ErpStorageName
        /// </summary>
        /// <param name="db"></param>
        /// <param name="EcShopStorageNo"></param>
        /// <param name="EcShopStorageName"></param>
        /// <param name="RelationsType"></param>
        /// <param name="stypeType"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        public override List<RaldalinStorageRelations> GetRaldalinStorageRelations
            (IDataBase db, string EcShopStorageNo, string EcShopStorageName,string RelationsType,
            string stypeType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinStorageRelations> list = new List<RaldalinStorageRelations>();
            // Lists ERP warehouses with their shop mapping, if any. Because the shop condition
            // sits in the LEFT JOIN's ON clause, a warehouse that has no relation row for this
            // shop still appears, with null ID and EcShop columns.
            db.PageSize = pageSize;
            db.AddSelect("Stock s LEFT JOIN RaldalinStorageRelations qs on s.krec=qs.ErpStorageID and qs.shopID="+shopID, "s.krec");
            // Only warehouses with deleted=0 and ksonnum=0 are listed; GetStorageCan,
            // GetStorageCanNot and GetKtypePageList use the same pair of conditions.
            db.AddFilter("deleted=0");
            db.AddFilter("ksonnum=0");
            // "1" keeps only mapped warehouses and "2" keeps only unmapped ones; any other value,
            // null included, adds no mapping filter.
            if (RelationsType == "1")
            {
                db.AddFilter("qs.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qs.ID is null");
            }

            // The ERP columns are read from s and the relation columns from qs, so for an unmapped
            // warehouse ErpStorageID, ErpStorageNo and ErpStorageName are filled while ID and the
            // EcShop fields are null.
            db.ColumnNames = @"qs.ID,qs.EcShopStorageID,qs.EcShopStorageNo,qs.EcShopStorageName,qs.IsEcDelete,s.krec as ErpStorageID,
s.kusercode as ErpStorageNo,s.kfullname as ErpStorageName,qs.CreateTime";
            // Despite their names, EcShopStorageNo and EcShopStorageName filter the ERP code and
            // full name (s.kusercode, s.kfullname), with Contains matching.
            db.AddWhereByTextBox("s.kusercode", EcShopStorageNo, QueryOperator.Contains);
            db.AddWhereByTextBox("s.kfullname", EcShopStorageName, QueryOperator.Contains);
            int total;
            // The second count that GetResultToTable returns is discarded; only rowCount reaches
            // the caller.
            return db.GetResultToTable(pageCurrent, out rowCount, out total).ToEntitiyList<RaldalinStorageRelations>();
        }
        /// <summary>
        /// 获取所有产品库存
        /// </summary>
        public override List<UpdateStockParam> GetAllSkuStock(IDataBase db, int shopID, string StorageTime, int top = 0)
        {
            List<UpdateStockParam> list = new List<UpdateStockParam>();
            // The first SELECT sums GoodsStocks quantity per mapped SKU, storage and owner,
            // limited to rows whose RaldalinUpdateTime is later than @StorageTime, tagged type 1.
            // The second SELECT takes RaldalinStock records with a nonzero qty whose product and
            // warehouse are still mapped but now have no GoodsStocks row, and reports them with
            // Qty 0 and type 3. {0} is the shop ID in both parts; {1} appears only in the second.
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

            string topStr = "";
            // top=0 leaves {1} empty. A value such as 500 yields "top 500", which is placed after
            // the second SELECT keyword only, so it caps the type 3 rows and not the summed rows.
            if (top != 0)
            {
                topStr = "top " + top;
            }

            // StorageTime is sent as a parameter, while shopID and the top clause are formatted
            // straight into the SQL text.
            db.AddInParam("StorageTime", StorageTime);
            return db.GetEntityList<UpdateStockParam>(string.Format(strSql, shopID, topStr));
        }
        /// <summary>
        /// 获取erp库存及本地库存中未同步的库存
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
        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo,
            string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<StockInfo> list = new List<StockInfo>();
            db.PageSize = pageSize;
            // GoodsStocks is first totalled per product and warehouse, so each pair yields one
            // row. Example: batches of 3 and 5 for one pair give a single row with qty 8. The
            // relations are joined with the shop in the ON clause, which keeps pairs that have no
            // mapping.
            db.AddSelect(@"(select ptypeid,KtypeId,SUM(qty) as qty from GoodsStocks  GROUP BY ptypeid,KtypeId) gs 
                LEFT JOIN ptype p on p.ptypeid = gs.ptypeid
                LEFT JOIN stock s on s.ktypeid = gs.ktypeid
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID = p.prec and qp.shopID=" + shopID + @"
                LEFT JOIN RaldalinStorageRelations qs on qs.ErpStorageID = s.krec and qs.shopID=" + shopID, "p.prec");
            // The filter requires that the ptype and stock rows were actually found, and that at
            // least one of the two mappings is missing. A product that is mapped but kept in an
            // unmapped warehouse is therefore listed here.
            db.AddFilter("gs.ptypeid=p.ptypeid and gs.KtypeId=s.ktypeid and (qp.EcShopSkuID is NULL or qs.EcShopStorageID is NULL)");
            db.ColumnNames = @"p.prec ,p.pusercode as ErpProductNo,p.pfullname as ErpProductName,s.krec,
            s.kusercode as ErpStorageNo,s.kfullname as ErpStorageName,gs.Qty";
            db.AddWhereByTextBox("p.pusercode", ErpProductNo, QueryOperator.Contains);
            db.AddWhereByTextBox("p.pfullname", ErpProductName, QueryOperator.Contains);
            db.AddWhereByTextBox("s.kusercode", ErpStorageNo, QueryOperator.Contains);
            db.AddWhereByTextBox("s.kfullname", ErpStorageName, QueryOperator.Contains);
            int total;
            return db.GetResultToTable(pageCurrent, out rowCount, out total).ToEntitiyList<StockInfo>();
        }

        /// <summary>
        /// Lists the RaldalinStock records of one shop. Both relation joins match on the record's
        /// own ShopID, and the ptype and stock joins supply the current ERP codes and names.
        /// </summary>
        public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName,
          int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<StockInfo> list = new List<StockInfo>();
            db.PageSize = pageSize;
            db.AddSelect(@"RaldalinStock qsk
        LEFT JOIN RaldalinProductRelations qp on qsk.ErpProductID=qp.ErpProductID and qsk.ShopID=qp.shopid
        LEFT JOIN RaldalinStorageRelations qs on qsk.ErpStorageID=qs.ErpStorageID and qsk.ShopID=qs.shopid
        LEFT JOIN ptype p on p.prec = qsk.ErpProductID
        LEFT JOIN stock s on s.krec = qsk.ErpStorageID ", "qsk.id");
            // This is the only shop filter. Every joined table is left-joined, so a record whose
            // product or warehouse has since vanished still appears, with null ERP columns.
            db.AddWhere("qsk.shopid", shopID);
            db.ColumnNames = @"p.prec ,p.pusercode as ErpProductNo,p.pfullname as ErpProductName,s.krec,
s.kusercode as ErpStorageNo,s.kfullname as ErpStorageName,qsk.qty as Qty,qsk.createtime,qsk.updatetime,qsk.msg,qsk.State,qsk.ErpCostPrice,
qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification";
            db.AddWhereByTextBox("p.pusercode", ErpProductNo, QueryOperator.Contains);
            db.AddWhereByTextBox("p.pfullname", ErpProductName, QueryOperator.Contains);
            db.AddWhereByTextBox("s.kusercode", ErpStorageNo, QueryOperator.Contains);
            db.AddWhereByTextBox("s.kfullname", ErpStorageName, QueryOperator.Contains);
            int total;
            return db.GetResultToTable(pageCurrent, out rowCount, out total).ToEntitiyList<StockInfo>();
        }

        /// <summary>
        /// 获取商品化后平台库存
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
        public override List<StockInfo> GetStockCan(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo,
            string ErpStorageName, string StorageTime, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // EcshopSkuIds and isSyncTask are not set here, so GetActualStockCan receives whatever
            // defaults QueryStockCanParam gives them.
            var param = new QueryParam.QueryStockCanParam()
            {
                shopID = shopID,
                ErpProductNo = ErpProductNo,
                ErpProductName = ErpProductName,
                ErpStorageNo = ErpStorageNo,
                ErpStorageName = ErpStorageName,
                StorageTime = StorageTime,
                pageCurrent = pageCurrent,
                pageSize = pageSize
            };
            // Only the rows and the row count are passed on; the page count worked out by
            // GetActualStockCan is dropped.
            var rst = GetActualStockCan(db, param);
            rowCount = rst.rowCount;
            return rst.data;
        }

        /// <summary>
        /// 获取实际库存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, QueryParam.QueryStockCanParam param)
        {
            // EcshopSkuIds is parsed as comma-separated integers and joined again with commas. A
            // null or empty parse result leaves an empty string, which is still sent to the
            // procedure as @EcShopSkuIDs.
            string strEcshopSkuIds = "";
            if (!string.IsNullOrEmpty(param.EcshopSkuIds))
            {
                var listEcshopSkuIdInt = param.EcshopSkuIds.ToInt32List(new[] { ',' });
                if (listEcshopSkuIdInt != null && listEcshopSkuIdInt.Any())
                {
                    strEcshopSkuIds = listEcshopSkuIdInt.ToJoinString(',');
                }
            }

            db.AddInParam("shopId", param.shopID);
            db.AddInParam("EcShopSkuIDs", strEcshopSkuIds);
            db.AddInParam("ErpProductNo", param.ErpProductNo);
            db.AddInParam("ErpProductName", param.ErpProductName);
            db.AddInParam("ErpStorageNo", param.ErpStorageNo);
            db.AddInParam("ErpStorageName", param.ErpStorageName);
            db.AddInParam("pageIndex", param.pageCurrent);
            db.AddInParam("pageSize", param.pageSize);
            // The parameter names below must match the declared parameters of
            // Raldalin_GetUnSyncActualStock; GetVirtualStockCan uses different names for the same
            // values.
            db.AddInParam("isSyncTask", param.isSyncTask);//isSyncTask=1表示从任务调用，isSyncTask=0表示从查询调用，从任务调用是要将小于同步的值修为0
            var dsRes = db.GetDataSetByProc("Raldalin_GetUnSyncActualStock");
            // If the procedure returns no tables, a BusinessException with code -1 is thrown
            // instead of an empty page.
            if (dsRes == null || dsRes.Tables == null || dsRes.Tables.Count == 0)
            {
                throw new BusinessException("存储过程Qct_GetUnSyncActualStock执行失败", -1);
            }
            var dt = dsRes.Tables[0];
            // The total row count is read from the first cell of the second result table.
            // ToInt32IfNull(0) turns a null or empty value into 0, and with a total of 0 the page
            // count is also worked out from 0.
            var total = dsRes.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            var list = dt.ToEntitiyList<StockInfo>();
            return new PageResult<List<StockInfo>>()
            {
                data = list,
                pageSize = param.pageSize,
                rowCount = total,
                pageCount = pageHelper.getPageCount(total, param.pageSize)
            };
        }
        /// <summary>
        /// 获取配货后的虚拟库存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<StockInfo>> GetVirtualStockCan(IDataBase db, QueryParam.QueryStockCanParam param)
        {
            List<StockInfo> listData = new List<StockInfo>();
            // This empty page, with rowCount and pageCount both 0, is what the caller gets back if
            // the procedure returns nothing.
            PageResult<List<StockInfo>> rst = new PageResult<List<StockInfo>>()
            {
                data = listData,
                pageCount = 0,
                pageSize = param.pageSize,
                rowCount = 0
            };

            string strEcshopSkuIds = "";
            if (!string.IsNullOrEmpty(param.EcshopSkuIds))
            {
                var listEcshopSkuIdInt = param.EcshopSkuIds.ToInt32List(new[] { ',' });
                if (listEcshopSkuIdInt != null && listEcshopSkuIdInt.Any())
                {
                    strEcshopSkuIds = listEcshopSkuIdInt.ToJoinString(',');
                }
            }

            // RALDALIN_VirtualStockStatus takes page, usercode, fullname, kusercode and kfullname
            // where the actual-stock procedure takes pageIndex, ErpProductNo and similar names.
            // Parid is always sent as an empty string.
            db.AddInParam("Parid", "");
            db.AddInParam("EcShopSkuIDs", strEcshopSkuIds);
            db.AddInParam("kusercode", param.ErpStorageNo);
            db.AddInParam("kfullname", param.ErpStorageName);
            db.AddInParam("usercode", param.ErpProductNo);
            db.AddInParam("fullname", param.ErpProductName);
            db.AddInParam("page", param.pageCurrent);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("shopId", param.shopID);
            db.AddInParam("isSyncTask", param.isSyncTask);//isSyncTask=1表示从任务调用，isSyncTask=0表示从查询调用，从任务调用是要将小于同步的值修为0

            var dsRaldalinVirtualStockStatus = db.GetDataSetByProc("RALDALIN_VirtualStockStatus");

            // Unlike GetActualStockCan, a missing result set gives back the empty page rather than
            // throwing.
            if (dsRaldalinVirtualStockStatus == null || dsRaldalinVirtualStockStatus.Tables.Count == 0)
            {
                return rst;
            }

            var dtVirtualStockStatus = dsRaldalinVirtualStockStatus.Tables[0];
            int totalcount = 0;

            // The total is taken only when the second table has exactly one row; in any other case
            // totalcount stays 0, and so does pageCount.
            if (dsRaldalinVirtualStockStatus.Tables[1] != null && dsRaldalinVirtualStockStatus.Tables[1].Rows != null && dsRaldalinVirtualStockStatus.Tables[1].Rows.Count == 1)
            {
                totalcount = dsRaldalinVirtualStockStatus.Tables[1].Rows[0][0].ToInt32IfNull(0); //获取总计数量
            }

            rst.data = dtVirtualStockStatus.ToEntitiyList<StockInfo>();
            rst.rowCount = totalcount;
            rst.pageCount = pageHelper.getPageCount(totalcount, param.pageSize);
            return rst;
        }

        /// <summary>
        /// Same input handling as GetActualStockCan, but without the storage code and name filters,
        /// and it calls Raldalin_GetUnSyncActualStockTotal. That procedure's first table holds the
        /// rows and its second table holds the total in its first cell.
        /// </summary>
        public override PageResult<List<StockInfo>> GetUnSyncActualStockTotal(IDataBase db, QueryParam.QueryStockCanParam param)
        {
            string strEcshopSkuIds = "";
            if (!string.IsNullOrEmpty(param.EcshopSkuIds))
            {
                var listEcshopSkuIdInt = param.EcshopSkuIds.ToInt32List(new[] { ',' });
                if (listEcshopSkuIdInt != null && listEcshopSkuIdInt.Any())
                {
                    strEcshopSkuIds = listEcshopSkuIdInt.ToJoinString(',');
                }
            }

            db.AddInParam("shopId", param.shopID);
            db.AddInParam("EcShopSkuIDs", strEcshopSkuIds);
            db.AddInParam("ErpProductNo", param.ErpProductNo);
            db.AddInParam("ErpProductName", param.ErpProductName);
            db.AddInParam("pageIndex", param.pageCurrent);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("isSyncTask", param.isSyncTask);//isSyncTask=1表示从任务调用，isSyncTask=0表示从查询调用，从任务调用是要将小于同步的值修为0

            var dsRes = db.GetDataSetByProc("Raldalin_GetUnSyncActualStockTotal");
            var dt = dsRes.Tables[0];
            var total = dsRes.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0);
            var list = dt.ToEntitiyList<StockInfo>();
            return new PageResult<List<StockInfo>>()
            {
                data = list,
                pageSize = param.pageSize,
                rowCount = total,
                pageCount = pageHelper.getPageCount(total, param.pageSize)
            };
        }

        /// <summary>
        /// Turns an e-commerce storage ID into an ERP ktypeid in two lookups: first the mapped ERP
        /// storage ID for the shop through RaldalinDal, then the stock row with that Krec.
        /// </summary>
        public override string GetStockTypeIDByEcShopStorageID(IDataBase db, string EcShopStorageID, int shopId)
        {
            RaldalinDal qdal = new RaldalinDal();
            string ktypeId = "";
            string ErpStorageID = qdal.GetErpStorageID(db, EcShopStorageID, shopId);
            // Callers can tell the cases apart by the result. "-1" means the storage has no
            // mapping in this shop, "-2" means it is mapped but no stock row has that Krec, and
            // anything else is the ktypeid itself.
            if (string.IsNullOrEmpty(ErpStorageID))
            {
                ktypeId = "-1";
            }
            else
            {
                db.AddInParam("Krec", ErpStorageID);
                string strSql = "select ktypeid from stock where Krec=@Krec";
                string ktypeId2 = db.GetString(strSql);
                if (string.IsNullOrEmpty(ktypeId2))
                {
                    ktypeId = "-2";
                }
                else
                {
                    ktypeId = ktypeId2;
                }
            }
            return ktypeId;
        }

        /// <summary>
        /// Despite the name, this deletes rows. It removes the shop's storage relations whose
        /// ErpStorageID matches no stock row at all. A stock row that still exists with deleted=1
        /// keeps its relation here, whereas GetStorageCanNot reason 3 does report it.
        /// </summary>
        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
        {
            string sql = @"delete RaldalinStorageRelations where ID in 
                                         (select qs.ID from RaldalinStorageRelations qs left join Stock s on s.krec=qs.ErpStorageID
                                          where s.krec is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取可用的电商仓库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpStorageNo"></param>
        /// <param name="ErpStorageName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetStorageCan
            (IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinStorageRelations> list = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            // Starts from the relation table. The shop condition is in the ON clause, so a
            // relation row of another shop gets a null s.krec and is then removed by the not-null
            // filter below, leaving only this shop's mapped warehouses.
            db.AddSelect("RaldalinStorageRelations qs LEFT JOIN stock s on s.krec=qs.ErpStorageID and qs.shopID=" + shopID, "qs.ErpStorageID");
            db.AddFilter("s.krec is not null");
            db.ColumnNames = @"s.krec as ErpStorageID,s.kusercode as ErpStorageNo,s.kfullname as ErpStorageName ";
            db.AddWhereByTextBox("s.kusercode", ErpStorageNo, QueryOperator.Contains);
            db.AddWhereByTextBox("s.kfullname", ErpStorageName, QueryOperator.Contains);

            // These two conditions only match warehouses whose deleted and ksonnum values are both
            // 0.
            db.AddInWhere("s.deleted", "0");
            db.AddInWhere("s.ksonnum", "0");

            int total;
            return db.GetResultToTable(pageCurrent, out rowCount, out total).ToEntitiyList<RaldalinStorageRelations>();
        }

        /// <summary>
        /// 获取不可用的电商仓库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpStorageNo"></param>
        /// <param name="ErpStorageName"></param>
        /// <param name="ReasonType"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinStorageRelations> GetStorageCanNot
            (IDataBase db, string ErpStorageNo, string ErpStorageName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            //1:新增，排除其中的fail即，节点名称或编码全部为分支节点
            //2:变更，排除其中的fail
            //3:本地存在而erp被删
            //4:erp重复
            //5:fail
            string[] reasons = ReasonType.Split(',');
            // Split never yields an empty array, so an empty ReasonType arrives as [""] and counts
            // as all reasons, the same as "0". For example, "1,3" builds only the reason 1 and
            // reason 3 selects, joined by one union ALL. Unknown codes add nothing.
            bool isAll = (reasons.Length == 0 || reasons.Contains("0") || reasons.Contains(""));
            StringBuilder sb = new StringBuilder();
            // Reason 1 lists warehouses with no relation and no fail record in this shop. The g1
            // and g2 joins only match when a code or full name is shared by more than one
            // undeleted leaf warehouse, so their null checks keep duplicates out; those are
            // reported under reason 4 instead.
            if (isAll || reasons.Contains("1"))
            {
                //新增，排除其中的fail记录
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
            // Reason 2 lists mapped, not-failed warehouses whose current code or full name no
            // longer equals the values stored in the relation, with the same exclusion of
            // duplicates.
            if (isAll || reasons.Contains("2"))
            {
                // The separator is added only when text already exists, so the first included
                // select never starts with union ALL.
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
            // Reason 3 lists this shop's relations with no matching stock row that has deleted=0,
            // meaning the warehouse was removed or marked deleted in the ERP. Its ERP columns come
            // from the stored relation, because s is null.
            if (isAll || reasons.Contains("3"))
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
            // Reason 4 has no shop placeholder, so it uses Append. Duplicate codes and duplicate
            // full names are grouped separately, and each group shows the first matching stock row
            // found by the top 1 subqueries, with EcShopStorageID '0'. A warehouse that clashes on
            // both code and name appears twice.
            if (isAll || reasons.Contains("4"))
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
            // Reason 5 lists every fail record of the shop with its stored message, taking the
            // code and name from the live stock row when one still matches.
            if (isAll || reasons.Contains("5"))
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
            // When no branch ran, for example with ReasonType "6", the method gives back null with
            // rowCount 0, not an empty list.
            if (string.IsNullOrEmpty(sb.ToString()))
            {
                rowCount = 0;
                return null;
            }
            List<RaldalinStorageRelations> list = new List<RaldalinStorageRelations>();
            db.PageSize = pageSize;
            // The union is wrapped as the derived table y, so the code and name filters and the
            // paging apply to all reasons alike, keyed on y.ErpStorageID.
            db.AddSelect(string.Format(@"
                ({0}) y", sb.ToString()), "y.ErpStorageID");
            db.AddWhereByTextBox("y.ErpStorageNo", ErpStorageNo, QueryOperator.Contains);
            db.AddWhereByTextBox("y.ErpStorageName", ErpStorageName, QueryOperator.Contains);
            int total;
            return db.GetResultToTable(pageCurrent, out rowCount, out total).ToEntitiyList<RaldalinStorageRelations>();
        }

        /// <summary>
        /// 获取库存状态分页查询 *用于后台仓库库存*
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<KtypeInfo>> GetKtypePageList(IDataBase db, QueryParam.QueryKtypeInfoParam param)
        {
            //ktypeid int,kusercode,kfullname,Soncount,parid,Krec
            string strSelect = @"select ktypeid,kusercode,kfullname,ksonnum as Soncount,parid,Krec 
                      from stock 
                      where deleted=0 and ksonnum=0  ";

            db.PageSize = param.pageSize;
            db.AddSelect(string.Format(@"
                ({0}) y", strSelect.ToString()), "y.Krec");
            if (!string.IsNullOrEmpty(param.KIds))
            {
                string strCon = param.excludeKIds ? " not in " : "in";
                // Each ID is trimmed, has its single quotes doubled and is quoted. For example,
                // "K1, K2'x" becomes 'K1','K2''x', and excludeKIds then decides between in and not
                // in.
                string strKIds = string.Join(",", param.KIds.Split(',').Select(k => "'" + k.Trim().Replace("'", "''") + "'").ToArray());
                db.AddFilter(" y.krec " + strCon + " (" + strKIds + ") ");
            }
            if (!string.IsNullOrEmpty(param.keyword))
            {
                // The keyword filters only the full name, not the code.
                db.AddWhereByTextBox("y.kfullname", param.keyword, QueryOperator.Contains);
            }
            int rowCount = 0, pageCount = 0;
            // The second out value is used as the page count here, the same as in
            // GetStockPageList.
            var dtRes = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount);
            var pager = new PageResult<List<KtypeInfo>>()
            {
                data = dtRes.ToEntitiyList<KtypeInfo>(),
                rowCount = rowCount,
                pageCount = pageCount,
                pageSize = param.pageSize
            };

            return pager;
        }
        /// <summary>
        /// 按仓库读取库存状态，计算商品成本价
        /// </summary>
        /// <returns></returns>
        public override List<StockInfo> GetErpCostPrice(IDataBase db, List<StockInfo> list)
        {
            // A null or empty input is given back as it is; callers get the same list instance
            // back in every case, with ErpCostPrice filled where a price could be worked out.
            if (list == null || !list.Any())
            {
                return list;
            }
            // Product codes are made unique and non-blank before the lookup. Only ptype rows with
            // deleted=0 are read, and if none match, no prices are set.
            var listProductNo = list.Where(i => !string.IsNullOrWhiteSpace(i.ErpProductNo))
                .Select(i => i.ErpProductNo).Distinct().ToList();
            var ptypeList = db.GetDataTable("select prec,ptypeid,pusercode,pfullname from ptype where deleted=0 and pusercode in (" + listProductNo.ToJoinSqlString() + ")").ToEntitiyList<PtypeInfo>();
            if (ptypeList == null || !ptypeList.Any())
            {
                return list;
            }

            var listErpStorageNo = list.Where(i => !string.IsNullOrWhiteSpace(i.ErpStorageNo))
                .Select(i => i.ErpStorageNo).Distinct().ToList();
            // Warehouses are looked up by code without any deleted filter. Each stock row found
            // leads to one stock-status call below.
            var ktypeList = db.GetDataTable("select krec,ktypeid,kusercode,kfullname from stock where kusercode in (" + listErpStorageNo.ToJoinSqlString() + ")").ToEntitiyList<KtypeInfo>();

            if (listErpStorageNo == null || !listErpStorageNo.Any())
            {
                return list;
            }

            foreach (var ktype in ktypeList)
            {
                // Only the collected product codes are passed in, so the procedure works over just
                // those products in this warehouse; an empty result skips the warehouse.
                DataTable dt = GetStockStatusTable(db, ktype.KtypeID, listProductNo);

                if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
                {
                    continue;
                }

                ptypeList.ForEach(i =>
                {
                    // Rows are matched on pTypeID, and the first match is used. A quantity of 0
                    // skips the product, which keeps the division below from throwing
                    // DivideByZeroException.
                    var rows = dt.Select("pTypeID='" + i.PtypeID + "'");
                    if (rows == null || rows.Count() == 0)
                    {
                        return;
                    }
                    decimal qty = rows[0]["Qty"].ToDecimalIfNull(0);
                    if (qty == 0)
                    {
                        return;
                    }
                    decimal total = rows[0]["Total"].ToDecimalIfNull(0);
                    // The unit cost is Total divided by Qty, rounded to four decimal places and
                    // stored as text in ext1. For example, Total 250 with Qty 8 gives 31.25.
                    i.ext1 = (total / qty).ToKeepDecimalPlaces(4).ToString();
                });
                // Only items whose ErpStorageNo equals this warehouse's code are updated. An item
                // whose product code is not in ptypeList gets "-1".
                list.ForEach(i =>
                {
                    if (i.ErpStorageNo != ktype.KUserCode)
                    {
                        return;
                    }
                    i.ErpCostPrice = ptypeList.Find(j => j.PUserCode == i.ErpProductNo)?.ext1 ?? "-1";
                });
            }

            return list;
        }

        /// <summary>
        /// Checks sysobjects for a stored procedure named P_BS_PKuCunPanDian on every call, that
        /// is, once per warehouse in GetErpCostPrice. If it exists the BS variant is used,
        /// otherwise the CS variant calls p_hh_PKuCunPanDian.
        /// </summary>
        protected virtual System.Data.DataTable GetStockStatusTable(IDataBase db, string ktypeId, List<string> productNoList)
        {
            if (db.GetBoolean("select 1 from dbo.sysobjects where id =object_id('P_BS_PKuCunPanDian') and OBJECTPROPERTY(id,'IsProcedure')=1"))
            {
                return GetStockStatusTable_BS(db, ktypeId, productNoList);
            }
            else
            {
                return GetStockStatusTable_CS(db, ktypeId, productNoList);
            }
        }

        protected virtual System.Data.DataTable GetStockStatusTable_BS(IDataBase db, string ktypeId, List<string> productNoList)
        {
            // custom01 is a SQL fragment sent as text for the procedure to append, such as " and
            // a.pusercode in ('A','B')". Single quotes are doubled and null codes become ''.
            var custom01 = " and a.pusercode in (" + string.Join(",", productNoList.Select(i => "'" + (i ?? "").Replace("'", "''") + "'").ToArray()) + ")";
            db.AddInParam("lpricemode", 1);
            db.AddInParam("ucode", 0);
            db.AddInParam("level", 0);
            db.AddInParam("dqty", 1);
            db.AddInParam("bonlylevel", 0);
            db.AddInParam("memo", 1);
            db.AddInParam("szparid", "00000");
            db.AddInParam("szktypeid", ktypeId);
            db.AddInParam("operatorid", "00000");
            db.AddInParam("custom01", custom01);
            db.AddInParam("cmode", "pggoodsstocks");
            db.AddInParam("szptypeid", "00000");
            db.AddInParam("szperiod", "");
            // Only the first result table is used; GetErpCostPrice reads its pTypeID, Qty and
            // Total columns.
            var ds = db.GetDataSetByProc("P_BS_PKuCunPanDian");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }

            return ds.Tables[0];
        }

        /// <summary>
        /// Builds the same custom01 fragment as the BS variant, but sends fewer parameters (no
        /// bonlylevel, cmode or szptypeid) to p_hh_PKuCunPanDian.
        /// </summary>
        protected virtual System.Data.DataTable GetStockStatusTable_CS(IDataBase db, string ktypeId, List<string> productNoList)
        {
            var custom01 = " and a.pusercode in (" + string.Join(",", productNoList.Select(i => "'" + (i ?? "").Replace("'", "''") + "'").ToArray()) + ")";
            db.AddInParam("szparid", "00000");
            db.AddInParam("szktypeid", ktypeId);
            db.AddInParam("szperiod", "");
            db.AddInParam("lpricemode", 1);
            db.AddInParam("ucode", 0);
            db.AddInParam("memo", 1);
            db.AddInParam("level", 0);
            db.AddInParam("dqty", 1);
            db.AddInParam("operatorid", "00000");
            db.AddInParam("custom01", custom01);
            var ds = db.GetDataSetByProc("p_hh_PKuCunPanDian");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return null;
            }

            return ds.Tables[0];
        }

        #region  redSet手工同步使用
        /// <summary>
        /// 获取erp库存状态分页信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpStockInfo>> GetStockPageList(IDataBase db, QueryParam.QueryPageParam query)
        {
            PageResult<List<ErpStockInfo>> rstRes = new PageResult<List<ErpStockInfo>>();

            //是否天猫扣减模式， 17：开酷T+ 目前是一样，但为了区分模式，将日后的库存扣减拆开
            if (query.RaldalinConfig.ecshopType == 17)
                return GetStockPageListToKMC(db, query);

            int total = 0, pageCount = 0;
            #region 拼接参数

            
            // The two filter strings go to different places. sqlTableParam begins with "1=1" so
            // each added condition can start with "and", and it filters the relation columns e and
            // d in the outer WHERE. parSqlTableParam filters the ptype (c) and stock (b) columns
            // inside the inner subquery.
            string sqlTableParam = "1=1";
            string ecSKU = null;
            string stockCode = null;
            string ecStockCode = null;
            string productCode = null;
            string parSqlTableParam = "";
            if (query.dicWhere.TryGetValue("ecSkus", out ecSKU) && !string.IsNullOrWhiteSpace(ecSKU))
            {
                // Each comma-separated filter value is loaded into a table parameter with an ecId
                // column, and the SQL refers to it as @ plus the given table name.
                RaldalinTableParamHelper.addRaldalinParamTable(db, ecSKU.Split(',').ToList(), "ecId", "RaldalinTableParam_ecSkus");
                sqlTableParam += " and e.EcShopSkuNo in (select ecId from @RaldalinTableParam_ecSkus) ";
            }
            if (query.dicWhere.TryGetValue("ecStockNo", out ecStockCode) && !string.IsNullOrWhiteSpace(ecStockCode))
            {
                RaldalinTableParamHelper.addRaldalinParamTable(db, ecStockCode.Split(',').ToList(), "ecId", "RaldalinTableParam_ecStockNo");
                sqlTableParam += " and d.EcShopStorageNo in (select ecId from @RaldalinTableParam_ecStockNo) ";
            }
            if (query.dicWhere.TryGetValue("skus", out productCode) && !string.IsNullOrWhiteSpace(productCode))
            {
                RaldalinTableParamHelper.addRaldalinParamTable(db, productCode.Split(',').ToList(), "ecId", "RaldalinTableParam_skus");
                parSqlTableParam += " and c.pusercode in (select ecId from @RaldalinTableParam_skus) ";
            }
            if (query.dicWhere.TryGetValue("stockNo", out stockCode) && !string.IsNullOrWhiteSpace(stockCode))
            {
                RaldalinTableParamHelper.addRaldalinParamTable(db, stockCode.Split(',').ToList(), "ecId", "RaldalinTableParam_stockNo");
                parSqlTableParam += " and b.kusercode in (select ecId from @RaldalinTableParam_stockNo) ";
            }
            #endregion

            string erpStockSql = null;
            // The inner subquery pairs every stock row with every ptype row that passes its
            // filters, and GoodsStocks is left-joined, so a pair with no stock still appears with
            // Qty and Price 0. A pair with several GoodsStocks rows appears once per row.
            erpStockSql = string.Format(@"select p.prec skuid,p.pusercode skuCode,p.pfullname skuName,e.EcShopSkuID ecSkuId,e.EcShopSkuNo ecSkuCode,e.EcShopSkuName ecSkuName,
                              p.krec stockId,p.kusercode stockNo,p.kfullname stockName,d.EcShopStorageID ecStockId,d.EcShopStorageNo ecstockNo,
                              d.EcShopStorageName ecStockName,isnull(a.Qty,0) as Qty,isnull(a.Price,0) as Price,a.JobNumber,a.OutFactoryDate productionDate,
                              a.UsefulEndDate effectivePeriod   
							 from (select b.ktypeid,b.krec,b.kusercode,b.kfullname,c.* from Stock b,ptype c where b.soncount=0 and c.soncount=0 and b.deleted=0 {0}) p
						     	left join GoodsStocks a on a.PtypeId = p.ptypeid and a.ktypeid = p.ktypeid 
                                left join RaldalinStorageRelations d on d.ErpStorageID = p.krec and d.shopID = {1} 
                                left join RaldalinProductRelations e on e.ErpProductID = p.prec and e.shopID = {2} 
                                where {3} ", parSqlTableParam, query.shopId, query.shopId, sqlTableParam);
            //统一扣减模式    没有指定仓库且指定了电商仓库
            if (string.IsNullOrWhiteSpace(stockCode) && !string.IsNullOrWhiteSpace(ecStockCode))
            {
                // In this mode the warehouse columns are blank and Qty is summed over all ERP
                // warehouses mapped to the same e-commerce storage, per product and batch fields.
                // For example, 4 and 6 in two such warehouses give 10. Price is fixed at 0.
                erpStockSql = string.Format(@"select p.prec skuid,p.pusercode skuCode,p.pfullname skuName,e.EcShopSkuID ecSkuId,e.EcShopSkuNo ecSkuCode,e.EcShopSkuName ecSkuName,
                            '' stockId,'' stockNo,'' stockName,d.EcShopStorageID ecStockId,d.EcShopStorageNo ecstockNo,
                            d.EcShopStorageName ecStockName,sum(isnull(a.Qty,0)) as Qty,0 as Price,isnull(a.JobNumber,'') JobNumber,isnull(a.OutFactoryDate,'') productionDate,
                            isnull(a.UsefulEndDate,'') effectivePeriod   
                            from (select b.ktypeid,b.krec,b.kusercode,b.kfullname,c.* from Stock b,ptype c where b.soncount=0 and c.soncount=0
                            {0} ) p
                            left join GoodsStocks a on a.PtypeId = p.ptypeid and a.ktypeid = p.ktypeid 
                            left join RaldalinStorageRelations d on d.ErpStorageID = p.krec and d.shopID = {1} 
                            left join RaldalinProductRelations e on e.ErpProductID = p.prec and e.shopID = {2} 
                            where {3} 
                            group by p.prec,p.pusercode,p.pfullname,e.EcShopSkuID,e.EcShopSkuNo,e.EcShopSkuName,
                            d.EcShopStorageID,d.EcShopStorageNo ,
                            d.EcShopStorageName ,isnull(a.JobNumber,''),isnull(a.OutFactoryDate,''),isnull(a.UsefulEndDate,'')", parSqlTableParam, query.shopId, query.shopId, sqlTableParam);
            }
            db.PageSize = query.pageSize;
            // The combined key columns are passed to AddSelect along with the source; the unified
            // query has an empty stockId, so there the other columns set rows apart.
            db.AddSelect(string.Format(@"({0})y", erpStockSql), "y.skuid,y.stockId,y.ecSkuId,y.ecStockId,y.JobNumber,y.productionDate,y.effectivePeriod");
            System.Data.DataTable dtErpStockList = db.GetResultToTable(query.pageIndex, out total, out pageCount);
            rstRes.data = dtErpStockList.ToEntitiyList<ErpStockInfo>();
            rstRes.pageSize = query.pageSize;
            rstRes.rowCount = total;
            rstRes.pageCount = pageCount;
            return rstRes;
        }
        /// <summary>
        /// 获取erp库存状态分页信息（*74专用*）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public virtual PageResult<List<ErpStockInfo>> GetStockPageListToKMC(IDataBase db, QueryParam.QueryPageParam query)
        {
            int total = 0, pageCount = 0;
            #region 拼接参数

            string ecSKU = null;
            string stockCode = null;
            string ecStockCode = null;
            string productCode = null;
            string parSqlTableParam = "";
            if (query.dicWhere.TryGetValue("ecSkus", out ecSKU) && !string.IsNullOrWhiteSpace(ecSKU))
            {
                RaldalinTableParamHelper.addRaldalinParamTable(db, ecSKU.Split(',').ToList(), "ecId", "RaldalinTableParam_ecSkus");
                // Here each filter becomes an inner join against its table parameter rather than
                // an in condition, so a value list with no matches empties the whole result.
                parSqlTableParam += " inner join @RaldalinTableParam_ecSkus ecSkus on e.EcShopSkuNo=ecSkus.ecId" ;
            }
            if (query.dicWhere.TryGetValue("ecStockNo", out ecStockCode) && !string.IsNullOrWhiteSpace(ecStockCode))
            {
                RaldalinTableParamHelper.addRaldalinParamTable(db, ecStockCode.Split(',').ToList(), "ecId", "RaldalinTableParam_ecStockNo");
                parSqlTableParam += " inner join @RaldalinTableParam_ecStockNo ecSkNo on d.EcShopStorageNo=ecSkNo.ecId" ;
            }
            if (query.dicWhere.TryGetValue("skus", out productCode) && !string.IsNullOrWhiteSpace(productCode))
            {
                RaldalinTableParamHelper.addRaldalinParamTable(db, productCode.Split(',').ToList(), "ecId", "RaldalinTableParam_skus");
                parSqlTableParam += " inner join @RaldalinTableParam_skus skus on p.PUserCode=skus.ecId";
            }
            if (query.dicWhere.TryGetValue("stockNo", out stockCode) && !string.IsNullOrWhiteSpace(stockCode))
            {
                RaldalinTableParamHelper.addRaldalinParamTable(db, stockCode.Split(',').ToList(), "ecId", "RaldalinTableParam_stockNo");
                // The stockNo filter compares against d.ErpStorageNo, the code stored in the
                // relation, not the live stock code.
                parSqlTableParam += " inner join @RaldalinTableParam_stockNo stockNo on d.ErpStorageNo=stockNo.ecId";
            }
            #endregion

            string erpStockSql = null;
            // Every join is inner, so only products with a mapping, an existing GoodsStocks row
            // and a mapped warehouse appear. Qty is summed per product, e-commerce storage and
            // batch fields, with the warehouse columns blank and Price 0.
            erpStockSql = string.Format(@"select p.prec skuid,p.pusercode skuCode,p.pfullname skuName,e.EcShopSkuID ecSkuId,e.EcShopSkuNo ecSkuCode,e.EcShopSkuName ecSkuName,
                            '' stockId,'' stockNo,'' stockName,d.EcShopStorageID ecStockId,d.EcShopStorageNo ecstockNo,d.EcShopStorageName ecStockName,
                            isnull(a.JobNumber,'') JobNumber,sum(isnull(a.Qty,0)) Qty,0 Price,isnull(a.OutFactoryDate,'') productionDate,isnull(a.UsefulEndDate,'') effectivePeriod
                           from ptype p 
                            inner join RaldalinProductRelations e on e.ErpProductID = p.prec  and e.shopID = {0}
						    inner join GoodsStocks a on a.ptypeid = p.ptypeid 
			                inner join Stock k on k.ktypeid=a.ktypeid 
						    inner join RaldalinStorageRelations d on d.ErpStorageID = k.krec  and d.shopID = {1}  
                            {2}
                             where p.soncount= 0
							group by p.prec,p.pusercode,p.pfullname,e.EcShopSkuID,e.EcShopSkuNo,e.EcShopSkuName,d.EcShopStorageID,d.EcShopStorageNo,d.EcShopStorageName,
                            isnull(a.JobNumber,''),isnull(a.OutFactoryDate,''),isnull(a.UsefulEndDate,'')", query.shopId, query.shopId, parSqlTableParam);
            db.PageSize = query.pageSize;
            db.AddSelect(string.Format(@"({0})y", erpStockSql), "y.skuid,y.ecSkuId,y.ecStockId,y.JobNumber,y.productionDate,y.effectivePeriod");
            System.Data.DataTable dtErpStockList = db.GetResultToTable(query.pageIndex, out total, out pageCount);
            var rstRes = new PageResult<List<ErpStockInfo>>();
            rstRes.data = dtErpStockList.ToEntitiyList<ErpStockInfo>();
            rstRes.pageSize = query.pageSize;
            rstRes.rowCount = total;
            rstRes.pageCount = pageCount;
            return rstRes;
        }
        #endregion

        /// <summary>
        /// Builds one SQL text, registers the optional kuserCode parameter and the product-code
        /// table parameter, then runs the query and maps the rows to StockGoodsQuery.
        /// </summary>
        public override List<StockGoodsQuery> GetGoodsStocksBySkuNo(IDataBase db, List<string> ptypeCode, string stockCode)
        {
            // For each product only the batch with the earliest production date is kept (RowNum
            // 1), with batch price total divided by quantity; qty beside it is the product's total
            // over all mapped warehouses, or over the stockCode warehouse when one is given.
            string strSql = @"select 
             a.skuCode,
             a.skuName,
             a.Qty as batchQty,
             a.JobNumber,
             a.OutFactoryDate as Med_ProductionDate,
             a.UsefulEndDate AS Med_EffectivePeriod,
             a.total/a.qty as Price,
             b.qty
             from 
            ( select ROW_NUMBER() over(partition by PRec order by OutFactoryDate asc) RowNum,
                 p.pUserCode as skuCode,
                 p.pFullName as skuName,
                 gs.*
                from [PJobGoodsStocks] gs
                 inner join ptype p on  gs.PtypeId=p.PtypeId
                 inner join @RaldalinTableParam_stockNo p1 on p1.ecId=p.pUserCode
                 inner JOIN stock s  on gs.KtypeId=s.KtypeId
                 inner join RaldalinStorageRelations s1 on s.krec=s1.erpStorageId
                where gs.qty>0 {0}
             ) a 
             left join (
              select gs.PtypeId,sum(qty) as qty from GoodsStocks gs
               inner join ptype p on  gs.PtypeId=p.PtypeId
               inner join @RaldalinTableParam_stockNo p1 on p1.ecId=p.pUserCode
               inner JOIN stock s  on gs.KtypeId=s.KtypeId {0}
               inner join RaldalinStorageRelations s1 on s.krec=s1.erpStorageId
               group by gs.PtypeId
              ) b on a.PtypeId=b.ptypeId
             ";
            // The same fragment fills both {0} slots. In the second subquery it lands in the ON
            // clause of the inner stock join, which filters just as a WHERE would, so both the
            // batch rows and the totals are limited to that warehouse.
            string stockCodeWhere = "";
            if (!string.IsNullOrEmpty(stockCode))
            {
                stockCodeWhere = " and s.kuserCode=@kuserCode ";
                db.AddInParam("kuserCode", stockCode);
            }

            strSql = string.Format(strSql, stockCodeWhere);
            // Added after formatting, so it filters the outer query. Because batches are ranked
            // only among rows with gs.qty>0, the a.total/a.qty price never divides by zero.
            strSql += " where a.RowNum = 1";

            // The product codes go into a table named RaldalinTableParam_stockNo, which both
            // subqueries join on product code.
            RaldalinTableParamHelper.addRaldalinParamTable(db, ptypeCode, "ecId", "RaldalinTableParam_stockNo");
            // Gives back at most one row per product: the earliest-produced batch that has stock
            // left.
            return db.GetEntityList<StockGoodsQuery>(strSql);
        }
    }
}

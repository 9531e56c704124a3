/*
 * Keeps a local snapshot table, RaldalinExtractStockOriginal, and uses it to work out which ERP
 * stock rows must be synced. GetExtractStockCan first calls DoWhileStock, which empties the
 * snapshot and refills it page by page from ERP inventory through GetOriginalStock and
 * getNewStockSql. It then reads one page of the snapshot with getStockSql. For an incremental run,
 * that page holds only rows that differ from the already synced RaldalinExtractStock table.
 * GetDeleteStockInfo goes the other way: it finds synced rows with no snapshot match, so it relies
 * on the snapshot having been rebuilt first.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base
{
    public class ExtractStock : IExtractStock
    {
        /// <summary>
        /// Fixed to true for this ERP version.
        /// </summary>
        public override bool isDescExecDeleteTask { get { return true; } }

        /// <summary>
        /// Returns the shop's synced stock rows that no longer have a matching snapshot row, each
        /// with Qty forced to 0.
        /// </summary>
        public override List<RaldalinExtractDeleteStockInfo> GetDeleteStockInfo(IDataBase db, QueryPageParam pageParam)
        {
            // Rows stored with JobNumber '-' and rows with a real lot are handled in two halves.
            // The second half also matches on lot number, treating a null snapshot lot as ''. In
            // both halves a null snapshot date matches ''. A row is returned only when no snapshot
            // row matched (B.ErpProductId IS NULL) and its IsSync is 0 or more. Example: a synced
            // row for warehouse 5, product 12, lot 'L1' with no such lot left in the snapshot
            // comes back with Qty 0.
            var sql = string.Format(@"
            SELECT 
            a.Id,
		    a.WarehouseId,
		    a.WarehouseNo,
		    a.WarehouseName,
		    a.ErpProductId,
		    a.ErpProductNo,
		    a.ErpProductName,
		    0 Qty,
		    a.Price,
		    a.UnitId,
		    a.UnitName,		
		    case when a.JobNumber='-' THEN '' ELSE a.JobNumber END JobNumber,
		    a.OutFactoryDate,
		    a.UsefulEndDate
		    FROM RaldalinExtractStock A
		    LEFT JOIN RaldalinExtractStockOriginal B ON A.WarehouseId=B.WAREHOUSEID AND A.ErpProductId=B.ErpProductId AND A.JOBNUMBER=a.JobNumber and ifnull(b.OutFactoryDate, '')= a.OutFactoryDate and ifnull(b.UsefulEndDate, '')=a.UsefulEndDate
		    WHERE B.ErpProductId IS NULL AND  A.JOBNUMBER='-' AND  A.shopId={0}  and A.IsSync>=0
            union all
            SELECT 
                a.Id,
			    a.WarehouseId,
			    a.WarehouseNo,
			    a.WarehouseName,
			    a.ErpProductId,
			    a.ErpProductNo,
			    a.ErpProductName,
			    0 Qty,
			    a.Price,
			    a.UnitId,
			    a.UnitName,		
			    case when a.JobNumber='-' THEN '' ELSE a.JobNumber END JobNumber,
			    a.OutFactoryDate,
			    a.UsefulEndDate
			    FROM RaldalinExtractStock A
			    LEFT JOIN RaldalinExtractStockOriginal B ON A.WarehouseId=B.WAREHOUSEID AND A.ErpProductId=B.ErpProductId AND ifnull(b.JobNumber, '')=a.JobNumber and ifnull(b.OutFactoryDate, '')= a.OutFactoryDate and ifnull(b.UsefulEndDate, '')=a.UsefulEndDate  
			    WHERE a.JOBNUMBER<>'-' and B.ErpProductId IS NULL AND  A.shopId={1}  and A.IsSync>=0
           "
           , pageParam.shopId, pageParam.shopId);
            var dt = db.GetDataTable(sql);
            // A null or empty table yields an empty list, so callers never get null.
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.ToEntitiyList<RaldalinExtractDeleteStockInfo>();
            }
            else
            {
                return new List<RaldalinExtractDeleteStockInfo>();
            }
        }


        /// <summary>
        /// 新增库存要同步的SQL
        /// </summary>
        public string getNewStockSql(ExtractQueryPageParam param, string erpproductNo, string InitialWhere)
        {
            // Reads ERP inventory joined to material, name, base unit, warehouse and lot tables.
            // Null lots and dates become '', so they can be matched by equality later.
            var sb = @"	
                    select   
                        warehouse.FSTOCKID as WarehouseId,
                        warehouse.FNUMBER as WarehouseNo,
                        warehouse2.FNAME as WarehouseName,
                        prod.FMATERIALID as ErpProductId,
                        prod.FNUMBER as ErpProductNo,
                        prod2.FNAME as  ErpProductName,
                        '' as ErpProductBrandName,
                        stock.FBASEQTY as qty,
                        0 AS Price,
                        probase.FBASEUNITID as UnitId,
                        unit.FNAME as UnitName,
                        probase.FBARCODE as UnitBarCode,
                        ISNULL(flot.FNAME,'') JobNumber,
                        ISNULL(CONVERT(VARCHAR(11),stock.FProduceDate,121),'') OutFactoryDate,
                        ISNULL(CONVERT(VARCHAR(11),stock.FExpiryDate,121),'') UsefulEndDate,
                        CAST('' AS VARCHAR(1)) EcProductId,
                        CAST('' AS VARCHAR(1)) EcProductNo,
                        CAST('' AS VARCHAR(1)) EcProductName
                        from  T_STK_INVENTORY stock (NOLOCK)
                        inner join t_bd_material prod (NOLOCK) on stock.FMATERIALID = prod.FMATERIALID 
                        inner join T_BD_MATERIAL_L prod2 (NOLOCK) on prod.FMATERIALID = prod2.FMATERIALID 
                        left join t_bd_materialbase probase (NOLOCK) on prod.FMATERIALID = probase.FMATERIALID 
                        left join T_BD_UNIT_L unit (NOLOCK) on stock.FBaseUnitid = unit.FUNITID
                        inner join T_BD_STOCK warehouse (NOLOCK) on stock.FSTOCKID = warehouse.FSTOCKID 
                        inner join T_BD_STOCK_L warehouse2 (NOLOCK) on warehouse.FSTOCKID = warehouse2.FSTOCKID 
                        left join T_BD_LOTMASTER_L flot (NOLOCK) on stock.FLOT = flot.FLOTID 
                        where 1=1 " + InitialWhere;


            if (!string.IsNullOrEmpty(erpproductNo))
            {
                // The caller must supply @ErpProductNo whenever a non-empty number is passed.
                sb += " and prod.FNUMBER  =  @ErpProductNo";

            }
            return sb;
        }

        /// <summary>
        /// 更新库存要同步的SQL
        /// </summary>
        public string getStockSql(ExtractQueryPageParam param, string erpproductNo)
        {
            // Reads the snapshot with nulls turned into '' for the optional columns.
            var sb = @"	
                    select   
                    stock.WarehouseId,stock.WarehouseNo,stock.WarehouseName,stock.ErpProductId,
                     stock.ErpProductNo,stock.ErpProductName,
                    ifnull(stock.ErpProductBrandName,'') ErpProductBrandName,
                    stock.Qty,stock.Price,ifnull(stock.UnitId,'') UnitId,
                    stock.UnitName,
                    ifnull(stock.UnitBarCode,'') UnitBarCode, 
                    ifnull(stock.JobNumber,'') JobNumber,
                    ifnull(stock.OutFactoryDate,'') OutFactoryDate,
                    ifnull(stock.UsefulEndDate,'') UsefulEndDate,
                    ifnull(stock.EcProductId,'') EcProductId,
                    ifnull(stock.EcProductNo,'') EcProductNo,
                    ifnull(stock.EcProductName,'') EcProductName
                    from RaldalinExtractStockOriginal as stock ";
            // In an incremental run, a snapshot row is kept if it has no synced counterpart, if
            // its quantity differs, or if the synced row has ISSYNC -1. The match uses the same
            // five keys as the delete check. Example: snapshot qty 8 against synced qty 10 is
            // kept; equal quantities with ISSYNC 0 are dropped.
            if (!param.isGetFull)
            {
                sb += @"                     
                    left join RaldalinExtractStock gsk on stock.ErpProductId = gsk.ERPPRODUCTID and stock.WarehouseId = gsk.WAREHOUSEID 
                    and IFNULL(stock.JobNumber,'') = gsk.JOBNUMBER and IFNULL(stock.OutFactoryDate,'') = gsk.OUTFACTORYDATE and  IFNULL(stock.UsefulEndDate,'') = gsk.USEFULENDDATE 
                    where (gsk.Id is null or ( gsk.QTY <> stock.Qty or gsk.ISSYNC = -1 )) 
                    ";
            }
            else
            {
                // A full run returns every snapshot row.
                sb += " where 1=1 ";
            }

            if (!string.IsNullOrEmpty(erpproductNo))
            {
                sb += " and stock.ErpProductNo  =  @ErpProductNo";

            }
            return sb;
        }

        /// <summary>
        /// Returns one page of stock rows to sync. It rebuilds the snapshot before reading, so each
        /// call repeats the whole ERP scan.
        /// </summary>
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {

            if (param.isGetFull)
            {
                // A full run clears the shop's stock redo log first.
                ETLSyncTimesHelper.removeExtractRedoLogFile(param.shopId.ToString(), EnumETLSyncTimesType.stock);
            }

            //先写入同步
            var param2 = param.Clone() as ExtractQueryPageParam;
            // The snapshot must be filled before getStockSql reads it. Otherwise the page would
            // reflect the previous call's data.
            DoWhileStock(db, param2);

            PageResult<List<RaldalinExtractStock>> result = new PageResult<List<RaldalinExtractStock>>()
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0,
            };
            List<RaldalinExtractStock> paipai = new List<RaldalinExtractStock>();

            string materialnoString = null; //material no :物料代码
            // TryGetValue leaves the value null when the key is absent. getStockSql then adds no
            // product filter.
            param.dicWhere.TryGetValue("ErpProductNo", out materialnoString);
            db.PageSize = param.pageSize;
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", materialnoString);
            db.AddSelect("(" + getStockSql(param, materialnoString) + ")y", "y.ErpProductId");  //getStockSql :获取QctExtractStockOriginal的数据,
            int resultRowCount, pageCount;
            var dt = db.GetResultToTable(param.pageIndex, out resultRowCount, out pageCount);
            // Each row is copied into a RaldalinExtractStock, keeps its original row as JSON in
            // OriginalInfo, and is stamped with the shop id.
            foreach (var pp in dt.ToEntitiyList<RaldalinUploadExtractStock>())
            {
                var item = pp.Copy<RaldalinExtractStock>();
                item.OriginalInfo = pp.GetJsonByObj();
                item.ShopId = param.shopId;
                paipai.Add(item);
            }
            result.data = paipai;
            // The paging helper supplies rowCount and pageCount. pageSize is taken from the
            // request.
            result.rowCount = resultRowCount.ToInt32IfNull(0);
            result.pageCount = pageCount;

            return result;
        }

        /// <summary>
        /// 获取仓库页面列表
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            db.MultiDb.DB.PageSize = query.pageSize;
            string sql = @"
                            select
                            s1.FSTOCKID as WarehouseId,
                            s1.FNUMBER as WarehouseNo,
                            s2.FNAME as WarehouseName,
                            '' ecWarehouseId,
                            '' ecWarehouseCode,
                            '' ecWarehouseName 
                            from T_BD_STOCK s1 inner join T_BD_STOCK_L s2 on s1.FSTOCKID = s2.FSTOCKID
                    ";
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.warehouseId");
            int rowCount, pageCount;
            var dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<ErpWarehouseInfo>>()
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }

        //virtual
        public virtual void DoWhileStock(IDataBase db, ExtractQueryPageParam raldalinPageParam)
        {
            db.ExecSQL("delete from RaldalinExtractStockOriginal;");

            ExtractQueryPageParam param = new ExtractQueryPageParam()
            {
                pageIndex = 1,
                pageSize = 100,

            };
            // Only the first "StockWhere" entry in the configuration's ExtInfo is used, as the raw
            // extra condition. Without one, no extra condition is added.
            var StockWhere = raldalinPageParam.cfg.ExtInfo.Where(x => x.KeyWord == "StockWhere").ToList();

            string InitialWhere = "";////初始查询条件
            if (StockWhere.Count() > 0)
            {
                InitialWhere = StockWhere[0].KeyValue;  
            }
            
            PageResult<Object> result = new PageResult<object>();
            // The do-while always fetches page 1, even when the ERP returns no rows. With 250 rows
            // and 100 per page, pageCount is 3, so pages 1, 2 and 3 are loaded and the loop ends
            // when pageIndex reaches 4.
            do
            {

                result = GetOriginalStock(db, param, InitialWhere);
                // The loop stops after the last page, so every page is copied into the snapshot.
                param.pageIndex = param.pageIndex + 1;
                // The thread pauses 10 ms between pages.
                Thread.Sleep(10);
            } while (param.pageIndex <= result.pageCount);

        }



        /// <summary>
        /// 全量同步的库存是写到QctExtractStockOriginal
        /// </summary>
        public virtual PageResult<Object> GetOriginalStock(IDataBase db, ExtractQueryPageParam pageParam, string InitialWhere)
        {
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", pageParam.pageSize);
            PageResult<Object> result = new PageResult<object>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
            };
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            // An empty product number is passed, so the snapshot always covers every product that
            // InitialWhere allows.
            db.MultiDb.DB.AddSelect("(" + getNewStockSql(pageParam, "", InitialWhere) + ")y", "y.ErpProductId");

            int resultRowCount, pageCount;
            var dt = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out resultRowCount, out pageCount);
            result.pageCount = pageCount;

            var strSql = "";
            // Builds one multi-statement INSERT per page. Each parameter name is suffixed with the
            // row index, for example @WarehouseId_0 and @WarehouseId_1, so that rows do not
            // collide. A full page of 100 rows therefore binds 1,900 parameters.
            for (var i = 0; i < dt.Rows.Count; i++)
            {
                strSql += string.Format("INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (@WarehouseId_{0},@WarehouseNo_{1},@WarehouseName_{2},@ErpProductId_{3},@ErpProductNo_{4},@ErpProductName_{5},@ErpProductBrandName_{6},@qty_{7},@Price_{8},@UnitId_{9},@UnitName_{10},@UnitBarCode_{11},@JobNumber_{12},@OutFactoryDate_{13},@UsefulEndDate_{14},@EcProductId_{15},@EcProductNo_{16},@EcProductName_{17},@AddTime_{18});", i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);

                db.AddInParam(string.Format("WarehouseId_{0}", i), dt.Rows[i]["WarehouseId"]);
                db.AddInParam(string.Format("WarehouseNo_{0}", i), dt.Rows[i]["WarehouseNo"]);
                db.AddInParam(string.Format("WarehouseName_{0}", i), dt.Rows[i]["WarehouseName"]);
                db.AddInParam(string.Format("ErpProductId_{0}", i), dt.Rows[i]["ErpProductId"]);
                db.AddInParam(string.Format("ErpProductNo_{0}", i), dt.Rows[i]["ErpProductNo"]);
                db.AddInParam(string.Format("ErpProductName_{0}", i), dt.Rows[i]["ErpProductName"]);
                db.AddInParam(string.Format("ErpProductBrandName_{0}", i), dt.Rows[i]["ErpProductBrandName"]);
                db.AddInParam(string.Format("qty_{0}", i), dt.Rows[i]["qty"]);
                db.AddInParam(string.Format("Price_{0}", i), dt.Rows[i]["Price"]);
                db.AddInParam(string.Format("UnitId_{0}", i), dt.Rows[i]["UnitId"]);
                db.AddInParam(string.Format("UnitName_{0}", i), dt.Rows[i]["UnitName"]);
                db.AddInParam(string.Format("UnitBarCode_{0}", i), dt.Rows[i]["UnitBarCode"]);
                db.AddInParam(string.Format("JobNumber_{0}", i), dt.Rows[i]["JobNumber"]);
                db.AddInParam(string.Format("OutFactoryDate_{0}", i), dt.Rows[i]["OutFactoryDate"]);
                db.AddInParam(string.Format("UsefulEndDate_{0}", i), dt.Rows[i]["UsefulEndDate"]);
                db.AddInParam(string.Format("EcProductId_{0}", i), dt.Rows[i]["EcProductId"]);
                db.AddInParam(string.Format("EcProductNo_{0}", i), dt.Rows[i]["EcProductNo"]);
                db.AddInParam(string.Format("EcProductName_{0}", i), dt.Rows[i]["EcProductName"]);
                db.AddInParam(string.Format("AddTime_{0}", i), DateTime.Now.ToString(""));
            }

            // An empty page produces no SQL, so nothing is executed.
            if (!strSql.IsNullOrEmpty())
            {
                db.ExecSQL(strSql);
            }
            return result;
        }
    }
}

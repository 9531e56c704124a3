/*
 * Moves ERP stock batches into the raldalin_sys_data.RaldalinExtractStock tracking table and, for
 * one shop at a time, reads warehouses and vanished batches against that table. GetExtractStockCan
 * reads one page of batches from salvaluebatch, chosen either by explicit goods ids or by
 * comparing with the tracking table, and returns each batch with its raw row as JSON.
 * AddRaldalinEcShopStock writes such a list back inside one transaction, inserting new batches and
 * updating known ones. GetWarehousePageList pages ERP warehouses together with their shop storage
 * mapping. GetDeleteStockInfo lists tracked batches that no longer have stock in the ERP,
 * reporting them with zero quantity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SOLMEVIO.Base
{
    public class ExtractStock : IExtractStock
    {


        /// <summary>
        /// Returns one page of stock batches for param.shopId, chosen either by a comma-separated
        /// goods id list or by what still needs syncing. The total row count comes back in the same
        /// SQL round trip.
        /// </summary>
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            var GoodsCode = "";
            var BeginTime = "";
            var EndTime = "";

            param.dicWhere.TryGetValue("ErpProductNo", out GoodsCode);// where条件按逗号拆分后以参数传入。
            param.dicWhere.TryGetValue("BeginTime", out BeginTime);
            param.dicWhere.TryGetValue("EndTime", out EndTime);
            var whereStr = "";
            if (!GoodsCode.IsNullOrEmpty())
            {
                // Each id is trimmed of spaces and of single or double quotes, then bound as its
                // own parameter. For 'A1', B2 the filter becomes a.GOODS_ID in
                // (@GoodsId_0,@GoodsId_1) with the values A1 and B2. In this branch neither
                // quantity nor sync state is filtered.
                var goodsIds = GoodsCode.Split(',').Select(s => s.Trim().Trim('\'', '"')).ToArray();
                var goodsParams = new List<string>();
                for (int i = 0; i < goodsIds.Length; i++)
                {
                    db.AddInParam("GoodsId_" + i, goodsIds[i]);
                    goodsParams.Add("@GoodsId_" + i);
                }
                whereStr = " a.GOODS_ID in (" + string.Join(",", goodsParams.ToArray()) + ")";
            }
            else
            {
                BeginTime = !BeginTime.IsNullOrEmpty() ? BeginTime : DateTime.Now.AddDays(-180).ToString();
                EndTime = !EndTime.IsNullOrEmpty() ? EndTime : DateTime.Now.ToString();
                // Without goods ids, a batch is returned when its tracking row is marked
                // IsSync=-1, when its tracked Qty differs from SV_NUM, or when it has no tracking
                // row yet.
                var strIsSync = string.Format(" and (e.IsSync=-1 or e.Qty<>a.SV_NUM or e.Id is null)");

                // A full extract drops that condition and returns every batch with a non-zero
                // quantity.
                if (param.isGetFull)
                {
                    strIsSync = string.Format("");
                }
                whereStr = " a.SV_NUM!=0  " + strIsSync;
            }
            // MySQL's sql_calc_found_rows with select found_rows() returns the unpaged total as a
            // second result table. LIMIT skips (pageIndex-1)*pageSize rows, so pageIndex 3 with
            // pageSize 50 reads rows 101 to 150. Only goods with STATE=1 are included, and the
            // tracking row is matched by warehouse, goods, batch code, production date and shop.
            string Sql = string.Format(@"
                        SELECT sql_calc_found_rows c.WH_ID         WarehouseId,
                                                   c.WH_CODE       WarehouseNo,
                                                   c.WH_NAME       WarehouseName,
                                                   b.GOODS_ID      ErpProductId,
                                                   b.GOODS_CODE    ErpProductNo,
                                                   b.GOODS_NAME    ErpProductName,
                                                   a.SV_NUM        Qty,
                                                   a.COST_PRICE    Price,
                                                   a.MEAS_ID       UnitId,
                                                   d.MEAS_NAME     UnitName,
                                                   a.VERSION,
                                                   a.BATCH_CODE as JobNumber,
                                                   a.BIRTHDAY      OutFactoryDate
                        FROM salvaluebatch a
                                 INNER JOIN goods b ON a.GOODS_ID = b.GOODS_ID  AND b.STATE=1 
                                 INNER JOIN ware_house c ON a.WH_ID = c.WH_ID
                                 INNER JOIN measurement d ON a.MEAS_ID = d.MEAS_ID
                        left join raldalin_sys_data.RaldalinExtractStock e on e.warehouseid=c.WH_ID and a.GOODS_ID = e.erpproductid AND   e.JobNumber=a.BATCH_CODE and e.OutFactoryDate=a.BIRTHDAY and e.shopid={0}
                        WHERE {1} LIMIT {2},{3};
                        select found_rows();
                ", param.shopId, whereStr, (param.pageIndex - 1) * param.pageSize, param.pageSize);
            var ds = db.GetDataSet(Sql);
            PageResult<List<RaldalinExtractStock>> pageInfo = new PageResult<List<RaldalinExtractStock>>()
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            // Any result other than two tables with a count row yields a page with zero counts and
            // no data set.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[1].Rows.Count == 0)
            {
                return pageInfo;
            }
            List<RaldalinExtractStock> data = new List<RaldalinExtractStock>();

            // Each row is read as the upload model, copied into the tracking entity, and
            // serialized to JSON in OriginalInfo. ShopId comes from the query, not from the row.
            foreach (RaldalinUploadExtractStock item in ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>())
            {
                RaldalinExtractStock entity = item.Copy<RaldalinExtractStock>();
                entity.OriginalInfo = item.GetJsonByObj();
                entity.ShopId = param.shopId;
                data.Add(entity);
            }

            pageInfo.data = data;
            pageInfo.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            // The page count is derived from the found_rows total and the page size.
            pageInfo.pageCount = pageInfo.rowCount.getPageCount(pageInfo.pageSize);

            return pageInfo;
        }


        /// <summary>
        /// Inserts or updates the given batches in the tracking table within one transaction.
        /// Returns false for an empty list or a failed statement, and the last execution result
        /// once committed. isSync and message are written to every row touched.
        /// </summary>
        public override bool AddRaldalinEcShopStock(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, List<RaldalinExtractStock> list, int isSync, string message)
        {
            if (list == null || list.Count == 0)
            {
                return false;
            }
            System.Text.StringBuilder sbInsert = new StringBuilder();
            // Existing rows are loaded once for every distinct goods id and warehouse id in the
            // list, using the shop of the first item, so the list is expected to hold a single
            // shop. The in-memory match below narrows this set to exact batches.
            string[] productIdArray = list.Select(p => p.ErpProductId).Distinct().ToArray();
            string[] warehouseIdArray = list.Select(p => p.WarehouseId).Distinct().ToArray();

            // Every statement below runs inside this transaction, so a failed group also undoes
            // groups that were already executed.
            db.BeginTransaction();

            try
            {
                bool b = false;
                var raldalinStock = db.GetEntityList<RaldalinExtractStock>(
                    string.Format(@"select * from {0}RaldalinExtractStock where ErpProductID in ({1}) "
                    + " and WarehouseId in ({2}) and ShopId={3}", "raldalin_sys_data.", productIdArray.ToJoinSqlString(), warehouseIdArray.ToJoinSqlString(),
                    list[0].ShopId));
                int x = 0;

                foreach (var item in list)
                {
                    // A row counts as the same batch when goods, warehouse, batch number,
                    // production date, expiry date and unit name all match, with each text
                    // compared after ToStringIfNull(""). When no rows were loaded, every item is
                    // inserted.
                    var first = raldalinStock == null ? null : raldalinStock.Where(p =>
                              p.ErpProductId == item.ErpProductId
                              && p.JobNumber.ToStringIfNull("") == item.JobNumber.ToStringIfNull("")
                              && p.OutFactoryDate.ToStringIfNull("") == item.OutFactoryDate.ToStringIfNull("")
                              && p.UsefulEndDate.ToStringIfNull("") == item.UsefulEndDate.ToStringIfNull("")
                              && p.WarehouseId == item.WarehouseId
                              && p.UnitName.ToStringIfNull("") == item.UnitName.ToStringIfNull(""))?.FirstOrDefault();
                    // Parameter names carry the running index x, so statements for all items can
                    // share one command without name clashes.
                    db.AddInParam("OriginalInfo_" + x, item.OriginalInfo);
                    db.AddInParam("message_" + x, message);
                    if (first == null)
                    {
                        db.AddInParam("WarehouseId_" + x, item.WarehouseId.ToStringIfNull(""));
                        db.AddInParam("WarehouseNo_" + x, item.WarehouseNo);
                        db.AddInParam("WarehouseName_" + x, item.WarehouseName);
                        db.AddInParam("ErpProductId_" + x, item.ErpProductId.ToStringIfNull(""));
                        db.AddInParam("ErpProductNo_" + x, item.ErpProductNo);
                        db.AddInParam("ErpProductName_" + x, item.ErpProductName);
                        db.AddInParam("UnitId_" + x, item.UnitId.ToStringIfNull(""));
                        db.AddInParam("UnitName_" + x, item.UnitName);
                        db.AddInParam("JobNumber_" + x, item.JobNumber);
                        db.AddInParam("OutFactoryDate_" + x, item.OutFactoryDate.ToStringIfNull(""));
                        db.AddInParam("UsefulEndDate_" + x, item.UsefulEndDate.ToStringIfNull(""));
                        db.AddInParam("CreateTime_" + x, DateTime.Now);
                        db.AddInParam("UpdateTime_" + x, DateTime.Now);
                        // New batches start with SyncCount 1. Qty, Price, ShopId and isSync are
                        // written into the SQL text, and the remaining values are passed as
                        // parameters.
                        sbInsert.Append(string.Format(@"INSERT INTO  {0}RaldalinExtractStock (ShopId,WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,Qty,Price,UnitId,
                                                UnitName,JobNumber,OutFactoryDate,UsefulEndDate ,CreateTime,UpdateTime,IsSync,SyncCount,Message,OriginalInfo)
                                                        VALUES 
                                            ({1},@WarehouseId_{2},@WarehouseNo_{3},@WarehouseName_{4},@ErpProductId_{5},@ErpProductNo_{6},@ErpProductName_{7},{8},{9},@UnitId_{10},
                                            @UnitName_{11},@JobNumber_{12},@OutFactoryDate_{13},@UsefulEndDate_{14},@CreateTime_{15},@UpdateTime_{16},{17},1, @message_{18}, @OriginalInfo_{19});", "raldalin_sys_data.", item.ShopId, x, x, x, x,
                                                      x, x, item.Qty, item.Price, x, x, x, x, x, x, x, isSync, x, x));
                    }
                    else
                    {
                        // A known batch has its sync counter raised by one from the stored value,
                        // so 4 becomes 5. Its quantity, price, state, message, raw JSON and update
                        // time are replaced.
                        item.SyncCount = first.SyncCount + 1;
                        sbInsert.Append(
                                $"UPDATE {"raldalin_sys_data."}RaldalinExtractStock SET Qty = {item.Qty},UpdateTime = '{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")}',IsSync = {isSync},SyncCount = {item.SyncCount}," +
                                $"Message = @message_{x},"
                            + $"OriginalInfo = @OriginalInfo_{x} ,Price =  {item.Price} WHERE Id={first.Id} and ShopId={first.ShopId} ;"
                            );
                    }
                    //x总数
                    x++;
                    // Statements are sent in groups of five. With 12 items, groups run after the
                    // 5th and 10th items, and the last 2 run after the loop. A failed group rolls
                    // back everything and returns false.
                    if (x % 5 == 0)
                    {
                        b = db.ExecSQL(sbInsert.ToString());
                        if (!b)
                        {
                            db.RollbackTransaction();
                            return b;
                        }
                        sbInsert.Clear();
                    }
                }
                // When the item count is a multiple of five, nothing is left here and b keeps the
                // result of the last group.
                if (!string.IsNullOrEmpty(sbInsert.ToString()))
                {
                    b = db.ExecSQL(sbInsert.ToString());
                }
                if (!b)
                {
                    db.RollbackTransaction();
                    return b;
                }
                db.CommitTransaction();

                return b;
            }
            catch (Exception ex)
            {
                // Any exception rolls back the transaction and is rethrown to the caller.
                db.RollbackTransaction();
                throw ex;
            }
        }
        /// <summary>
        /// Returns one page of ERP warehouses, each with the shop storage it is mapped to for
        /// query.shopId. An optional warehouseCode keeps only the warehouse with that exact code.
        /// Unmapped warehouses get empty strings in the shop fields.
        /// </summary>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            string strwhere = " 1=1 ";
            var warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                strwhere += " and (a.WH_CODE = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }
            db.PageSize = query.pageSize;
            db.AddInParam("shopId", query.shopId);
            string strSql = $@" 
                        SELECT a.WH_ID warehouseId ,a.WH_CODE warehouseCode,a.WH_NAME warehouseName,ifnull(b.EcShopStorageId,'') ecWarehouseId,ifnull(b.EcShopStorageNo,'') ecWarehouseCode,ifnull(b.EcShopStorageName,'') ecWarehouseName 
                        from ware_house a left join raldalin_sys_data.RaldalinStorageRelations b on a.WH_ID = b.ErpStorageId and b.shopID=@shopId                         
                        WHERE " + strwhere;
            db.AddSelect("(" + strSql + ")y", "y.warehouseId");
            int count = 0, pageCount = 0;
            var dt = db.GetResultToTable(query.pageIndex, out count, out pageCount);
            return new PageResult<List<ErpWarehouseInfo>>()
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = count,
                pageSize = query.pageSize
            };

        }

        /// <summary>
        /// Lists the shop's tracked batches with IsSync of zero or more that no longer match any
        /// salvaluebatch row with non-zero quantity under active goods. The left join with b.id is
        /// null keeps only those unmatched rows. Qty is returned as 0, and category and brand as
        /// empty strings. Only shopId is read from pageParam, the list is not paged, and a null or
        /// empty table gives an empty list.
        /// </summary>
        public override List<RaldalinExtractDeleteStockInfo> GetDeleteStockInfo(IDataBase db, QueryPageParam pageParam)
        {
            string strSql = $@"		
                        SELECT  			
			                a.Id,
			                a.WarehouseId,
			                a.WarehouseNo,
			                a.WarehouseName,
			                a.ErpProductId,
			                a.ErpProductNo,
			                a.ErpProductName,
			                '' as ErpProductCategoryId,
			                '' as ErpProductBrandName,
			                0 Qty,
			                a.Price,
			                a.UnitId,
			                a.UnitName,		
			                a.JobNumber,
			                a.OutFactoryDate,
			                a.UsefulEndDate
		                FROM {"raldalin_sys_data."}RaldalinExtractStock a
                        LEFT JOIN (
                                 SELECT  a.*  FROM salvaluebatch a
                                 INNER JOIN goods b ON a.GOODS_ID = b.GOODS_ID  AND b.STATE=1 
                         )  b on a.WarehouseId=b.WH_ID and a.ErpProductId=b.GOODS_ID and a.JobNumber=b.BATCH_CODE and a.OutFactoryDate=b.BIRTHDAY and b.SV_NUM!=0
                        where a.shopId={pageParam.shopId} and b.id is null  and A.IsSync>=0
                ";
            var dt = db.GetDataTable(strSql);
            if (dt == null || dt.Rows.Count <= 0)
            {
                return new List<RaldalinExtractDeleteStockInfo>();
            }
            return dt.ToEntitiyList<RaldalinExtractDeleteStockInfo>();
        }

    }
}

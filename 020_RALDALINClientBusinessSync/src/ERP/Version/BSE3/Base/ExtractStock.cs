/*
 * Moves stock levels between distributor stored procedures and the RaldalinExtractStock table.
 * GetExtractStockCan pages stock rows out of a procedure and converts them, keeping each source
 * row as JSON. AddRaldalinEcShopStock upserts a list inside one transaction. It loads candidate
 * rows with an IN query whose parameters AddInListParams builds, matches each item in memory, and
 * sends INSERT or UPDATE statements in batches of five. GetWarehousePageList pages a fixed set of
 * three warehouses.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.BSE3.Base
{
    using global::RALDALIN.Client.Business.Sync.ERP.Interface;
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Model;
    using global::RALDALIN.Client.Model.LANMENEX;
    using global::RALDALIN.Client.Model.QueryParam;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;

    /// <summary>
    /// Reads stock levels from the distributor's database and saves them into RaldalinExtractStock.
    /// </summary>
    public class ExtractStock : IExtractStock
    {
        /// <summary>
        /// Returns an empty result when no distributor code is given, since the procedure filters
        /// by it.
        /// </summary>
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            if (string.IsNullOrEmpty(param.DistributorCode))
            {
                return new PageResult<List<RaldalinExtractStock>>();
            }
            string erpProductNo = null;
            // A missing ErpProductNo key leaves null, which is passed to the procedure as is.
            param.dicWhere.TryGetValue("ErpProductNo", out erpProductNo);
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", erpProductNo);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("distributorCode", param.DistributorCode);
            // isRedo switches to the _redo procedure; either one is expected to return page rows
            // followed by a single total-count cell.
            System.Data.DataSet ds = db.GetDataSetByProc(param.isRedo? "RALDALIN_Extract_StockList_redo" : "RALDALIN_Extract_StockList");
            PageResult<List<RaldalinExtractStock>> result = new PageResult<List<RaldalinExtractStock>>
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            // Anything other than exactly two tables, or an empty first table, returns zero counts
            // with null data.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0)
            {
                return result;
            }
            List<RaldalinExtractStock> stockList = new List<RaldalinExtractStock>();
            List<RaldalinUploadExtractStock> list = ds.Tables[0].ToEntitiyList <RaldalinUploadExtractStock>();
            foreach (var item in list)
            {
                // Each row is copied into the stored type, keeps its source row serialized as
                // OriginalInfo, and is stamped with the request's shop id.
                RaldalinExtractStock info = item.Copy<RaldalinExtractStock>();
                info.OriginalInfo = item.GetJsonByObj();
                info.ShopId = param.shopId;
                stockList.Add(info);
            }
            result.data = stockList;
            // The total row count comes from the first cell of the second table, falling back to
            // 0.
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);

            return result;
        }

        /// <summary>
        /// Returns true only when every batch ran and the transaction committed, and false after a
        /// rollback. isSync and message are written to every row. The lookup uses list[0].ShopId
        /// for all rows, while each insert uses that item's own ShopId.
        /// </summary>
        public override bool AddRaldalinEcShopStock(IDataBase db, List<RaldalinExtractStock> list, int isSync, string message)
        {
            // A null list returns false; an empty list also returns false, before any SQL runs.
            if (list == null || list.Count == 0)
            {
                return false;
            }

            StringBuilder strSqlBuilder = new StringBuilder();
 
            // Distinct product and warehouse ids let one query load every candidate row instead of
            // one query per item.
            string[] erpProductIds = list.Select(p => p.ErpProductId).Distinct<string>().ToArray();
            string[] warehouseIds = list.Select(p => p.WarehouseId).Distinct<string>().ToArray();

            db.BeginTransaction();
            try
            {
                bool result = false;

                string erpProductIdParams = AddInListParams(db, "ErpProductIdIn_", erpProductIds);
                string warehouseIdParams = AddInListParams(db, "WarehouseIdIn_", warehouseIds);
                // The two IN lists combine independently, so any listed product in any listed
                // warehouse loads; e.g. products A and B with warehouses W1 and W2 can return an
                // A-W2 row, and the exact match below filters such rows out.
                List<RaldalinExtractStock> raldalinStockList = db.GetEntityList<RaldalinExtractStock>($"select * from RaldalinExtractStock where ErpProductID in ({erpProductIdParams})  and WarehouseId in ({warehouseIdParams}) and ShopId={list[0].ShopId}");
                int i = 0;
                foreach (var item in list)
                {
                    // A row matches on product, warehouse, ExtendedField01, JobNumber, both dates
                    // and unit name; nullable values compare as strings with null read as empty,
                    // and the first match wins.
                    var exitsRaldalinProduct = raldalinStockList != null ? raldalinStockList.Where(p => p.ErpProductId == item.ErpProductId && p.ExtendedField01 == item.ExtendedField01 && ((p.JobNumber.ToStringIfNull("")) == (item.JobNumber.ToStringIfNull(""))) && ((p.OutFactoryDate.ToStringIfNull("")) == (item.OutFactoryDate.ToStringIfNull(""))) && ((p.UsefulEndDate.ToStringIfNull("")) == (item.UsefulEndDate.ToStringIfNull(""))) && p.WarehouseId == item.WarehouseId && (p.UnitName.ToStringIfNull("")) == (item.UnitName.ToStringIfNull(""))).FirstOrDefault() : null;
                    // Parameter names carry the row index i, which never resets, so names stay
                    // distinct across the whole call; OriginalInfo and message are bound for both
                    // INSERT and UPDATE.
                    db.AddInParam("OriginalInfo_" + i.ToString(), item.OriginalInfo);
                    db.AddInParam("message_" + i.ToString(), message);
                    if (exitsRaldalinProduct == null)
                    {
                        db.AddInParam("WarehouseId_" + i.ToString(), item.WarehouseId.ToStringIfNull(""));
                        db.AddInParam("WarehouseNo_" + i.ToString(), item.WarehouseNo);
                        db.AddInParam("WarehouseName_" + i.ToString(), item.WarehouseName);
                        db.AddInParam("ErpProductId_" + i.ToString(), item.ErpProductId.ToStringIfNull(""));
                        db.AddInParam("ErpProductNo_" + i.ToString(), item.ErpProductNo);
                        db.AddInParam("ErpProductName_" + i.ToString(), item.ErpProductName);
                        db.AddInParam("UnitId_" + i.ToString(), item.UnitId.ToStringIfNull(""));
                        db.AddInParam("UnitName_" + i.ToString(), item.UnitName);
                        db.AddInParam("JobNumber_" + i.ToString(), item.JobNumber);
                        db.AddInParam("OutFactoryDate_" + i.ToString(), item.OutFactoryDate.ToStringIfNull(""));
                        db.AddInParam("UsefulEndDate_" + i.ToString(), item.UsefulEndDate.ToStringIfNull(""));
                        db.AddInParam("ExtendedField01_" + i.ToString(), item.ExtendedField01);
                        // ShopId, Qty, Price and isSync are formatted into the SQL text while the
                        // rest are bound as parameters; a new row starts with SyncCount 1 and both
                        // timestamps set by GETDATE().
                        strSqlBuilder.Append(string.Format(@"INSERT INTO  [RaldalinExtractStock] ([ShopId],[WarehouseId],[WarehouseNo],[WarehouseName],[ErpProductId],[ErpProductNo],[ErpProductName],[Qty],[Price],[UnitId],
                                                [UnitName],[JobNumber],[OutFactoryDate],[UsefulEndDate] ,[CreateTime],[UpdateTime],[IsSync],[SyncCount],[Message],[OriginalInfo],ExtendedField01)
                                                        VALUES 
                                            ({0},@WarehouseId_{1},@WarehouseNo_{2},@WarehouseName_{3},@ErpProductId_{4},@ErpProductNo_{5},@ErpProductName_{6},{7},{8},@UnitId_{9},
                                            @UnitName_{10},@JobNumber_{11},@OutFactoryDate_{12},@UsefulEndDate_{13},GETDATE(),GETDATE(),{14},1, @message_{15}, @OriginalInfo_{16},@ExtendedField01_{17})",
                                           item.ShopId, i, i, i, i, i, i, item.Qty, item.Price, i,
                                           i, i, i, i, isSync, i, i, i));
                    }
                    else
                    {
                        // SyncCount goes up by one from the stored row, and the new value is also
                        // written back onto the caller's item.
                        item.SyncCount = exitsRaldalinProduct.SyncCount + 1;
                        // The update changes only Qty, Price, UpdateTime, IsSync, SyncCount,
                        // Message and OriginalInfo, and targets the stored row's Id and ShopId.
                        strSqlBuilder.Append(string.Format(@"UPDATE [RaldalinExtractStock] SET [Qty] = {0},[UpdateTime] = GETDATE(),[IsSync] = {1},[SyncCount] = {2},[Message] = @message_{3},", item.Qty, isSync, item.SyncCount, i)
                                            + string.Format(@"[OriginalInfo] = @OriginalInfo_{0} ,[Price] =  {1} WHERE Id={2} and ShopId={3} ", i, item.Price, exitsRaldalinProduct.Id, exitsRaldalinProduct.ShopId));
                    }
                    i++;
                    // Every fifth row flushes the batch; e.g. with 12 rows, batches run after rows
                    // 5 and 10 and the last 2 go in the final call below.
                    if (i % 5 == 0)
                    {
                        result = db.ExecSQL(strSqlBuilder.ToString());
                        // A failed batch rolls back everything done earlier in the transaction and
                        // returns false.
                        if (!result)
                        {
                            db.RollbackTransaction();
                            return result;
                        }
                        strSqlBuilder.Clear();
                    }
                }

                // When the row count is a multiple of five, the builder is empty here and result
                // keeps the last batch's outcome.
                if (!string.IsNullOrEmpty(strSqlBuilder.ToString()))
                {
                    result = db.ExecSQL(strSqlBuilder.ToString());
                }

                if (!result)
                {
                    db.RollbackTransaction();
                    return result;
                }

                db.CommitTransaction();
                return result;

            }
            catch (Exception ex)
            {
                // Any exception rolls back the transaction before being rethrown.
                db.RollbackTransaction();
                throw ex;
            }
        }

        private static string AddInListParams(IDataBase db, string prefix, string[] values)
        {
            List<string> names = new List<string>();
            for (int k = 0; k < values.Length; k++)
            {
                string name = prefix + k.ToString();
                db.AddInParam(name, values[k].ToStringIfNull(""));
                names.Add("@" + name);
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// Pages a fixed list of three warehouses (regular, near-expiry and expired stock) built
        /// from literal UNION rows, optionally narrowed to one exact warehouseCode; ecWarehouseId
        /// and ecWarehouseCode are empty and ecWarehouseName repeats warehouseName.
        /// </summary>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            // The base condition 1=1 lets the optional filter be appended with a leading AND.
            string sqlWhere = " 1=1 ";
            var warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                sqlWhere += " and (a.warehouseCode = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }
            db.PageSize = query.pageSize;

            var sql = @"
                        SELECT * FROM (
                        SELECT 'MSCK001' warehouseId ,'MSCK001' warehouseCode,'正品仓' warehouseName,'' ecWarehouseId,'' ecWarehouseCode,'正品仓' ecWarehouseName
                        UNION 
                        SELECT 'MSCK002' warehouseId,'MSCK002' warehouseCode,'临期仓' warehouseName,'' ecWarehouseId,'' ecWarehouseCode,'临期仓' ecWarehouseName
                        UNION 
                        SELECT 'MSCK003' warehouseId,'MSCK003' warehouseCode,'过期仓' warehouseName,'' ecWarehouseId,'' ecWarehouseCode,'过期仓' ecWarehouseName
                        ) a 
                       WHERE " + sqlWhere + @"  
                    ";

            db.AddSelect("(" + sql + ")y", "y.warehouseId");
            int rowCount;
            int pageCount;

            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            return new PageResult<List<ErpWarehouseInfo>>
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
    }
}

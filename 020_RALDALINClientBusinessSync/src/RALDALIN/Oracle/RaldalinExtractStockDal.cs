/*
 * Saves extracted stock rows into an Oracle table and marks them as deleted, keying each row by
 * product, warehouse, job number, useful end date and out-factory date after trimming.
 * AddRaldalinExtractStock loads the stored rows for the batch and purges any key stored more than
 * once. It then splits the incoming items into inserts and updates by that key and writes both in
 * one transaction. DeleteRaldalinExtractStockInfo sets IsSync to -1, either by row id or by key in
 * batches of 200. Every value reaches the database as a bind parameter on the shared db object,
 * named with a per-row index suffix.
 */
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Msg.Push;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Oracle
{
    /// <summary>
    /// Oracle form of the stock data access: the SQL uses ":" bind markers, FROM DUAL and PL/SQL
    /// blocks.
    /// </summary>
    public class RaldalinExtractStockDal : InterFace.RaldalinExtractStockDal
    {
        /// <summary>
        /// The returned text is pasted into the SQL rather than bound, so create and update times
        /// come from the database clock.
        /// </summary>
        protected override string getTimeFunction
        {
            get
            {
                return "CURRENT_TIMESTAMP";
            }
        }
        /// <summary>
        /// For each incoming item, counts the stored rows that share its five-part key. If more
        /// than one matches, all of them are removed, so that item later falls through to the
        /// insert path. A later item with the same key then finds zero matches and triggers no
        /// second delete.
        /// </summary>
        protected override void DeleteOldWrongData(IDataBase db, List<RaldalinExtractStock> list, List<RaldalinExtractStock> extractStockList)
        {
            foreach (var item in list)
            {
                var repeatList = extractStockList?.Where(p => p.ErpProductId.ToStringIfNull("").Trim() == item.ErpProductId.ToStringIfNull("").Trim() &&
                                                               p.WarehouseId.ToStringIfNull("").Trim() == item.WarehouseId.ToStringIfNull("").Trim() &&
                                                               p.JobNumber.IfNullOrEmpty("-").Trim() == item.JobNumber.IfNullOrEmpty("-").Trim() &&
                                                               p.UsefulEndDate.IfNullOrEmpty("-").Trim() == item.UsefulEndDate.IfNullOrEmpty("-").Trim() &&
                                                               p.OutFactoryDate.IfNullOrEmpty("-").Trim() == item.OutFactoryDate.IfNullOrEmpty("-").Trim());
                // Example: two stored rows for product P1 in warehouse W1 with job "-" give a
                // count of 2, and both are deleted.
                if (repeatList.Count() > 1)
                {
                    //查询该记录不止1条，但是去重没有去掉，直接进行一次删除操作
                    removeMutilErrorStock(db, extractStockList, item);
                }
            }
        }
        /// <summary>
        /// Deletes every stored row with the item's key in the item's shop, then drops the same
        /// rows from the in-memory list. This keeps the later insert-or-update match in line with
        /// the table.
        /// </summary>
        protected override void removeMutilErrorStock(IDataBase db, List<RaldalinExtractStock> extractStockList, RaldalinExtractStock item)
        {
            db.AddInParam("ErpProductId", item.ErpProductId.ToStringIfNull("").Trim());
            db.AddInParam("WarehouseId", item.WarehouseId.ToStringIfNull("").Trim());
            db.AddInParam("JobNumber", item.JobNumber.IfNullOrEmpty("-").Trim());
            db.AddInParam("UsefulEndDate", item.UsefulEndDate.IfNullOrEmpty("-").Trim());
            db.AddInParam("OutFactoryDate", item.OutFactoryDate.IfNullOrEmpty("-").Trim());
            // The SQL and the in-memory match both compare trimmed values.
            db.ExecSQL(string.Format(" DELETE FROM {0}RaldalinExtractStock WHERE TRIM(ErpProductId)=:ErpProductId and TRIM(WarehouseId)=:WarehouseId and TRIM(JobNumber)=:JobNumber and TRIM(UsefulEndDate)=:UsefulEndDate and TRIM(OutFactoryDate)=:OutFactoryDate AND shopId={1}", dbName, item.ShopId));
            extractStockList.RemoveAll(p => p.ErpProductId.ToStringIfNull("").Trim() == item.ErpProductId.ToStringIfNull("").Trim() &&
                                                                           p.WarehouseId.ToStringIfNull("").Trim() == item.WarehouseId.ToStringIfNull("").Trim() &&
                                                                           p.JobNumber.IfNullOrEmpty("-").Trim() == item.JobNumber.IfNullOrEmpty("-").Trim() &&
                                                                           p.UsefulEndDate.IfNullOrEmpty("-").Trim() == item.UsefulEndDate.IfNullOrEmpty("-").Trim() &&
                                                                           p.OutFactoryDate.IfNullOrEmpty("-").Trim() == item.OutFactoryDate.IfNullOrEmpty("-").Trim());
        }



        /// <summary>
        /// Returns false for a null list or on any failure inside the write transaction. ShopId
        /// comes from the first item, so all items are expected to belong to one shop. With an
        /// empty list, list[0] throws before any query runs.
        /// </summary>
        public override bool AddRaldalinExtractStock(IDataBase db, List<RaldalinExtractStock> list, int isSync, string message)
        {
            if (list == null) return false;

            StringBuilder sbSql = new StringBuilder();

            // Distinct ids keep the IN lists short. For example, products A, A, B give two
            // parameters, InErpProductId_0 and InErpProductId_1.
            string[] ErpProductIds = list.Select(p => p.ErpProductId).Distinct().ToArray();
            string[] WarehouseIds = list.Select(p => p.WarehouseId).Distinct().ToArray();

            string erpProductIdParams = AddInListParams(db, "InErpProductId_", ErpProductIds);
            string warehouseIdParams = AddInListParams(db, "InWarehouseId_", WarehouseIds);
            // This prefetch covers every product and warehouse combination in the batch, which can
            // be more rows than the exact keys. The five-part match below narrows them down.
            var extractStockList = db.GetEntityList<RaldalinExtractStock>(string.Format("select * from {0}RaldalinExtractStock where ErpProductID in ({1})  and WarehouseId in ({2}) and ShopId={3}", dbName, erpProductIdParams, warehouseIdParams, list[0].ShopId));

            // The duplicate purge runs before BeginTransaction, so its deletes are not undone by
            // the rollback below.
            DeleteOldWrongData(db, list, extractStockList);


            var addStockList = new List<RaldalinExtractStock>();
            var updStockList = new List<RaldalinExtractStock>();

            foreach (var item in list)
            {
                // An item with no stored match is inserted. An item with a match takes the stored
                // row's Id and is updated.
                var sourceExtractStock = extractStockList?.Where(p => p.ErpProductId.ToStringIfNull("").Trim() == item.ErpProductId.ToStringIfNull("").Trim() &&
                                                                  p.WarehouseId.ToStringIfNull("").Trim() == item.WarehouseId.ToStringIfNull("").Trim() &&
                                                                  p.JobNumber.IfNullOrEmpty("-").Trim() == item.JobNumber.IfNullOrEmpty("-").Trim() &&
                                                                  p.UsefulEndDate.IfNullOrEmpty("-").Trim() == item.UsefulEndDate.IfNullOrEmpty("-").Trim() &&
                                                                  p.OutFactoryDate.IfNullOrEmpty("-").Trim() == item.OutFactoryDate.IfNullOrEmpty("-").Trim())?.FirstOrDefault();

                if (sourceExtractStock == null)
                {
                    addStockList.Add(item);
                }
                else
                {
                    CheckIsPostRemove(sourceExtractStock, item);

                    // Copying the stored Id is what lets the UPDATE's WHERE Id= clause hit the
                    // existing row.
                    item.Id = sourceExtractStock.Id;
                    updStockList.Add(item);
                }
            }
            db.BeginTransaction();
            try
            {
                if (addStockList.Any())
                {
                    int i = 0;
                    // All new rows go in as one INSERT ... SELECT built from "select ... FROM
                    // DUAL" pieces joined with union all. Each item's bind names carry its index
                    // i, so the names don't collide within the statement.
                    sbSql.Append("INSERT INTO   " + dbName + @"RaldalinExtractStock (ShopId,WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,Qty,Price,UnitId,
                                                UnitName,JobNumber,OutFactoryDate,UsefulEndDate ,CreateTime,UpdateTime,IsSync,SyncCount,Message,OriginalInfo,ShareStatus,WarningType)");
                    foreach (var item in addStockList)
                    {
                        // AddInParams binds the shared text fields. The key fields and UnitId are
                        // bound here, with null or empty values of UnitId and the two dates stored
                        // as "-".
                        AddInParams(db, message, i, item);
                        db.AddInParam("WarehouseId_" + i, item.WarehouseId);
                        db.AddInParam("ErpProductId_" + i, item.ErpProductId);
                        db.AddInParam("UnitId_" + i, string.IsNullOrEmpty(item.UnitId) ? "-" : item.UnitId);
                        db.AddInParam("OutFactoryDate_" + i, string.IsNullOrEmpty(item.OutFactoryDate) ? "-" : item.OutFactoryDate);
                        db.AddInParam("UsefulEndDate_" + i, string.IsNullOrEmpty(item.UsefulEndDate) ? "-" : item.UsefulEndDate);
                        // ShopId, Qty, Price, IsSync, ShareStatus and WarningType are formatted
                        // into the text, not bound. SyncCount starts at the literal 1 for a new
                        // row.
                        sbSql.Append(string.Format(@" select {0},:WarehouseId_{1},:WarehouseNo_{2},:WarehouseName_{3},:ErpProductId_{4},:ErpProductNo_{5},:ErpProductName_{6},{7},{8},:UnitId_{9},
                                            :UnitName_{10},:JobNumber_{11},:OutFactoryDate_{12},:UsefulEndDate_{13},{14},{15},{16},1, :message_{17}, :OriginalInfo_{18},{19},{20} FROM DUAL union all ",
                                                    item.ShopId, i, i, i, i, i, i, item.Qty, item.Price, i,
                                                    i, i, i, i,
                                                    getTimeFunction, getTimeFunction, isSync, i, i, item.ShareStatus, item.WarningType));
                        i++;
                    }
                    // The last select is followed by " union all ", which must be cut off before
                    // the statement is valid.
                    db.ExecSQL(sbSql.TrimEnd(" union all ").ToString());
                }
                sbSql.Clear();
                if (updStockList.Any())
                {
                    int i = 0;
                    foreach (var item in updStockList)
                    {
                        // Unlike inserts, each update is a separate statement run at once, so the
                        // builder is cleared for every item.
                        sbSql.Clear();
                        AddInParams(db, message, i, item);
                        // The incremented count is written as a literal into the SET clause. It
                        // also stays on the caller's item object.
                        item.SyncCount += 1;
                        sbSql.Append(string.Format(@"UPDATE  {0}RaldalinExtractStock SET ErpProductNo=:ErpProductNo_{1},UnitName=:UnitName_{2} ,ErpProductName=:ErpProductName_{3},Qty = {4},Price = {5},UpdateTime = {6},IsSync = {7},SyncCount = {8},Message = :message_{9},OriginalInfo = :OriginalInfo_{10},ShareStatus={11},WarningType={12} ",
                                                    dbName, i, i, i, item.Qty, item.Price, getTimeFunction, isSync, item.SyncCount, i, i, item.ShareStatus, item.WarningType) +
                        string.Format(@"WHERE Id={0} and ShopId={1} ", item.Id, item.ShopId));
                        db.ExecSQL(sbSql.ToString());
                        i++;
                    }
                }
                db.CommitTransaction();
            }
            catch (Exception)
            {
                // A failure in any insert or update rolls back all of them, and the caller gets
                // false rather than the exception.
                db.RollbackTransaction();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Binds each value as prefix plus index and returns the matching ":"-prefixed names joined
        /// by commas, for use inside IN (...). For example, ["A","B"] gives
        /// ":InErpProductId_0,:InErpProductId_1". An empty array gives an empty string.
        /// </summary>
        private static string AddInListParams(IDataBase db, string prefix, string[] values)
        {
            var names = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                db.AddInParam(prefix + i, values[i]);
                names[i] = ":" + prefix + i;
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// Binds the text columns shared by insert and update under index i. An OriginalInfo longer
        /// than 4000 characters is replaced on the item itself by a fixed notice. A long message is
        /// replaced only in this local copy.
        /// </summary>
        private static void AddInParams(IDataBase db, string message, int i, RaldalinExtractStock item)
        {
            if (item.OriginalInfo != null && item.OriginalInfo.Length > 4000) item.OriginalInfo = ".......(字符串长度过长，无法存储)";
            db.AddInParam("OriginalInfo_" + i, item.OriginalInfo.IfNullOrEmpty("-"));
            if (message != null && message.Length > 4000) message = ".......(字符串长度过长，无法存储)";
            db.AddInParam("WarehouseNo_" + i, item.WarehouseNo);
            db.AddInParam("WarehouseName_" + i, item.WarehouseName);
            db.AddInParam("ErpProductNo_" + i, item.ErpProductNo);
            db.AddInParam("ErpProductName_" + i, item.ErpProductName);
            db.AddInParam("UnitName_" + i, item.UnitName);
            db.AddInParam("JobNumber_" + i, item.JobNumber.IfNullOrEmpty("-"));
            db.AddInParam("message_" + i, message.IfNullOrEmpty("-"));
        }

        /// <summary>
        /// A null list throws in Any(), and an empty one returns false. The mode is chosen from the
        /// first entry alone: a nonzero Id there treats the whole list as ids.
        /// </summary>
        public override bool DeleteRaldalinExtractStockInfo(IDataBase db, int shopId, List<RaldalinExtractDeleteStockInfo> deleInfos)
        {
            if (!deleInfos.Any())
            {
                return false;
            }

            var sql = $@" UPDATE  {dbName}RaldalinExtractStock SET IsSync=-1,UPDATETIME={getTimeFunction} where shopid={shopId}  ";

            if (deleInfos.FirstOrDefault().Id != 0)
            {
                // Ids are joined into the text as numbers, and the result of the single statement
                // is returned directly.
                sql += " and id in (" + string.Join(",", deleInfos.Select(n => n.Id)) + ")";
                return db.ExecSQL(sql);
            }

            //获取参数字符串的前缀
            var paramPreFix = db.GetParameterPrefix();
            // Keyed updates go in batches of 200. For example, 450 entries give batches of 200,
            // 200 and 50. A fourth, empty batch clears bol, and continue jumps to the loop test,
            // which ends the loop.
            var size = 200;
            var bol = true;
            var startIndex = 0;
            var sbSql = new StringBuilder();
            do
            {
                var tempDelInfos = deleInfos.Skip(startIndex * size).Take(size).ToList();
                if (tempDelInfos == null || !tempDelInfos.Any())
                {
                    bol = false;
                    continue;
                }
                var i = 0;
                //更新语句
                sbSql.Clear().Append("BEGIN ");
                foreach (var item in tempDelInfos)
                {
                    var paramName1 = $"{"ErpWarehouseId"}{i}";
                    var paramSign1 = paramPreFix + paramName1;
                    // The Erp warehouse fields are used when present, otherwise the plain
                    // warehouse fields.
                    db.AddInParam(paramName1, item.ErpWarehouseId ?? item.WarehouseId);
                    var paramName2 = $"{"ErpWarehouseNo"}{i}";
                    var paramSign2 = paramPreFix + paramName2;
                    db.AddInParam(paramName2, item.ErpWarehouseNo ?? item.WarehouseNo);
                    var paramName3 = $"{"ErpProductId"}{i}";
                    var paramSign3 = paramPreFix + paramName3;
                    db.AddInParam(paramName3, item.ErpProductId);
                    var paramName4 = $"{"ErpProductNo"}{i}";
                    var paramSign4 = paramPreFix + paramName4;
                    db.AddInParam(paramName4, item.ErpProductNo);
                    var paramName5 = $"{"JobNumber"}{i}";
                    var paramSign5 = paramPreFix + paramName5;
                    db.AddInParam(paramName5, item.JobNumber.IfNullOrEmpty("-"));
                    var paramName6 = $"{"OutFactoryDate"}{i}";
                    var paramSign6 = paramPreFix + paramName6;
                    db.AddInParam(paramName6, item.OutFactoryDate.IfNullOrEmpty("-"));
                    var paramName7 = $"{"UsefulEndDate"}{i}";
                    var paramSign7 = paramPreFix + paramName7;
                    db.AddInParam(paramName7, item.UsefulEndDate.IfNullOrEmpty("-"));
                    // As on the insert path, null or empty JobNumber and dates are replaced with
                    // "-", since an equality test against NULL matches no row in Oracle.
                    sbSql.Append($"{sql} and WarehouseId={paramSign1} and WarehouseNo = {paramSign2} and ErpProductId = {paramSign3} and ErpProductNo = {paramSign4} and JobNumber={paramSign5} and OutFactoryDate={paramSign6} and UsefulEndDate= {paramSign7} ; ");
                    i++;
                }

                //执行更新语句
                db.ExecSQL(sbSql.Append("END;").ToString());
                startIndex++;
            } while (bol);

            // The keyed path returns true once every batch has run, without checking how many rows
            // changed.
            return true;
        }
    }
}

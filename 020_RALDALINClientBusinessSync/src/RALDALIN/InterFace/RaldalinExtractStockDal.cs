/*
 * Writes extracted ERP stock rows into the RaldalinExtractStock table through an IDataBase
 * connection, and marks rows that are to be removed. AddRaldalinExtractStock loads the stored rows
 * for the incoming products and warehouses. It first has DeleteOldWrongData and
 * removeMutilErrorStock delete keys that are stored more than once. Then, inside one transaction,
 * it builds an INSERT or an UPDATE per item and runs them in batches of five. Rows are matched on
 * product id, warehouse id, job number, useful end date and out-factory date, trimmed and with
 * null read as empty. Subclasses can change the table prefix and the SQL time expression.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// RaldalinExtractStockDal
    /// </summary>
    public abstract class RaldalinExtractStockDal
    {
        /// <summary>
        /// Prefix placed directly before the table name in every statement; the empty default
        /// leaves the table name unqualified.
        /// </summary>
        protected virtual string dbName => "";

        /// <summary>
        /// SQL text embedded as-is for CreateTime and UpdateTime, so the database computes the time
        /// rather than the client.
        /// </summary>
        protected virtual string getTimeFunction => "GETDATE()";

        /// <summary>
        /// Only ever sets IsNeedPostZero to true, on the incoming item itself, when the stored row
        /// had ShareStatus 1 and the new item no longer needs sharing; it never clears the flag.
        /// </summary>
        protected void CheckIsPostRemove(RaldalinExtractStock stockDb, RaldalinExtractStock stockSave)
        {
            if (stockDb.ShareStatus == 1 && !stockSave.IsNeedShare)
            {
                stockSave.IsNeedPostZero = true;
            }
        }
        /// <summary>
        /// 添加抽取库存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="list"></param>
        /// <param name="isSync"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public virtual bool AddRaldalinExtractStock(IDataBase db, List<RaldalinExtractStock> list, int isSync, string message)
        {
            // A null or empty list returns false before any query or transaction is started.
            if (list == null || list.Count == 0)
            {
                return false;
            }
            StringBuilder sb = new StringBuilder();
            // Distinct ids feed the IN filters below; the shop filter uses the first item's
            // ShopId, so stored rows are only looked up in that shop.
            var productIds = list.Select(p => p.ErpProductId).Distinct().ToArray();
            var wareHouseIds = list.Select(p => p.WarehouseId).Distinct().ToArray();
            try
            {
                bool isSucc = false;
                List<RaldalinExtractStock> existRaldalinExtractStocks = db.GetEntityList<RaldalinExtractStock>($"select * from {dbName}RaldalinExtractStock where ErpProductID in ({productIds.ToJoinSqlString()})  and WarehouseId in ({wareHouseIds.ToJoinSqlString()}) and ShopId={list[0].ShopId}");
                int count = 0;
                // Runs before BeginTransaction, so its deletes are not undone by a later rollback.
                // Because it also removes duplicate keys from existRaldalinExtractStocks, those
                // items find no match below and are inserted as new rows.
                DeleteOldWrongData(db, list, existRaldalinExtractStocks);
                db.BeginTransaction();
                foreach (var item in list)
                {
                    // The same five-part key as the duplicate cleanup; a match means update, no
                    // match means insert.
                    var entity = existRaldalinExtractStocks != null ? existRaldalinExtractStocks.Where(p => p.ErpProductId.ToStringIfNull().Trim() == item.ErpProductId.ToStringIfNull().Trim() && p.WarehouseId.ToStringIfNull().Trim() == item.WarehouseId.ToStringIfNull().Trim() && p.JobNumber.ToStringIfNull().Trim() == item.JobNumber.ToStringIfNull().Trim() && p.UsefulEndDate.ToStringIfNull().Trim() == item.UsefulEndDate.ToStringIfNull().Trim() && p.OutFactoryDate.ToStringIfNull().Trim() == item.OutFactoryDate.ToStringIfNull().Trim()).FirstOrDefault() : null;
                    // Parameter names carry the running count, so several statements in one batch
                    // never share a name; OriginalInfo is always stored as "-".
                    db.AddInParam("OriginalInfo_" + count.ToString(), "-");
                    db.AddInParam("message_" + count.ToString(), message);
                    db.AddInParam("ErpProductNo_" + count.ToString(), item.ErpProductNo);
                    db.AddInParam("ErpProductName_" + count.ToString(), item.ErpProductName);
                    db.AddInParam("UnitName_" + count.ToString(), item.UnitName);
                    if (entity == null)
                    {
                        // Key and warehouse columns are bound only for inserts; updates leave them
                        // as stored.
                        db.AddInParam("WarehouseNo_" + count.ToString(), item.WarehouseNo);
                        db.AddInParam("WarehouseName_" + count.ToString(), item.WarehouseName);
                        db.AddInParam("JobNumber_" + count.ToString(), item.JobNumber);
                        db.AddInParam("WarehouseId_" + count.ToString(), item.WarehouseId.ToStringIfNull());
                        db.AddInParam("ErpProductId_" + count.ToString(), item.ErpProductId.ToStringIfNull());
                        db.AddInParam("UnitId_" + count.ToString(), item.UnitId.ToStringIfNull());
                        db.AddInParam("OutFactoryDate_" + count.ToString(), item.OutFactoryDate.ToStringIfNull());
                        db.AddInParam("UsefulEndDate_" + count.ToString(), item.UsefulEndDate.ToStringIfNull());
                        // ShopId, Qty, Price, isSync, ShareStatus and WarningType are written into
                        // the SQL text as literals, not as parameters, and a new row starts with
                        // SyncCount 1.
                        sb.Append($@"INSERT INTO   {dbName}RaldalinExtractStock (ShopId,WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,Qty,Price,UnitId,
                                                UnitName,JobNumber,OutFactoryDate,UsefulEndDate ,CreateTime,UpdateTime,IsSync,SyncCount,Message,OriginalInfo,ShareStatus,WarningType)
                                                        VALUES 
                                            ({item.ShopId},@WarehouseId_{count},@WarehouseNo_{count},@WarehouseName_{count},@ErpProductId_{count},@ErpProductNo_{count},@ErpProductName_{count},{item.Qty},{item.Price},@UnitId_{count},
                                            @UnitName_{count},@JobNumber_{count},@OutFactoryDate_{count},@UsefulEndDate_{count},{getTimeFunction},{getTimeFunction},{isSync},1, @message_{count}, @OriginalInfo_{count},{item.ShareStatus},{item.WarningType})");
                    }
                    else
                    {
                        // 之前已推送过商城而现在不需推送时，标记为推送0
                        CheckIsPostRemove(entity, item);
                        // Counts the writes of an existing row, e.g. a stored SyncCount of 3
                        // becomes 4; the value is also written back onto the incoming item.
                        item.SyncCount = entity.SyncCount + 1;
                        // Matched by the stored row's Id and ShopId; only quantity, price, names,
                        // unit name, status fields and timestamps change.
                        sb.Append($"UPDATE  {dbName}RaldalinExtractStock SET Qty = {item.Qty},UnitName = @UnitName_{count},Price = {item.Price},erpProductName=@ErpProductName_{count},erpProductNo=@ErpProductNo_{count},UpdateTime = {getTimeFunction},IsSync = {isSync},SyncCount = {item.SyncCount},Message = @message_{count},OriginalInfo = @OriginalInfo_{count},ShareStatus={item.ShareStatus},WarningType={item.WarningType}" + $" WHERE Id={entity.Id} and ShopId={entity.ShopId} ");
                    }
                    count++;
                    //满5个提交一次
                    if (count % 5 == 0)
                    {
                        // With 12 items, statements run after the 5th and 10th items, and the last
                        // 2 run after the loop; a failed batch rolls back everything in the
                        // transaction.
                        isSucc = db.ExecSQL(sb.ToString());//执行失败后，回滚并返回
                        if (!isSucc)
                        {
                            db.RollbackTransaction();
                            return isSucc;
                        }
                        // count is not reset, so parameter names stay unique across batches.
                        sb.Clear();
                    }
                }
                //执行剩下的sql提交
                if (!string.IsNullOrEmpty(sb.ToString()))
                {
                    isSucc = db.ExecSQL(sb.ToString());
                }
                // If no SQL runs, isSucc stays false, and the transaction is
                // rolled back and false returned.
                if (!isSucc)
                {
                    db.RollbackTransaction();
                    return isSucc;
                }
                // Reached only when the last executed batch succeeded; earlier failures have
                // already returned.
                db.CommitTransaction();
                return isSucc;
            }
            catch (Exception ex)
            {
                // Rolls back whatever batches ran, then rethrows the exception to the caller.
                db.RollbackTransaction();
                throw ex;
            }
        }
        /// <summary>
        /// For each incoming item, counts stored rows with the same five-part key and hands keys
        /// with more than one row to removeMutilErrorStock. After removal, later items with that
        /// key find no stored rows.
        /// </summary>
        protected virtual void DeleteOldWrongData(IDataBase db, List<RaldalinExtractStock> list, List<RaldalinExtractStock> extractStockList)
        {
            List<int> deleteIds = new List<int>();
            var ShopId = list.FirstOrDefault()?.ShopId;
            foreach (var model in list)
            {
                var wrongDataList = extractStockList != null ? extractStockList.Where(p => p.ErpProductId.ToStringIfNull().Trim() == model.ErpProductId.ToStringIfNull().Trim() &&
                p.WarehouseId.ToStringIfNull().Trim() == model.WarehouseId.ToStringIfNull().Trim() &&
                p.JobNumber.ToStringIfNull().Trim() == model.JobNumber.ToStringIfNull().Trim() &&
                p.UsefulEndDate.ToStringIfNull().Trim() == model.UsefulEndDate.ToStringIfNull().Trim() &&
                p.OutFactoryDate.ToStringIfNull().Trim() == model.OutFactoryDate.ToStringIfNull().Trim()) : null;
                if (extractStockList != null)
                {
                    extractStockList.Where(p => p.ErpProductId.ToStringIfNull().Trim() == model.ErpProductId.ToStringIfNull().Trim() &&
                p.WarehouseId.ToStringIfNull().Trim() == model.WarehouseId.ToStringIfNull().Trim()).FirstOrDefault();
                }
                // A single match or no match is left for AddRaldalinExtractStock to update or
                // insert.
                if (wrongDataList.Count() > 1)
                {
                    removeMutilErrorStock(db, extractStockList, model);
                }
                else
                {
                    var wrongData = wrongDataList.FirstOrDefault();
                }
            }
            if (deleteIds.Any())
            {
                db.ExecSQL($" DELETE FROM {dbName}RaldalinExtractStock WHERE ID IN ({string.Join(",", deleteIds)})");
            }
        }
        /// <summary>
        /// 移除多余的脏数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="extractStockList"></param>
        /// <param name="item"></param>
        protected virtual void removeMutilErrorStock(IDataBase db, List<RaldalinExtractStock> extractStockList, RaldalinExtractStock item)
        {
            // Unindexed parameter names suffice because each call runs a single statement.
            db.AddInParam("ErpProductId", item.ErpProductId.ToStringIfNull().Trim());
            db.AddInParam("WarehouseId", item.WarehouseId.ToStringIfNull().Trim());
            db.AddInParam("JobNumber", item.JobNumber.ToStringIfNull().Trim());
            db.AddInParam("UsefulEndDate", item.UsefulEndDate.ToStringIfNull().Trim());
            db.AddInParam("OutFactoryDate", item.OutFactoryDate.ToStringIfNull().Trim());
            // Every stored row with this key in the shop is deleted, not just the extras, so the
            // item is inserted again later as a single new row. Like the in-memory match below,
            // values are trimmed and null counts as empty.
            db.ExecSQL($" DELETE FROM {dbName}RaldalinExtractStock WHERE LTRIM(RTRIM(ISNULL(ErpProductId,'')))=@ErpProductId and LTRIM(RTRIM(ISNULL(WarehouseId,'')))=@WarehouseId and LTRIM(RTRIM(ISNULL(JobNumber,'')))=@JobNumber and LTRIM(RTRIM(ISNULL(UsefulEndDate,'')))=@UsefulEndDate and LTRIM(RTRIM(ISNULL(OutFactoryDate,'')))=@OutFactoryDate AND shopId={item.ShopId}");
            // Drops the same rows from the caller's in-memory list so the insert/update loop and
            // the remaining cleanup iterations no longer see them.
            extractStockList.RemoveAll(p => p.ErpProductId.ToStringIfNull().Trim() == item.ErpProductId.ToStringIfNull().Trim() &&
                                            p.WarehouseId.ToStringIfNull().Trim() == item.WarehouseId.ToStringIfNull().Trim() &&
                                            p.JobNumber.ToStringIfNull().Trim() == item.JobNumber.ToStringIfNull().Trim() &&
                                            p.UsefulEndDate.ToStringIfNull().Trim() == item.UsefulEndDate.ToStringIfNull().Trim() &&
                                            p.OutFactoryDate.ToStringIfNull().Trim() == item.OutFactoryDate.ToStringIfNull().Trim());
        }
        /// <summary>
        /// 将存在ERP而不存在信息记录的错误库存信息标记为删除(IsSync=-1)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="deleInfos"></param>
        /// <returns></returns>
        public virtual bool DeleteRaldalinExtractStockInfo(IDataBase db, int shopId, List<RaldalinExtractDeleteStockInfo> deleInfos)
        {
            // An empty list returns false without touching the database.
            if (!deleInfos.Any())
            {
                return false;
            }
            // Unlike AddRaldalinExtractStock, the timestamp is client local time written as a
            // string literal, not getTimeFunction.
            var updateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            var updateSql = $" UPDATE  {dbName}RaldalinExtractStock SET IsSync=-1,UPDATETIME='{updateTime}' where shopid={shopId}  ";
            // Only the first entry's Id decides the mode: when it is non-zero, every entry's Id
            // goes into one statement, e.g. Ids 4 and 9 give "and id in (4,9)".
            if (deleInfos.FirstOrDefault().Id != 0)
            {
                updateSql += " and id in (" + string.Join(",", deleInfos.Select(n => n.Id)) + ")";
                return db.ExecSQL(updateSql);
            }
            // The provider's prefix is prepended to form the placeholder used in the SQL text,
            // while AddInParam receives the bare name.
            var paramFix = db.GetParameterPrefix();
            // Pages of 200 entries, one ExecSQL per page: 450 entries run as 200, 200 and 50, and
            // the fourth page is empty and ends the loop.
            int limit = 200;
            bool hasAny = true;
            int pageIndex = 0;
            StringBuilder sb = new StringBuilder();
            do
            {
                var currentDeleInfos = deleInfos.Skip(pageIndex * limit).Take(limit).ToList();
                if (currentDeleInfos == null || !currentDeleInfos.Any())
                {
                    hasAny = false;
                    break;
                }
                // The index restarts on each page, so parameter names repeat from page to page.
                int index = 0;
                sb.Clear();
                foreach (var item in currentDeleInfos)
                {
                    //ERP可能没有返回仓库ID和仓库编号，用公共仓库ID替换
                    var paramWarehouseId = $"{nameof(item.ErpWarehouseId)}{index}";
                    var warehouseId = paramFix + paramWarehouseId;
                    db.AddInParam(paramWarehouseId, item.ErpWarehouseId ?? item.WarehouseId);
                    var paramWarehouseNo = $"{nameof(item.ErpWarehouseNo)}{index}";
                    var warehouseNo = paramFix + paramWarehouseNo;
                    db.AddInParam(paramWarehouseNo, item.ErpWarehouseNo ?? item.WarehouseNo);
                    var paramProductId = $"{nameof(item.ErpProductId)}{index}";
                    var productId = paramFix + paramProductId;
                    db.AddInParam(paramProductId, item.ErpProductId);
                    var paramProductNo = $"{nameof(item.ErpProductNo)}{index}";
                    var productNo = paramFix + paramProductNo;
                    db.AddInParam(paramProductNo, item.ErpProductNo);
                    var paramJobNumber = $"{nameof(item.JobNumber)}{index}";
                    var jobNumber = paramFix + paramJobNumber;
                    db.AddInParam(paramJobNumber, item.JobNumber);
                    var paramOutFactoryDate = $"{nameof(item.OutFactoryDate)}{index}";
                    var outFactoryDate = paramFix + paramOutFactoryDate;
                    db.AddInParam(paramOutFactoryDate, item.OutFactoryDate);
                    var paramUsefulEndDate = $"{nameof(item.UsefulEndDate)}{index}";
                    var usefulEndDate = paramFix + paramUsefulEndDate;
                    db.AddInParam(paramUsefulEndDate, item.UsefulEndDate);
                    // One UPDATE per entry, on the shop filter plus all seven columns, compared
                    // with plain equality without the trimming and null-to-empty handling used
                    // when adding stock.
                    sb.AppendLine(updateSql+ $" and WarehouseId={warehouseId} and WarehouseNo = {warehouseNo} and ErpProductId = {productId} and ErpProductNo = {productNo} and JobNumber={jobNumber} and OutFactoryDate={outFactoryDate} and UsefulEndDate= {usefulEndDate} ;");
                    index++;
                }
                // The result of each page is not checked; once paging ends, the method returns
                // true.
                db.ExecSQL(sb.ToString());
                pageIndex++;
            }
            while (hasAny);
            return true;
        }

    }
}

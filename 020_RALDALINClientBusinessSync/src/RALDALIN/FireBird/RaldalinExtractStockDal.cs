/*
 * Upserts a batch of ERP stock rows for one shop into RaldalinExtractStock. It reads the existing
 * rows for the batch's products and warehouses once, passes the incoming and existing lists to
 * DeleteOldWrongData, then walks the batch inside a transaction, building an INSERT or an UPDATE
 * for each item. Each statement is executed as soon as it is built, and the first false result
 * rolls back everything written so far. The return value is the outcome of the last statement, and
 * any exception rolls back and is rethrown.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.RALDALIN.FireBird
{
    public class RaldalinExtractStockDal : InterFace.RaldalinExtractStockDal
    {
        public override bool AddRaldalinExtractStock(IDataBase db, List<RaldalinExtractStock> list, int isSync, string message)
        {

            // A null list returns false, while an empty list gets past this check and fails at
            // list[0] inside the try, so the catch rolls back and rethrows.
            if (list == null)
            {
                return false;
            }

            StringBuilder strSql = new StringBuilder();

            // The distinct ids only narrow the lookup, because the matching below also compares
            // job number and dates.
            string[] arrProductIds = list.Select(p => p.ErpProductId).Distinct().ToArray();

            string[] arrWarehouseIds = list.Select(p => p.WarehouseId).Distinct().ToArray();

            try
            {
                bool result = false;

                // The lookup filters on the first item's ShopId only, so every item in one call
                // should belong to that shop.
                string strSelectRaldalinExtractStockSql = string.Format(@"select * from RaldalinExtractStock where ErpProductID in
                            ({0})  and WarehouseId in ({1}) and ShopId={2}",
                                                                    arrProductIds.ToJoinSqlString(), arrWarehouseIds.ToJoinSqlString(), list[0].ShopId);

                DataTable dtEntry = db.GetDataTable(strSelectRaldalinExtractStockSql);

                List<RaldalinExtractStock> listEntry = dtEntry == null ? null : dtEntry.ToEntitiyList<RaldalinExtractStock>();


                int iSysccessCount = 0;
                //清理错误数据
                DeleteOldWrongData(db, list, listEntry);
                // DeleteOldWrongData runs before BeginTransaction, so its work lies outside the
                // transaction that the rollbacks below undo.
                db.BeginTransaction();
                foreach (RaldalinExtractStock item in list)
                {

                    // An item matches an existing row when product id, warehouse id, job number,
                    // useful end date and factory date are all equal as trimmed strings, with null
                    // counting as "", so " 12" matches "12" and a null JobNumber matches an empty
                    // one.
                    RaldalinExtractStock existsEntry = listEntry == null ? null : listEntry.Where(p => p.ErpProductId.ToStringIfNull("").Trim() == item.ErpProductId.ToStringIfNull("").Trim()
                                        && p.WarehouseId.ToStringIfNull("").Trim() == item.WarehouseId.ToStringIfNull("").Trim()
                                        && p.JobNumber.ToStringIfNull("").Trim() == item.JobNumber.ToStringIfNull("").Trim()
                                        && p.UsefulEndDate.ToStringIfNull("").Trim() == item.UsefulEndDate.ToStringIfNull("").Trim()
                                        && p.OutFactoryDate.ToStringIfNull("").Trim() == item.OutFactoryDate.ToStringIfNull("").Trim()
                                   ).FirstOrDefault();

                    // Every parameter name carries the item's index as a suffix, so the first item
                    // binds @message_0 and @WarehouseId_0 and names never clash between items.
                    db.AddInParam("OriginalInfo_" + iSysccessCount, "");
                    db.AddInParam("message_" + iSysccessCount, message ?? "");

                    db.AddInParam("ErpProductNo_" + iSysccessCount, item.ErpProductNo ?? "");
                    db.AddInParam("ErpProductName_" + iSysccessCount, item.ErpProductName ?? "");
                    db.AddInParam("UnitName_" + iSysccessCount, item.UnitName ?? "");

                    if (existsEntry == null)
                    {
                        db.AddInParam("WarehouseNo_" + iSysccessCount, item.WarehouseNo ?? "");
                        db.AddInParam("WarehouseName_" + iSysccessCount, item.WarehouseName ?? "");
                        db.AddInParam("JobNumber_" + iSysccessCount, item.JobNumber ?? "");
                        db.AddInParam("WarehouseId_" + iSysccessCount, item.WarehouseId ?? "");
                        db.AddInParam("ErpProductId_" + iSysccessCount, item.ErpProductId ?? "");
                        db.AddInParam("UnitId_" + iSysccessCount, item.UnitId.ToStringIfNull(""));
                        db.AddInParam("OutFactoryDate_" + iSysccessCount, item.OutFactoryDate.ToStringIfNull(""));
                        db.AddInParam("UsefulEndDate_" + iSysccessCount, item.UsefulEndDate.ToStringIfNull(""));


                        // New rows come from SELECT ... FROM RDB$DATABASE, Firebird's one-row
                        // system table, and start at SyncCount 1, while ShopId, Qty, Price and
                        // isSync go into the SQL text instead of parameters.
                        strSql.AppendLine(string.Format(@"
                                            INSERT INTO  RaldalinExtractStock (ShopId,WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,Qty,Price,UnitId,UnitName,JobNumber,OutFactoryDate,UsefulEndDate ,CreateTime,UpdateTime,IsSync,SyncCount,""MESSAGE"",OriginalInfo)
                                            SELECT {0},@WarehouseId_{1},@WarehouseNo_{2},@WarehouseName_{3},@ErpProductId_{4},@ErpProductNo_{5},@ErpProductName_{6},{7},{8},@UnitId_{9},@UnitName_{10},@JobNumber_{11},@OutFactoryDate_{12},@UsefulEndDate_{13},current_timestamp,current_timestamp,{14},1, @message_{15}, @OriginalInfo_{16}  FROM RDB$DATABASE;",
                                                                                item.ShopId
                                                                                , iSysccessCount
                                                                                , iSysccessCount
                                                                                , iSysccessCount
                                                                                , iSysccessCount
                                                                                , iSysccessCount
                                                                                , iSysccessCount
                                                                                , item.Qty
                                                                                , item.Price
                                                                                , iSysccessCount
                                                                                , iSysccessCount
                                                                                , iSysccessCount
                                                                                , iSysccessCount
                                                                                , iSysccessCount
                                                                                , isSync
                                                                                , iSysccessCount
                                                                                , iSysccessCount));
                    }
                    else  //存在更新
                    {
                        // CheckIsPostRemove is given the stored row and the incoming item before
                        // the stored SyncCount is raised by one, for example from 2 to 3.
                        CheckIsPostRemove(existsEntry, item);
                        item.SyncCount = existsEntry.SyncCount + 1;
                        // The update leaves warehouse, job number and dates as they are, since
                        // those make up the match key, and targets the stored row by Id and
                        // ShopId.
                        strSql.AppendLine(string.Format(@"UPDATE RaldalinExtractStock SET ErpProductNo=@ErpProductNo_{0},UnitName=@UnitName_{1},ErpProductName=@ErpProductName_{2},Qty = {3},Price = {4},UpdateTime = current_timestamp,IsSync = {5},SyncCount = {6},""MESSAGE"" = @message_{7},OriginalInfo = @OriginalInfo_{8} WHERE Id={9} and ShopId={10} ;",
                                                                           iSysccessCount
                                                                           , iSysccessCount
                                                                           , iSysccessCount
                                                                           , item.Qty
                                                                           , item.Price
                                                                           , isSync
                                                                           , item.SyncCount
                                                                           , iSysccessCount
                                                                           , iSysccessCount
                                                                           , existsEntry.Id
                                                                           , existsEntry.ShopId));

                    }

                    iSysccessCount++;

                    // x % 1 is 0 for every integer, so each statement runs as soon as it is built,
                    // followed by a 10 ms pause, and the buffer is cleared after each success.
                    if (iSysccessCount % 1 == 0) {
                        result = db.ExecSQL(strSql.ToString());
                        System.Threading.Thread.Sleep(10);

                        if (!result)
                        {
                            // A false result rolls back everything written so far in this batch
                            // and returns false.
                            db.RollbackTransaction();
                            return result;
                        }
                        strSql.Clear();
                    }


                }

                // Because the buffer is cleared after every statement, it is empty here, and
                // result keeps the value of the last statement executed.
                if (!string.IsNullOrEmpty(strSql.ToString())) {
                    result = db.ExecSQL(strSql.ToString());
                }

                if (!result)
                {
                    db.RollbackTransaction();
                    return result;
                }

                // The commit is reached only when every statement returned true.
                db.CommitTransaction();
                return result;
            }
            catch(Exception ex)
            {
                // Any exception, including one from the lookup before the transaction opened,
                // triggers a rollback and is rethrown to the caller.
                db.RollbackTransaction();
                throw ex;
            }



        }

    }
}

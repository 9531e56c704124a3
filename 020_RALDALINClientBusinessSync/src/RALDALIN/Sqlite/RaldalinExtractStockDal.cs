/*
 * Saves a batch of extracted stock rows into the SQLite RaldalinExtractStock table, inserting new
 * rows and updating matched ones. AddRaldalinExtractStock loads the stored rows for the batch's
 * product and warehouse ids. DeleteOldWrongData then uses removeMutilErrorStock to purge every key
 * that has several stored rows, both in the database and in the loaded list. A row matches when
 * product id, warehouse id, job number, useful end date and out-factory date agree after trimming,
 * with null taken as empty. AddInParams binds per-row parameters named with a numeric suffix, so
 * one command can carry many rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Sqlite
{
    /// <summary>
    /// SQLite variant of the stock data layer; its SQL relies on SQLite's IFNULL and TRIM.
    /// </summary>
    public class RaldalinExtractStockDal : InterFace.RaldalinExtractStockDal
    {

        protected override string getTimeFunction
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Runs before the insert/update split. A key stored more than once is cleared, so the
        /// incoming item for that key is inserted afresh instead of updating one of the duplicates.
        /// </summary>
        protected override void DeleteOldWrongData(IDataBase db, List<RaldalinExtractStock> list, List<RaldalinExtractStock> extractStockList)
        {
            List<int> deleteIdList = new List<int>();
            foreach (RaldalinExtractStock item in list)
            {
                //先判断数据库里面是否存在多条这样的数据
                if ((extractStockList != null ? extractStockList.Where(p => p.ErpProductId.ToStringIfNull("").Trim() == item.ErpProductId.ToStringIfNull("").Trim()
                     && p.WarehouseId.ToStringIfNull("").Trim() == item.WarehouseId.ToStringIfNull("").Trim()
                     && p.JobNumber.IfNull("").Trim() == item.JobNumber.IfNull("").Trim()
                     && p.UsefulEndDate.IfNull("").Trim() == item.UsefulEndDate.IfNull("").Trim()
                     && p.OutFactoryDate.IfNull("").Trim() == item.OutFactoryDate.IfNull("").Trim()) : null).Count() > 1)
                {
                    // Example: two stored rows share product P1, warehouse W1 and the same job
                    // number and dates. Both are deleted here, so the later loop finds no match
                    // for that item and inserts it as a single new row.
                    this.removeMutilErrorStock(db, extractStockList, item);
                }
                else if (extractStockList != null)
                {
                    extractStockList.Where(p => p.ErpProductId.ToStringIfNull("").Trim() == item.ErpProductId.ToStringIfNull("").Trim()
                        && p.WarehouseId.ToStringIfNull("").Trim() == item.WarehouseId.ToStringIfNull("").Trim()).FirstOrDefault();
                }
            }
            if (deleteIdList.Any())
            {
                db.ExecSQL(" DELETE  " + dbName + "RaldalinExtractStock WHERE ID IN (" + string.Join(",", deleteIdList) + ")");
            }
        }

        /// <summary>
        /// 删除错误的库存数据
        /// </summary>
        protected override void removeMutilErrorStock(IDataBase db, List<RaldalinExtractStock> extractStockList, RaldalinExtractStock item)
        {
            // The key values are bound as parameters, while the shop id is placed in the SQL text.
            // Only rows of the item's own shop are deleted.
            db.AddInParam("ErpProductId", item.ErpProductId.ToStringIfNull("").Trim());
            db.AddInParam("WarehouseId", item.WarehouseId.ToStringIfNull("").Trim());
            db.AddInParam("JobNumber", item.JobNumber.IfNull("").Trim());
            db.AddInParam("UsefulEndDate", item.UsefulEndDate.IfNull("").Trim());
            db.AddInParam("OutFactoryDate", item.OutFactoryDate.IfNull("").Trim());
            //先删除数据库里面这些有问题的数据
            db.ExecSQL($" DELETE FROM {dbName}RaldalinExtractStock WHERE TRIM(IFNULL(ErpProductId,''))=@ErpProductId and TRIM(IFNULL(WarehouseId,''))=@WarehouseId and TRIM(IFNULL(JobNumber,''))=@JobNumber and TRIM(IFNULL(UsefulEndDate,''))=@UsefulEndDate and TRIM(IFNULL(OutFactoryDate,''))=@OutFactoryDate AND shopId={item.ShopId}");
            // The SQL delete above and this in-memory removal both compare trimmed values, with
            // null counted as empty.
            extractStockList.RemoveAll(p => p.ErpProductId.ToStringIfNull("").Trim() == item.ErpProductId.ToStringIfNull("").Trim()
                  && p.WarehouseId.ToStringIfNull("").Trim() == item.WarehouseId.ToStringIfNull("").Trim()
                  && p.JobNumber.IfNull("").Trim() == item.JobNumber.IfNull("").Trim()
                  && p.UsefulEndDate.IfNull("").Trim() == item.UsefulEndDate.IfNull("").Trim()
                  && p.OutFactoryDate.IfNull("").Trim() == item.OutFactoryDate.IfNull("").Trim());
        }

        /// <summary>
        /// Returns false when the list is null or any statement throws. This method opens no
        /// transaction, so statements that ran before a failure stay applied. Every row written in
        /// one call gets the same timestamp, isSync flag and message.
        /// </summary>
        public override bool AddRaldalinExtractStock(IDataBase db, List<RaldalinExtractStock> list, int isSync, string message)
        {
            // Taken once, so CreateTime and UpdateTime are identical text values for all rows of
            // the batch.
            string datetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            if (list == null)
                return false;
            StringBuilder strSql = new StringBuilder();
            #region 插入数据

            //查询当前ERPCODE,仓库ID的所有数据
            string[] erpcodes = list.Select(p => p.ErpProductId).Distinct().ToArray();

            string[] warehouseIds = list.Select(p => p.WarehouseId).Distinct().ToArray();

            // The query uses only list[0].ShopId, so the batch is treated as belonging to one
            // shop. Filtering product ids and warehouse ids separately can load pairings that are
            // not in the batch. The five-key match below simply never selects those.
            List<RaldalinExtractStock> extractStockList = db.GetEntityList<RaldalinExtractStock>(string.Format("select * from {0}RaldalinExtractStock where ErpProductID in ({1})  and WarehouseId in ({2}) and ShopId={3}",
                  dbName, erpcodes.ToJoinSqlString(), warehouseIds.ToJoinSqlString(), list[0].ShopId));
            //删除错误数据
            this.DeleteOldWrongData(db, list, extractStockList);

            List<RaldalinExtractStock> insertStockList = new List<RaldalinExtractStock>();

            List<RaldalinExtractStock> updateStockList = new List<RaldalinExtractStock>();

            // This loop must come after DeleteOldWrongData has pruned extractStockList. Otherwise
            // a row just deleted could still be chosen as an update target.
            foreach (RaldalinExtractStock item in list)
            {
                RaldalinExtractStock returnData = extractStockList != null ? extractStockList.Where(p => p.ErpProductId.ToStringIfNull("").Trim() == item.ErpProductId.ToStringIfNull("").Trim()
                   && p.WarehouseId.ToStringIfNull("").Trim() == item.WarehouseId.ToStringIfNull("").Trim()
                   && p.JobNumber.IfNull("").Trim() == item.JobNumber.IfNull("").Trim()
                   && p.UsefulEndDate.IfNull("").Trim() == item.UsefulEndDate.IfNull("").Trim()
                   && p.OutFactoryDate.IfNull("").Trim() == item.OutFactoryDate.IfNull("").Trim()).FirstOrDefault() : null;
                if (returnData == null)
                {
                    insertStockList.Add(item);
                }
                else
                {
                    CheckIsPostRemove(returnData, item);
                    // The stored Id is copied onto the incoming item so the UPDATE below targets
                    // that existing row.
                    item.Id = returnData.Id;
                    updateStockList.Add(item);
                }
            }
            try
            {
                if (insertStockList.Any())
                {
                    int i = 0;

                    // All new rows go into one multi-row INSERT. Text fields are passed through
                    // numbered parameters. Ids are inlined with single quotes doubled, and numbers
                    // are inlined as they are.
                    strSql.Append($@"INSERT INTO   {dbName}RaldalinExtractStock (ShopId,WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,Qty,Price,UnitId,
                                                UnitName,JobNumber,OutFactoryDate,UsefulEndDate ,CreateTime,UpdateTime,IsSync,SyncCount,Message,OriginalInfo,ShareStatus,WarningType)
                               values");
                    foreach (RaldalinExtractStock item in insertStockList)
                    {

                        // i keeps each row's parameter names distinct. For example, the third row
                        // binds @WarehouseNo_2 and @message_2.
                        AddInParams(db, message, i, item);
                        // Each VALUES group ends with a comma that TrimEnd strips before
                        // execution, so three rows become (...),(...),(...). New rows start with
                        // SyncCount 1.
                        strSql.Append($@" ({item.ShopId},'{item.WarehouseId.IfNull("").Replace("'", "''")}',@WarehouseNo_{i},@WarehouseName_{i},'{item.ErpProductId.IfNull("").Replace("'", "''")}',@ErpProductNo_{i},@ErpProductName_{i},{item.Qty},{item.Price},'{item.UnitId.IfNull("").Replace("'", "''")}',
                                            @UnitName_{i},@JobNumber_{i},@OutFactoryDate_{i},@UsefulEndDate_{i},'{datetime}','{datetime}',{isSync},1, @message_{i}, @OriginalInfo_{i},{item.ShareStatus},{item.WarningType}),");
                        i++;
                    }
                    //插入数据
                    db.ExecSQL(strSql.TrimEnd(",").ToString());
                }


                strSql.Clear();
                if (updateStockList.Any())
                {
                    int i = 0;
                    foreach (RaldalinExtractStock item in updateStockList)
                    {
                        // Each update is a separate statement, so the builder is cleared for every
                        // row, and the parameter numbering restarts at 0.
                        strSql.Clear();
                        AddInParams(db, message, i, item);
                        item.SyncCount = item.SyncCount + 1; //手动增加同步字段
                        // The SyncCount written is the incoming item's count plus one. ShopId in
                        // the WHERE clause restricts the update to the item's shop.
                        strSql.Append($"UPDATE  {dbName}RaldalinExtractStock SET erpProductName=@ErpProductName_{i},UnitName=@UnitName_{i},erpProductNo=@ErpProductNo_{i},Qty = {item.Qty},Price = {item.Price},UpdateTime = '{datetime}',IsSync = {isSync},SyncCount = {item.SyncCount},Message = @message_{i},OriginalInfo = @OriginalInfo_{i},ShareStatus={item.ShareStatus},WarningType={item.WarningType} ")
                            .Append($"WHERE Id={item.Id} and ShopId={item.ShopId} ");
                        db.ExecSQL(strSql.ToString());
                        i++;
                    }
                }

            }
            catch (Exception)
            {
                // Any database error ends the batch with false, and the exception itself is
                // discarded.
                return false;
            }
            #endregion

            return true;
        }

        /// <summary>
        /// Binds the nine per-row parameters with suffix i. An OriginalInfo longer than 4000
        /// characters is replaced by a fixed placeholder on the item itself, so the item keeps the
        /// placeholder afterwards. An over-long message is replaced only in this local copy, so the
        /// check repeats on every call.
        /// </summary>
        private static void AddInParams(IDataBase db, string message, int i, RaldalinExtractStock item)
        {
            if (item.OriginalInfo != null && item.OriginalInfo.Length > 4000)
                item.OriginalInfo = ".......(字符串长度过长，无法存储)";
            db.AddInParam("OriginalInfo_" + i.ToString(), item.OriginalInfo);
            if (message != null && message.Length > 4000)
                message = ".......(字符串长度过长，无法存储)";
            db.AddInParam("WarehouseNo_" + i.ToString(), item.WarehouseNo);
            db.AddInParam("WarehouseName_" + i.ToString(), item.WarehouseName);
            db.AddInParam("ErpProductNo_" + i.ToString(), item.ErpProductNo);
            db.AddInParam("ErpProductName_" + i.ToString(), item.ErpProductName);
            db.AddInParam("OutFactoryDate_" + i.ToString(), item.OutFactoryDate);
            db.AddInParam("UsefulEndDate_" + i.ToString(), item.UsefulEndDate);
            db.AddInParam("UnitName_" + i.ToString(), item.UnitName);
            // JobNumber and message are bound as empty text when null. The other values are bound
            // exactly as they are.
            db.AddInParam("JobNumber_" + i.ToString(), item.JobNumber.IfNull(""));
            db.AddInParam("message_" + i.ToString(), message.IfNull(""));
        }
    }
}

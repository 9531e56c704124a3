/*
 * Records one row per refund download batch for a shop in RaldalinRefundBillJobbatch. A batch
 * stores its time window, its item count and, later, its success, failure and already-existing
 * counts. Add returns the new batch ID. UpdateDataCount and UpdateDownData take that ID to fill in
 * counts afterwards, and GetLastJob reads back the most recent batch that had data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;

using RALDALIN.Client.Infrastructure.Extension;


namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    public abstract class RaldalinRefundBillJobbatchDal
    {
        /// <summary>
        /// The window bounds are sent as "yyyy-MM-dd HH:mm:ss" strings, so sub-second precision is
        /// dropped. Example: 2:05:09.750 PM is stored as "… 14:05:09".
        /// </summary>
        public virtual int Add(IDataBase db,int shopID,DateTime begin,DateTime End,int DataCount)
        {
            db.AddInParam("ShopId",shopID);
            db.AddInParam("BeginTime", begin.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("EndTime", End.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("DataCount", DataCount);
            string sql = @"insert into RaldalinRefundBillJobbatch(
                                ShopId,
                                BeginTime,
                                EndTime,
                                DataCount
                            ) values (
                                @ShopId,
                                @BeginTime,
                                @EndTime,
                                @DataCount
                            );select @@IDENTITY;";
            // The scalar from select @@IDENTITY becomes the new batch ID, with 0 when it is null.
            int result = db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
            return result;

        }

        public virtual bool UpdateDataCount(IDataBase db,int Id,int dataCount)
        {
            string sql = "update RaldalinRefundBillJobbatch set DataCount=@dataCount where Id=@Id";
            db.AddInParam("dataCount", dataCount);
            db.AddInParam("Id", Id);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Writes the three outcome counters for a batch in one statement, overwriting earlier
        /// values rather than adding to them.
        /// </summary>
        public virtual bool UpdateDownData(IDataBase db, int Id, int successCount,int failCount,int existCount)
        {
            string sql = "update RaldalinRefundBillJobbatch set successCount=@successCount,failCount=@failCount,existCount=@existCount where Id=@Id";
            db.AddInParam("successCount", successCount);
            db.AddInParam("failCount", failCount);
            db.AddInParam("existCount", existCount);
            db.AddInParam("Id", Id);
            return db.ExecSQL(sql);
        }

        public virtual RaldalinRefundBillJobbatch GetLastJob(IDataBase db,int shopID)
        {
            // Batches with DataCount 0 are skipped, so this finds the newest window that actually
            // returned refunds for the shop.
            string sql = @"select top 1 ID,BeginTime,EndTime,DataCount from RaldalinRefundBillJobbatch where DataCount>0 and ShopId=@ShopId order by ID desc;";
            db.AddInParam("ShopId", shopID);
            DataTable dt = db.GetDataTable(sql);
            // Null means the shop has no qualifying batch yet, and callers must handle that before
            // reading BeginTime or EndTime.
            if (dt == null || dt.Rows.Count == 0)
                return null;
            return dt.ToEntity<RaldalinRefundBillJobbatch>();
        }

        public virtual List<RaldalinRefundBillJobbatch> GetList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddInParam("ShopId", shopID);
            string sql = "select * from RaldalinRefundBillJobbatch where ShopId=@ShopId";
            // The shop filter sits inside a derived table aliased y, so the paging helper can
            // treat the filtered rows as one table and sort them by y.Id descending.
            db.AddSelect("(" + sql + ") y", "y.ID");
            db.PageSize = pageSize;
            db.SortColumnNames = "y.Id desc";
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinRefundBillJobbatch>();
        }
    }
}

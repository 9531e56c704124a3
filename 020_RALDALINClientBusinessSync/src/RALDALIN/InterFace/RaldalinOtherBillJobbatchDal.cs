/*
 * Records download batches of other bills per shop and bill type, and reads them back. Add inserts
 * a batch row and returns its new ID. UpdateDataCount and UpdateDownData then use that ID to fill
 * in the row count and the success, fail and existing counters. GetLastJob finds the newest batch
 * that held data, and GetList pages through all batches for a shop and type, newest first. Each
 * method registers its parameters on the passed db object before it runs the SQL, so parameter
 * names must match the @ names in the statement.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;
namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    public abstract class RaldalinOtherBillJobbatchDal
    {
        /// <summary>
        /// 添加下载批次
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="BillType"></param>
        /// <param name="begin"></param>
        /// <param name="End"></param>
        /// <param name="DataCount"></param>
        /// <returns></returns>
        public virtual int Add(IDataBase db, int shopID, EOtherBill BillType, DateTime begin
                                , DateTime End, int DataCount)
        {
            // BillType is stored as the enum name string, the same form that GetLastJob and
            // GetList filter on, so rows written here match those queries.
            db.AddInParam("ShopId", shopID);
            db.AddInParam("BillType", BillType.ToString());
            // Times are sent as text with whole seconds, so any milliseconds in begin and End are
            // not stored.
            db.AddInParam("BeginTime", begin.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("EndTime", End.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("DataCount", DataCount);
            // The insert and select @@IDENTITY run in one batch, so the scalar returned is the
            // identity value just generated, which is the batch ID later passed to the update
            // methods.
            string sql = @"insert into RaldalinOtherBillJobbatch(
                                ShopId,
                                BillType,
                                BeginTime,
                                EndTime,
                                DataCount
                            ) values (
                                @ShopId,
                                @BillType,
                                @BeginTime,
                                @EndTime,
                                @DataCount
                            );select @@IDENTITY;";
            return db.ExecSQLReturnObj(sql).ToInt32IfNull();

        }
        /// <summary>
        /// 更新下载数据量
        /// </summary>
        /// <param name="db"></param>
        /// <param name="Id"></param>
        /// <param name="dataCount"></param>
        /// <returns></returns>
        public virtual bool UpdateDataCount(IDataBase db, int Id, int dataCount)
        {
            // Only DataCount changes here. A batch added with DataCount 0 and raised later becomes
            // visible to GetLastJob, which skips batches with no data.
            string sql = @"update [RaldalinOtherBillJobbatch] set DataCount=@dataCount where Id=@Id";
            db.AddInParam("dataCount", dataCount);
            db.AddInParam("Id", Id);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 更新下载数据成功失败
        /// </summary>
        /// <param name="db"></param>
        /// <param name="Id"></param>
        /// <param name="successCount"></param>
        /// <param name="failCount"></param>
        /// <param name="existCount"></param>
        /// <returns></returns>
        public virtual bool UpdateDownData(IDataBase db, int Id, int successCount, int failCount, int existCount)
        {
            // The three counters are overwritten, not added to, so callers pass totals for the
            // whole batch.
            string sql = @"update [RaldalinOtherBillJobbatch] set successCount=@successCount,failCount=@failCount,existCount=@existCount where Id=@Id";
            db.AddInParam("successCount", successCount);
            db.AddInParam("failCount", failCount);
            db.AddInParam("existCount", existCount);
            db.AddInParam("Id", Id);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取一个店铺最后的批次(有数据的)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        public virtual RaldalinOtherBillJobbatch GetLastJob(IDataBase db, int shopID, EOtherBill billType)
        {
            // DataCount>0 with top 1 ordered by ID desc picks the newest batch that downloaded
            // something. For example, with batch 7 holding 5 rows and batch 8 holding 0, batch 7
            // is returned.
            string sql = @"select top 1 ID,BeginTime,EndTime,DataCount from RaldalinOtherBillJobbatch where DataCount>0 and ShopId=@ShopId and BillType=@BillType order by ID desc;";
            db.AddInParam("ShopId", shopID);
            db.AddInParam("BillType", billType.ToString());
            DataTable dt = db.GetDataTable(sql);
            // Null means the shop has no batch with data for this bill type.
            if (dt == null || dt.Rows.Count == 0) return null;
            return dt.ToEntity<RaldalinOtherBillJobbatch>();
        }

        /// <summary>
        /// 得到批次结果
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="billType"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public virtual List<RaldalinOtherBillJobbatch> GetList(IDataBase db, int shopID, EOtherBill billType
                        , int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddInParam("ShopId", shopID);
            db.AddInParam("BillType", billType.ToString());
            string sql = @"select * from RaldalinOtherBillJobbatch where ShopId=@ShopId and BillType=@BillType";
            // The filtered query is wrapped as derived table y for the paging helper, with y.ID
            // named as its column and sorting on y.Id descending.
            db.AddSelect("(" + sql + ") y", "y.ID");
            db.PageSize = pageSize;
            db.SortColumnNames = "y.Id desc";
            // The page is chosen by pageCurrent, and the helper reports the total row count and
            // page count through the out parameters.
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinOtherBillJobbatch>();
        }
    }
}

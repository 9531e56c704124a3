/*
 * Records each payment download run per shop in RaldalinPaymentJobbatch. Add opens a batch with
 * its time window and returns its Id, then UpdateDataCount and UpdateDownData fill in how many
 * rows came down and their success, fail and exist counts. GetLastJob finds the latest batch that
 * carried data, and GetList pages through a shop's batches.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    public abstract class RaldalinPaymentJobbatchDal
    {
        public RaldalinPaymentJobbatchDal() { }
       
        public virtual int Add(IDataBase db,int shopID, DateTime begin, DateTime End, int DataCount)
        {
            string sqlInsertJobBatch = "insert into RaldalinPaymentJobbatch(BeginTime, EndTime, DataCount,shopID) values(@BeginTime, @EndTime, @DataCount, @shopID);";
            sqlInsertJobBatch += "select @@IDENTITY;";
            db.AddInParam("BeginTime", begin.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("EndTime", End.ToString("yyyy-MM-dd HH:mm:ss"));
            db.AddInParam("DataCount", DataCount);
            db.AddInParam("shopID", shopID);
            return db.ExecSQLReturnObj(sqlInsertJobBatch).ToInt32IfNull();
        }

        public virtual bool UpdateDataCount(IDataBase db,int Id,int dataCount)
        {
            string sql = "update RaldalinPaymentJobbatch set DataCount=@dataCount where Id=@Id";
            db.AddInParam("dataCount", dataCount);
            db.AddInParam("Id", Id);
            return db.ExecSQL(sql);
        }


        /// <summary>
        /// Writes all three result counts in one update; each call overwrites the earlier values
        /// instead of adding to them.
        /// </summary>
        public virtual bool UpdateDownData(IDataBase db,int Id, int successCount, int failCount, int existCount)
        {
            string sql = "update RaldalinPaymentJobbatch set successCount=@successCount,failCount=@failCount,existCount=@existCount where Id=@Id";
            db.AddInParam("successCount", successCount);
            db.AddInParam("failCount", failCount);
            db.AddInParam("existCount", existCount);
            db.AddInParam("Id", Id);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Skips batches with DataCount 0, so a run that found nothing never becomes the last job,
        /// and returns null when the shop has no batch with data. Only ID, BeginTime, EndTime and
        /// DataCount are read.
        /// </summary>
        public virtual RaldalinPaymentJobbatch GetLastJob(IDataBase db,int shopID)
        {
            string sql = "select top(1) ID,BeginTime,EndTime,DataCount from RaldalinPaymentJobbatch where DataCount>0 and shopID=@shopID order by ID desc;";
            db.AddInParam("shopID", shopID);
            DataTable dt = db.GetDataTable(sql);

            if (dt == null || dt.Rows.Count == 0) { return null; }

            return dt.ToEntity<RaldalinPaymentJobbatch>();
        }

        /// <summary>
        /// The shop filter goes through AddInWhere with the id as text; the three result counts are
        /// selected without the p prefix.
        /// </summary>
        public virtual List<RaldalinPaymentJobbatch> GetList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount) {
            db.AddSelect("RaldalinPaymentJobbatch p ", "p.ID");
            db.ColumnNames = "p.ID,p.BeginTime,p.EndTime,p.DataCount, failCount, successCount,existCount ";
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            db.AddInWhere("p.shopID", shopID.ToString());
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinPaymentJobbatch>();

        }
    }
}

/*
 * Records incremental job batches per shop and reports which batch was the last to carry data. Add
 * inserts a batch row with its time window and count and returns the new id. GetLastJob reads the
 * newest batch with DataCount above zero, and GetList pages a shop's batches newest first.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using System; 
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
   public class RaldalinOrderJobbatchDal : InterFace.RaldalinOrderJobbatchDal
    {
        public override int Add(IDataBase db, int shopID, DateTime begin, DateTime End, int DataCount)
        {
            // Times are written as quoted yyyy-MM-dd HH:mm:ss text, so sub-second precision is
            // lost.
            string sql = string.Format(@"insert into RaldalinOrderJobbatch(BeginTime, EndTime, DataCount,shopID) values 
                            ('{0}', '{1}', {2},{3})
                            RETURNING id;",
                                        begin.ToString("yyyy-MM-dd HH:mm:ss"),
                                        End.ToString("yyyy-MM-dd HH:mm:ss"),
                                        DataCount, shopID);
             // The id produced by RETURNING id is converted with ToInt32IfNull, passing 0.
             return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
        }

        /// <summary>
        /// 获取最后记录数大于0的某商店记录
        /// </summary>
        public override RaldalinOrderJobbatch GetLastJob(IDataBase db, int shopID)
        {
            // Batches with DataCount 0 are skipped, so a run that found nothing never becomes the
            // last job. Ordering by ID desc with limit 1 picks the newest remaining batch.
            string sql = @"select ID,BeginTime,EndTime,DataCount from RaldalinOrderJobbatch where DataCount>0 and shopID=@shopID order by ID desc limit 1;";
            db.AddInParam("shopID", shopID); 
            var dt = db.GetDataTable(sql);
            // A missing table or no matching row gives null, so callers must handle a shop that
            // has no such batch yet.
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
             
            return dt.ToEntity<RaldalinOrderJobbatch>();
        }

        public override List<RaldalinOrderJobbatch> GetList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            string sql = string.Format(@"select p.ID,p.BeginTime,p.EndTime,p.DataCount, failCount, successCount,existCount from RaldalinOrderJobbatch p where p.shopID={0}", shopID);

            // Wrapped as derived table y and paged by ID, newest first; existCount is listed as
            // well.
            db.AddSelect("(" + sql + ") y", "y.ID");
            db.PageSize = pageSize;
            db.SortColumnNames = "y.Id desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinOrderJobbatch>();
        }
    }
} 

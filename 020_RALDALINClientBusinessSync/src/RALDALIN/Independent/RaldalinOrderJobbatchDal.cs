/*
 * Tracks incremental download batches per shop. Add creates a row holding the time window and the
 * expected data count, and returns its id. UpdateDataCount and UpdateDownData fill in counts by
 * that id as the download proceeds. GetLastJob finds the latest batch that had data, and GetList
 * pages a shop's batches newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    public class RaldalinOrderJobbatchDal : Business.Sync.RALDALIN.InterFace.RaldalinOrderJobbatchDal
    {
        /// <summary>
        /// 新增批次
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="begin"></param>
        /// <param name="End"></param>
        /// <param name="DataCount"></param>
        /// <returns></returns>
        public override int Add(IDataBase db, int shopID, DateTime begin, DateTime End, int DataCount)
        {
            // All four values are formatted into the text inside quotes, including DataCount and
            // shopID. The times use 24-hour yyyy-MM-dd HH:mm:ss.
            string sql = string.Format("insert into {0}RaldalinOrderJobbatch(BeginTime, EndTime, DataCount,shopID) values('{1}', '{2}', '{3}','{4}');", "raldalin_sys_data..", begin.ToString("yyyy-MM-dd HH:mm:ss"), End.ToString("yyyy-MM-dd HH:mm:ss"), DataCount, shopID);
            sql += "select @@IDENTITY;";
            // The select @@IDENTITY appended to the batch makes the new id the scalar result,
            // which is converted with ToInt32IfNull(0).
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
        }

        /// <summary>
        /// 更新获取的数据量
        /// </summary>
        /// <param name="db"></param>
        /// <param name="Id"></param>
        /// <param name="dataCount"></param>
        /// <returns></returns>
        public override bool UpdateDataCount(IDataBase db, int Id, int dataCount)
        {
            string sql = "update raldalin_sys_data..RaldalinOrderJobbatch set DataCount=@dataCount where Id=@Id";
            db.AddInParam("dataCount", dataCount);
            db.AddInParam("Id", Id);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 下载数据后进行数量更新
        /// </summary>
        /// <param name="db"></param>
        /// <param name="Id"></param>
        /// <param name="successCount">成功计算</param>
        /// <param name="failCount">失败计算</param>
        /// <returns></returns>
        public override bool UpdateDownData(IDataBase db, int Id, int successCount, int failCount, int existCount)
        {
            // Overwrites all three counters at once, so callers pass final totals rather than
            // increments; existCount is stored alongside success and failure.
            string sql = "update raldalin_sys_data..RaldalinOrderJobbatch set successCount=@successCount,failCount=@failCount,existCount=@existCount where Id=@Id";
            db.AddInParam("successCount", successCount);
            db.AddInParam("failCount", failCount);
            db.AddInParam("existCount", existCount);
            db.AddInParam("Id", Id);
            return db.ExecSQL(sql);
        }



        /// <summary>
        /// 获取最近一次批次
        /// </summary>
        public override RaldalinOrderJobbatch GetLastJob(IDataBase db, int shopID)
        {
            // Only ID, the time window and DataCount are selected, so the returned entity's count
            // fields other than DataCount are not filled from the row.
            string sql = "select top(1) ID,BeginTime,EndTime,DataCount from raldalin_sys_data..RaldalinOrderJobbatch where DataCount>0 and shopID=@shopID order by ID desc;";
            db.AddInParam("shopID", shopID);
            var dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt.ToEntity<RaldalinOrderJobbatch>();
            }

        }

        public override List<RaldalinOrderJobbatch> GetList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect("raldalin_sys_data..RaldalinOrderJobbatch p ", "p.ID");
            // Unlike the full-batch list, this one also returns existCount.
            db.ColumnNames = "p.ID,p.BeginTime,p.EndTime,p.DataCount, failCount, successCount,existCount ";
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            db.AddInWhere("p.shopID", shopID.ToString());
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinOrderJobbatch>();
        }
    }
}

/*
 * Tracks incremental order download batches per shop in RaldalinOrderJobbatch. Add opens a batch
 * with its time window and returns the new Id. UpdateDataCount and UpdateDownData then fill in the
 * totals by that Id. GetLastJob finds the newest batch that found data, and GetList pages the
 * batch history of a shop.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.RALDALIN.IndependentMySql
{
    public class RaldalinOrderJobbatchDal : InterFace.RaldalinOrderJobbatchDal
    {
        /// <summary>
        /// Inserts a batch row with the window formatted as "yyyy-MM-dd HH:mm:ss" and the values
        /// written into the SQL as quoted literals, and returns the new Id.
        /// </summary>
        public override int Add(Client.Infrastructure.DataBase.IDataBase db, int shopID, DateTime begin, DateTime End, int DataCount)
        {
            string sql = string.Format("insert into {0}RaldalinOrderJobbatch(BeginTime, EndTime, DataCount,shopID) values('{1}', '{2}', '{3}','{4}');",
                "raldalin_sys_data.",
                begin.ToString("yyyy-MM-dd HH:mm:ss"),
                End.ToString("yyyy-MM-dd HH:mm:ss"),
                DataCount, shopID);

            // Appending select last_insert_Id() makes ExecSQLReturnObj return the new Id. The
            // result goes through ToInt32IfNull with 0 as the fallback.
            sql += "select last_insert_Id();";
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
        }


        public override bool UpdateDataCount(IDataBase db, int Id, int dataCount)
        {
            string strSql = "update raldalin_sys_data.RaldalinOrderJobbatch set DataCount=@dataCount where Id=@Id";
            db.AddInParam("dataCount", dataCount);
            db.AddInParam("Id", Id);
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// Writes the result counts of a batch once the download has run, overwriting any earlier
        /// values.
        /// </summary>
        public override bool UpdateDownData(IDataBase db, int Id, int successCount, int failCount, int existCount)
        {
            string strSql = "update raldalin_sys_data.RaldalinOrderJobbatch set successCount=@successCount,failCount=@failCount,existCount=@existCount where Id=@Id";
            db.AddInParam("successCount", successCount);
            db.AddInParam("failCount", failCount);
            db.AddInParam("existCount", existCount);
            db.AddInParam("Id", Id);
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// Returns the newest batch of a shop that recorded data, or null when none exists.
        /// </summary>
        public override RaldalinOrderJobbatch GetLastJob(IDataBase db, int shopID)
        {
            // Batches with DataCount 0 are skipped: with rows ID 5 (count 0) and ID 4 (count 12),
            // row 4 is returned.
            string strSql = "select ID,BeginTime,EndTime,DataCount from raldalin_sys_data.RaldalinOrderJobbatch where DataCount>0 and shopID=@shopID order by ID desc limit 1;";
            db.AddInParam("shopID", shopID);
            var dt = db.GetDataTable(strSql);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt.ToEntity<RaldalinOrderJobbatch>();
            }
        }

        /// <summary>
        /// Pages the batches of a shop with the newest Id first, including existCount, which the
        /// full-batch list does not select.
        /// </summary>
        public override List<RaldalinOrderJobbatch> GetList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect("raldalin_sys_data.RaldalinOrderJobbatch p ", "p.ID");
            db.ColumnNames = "p.ID,p.BeginTime,p.EndTime,p.DataCount, failCount, successCount,existCount ";
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            db.AddInWhere("p.shopID", shopID.ToString());
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinOrderJobbatch>();
        }
    }
}

/*
 * Stores per-shop summary rows for full order download batches in RaldalinOrderFullJobbatch,
 * holding the time window and the data, success and fail counts. Insert creates a row and returns
 * its Id, Update later overwrites only the three counts by that Id, and GetList pages rows for one
 * shop.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN.IndependentMySql
{
    public class RaldalinOrderFullJobbatchDal : InterFace.RaldalinOrderFullJobbatchDal
    {
        /// <summary>
        /// Values are formatted straight into the SQL text rather than passed as parameters, with
        /// the dates written in "yyyy-MM-dd HH:mm:ss" form so MySQL reads them as datetimes.
        /// </summary>
        public override int Insert(IDataBase db, RaldalinOrderFullJobbatch model)
        {
            string sql = string.Format(@"insert into {0}RaldalinOrderFullJobbatch(
                                                    ShopId, 
                                                    BeginTime, 
                                                    EndTime, 
                                                    DataCount, 
                                                    SuccessCount, 
                                                    FailCount
                                        ) values (
                                                    {1}, 
                                                    '{2}', 
                                                    '{3}',
                                                    {4},
                                                    {5},
                                                    {6}
                                                    );select last_insert_Id();",
                "raldalin_sys_data.",
                model.ShopId,
                model.BeginTime.ToString("yyyy-MM-dd HH:mm:ss"),
                model.EndTime.ToString("yyyy-MM-dd HH:mm:ss"),
                model.DataCount,
                model.SuccessCount,
                model.FailCount);

            // The trailing select last_insert_Id() makes the batch return the new row Id, which
            // GetInt32 hands back to the caller for later Update calls.
            return db.GetInt32(sql);
        }

        /// <summary>
        /// Changes only the counts, so the shop and time window set by Insert stay fixed. The
        /// result is whatever ExecSQL returns.
        /// </summary>
        public override bool Update(IDataBase db, RaldalinOrderFullJobbatch model)
        {
            string sql = string.Format(@"update {0}RaldalinOrderFullJobbatch  set DataCount={1},SuccessCount={2},FailCount={3} where Id={4};",
                "raldalin_sys_data.",
                model.DataCount,
                model.SuccessCount,
                model.FailCount,
                model.Id);

            return db.ExecSQL(sql);
        }


        /// <summary>
        /// Pages the batch rows of one shop with the newest Id first.
        /// </summary>
        public override List<RaldalinOrderFullJobbatch> GetList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect("raldalin_sys_data.RaldalinOrderFullJobbatch p ", "p.ID");
            db.ColumnNames = "p.ID,p.BeginTime,p.EndTime,p.DataCount, failCount, successCount ";
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            db.AddInWhere("p.shopID", shopID.ToString());
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinOrderFullJobbatch>();
        }
    }
}

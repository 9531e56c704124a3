/*
 * Stores one row per full-sync batch for a shop and lists those rows. Insert formats the shop,
 * time window and the three counts straight into the SQL text and returns the new identity. Update
 * later rewrites the counts for that Id. GetList returns one page of a shop's batches, newest
 * first.
 */
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.RALDALIN.Independent
{
    public class RaldalinOrderFullJobbatchDal : Business.Sync.RALDALIN.InterFace.RaldalinOrderFullJobbatchDal
    {
        public override int Insert(IDataBase db, RaldalinOrderFullJobbatch model)
        {
            // The times are quoted strings in 24-hour yyyy-MM-dd HH:mm:ss form, so 2:05 pm becomes
            // 14:05:00. The numbers are inserted unquoted, and select @@IDENTITY makes GetInt32
            // return the new id.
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
                                                    );select @@IDENTITY;",
                                        "raldalin_sys_data..", 
                                        model.ShopId, 
                                        model.BeginTime.ToString("yyyy-MM-dd HH:mm:ss"),
                                        model.EndTime.ToString("yyyy-MM-dd HH:mm:ss"),
                                        model.DataCount,
                                        model.SuccessCount,
                                        model.FailCount
                                      );
            return db.GetInt32(sql);
        }

        /// <summary>
        /// Changes only DataCount, SuccessCount and FailCount. ShopId and the time window keep
        /// their inserted values. The row is chosen by model.Id, so the id returned by Insert must
        /// be set on the model first.
        /// </summary>
        public override bool Update(IDataBase db, RaldalinOrderFullJobbatch model)
        {
            string sql = string.Format(@"update {0}RaldalinOrderFullJobbatch  set DataCount={1},SuccessCount={2},FailCount={3} where Id={4};",
                                        "raldalin_sys_data..", 
                                        model.DataCount,
                                        model.SuccessCount,
                                        model.FailCount,
                                        model.Id
                                      );
            return db.ExecSQL(sql);
        }

        public override List<RaldalinOrderFullJobbatch> GetList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            db.AddSelect("raldalin_sys_data..RaldalinOrderFullJobbatch p ", "p.ID");
            // failCount and successCount are selected without the p. alias; this works because the
            // query reads from a single table.
            db.ColumnNames = "p.ID,p.BeginTime,p.EndTime,p.DataCount, failCount, successCount ";
            db.PageSize = pageSize;
            // Ordering by descending Id lists the most recently inserted batch first.
            db.SortColumnNames = "p.Id desc";
            db.AddInWhere("p.shopID", shopID.ToString());
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinOrderFullJobbatch>();
        }
    }
}

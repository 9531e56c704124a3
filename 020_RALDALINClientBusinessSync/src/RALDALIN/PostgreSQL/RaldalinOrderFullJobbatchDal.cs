/*
 * Stores and lists full-run job batch records per shop. Insert writes the shop, time window, data
 * count, success count and fail count into RaldalinOrderFullJobbatch and reads back the new id.
 * GetList pages a shop's batches newest first through the paging settings on db.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
   public class RaldalinOrderFullJobbatchDal : InterFace.RaldalinOrderFullJobbatchDal
   {
       public override int Insert(IDataBase db, RaldalinOrderFullJobbatch model)
        {
            // Values are formatted into the SQL text rather than bound. The two times are rendered
            // as quoted yyyy-MM-dd HH:mm:ss strings, so fractions of a second are dropped; for
            // example, 10:15:30.750 is stored as 10:15:30.
            string sql = string.Format(
                            @"insert into RaldalinOrderFullJobbatch(
                                                    ShopId, 
                                                    BeginTime, 
                                                    EndTime, 
                                                    DataCount, 
                                                    SuccessCount, 
                                                    FailCount
                                        ) values (
                                                    {0}, 
                                                    '{1}', 
                                                    '{2}',
                                                    {3},
                                                    {4},
                                                    {5}
                                                    ) RETURNING id;",
                                        model.ShopId,
                                        model.BeginTime.ToString("yyyy-MM-dd HH:mm:ss"),
                                        model.EndTime.ToString("yyyy-MM-dd HH:mm:ss"),
                                        model.DataCount,
                                        model.SuccessCount,
                                        model.FailCount);
                                  
            // RETURNING id makes the statement yield the new row's id, which GetInt32 reads.
            return db.GetInt32(sql);
        }

        public override List<RaldalinOrderFullJobbatch> GetList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // failCount and successCount are selected so each batch's outcome appears beside its
            // window and DataCount.
            string sql = string.Format(
                            @"select p.ID,p.BeginTime,p.EndTime,p.DataCount, failCount, successCount
                            from RaldalinOrderFullJobbatch p 
                            where p.shopID={0}", shopID);

            // The query becomes derived table y, keyed and sorted by y.ID descending, so the most
            // recent batch lands on page one.
            db.AddSelect("(" + sql + ") y", "y.ID");
            db.PageSize = pageSize;
            db.SortColumnNames = "y.ID desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinOrderFullJobbatch>();
        }
   }
} 

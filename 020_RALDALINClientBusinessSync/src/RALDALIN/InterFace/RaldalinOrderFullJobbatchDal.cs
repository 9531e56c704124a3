/*
 * Stores and reads RaldalinOrderFullJobbatch rows, each holding a shop's time range with data,
 * success and fail counts. Insert writes a row and returns its new Id, Update later rewrites the
 * three counts on that Id, and GetList pages the shop's rows newest first.
 */
using System.Collections.Generic;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
    /// <summary>
    /// 数据访问类:RaldalinOrderFullJobbatch
    /// </summary>
    public abstract class RaldalinOrderFullJobbatchDal
    {
        #region  BasicMethod
        /// <summary>
        /// 插入一个QctOrderFullJobbatch对象
        /// </summary>
        /// <returns></returns>
        public virtual int Insert(IDataBase db, RaldalinOrderFullJobbatch model)
        {
            // Values are formatted straight into the SQL text, with both times written as
            // year-month-day hour:minute:second text. The trailing select @@IDENTITY lets GetInt32
            // return the Id of the new row.
            string strSql = string.Format(@"insert into RaldalinOrderFullJobbatch(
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
                                                    );select @@IDENTITY;", model.ShopId, model.BeginTime.ToString("yyyy-MM-dd HH:mm:ss"), model.EndTime.ToString("yyyy-MM-dd HH:mm:ss"),
                model.DataCount, model.SuccessCount, model.FailCount);

            return db.GetInt32(strSql);
        }
        /// <summary>
        /// 更新一个QctOrderFullJobbatch对象
        /// </summary>
        /// <returns></returns>
        public virtual bool Update(IDataBase db, RaldalinOrderFullJobbatch model)
        {
            // Only the three counters change, while ShopId and the time range stay as inserted.
            // The row is chosen by model.Id, so the model must carry the Id that Insert returned.
            string strSql = string.Format("update RaldalinOrderFullJobbatch  set DataCount={0},SuccessCount={1},FailCount={2} where Id={3};",
                                            model.DataCount, model.SuccessCount, model.FailCount, model.Id);
            return db.ExecSQL(strSql);
        }
        /// <summary>
        /// 下载记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public virtual List<RaldalinOrderFullJobbatch> GetList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // Pages the shop's rows with the highest Id first; only the listed columns are
            // selected, and ShopId is not among them.
            db.AddSelect("RaldalinOrderFullJobbatch p ", "p.ID");
            db.ColumnNames = "p.ID,p.BeginTime,p.EndTime,p.DataCount, failCount, successCount ";
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            db.AddInWhere("p.shopID", shopID.ToString());
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinOrderFullJobbatch>();
        }


        #endregion  BasicMethod
    }
}

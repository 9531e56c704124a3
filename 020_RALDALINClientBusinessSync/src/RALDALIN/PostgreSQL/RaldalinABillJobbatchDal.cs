/*
 * Records and reads sync job batches in RaldalinABillJobbatch, one row per time window per shop.
 * Add stores a window and its record count and returns the new id, GetLastJob finds the newest
 * batch that had data, and GetList pages a shop's batches with their fail, success and exist
 * counts.
 */
namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
    using global::RALDALIN.Client.Business.Sync.RALDALIN.InterFace;
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Model;
    using System;
    using System.Collections.Generic;

    public class RaldalinABillJobbatchDal : RALDALIN.InterFace.RaldalinABillJobbatchDal
    {
        /// <summary>
        /// Times are formatted as yyyy-MM-dd HH:mm:ss, dropping fractions of a second; the
        /// RETURNING result is read through ToInt32IfNull with 0 as the fallback.
        /// </summary>
        public override int Add(IDataBase db, int shopID, DateTime begin, DateTime End, int DataCount)
        {
            var sql = $"insert into RaldalinABillJobbatch(BeginTime, EndTime, DataCount,shopID) values('" +
                $"{begin.ToString("yyyy-MM-dd HH:mm:ss")}', '" +
                $"{End.ToString("yyyy-MM-dd HH:mm:ss")}', {DataCount}, {shopID}) RETURNING id;";
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
        }
        /// <summary>
        /// Batches with DataCount 0 are skipped, so this is the newest batch that fetched at least
        /// one record; null when the shop has none.
        /// </summary>
        public override RaldalinABillJobbatch GetLastJob(IDataBase db, int shopID)
        {
            var sql = $"select ID,BeginTime,EndTime,DataCount from RaldalinABillJobbatch where DataCount>0 and shopID=@shopID order by ID desc limit 1;";
            db.AddInParam("shopID", shopID);
            var dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return dt.ToEntity<RaldalinABillJobbatch>();
        }

        public override List<RaldalinABillJobbatch> GetList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            var sql = $@"select p.ID,p.BeginTime,p.EndTime,p.DataCount, failCount, successCount,existCount
                            from RaldalinABillJobbatch p
                            where p.shopID={shopID}";
            db.AddSelect($"({sql}) y", "y.ID");
            db.PageSize = pageSize;
            db.SortColumnNames = "y.ID desc";
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinABillJobbatch>();
        }

    }
}

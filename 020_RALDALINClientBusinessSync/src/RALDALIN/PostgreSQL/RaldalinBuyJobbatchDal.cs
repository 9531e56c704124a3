/*
 * Records sync batch runs per shop in RaldalinBuyJobbatch: their time window and record count. Add
 * stores a batch. GetLastJob fetches the newest batch that found data. GetList pages all of a
 * shop's batches, newest Id first.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN.PostgreSQL
{
    public class RaldalinBuyJobbatchDal : InterFace.RaldalinBuyJobbatchDal
    {
        /// <summary>
        /// The times are formatted as yyyy-MM-dd HH:mm:ss literals directly into the SQL text.
        /// Returns the new Id, or 0 through ToInt32IfNull when none is returned.
        /// </summary>
        public override int Add(IDataBase db, int shopID, DateTime begin, DateTime End, int DataCount)
        {
            string strSql = string.Format("insert into RaldalinBuyJobbatch(BeginTime, EndTime, DataCount,shopID) values('{0}', '{1}', {2},{3})", begin.ToString("yyyy-MM-dd HH:mm:ss"), End.ToString("yyyy-MM-dd HH:mm:ss"), DataCount, shopID);
            strSql += "RETURNING id;";
            return db.ExecSQLReturnObj(strSql).ToInt32IfNull(0);
        }

        /// <summary>
        /// Batches with DataCount 0 are skipped, so an empty run never becomes the last job.
        /// Returns null when no batch qualifies.
        /// </summary>
        public override RaldalinBuyJobbatch GetLastJob(IDataBase db, int shopID)
        {
            string strSql = "select ID,BeginTime,EndTime,DataCount from RaldalinBuyJobbatch where DataCount>0 and shopID=@shopID order by ID desc limit 1;";
            db.AddInParam("shopID", shopID);
            var dt = db.GetDataTable(strSql);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return dt.ToEntity<RaldalinBuyJobbatch>();
        }

        public override List<RaldalinBuyJobbatch> GetList(IDataBase db, int shopID,
            int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // failCount, successCount and existCount are selected here but are not set by Add.
            string selectSql = string.Format(@"select p.ID,p.BeginTime,p.EndTime,p.DataCount, failCount, successCount,existCount
                            from RaldalinBuyJobbatch p
                            where p.shopID={0}", shopID);

            db.AddSelect("(" + selectSql + ") y", "y.ID");
            db.PageSize = pageSize;
            db.SortColumnNames = "y.Id desc";
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinBuyJobbatch>();
        }
    }
}

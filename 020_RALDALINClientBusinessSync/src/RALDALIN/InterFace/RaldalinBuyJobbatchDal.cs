/*
 * Records each download batch of orders for a shop in RaldalinBuyJobbatch. Add inserts the time
 * window and row count and returns the new id, UpdateDataCount and UpdateDownData fill in counts
 * afterwards, and GetLastJob and GetList read batches back. GetLastJob skips batches whose
 * DataCount is not positive, so a run that recorded no rows is never returned as the last one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
	/// <summary>
	/// Êý¾Ý·ÃÎÊÀà:RaldalinBuyJobbatch
	/// </summary>
	public abstract class RaldalinBuyJobbatchDal
	{
		public RaldalinBuyJobbatchDal()
		{}

		/// <summary>
		/// ÔöÇ¿Ò»ÌõÊý¾Ý
		/// </summary>
		public virtual int Add(IDataBase db, int shopID,DateTime begin,DateTime End,int DataCount)
		{
            // The values are formatted straight into the SQL text. Dates use the fixed pattern
            // yyyy-MM-dd HH:mm:ss, so seconds are kept and fractions of a second are dropped.
            String sql = String.Format("insert into RaldalinBuyJobbatch(BeginTime, EndTime, DataCount,shopID) values('{0}', '{1}', '{2}','{3}');",
                begin.ToString("yyyy-MM-dd HH:mm:ss"),
                End.ToString("yyyy-MM-dd HH:mm:ss"),
                DataCount,
                shopID
                );
            sql += "select @@IDENTITY;";
            // A null or non-numeric identity result becomes 0.
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
		}

        /// <summary>
        /// ¸üÐÂÊýÖµ
        /// </summary>
        /// <param name="db"></param>
        /// <param name="Id"></param>
        /// <param name="dataCount"></param>
        /// <returns></returns>
        public virtual Boolean UpdateDataCount(IDataBase db, int Id, int dataCount)
        {
            String sql = "update RaldalinBuyJobbatch set DataCount=@dataCount where Id=@Id";
            db.AddInParam("dataCount", dataCount);
            db.AddInParam("Id", Id);
            return db.ExecSQL(sql);
        }

        public virtual Boolean UpdateDownData(IDataBase db, int Id, int successCount, int failCount, int existCount)
        {
            String sql = "update RaldalinBuyJobbatch set successCount=@successCount,failCount=@failCount,existCount=@existCount where Id=@Id";
            db.AddInParam("successCount", successCount);
            db.AddInParam("failCount", failCount);
            db.AddInParam("existCount",existCount); 
            db.AddInParam("Id", Id);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// »ñÈ¡×îºóÒ»´Î
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public virtual RaldalinBuyJobbatch GetLastJob(IDataBase db, int shopID)
        {
            // Picks the newest batch (highest ID) for the shop that has a positive DataCount.
            String sql = "select top(1) ID,BeginTime,EndTime,DataCount from RaldalinBuyJobbatch where DataCount>0 and shopID=@shopID order by ID desc;";
            db.AddInParam("shopID", shopID);
            DataTable dt = db.GetDataTable(sql);
            // When no batch matches, the method returns null, so callers must handle that case.
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return dt.ToEntity<RaldalinBuyJobbatch>();

        }

		/// <summary>
		/// »ñµÃÊý¾ÝÁÐ±í
		/// </summary>
		public virtual List<RaldalinBuyJobbatch> GetList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
		{
            db.AddSelect("RaldalinBuyJobbatch p ", "p.ID");
            // The listing also returns the success, fail and exist counts that UpdateDownData
            // writes, which GetLastJob does not read.
            db.ColumnNames = "p.ID,p.BeginTime,p.EndTime,p.DataCount, failCount, successCount,existCount ";
            db.PageSize = pageSize;
            db.SortColumnNames = "p.Id desc";
            db.AddInWhere("p.shopID", shopID.ToString());
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinBuyJobbatch>();
		}
	}
}

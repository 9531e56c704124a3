/*
 * Records each bill download batch per shop in RaldalinABillJobbatch. Add opens a batch with its
 * time window and returns its Id. UpdateDataCount and UpdateDownData later fill in the totals for
 * that Id, and GetLastJob and GetList read batches back.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
	public abstract class RaldalinABillJobbatchDal
	{
		public RaldalinABillJobbatchDal()
		{
		}

		/// <summary>
		/// The times are written into the statement as "yyyy-MM-dd HH:mm:ss" text. The identity
		/// from the trailing select is returned, or 0 when it is null.
		/// </summary>
		public virtual int Add(IDataBase db, int shopID, DateTime begin, DateTime End, int DataCount)
		{
			string sql = string.Format("insert into RaldalinABillJobbatch(BeginTime, EndTime, DataCount,shopID) values('{0}', '{1}', '{2}','{3}');", new object[]
			{
				begin.ToString("yyyy-MM-dd HH:mm:ss"),
				End.ToString("yyyy-MM-dd HH:mm:ss"),
				DataCount,
				shopID
			});
			sql += "select @@IDENTITY;";
			return ObjectExtensions.ToInt32IfNull(db.ExecSQLReturnObj(sql), 0);
		}

		public virtual bool UpdateDataCount(IDataBase db, int Id, int dataCount)
		{
			string sql = "update RaldalinABillJobbatch set DataCount=@dataCount where Id=@Id";
			db.AddInParam("dataCount", dataCount);
			db.AddInParam("Id", Id);
			return db.ExecSQL(sql);
		}

		/// <summary>
		/// Stores the success, failure and already-existing totals for a batch, overwriting any
		/// earlier values.
		/// </summary>
		public virtual bool UpdateDownData(IDataBase db, int Id, int successCount, int failCount, int existCount)
		{
			string sql = "update RaldalinABillJobbatch set successCount=@successCount,failCount=@failCount,existCount=@existCount where Id=@Id";
			db.AddInParam("successCount", successCount);
			db.AddInParam("failCount", failCount);
			db.AddInParam("existCount", existCount);
			db.AddInParam("Id", Id);
			return db.ExecSQL(sql);
		}

		/// <summary>
		/// Returns the newest batch for the shop whose DataCount is above 0, or null when there is
		/// none.
		/// </summary>
		public virtual RaldalinABillJobbatch GetLastJob(IDataBase db, int shopID)
		{
			string sql = "select top(1) ID,BeginTime,EndTime,DataCount from RaldalinABillJobbatch where DataCount>0 and shopID=@shopID order by ID desc;";
			db.AddInParam("shopID", shopID);
			System.Data.DataTable dataTable = db.GetDataTable(sql);
			RaldalinABillJobbatch result;
			if (dataTable == null || dataTable.Rows.Count == 0)
			{
				result = null;
			}
			else
			{
				result = DataTableExtensions.ToEntity<RaldalinABillJobbatch>(dataTable);
			}
			return result;
		}

		/// <summary>
		/// Pages one shop's batches newest Id first, including the three result totals.
		/// </summary>
		public virtual List<RaldalinABillJobbatch> GetList(IDataBase db, int shopID, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
		{
			db.AddSelect("RaldalinABillJobbatch p ", "p.ID");
			db.ColumnNames = "p.ID,p.BeginTime,p.EndTime,p.DataCount, failCount, successCount,existCount ";
			db.PageSize = pageSize;
			db.SortColumnNames = "p.Id desc";
			db.AddInWhere("p.shopID", shopID.ToString());
			return DataTableExtensions.ToEntitiyList<RaldalinABillJobbatch>(db.GetResultToTable(pageCurrent, out rowCount, out pageCount));
		}
	}
}

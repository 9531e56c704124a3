/*
 * Keeps a per-shop log in QCTABillLog of how each bill (payNo) fared when it was synced, and lists
 * that log back in pages. addLog builds a row from a payment item and calls Add. Add asks Exist
 * for a current row with the same shop and payNo, ignoring status 3 rows. It then either bumps
 * that row through UpdateSyncCount or inserts a new one. Status 1 counts as success: addLog first
 * clears status 2 and 3 rows, GetSuccessList shows only status 1 and GetFailList shows every other
 * status. Each method binds its parameters on the caller's IDataBase and runs its SQL through that
 * same object.
 */
using RALDALIN.Client.Business.Sync.ERP.Version;
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
	public abstract class QCTABillLogDal
	{
		public QCTABillLogDal()
		{
		}

		/// <summary>
		/// Returns the Id of the row it touched. Example: a first failure for payNo P1 in shop 7
		/// inserts a row with syncCount 1. A second call finds that row through Exist, overwrites
		/// its status and desc, and raises syncCount to 2. If the only earlier row has status 3,
		/// Exist ignores it and a second row is inserted.
		/// </summary>
		public virtual int Add(IDataBase db, QCTABillLog model)
		{
			int existingId = this.Exist(db, model);
			int result;
			int newId;
			if (existingId > 0)
			{
				this.UpdateSyncCount(db, existingId, model);
				result = existingId;
			}
			else
			{
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
				stringBuilder.Append("insert into QCTABillLog(");
				stringBuilder.Append("payNo,ErpPayNO,status,content,[desc],createTime,JobbatchId,shopID,syncCount,updateTime)");
				stringBuilder.Append(" values (");
				// syncCount starts at 1 and updateTime comes from the database clock, while
				// createTime is the local time bound below.
				stringBuilder.Append("@payNo,@ErpPayNO,@status,@content,@desc,@createTime,@JobbatchId,@shopID,1,GETDATE())");
				// The appended select returns the new identity; a null result is mapped to 0
				// instead of an Id.
				stringBuilder.Append(";select @@IDENTITY");
				db.AddInParam("payNo", model.payNo);
				db.AddInParam("ErpPayNO", model.ErpPayNO);
				db.AddInParam("status", model.status);
				db.AddInParam("content", model.content);
				db.AddInParam("desc", model.desc);
				db.AddInParam("createTime", DateTime.Now);
				db.AddInParam("JobbatchId", model.JobbatchId);
				db.AddInParam("shopID", model.shopID);
				object obj = db.ExecSQLReturnObj(stringBuilder.ToString());
				if (obj == null)
				{
					newId = 0;
				}
				else
				{
					newId = Convert.ToInt32(obj);
				}
				result = newId;
			}
			return result;
		}

		/// <summary>
		/// Returns the Id found for the shop and payNo, or 0 when the query gives null. Rows with
		/// status 3 are excluded, which lets Add start a fresh row when only status 3 rows exist.
		/// </summary>
		public virtual int Exist(IDataBase db, QCTABillLog model)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			db.AddInParam("payNo", model.payNo);
			db.AddInParam("shopID", model.shopID);
			stringBuilder.Append(" select Id from  QCTABillLog where shopID=@shopID and payNo=@payNo and status not in('3') ");
			object obj = db.ExecSQLReturnObj(stringBuilder.ToString());
			int result;
			if (obj == null)
			{
				result = 0;
			}
			else
			{
				result = Convert.ToInt32(obj);
			}
			return result;
		}

		/// <summary>
		/// Returns only status 1 rows, and only those with a RaldalinNewABill row for the same shop
		/// and payNo, because the where clause on p drops unmatched join rows. The optional payNo
		/// term matches as a substring of either the log's payNo or the bill's ErpPayNO.
		/// </summary>
		public virtual List<QCTABillLog> GetSuccessList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
		{
			string text = string.Empty;
			if (param.ContainsKey("payNo") && !string.IsNullOrEmpty(param["payNo"]))
			{
				text += " and (p.payNo like '%'+@payNo+'%' or a.ErpPayNO like '%'+@payNo+'%')";
				db.AddInParam("payNo", param["payNo"]);
			}
			string sql = "(select  p.Id,p.payNo,a.ErpPayNO,p.status,p.content,p.[desc],p.createTime,p.JobbatchId,a.[message] \r\n                              from RaldalinNewABill a \r\n                              left join QCTABillLog p on  a.payNo=p.payNo and a.shopId=p.shopId \r\n                              where p.status=@status and a.shopId=@shopId " + text + ") y";
			db.AddInParam("status", 1);
			db.AddInParam("shopId", shopId);
			db.PageSize = pageSize;
			// The subquery is passed as derived table y and paged newest Id first; param is read
			// only for its payNo key.
			db.AddSelect(sql, "y.ID desc");
			return DataTableExtensions.ToEntitiyList<QCTABillLog>(db.GetResultToTable(pageCurrent, out rowCount, out pageCount));
		}

		/// <summary>
		/// Complements GetSuccessList: returns every status other than 1 for one shop, most
		/// recently updated first, with an optional payNo filter.
		/// </summary>
		public virtual List<QCTABillLog> GetFailList(IDataBase db, int shopId, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
		{
			db.AddSelect("QCTABillLog p ", "p.ID");
			db.ColumnNames = "  p.shopId,p.Id,p.payNo,p.ErpPayNO,p.status,p.content,p.[desc],p.createTime,p.JobbatchId,p.syncCount,p.updateTime ";
			db.AddFilter("p.status!=1");
			if (param.ContainsKey("payNo") && !string.IsNullOrEmpty(param["payNo"]))
			{
				db.AddInWhere("p.payNo", param["payNo"]);
			}
			db.AddInWhere("p.shopId", shopId.ToString());
			db.PageSize = pageSize;
			db.SortColumnNames = "p.updateTime desc";
			return DataTableExtensions.ToEntitiyList<QCTABillLog>(db.GetResultToTable(pageCurrent, out rowCount, out pageCount));
		}

		public virtual QCTABillLog GetModel(IDataBase db, int logId)
		{
			string sql = "select * from QCTABillLog p where p.Id=@logId";
			db.AddInParam("logId", logId);
			return db.GetEntity<QCTABillLog>(sql);
		}

		public virtual QCTABillLog GetModel(IDataBase db, string orderId, int shopId)
		{
			// Filters on payNo (the given orderId) and shopId.
			string sql = "select * from QCTABillLog p where p.payNo=@orderId and shopId=@shopId";
			db.AddInParam("orderId", orderId);
			db.AddInParam("shopId", shopId);
			return db.GetEntity<QCTABillLog>(sql);
		}

		/// <summary>
		/// shopId arrives as a string and is converted with 0 as the fallback before the ERP number
		/// is built; the row is located by logId alone.
		/// </summary>
		public virtual bool UpdateState(IDataBase db, int logId, int status, string orderId, string shopId)
		{
			// Writes to QCTABillLog, with an ERP number derived from orderId and shopId.
			string sql = "update QCTABillLog set [status]=@status,ErpPayNO=@ErpOrderId where Id=@logId";
			string erpNumber = OrderImportUtil.getErpNumber(orderId, ObjectExtensions.ToInt32IfNull(shopId, 0));
			db.AddInParam("logId", logId);
			db.AddInParam("status", status);
			db.AddInParam("ErpOrderId", erpNumber);
			return db.ExecSQL(sql);
		}

		/// <summary>
		/// Used by Add for a repeat log: refreshes updateTime, adds 1 to syncCount and replaces
		/// status and desc with the new model's values.
		/// </summary>
		public virtual void UpdateSyncCount(IDataBase db, int id, QCTABillLog model)
		{
			db.AddInParam("ID", id);
			db.AddInParam("status", model.status);
			db.AddInParam("desc", model.desc);
			string sql = "update QCTABillLog set updateTime=GETDATE(),syncCount=syncCount+1,status=@status,[desc]=@desc where ID=@ID";
			db.ExecSQL(sql);
		}

		/// <summary>
		/// Only bumps syncCount and updateTime; status and desc keep their current values.
		/// </summary>
		public virtual void UpdateSyncCount(IDataBase db, int id)
		{
			db.AddInParam("ID", id);
			string sql = "update QCTABillLog set updateTime=GETDATE(),syncCount=syncCount+1 where ID=@ID";
			db.ExecSQL(sql);
		}

		/// <summary>
		/// Leaves updateTime and syncCount untouched.
		/// </summary>
		public virtual void UpdateDesc(IDataBase db, int id, string desc)
		{
			db.AddInParam("ID", id);
			db.AddInParam("desc", desc);
			string sql = "update QCTABillLog set [desc]=@desc where ID=@ID";
			db.ExecSQL(sql);
		}

		/// <summary>
		/// When no db is passed, the shop's own database is fetched from DataBaseHelper by shop id.
		/// content stores the item serialized to JSON, and ErpPayNO falls back to getErpABillNumber
		/// when erpOrderId is null or empty.
		/// </summary>
		public virtual void addLog(int shopId, int JobbatchId, PayListItemResult index, string desc, int status, string erpOrderId, IDataBase db = null)
		{
			if (db == null)
			{
				db = DataBaseHelper.GetDB(shopId.ToString());
			}
			QCTABillLog qCTABillLog = new QCTABillLog();
			qCTABillLog.shopID = shopId;
			qCTABillLog.payNo = index.payNo;
			qCTABillLog.status = status;
			qCTABillLog.content = ObjectExtensions.GetJsonByObj(index);
			qCTABillLog.desc = desc;
			if (string.IsNullOrEmpty(erpOrderId))
			{
				qCTABillLog.ErpPayNO = OrderImportUtil.getErpABillNumber(index.payNo, shopId);
			}
			else
			{
				qCTABillLog.ErpPayNO = erpOrderId;
			}
			qCTABillLog.JobbatchId = JobbatchId;
			// On success, earlier status 2 and 3 rows for this payNo are removed first. Add then
			// inserts a new status 1 row, unless a row with some other status not 3, such as 1,
			// remains to be updated.
			if (qCTABillLog.status == 1)
			{
				this.deleteLog(db, qCTABillLog);
			}
			this.Add(db, qCTABillLog);
		}

		/// <summary>
		/// The result of ExecSQLReturnObj is discarded here.
		/// </summary>
		public virtual void deleteLog(IDataBase db, QCTABillLog model)
		{
			string sql = "delete from QCTABillLog where payNo=@payNo and status in(2,3) and shopID=@shopID ";
			db.AddInParam("payNo", model.payNo);
			db.AddInParam("shopID", model.shopID);
			db.ExecSQLReturnObj(sql);
		}
	}
}

/*
 * Stores bills taken from payment items in RaldalinNewABill, one row per shop, payNO and erpPayNo,
 * and clears their error entries in QCTABillLog. addRelation maps a PayListItemResult into a bill
 * and hands it to Add, which skips it when exists finds the same key. Whenever Add does not report
 * a duplicate, addRelation removes the payNo's status 2 and 3 log rows. Count and
 * existsByBizBillNo answer lookups on looser keys, and GetList pages the stored bills. Parameters
 * are bound on the caller's IDataBase right before each statement runs.
 */
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.RALDALIN.InterFace
{
	/// <summary>
	/// Data access for bills copied from the payment service into RaldalinNewABill, keyed per shop by
	/// payNO and erpPayNo.
	/// </summary>
	public abstract class RaldalinABillDal
	{
		/// <summary>
		/// Returns -1000 when exists finds the shop, payNO and erpPayNo already stored; otherwise
		/// returns the new identity, or 0 if the insert returns null. addRelation tests for -1000
		/// to tell a duplicate from an insert.
		/// </summary>
		public virtual int Add(IDataBase db, RaldalinNewABill model)
		{
			int result;
			if (exists(db, model))
			{
				result = -1000;
			}
			else
			{
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
				stringBuilder.Append("insert into RaldalinNewABill(");
				stringBuilder.Append("payID,payNO,erpPayNo,userCode,userName,[money] ,payMent,payCallbackNumber,bizTypeName,json,createTime,shopID,bizBillNo,erpPayBillType)");
				stringBuilder.Append(" values (");
				stringBuilder.Append("@payID,@payNO,@erpPayNo,@userCode,@userName,@money,@payMent,@payCallbackNumber,@bizTypeName,@json,@createTime,@shopID,@bizBillNo,@erpPayBillType)");
				stringBuilder.Append(";select @@IDENTITY");
				db.AddInParam("payID", model.payID);
				db.AddInParam("payNO", model.payNO);
				db.AddInParam("erpPayNo", model.erpPayNo);
				db.AddInParam("userCode", model.userCode);
				db.AddInParam("userName", model.userName);
				db.AddInParam("money", model.money);
				db.AddInParam("payMent", model.payMent);
				db.AddInParam("payCallbackNumber", model.payCallbackNumber);
				db.AddInParam("bizTypeName", model.bizTypeName);
				db.AddInParam("createTime", DateTime.Now);
				db.AddInParam("updateTime", DateTime.Now);
				db.AddInParam("json", model.json);
				db.AddInParam("shopID", model.shopID);
				db.AddInParam("bizBillNo", model.bizBillNo);
				db.AddInParam("erpPayBillType", model.erpPayBillType);
				object obj = db.ExecSQLReturnObj(stringBuilder.ToString());
				if (obj == null)
				{
					result = 0;
				}
				else
				{
					result = Convert.ToInt32(obj);
				}
			}
			return result;
		}

		/// <summary>
		/// True only when the count for the exact triple is above 0; a null result counts as
		/// absent.
		/// </summary>
		public virtual bool exists(IDataBase db, RaldalinNewABill model)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			db.AddInParam("payNO", model.payNO);
			db.AddInParam("shopID", model.shopID);
			db.AddInParam("erpPayNo", model.erpPayNo);
			stringBuilder.Append(" select count(0) from  RaldalinNewABill where shopID=@shopID and payNO=@payNO and erpPayNo=@erpPayNo");
			object obj = db.ExecSQLReturnObj(stringBuilder.ToString());
			return obj != null && Convert.ToInt32(obj) > 0;
		}

		/// <summary>
		/// Looks for a bill with the same shop and bizBillNo whose erpPayBillType is 0, whatever
		/// its payNO.
		/// </summary>
		public virtual bool existsByBizBillNo(IDataBase db, RaldalinNewABill model)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			db.AddInParam("payNO", model.payNO);
			db.AddInParam("shopID", model.shopID);
			db.AddInParam("bizBillNo", model.bizBillNo);
			db.AddInParam("erpPayBillType", 0);
			stringBuilder.Append(" select count(0) from  RaldalinNewABill where shopID=@shopID and  bizBillNo=@bizBillNo and erpPayBillType=@erpPayBillType");
			object obj = db.ExecSQLReturnObj(stringBuilder.ToString());
			return obj != null && Convert.ToInt32(obj) > 0;
		}

		/// <summary>
		/// Counts every bill for the shop and payNO regardless of erpPayNo, so one payNO stored
		/// under two ERP numbers gives 2.
		/// </summary>
		public virtual int Count(IDataBase db, RaldalinNewABill model)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			db.AddInParam("payNO", model.payNO);
			db.AddInParam("shopID", model.shopID);
			stringBuilder.Append(" select count(0) from  RaldalinNewABill where shopID=@shopID and payNO=@payNO");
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
		/// Wraps the two keys in a model and defers to the other Count.
		/// </summary>
		public virtual int Count(IDataBase db, int shopID, string payNO)
		{
			RaldalinNewABill raldalinNewABill = new RaldalinNewABill();
			raldalinNewABill.shopID = shopID;
			raldalinNewABill.payNO = payNO;
			return Count(db, raldalinNewABill);
		}

		public virtual List<RaldalinNewABill> GetList(IDataBase db, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
		{
			db.AddSelect("RaldalinNewABill p ", "p.ID");
			db.ColumnNames = " p.ID,p.payNO,p.userCode,p.erpPayNo,p.userName,p.bizTypeName,p.[money],p.payCallbackNumber,p.payMent,p.createTime";
			db.PageSize = pageSize;
			db.SortColumnNames = "p.Id desc";
			return DataTableExtensions.ToEntitiyList<RaldalinNewABill>(db.GetResultToTable(pageCurrent, out rowCount, out pageCount));
		}

		/// <summary>
		/// bizNo becomes bizBillNo: one entry is copied as is, and two to four entries are joined
		/// with commas (["B1","B2"] gives "B1,B2"). A null or empty list, or one with five or more
		/// entries, leaves it "". money falls back to 0 when missing, and erpPayBillType is taken
		/// from payTarget. erpPayNo is generated by getErpABillNumber unless ErpPayNo is supplied.
		/// The method returns true in every case, duplicate or not.
		/// </summary>
		public virtual bool addRelation(IDataBase db, int shopId, PayListItemResult index, string ErpPayNo = "")
		{
			RaldalinNewABill raldalinNewABill = new RaldalinNewABill
			{
				createTime = new DateTime?(DateTime.Now),
				payID = index.payId,
				payNO = index.payNo,
				userCode = index.userCode,
				userName = index.userName,
				money = ObjectExtensions.ToDecimalIfNull(index.money, 0m),
				payMent = index.payMent,
				payCallbackNumber = index.payCallbackNumber,
				bizTypeName = index.bizTypeName,
				json = ObjectExtensions.GetJsonByObj(index),
				shopID = shopId,
				bizBillNo = "",
				erpPayBillType = index.payTarget
			};
			if (index.bizNo != null && index.bizNo.Count == 1)
			{
				raldalinNewABill.bizBillNo = index.bizNo[0];
			}
			else if (index.bizNo != null && index.bizNo.Count > 1 && index.bizNo.Count < 5)
			{
				raldalinNewABill.bizBillNo = ObjectExtensions.ToJoinString<string>(index.bizNo, ',');
			}
			if (string.IsNullOrEmpty(ErpPayNo))
			{
				raldalinNewABill.erpPayNo = OrderImportUtil.getErpABillNumber(index.payNo, shopId);
			}
			else
			{
				raldalinNewABill.erpPayNo = ErpPayNo;
			}
			// A duplicate keeps its error log rows; any other result of Add, including 0, clears
			// the payNo's status 2 and 3 rows.
			int addResult = Add(db, raldalinNewABill);
			if (addResult != -1000)
			{
				DeleteError(db, shopId, index.payNo);
			}
			return true;
		}

		/// <summary>
		/// Removes QCTABillLog rows for the payNO and shop. The default status -1 removes rows of
		/// any status, while 0 or more restricts the delete to that status; for example, status 2
		/// appends " and status=2".
		/// </summary>
		public virtual bool Delete(IDataBase db, int shopId, string payNO, int status = -1)
		{
			string statusFilter = (status > -1) ? (" and status=" + status.ToString()) : "";
			string sql = "delete from QCTABillLog where payNO=@payNO and  shopID=@shopID  " + statusFilter + ";";
			db.AddInParam("payNO", payNO);
			db.AddInParam("shopID", shopId);
			return db.ExecSQL(sql);
		}

		/// <summary>
		/// Same as Delete, but limited to status 2 and 3.
		/// </summary>
		public virtual bool DeleteError(IDataBase db, int shopId, string payNO)
		{
			string sql = "delete from QCTABillLog where payNO=@payNO and  shopID=@shopID and status in (2,3);";
			db.AddInParam("payNO", payNO);
			db.AddInParam("shopID", shopId);
			return db.ExecSQL(sql);
		}
	}
}

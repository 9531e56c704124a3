/*
 * Adapts H7V150.Stock to multi-ledger use. Apart from GetStorageCan, each override checks that
 * db.MultiDb and its DB are set, throws BusinessException code -1 if not, and delegates to the
 * base method on the ledger connection with the remaining arguments and out rowCount passed
 * straight through. GetStorageCan runs its own paged query on the outer db.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150Multi
{
    public class Stock : H7V150.Stock
    {
		/// <summary>
		/// Validates before any work; the base method does the rest on the ledger connection.
		/// </summary>
		public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
		{
			if (db.MultiDb == null || db.MultiDb.DB == null)
			{
				throw new BusinessException("账套信息不能为空", -1);
			}
			base.GetErpDeleteRaldalinStorageRelations(db.MultiDb.DB, shopId);
		}

		/// <summary>
		/// rowCount is filled by the base call, since it is passed on as the same out argument.
		/// </summary>
		public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName, string RelationsType, string stypeType, int shopID, int pageCurrent, int pageSize, out int rowCount)
		{
			if (db.MultiDb == null || db.MultiDb.DB == null)
			{
				throw new BusinessException("账套信息不能为空", -1);
			}
			return base.GetRaldalinStorageRelations(db.MultiDb.DB, EcShopStorageNo, EcShopStorageName, RelationsType, stypeType, shopID, pageCurrent, pageSize, out rowCount);
		}

		/// <summary>
		/// Lists mappable storages from RaldalinMultiStorageRelations on the outer db, not a ledger
		/// connection, so it needs no ledger check and covers every ledger. DbInfoId and DbName
		/// show which ledger each row belongs to.
		/// </summary>
		public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
		{
			// shopID is an int formatted into the text, so only digits and a sign can appear
			// there; the name filters below go in as parameters.
			string Sql = string.Format(@"select 
								qs.ErpStorageID,
								qs.ErpStorageNo,
								qs.ErpStorageName,
								qs.DbInfoId,
								qs.DbName
							from RaldalinMultiStorageRelations qs
							where qs.shopID={0}", shopID);
			// Blank filters add nothing; a value is wrapped in % for a contains match, so
			// ErpStorageNo A1 matches A1, XA1 and A12.
			if (!string.IsNullOrWhiteSpace(ErpStorageNo))
			{
				db.AddInParam("ErpStorageNo", "%" + ErpStorageNo + "%");
				Sql += " and qs.ErpStorageNo like @ErpStorageNo";
			}
			if (!string.IsNullOrWhiteSpace(ErpStorageName))
			{
				db.AddInParam("ErpStorageName", "%" + ErpStorageName + "%");
				Sql += " and qs.ErpStorageName like @ErpStorageName";
			}
			// The filtered query becomes derived table y for the paged select, with
			// y.DbInfoId,y.ErpStorageID given as the second argument.
			db.AddSelect("(" + Sql + ") y", "y.DbInfoId,y.ErpStorageID");
			// PageSize is set before GetResultToTable, which fetches page pageCurrent and returns
			// the total row count in rowCount.
			db.PageSize = pageSize;
			int rt;
			var dt = db.GetResultToTable(pageCurrent, out rowCount, out rt);
			// Only the five selected columns are available to map into each
			// RaldalinStorageRelations.
			return dt.ToEntitiyList<RaldalinStorageRelations>();
		}

		public override List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
		{
			if (db.MultiDb == null || db.MultiDb.DB == null)
			{
				throw new BusinessException("账套信息不能为空", -1);
			}
			return base.GetStorageCanNot(db.MultiDb.DB, ErpStorageNo, ErpStorageName, ReasonType, shopID, pageCurrent, pageSize, out rowCount);
		}

		/// <summary>
		/// The QueryStockCanParam goes to the base unchanged; the three PageResult methods here
		/// differ only in which base query they forward to.
		/// </summary>
		public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, QueryStockCanParam param)
		{
			if (db.MultiDb == null || db.MultiDb.DB == null)
			{
				throw new BusinessException("账套信息不能为空", -1);
			}
			return base.GetActualStockCan(db.MultiDb.DB, param);
		}

		public override PageResult<List<StockInfo>> GetUnSyncActualStockTotal(IDataBase db, QueryStockCanParam param)
		{
			if (db.MultiDb == null || db.MultiDb.DB == null)
			{
				throw new BusinessException("账套信息不能为空", -1);
			}
			return base.GetUnSyncActualStockTotal(db.MultiDb.DB, param);
		}

		public override PageResult<List<StockInfo>> GetVirtualStockCan(IDataBase db, QueryStockCanParam param)
		{
			if (db.MultiDb == null || db.MultiDb.DB == null)
			{
				throw new BusinessException("账套信息不能为空", -1);
			}
			return base.GetVirtualStockCan(db.MultiDb.DB, param);
		}

		/// <summary>
		/// Product and storage filters, shop, page settings and out rowCount are all forwarded in
		/// order.
		/// </summary>
		public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
		{
			if (db.MultiDb == null || db.MultiDb.DB == null)
			{
				throw new BusinessException("账套信息不能为空", -1);
			}
			return base.GetStockAlready(db.MultiDb.DB, ErpProductNo, ErpProductName, ErpStorageNo, ErpStorageName, shopID, pageCurrent, pageSize, out rowCount);
		}

		public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
		{
			if (db.MultiDb == null || db.MultiDb.DB == null)
			{
				throw new BusinessException("账套信息不能为空", -1);
			}
			return base.GetStockCanNot(db.MultiDb.DB, ErpProductNo, ErpProductName, ErpStorageNo, ErpStorageName, shopID, pageCurrent, pageSize, out rowCount);
		}
	}
}

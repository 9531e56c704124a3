/*
 * Adapts H7V150.Product to multi-ledger use. Every override except GetProductCan first requires
 * db.MultiDb and its DB to be non-null, throwing BusinessException code -1 otherwise, and then
 * forwards its arguments unchanged to the base method with db.MultiDb.DB as the connection, so
 * base queries run against the selected ledger. GetProductCan instead queries the outer db through
 * RaldalinMultiProductRelationsFactory and needs no ledger.
 */
using System;
using System.Collections.Generic;

using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150Multi
{
    public class Product : H7V150.Product
    {
		public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, Model.QueryParam.QueryPageParam query)
		{
			// Both checks are needed: a null MultiDb and a MultiDb without DB each throw code -1
			// before any query runs.
			if (db.MultiDb == null || db.MultiDb.DB == null)
			{
				throw new BusinessException("账套信息不能为空", -1);
			}
			// The outer db is not passed down; only the ledger connection reaches the base method.
			return base.GetRaldalinProductRelations(db.MultiDb.DB, query);
		}

		public override List<int> GetAllEcShopSkuId(IDataBase db, int shopId)
		{
			if (db.MultiDb == null || db.MultiDb.DB == null)
			{
				throw new BusinessException("账套信息不能为空", -1);
			}
			return base.GetAllEcShopSkuId(db.MultiDb.DB, shopId);
		}

		public override bool ResetAllIsEcDeleteRaldalinProductRelation(IDataBase db, int shopId)
		{
			if (db.MultiDb == null || db.MultiDb.DB == null)
			{
				throw new BusinessException("账套信息不能为空", -1);
			}
			return base.ResetAllIsEcDeleteRaldalinProductRelation(db.MultiDb.DB, shopId);
		}

		public override bool LogicDeleteRaldalinProductRelationByEcShopSkuId(IDataBase db, int shopId, List<int> skuIdList)
		{
			if (db.MultiDb == null || db.MultiDb.DB == null)
			{
				throw new BusinessException("账套信息不能为空", -1);
			}
			return base.LogicDeleteRaldalinProductRelationByEcShopSkuId(db.MultiDb.DB, shopId, skuIdList);
		}

		/// <summary>
		/// A void override that only validates and forwards, so any effect comes from the base
		/// method running on the ledger connection.
		/// </summary>
		public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
		{
			if (db.MultiDb == null || db.MultiDb.DB == null)
			{
				throw new BusinessException("账套信息不能为空", -1);
			}
			base.GetErpDeleteRaldalinProductRelations(db.MultiDb.DB, shopId);
		}

		public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
		{
			if (db.MultiDb == null || db.MultiDb.DB == null)
			{
				throw new BusinessException("账套信息不能为空", -1);
			}
			return base.GetRaldalinProductRelations(db.MultiDb.DB, ecShopSkuNo, shopId);
		}

		/// <summary>
		/// No ledger check: the factory reads the outer db with a QueryPageParam built from
		/// pageCurrent and pageSize, and rowCount is copied from the factory's result.
		/// </summary>
		public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
		{
			var result = new RaldalinMultiProductRelationsFactory().GetList(db, new Model.QueryParam.QueryPageParam() { pageIndex = pageCurrent, pageSize = pageSize }, ErpProductNo, ErpProductName, shopID);
			rowCount = result.rowCount;
			return result.data;
		}

		public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
		{
			if (db.MultiDb == null || db.MultiDb.DB == null)
			{
				throw new BusinessException("账套信息不能为空", -1);
			}
			return base.GetProductCanNot(db.MultiDb.DB, raldalinConfig, ErpProductNo, ErpProductName, ReasonType, shopID, pageCurrent, pageSize, out rowCount);
		}

		/// <summary>
		/// top defaults to 0 only for calls made through this type; calls through a base-typed
		/// reference use the base declaration's default, and either value is forwarded as given.
		/// </summary>
		public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
		{
			if (db.MultiDb == null || db.MultiDb.DB == null)
			{
				throw new BusinessException("账套信息不能为空", -1);
			}
			return base.GetAddProduct(db.MultiDb.DB, raldalinConfig, shopID, top);
		}

		public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
		{
			if (db.MultiDb == null || db.MultiDb.DB == null)
			{
				throw new BusinessException("账套信息不能为空", -1);
			}
			return base.GetUpdateProduct(db.MultiDb.DB, raldalinConfig, shopID, top);
		}

		public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
		{
			if (db.MultiDb == null || db.MultiDb.DB == null)
			{
				throw new BusinessException("账套信息不能为空", -1);
			}
			return base.GetDeleteProduct(db.MultiDb.DB, shopID, top);
		}
	}
}

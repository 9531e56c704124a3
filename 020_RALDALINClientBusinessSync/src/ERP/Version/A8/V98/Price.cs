/*
 * Reads product prices from the ERP tables for one shop and returns the rows whose prices still
 * have to go to the online shop, either as paged entity lists or as DataTables. A config entry
 * keyed by ProductQuery_2 picks the price source. FromBranch reads PType_STypePrice for the SType
 * found through cfg.Srec, and any other value reads PType_Price. The unsynced-price queries
 * compare each price row's PosDataVersion with the PriceUpdateTime stored in
 * raldalinProductBasePrice, while the pre-sale queries delegate to the Raldalin_GetUnPreSalePrice
 * procedure. All paging goes through the shared IDataBase: parameters, the select and PageSize are
 * set on it before the call that runs the query.
 */
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V98
{
	/// <summary>
	/// Extends the V97 price logic by overriding its queries and adding virtual, source-specific
	/// queries that Price2 in this namespace also calls directly.
	/// </summary>
	public class Price : V97.Price
	{
		public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
		{
			ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID));
			// The filter text built from dicWhere is pasted after the shop condition with nothing
			// in between, so any non-empty filter has to start with its own AND.
			string productWhereByDcWhere = GetProductWhereByDcWhere(db, dicWhere);
			// The shop filter on qp sits in the WHERE clause, so the LEFT JOIN to
			// RaldalinProductRelations behaves as an inner join and drops products with no relation
			// row.
			string sql = $"\r\n                select  p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,qp.EcShopSkuId,qp.EcShopSkuNo,qp.EcShopSkuName,p.EntryCode as barCode,\r\n                qbp.Price,qbp.MktPrice,qbp.CostPrice,qbp.unit,qbp.unitId,qbp.remark\r\n                from raldalinProductBasePrice qbp\r\n                left join ptype p on p.Pid=qbp.erpProductId  and qbp.shopId={cfg.shopID}\r\n                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qbp.EcShopSkuID=qp.EcShopSkuID and qp.shopID={cfg.shopID}\r\n                where p.deleted=0 and p.sonnum=0 and qp.ErpProductID=p.Pid and qp.shopID={cfg.shopID}\r\n                {productWhereByDcWhere}\r\n                ";
			// The query becomes derived table y so db can page over it, and PageSize is set before
			// GetResultToTable so this call uses the requested page size.
			db.AddSelect($"({sql})y", "y.ErpProductID");
			db.PageSize = pageSize;
			return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
		}

		/// <summary>
		/// Runs the unsynced query that matches the source, passing on the same paging values and
		/// copying its counts to the out parameters. When IsSelectAverageCostType holds, it hands
		/// the rows to SetProductCostPrice before returning them.
		/// </summary>
		public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
		{
			// cfg.shopID is read below without a null check, so cfg has to be non-null; any parsed
			// value other than FromBranch falls to the general PType_Price query.
			string text = cfg?.ExtInfo.Find((RaldalinExtConfig x) => x.KeyWord == EnumIdentification.ProductQuery_2.ToString())?.KeyValue;
			PriceSourseEnum priceSourseEnum = text.ToEnum<PriceSourseEnum>();
			PageResult<List<RaldalinProductRelations>> pageResult = ((priceSourseEnum == PriceSourseEnum.FromBranch) ? GetUnProductPriceByBranch(db, new QueryPageParam
			{
				cfg = cfg,
				pageSize = pageSize,
				dicWhere = dicWhere,
				shopId = cfg.shopID,
				pageIndex = pageIndex
			}) : GetUnProductPrice(db, new QueryPageParam
			{
				cfg = cfg,
				pageSize = pageSize,
				dicWhere = dicWhere,
				shopId = cfg.shopID,
				pageIndex = pageIndex
			}));
			rowCount = pageResult.rowCount;
			pageCount = pageResult.pageCount;
			if (IsSelectAverageCostType(cfg))
			{
				SetProductCostPrice(db, cfg, pageResult.data);
			}
			return pageResult.data;
		}

		/// <summary>
		/// Selects SKU relations for the shop of products with deleted=0 and sonnum=0, keeping only
		/// price rows that have no base-price record for the same product, unit and SKU, or whose
		/// version has changed. PriceTypeTest turns the config's price, market and cost price types
		/// into the column expressions that are read.
		/// </summary>
		public virtual PageResult<List<RaldalinProductRelations>> GetUnProductPrice(IDataBase db, QueryPageParam param)
		{
			RaldalinConfig cfg = param.cfg;
			string productWhereByDcWhere = GetProductWhereByDcWhere(db, param.dicWhere);
			// A base-price row whose PriceUpdateTime is NULL matches neither side of the OR,
			// because != against NULL is unknown in SQL, so such a row is not returned.
			string sql = $"\r\n                select  p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.EntryCode as barCode,\r\n                {PriceTypeTest[cfg.PriceType]} as Price,{PriceTypeTest[cfg.MktPriceType]} as MktPrice,{PriceTypeTest[cfg.CostPriceType]} as CostPrice,convert(bigint,d.PosDataVersion) PriceUpdateTime,\r\n                qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.ShopId,d.UnitID,pu.FullName as unit\r\n                from ptype p with(nolock)  \r\n                INNER join PType_Price d with(nolock)  on d.ptypeid=p.typeId \r\n                LEFT join  PType_Units pu with(nolock)  on d.UnitID=pu.UnitsId\r\n                INNER JOIN RaldalinProductRelations qp with(nolock)  on qp.ErpProductID=p.Pid and qp.shopID={cfg.shopID}\r\n                LEFT join raldalinProductBasePrice qbp  with(nolock) on p.Pid=qbp.erpProductId and d.UnitID=qbp.unitId and qp.EcShopSkuID=qbp.EcShopSkuID and qbp.shopId={cfg.shopID}\r\n                where p.deleted=0 and p.sonnum=0 \r\n                AND ( \r\n                    d.PosDataVersion!=qbp.PriceUpdateTime  or qbp.id is null \r\n                     )\r\n                {productWhereByDcWhere}\r\n                ";
			PageResult<List<RaldalinProductRelations>> pageResult = new PageResult<List<RaldalinProductRelations>>
			{
				pageSize = param.pageSize
			};
			string value = null;
			// When dicWhere is null or has no isSyncTask key, value stays null and goes to
			// ToBoolean as null.
			param.dicWhere?.TryGetValue("isSyncTask", out value);
			if (value.ToBoolean())
			{
				// TOP without ORDER BY returns an unspecified set of up to pageSize rows. rowCount
				// is reported as pageSize and pageCount as 1 no matter how many rows come back.
				string sql2 = $"select top {param.pageSize} * from ({sql}) y";
				pageResult.data = db.GetDataTable(sql2).ToEntitiyList<RaldalinProductRelations>();
				pageResult.rowCount = param.pageSize;
				pageResult.pageCount = 1;
			}
			else
			{
				db.AddSelect("(" + sql + ") y", "y.ErpProductID");
				// The paged path sorts ascending by ErpProductID. Several units or SKUs of one
				// product share that key, so their order within a page is not fixed.
				db.SortColumnNames = "y.ErpProductID asc";
				db.PageSize = param.pageSize;
				DataTable resultToTable = db.GetResultToTable(param.pageIndex, out var rowCount, out var pageCount);
				pageResult.data = resultToTable.ToEntitiyList<RaldalinProductRelations>();
				pageResult.pageCount = pageCount;
				pageResult.rowCount = rowCount;
			}
			return pageResult;
		}

		/// <summary>
		/// Uses the same change detection as GetUnProductPrice but reads PType_STypePrice limited
		/// to the STypeID of the SType whose Sid is cfg.Srec. It has no isSyncTask shortcut and
		/// always pages.
		/// </summary>
		public virtual PageResult<List<RaldalinProductRelations>> GetUnProductPriceByBranch(IDataBase db, QueryPageParam param)
		{
			RaldalinConfig cfg = param.cfg;
			new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID);
			// Sid is bound before GetString so the lookup query can use @Sid.
			db.AddInParam("Sid", cfg.Srec);
			string sTypeID = db.GetString("select s.TypeId FROM SType s where s.Sid=@Sid");
			string productWhereByDcWhere = GetProductWhereByDcWhere(db, param.dicWhere);
			string str = $"\r\n                select  p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.EntryCode as barCode,\r\n                {PriceTypeTest[cfg.PriceType]} as Price,{PriceTypeTest[cfg.MktPriceType]} as MktPrice,{PriceTypeTest[cfg.CostPriceType]} as CostPrice,convert(bigint,d.PosDataVersion) PriceUpdateTime,\r\n                qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.ShopId,d.UnitID,pu.FullName as unit\r\n                from ptype p with(nolock)  \r\n                INNER join PType_STypePrice d with(nolock) on d.ptypeid=p.typeId \r\n                LEFT join  PType_Units pu with(nolock) on d.UnitID=pu.UnitsId\r\n                INNER JOIN RaldalinProductRelations qp with(nolock) on qp.ErpProductID=p.Pid and qp.shopID={cfg.shopID}\r\n                LEFT join raldalinProductBasePrice qbp with(nolock) on p.Pid=qbp.erpProductId and d.UnitID=qbp.unitId and qp.EcShopSkuID=qbp.EcShopSkuID and qbp.shopId={cfg.shopID}\r\n                where p.deleted=0 and p.sonnum=0 \r\n                AND (\r\n                        d.PosDataVersion!=qbp.PriceUpdateTime or qbp.id is null \r\n                     )\r\n                 and d.STypeID=@STypeID\r\n                {productWhereByDcWhere}\r\n                ";
			// STypeID is bound after the SQL text is built but before GetResultToTable, which is
			// the call that runs the query with @STypeID.
			db.AddInParam("STypeID", sTypeID);
			db.AddSelect($"({str})y", "y.ErpProductID");
			db.SortColumnNames = "y.ErpProductID asc";
			db.PageSize = param.pageSize;
			DataTable resultToTable = db.GetResultToTable(param.pageIndex, out var rowCount, out var pageCount);
			return new PageResult<List<RaldalinProductRelations>>
			{
				data = resultToTable.ToEntitiyList<RaldalinProductRelations>(),
				pageCount = pageCount,
				rowCount = rowCount,
				pageSize = param.pageSize
			};
		}

		/// <summary>
		/// Builds a change-detection query from the shop's price mappings. Each ErpPriceCode
		/// becomes a selected PType_Price column and an inequality test against the
		/// RaldalinProductPrice column of the same name. Returns null when the shop has no
		/// mappings.
		/// </summary>
		public override DataTable GetProductPrice(IDataBase db, int shopID)
		{
			string text = "";
			string text2 = "";
			RaldalinDal raldalinDal = new RaldalinDal();
			List<RaldalinPriceRelations> priceRelations = raldalinDal.GetPriceRelations(db, shopID);
			if (priceRelations == null || priceRelations.Count == 0)
			{
				return null;
			}

			foreach (RaldalinPriceRelations item in priceRelations)
			{
				// With codes A and B, text becomes " pp.A !=qpp.A or pp.B !=qpp.B or" and text2
				// becomes ",pp.A,pp.B"; the early return above means both are always non-empty
				// here.
				text += $" pp.{item.ErpPriceCode} !=qpp.{item.ErpPriceCode} or";
				text2 += $",pp.{item.ErpPriceCode}";
			}
			// Two parts of up to 50 default-unit rows each: relations with no RaldalinProductPrice
			// row yet, then relations that already have one. {0} is the shop id and {1} is the
			// mapped column list.
			string sqlText = "\r\n            select top 50 qpp.ID,qpr.ID as ProductRelationsID,qpr.EcshopSkuID,qpr.EcShopSkuNo,qpr.EcShopSkuName {1}\r\n            from PType_Price pp\r\n            LEFT JOIN ptype p on pp.PTypeID=p.typeId\r\n            LEFT JOIN RaldalinProductRelations qpr on p.pid=qpr.erpproductid \r\n            LEFT JOIN RaldalinProductPrice qpp on qpp.ProductRelationsID=qpr.ID\r\n            where qpr.ID is not NULL \r\n            and qpp.ID is NULL\r\n            and qpr.shopID={0}\r\n            and pp.IsDefaultUnit=1\r\n            union all\r\n            select top 50 qpp.ID,qpr.ID as ProductRelationsID,qpr.EcshopSkuID,qpr.EcShopSkuNo,qpr.EcShopSkuName {1} \r\n            from PType_Price pp\r\n            LEFT JOIN ptype p on pp.PTypeID=p.typeId\r\n            LEFT JOIN RaldalinProductRelations qpr on p.pid=qpr.erpproductid \r\n            LEFT JOIN RaldalinProductPrice qpp on qpp.ProductRelationsID=qpr.ID\r\n            where qpr.ID is not NULL  \r\n            and qpp.ID is not null\r\n            and qpr.shopID={0} \r\n            and pp.IsDefaultUnit=1 ";
			if (!string.IsNullOrEmpty(text))
			{
				// The condition is appended after the last line, so it filters only the second
				// SELECT of the UNION ALL. TrimEnd('r') and then TrimEnd('o') remove the trailing
				// "or", leaving " pp.A !=qpp.A or pp.B !=qpp.B ".
				sqlText = sqlText + "and( " + text.TrimEnd('r').TrimEnd('o') + " )";
			}
			return db.GetDataTable(string.Format(sqlText, shopID, text2));
		}

		/// <summary>
		/// Sets rowCount to 0 and returns null when the shop has no price mappings. Otherwise it
		/// packs the search text, paging and mappings into QueryPreSalePriceParam and calls the
		/// pre-sale query for the configured source.
		/// </summary>
		public override DataTable GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, string ErpProductNo, string ErpProductName, int pageCurrent, int pageSize, out int rowCount)
		{
			rowCount = 0;
			List<RaldalinPriceRelations> priceRelations = new RaldalinDal().GetPriceRelations(db, cfg.shopID);
			if (priceRelations == null || priceRelations.Count == 0)
			{
				return null;
			}
			PriceSourseEnum priceSourseEnum = (
				cfg?.ExtInfo.Find((RaldalinExtConfig x) => x.KeyWord == EnumIdentification.ProductQuery_2.ToString())?.KeyValue)
				.ToEnum<PriceSourseEnum>();
			QueryPreSalePriceParam param = new QueryPreSalePriceParam
			{
				cfg = cfg,
				RaldalinPriceRelations = priceRelations,
				ErpProductNo = ErpProductNo,
				ErpProductName = ErpProductName,
				PageIndex = pageCurrent,
				PageSize = pageSize,
				shopId = cfg.shopID
			};
			DataTable result = ((priceSourseEnum == PriceSourseEnum.FromBranch) ? GetUnPreSalePriceByBranch(db, param, out rowCount) : GetUnPreSalePrice(db, param, out rowCount));
			return result;
		}

		/// <summary>
		/// Calls Raldalin_GetUnPreSalePrice with the shop, product number and name filters,
		/// default-unit flag and paging. The first result set is the page, and the first cell of
		/// the second becomes rowCount; with fewer than two result sets or an empty second one, the
		/// indexing throws.
		/// </summary>
		public virtual DataTable GetUnPreSalePrice(IDataBase db, QueryPreSalePriceParam param, out int rowCount)
		{
			db.AddInParam("ShopId", param.shopId);
			db.AddInParam("ErpProductNo", param.ErpProductNo);
			db.AddInParam("ErpProductName", param.ErpProductName);
			db.AddInParam("IsDefaultUnit", param.IsDefaultUnit);
			db.AddInParam("PageIndex", param.PageIndex);
			db.AddInParam("PageSize", param.PageSize);
			DataSet dataSetByProc = db.GetDataSetByProc("Raldalin_GetUnPreSalePrice");
			DataTable result = dataSetByProc.Tables[0];
			rowCount = dataSetByProc.Tables[1].Rows[0][0].ToString().ToInt32IfNull();
			return result;
		}

		/// <summary>
		/// Calls the same procedure as GetUnPreSalePrice with one extra Sid parameter from
		/// cfg.Srec, so the procedure itself applies the restriction for that source.
		/// </summary>
		public virtual DataTable GetUnPreSalePriceByBranch(IDataBase db, QueryPreSalePriceParam param, out int rowCount)
		{
			db.AddInParam("ShopId", param.shopId);
			db.AddInParam("ErpProductNo", param.ErpProductNo);
			db.AddInParam("ErpProductName", param.ErpProductName);
			db.AddInParam("IsDefaultUnit", param.IsDefaultUnit);
			db.AddInParam("PageIndex", param.PageIndex);
			db.AddInParam("PageSize", param.PageSize);
			db.AddInParam("Sid", param.cfg.Srec.ToInt32IfNullOrEmpty());
			DataSet dataSetByProc = db.GetDataSetByProc("Raldalin_GetUnPreSalePrice");
			DataTable result = dataSetByProc.Tables[0];
			rowCount = dataSetByProc.Tables[1].Rows[0][0].ToString().ToInt32IfNull();
			return result;
		}
	}
}

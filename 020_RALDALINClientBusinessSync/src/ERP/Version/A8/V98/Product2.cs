/*
 * Lists unsynced products for a shop through the Raldalin_GetUnSyncProduct procedure. The V97
 * override passes the price column expressions chosen by the shop's configured price, market and
 * cost price types.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V97;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V98
{
	public class Product2 : V97.Product2
	{
		public override QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
		{
			Product product = new Product
			{
				CurrentShopId = raldalinConfig.shopID
			};
			// The procedure does the filtering and paging from these parameters. Each price field
			// is the PriceTypeTest entry for the matching configured type, and uploadType is fixed
			// at 2.
			db.AddInParam("shopId", raldalinConfig.shopID.ToString());
			db.AddInParam("PriceField", product.PriceTypeTest[raldalinConfig.PriceType]);
			db.AddInParam("MktPriceField", product.PriceTypeTest[raldalinConfig.MktPriceType]);
			db.AddInParam("costPriceField", product.PriceTypeTest[raldalinConfig.CostPriceType]);
			db.AddInParam("uploadType", 2);
			db.AddInParam("pageIndex", pageIndex);
			db.AddInParam("size", pageSize);
			System.Data.DataTable dataTableByProc = db.GetDataTableByProc("Raldalin_GetUnSyncProduct");
			QueryListResult<RaldalinProductRelations> queryListResult = new QueryListResult<RaldalinProductRelations>
			{
				list = dataTableByProc.ToEntitiyList<RaldalinProductRelations>()
			};
			// count is the number of rows on the returned page, not a total across pages, and
			// pagecount is always reported as 1.
			queryListResult.count = queryListResult.list.Count;
			queryListResult.pagecount = 1;
			queryListResult.pageindex = pageIndex;
			queryListResult.pagesize = pageSize;
			return queryListResult;
		}
	}
}

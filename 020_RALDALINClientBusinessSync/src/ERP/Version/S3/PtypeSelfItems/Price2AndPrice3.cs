/*
 * Reads price data from the ERP tables and returns, one page at a time, the rows still to be
 * synced for a shop. Price2 pulls changed product prices and pre-sale prices, and Price3 pulls
 * sale price-track entries plus entries whose source row has gone. Each query compares an ERP
 * version column with the newest sync time a DAL reports for the shop, wraps the SQL as a derived
 * table "y", and pages it through the shared IDataBase. Parameters added with AddInParam sit on
 * that same db object, so they must be registered before GetResultToTable runs.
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
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.PtypeSelfItems
{

	public class Price2 : V50.Price2
	{
		/// <summary>
		/// Picks non-deleted leaf products (sonnum=0) whose PType_Price row is newer than the
		/// stored maximum, or whose relation has never recorded a PriceUpdateTime.
		/// </summary>
		public override PageResult<List<RaldalinProductRelations>> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, QueryPageParam param)
		{
			int pageCurrent = 0;
			int pageCount = 0;
			// The long returned by the DAL is turned into an SQL literal here, and that literal is
			// then compared with PosDataVersion cast to bigint.
			string maxprice = ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID));
			var dcwhere = GetProductWhereByDcWhere(db, param.dicWhere);

			// The three price columns are chosen by looking up the configured price types in
			// PriceTypeTest, so a type that has no entry throws before any SQL runs. A relation
			// matches either the item ID stored in ErpColorIds or a product that has no item type.
			string strSql = $@"
                select  p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.EntryCode as barCode,
                d.{PriceTypeTest[cfg.PriceType]} as Price,d.{PriceTypeTest[cfg.MktPriceType]} as MktPrice,d.{PriceTypeTest[cfg.CostPriceType]} as CostPrice,convert(bigint,d.PosDataVersion) PriceUpdateTime,
                qp.EcShopProductID,qp.EcShopSkuID,qp.ShopId,
								REPLACE(item.UserCode,'я','-') itemUserCode,
                                item.ItemID ItemTypeId,
                                  REPLACE(item.FullName,'я','-')  itemFullName
                from ptype p with(nolock)
                left join bas_ptype_item item with(nolock) on item.ItemTypeID=p.itemtypeid
                LEFT JOIN RaldalinProductRelations qp with(nolock) on  qp.ErpProductID=p.pid   and (item.ItemID = qp.ErpColorIds or item.ItemID is null)  and qp.shopID={cfg.shopID}
                left join PType_Price d with(nolock) on d.ptypeid=p.typeId 
                where p.deleted=0 and p.sonnum=0   AND (d.PosDataVersion>{maxprice} or  qp.PriceUpdateTime is null )
                {dcwhere}
                ";

			// "y.ErpProductID" is passed as the paging key, and ascending PriceUpdateTime sends
			// the oldest changes out first.
			db.AddSelect($"({strSql})y", "y.ErpProductID");
			db.SortColumnNames = "y.PriceUpdateTime asc";
			db.PageSize = param.pageSize;
			var dataTable = db.GetResultToTable(param.pageIndex, out pageCurrent, out pageCount);

			// The first out value from GetResultToTable is returned as rowCount and the second as
			// pageCount.
			return new PageResult<List<RaldalinProductRelations>>
			{
				pageCount = pageCount,
				pageSize = param.pageSize,
				rowCount = pageCurrent,
				data = dataTable.ToEntitiyList<RaldalinProductRelations>()
			};
		}
		/// <summary>
		/// Only products that already have a relation for this shop are considered (qpr.ID is not
		/// NULL). Of those, a row is returned when it has no RaldalinProductPrice record yet or
		/// when PosDataVersion is newer than the stored maximum.
		/// </summary>
		public override PageResult<DataTable> GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, QueryUnSyncPreSalePriceParam param)
		{
			string strPreSalesPrice = "";
			//获取商城映射价格
			RaldalinDal dal = new RaldalinDal();
			List<RaldalinPriceRelations> list = dal.GetPriceRelations(db, cfg.shopID);
			// A shop with no price mappings gets null, not an empty page, so callers must check
			// for null.
			if (list == null || list.Count == 0)
			{
				return null;
			}

			foreach (var item in list)
			{
				// Each mapping adds ",pp.<ErpPriceCode>"; for example, codes A and B give
				// ",pp.A,pp.B".
				strPreSalesPrice += $",pp.{item.ErpPriceCode}";
			}

			//获取最大更新时间 
			string strMaxTime = ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxPreSalePriceUpdateTime(db, cfg.shopID));
			string strWhere = "";
			if (!string.IsNullOrEmpty(param.ErpProductNo))
			{
				// Both filters bind the user text as a parameter, and the SQL wraps it in '%' so
				// it matches as a substring.
				db.AddInParam("ErpProductNo", param.ErpProductNo);
				strWhere += " AND p.usercode like '%'+@ErpProductNo+'%' ";
			}
			if (!string.IsNullOrEmpty(param.ErpProductName))
			{
				db.AddInParam("ErpProductName", param.ErpProductName);
				strWhere += " AND p.fullname like '%'+@ErpProductName+'%'";
			}
			string strSql = $@"
            select qpp.ID, p.usercode ErpProductNo,p.fullname ErpProductName,qpr.ID as ProductRelationsID,qpr.EcshopSkuID,
             convert(bigint,pp.PosDataVersion) RaldalinUpdateTime,qpr.shopID,
                pp.PreSalePrice1,pp.PreSalePrice2,pp.PreSalePrice3,pp.PreSalePrice4,
                pp.PreSalePrice5,pp.PreSalePrice6,pp.PreSalePrice7,pp.PreSalePrice8,pp.PreSalePrice9,pp.PreSalePrice10,
								REPLACE(item.UserCode,'я','-') itemUserCode,
                                item.ItemID ItemTypeId,
                                  REPLACE(item.FullName,'я','-')  itemFullName
            from PType_Price pp with(nolock)
            LEFT JOIN ptype p with(nolock) on pp.PTypeID=p.typeId
            left join bas_ptype_item item with(nolock) on item.ItemTypeID=p.itemtypeid
            LEFT JOIN RaldalinProductRelations qpr with(nolock) on qpr.ErpProductID=p.pid   and (item.ItemID = qpr.ErpColorIds or item.ItemID is null)  
            LEFT JOIN RaldalinProductPrice qpp with(nolock) on qpp.ProductRelationsID=qpr.ID
            where qpr.ID is not NULL 
            and ( qpp.ID is NULL or pp.PosDataVersion>{strMaxTime})
            and qpr.shopID={cfg.shopID}
            " + strWhere;
			var tabname = "(" + string.Format(strSql, cfg.shopID, strPreSalesPrice, strMaxTime) + ")y";
			db.AddSelect(tabname, "y.Id");
			db.SortColumnNames = "y.RaldalinUpdateTime asc";
			db.PageSize = param.pageSize;
			int pageCurrent = 0;
			int pageSize = 0;
			// The second out value is held in the local pageSize and returned as pageCount.
			DataTable dt = db.GetResultToTable(param.pageIndex, out pageCurrent, out pageSize);

			return new PageResult<DataTable>
			{
				rowCount = pageCurrent,
				pageCount = pageSize,
				data = dt
			};
		}

	}


	public class Price3 : V50.Price3
	{
		/// <summary>
		/// The SQL builder runs first because it registers the keyword and stypeId parameters on
		/// db, and those are needed by the paged query that follows.
		/// </summary>
		public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
		{
			var querySql = GetPriceTrackSql(db, keyword, cfg);
			db.ColumnNames = "*";
			db.AddSelect($"({querySql})y ", "y.ErpProductID");
			// New rows have no RaldalinPriceTrace match, so their Id is null and they sort by SQL
			// Server's null ordering.
			db.SortColumnNames = "Id asc";
			db.PageSize = pageSize;

			int pageCountI, pageCountp;
			DataTable dt = db.GetResultToTable(pageCurrent, out pageCountI, out pageCountp);



			return new QueryListResult<RaldalinPriceTrace>
			{

				list = dt.ToEntitiyList<RaldalinPriceTrace>(),
				pagesize = pageSize,
				count = pageCountI,
				pagecount = pageCountp
			};
		}

		/// <summary>
		/// isPart limits the result to customers chosen in RaldalinCustomerPriceTrackSelect. The
		/// method is virtual so a derived version can supply different SQL.
		/// </summary>
		public virtual string GetPriceTrackSql(IDataBase db, string keyword, RaldalinConfig cfg, bool isPart = false)
		{
			var strSrec = cfg.Srec;
			// With no Srec configured, the SID of the first Bas_SType row with the fixed FullName
			// is used instead; if that lookup also yields nothing, the branch filter is left out.
			if (string.IsNullOrEmpty(strSrec))
			{
				strSrec = db.GetString("select top 1 SID from Bas_SType where FullName='默认分支机构'");
			}

			// Only track rows whose BtypeFlag equals this configured value are read.
			var saleBtypeFlag = db.GetInt32(" select value from Bas_PriceTrackConfig where Name='SaleBtypeFlag'");

			var maxTime = new RaldalinPriceTraceDal().GetPriceTraceMaxTime(db, cfg.shopID);
			StringBuilder strWhere = new StringBuilder(1000);
			if (!string.IsNullOrEmpty(keyword))
			{
				strWhere.Append(@" and (p.fullname like @keyword or b.fullname like @keyword)");
				// Here the '%' wildcards go into the parameter value itself, whereas the delete
				// query adds them in SQL.
				db.AddInParam("keyword", "%" + keyword + "%");
			}
			if (!string.IsNullOrEmpty(strSrec))
			{
				strWhere.Append(@" and a.sid=@stypeId");
				db.AddInParam("stypeId", strSrec);
			}



			if (isPart)
			{
				// A customer qualifies when its typeId is selected directly or its ParId begins
				// with a selected ID. For example, selected "0001" matches ParId "00010002"
				// because LEFT(ParId,4) is "0001".
				strWhere.Append($@" and EXISTS( select ID from RaldalinCustomerPriceTrackSelect where ( erpCustomerId=b.typeId or erpCustomerId=LEFT(b.ParId,len(erpCustomerId)) ) and shopId={cfg.shopID})");
			}

			// The WHERE clause requires matches in both RaldalinProductRelations and
			// RaldalinCustomerRelations, so those left joins act as inner joins. A row is returned
			// when the sale price changed after maxTime or when no trace row exists yet for that
			// customer, product and unit.
			return
			$@"
                --更新价格列表
               
                 select raldalin.Id,a.Price as Price,b.Bid as ErpBtypeId,b.FullName as ErpBtypeName,p.Pid as ErpProductID,p.UserCode as ErpProductNo,
                 P.FullName as ErpProductName,c.EcShopStoreID as storeId,d.EcShopSkuID as skuId,d.EcShopSkuNo,d.EcShopSkuName,d.OwnerID as SkuOwnerId,
                  d.EcShopProductID as ProductID,b.FullName as storeName,convert(bigint,a.RaldalinUpdateTime) UpdateTime,
                a.uid as ErpUnitid,pu.FullName as ErpUnit,REPLACE(item.UserCode,'я','-') itemUserCode,
                                item.ItemID ItemTypeId,
                                  REPLACE(item.FullName,'я','-')  itemFullName
                from 
                Bas_PriceTrack_Sale a
                left join Bas_btype b on a.bid=b.bid
                left join Bas_ptype p on a.pid=p.pid
                left join RaldalinCustomerRelations c on b.Bid=c.ErpBtypeID and c.shopId={cfg.shopID}
                left join RaldalinProductRelations  d on p.Pid=d.ErpProductID and d.shopId={cfg.shopID}
                left join Bas_PType_Item item with(nolock) on item.ItemID=d.ErpColorIds
                left JOIN Bas_PType_Unit pu ON a.UID = pu.UID
                left JOIN RaldalinPriceTrace raldalin on b.Bid=raldalin.ErpBtypeId and p.Pid=raldalin.ErpProductID and raldalin.shopId={cfg.shopID} and raldalin.ErpUnitId=a.UId
                where  
                a.BtypeFlag='{saleBtypeFlag}'  
                and a.bid=b.bid and a.pid=p.pid
                and p.Pid=d.ErpProductID  and  b.Bid=c.ErpBtypeID
                and (a.RaldalinUpdateTime>{maxTime} or raldalin.Id is null) 
                {strWhere.ToString()}
                ";
		}
		/// <summary>
		/// Finds trace rows already synced for this shop whose matching Bas_PriceTrack_Sale row no
		/// longer exists, which shows up as a null a.Price from the left join. They come back with
		/// Price and UpdateTime set to -1.
		/// </summary>
		public override QueryListResult<RaldalinPriceTrace> GetDeletePriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
		{
			var sid = cfg.Srec;
			if (string.IsNullOrEmpty(sid))
			{
				sid = db.GetString("select top 1 SID from Bas_SType where FullName='默认分支机构'");
			}
			var saleBtypeFlag = db.GetInt32(" select value from Bas_PriceTrackConfig where Name='SaleBtypeFlag'");
			StringBuilder strWhere = new StringBuilder();
			if (!string.IsNullOrEmpty(keyword))
			{
				strWhere.Append(" and (p.fullname like '%'+@keyword+'%' or b.fullname like '%'+@keyword+'%')");
				db.AddInParam("keyword", keyword);
			}

			if (!string.IsNullOrEmpty(sid))
			{
				strWhere.Append(" and a.sid=@stypeId");
				db.AddInParam("stypeId", sid);
			}

			// Traces whose Price is already -1 to -4 are excluded, so rows already marked with
			// those values are not returned again.
			string strSql = $@" select  raldalin.Id,-1 as Price,raldalin.ErpBtypeId,raldalin.ErpBtypeName,raldalin.ErpProductID,raldalin.ErpProductName,
                 raldalin.storeId,raldalin.SkuId,d.OwnerID as SkuOwnerId, d.EcShopProductID as ProductID,b.FullName as storeName,
                  -1 as UpdateTime,
                  pu.uid as ErpUnitid,pu.FullName as ErpUnit
                   from RaldalinPriceTrace raldalin
                   inner join Bas_btype b on b.Bid = raldalin.ErpBtypeId and raldalin.shopId ={cfg.shopID}
                   inner join Bas_ptype p on p.Pid = raldalin.ErpProductID and raldalin.shopId ={cfg.shopID}
                   inner join RaldalinCustomerRelations c on b.Bid = c.ErpBtypeID and c.shopId ={cfg.shopID}
                   inner join RaldalinProductRelations d on p.Pid = d.ErpProductID and d.shopId ={cfg.shopID}
                   left JOIN Bas_PType_Unit pu ON raldalin.ErpUnitId = pu.uid
                   left join Bas_PriceTrack_Sale a on a.bid = b.bid and a.pid = p.pid  and raldalin.ErpUnitId = a.UId and a.BtypeFlag = '{saleBtypeFlag}'
                  where a.Price is null  and raldalin.Price not In(-1, -2, -3, -4) and raldalin.shopId ={cfg.shopID} {strWhere}";
			int pageCount1 = 0;
			int pageCount2 = 0;
			db.ColumnNames = "*";
			db.AddSelect($"({strSql})y ", "y.ErpProductID");
			db.SortColumnNames = "Id asc";
			db.PageSize = pageSize;

			DataTable dt = db.GetResultToTable(pageCurrent, out pageCount1, out pageCount2);
			if (!string.IsNullOrEmpty(keyword))
			{
				db.AddInParam("keyword", keyword);
			}

			return new QueryListResult<RaldalinPriceTrace>
			{
				list = dt.ToEntitiyList<RaldalinPriceTrace>(),
				pagesize = pageSize,
				count = pageCount1,
				pagecount = pageCount2
			};
		}
	}
}

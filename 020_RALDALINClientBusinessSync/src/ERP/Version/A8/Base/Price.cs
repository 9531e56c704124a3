/*
 * Reads and writes product price data that a shop synchronizes with the ERP tables, building paged
 * SQL Server queries through the IDataBase object passed in. For unsynchronized prices, the shop
 * configuration chooses which PType_Price columns to read, and columns set to the average-cost
 * type are filled in afterwards from the Web_Stock_Line stored procedure. Customer price tracking
 * returns the changed prices, plus rows with Price -1 for tracks whose sale price no longer
 * exists. Preset sale prices are mapped through RaldalinPriceRelations and saved per product
 * relation. Most methods add parameters, filters and select settings to db before the final Get
 * call, so all of these must be applied to the same db instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
	/// <summary>
	/// 价格通用处理对象
	/// </summary>
	public class Price : IPrice
	{
		#region Create

		/// <summary>
		/// 平均核算成本在价格类型字典中对应的Key值 
		/// </summary>
		protected const int AverageCostTypeIndex = 16;

		/// <summary>
		/// 获取主数据DBTS
		/// </summary>
		/// <param name="db"></param>
		/// <returns></returns>
		public override string GetDBTS(IDataBase db)
		{
			// @@DBTS is the database's current rowversion value; the table only supplies a row to
			// select it from.
			string strSql = "SELECT top 1 @@DBTS from  PriceTrack_Sale";
			RaldalinDal dal = new RaldalinDal();
			// The raw rowversion bytes are converted to the string form the caller compares
			// against stored sync times.
			return dal.ConvertToTimeSpanString(db.GetBytes(strSql));
		}

		#endregion

		#region Protected Method

		/// <summary>
		/// Cache for PriceTypeTest, filled on the first read and kept for the life of this
		/// instance.
		/// </summary>
		private Dictionary<int, string> _PriceTypeTest;
		/// <summary>
		/// 默认价格类型测试数据
		/// </summary>
		protected Dictionary<int, string> PriceTypeTest
		{
			get
			{
				// The map is built only once; later reads return the same dictionary.
				if (_PriceTypeTest == null)
				{
					// The keys and column names come from Product's map; this class only rewrites
					// the values into SQL expressions.
					var defaultPriceTypeTest = new Product().PriceTypeTest;
					_PriceTypeTest = new Dictionary<int, string>();
					foreach (var key in defaultPriceTypeTest.Keys)
					{
						// The average-cost type has no PType_Price column, so it becomes the
						// literal 0 in the select list. SetProductCostPrice later overwrites that
						// placeholder.
						if (key == AverageCostTypeIndex)
						{
							_PriceTypeTest.Add(key, "0");
						}
						else
						{
							// Other types become columns of alias d, which is PType_Price in
							// GetUnSyncProductPrice. For example, a key mapped to X yields "d.X".
							_PriceTypeTest.Add(key, "d." + defaultPriceTypeTest[key]);
						}
					}
				}
				return _PriceTypeTest;
			}
		}

		/// <summary>
		/// 根据数据查询条件，格式化生成SQL语句中的Where语句
		/// </summary>
		/// <param name="db"></param>
		/// <param name="dicWhere"></param>
		/// <returns></returns>
		protected string GetProductWhereByDcWhere(IDataBase db,Dictionary<string, string> dicWhere)
		{
			// An empty string means no extra conditions; each condition that is added starts with
			// " AND " so it can follow an existing WHERE clause.
			string where = "";
			// A null dictionary adds no parameters and returns "".
			if (dicWhere != null)
			{
				// Adding the parameter here is a side effect on db, so this method must run on the
				// same db before the query that uses @ErpProductNo executes. An empty value still
				// matches every non-null code, because it yields like '%%'.
				if (dicWhere.ContainsKey("ErpProductNo"))
				{
					db.AddInParam("ErpProductNo",dicWhere["ErpProductNo"]);
					where += " AND p.usercode like '%'+@ErpProductNo+'%' ";
				}

				if (dicWhere.ContainsKey("ErpProductName"))
				{
					db.AddInParam("ErpProductName", dicWhere["ErpProductName"]);
					where += " AND p.fullname like '%'+@ErpProductName+'%'";
				}

				// State is skipped when blank, unlike the two name filters, which are applied
				// whenever the key is present.
				if (dicWhere.ContainsKey("State") && !String.IsNullOrWhiteSpace(dicWhere["State"]))
				{
					// The condition uses alias qbp, so the calling query must join
					// raldalinProductBasePrice as qbp.
					db.AddInParam("State", dicWhere["State"]);
					where += " AND qbp.state = @State";
				}

				//只取主单位
				if (dicWhere.ContainsKey("IsDefaultUnit"))
				{
					where += " AND d.IsDefaultUnit = 1";
				}
			}
			// For keys ErpProductNo and State, the result is " AND p.usercode like ... AND
			// qbp.state = @State".
			return where;
		}
		#endregion

		#region Virtual Method
		/// <summary>
		/// 获取商品价格（发送给对换管理平台使用）
		/// </summary>
		/// <param name="db"></param>
		/// <param name="cfg"></param>
		/// <param name="dicWhere">查询条件，不存在表示不需要添加此约束</param>
		/// <param name="pageIndex">当前分页页码</param>
		/// <param name="pageSize">分页大小</param>
		/// <param name="rowCount">总行数</param>
		/// <param name="pageCount">总页数</param>
		/// <returns></returns>
		public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
		{
			// Returns the prices stored in raldalinProductBasePrice for the shop's related
			// products, paged by product id.
			RaldalinDal dal = new RaldalinDal();
			ConvertHelper.LongToMSSqlTimeSpan(dal.GetMaxSyncProductPriceTime(db, cfg.shopID));
			// Must run before GetResultToTable, because it registers the filter parameters on db.
			string dcWhere = GetProductWhereByDcWhere(db,dicWhere);
			// The WHERE repeats qp.ErpProductID=p.Pid, so products without a relation row for this
			// shop are dropped even though the join is a left join. Deleted products and those
			// with sonnum other than 0 are also excluded.
			string sql = string.Format(@"
                select  p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.EntryCode as barCode,
                qbp.Price,qbp.MktPrice,qbp.CostPrice,qbp.unit,qbp.unitId,qbp.remark
                from raldalinProductBasePrice qbp
                left join ptype p on p.Pid=qbp.erpProductId  and qbp.shopId={0}
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={0}
                where p.deleted=0 and p.sonnum=0 and qp.ErpProductID=p.Pid and qp.shopID={0}
                {1}
                "
				, cfg.shopID, dcWhere
		   );
			// The query is wrapped as derived table y so that the paging layer can page it by
			// y.ErpProductID.
			db.AddSelect(string.Format("({0})y", sql), "y.ErpProductID");

			db.PageSize = pageSize;
			// rowCount and pageCount come from the paging call; the rows are mapped to
			// RaldalinProductRelations by column name.
			return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
		}

		/// <summary>
		/// 查询与渠道数据不同步的商品价格（目前只应用于向对换管理平台）
		/// </summary>
		/// <param name="db"></param>
		/// <param name="cfg"></param>
		/// <param name="dicWhere">查询条件，不存在表示不需要添加此约束</param>
		/// <param name="pageIndex">当前分页页码</param>
		/// <param name="pageSize">分页大小</param>
		/// <param name="rowCount">总行数</param>
		/// <param name="pageCount">总页数</param>
		/// <returns></returns>
		public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
		{
			//-->获取查询条件
			string lastSyncTime = ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID));
			// The filter parameters are registered here, before the select is built, so they exist
			// when the paged query runs.
			string dcWhere = GetProductWhereByDcWhere(db,dicWhere);
			//<--
			string sql = string.Format(@"
                select  p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.EntryCode as barCode,
                {1} as Price,{2} as MktPrice,{3} as CostPrice,convert(bigint,d.PosDataVersion) PriceUpdateTime,
                qp.EcShopProductID,qp.EcShopSkuID,qp.ShopId,0 as UnitID,'' as unit
                from ptype p 
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={0}
                left join PType_Price d on d.ptypeid=p.typeId 
                LEFT join raldalinProductBasePrice qbp on p.Pid=qbp.erpProductId and qbp.shopId={0}
                where p.deleted=0 and p.sonnum=0  and qp.ErpProductID=p.pid AND (d.PosDataVersion>{4} or qbp.id is null  )
                {5}
                "
				, cfg.shopID, PriceTypeTest[cfg.PriceType], PriceTypeTest[cfg.MktPriceType]
				, PriceTypeTest[cfg.CostPriceType], lastSyncTime, dcWhere
		   );
			// A row qualifies when its PType_Price PosDataVersion is newer than the last sync
			// time, or when it has no base price row yet (qbp.id is null). The price columns are
			// the PriceTypeTest expressions for the configured types; a type that is not a key in
			// that map makes the lookup throw KeyNotFoundException.
			db.AddSelect(string.Format("({0})y", sql), "y.ErpProductID");
			// Sorting by version ascending returns the oldest changes first, so successive pages
			// move forward through the changes.
			db.SortColumnNames = "y.PriceUpdateTime asc";
			db.PageSize = pageSize;
			List<RaldalinProductRelations> lstResult = db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
			// Only the rows of the current page are adjusted, so the stored-procedure lookup runs
			// once per page.
			if (IsSelectAverageCostType(cfg))
			{
				// Fields configured as the average-cost type hold the 0 placeholder from
				// PriceTypeTest until this call replaces them.
				SetProductCostPrice(db, cfg, lstResult);
			}
			return lstResult;
		}

		/// <summary>
		/// 是否选择了平均核算成本的模式
		/// </summary>
		/// <returns></returns>
		public virtual bool IsSelectAverageCostType(RaldalinConfig cfg)
		{
			// True when any of the three configured price types is 16. For example, PriceType 0,
			// MktPriceType 16 and CostPriceType 1 return true.
			return cfg.CostPriceType == AverageCostTypeIndex || cfg.MktPriceType == AverageCostTypeIndex || cfg.PriceType == AverageCostTypeIndex;
		}

		/// <summary>
		/// 设置对应为平均核算成本模式的价格数据
		/// </summary>
		/// <param name="db"></param>
		/// <param name="cfg"></param>
		/// <param name="list"></param>
		/// <returns></returns>
		public virtual List<RaldalinProductRelations> SetProductCostPrice(IDataBase db, RaldalinConfig cfg, List<RaldalinProductRelations> list)
		{
			// Null or empty input is returned unchanged without calling the stored procedure.
			if (list == null || !list.Any())
			{
				return list;
			}
			// Repeats the IsSelectAverageCostType test, so direct callers also skip the procedure
			// when no field uses average cost.
			if (cfg.CostPriceType != AverageCostTypeIndex && cfg.MktPriceType != AverageCostTypeIndex && cfg.PriceType != AverageCostTypeIndex)
			{
				return list;
			}
			// These fixed arguments drive the Web_Stock_Line stock report; the code relies only on
			// its UserCode, Qty and price columns.
			db.AddInParam("OperatorId", "00001");
			db.AddInParam("Parid", "");
			db.AddInParam("StypeIds", "");
			db.AddInParam("KtypeIds", "");
			db.AddInParam("DisplayActual", 0);
			db.AddInParam("DisplayStop", 0);
			db.AddInParam("PriceType", "0");
			db.AddInParam("Date", null);
			db.AddInParam("DisplayZero", 0);
			db.AddInParam("UserCode", "");
			db.AddInParam("FullName", "");
			db.AddInParam("EntryCode", "");
			db.AddInParam("Standard", "");
			db.AddInParam("Type", "");
			db.AddInParam("Area", "");
			db.AddInParam("vpathVisible", 0);
			db.AddInParam("showstockstop", 0);
			db.AddInParam("ptypeCategoryid", "");
			db.AddInParam("CKtypeIds", "");
			// Per the existing comment, IsShowStopIn = 1 is used to keep zero-stock rows out of
			// the report table.
			db.AddInParam("IsShowStopIn", 1);
			db.AddInParam("intItypeId", "0");
			// If the call returns no data set, no tables or no rows, the list is returned with its
			// placeholder prices unchanged.
			var dataSet = db.GetDataSetByProc("Web_Stock_Line");
			if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count == 0)
			{
				return list;
			}
			var dt = dataSet.Tables[0];
			if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
			{
				return list;
			}
			list.ForEach(i =>
			{
				//选择平均成本价格的情况
				var rows = dt.Select("UserCode='" + (i.ErpProductNo ?? "").Replace("'", "''") + "'");
				// A product with no report row keeps its value from the query.
				if (rows == null || rows.Count() == 0)
				{
					return;
				}


				//如果库存为零的情况下，通过IsShowStopIn限制为不显示无进销存的数据，并不刷新结存价格

				if (rows[0]["Qty"].ToDecimalIfNull(decimal.Zero) == decimal.Zero)
				{
					return;
				}
				//通过现存量功能页面获取到的结存单价更准确，通过IsShowStopIn选项是否让此临时表格不显示库存为0的数据

				decimal avgCost = rows[0]["price"].ToDecimalIfNull(decimal.Zero).ToKeepDecimalPlaces(4);
				// The same average cost can fill more than one field if several configured types
				// are 16.
				if (cfg.CostPriceType == AverageCostTypeIndex)
				{
					i.CostPrice = avgCost;
				}
				if (cfg.MktPriceType == AverageCostTypeIndex)
				{
					i.MktPrice = avgCost;
				}
				if (cfg.PriceType == AverageCostTypeIndex)
				{
					i.Price = avgCost;
				}
			});
			// The list is changed in place and also returned.
			return list;
		}

		/// <summary>
		/// 获取客户等级价格跟踪数据
		/// </summary>
		/// <param name="db"></param>
		/// <param name="keyword"></param>
		/// <param name="cfg"></param>
		/// <param name="pageCurrent">当前页</param>
		/// <param name="pageSize"></param>
		/// <returns></returns>
		public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
		{
			// The stype row selected by cfg.Srec supplies the TypeId that limits the tracked
			// sales.
			db.AddInParam("sid", cfg.Srec);
			string TypeId = db.GetString(@"select TypeId from stype where Sid=@sid");
			// The sale BtypeFlag stored in PriceTrackConfig is passed into the query as a quoted
			// literal.
			int BtypeFlag = db.GetInt32(@" select value from PriceTrackConfig where Name='SaleBtypeFlag'");

			string strWhere = "";
			// The keyword is matched against both the product and the customer full name, and is
			// registered as a parameter only when non-empty.
			if (!string.IsNullOrEmpty(keyword))
			{
				strWhere = " and(p.fullname like '%'+@keyword+'%' or b.fullname like '%'+@keyword+'%')";
				db.AddInParam("keyword", keyword);
			}
			// Returns tracked sale prices for base-unit entries (pu.Rate = 1) whose customer and
			// product are both mapped to this shop's store and SKU. A row is returned only when
			// the price stored in RaldalinPriceTrace differs or is missing. The block after
			// "----同步删除" sits inside a SQL comment and does not run.
			string sql = string.Format(@"
                --更新价格列表
                select a.Price as Price,b.Bid as ErpBtypeId,b.FullName as ErpBtypeName,p.Pid as ErpProductID,
                 P.FullName as ErpProductName,c.EcShopStoreID as storeId,d.EcShopSkuID as skuId,d.OwnerID as SkuOwnerId,
                 d.EcShopProductID as ProductID,b.FullName as storeName
                from 
                PriceTrack_Sale a
                left join btype b on a.BtypeID=b.typeId
                left join ptype p on a.PtypeID=p.typeId
                left join RaldalinCustomerRelations c on b.Bid=c.ErpBtypeID and c.shopId={0}
                left join RaldalinProductRelations  d on p.Pid=d.ErpProductID and d.shopId={0}
                left JOIN PType_Units_Ext pu ON a.ptypeid = pu.ptypeid AND a.UID = pu.UnitsId AND pu.Rate = 1
                left join RaldalinPriceTrace raldalin on raldalin.ErpBtypeId=b.Bid and raldalin.ErpProductID=p.Pid and raldalin.ShopID={0} and c.EcShopStoreID=raldalin.storeId

                where  
                a.StypeId='{1}' and a.BtypeFlag='{2}'  and pu.Rate=1  
                and b.typeId is not null and p.typeId is not NULL
                and d.EcShopSkuID is not null and c.EcShopStoreID is  not null 
                and (raldalin.Price!=a.Price or raldalin.Price is null) {4}
                
               ----同步删除
                 /*
                union all
                 select -1 as Price,raldalin.ErpBtypeId,raldalin.ErpBtypeName,raldalin.ErpProductID,raldalin.ErpProductName,
                 raldalin.storeId,raldalin.SkuId,d.OwnerID as SkuOwnerId, d.EcShopProductID as ProductID,b.FullName as storeName
                   from RaldalinPriceTrace raldalin
                    left join btype b on b.Bid=raldalin.ErpBtypeId and raldalin.shopId={0}      
                    left join ptype p on p.Pid=raldalin.ErpProductID and raldalin.shopId={0}      
                    left join RaldalinCustomerRelations c on b.Bid=c.ErpBtypeID and c.shopId={0}
                    left join RaldalinProductRelations  d on p.Pid=d.ErpProductID and d.shopId={0}
                    left join PriceTrack_Sale a on a.BtypeID=b.typeId and a.PtypeID=p.typeId and a.StypeId='{1}' and a.BtypeFlag='{2}'
                    left JOIN PType_Units_Ext pu ON a.ptypeid = pu.ptypeid AND a.UID = pu.UnitsId AND pu.Rate = 1
                  where   		 
                  b.typeId is not null and p.typeId is not NULL
		          and d.EcShopSkuID is not null and c.EcShopStoreID is  not null 
                  and a.Price is null  and raldalin.Price!=-1 and raldalin.shopId={0}*/      
                ", cfg.shopID, TypeId, BtypeFlag, cfg.PriceTraceTime, strWhere);
			int rowCount = 0, pageCount = 0;
			// All columns of the derived table y are returned, paged by y.ErpProductID.
			db.ColumnNames = "*";
			db.PageSize = pageSize;
			db.AddSelect("(" + sql + ")y ", "y.ErpProductID");
			// rowCount and pageCount come from this query alone.
			DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);

			// The second query uses @keyword as well, so the parameter is registered again before
			// that query runs.
			if (!string.IsNullOrEmpty(keyword))
			{
				db.AddInParam("keyword", keyword);
			}

			// Finds existing traces whose sale price no longer exists (a.Price is null) and
			// returns them with Price -1, which marks them for deletion. Traces already stored as
			// -1 are excluded, so each one is reported only once.
			string sql1 = string.Format(@"
            ----同步删除
                select -1 as Price,raldalin.ErpBtypeId,raldalin.ErpBtypeName,raldalin.ErpProductID,raldalin.ErpProductName,
                 raldalin.storeId,raldalin.SkuId,d.OwnerID as SkuOwnerId, d.EcShopProductID as ProductID,b.FullName as storeName
                   from RaldalinPriceTrace raldalin
                    left join btype b on b.Bid=raldalin.ErpBtypeId and raldalin.shopId={0}      
                    left join ptype p on p.Pid=raldalin.ErpProductID and raldalin.shopId={0}      
                    left join RaldalinCustomerRelations c on b.Bid=c.ErpBtypeID and c.shopId={0}
                    left join RaldalinProductRelations  d on p.Pid=d.ErpProductID and d.shopId={0}
                    left join PriceTrack_Sale a on a.BtypeID=b.typeId and a.PtypeID=p.typeId and a.StypeId='{1}' and a.BtypeFlag='{2}'
                    left JOIN PType_Units_Ext pu ON a.ptypeid = pu.ptypeid AND a.UID = pu.UnitsId AND pu.Rate = 1
                  where   		 
                  b.typeId is not null and p.typeId is not NULL
		          and d.EcShopSkuID is not null and c.EcShopStoreID is  not null 
                  and a.Price is null  and raldalin.Price!=-1 and raldalin.shopId={0} {4}
            ", cfg.shopID, TypeId, BtypeFlag, cfg.PriceTraceTime, strWhere);
			// This query is not paged; every matching row is returned.
			DataTable dt1 = db.GetDataTable(sql1);

			QueryListResult<RaldalinPriceTrace> result = new QueryListResult<RaldalinPriceTrace>();
			result.list = dt.ToEntitiyList<RaldalinPriceTrace>();
			if (dt1 != null && dt1.Rows.Count > 0)
			{
				// The deletion rows are appended after the current page, so count and pagecount do
				// not include them.
				result.list.AddRange(dt1.ToEntitiyList<RaldalinPriceTrace>());
			}
			result.pagesize = pageSize;
			result.count = rowCount;
			result.pagecount = pageCount;
			return result;
		}
		/// <summary>
		/// 获取价格对换关系
		/// </summary>
		/// <param name="db"></param>
		/// <param name="keyWord"></param>
		/// <param name="RelationsType"></param>
		/// <param name="shopID"></param>
		/// <returns></returns>
		public override List<RaldalinPriceRelations> GetRaldalinPriceRelations(IDataBase db, string keyWord, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
		{
			// Lists the ERP price names whose default name starts with 预设售价, each with its mapping
			// to this shop if one exists.
			db.PageSize = pageSize;
			db.AddSelect("PriceNameSet p LEFT JOIN RaldalinPriceRelations qp on p.Id=qp.ErpPriceID and qp.shopID=" + shopID, "p.id");
			db.AddFilter("p.DefaultName like '预设售价%'");
			// RelationsType "1" keeps only mapped prices and "2" only unmapped ones; any other
			// value keeps both.
			if (RelationsType == "1")
			{
				db.AddFilter("qp.ID is not null");
			}
			else if (RelationsType == "2")
			{
				db.AddFilter("qp.ID is null");
			}
			db.ColumnNames = @"qp.ID,p.id as ErpPriceID,p.FiledName as ErpPriceCode,p.DefaultName as ErpPriceOldName,
p.SetName as ErpPriceNewName,qp.EcshopPriceID,qp.EcshopPriceName,qp.CreateTime";
			// A null keyword becomes "", which turns every like into '%%'.
			db.AddInParam("keyWord", keyWord ?? "");
			db.AddFilter("p.DefaultName like '%'+@keyWord+'%' or p.SetName like '%'+@keyWord+'%' or qp.EcshopPriceName like '%'+@keyWord+'%'");

			int pageCount;
			return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinPriceRelations>();
		}
		/// <summary>
		/// 获取A8系统切换（金蝶业务待办）需要待下载的价格
		/// </summary>
		/// <param name="db"></param>
		/// <param name="shopID">渠道ID</param>
		/// <returns></returns>
		public virtual DataTable GetProductPrice(IDataBase db, int shopID)
		{
			//预设售价对换关系
			string ErpArr = "";//ERP预设售价
			string ecShopArr = "";
			RaldalinDal dal = new RaldalinDal();
			List<RaldalinPriceRelations> priceList = dal.GetPriceRelations(db, shopID);
			if (priceList == null || priceList.Count == 0)
			{
				return null;
			}
			foreach (RaldalinPriceRelations item in priceList)
			{
				// For each mapped price code X this appends " pp.X !=qpp.X or" to the change test
				// and ",pp.X" to the select list. The codes are written directly into the SQL as
				// column names.
				ErpArr += string.Format(" pp.{0} !=qpp.{0} or", item.ErpPriceCode);
				ecShopArr += string.Format(",pp.{0}", item.ErpPriceCode);
			}
			// The first branch selects up to 50 mapped products that have no RaldalinProductPrice
			// row. The second selects up to 50 that do have one, so at most 100 rows are returned.
			string aa = @"
            select top 50 qpp.ID,qpr.ID as ProductRelationsID,qpr.EcshopSkuID {1}
            from PType_Price pp
            LEFT JOIN ptype p on pp.PTypeID=p.typeId
            LEFT JOIN RaldalinProductRelations qpr on p.pid=qpr.erpproductid 
            LEFT JOIN RaldalinProductPrice qpp on qpp.ProductRelationsID=qpr.ID
            where qpr.ID is not NULL 
            and qpp.ID is NULL
            and qpr.shopID={0}
            union all
            select top 50 qpp.ID,qpr.ID as ProductRelationsID,qpr.EcshopSkuID{1} 
            from PType_Price pp
            LEFT JOIN ptype p on pp.PTypeID=p.typeId
            LEFT JOIN RaldalinProductRelations qpr on p.pid=qpr.erpproductid 
            LEFT JOIN RaldalinProductPrice qpp on qpp.ProductRelationsID=qpr.ID
            where qpr.ID is not NULL  
            and qpp.ID is not null
            and qpr.shopID={0}  ";
			// The change test is appended after the second branch only, so it limits only the rows
			// that already have a stored price.
			if (!string.IsNullOrEmpty(ErpArr))
			{
				// Trimming 'r' and then 'o' removes the final "or". For codes PreSalePrice1 and
				// PreSalePrice2 this gives "and(  pp.PreSalePrice1 !=qpp.PreSalePrice1 or
				// pp.PreSalePrice2 !=qpp.PreSalePrice2  )".
				aa = aa + "and( " + ErpArr.TrimEnd('r').TrimEnd('o') + " )";
			}

			// {1} places the mapped price columns after EcshopSkuID in both branches.
			return db.GetDataTable(string.Format(aa, shopID, ecShopArr));
		}
		/// <summary>
		/// 保存商品预设售价
		/// </summary>
		/// <param name="db"></param>
		/// <param name="dr"></param>
		/// <returns></returns>
		public override bool SetRaldalinProductPrice(IDataBase db, DataRow dr)
		{
			// dr must contain every column named here; the DataRow indexer throws
			// ArgumentException for a missing column.
			db.AddInParam("ID", dr["ID"]);
			db.AddInParam("ProductRelationsID", dr["ProductRelationsID"]);
			db.AddInParam("PreSalePrice1", dr["PreSalePrice1"]);
			db.AddInParam("PreSalePrice2", dr["PreSalePrice2"]);
			db.AddInParam("PreSalePrice3", dr["PreSalePrice3"]);
			db.AddInParam("PreSalePrice4", dr["PreSalePrice4"]);
			db.AddInParam("PreSalePrice5", dr["PreSalePrice5"]);
			db.AddInParam("PreSalePrice6", dr["PreSalePrice6"]);
			db.AddInParam("PreSalePrice7", dr["PreSalePrice7"]);
			db.AddInParam("PreSalePrice8", dr["PreSalePrice8"]);
			db.AddInParam("PreSalePrice9", dr["PreSalePrice9"]);
			db.AddInParam("PreSalePrice10", dr["PreSalePrice10"]);
			db.AddInParam("RaldalinUpdateTime", dr["RaldalinUpdateTime"]);
			db.AddInParam("ErpUnitId", dr["ErpUnitId"]);
			db.AddInParam("ErpUnit", dr["ErpUnit"]);
			db.AddInParam("ShopId", dr["ShopId"]);
			db.AddInParam("ErpProductId", dr["ErpProductId"]);
			string sql ;
			// An ID that reads as 0 means no stored row is known. Any row with the same product,
			// unit, relation and shop is then deleted before the insert, so that key never gets a
			// duplicate.
			if (dr["ID"].ToInt32IfNull(0)==0)
			{
			   sql=@"
              delete from [RaldalinProductPrice] where ErpProductId=@ErpProductId and ErpUnitId=@ErpUnitId and ProductRelationsID=@ProductRelationsID and shopId=@shopId;
              INSERT INTO [RaldalinProductPrice]
             ([ProductRelationsID], [ErpProductId],[PreSalePrice1], [PreSalePrice2], [PreSalePrice3], [PreSalePrice4], [PreSalePrice5],[PreSalePrice6],[PreSalePrice7],[PreSalePrice8],[PreSalePrice9],[PreSalePrice10],RaldalinUpdateTime,ShopId,ErpUnit,ErpUnitId) 
            VALUES (@ProductRelationsID,@ErpProductId,@PreSalePrice1,@PreSalePrice2,@PreSalePrice3,@PreSalePrice4,@PreSalePrice5,@PreSalePrice6,@PreSalePrice7,@PreSalePrice8,@PreSalePrice9,@PreSalePrice10,@RaldalinUpdateTime,@ShopId,@ErpUnit,@ErpUnitId);";		
	
			}
			else
			{
			   // An existing ID updates the row found by the product, unit, relation and shop key
			   // rather than by ID.
			   sql=@"update RaldalinProductPrice set 
PreSalePrice1=@PreSalePrice1,PreSalePrice2=@PreSalePrice2,PreSalePrice3=@PreSalePrice3,PreSalePrice4=@PreSalePrice4,
PreSalePrice5=@PreSalePrice5,PreSalePrice6=@PreSalePrice6,PreSalePrice7=@PreSalePrice7,PreSalePrice8=@PreSalePrice8,
PreSalePrice9=@PreSalePrice9,PreSalePrice10=@PreSalePrice10,RaldalinUpdateTime=@RaldalinUpdateTime,ShopId=@ShopId,ErpUnit=@ErpUnit,ErpUnitId=@ErpUnitId,
ErpProductId=@ErpProductId 
where ErpProductId=@ErpProductId and ErpUnitId=@ErpUnitId and ProductRelationsID=@ProductRelationsID and shopId=@shopId;";	
			}
			// The result of ExecSQL is returned directly as the save outcome.
			return db.ExecSQL(sql);
		}
		/// <summary>
		/// 获取已存在的同步的商品预设售价
		/// </summary>
		/// <param name="db"></param>
		/// <param name="shopID"></param>
		/// <param name="query"></param>
		/// <returns></returns>
		public override DataTable GetSyncPreSalePrice(IDataBase db, int shopID, QuerySyncPreSalePriceParam query)
		{
			// A null query returns an empty table with no columns, and db is left untouched.
			if(query==null)
			{
			 return new DataTable();	
			}
			db.PageSize = query.pageSize;
			db.AddSelect(string.Format("RaldalinProductPrice qpp LEFT JOIN RaldalinProductRelations qpr on qpp.ErpProductId=qpr.ErpProductId and qpp.ProductRelationsID=qpr.ID and qpp.shopId={0} and qpr.shopID={1}",shopID,shopID), "qpp.ID");
			// The filter repeats the shop conditions from the join, so the left join keeps only
			// rows that have a matching relation.
			db.AddFilter(string.Format(" qpp.ErpProductId=qpr.ErpProductId and qpr.shopID={0} and qpp.shopId={1}",shopID,shopID));
			// A nonzero PriceType keeps rows where any mapped price column equals it. For mapped
			// codes PreSalePrice1 and PreSalePrice3 and PriceType 5, the filter is
			// "qpp.PreSalePrice1=5 OR qpp.PreSalePrice3=5".
			if (query.PriceType != 0)
			{
				RaldalinDal dal = new RaldalinDal();
				List<RaldalinPriceRelations> priceList = dal.GetPriceRelations(db, shopID);
				List<string> dicList = priceList?.Select(i => "qpp." + i.ErpPriceCode).ToList();
				// If no price relations exist, the PriceType filter is dropped and all rows for
				// the shop are returned.
				if (dicList != null && dicList.Any())
				{
					db.AddFilter(string.Join(" OR ", dicList.Select(i => string.Format("{0}={1}", i, query.PriceType))));
				}
			}
			int pageCount,rowCount;
			db.ColumnNames = "qpp.*,qpr.ErpProductNo,qpr.ErpProductName,qpr.EcShopSkuNo,qpr.EcShopSkuName ";
			db.AddWhereByTextBox("qpr.ErpProductNo", query.ErpProductNo, QueryOperator.Like);
			db.AddWhereByTextBox("qpr.ErpProductName", query.ErpProductName, QueryOperator.Like);
			var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
			// The paging totals are written back into the query object, because the method returns
			// only the table.
			query.rowCount = rowCount;
			query.pageCount = pageCount;
			return dt;
		}
		/// <summary>
		/// 获取同步方向为erp=>渠道的未同步预设售价
		/// </summary>
		/// <param name="db"></param>
		/// <param name="pageCurrent"></param>
		/// <param name="pageSize"></param>
		/// <param name="rowCount"></param>
		/// <returns></returns>
		public override DataTable GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg,string ErpProductNo,string ErpProductName,int pageCurrent, int pageSize,out int rowCount)
		{
			// rowCount stays 0 when the method returns early without querying.
			rowCount = 0;
			string ecShopArr = "";
			RaldalinDal dal=new RaldalinDal();
			List<RaldalinPriceRelations> priceList=dal.GetPriceRelations(db,cfg.shopID);
			// With no preset price mappings, the method returns null rather than an empty table.
			if (priceList==null||priceList.Count==0)
			{
				return null;
			}
			foreach (RaldalinPriceRelations item in priceList)
			{
				ecShopArr += string.Format(",pp.{0}", item.ErpPriceCode);
			}
			// The largest stored RaldalinUpdateTime for the shop is the cut-off; rows whose
			// PosDataVersion is greater than it count as changed.
			string lastSyncTime = ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxPreSalePriceUpdateTime(db, cfg.shopID));
			string where = "";
			// The name filters are added only when non-empty, and they use the parameters
			// registered here.
			if (!string.IsNullOrEmpty(ErpProductNo))
			{
				db.AddInParam("ErpProductNo",ErpProductNo);
				where += " AND p.usercode like '%'+@ErpProductNo+'%' ";
			}

			if (!string.IsNullOrEmpty(ErpProductName))
			{
				db.AddInParam("ErpProductName", ErpProductName);
				where += " AND p.fullname like '%'+@ErpProductName+'%'";
			}
			// Selects mapped products that have no stored preset price, or whose PType_Price
			// version is newer than the cut-off. The version is returned as RaldalinUpdateTime so
			// that saving the row advances the cut-off.
			string sql = @"
            select qpp.ID, qpr.ErpProductNo,qpr.ErpProductName,qpr.ID as ProductRelationsID,qpr.EcshopSkuID,qpr.EcShopSkuNo,qpr.EcShopSkuName,
             convert(bigint,pp.PosDataVersion) RaldalinUpdateTime,qpr.shopID,
                pp.PreSalePrice1,pp.PreSalePrice2,pp.PreSalePrice3,pp.PreSalePrice4,
                pp.PreSalePrice5,pp.PreSalePrice6,pp.PreSalePrice7,pp.PreSalePrice8,pp.PreSalePrice9,pp.PreSalePrice10
            from PType_Price pp
            LEFT JOIN ptype p on pp.PTypeID=p.typeId
            LEFT JOIN RaldalinProductRelations qpr on p.pid=qpr.erpproductid 
            LEFT JOIN RaldalinProductPrice qpp on qpp.ProductRelationsID=qpr.ID
            where qpr.ID is not NULL 
            and ( qpp.ID is NULL or pp.PosDataVersion>{2})
            and qpr.shopID={0}
            " + where;
			// string.Format runs after the name filters are appended; only the {0} and {2}
			// placeholders appear in the text.
			string strSql = "(" + string.Format(sql, cfg.shopID, ecShopArr, lastSyncTime) + ")y";
			db.AddSelect(strSql, "y.Id");
			// Ascending version order matches the RaldalinUpdateTime values that
			// SetRaldalinProductPrice stores.
			db.SortColumnNames = "y.RaldalinUpdateTime asc";
			db.PageSize = pageSize;
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
		}

        #region MarsProvider 获取ERP商品价格信息

        public override List<PtypePriceResult> GetPtypePrice(IDataBase db, PtypePriceQueryParam param)
        {
            // An unknown PriceType falls back to the value of the dictionary's first enumerated
            // entry.
            var type = dicPriceType.FirstOrDefault().Value;
            if (dicPriceType.ContainsKey(param.PriceType))
            {
                type = dicPriceType[param.PriceType];
            }
            // The column name comes only from dicPriceType values, and each unit of the mapped SKU
            // gives one price row.
            string sql = @"select distinct p." + type + @" price ,u.FullName unit, p.IsDefaultUnit IsBaseUnit,ex.Rate UnitRate from 
                        PType_Price p 
                        join PType_Units u on u.UnitsId=p.UnitID
                        join ptype pp on p.PTypeID=pp.typeId
                        join RaldalinProductRelations qpr on pp.pid=qpr.erpproductid 
                        join PType_Units_Ext ex on ex.PtypeID=p.PTypeID and p.UnitID=ex.UnitsId
                        where qpr.shopid=@ShopId and qpr.EcShopProductID=@EcShopProductID and qpr.EcShopSkuID=@EcShopSkuID ";

            db.AddInParam("ShopId", param.shopId);
            db.AddInParam("EcShopProductID", param.ecProductId);
            db.AddInParam("EcShopSkuID", param.ecSkuId);
            // An optional unit name limits the result to that unit.
            if (!param.Unit.IsNullOrWhiteSpace())
            {
                sql += @" and u.FullName=@Unit ";
                db.AddInParam("Unit", param.Unit);
            }
            // The default unit comes first, then the other units in ascending conversion rate, so
            // the first row is the one to use by default.
            sql += @" order by p.IsDefaultUnit desc,ex.Rate ";
            return db.GetDataTable(sql).ToEntitiyList<PtypePriceResult>();
        }
        #endregion


		/// <summary>
		/// Dictionary<价目类型，价格字段名称>
		/// </summary>
		private Dictionary<int, string> dicPriceType = new Dictionary<int, string>() { 
			{0, "RecAmgSTypeBuyPrice"},{1, "TopBuyPrice"},{2, "RecAmgSTypeSalePrice"}, {3, "TopSalePrice"} };
		#endregion
	}
}

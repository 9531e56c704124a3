/*
 * Reads product, customer and retail price data from the ERP's S3 tables and turns it into rows
 * for syncing to the shop, overriding the V50.Price versions of these methods. Several readers
 * pick only rows whose row version is above a stored watermark, or rows with no matching Raldalin
 * record yet. They wrap their SQL as a derived table y and page through it with IDataBase. The
 * IDataBase instance carries state between calls: parameters, select, filters, sort and page size
 * must all be set on it before GetResultToTable runs. SetRaldalinProductPrice writes one retail
 * price row back by deleting and inserting, or by updating.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.PtypeSelfItems
{
    /// <summary>
    /// 商品价格管理
    /// </summary>
    public class Price : V50.Price
    {
        /// <summary>
        ///  获取最大价格时间戳（ERP还未提价的数据）
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override string GetDBTS(IDataBase db)
        {
            // @@DBTS is SQL Server's current database timestamp, the last rowversion value used in
            // the database. TOP 1 against PriceTrack_Sale yields it once, but yields no row when
            // that table is empty.
            string sql = @"SELECT top 1 @@DBTS from  PriceTrack_Sale";
            // RaldalinDal converts the raw timestamp bytes into the string form that callers use.
            return new RaldalinDal().ConvertToTimeSpanString(db.GetBytes(sql));
        }

        #region 商品价格
        /// <summary>
        /// 获取商品价格信息
        /// </summary>
        /// <param name="db">数据源对象</param>
        /// <param name="cfg">配置对象</param>
        /// <param name="dicWhere">查询条件</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <param name="rowCount">总记录数</param>
        /// <param name="pageCount">总页数</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            string maxTime = new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID).LongToMSSqlTimeSpan();

            // The returned condition is pasted verbatim after the fixed WHERE filters as {1}. It
            // must therefore be empty or start with a connector such as AND.
            string strWhere = GetProductWhereByDcWhere(db, dicWhere);
            // Reads the shop's stored base prices from raldalinProductBasePrice and attaches
            // product and item data. The REPLACE calls turn the 'я' character into '-' in the item
            // code and name. The item join and the relation join accept either the relation's
            // ErpColorIds item or products that have no item. Because the WHERE clause tests
            // p.deleted and p.sonnum, rows with no matching Bas_PType are dropped, so the left
            // join acts as an inner join.
            string subQuery = string.Format(@"
                select  p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.EntryCode as barCode,
                qbp.Price,qbp.MktPrice,qbp.CostPrice,qbp.unit,qbp.unitId,qbp.remark,
								REPLACE(item.UserCode,'я','-') itemUserCode,
                                item.ItemID ItemTypeId,
                                  REPLACE(item.FullName,'я','-')  itemFullName
                from raldalinProductBasePrice qbp with(nolock) 
                left join Bas_PType p with(nolock)  on p.Pid=qbp.erpProductId  and qbp.shopId={0} 
                left join bas_ptype_item item with(nolock) on item.ItemTypeID=p.itemtypeid
                JOIN RaldalinProductRelations qp with(nolock)  on qp.ecshopskuid=qbp.ecshopskuid   and (item.ItemID = qp.ErpColorIds or item.ItemID is null)  and qp.shopID={0}
                where p.deleted=0 and p.sonnum=0 and qp.ErpProductID=p.Pid and qp.shopID={0}
                {1}
                ", cfg.shopID, strWhere);

            // The subquery becomes derived table y so the paging layer can select from it.
            // y.ErpProductID is the column given with it.
            db.AddSelect(string.Format("({0})y", subQuery), "y.ErpProductID");
            db.PageSize = pageSize;
            // The column aliases in the subquery (ErpProductID, Price, unitId and so on) are what
            // ToEntitiyList sees when it builds the entities.
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// 获取erp系统章节还未提价的所有商品
        /// </summary>
        /// <param name="db">数据源对象</param>
        /// <param name="cfg">配置对象</param>
        /// <param name="dicWhere">查询条件</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <param name="rowCount">总记录数</param>
        /// <param name="pageCount">总页数</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            //当前章节最大同步时间字符串
            string maxTime = new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID).LongToMSSqlTimeSpan();
            // Same pasted-in condition as in GetProductPrice. It lands at {6}, after the version
            // filter.
            string strWhere = GetProductWhereByDcWhere(db, dicWhere);

            // PriceTypeTest turns each configured price type into a Bas_PType_Price column name,
            // which is inlined as d.{0}, d.{1} and d.{2}. A row is returned when its DataVersion
            // is above the watermark or when no base price exists yet for that SKU and unit. For
            // example, with a watermark of 1000, a row at version 1005 is returned, while a row at
            // 990 is returned only if its qbp.id is null.
            string subQuery = string.Format(@"
                select  p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.EntryCode as barCode,
                d.{0} as Price,d.{1} as MktPrice,d.{2} as CostPrice,
                convert(bigint,d.DataVersion) PriceUpdateTime,
                qp.EcShopProductID,qp.EcShopSkuID,qp.ShopId,d.[UID] as UnitID,pu.FullName as unit,
								REPLACE(item.UserCode,'я','-') itemUserCode,
                                item.ItemID ItemTypeId,
                                  REPLACE(item.FullName,'я','-')  itemFullName
                from Bas_PType p  with(nolock) 
				left join bas_ptype_item item with(nolock) on item.ItemTypeid =p.ItemTypeid
                JOIN RaldalinProductRelations qp with(nolock)  on qp.ErpProductID=p.Pid   and (item.ItemID = qp.ErpColorIds or item.ItemID is null)  and qp.shopID={3}
                left join Bas_PType_Price d with(nolock)  on d.PID=p.PID 
                LEFT join Bas_PType_Unit pu with(nolock)  on d.[UID]=pu.[UID]
                LEFT join raldalinProductBasePrice qbp with(nolock)  on qbp.ecshopSkuId=qp.ecshopskuid and d.UID=qbp.unitId and qbp.shopId={4}
                where p.deleted=0 and p.sonnum=0  AND (d.DataVersion>{5} or qbp.id is null  )
                {6}",
                PriceTypeTest[cfg.PriceType], PriceTypeTest[cfg.MktPriceType], PriceTypeTest[cfg.CostPriceType],
                cfg.shopID, cfg.shopID, maxTime
                , strWhere
                );
            // The subquery is wrapped as y just as in GetProductPrice, so PriceUpdateTime can be
            // sorted on from outside.
            db.AddSelect(string.Format("({0})y", subQuery), "y.ErpProductID");

            // Ascending PriceUpdateTime puts older price changes on earlier pages.
            db.SortColumnNames = "y.PriceUpdateTime asc";
            db.PageSize = pageSize;
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }
        #endregion

        #region 客户价格
        /// <summary>
        /// 获取客户价格
        /// </summary>
        /// <param name="keyword">关键字 搜索客户名称 编号、商品  编号和名称</param> 
        /// <param name="cfg">配置信息</param>
        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            // GetPriceTrackSql adds its @keyword and @stypeId parameters to this same db. It
            // therefore has to run on this instance before GetResultToTable executes the query.
            string strSql = GetPriceTrackSql(db, keyword, cfg);

            db.ColumnNames = "*";
            db.AddSelect("(" + strSql + ")y ", "y.ErpProductID");
            // Id comes from a left join to RaldalinPriceTrace, so rows with no saved trace have a
            // null Id. SQL Server sorts nulls first in ascending order.
            db.SortColumnNames = "Id asc";
            db.PageSize = pageSize;
            int rowCount, pageCount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            // Wraps the page together with the counts that GetResultToTable wrote to its out
            // parameters.
            return new QueryListResult<RaldalinPriceTrace>() { list = dt.ToEntitiyList<RaldalinPriceTrace>(), pagesize = pageSize, count = rowCount, pagecount = pageCount };

        }

        /// <summary>
        /// 获取价格轨迹数据SQL
        /// </summary>
        /// <param name="db">数据源</param>
        /// <param name="keyword">模糊搜索</param>
        /// <param name="cfg">配置参数</param>
        /// <param name="isPart">是否部分客户</param>
        /// <returns></returns>
        public override string GetPriceTrackSql(IDataBase db, string keyword, RaldalinConfig cfg, bool isPart = false)
        {
            // Filtering on a branch uses cfg.Srec when it is set. Otherwise it falls back to the
            // first Bas_SType row that has the fixed FullName in the query.
            string stypeId = cfg.Srec;
            if (string.IsNullOrEmpty(stypeId))
            {
                stypeId = db.GetString("select top 1 SID from Bas_SType  with(nolock)  where FullName='默认分支机构'");
            }
            // The SaleBtypeFlag config value is inlined as a.BtypeFlag='{3}', so only sale price
            // tracks with that flag are read.
            int BtypeFlag = db.GetInt32(" select value from Bas_PriceTrackConfig  with(nolock)  where Name='SaleBtypeFlag'");
            // Watermark: a price track is returned only if its RaldalinUpdateTime is above this
            // value or it has no RaldalinPriceTrace row yet.
            long maxPriceTraceTime = new RaldalinPriceTraceDal().GetPriceTraceMaxTime(db, cfg.shopID);

            StringBuilder sbwhere = new StringBuilder(1000);
            if (!string.IsNullOrEmpty(keyword))
            {
                // Each condition starts with " and " because it is appended after the fixed WHERE
                // conditions of the main query.
                sbwhere.Append(" and (p.fullname like @keyword or b.fullname like @keyword)");
                // The % wildcards are added here in C#, so the keyword matches anywhere in the
                // product or customer full name.
                db.AddInParam("keyword", "%" + keyword + "%");
            }
            // If no Srec was configured and the lookup found nothing, no branch filter is added.
            if (!string.IsNullOrEmpty(stypeId))
            {
                sbwhere.Append(" and a.sid=@stypeId");
                db.AddInParam("stypeId", stypeId);
            }

            if (isPart)
            {
                // Limits results to customers chosen in RaldalinCustomerPriceTrackSelect for this
                // shop. A chosen erpCustomerId matches either the customer's own typeId or the
                // start of its ParId. For example, a chosen id '00001' matches a customer whose
                // ParId is '0000100002'.
                sbwhere.Append(string.Format(" and EXISTS( select ID from RaldalinCustomerPriceTrackSelect  with(nolock) where ( erpCustomerId=b.typeId or erpCustomerId=LEFT(b.ParId,len(erpCustomerId)) ) and shopId={0})", cfg.shopID));
            }
            // Joins sale price tracks to customers, products, units and the shop's relation
            // tables. The WHERE clause requires a.bid=b.bid, a.pid=p.pid, p.Pid=d.ErpProductID and
            // b.Bid=c.ErpBtypeID, so only tracks whose customer and product are both related to
            // the shop survive. A product with several relation rows yields one result row per
            // relation.
            string sql = string.Format(@"
                --更新价格列表
                 select raldalin.Id,a.Price as Price,b.Bid as ErpBtypeId,b.FullName as ErpBtypeName,p.Pid as ErpProductID,p.UserCode as ErpProductNo,
                 P.FullName as ErpProductName,c.EcShopStoreID as storeId,d.EcShopSkuID as skuId,d.EcShopSkuNo,d.EcShopSkuName,d.OwnerID as SkuOwnerId,
                  d.EcShopProductID as ProductID,b.FullName as storeName,convert(bigint,a.RaldalinUpdateTime) UpdateTime,
                a.uid as ErpUnitid,pu.FullName as ErpUnit,REPLACE(item.UserCode,'я','-') itemUserCode,
                                item.ItemID ItemTypeId,
                                  REPLACE(item.FullName,'я','-')  itemFullName
                from 
                Bas_PriceTrack_Sale a  with(nolock) 
                left join Bas_btype b  with(nolock)  on a.bid=b.bid
                left join Bas_ptype p  with(nolock)  on a.pid=p.pid
                left join RaldalinCustomerRelations c  with(nolock)  on b.Bid=c.ErpBtypeID and c.shopId={0}
                left join RaldalinProductRelations  d  with(nolock)  on p.Pid=d.ErpProductID and d.shopId={1}
                left join Bas_PType_Item item with(nolock) on item.ItemID=d.ErpColorIds
                left JOIN Bas_PType_Unit pu  with(nolock)  ON a.UID = pu.UID
                left JOIN RaldalinPriceTrace raldalin  with(nolock)  on b.Bid=raldalin.ErpBtypeId and p.Pid=raldalin.ErpProductID and raldalin.shopId={2} and raldalin.ErpUnitId=a.UId
                where  
                a.BtypeFlag='{3}'  
                and a.bid=b.bid and a.pid=p.pid
                and p.Pid=d.ErpProductID  and  b.Bid=c.ErpBtypeID
                and (a.RaldalinUpdateTime>{4} or raldalin.Id is null) 
                {5}
                ", cfg.shopID, cfg.shopID
                                                    , cfg.shopID, BtypeFlag,
                                    maxPriceTraceTime, sbwhere.ToString());

            // Only the text is returned. The parameters it refers to are already on db, so a
            // caller must execute it on the same instance.
            return sql;
        }

        /// <summary>
        /// Key: a join clause that expects an alias qp with an ErpColorIds column. Value: the
        /// matching item columns, with 'я' turned into '-', for a caller to splice into its own
        /// price trace query.
        /// </summary>
        public override KeyValuePair<string, string> GetSyncRaldalinPriceTraceOtherInfo()
        {
            return new KeyValuePair<string, string>(
                "left join Bas_PType_Item item with(nolock) on item.ItemID=qp.ErpColorIds",
                " REPLACE(item.UserCode,'я','-') itemUserCode,item.ItemID ItemTypeId,REPLACE(item.FullName,'я','-')  itemFullName ");

        }
        #endregion

        #region 客户删除的的价格
        /// <summary>
        /// 取客户删除的价格轨迹
        /// </summary>
        /// <param name="db">数据源对象</param>
        /// <param name="keyword">关键字</param>
        /// <param name="cfg">配置参数</param>
        /// <param name="pageCurrent">当前页</param>
        /// <param name="pageSize">页面大小</param>
        /// <returns></returns>
        public override QueryListResult<RaldalinPriceTrace> GetDeletePriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            // Same branch fallback as in GetPriceTrackSql, but the queries here do not use nolock.
            string stypeId = cfg.Srec;
            if (string.IsNullOrEmpty(stypeId))
            {
                stypeId = db.GetString("select top 1 SID from Bas_SType where FullName='默认分支机构'");
            }
            // Inlined below as a.BtypeFlag='{4}', so only tracks with the configured flag count as
            // still existing.
            int BtypeFlag = db.GetInt32(" select value from Bas_PriceTrackConfig where Name='SaleBtypeFlag'");

            string strWhere = "";
            if (!string.IsNullOrEmpty(keyword))
            {
                // Here the % wildcards are added in SQL, so @keyword is passed unchanged. The
                // match is still a contains-match on either full name.
                strWhere = " and (p.fullname like '%'+@keyword+'%' or b.fullname like '%'+@keyword+'%')";
                db.AddInParam("keyword", keyword);
            }
            if (!string.IsNullOrEmpty(stypeId))
            {
                strWhere += " and a.sid=@stypeId";
                db.AddInParam("stypeId", stypeId);
            }

            // Finds saved RaldalinPriceTrace rows for the shop whose customer, product and unit no
            // longer have a sale price track with the configured flag, which the left join shows
            // as a null a.Price. Rows whose stored Price is already -1, -2, -3 or -4 are skipped.
            // Returned rows carry Price -1 and UpdateTime -1. The inner joins also require the
            // customer and product to still have relations in this shop.
            string sql = string.Format(@" select  raldalin.Id,-1 as Price,raldalin.ErpBtypeId,raldalin.ErpBtypeName,raldalin.ErpProductID,raldalin.ErpProductName,
                 raldalin.storeId,raldalin.SkuId,d.OwnerID as SkuOwnerId, d.EcShopProductID as ProductID,b.FullName as storeName,
                  -1 as UpdateTime,
                  pu.uid as ErpUnitid,pu.FullName as ErpUnit
                   from RaldalinPriceTrace raldalin
                   inner join Bas_btype b on b.Bid = raldalin.ErpBtypeId and raldalin.shopId ={0}
                   inner join Bas_ptype p on p.Pid = raldalin.ErpProductID and raldalin.shopId ={1}
                   inner join RaldalinCustomerRelations c on b.Bid = c.ErpBtypeID and c.shopId ={2}
                   inner join RaldalinProductRelations d on p.Pid = d.ErpProductID and d.shopId ={3}
                   left JOIN Bas_PType_Unit pu ON raldalin.ErpUnitId = pu.uid
                   left join Bas_PriceTrack_Sale a on a.bid = b.bid and a.pid = p.pid  and raldalin.ErpUnitId = a.UId and a.BtypeFlag = '{4}'
                  where a.Price is null  and raldalin.Price not In(-1, -2, -3, -4) and raldalin.shopId ={5} {6}", cfg.shopID,
                               cfg.shopID, cfg.shopID, cfg.shopID, BtypeFlag,
                               cfg.shopID, strWhere);
            int rowCount, pageCount;
            db.ColumnNames = "*";
            // The union-free query is wrapped as derived table y for paging, in the same way as in
            // GetPriceTrack.
            db.AddSelect("(" + sql + ")y ", "y.ErpProductID");
            db.SortColumnNames = "Id asc";
            db.PageSize = pageSize;
            // The query runs here with the @keyword and @stypeId parameters added above.
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
            }
            // rowCount and pageCount come from the paging call and are copied into the result.
            return new QueryListResult<RaldalinPriceTrace>() { list = dt.ToEntitiyList<RaldalinPriceTrace>(), pagesize = pageSize, count = rowCount, pagecount = pageCount };

        }
        #endregion

        /// <summary>
        /// 获取同步的零售价
        /// </summary>
        /// <param name="db">数据源对象</param>
        /// <param name="shopID">商城ID</param>
        /// <returns>零售价（多价格字段）数据信息</returns>
        public override DataTable GetProductPrice(IDataBase db, int shopID)
        {
            DataTable dt = new DataTable();
            string priceColums = "";
            string priceColum = "";


            RaldalinDal RaldalinDal = new RaldalinDal();

            #region 价格设置
            // The shop's price relations decide which ERP price columns are compared and returned.
            // With none configured, the method returns null rather than an empty table.
            List<RaldalinPriceRelations> listPriceRelations = RaldalinDal.GetPriceRelations(db, shopID);
            if (listPriceRelations == null || listPriceRelations.Count == 0)
            {
                return null;
            }
            foreach (var item in listPriceRelations)
            {
                // Builds one inequality per configured column joined by " or". For example, codes
                // PreSalePrice1 and PreSalePrice2 give " pp.PreSalePrice1 !=qpp.PreSalePrice1 or
                // pp.PreSalePrice2 !=qpp.PreSalePrice2 or".
                priceColums += string.Format(" pp.{0} !=qpp.{0} or", item.ErpPriceCode);
                // The same codes are inlined as extra output columns at {1}, so ErpPriceCode must
                // be a real column name of the price tables.
                priceColum += string.Format(",pp.{0}", item.ErpPriceCode);
            }
            #endregion

            #region sql
            // The first branch takes up to 50 Bas_PType_Price rows whose product relation has no
            // RaldalinProductPrice row. The second takes up to 50 rows from PType_Price and ptype
            // whose relation already has one. A call therefore returns at most 100 rows.
            string strSql = @"
            select top 50 qpp.ID,qpr.ID as ProductRelationsID,qpr.EcshopSkuID {1}
            from Bas_PType_Price pp
            LEFT JOIN Bas_ptype p on pp.pid=p.pid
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
            // Because it is appended after the second SELECT, the changed-price condition only
            // filters the branch that has an existing RaldalinProductPrice row.
            if (!string.IsNullOrEmpty(priceColums))
            {
                // TrimEnd('r') and then TrimEnd('o') strip the final "or". In the example above,
                // the string ends at "!=qpp.PreSalePrice2 " before the closing parenthesis.
                strSql += "and( " + priceColums.TrimEnd('r').TrimEnd('o') + " )";
            }
            #endregion
            // The placeholders are filled only after the condition is appended: {0} is the shop
            // and {1} is the list of price columns.
            return db.GetDataTable(string.Format(strSql, shopID, priceColum));
        }

        /// <summary>
        /// 商品售价,存在更新，不存在则添加
        /// </summary>
        /// <param name="db">数据源</param>
        /// <param name="dr">插入或更新的数据</param>
        /// <returns></returns>
        public override bool SetRaldalinProductPrice(IDataBase db, DataRow dr)
        {
            // ID only decides which statement runs below. Neither statement matches rows by it.
            db.AddInParam("ID", dr["ID"]);
            db.AddInParam("ProductRelationsID", dr["ProductRelationsID"]);
            // Prices 1 to 10 are always read from the row, so the source table must have those
            // columns.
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
            // The presence of PreSalePrice11 stands for the whole 11–20 group. A row that has
            // PreSalePrice11 but lacks any of 12–20 fails on the missing column.
            if (dr.Table.Columns.Contains("PreSalePrice11"))
            {
                db.AddInParam("PreSalePrice11", dr["PreSalePrice11"]);
                db.AddInParam("PreSalePrice12", dr["PreSalePrice12"]);
                db.AddInParam("PreSalePrice13", dr["PreSalePrice13"]);
                db.AddInParam("PreSalePrice14", dr["PreSalePrice14"]);
                db.AddInParam("PreSalePrice15", dr["PreSalePrice15"]);
                db.AddInParam("PreSalePrice16", dr["PreSalePrice16"]);
                db.AddInParam("PreSalePrice17", dr["PreSalePrice17"]);
                db.AddInParam("PreSalePrice18", dr["PreSalePrice18"]);
                db.AddInParam("PreSalePrice19", dr["PreSalePrice19"]);
                db.AddInParam("PreSalePrice20", dr["PreSalePrice20"]);
            }
            else
            {
                // Without the 11–20 columns, those prices are written as 0 so the fixed 30-price
                // statements still get every parameter.
                db.AddInParam("PreSalePrice11", 0);
                db.AddInParam("PreSalePrice12", 0);
                db.AddInParam("PreSalePrice13", 0);
                db.AddInParam("PreSalePrice14", 0);
                db.AddInParam("PreSalePrice15", 0);
                db.AddInParam("PreSalePrice16", 0);
                db.AddInParam("PreSalePrice17", 0);
                db.AddInParam("PreSalePrice18", 0);
                db.AddInParam("PreSalePrice19", 0);
                db.AddInParam("PreSalePrice20", 0);
            }
            // The 21–25 group is keyed on PreSalePrice21 in the same way and falls back to 0.
            if (dr.Table.Columns.Contains("PreSalePrice21"))
            {
                db.AddInParam("PreSalePrice21", dr["PreSalePrice21"]);
                db.AddInParam("PreSalePrice22", dr["PreSalePrice22"]);
                db.AddInParam("PreSalePrice23", dr["PreSalePrice23"]);
                db.AddInParam("PreSalePrice24", dr["PreSalePrice24"]);
                db.AddInParam("PreSalePrice25", dr["PreSalePrice25"]);
            }
            else
            {
                db.AddInParam("PreSalePrice21", 0);
                db.AddInParam("PreSalePrice22", 0);
                db.AddInParam("PreSalePrice23", 0);
                db.AddInParam("PreSalePrice24", 0);
                db.AddInParam("PreSalePrice25", 0);
            }
            if (dr.Table.Columns.Contains("PreSalePrice30"))
            {
                db.AddInParam("PreSalePrice26", dr["PreSalePrice26"]);
                db.AddInParam("PreSalePrice27", dr["PreSalePrice27"]);
                db.AddInParam("PreSalePrice28", dr["PreSalePrice28"]);
                db.AddInParam("PreSalePrice29", dr["PreSalePrice29"]);
                db.AddInParam("PreSalePrice30", dr["PreSalePrice30"]);
            }
            else
            {
                db.AddInParam("PreSalePrice26", 0);
                db.AddInParam("PreSalePrice27", 0);
                db.AddInParam("PreSalePrice28", 0);
                db.AddInParam("PreSalePrice29", 0);
                db.AddInParam("PreSalePrice30", 0);
            }
            // The version, unit, shop and product fields are required columns of dr whichever
            // branch runs.
            db.AddInParam("RaldalinUpdateTime", dr["RaldalinUpdateTime"]);
            db.AddInParam("ErpUnitId", dr["ErpUnitId"]);
            db.AddInParam("ErpUnit", dr["ErpUnit"]);
            db.AddInParam("ShopId", dr["ShopId"]);
            db.AddInParam("ErpProductId", dr["ErpProductId"]);
            
            string strSql = "";
            // A missing, null or zero ID means no RaldalinProductPrice row is known, so any row for
            // the same relation, unit and shop is deleted before the insert; this keeps one row
            // per (ProductRelationsID, ErpUnitId, shopId) even when an earlier sync left one
            // behind.
            if (dr["ID"].ToInt32IfNull(0) == 0)
            {
                // Deletes any row for the same relation, unit and shop, then inserts one with all
                // 30 price columns.
                strSql = @"
              delete from [RaldalinProductPrice] where ProductRelationsID=@ProductRelationsID and ErpUnitId=@ErpUnitId and shopId=@shopId;
              INSERT INTO [RaldalinProductPrice]
             ([ProductRelationsID], [ErpProductId],
                [PreSalePrice1],[PreSalePrice2],[PreSalePrice3], [PreSalePrice4],
                [PreSalePrice5],[PreSalePrice6],[PreSalePrice7],[PreSalePrice8],
                [PreSalePrice9],[PreSalePrice10],
                [PreSalePrice11],[PreSalePrice12],[PreSalePrice13],[PreSalePrice14],
                [PreSalePrice15],[PreSalePrice16],[PreSalePrice17],[PreSalePrice18],
                [PreSalePrice19],[PreSalePrice20],[PreSalePrice21],[PreSalePrice22],
                [PreSalePrice23],[PreSalePrice24],[PreSalePrice25],[PreSalePrice26],
                [PreSalePrice27],[PreSalePrice28],[PreSalePrice29],[PreSalePrice30],
                RaldalinUpdateTime,ShopId,ErpUnit,ErpUnitId) 
            VALUES (
                @ProductRelationsID,@ErpProductId,
                @PreSalePrice1,@PreSalePrice2,@PreSalePrice3,@PreSalePrice4,
                @PreSalePrice5,@PreSalePrice6,@PreSalePrice7,@PreSalePrice8,
                @PreSalePrice9,@PreSalePrice10,
                @PreSalePrice11,@PreSalePrice12,@PreSalePrice13,@PreSalePrice14,
                @PreSalePrice15,@PreSalePrice16,@PreSalePrice17,@PreSalePrice18,
                @PreSalePrice19,@PreSalePrice20,@PreSalePrice21,@PreSalePrice22,
                @PreSalePrice23,@PreSalePrice24,@PreSalePrice25,@PreSalePrice26,
                @PreSalePrice27,@PreSalePrice28,@PreSalePrice29,@PreSalePrice30,
                @RaldalinUpdateTime,@ShopId,@ErpUnit,@ErpUnitId);";
            }
            else
            {
                // Updates the row located by ProductRelationsID, ErpUnitId and shopId. If no such
                // row exists, nothing is written.
                strSql = @"update RaldalinProductPrice set 
                        PreSalePrice1=@PreSalePrice1,PreSalePrice2=@PreSalePrice2,PreSalePrice3=@PreSalePrice3,PreSalePrice4=@PreSalePrice4,
                        PreSalePrice5=@PreSalePrice5,PreSalePrice6=@PreSalePrice6,PreSalePrice7=@PreSalePrice7,PreSalePrice8=@PreSalePrice8,
                        PreSalePrice9=@PreSalePrice9,PreSalePrice10=@PreSalePrice10,
                        PreSalePrice11=@PreSalePrice11,PreSalePrice12=@PreSalePrice12,PreSalePrice13=@PreSalePrice13,PreSalePrice14=@PreSalePrice14,
                        PreSalePrice15=@PreSalePrice15,PreSalePrice16=@PreSalePrice16,PreSalePrice17=@PreSalePrice17,PreSalePrice18=@PreSalePrice18,
                        PreSalePrice19=@PreSalePrice19,PreSalePrice20=@PreSalePrice20,PreSalePrice21=@PreSalePrice21,PreSalePrice22=@PreSalePrice22,
                        PreSalePrice23=@PreSalePrice23,PreSalePrice24=@PreSalePrice24,PreSalePrice25=@PreSalePrice25,PreSalePrice26=@PreSalePrice26,
                        PreSalePrice27=@PreSalePrice27,PreSalePrice28=@PreSalePrice28,PreSalePrice29=@PreSalePrice29,PreSalePrice30=@PreSalePrice30,
                        RaldalinUpdateTime=@RaldalinUpdateTime,ShopId=@ShopId,ErpUnit=@ErpUnit,ErpUnitId=@ErpUnitId,
                        ErpProductId=@ErpProductId 
                        where ProductRelationsID=@ProductRelationsID and ErpUnitId=@ErpUnitId and shopId=@shopId;";
            }
            // The two statements run as one batch for the insert path. The bool comes straight
            // from ExecSQL.
            return db.ExecSQL(strSql);
        }

        #region 编辑价格信息

        public override DataTable GetSyncPreSalePrice(IDataBase db, int shopID, QuerySyncPreSalePriceParam query)
        {
            // A null query gives an empty table, and no state is set on db.
            if (query == null)
            {
                return new DataTable();
            }
            db.PageSize = query.pageSize;
            // Selects the shop's saved retail prices joined to their relation, product and item,
            // with qpp.ID given alongside the table expression.
            db.AddSelect("RaldalinProductPrice qpp with(nolock)  " + string.Format(" LEFT JOIN RaldalinProductRelations qpr with(nolock) on qpp.ProductRelationsID=qpr.id and qpp.shopId={0}  and qpr.shopID={1}", shopID, shopID) + " left join Bas_PType_Item item with(nolock)  on item.ItemID=qpr.ErpColorIds  left join Bas_PType b with(nolock)  on b.pid=qpr.erpproductid ", "qpp.ID");
            db.AddFilter(string.Format(" qpp.shopID={0}", shopID));
            // Drops saved prices whose relation is missing or has no ERP product.
            db.AddFilter(" qpr.ErpProductID IS NOT NULL ");

            // A PriceType of 0 means no price filter.
            if (query.PriceType != 0)
            {
                RaldalinDal RaldalinDal = new RaldalinDal();
                // The null-conditional leaves the list null when GetPriceRelations returns null,
                // and then no filter is added.
                List<string> lstPriceColumn = RaldalinDal.GetPriceRelations(db, shopID)?.Select(i => "qpp." + i.ErpPriceCode).ToList();
                if (lstPriceColumn != null && lstPriceColumn.Any())
                {
                    // Keeps rows where any configured price column equals PriceType. For example,
                    // codes PreSalePrice1 and PreSalePrice3 with PriceType 5 give
                    // "qpp.PreSalePrice1=5 OR qpp.PreSalePrice3=5".
                    db.AddFilter(string.Join(" OR ", lstPriceColumn.Select(i => $"{i}={query.PriceType}")));
                }
            }

            // REPLACE turns the 'я' character into '-' in the item code and name, as in the other
            // queries.
            db.ColumnNames = @"qpp.*,b.usercode ErpProductNo,b.fullname ErpProductName,REPLACE(item.UserCode,'я','-') itemUserCode,
                                item.ItemID ItemTypeId,
                                  REPLACE(item.FullName,'я','-')  itemFullName ";

            db.AddWhereByTextBox("b.usercode", query.ErpProductNo, QueryOperator.LeftLike);
            db.AddWhereByTextBox("b.fullname", query.ErpProductName, QueryOperator.LeftLike);

            // Sorting by product keeps all units of one product next to each other across pages.
            db.SortColumnNames = "qpp.ErpProductId asc";

            int rowCount, pageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            // The counts are returned through the query object, because the DataTable alone
            // carries only the page.
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt;
        }

        public override DataTable GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, string ErpProductNo, string ErpProductName, int pageCurrent, int pageSize, out int rowCount)
        {
            // Three batches test whether Bas_PType_Price has PreSalePrice11, 21 and 30. They come
            // back as Tables[0], [1] and [2] in that order.
            string priceColumExitSql = @"
                    SELECT * FROM sysCOLUMNs WHERE id =object_id('Bas_PType_Price') and name = 'PreSalePrice11';
                    SELECT * FROM sysCOLUMNs WHERE id =object_id('Bas_PType_Price') and name = 'PreSalePrice21';
                    SELECT * FROM sysCOLUMNs WHERE id =object_id('Bas_PType_Price') and name = 'PreSalePrice30';
            ";
            DataSet priceColumExit = db.GetDataSet(priceColumExitSql);

            

            // An out parameter must be set before the early return below.
            rowCount = 0;
            string priceColums = "";
            #region 价格设置
            RaldalinDal RaldalinDal = new RaldalinDal();
            List<RaldalinPriceRelations> listPriceRelations = RaldalinDal.GetPriceRelations(db, cfg.shopID);
            // With no price relations configured, the method returns null, as GetProductPrice
            // does.
            if (listPriceRelations == null || listPriceRelations.Count == 0)
            {
                return null;
            }
            foreach (var item in listPriceRelations)
            {
                 
                priceColums += string.Format(",pp.{0}", item.ErpPriceCode);
            }
            #endregion
            // Watermark: a price row is returned when its DataVersion is above this value or when
            // no saved RaldalinProductPrice exists for its relation, unit and shop.
            string maxtime = new RaldalinDal().GetMaxPreSalePriceUpdateTime(db, cfg.shopID).LongToMSSqlTimeSpan();
            string strWhere = "";
            if (!string.IsNullOrEmpty(ErpProductNo))
            {
                db.AddInParam("ErpProductNo", ErpProductNo);
                // The % wildcards are added in SQL, so the product number matches anywhere in
                // usercode.
                strWhere += " AND p.usercode like '%'+@ErpProductNo+'%' ";
            }
            if (!string.IsNullOrEmpty(ErpProductName))
            {
                db.AddInParam("ErpProductName", ErpProductName);
                strWhere += " AND p.fullname like '%'+@ErpProductName+'%'";
            }
            // Each optional column group ends with a comma, so the text lines up in front of the
            // fixed pp.PreSalePrice1 list at {0}.
            string strSql = "";
            // If the 11–20 columns are missing, they are left out of the select. They are then
            // absent from the result row too, and SetRaldalinProductPrice writes 0 for them.
            if(priceColumExit.Tables[0] != null && priceColumExit.Tables[0].Rows.Count > 0)
            {
                strSql += @" pp.PreSalePrice11,pp.PreSalePrice12,pp.PreSalePrice13,pp.PreSalePrice14,
                                        pp.PreSalePrice15,pp.PreSalePrice16,pp.PreSalePrice17,pp.PreSalePrice18,
                                        pp.PreSalePrice19,pp.PreSalePrice20,";
            }

            if (priceColumExit.Tables[1] != null && priceColumExit.Tables[1].Rows.Count > 0)
            {
                strSql += @" pp.PreSalePrice21,pp.PreSalePrice22,pp.PreSalePrice23,pp.PreSalePrice24,
                                        pp.PreSalePrice25,";
            }
            // As in SetRaldalinProductPrice, the presence of PreSalePrice30 stands for the whole
            // 26–30 group.
            if (priceColumExit.Tables[2] != null && priceColumExit.Tables[2].Rows.Count > 0)
            {
                strSql += @" pp.PreSalePrice26,pp.PreSalePrice27,pp.PreSalePrice28,pp.PreSalePrice29,
                                        pp.PreSalePrice30,";
            }
            // Returns each ERP price row, per product and unit, for products related to this shop
            // that are either new to RaldalinProductPrice or changed since the watermark. The qpp
            // join matches on unit as well, so each unit of a product is tracked separately.
            string subQuery = string.Format(@"(
            select qpp.ID,p.pid as ErpProductID,p.usercode ErpProductNo,p.fullname ErpProductName,qpr.ID as ProductRelationsID,qpr.EcshopSkuID,pu.UID as ErpUnitId,pu.FullName as ErpUnit,
             convert(bigint,pp.DataVersion) RaldalinUpdateTime,qpr.shopID,
                {0}
                pp.PreSalePrice1,pp.PreSalePrice2,pp.PreSalePrice3,pp.PreSalePrice4,
                pp.PreSalePrice5,pp.PreSalePrice6,pp.PreSalePrice7,pp.PreSalePrice8,pp.PreSalePrice9,pp.PreSalePrice10,
								REPLACE(item.UserCode,'я','-') itemUserCode,
                                item.ItemID ItemTypeId,
                                  REPLACE(item.FullName,'я','-')  itemFullName
            from Bas_PType_Price pp with(nolock) 
            left join Bas_PType_Unit pu with(nolock)  on pp.UID=pu.UID
            LEFT JOIN Bas_ptype p with(nolock)  on pp.pid=p.pid
            LEFT JOIN RaldalinProductRelations qpr with(nolock)  on p.pid=qpr.erpproductid and qpr.shopId={1}
			left join Bas_PType_Item item with(nolock) on qpr.ErpColorIds=item.itemid 
            LEFT JOIN RaldalinProductPrice qpp with(nolock)  on qpp.ProductRelationsID=qpr.ID and pp.UID=qpp.ErpUnitId and qpp.shopId={2}
            where qpr.ID is not NULL 
            AND qpr.ErpProductID IS NOT NULL 
            and ( qpp.ID is NULL or pp.DataVersion>{3})
            and qpr.shopID={4}
            {5} )y", strSql, cfg.shopID, cfg.shopID, maxtime, cfg.shopID, strWhere);

            // subQuery already ends with its alias y. y.Id is null for rows that have no saved
            // price yet.
            db.AddSelect(subQuery, "y.Id");

            // Sorting by ErpProductID and then RaldalinUpdateTime keeps each product's units
            // together and pushes older changes first within a product.
            db.SortColumnNames = "y.ErpProductID asc, y.RaldalinUpdateTime asc";

            db.PageSize = pageSize;
            int pageCount;
            // rowCount is filled through the method's out parameter. The local pageCount is
            // discarded.
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
        }
        #endregion



    }
}

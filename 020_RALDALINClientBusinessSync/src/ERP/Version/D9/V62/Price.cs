/*
 * Reads and writes price data for one shop, moving it between the D9 ERP tables (BD_Goods,
 * BD_Goods_Price, BD_PriceName) and the Raldalin mapping and price tables. SQL text is built here
 * and handed to an IDataBase instance, which does the paging, filtering and execution. Most read
 * methods run in the same order: register parameters on db, build an inner query, wrap it with
 * AddSelect as a derived table, set page size and sort, then call GetResultToTable. Price column
 * names come from config through the lazily filled PriceTypeTest map or from stored price
 * mappings, so the SQL changes with configuration. Pre-sale rows from GetUnSyncPreSalePrice feed
 * SetRaldalinProductPrice, which copies Price1 to Price10 into PreSalePrice1 to PreSalePrice10
 * through PreSalePriceMap.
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

namespace RALDALIN.Client.Business.Sync.ERP.Version.D9.V62
{
    /// <summary>
    /// 价格同步（含预售价获取）
    /// </summary>
    public class Price : global::RALDALIN.Client.Business.Sync.ERP.Interface.IPrice
    {


        /// <summary>
        /// Cache for PriceTypeTest; it stays null until the property is first read.
        /// </summary>
        private Dictionary<int, string> _PriceTypeTest;
        /// <summary>
        /// Cache for PreSalePriceMap, built on first access and reused after that.
        /// </summary>
        private Dictionary<string, string> _preSalePriceMap;

        public override string GetDBTS(IDataBase db)
        {
            string sql = @"SELECT top 1 @@DBTS from  PriceTrack_Sale";
            return new RaldalinDal().ConvertToTimeSpanString(db.GetBytes(sql));
        }


        /// <summary>
        /// Maps a configured price type number to a BD_Goods_Price column name, taken from
        /// ProductD9Helper.PriceTypeMap on first access. Indexing it with a number that is not in
        /// the map throws KeyNotFoundException.
        /// </summary>
        protected Dictionary<int, string> PriceTypeTest
        {
            get
            {
                if (_PriceTypeTest == null)
                {
                    _PriceTypeTest = ProductD9Helper.PriceTypeMap;
                }
                return _PriceTypeTest;
            }
        }


        /// <summary>
        ///编辑参数后添加到sql
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // Returns a fragment that starts with AND, or an empty string when dicWhere is null or
            // has none of the known keys. The fragment refers to parameters added to this same db,
            // so it must run on that instance. ErpProductNo and ErpProductName are matched as
            // substrings even when empty, while a blank State is skipped. Example: {ErpProductNo:
            // "A1"} yields " AND p.GoodsNo like '%'+@ErpProductNo+'%' ".
            string cb_sql = "";


            if (dicWhere != null)
            {
                if (dicWhere.ContainsKey("ErpProductNo"))
                {
                    db.AddInParam("ErpProductNo", dicWhere["ErpProductNo"]);
                    cb_sql += " AND p.GoodsNo like '%'+@ErpProductNo+'%' ";
                }

                if (dicWhere.ContainsKey("ErpProductName"))
                {
                    db.AddInParam("ErpProductName", dicWhere["ErpProductName"]);
                    cb_sql += " AND p.GoodsName like '%'+@ErpProductName+'%'";
                }

                if (dicWhere.ContainsKey("State") && !string.IsNullOrWhiteSpace(dicWhere["State"]))
                {
                    db.AddInParam("State", dicWhere["State"]);
                    // qbp is an alias that the caller's query must define; both GetProductPrice
                    // and GetUnSyncProductPrice join raldalinProductBasePrice as qbp.
                    cb_sql += " AND qbp.state = @State";
                }

            }
            return cb_sql;
        }

        public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID));

            string cb_sql = GetProductWhereByDcWhere(db, dicWhere); //编辑查询条件
            // Lists stored base prices for the shop, one row per raldalinProductBasePrice entry,
            // joined to the ERP product and to BD_Goods_Price on a matching unit. The WHERE clause
            // keeps only products that are not deleted, have Stt=1 and have a relation row for
            // this shop, so the relation LEFT JOIN acts as an inner match.
            string sql = $@"
                select  p.GoodsID as ErpProductID,p.GoodsNo as ErpProductNo,p.GoodsName as ErpProductName,gp.Unit as ErpUnit,gp.BarCode,
                qbp.Price,qbp.MktPrice,qbp.CostPrice,qbp.unit,qbp.unitId,qbp.remark
                from raldalinProductBasePrice qbp
                left join BD_Goods p on p.GoodsID=qbp.erpProductId  and qbp.shopId={cfg.shopID}
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.GoodsID and qp.shopID={cfg.shopID}
                left join BD_Goods_Price gp on p.GoodsID=gp.GoodsID and qbp.unitId=gp.UnitID
                where p.Del=0 and p.Stt=1 and qp.ErpProductID=p.GoodsID and qp.shopID={cfg.shopID}
                {cb_sql}";

            // The query becomes derived table y, keyed by y.ErpProductID for paging; rowCount and
            // pageCount come back through the out parameters.
            db.AddSelect("(" + sql + ")y", "y.ErpProductID");
            db.PageSize = pageSize;
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 获取未同步的商品基价
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            // Rows count as changed when BD_Goods_Price.RaldalinUpdateTime is greater than this
            // value; products with no base-price row for the shop are always included.
            long longUpTime = new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID);

            string cb_sql = GetProductWhereByDcWhere(db, dicWhere);
            // Each configured price type picks a BD_Goods_Price column through PriceTypeTest. For
            // example, if the map sends cfg.PriceType to Price2, the query reads d.Price2 as
            // Price. The names are placed into the SQL text, so they must be real column names.
            string real_price = PriceTypeTest[cfg.PriceType];
            string mkt_price = PriceTypeTest[cfg.MktPriceType];
            //这里所有的价格都通过定位来确定实际的同步规则
            string cost_price = PriceTypeTest[cfg.CostPriceType];

            // A product is returned when it is active, mapped to this shop, and either has no
            // base-price row yet or has a BD_Goods_Price row updated after the last synced time.
            // RaldalinUpdateTime is also exposed as a bigint PriceUpdateTime so it can be used as
            // a sort key.
            string sql = $@"
                select p.GoodsID as ErpProductID,p.GoodsNo as ErpProductNo,p.GoodsName as ErpProductName,d.Unit as ErpUnit,d.BarCode,
                d.{real_price} as Price,d.{mkt_price} as MktPrice,d.{cost_price} as CostPrice,convert(bigint,d.RaldalinUpdateTime) as PriceUpdateTime,
                qp.EcShopProductID,qp.EcShopSkuID,qp.ShopId,d.UnitID,d.Unit
                from BD_Goods p 
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.GoodsID and qp.shopID={cfg.shopID}
                left join BD_Goods_Price d on d.GoodsID=p.GoodsID 
                LEFT join raldalinProductBasePrice qbp on p.GoodsID=qbp.erpProductId and qbp.shopId={cfg.shopID}
                where p.Del=0 and p.Stt=1 and qp.ErpProductID=p.GoodsID and qp.shopID={cfg.shopID}
                AND (qbp.id is null or d.RaldalinUpdateTime>{longUpTime} )
                {cb_sql}";

            db.AddSelect("(" + sql + ")y", "y.ErpProductID");
            // Ascending update time puts the oldest changes on the first pages.
            db.SortColumnNames = "y.PriceUpdateTime asc";
            db.PageSize = pageSize;
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            // Registers cfg.Srec as @sid on db ahead of the queries that run on it below.
            db.AddInParam("sid", cfg.Srec);

            // Latest trace time already stored for the shop; it is passed into GetPriceTrackSql to
            // build the trace query.
            long traceTime = new RaldalinPriceTraceDal().GetPriceTraceMaxTime(db, cfg.shopID);

            string cb_sql = "";
            if (!string.IsNullOrEmpty(keyword))
            {
                // The keyword condition uses aliases p and b, so both SQL texts it is appended to
                // must define them.
                cb_sql = " and(p.GoodsName like '%'+@keyword+'%' or b.BTypeName like '%'+@keyword+'%')";//编辑商品名称查询条件
                db.AddInParam("keyword", keyword);
            }
            string sql = $"{PriceD9Helper.GetPriceTrackSql(cfg, traceTime)} {cb_sql}";
            int rowCount = 0;
            int pageCount = 0;
            db.ColumnNames = "*";
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y ", "y.ErpProductID");

            // Only this paged query sets rowCount and pageCount.
            var List = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinPriceTrace>();

            if (!string.IsNullOrEmpty(keyword))
                db.AddInParam("keyword", keyword);
            // Delete rows for the shop, filtered by the same keyword condition, are read without
            // paging and appended after the page. The list can therefore hold more than pageSize
            // items, while count covers only the paged trace rows.
            string sqlDelete = $"{PriceD9Helper.GetSyncDeleteSql(cfg.shopID)} {cb_sql}";
            var dtDelete = db.GetDataTable(sqlDelete);
            if (dtDelete != null && dtDelete.Rows.Count > 0)
            {
                List.AddRange(dtDelete.ToEntitiyList<RaldalinPriceTrace>());
            }

            return new QueryListResult<RaldalinPriceTrace>
            {
                list = List,
                pagesize = pageSize,
                count = rowCount,
                pagecount = pageCount
            };
        }

        public override QueryListResult<RaldalinPriceTrace> GetDeletePriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            string cb_sql = "";
            if (!string.IsNullOrEmpty(keyword))
            {
                cb_sql = " and (p.GoodsName like '%'+@keyword+'%' or b.BTypeName like '%'+@keyword+'%')";//编辑商品名称查询条件
                db.AddInParam("keyword", keyword);
            }
            // Pages only the delete rows from GetSyncDeleteSql, ordered by Id ascending; unlike
            // GetPriceTrack, it reads no trace time and includes no trace rows.
            string sql = $" {PriceD9Helper.GetSyncDeleteSql(cfg.shopID)} {cb_sql}";
            int rowCount = 0;
            int pageCount = 0;
            db.ColumnNames = "*";
            db.AddSelect("(" + sql + ")y ", "y.ErpProductID");
            db.SortColumnNames = "Id asc";

            db.PageSize = pageSize;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            if (!string.IsNullOrEmpty(keyword))
                db.AddInParam("keyword", keyword);
            return new QueryListResult<RaldalinPriceTrace>
            {
                list = dt.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize,
                count = rowCount,
                pagecount = pageCount
            };
        }
        /// <summary>
        /// 获取价格映射列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="keyWord"></param>
        /// <param name="RelationsType"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinPriceRelations> GetRaldalinPriceRelations(IDataBase db, string keyWord, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinPriceRelations> list = new List<RaldalinPriceRelations>();
            int pageCount = 0;
            // Results are capped at 10: the inner query takes the top 10 preset prices, the page
            // size is clamped, and rowCount is clamped below. Example: a pageSize of 20 becomes
            // 10, and a rowCount of 12 is reported as 10.
            int topSize = 10;//默认最多标准价到10个
            db.PageSize = pageSize > topSize ? topSize : pageSize;
            string strWhere = "where 1=1 ";
            // "1" keeps price names that already have a relation for the shop and "2" keeps those
            // without one; any other value applies no mapping filter.
            switch (RelationsType)
            {
                case "1"://已映射
                    strWhere += " and qp.ID is not null";
                    break;
                case "2"://未映射
                    strWhere += " and qp.ID is null";
                    break;
            }
            if (!string.IsNullOrEmpty(keyWord))
            {
                // The wildcards are added to the parameter value, so @keyWord is used directly
                // with like against the old name, the new name and the shop price name.
                db.AddInParam("keyWord", "%" + keyWord + "%");
                strWhere += " and (p1.ErpPriceOldName like @keyWord or p1.ErpPriceNewName like @keyWord or qp.EcshopPriceName like @keyWord)";
            }

            // The inner query selects BD_PriceName rows whose PriceName starts with 预设价. The
            // mapping filter and the keyword are applied after the join, to at most those 10 rows.
            string sql = $@"select qp.ID,qp.EcshopPriceID,qp.EcshopPriceName,qp.CreateTime, p1.* from  (
                select  top {topSize} p.PriceID as ErpPriceID,p.ColName as ErpPriceCode,p.PriceName as ErpPriceOldName,
                p.DisplayName as ErpPriceNewName
                from  BD_PriceName p
                where p.PriceName like '预设价%' 
            ) p1 
                LEFT JOIN RaldalinPriceRelations qp on p1.ErpPriceID = qp.ErpPriceID and qp.shopID ={shopID}
                {strWhere}";

            db.AddSelect("(" + sql + ") p2", "p2.Id");
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            rowCount = rowCount > topSize ? topSize : rowCount;
            return dt.ToEntitiyList<RaldalinPriceRelations>();
        }

        /// <summary>
        /// 获取完整的精价数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public virtual DataTable GetProductPrice(IDataBase db, int shopID)
        {
            DataTable dt = new DataTable();
            string str = "";
            string s2 = "";
            RaldalinDal bll = new RaldalinDal();
            // Every mapped price code becomes both a compared column and a selected column; with
            // no mappings the method returns null instead of a table.
            List<RaldalinPriceRelations> list = bll.GetPriceRelations(db, shopID);
            if (list == null || list.Count == 0) return null;
            foreach (RaldalinPriceRelations item in list)
            {
                // Example: mappings Price1 and Price2 build str as " pp.Price1 !=qpp.Price1 or
                // pp.Price2 !=qpp.Price2 or" and s2 as ",pp.Price1,pp.Price2".
                str += string.Format(" pp.{0} !=qpp.{0} or", item.ErpPriceCode);
                s2 += string.Format(",pp.{0}", item.ErpPriceCode);
            }

            // Two branches, each capped at 50 rows. The first takes products mapped to the shop
            // that have no RaldalinProductPrice row yet, and the second takes those that already
            // have one. {0} is the shop ID and {1} is the list of extra price columns.
            string sql = @"
            select top 50 qpp.ID,qpr.ID as ProductRelationsID,qpr.EcshopSkuID {1}
            from BD_Goods_Price pp
            LEFT JOIN BD_Goods p on pp.GoodsID=p.GoodsID
            LEFT JOIN RaldalinProductRelations qpr on p.GoodsID=qpr.erpproductid 
            LEFT JOIN RaldalinProductPrice qpp on qpp.ProductRelationsID=qpr.ID
            where qpr.ID is not NULL 
            and qpp.ID is NULL
            and qpr.shopID={0}
            union all
            select top 50 qpp.ID,qpr.ID as ProductRelationsID,qpr.EcshopSkuID{1} 
            from BD_Goods_Price pp
            LEFT JOIN BD_Goods p on pp.GoodsID=p.GoodsID
            LEFT JOIN RaldalinProductRelations qpr on p.GoodsID=qpr.erpproductid 
            LEFT JOIN RaldalinProductPrice qpp on qpp.ProductRelationsID=qpr.ID
            where qpr.ID is not NULL  
            and qpp.ID is not null
            and qpr.shopID={0}  ";

            if (!string.IsNullOrEmpty(str))
            {
                // The condition is appended after the second branch, so it filters only rows that
                // already have a stored price. TrimEnd('r') then TrimEnd('o') strips the final
                // "or", so the example above ends as "pp.Price1 !=qpp.Price1 or pp.Price2
                // !=qpp.Price2 ".
                sql += "and( " + str.TrimEnd('r').TrimEnd('o') + " )";
            }

            return db.GetDataTable(string.Format(sql, shopID, s2));
        }
        /// <summary>
        /// 预售价
        /// </summary>
        public virtual Dictionary<string, string> PreSalePriceMap
        {
            get
            {
                if (_preSalePriceMap == null)
                {
                    // Maps each PreSalePriceN parameter name to the PriceN column read from the
                    // source row, for N from 1 to 10. The property is virtual, so a subclass can
                    // point the parameters at other columns.
                    _preSalePriceMap = new Dictionary<string, string>
                    {
                        { "PreSalePrice1","Price1"},
                        { "PreSalePrice2","Price2"},
                        { "PreSalePrice3","Price3"},
                        { "PreSalePrice4","Price4"},
                        { "PreSalePrice5","Price5"},
                        { "PreSalePrice6","Price6"},
                        { "PreSalePrice7","Price7"},
                        { "PreSalePrice8","Price8"},
                        { "PreSalePrice9","Price9"},
                        { "PreSalePrice10","Price10"}
                    };
                }
                return _preSalePriceMap;
            }
        }





        /// <summary>
        /// 添加预售价格过程
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dr"></param>
        /// <returns></returns>
        public override bool SetRaldalinProductPrice(IDataBase db, DataRow dr)
        {
            // The row must contain ID, ProductRelationsID, Price1 to Price10 (through
            // PreSalePriceMap), RaldalinUpdateTime, ErpUnitId, ErpUnit, ShopId and ErpProductId,
            // which are the columns GetUnSyncPreSalePrice returns. A missing column makes the
            // DataRow indexer throw ArgumentException.
            db.AddInParam("ID", dr["ID"]);
            db.AddInParam("ProductRelationsID", dr["ProductRelationsID"]);
            db.AddInParam("PreSalePrice1", dr[PreSalePriceMap["PreSalePrice1"]]);
            db.AddInParam("PreSalePrice2", dr[PreSalePriceMap["PreSalePrice2"]]);
            db.AddInParam("PreSalePrice3", dr[PreSalePriceMap["PreSalePrice3"]]);
            db.AddInParam("PreSalePrice4", dr[PreSalePriceMap["PreSalePrice4"]]);
            db.AddInParam("PreSalePrice5", dr[PreSalePriceMap["PreSalePrice5"]]);
            db.AddInParam("PreSalePrice6", dr[PreSalePriceMap["PreSalePrice6"]]);
            db.AddInParam("PreSalePrice7", dr[PreSalePriceMap["PreSalePrice7"]]);
            db.AddInParam("PreSalePrice8", dr[PreSalePriceMap["PreSalePrice8"]]);
            db.AddInParam("PreSalePrice9", dr[PreSalePriceMap["PreSalePrice9"]]);
            db.AddInParam("PreSalePrice10", dr[PreSalePriceMap["PreSalePrice10"]]);

            db.AddInParam("RaldalinUpdateTime", dr["RaldalinUpdateTime"]);
            db.AddInParam("ErpUnitId", dr["ErpUnitId"]);
            db.AddInParam("ErpUnit", dr["ErpUnit"]);
            db.AddInParam("ShopId", dr["ShopId"]);
            db.AddInParam("ErpProductId", dr["ErpProductId"]);

            string sql = "";
            // An ID that ToInt32IfNull(0) turns into 0 means no stored row was matched. Any row
            // with the same product, unit and shop is deleted before the insert, which leaves one
            // row for that key.
            if (dr["ID"].ToInt32IfNull(0) == 0)
            {
                sql = @"
              delete from [RaldalinProductPrice] where ErpProductId=@ErpProductId and ErpUnitId=@ErpUnitId and shopId=@shopId;
              INSERT INTO [RaldalinProductPrice]
             ([ProductRelationsID], [ErpProductId],[PreSalePrice1], [PreSalePrice2], [PreSalePrice3], [PreSalePrice4], [PreSalePrice5],[PreSalePrice6],[PreSalePrice7],[PreSalePrice8],[PreSalePrice9],[PreSalePrice10],RaldalinUpdateTime,ShopId,ErpUnit,ErpUnitId) 
            VALUES (@ProductRelationsID,@ErpProductId,@PreSalePrice1,@PreSalePrice2,@PreSalePrice3,@PreSalePrice4,@PreSalePrice5,@PreSalePrice6,@PreSalePrice7,@PreSalePrice8,@PreSalePrice9,@PreSalePrice10,@RaldalinUpdateTime,@ShopId,@ErpUnit,@ErpUnitId);";
            }
            else
            {
                // Otherwise the stored row is found by product, unit and shop rather than by ID,
                // and every price and key column is overwritten.
                sql = @"update RaldalinProductPrice set 
PreSalePrice1=@PreSalePrice1,PreSalePrice2=@PreSalePrice2,PreSalePrice3=@PreSalePrice3,PreSalePrice4=@PreSalePrice4,
PreSalePrice5=@PreSalePrice5,PreSalePrice6=@PreSalePrice6,PreSalePrice7=@PreSalePrice7,PreSalePrice8=@PreSalePrice8,
PreSalePrice9=@PreSalePrice9,PreSalePrice10=@PreSalePrice10,RaldalinUpdateTime=@RaldalinUpdateTime,ShopId=@ShopId,ErpUnit=@ErpUnit,ErpUnitId=@ErpUnitId,
ErpProductId=@ErpProductId 
where ErpProductId=@ErpProductId and ErpUnitId=@ErpUnitId and shopId=@shopId;";
            }
            return db.ExecSQL(sql);
        }
        

        #region 获取数据D9的定价表数，没有erpproductid，UnitID等信息
        #region

        /// <summary>
        /// 获取已经同步的商品预售价
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override DataTable GetSyncPreSalePrice(IDataBase db, int shopID, QuerySyncPreSalePriceParam query)
        {
            // A null query yields an empty table and writes no page counts.
            if (query == null) return new DataTable();
            db.PageSize = query.pageSize;
            // Joins stored pre-sale prices to their product relation for the shop. The AddFilter
            // below repeats the join keys as a filter, so unmatched relations drop out.
            db.AddSelect($"RaldalinProductPrice qpp LEFT JOIN RaldalinProductRelations qpr on qpp.ErpProductId=qpr.ErpProductId and qpp.ProductRelationsID=qpr.ID and qpp.shopId={shopID} and qpr.shopID={shopID}", "qpp.ID");
            db.AddFilter($" qpp.ErpProductId=qpr.ErpProductId and qpr.shopID={shopID} and qpp.shopId={shopID}");

            // A nonzero PriceType keeps rows where any mapped price column equals it. Example:
            // mappings Price1 and Price3 with PriceType 5 give the filter "qpp.Price1=5 OR
            // qpp.Price3=5". With no mappings, no filter is added.
            if (query.PriceType != 0)
            {
                RaldalinDal bll = new RaldalinDal();
                List<RaldalinPriceRelations> list = bll.GetPriceRelations(db, shopID);
                var fields = list?.Select(i => "qpp." + i.ErpPriceCode).ToList();
                if (fields != null && fields.Any())
                {
                    db.AddFilter(string.Join(" OR ", fields.Select(i => $"{i}={query.PriceType}")));
                }
            }

            db.ColumnNames = "qpp.*,qpr.ErpProductNo,qpr.ErpProductName,qpr.EcShopSkuNo,qpr.EcShopSkuName ";
            db.AddWhereByTextBox("qpr.ErpProductNo", query.ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("qpr.ErpProductName", query.ErpProductName, QueryOperator.Like);
            int rowCount = 0;
            int pageCount = 0;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            // Page counts are written back into the query object, which is how callers receive
            // them.
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt;
        }

        /// <summary>
        /// 获取未同步的商品预售价
        /// </summary>
        /// <returns></returns>
        public override DataTable GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, string ErpProductNo, string ErpProductName, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            string str = "";
            RaldalinDal bll = new RaldalinDal();
            List<RaldalinPriceRelations> list = bll.GetPriceRelations(db, cfg.shopID);
            // With no price mappings, null is returned and rowCount stays at 0.
            if (list == null || list.Count == 0) return null;
            foreach (RaldalinPriceRelations item in list)
            {
                str += string.Format(",pp.{0}", item.ErpPriceCode);
            }
            // Latest pre-sale update time stored for the shop; ERP price rows changed after it
            // count as unsynced.
            long longUpTime = new RaldalinDal().GetMaxPreSalePriceUpdateTime(db, cfg.shopID);
            ConvertHelper.LongToMSSqlTimeSpan(longUpTime);

            //编辑参数后添加到sql
            string cb_sql = "";
            if (!string.IsNullOrEmpty(ErpProductNo))
            {
                db.AddInParam("ErpProductNo", ErpProductNo);
                cb_sql += " AND p.GoodsNo like '%'+@ErpProductNo+'%' ";
            }

            if (!string.IsNullOrEmpty(ErpProductName))
            {
                db.AddInParam("ErpProductName", ErpProductName);
                cb_sql += " AND p.GoodsName like '%'+@ErpProductName+'%'";
            }

            // Returns one row per ERP price unit of a product mapped to the shop. qpp matches on
            // both relation and unit, so a unit with no stored row, or with a newer
            // RaldalinUpdateTime, is returned. The columns match what SetRaldalinProductPrice
            // reads, including Price1 to Price10.
            string sql = $@"
            select qpp.ID, qpr.ErpProductNo,qpr.ErpProductName,qpr.ID as ProductRelationsID,qpr.EcshopSkuID,
                pp.RaldalinUpdateTime,qpr.shopID,pp.Unit as ErpUnit,pp.UnitID as ErpUnitId,
                pp.Price1,pp.Price2,pp.Price3,pp.Price4,
                pp.Price5,pp.Price6,pp.Price7,pp.Price8,pp.Price9,pp.Price10,
                p.GoodsID as ErpProductId
            from BD_Goods_Price pp
            LEFT JOIN BD_Goods p on pp.GoodsID=p.GoodsID
            LEFT JOIN RaldalinProductRelations qpr on p.GoodsID=qpr.erpproductid 
            LEFT JOIN RaldalinProductPrice qpp on qpp.ProductRelationsID=qpr.ID and qpp.ErpUnitId=pp.UnitID
            where qpr.ID is not NULL 
            and ( qpp.ID is NULL or pp.RaldalinUpdateTime>{longUpTime})
            and qpr.shopID={cfg.shopID}
            {cb_sql}";

            string sqlcolumn = "(" + sql + ")y";
            // Paged by y.Id, which is null for units that have no stored row yet.
            db.AddSelect(sqlcolumn, "y.Id");
            // Sorting by RaldalinUpdateTime ascending pages the oldest changes first, so rows stored
            // from one page do not hide older unsynced ones.
            db.SortColumnNames = "y.RaldalinUpdateTime asc";
            db.PageSize = pageSize;
            int pageCount = 0;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt;
        }

        #endregion
        #endregion
    }
}

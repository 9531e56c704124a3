/*
 * Reads ERP product prices, unit prices and customer price tracks, and compares them with the
 * Raldalin relation and price tables for one shop, so that only new or changed rows are returned
 * for syncing. Most queries are built as SQL text, wrapped as a derived table `y` through
 * `db.AddSelect`, and read one page at a time with `GetResultToTable`. Filter values are passed
 * with `db.AddInParam` on the same `db` instance, so they must be added before that instance runs
 * the query. Incremental reads compare the ERP `DataVersion` or `RaldalinUpdateTime` columns with
 * the highest time already stored for the shop, and also return rows that have no stored
 * counterpart yet. `SetRaldalinProductPrice` saves rows from `GetUnSyncPreSalePrice`, and the
 * stored times become the threshold for the next read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V20
{
    /// <summary>
    /// 价格业务类
    /// </summary>
    public class Price : Interface.IPrice
    {
        public override string GetDBTS(IDataBase db)
        {
            string sql = @"SELECT top 1 @@DBTS from  PriceTrack_Sale";
            return new  RaldalinDal().ConvertToTimeSpanString(db.GetBytes(sql));
        }
        #region 价格策略内容

        /// <summary>
        /// Cache for `PriceTypeTest`; it stays null until the property is first read.
        /// </summary>
        Dictionary<int, string> _PriceTypeTest;
        /// <summary>
        /// Maps a configured price type number to a column name of `Bas_PType_Price`. The map is
        /// loaded once from `A8.Base.Product` and then reused. `GetUnSyncProductPrice` indexes it
        /// with the shop's configured types, so a type missing from the map throws
        /// `KeyNotFoundException`.
        /// </summary>
        protected Dictionary<int, string> PriceTypeTest
        {
            get
            {
                if (_PriceTypeTest == null)
                {
                    _PriceTypeTest = new A8.Base.Product().PriceTypeTest;
                }
                return _PriceTypeTest;
            }
        }
        #endregion

        #region 拼接货品条件语句
        /// <summary>
        /// Builds extra `AND` clauses for product queries and registers their parameters on `db`,
        /// so the returned text only works in a query run on the same `db`. A null dictionary gives
        /// an empty string. Product number and name are matched as substrings even when their value
        /// is empty, which matches every non-null value. `State` is added only when it is not
        /// blank. It refers to alias `qbp`, so callers must join `raldalinProductBasePrice` as
        /// `qbp`.
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            string sql = "";
            if (dicWhere != null)
            {
                if (dicWhere.ContainsKey("ErpProductNo"))
                {
                    db.AddInParam("ErpProductNo", dicWhere["ErpProductNo"]);
                    sql += " AND p.usercode like '%'+@ErpProductNo+'%' ";

                }

                if (dicWhere.ContainsKey("ErpProductName"))
                {

                    db.AddInParam("ErpProductName", dicWhere["ErpProductName"]);
                    sql += " AND p.fullname like '%'+@ErpProductName+'%'";

                }
                if (dicWhere.ContainsKey("State") && !string.IsNullOrWhiteSpace(dicWhere["State"]))
                {

                    db.AddInParam("State", dicWhere["State"]);
                    sql += " AND qbp.state = @State";

                }
            }
            return sql;
        }
        #endregion

        #region 商品价格(赋码品牌基本价格)
        /// <summary>
        /// 获取已同步的价格
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="dicWhere"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxSyncProductPriceTime(db,cfg.shopID));
            // The clauses refer to aliases `p` and `qbp`, which the query below defines.
            string wheresql = GetProductWhereByDcWhere(db, dicWhere);
            // Synced base prices come from `raldalinProductBasePrice`. The WHERE clause repeats
            // the `qp` join condition, so only products that have a relation row for this shop are
            // kept, as with an inner join. Deleted products and rows with `sonnum` other than 0
            // are dropped.
            string sql = string.Format(@"
                select  p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.EntryCode as barCode,
                qbp.Price,qbp.MktPrice,qbp.CostPrice,qbp.unit,qbp.unitId,qbp.remark
                from raldalinProductBasePrice qbp
                left join Bas_PType p on p.Pid=qbp.erpProductId  and qbp.shopId={0}
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={0}
                where p.deleted=0 and p.sonnum=0 and qp.ErpProductID=p.Pid and qp.shopID={0}
                {1}
                ", cfg.shopID, wheresql);
            // Wraps the query as derived table `y` and uses `ErpProductID` as the key for paging.
            db.AddSelect(string.Format("({0})y", sql), "y.ErpProductID");

            db.PageSize = pageSize;
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            // The highest product price time already synced for this shop, converted to the SQL
            // literal that is compared with `DataVersion` below.
            string DBTS = ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID));
            string wheresql = GetProductWhereByDcWhere(db, dicWhere);
            // Column placeholders 0–2 are filled with names taken from `PriceTypeTest`. For
            // example, if `cfg.PriceType` maps to `PreSalePrice1`, then `Price` is read from
            // `d.PreSalePrice1`. A unit price is returned when its `DataVersion` is newer than the
            // synced time, or when no base price row exists yet for the same product, unit and
            // shop.
            string sql3 = string.Format(@"
                select  p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.EntryCode as barCode,
                d.{0} as Price,d.{1} as MktPrice,d.{2} as CostPrice,
                convert(bigint,d.DataVersion) PriceUpdateTime,
                qp.EcShopProductID,qp.EcShopSkuID,qp.ShopId,d.[UID] as UnitID,pu.FullName as unit
                from Bas_PType p 
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={3}
                left join Bas_PType_Price d on d.PID=p.PID 
                LEFT join Bas_PType_Unit pu on d.[UID]=pu.[UID]
                LEFT join raldalinProductBasePrice qbp on p.Pid=qbp.erpProductId and d.UID=qbp.unitId and qbp.shopId={4}
                where p.deleted=0 and p.sonnum=0  and qp.ErpProductID=p.pid AND (d.DataVersion>{5} or qbp.id is null  )
                {6}",
               PriceTypeTest[cfg.PriceType],
                PriceTypeTest[cfg.MktPriceType],
                PriceTypeTest[cfg.CostPriceType],
                cfg.shopID, cfg.shopID, DBTS, wheresql);
            db.AddSelect(string.Format("({0})y",sql3), "y.ErpProductID");

            // Sorting by ascending version lets the caller save pages in order, so the synced time
            // only moves forward.
            db.SortColumnNames = "y.PriceUpdateTime asc";
            db.PageSize = pageSize;
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }
        #endregion

        #region 客户价格

        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            // The SQL also registers its parameters on `db`, so it must be built before paging
            // runs on the same instance.
            string sql = GetPriceTrackSql(db, keyword, cfg);
            db.ColumnNames = "*";
            db.AddSelect("(" + sql + ")y ","y.ErpProductID");
            // `Id` comes from `RaldalinPriceTrace` and is null for tracks that were never synced.
            // In SQL Server, nulls sort first in ascending order, so those tracks come before
            // tracks that were already synced.
            db.SortColumnNames = "Id asc";
            db.PageSize = pageSize;
            int rowCount;
            int pageCount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            var reslut = new QueryListResult<RaldalinPriceTrace>()
            {
                list = dt.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize,
                count = rowCount,
                pagecount = pageCount
            };
            return reslut;
        }

        /// <summary>
        /// Builds the customer price track query and registers its parameters on `db`. When
        /// `isPart` is true, only customers listed in `RaldalinCustomerPriceTrackSelect` for the
        /// shop are included.
        /// </summary>
        public virtual string GetPriceTrackSql(IDataBase db, string keyword, RaldalinConfig cfg, bool isPart = false)
        {
            // The branch filter comes from the config. If none is set, the first `SID` whose full
            // name equals the fixed branch name in the query is used instead. If that lookup also
            // returns nothing, no branch filter is applied.
            string sid = cfg.Srec;
            if (string.IsNullOrEmpty(sid))
            {
                sid = db.GetString("select top 1 SID from Bas_SType where FullName='默认分支机构'");
            }
            // Only sale tracks whose `BtypeFlag` equals the value stored under `SaleBtypeFlag` in
            // `Bas_PriceTrackConfig` are read.
            int BtypeFlag = db.GetInt32(" select value from Bas_PriceTrackConfig where Name='SaleBtypeFlag'");
            // z is the latest synced track time for the shop. Tracks with a newer
            // RaldalinUpdateTime, or with no RaldalinPriceTrace row yet, are returned.
            long z = new RaldalinPriceTraceDal().GetPriceTraceMaxTime(db, cfg.shopID);
            StringBuilder sb = new StringBuilder(1000);
            if (!string.IsNullOrEmpty(keyword))
            {
                sb.Append(" and (p.fullname like @keyword or b.fullname like @keyword)");
                // The wildcards are part of the parameter value, so the SQL compares with plain
                // `like @keyword`.
                db.AddInParam("keyword", "%" + keyword + "%");
            }
            if (!string.IsNullOrEmpty(sid))
            {
                sb.Append(" and a.sid=@stypeId");
                db.AddInParam("stypeId", sid);
            }
            //指向客户
            if (isPart)
            {
                // A customer matches when its id is listed, or when its `ParId` starts with a
                // listed id. For example, a listed id `0001` matches `ParId` `00010002`, because
                // `LEFT(ParId, 4)` is `0001`.
                sb.Append(string.Format(" and EXISTS( select ID from RaldalinCustomerPriceTrackSelect where ( erpCustomerId=b.typeId or erpCustomerId=LEFT(b.ParId,len(erpCustomerId)) ) and shopId={0})", cfg.shopID));
            }
            // The WHERE clause repeats the customer and product relation joins, so tracks are kept
            // only when both the customer and the product are mapped for this shop. The
            // left-joined `RaldalinPriceTrace` row is matched by customer, product, shop and unit.
            // Its `Id` is returned so the caller can tell an update from a new row.
            string sql = string.Format(@"
                --更新价格列表
               
                 select raldalin.Id,a.Price as Price,b.Bid as ErpBtypeId,b.FullName as ErpBtypeName,p.Pid as ErpProductID,p.UserCode as ErpProductNo,
                 P.FullName as ErpProductName,c.EcShopStoreID as storeId,d.EcShopSkuID as skuId,d.EcShopSkuNo,d.EcShopSkuName,d.OwnerID as SkuOwnerId,
                  d.EcShopProductID as ProductID,b.FullName as storeName,convert(bigint,a.RaldalinUpdateTime) UpdateTime,
                a.uid as ErpUnitid,pu.FullName as ErpUnit
                from 
                Bas_PriceTrack_Sale a
                left join Bas_btype b on a.bid=b.bid
                left join Bas_ptype p on a.pid=p.pid
                left join RaldalinCustomerRelations c on b.Bid=c.ErpBtypeID and c.shopId={0}
                left join RaldalinProductRelations  d on p.Pid=d.ErpProductID and d.shopId={1}
                left JOIN Bas_PType_Unit pu ON a.UID = pu.UID
                left JOIN RaldalinPriceTrace raldalin on b.Bid=raldalin.ErpBtypeId and p.Pid=raldalin.ErpProductID and raldalin.shopId={2} and raldalin.ErpUnitId=a.UId
                where  
                a.BtypeFlag='{3}'  
                and a.bid=b.bid and a.pid=p.pid
                and p.Pid=d.ErpProductID  and  b.Bid=c.ErpBtypeID
                and (a.RaldalinUpdateTime>{4} or raldalin.Id is null) 
                {5}
                ", cfg.shopID, cfg.shopID, cfg.shopID, BtypeFlag, z, sb.ToString());
            return sql;
        }
        /// <summary>
        /// 获取已删除的客户价格
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="cfg"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinPriceTrace> GetDeletePriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            
            // The branch and `BtypeFlag` are resolved the same way as in `GetPriceTrackSql`.
            string sid = cfg.Srec;
            if (string.IsNullOrEmpty(sid))
            {
                sid = db.GetString("select top 1 SID from Bas_SType where FullName='默认分支机构'");
            }
            int BtypeFlag = db.GetInt32(" select value from Bas_PriceTrackConfig where Name='SaleBtypeFlag'");
            string keyWordsql = "";
            if (!string.IsNullOrEmpty(keyword))
            {
                // Unlike `GetPriceTrackSql`, the wildcards are added in the SQL here and the
                // parameter holds the raw keyword.
                keyWordsql = " and (p.fullname like '%'+@keyword+'%' or b.fullname like '%'+@keyword+'%')";
                db.AddInParam("keyword", keyword);
            }
            if (!string.IsNullOrEmpty(sid))
            {
                keyWordsql += " and a.sid=@stypeId";
                db.AddInParam("stypeId", sid);
            }
            // Returns synced trace rows whose sale track no longer matches: the left join on
            // `Bas_PriceTrack_Sale` finds no row, so `a.Price` is null. Each result has `Price`
            // and `UpdateTime` set to -1. Trace rows whose stored price is already -1 to -4 are
            // skipped. The inner joins require the customer and product to still exist and to
            // still be mapped for the shop.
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
                  where a.Price is null  and raldalin.Price not In(-1, -2, -3, -4) and raldalin.shopId ={5} {6}",
                cfg.shopID, cfg.shopID, cfg.shopID, cfg.shopID, BtypeFlag, cfg.shopID, keyWordsql);
            int rowCount, pageCount;
            db.ColumnNames = "*";
            db.AddSelect("(" + sql + ")y ", "y.ErpProductID");
            db.SortColumnNames = "Id asc";
            db.PageSize = pageSize;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
            }
            var reslut = new QueryListResult<RaldalinPriceTrace>()
            {
                list = dt.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize,
                count = rowCount,
                pagecount = pageCount
            };
            return reslut;
        }
        #endregion

        #region 价格策略

        /// <summary>
        /// 获取商城策略
        /// </summary>
        /// <param name="keyWord"></param>
        /// <param name="RelationsType">0:全部    1:已对应    2:未对应</param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override List<RaldalinPriceRelations> GetRaldalinPriceRelations(IDataBase db, string keyWord, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            // Price names come from `Bas_PriceNameSet`, joined to this shop's mappings. The filter
            // keeps only names whose default name starts with the fixed prefix below.
            db.AddSelect("Bas_PriceNameSet p LEFT JOIN RaldalinPriceRelations qp on p.Id=qp.ErpPriceID and qp.shopID=" + shopID, "p.id");
            db.AddFilter("p.DefaultName like '预设售价%'");
            // "1" keeps mapped price names, "2" keeps unmapped ones, and any other value keeps all
            // of them.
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
            // A null keyword becomes an empty string, and `'%' + '' + '%'` matches any non-null
            // name.
            db.AddInParam("priceKeyWord", keyWord ?? "");
            db.AddFilter("p.DefaultName like '%'+@priceKeyWord+'%' or p.SetName like '%'+@priceKeyWord+'%' or qp.EcshopPriceName like '%'+@priceKeyWord+'%'");
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinPriceRelations>();

        }

        #endregion

        #region 会员价格
        /// <summary>
        /// Reads up to 50 related products that have no stored price row, plus up to 50 rows from
        /// `PType_Price` that already have one. Only the price columns mapped for the shop are
        /// returned. Returns null when the shop has no mapped price columns.
        /// </summary>
        public virtual DataTable GetProductPrice(IDataBase db,int shopID)
        {
            DataTable dt = new  DataTable();
            string wheresql = "";
            string wheresql2 = "";
            RaldalinDal dal = new  RaldalinDal();
            
            List<RaldalinPriceRelations> relationslist = dal.GetPriceRelations(db,shopID);
            if (relationslist==null || relationslist.Count == 0)
            {
                
                return null;
            }
            // With mapped codes `PreSalePrice1` and `PreSalePrice2`, `wheresql` becomes `
            // pp.PreSalePrice1 !=qpp.PreSalePrice1 or pp.PreSalePrice2 !=qpp.PreSalePrice2 or` and
            // `wheresql2` becomes `,pp.PreSalePrice1,pp.PreSalePrice2`.
            foreach (var item in relationslist)
            {
                // ErpPriceCode is placed into the SQL as a column name, so each mapped code must
                // be a real column on both Bas_PType_Price and RaldalinProductPrice.
                wheresql += string.Format(@" pp.{0} !=qpp.{0} or",item.ErpPriceCode);
                wheresql2 += string.Format(@",pp.{0}", item.ErpPriceCode);
            }
            string sql = @"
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
            // `wheresql` is never empty at this point, because the list has at least one item.
            if (!string.IsNullOrEmpty(wheresql))
            {
                // The trailing `or` is removed with `TrimEnd('r')` and then `TrimEnd('o')`. The
                // appended clause follows the second SELECT of the `union all`, so it filters only
                // rows that already have a stored price.
                sql += "and( "+ wheresql.TrimEnd('r').TrimEnd('o')+" )";
            }
            // Placeholder 0 is the shop id and placeholder 1 is the list of mapped price columns.
            dt = db.GetDataTable(string.Format(sql, shopID, wheresql2));
            return dt;
        }
        /// <summary>
        /// Saves one price row from `GetUnSyncPreSalePrice` into `RaldalinProductPrice`. The row
        /// must contain `ID`, `ProductRelationsID`, `PreSalePrice1`–`10`, `RaldalinUpdateTime`,
        /// `ErpUnitId`, `ErpUnit`, `ShopId` and `ErpProductId`. Returns the result of `ExecSQL`.
        /// </summary>
        public override bool SetRaldalinProductPrice(IDataBase db, DataRow dr)
        {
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

            // Prices 11–30 come in three groups, and each group is present only when the ERP table
            // has those columns. The source query adds the same groups, so a missing group is
            // saved as 0.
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

            // This group is detected by the `PreSalePrice30` column, but `PreSalePrice26`–`29` are
            // also read from the row when it is present.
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
            // RaldalinUpdateTime holds the converted DataVersion from GetUnSyncPreSalePrice. Storing
            // it sets the watermark for the next unsynced-price query.
            db.AddInParam("RaldalinUpdateTime", dr["RaldalinUpdateTime"]);
            db.AddInParam("ErpUnitId", dr["ErpUnitId"]);
            db.AddInParam("ErpUnit", dr["ErpUnit"]);
            db.AddInParam("ShopId", dr["ShopId"]);
            db.AddInParam("ErpProductId", dr["ErpProductId"]);

            string sql = "";
            // A null or zero `ID` means no stored row was found for this product and unit. Any
            // existing row for the same product, unit and shop is deleted before the insert, so
            // each product, unit and shop keeps at most one row.
            if (dr["ID"].ToInt32IfNull(0) == 0)
            {
                sql = @"
              delete from [RaldalinProductPrice] where ErpProductId=@ErpProductId and ErpUnitId=@ErpUnitId and shopId=@shopId;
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
                // An existing row is updated by product, unit and shop, not by `ID`.
                sql = @"update RaldalinProductPrice set 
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
                        where ErpProductId=@ErpProductId and ErpUnitId=@ErpUnitId and shopId=@shopId;";
            }
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Returns a page of stored product prices for the shop, keeping only products that still
        /// have a relation row. A null query gives an empty table. The total row and page counts
        /// are written back into `query`.
        /// </summary>
        public override DataTable GetSyncPreSalePrice(IDataBase db, int shopID, QuerySyncPreSalePriceParam query)
        {
            if (query == null)
            {
                return new DataTable();
            }
            db.PageSize = query.pageSize;
            
                db.AddSelect(string.Format("RaldalinProductPrice qpp LEFT JOIN RaldalinProductRelations qpr on qpp.ErpProductId=qpr.ErpProductId and qpp.shopId={0}  and qpr.shopID={1}", shopID,shopID), "qpp.ID");
            db.AddFilter(string.Format(" qpp.shopID={0}", shopID));
            db.AddFilter(" qpr.ErpProductID IS NOT NULL ");
            // A non-zero `PriceType` keeps rows in which any mapped price column equals it. For
            // example, with mapped codes `PreSalePrice1` and `PreSalePrice3` and `PriceType` 5,
            // the filter is `qpp.PreSalePrice1=5 OR qpp.PreSalePrice3=5`. If the shop has no
            // mappings, no price filter is added.
            if (query.PriceType != 0)
            {
                List<RaldalinPriceRelations> relationslist = new RaldalinDal().GetPriceRelations(db, shopID);
                List<string> filelds = relationslist?.Select(i => "qpp." + i.ErpPriceCode).ToList();
                if (filelds != null && filelds.Any())
                {
                    db.AddFilter(string.Join(" OR ", filelds.Select(i => string.Format("{0}={1}",i, query.PriceType))));
                }
            }
            db.ColumnNames = "qpp.*,qpr.ErpProductNo,qpr.ErpProductName ";
            // Product number and name filters match as substrings against the relation table.
            db.AddWhereByTextBox("qpr.ErpProductNo", query.ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("qpr.ErpProductName", query.ErpProductName, QueryOperator.Like);
            db.SortColumnNames = "qpp.ErpProductId asc";
            int rowCount, pageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt;
        }

        /// <summary>
        /// Returns a page of unit prices whose `DataVersion` is newer than the latest stored
        /// pre-sale price time, or that have no stored price row yet. Only products related to the
        /// shop are included. When the shop has no mapped price columns, it returns null and
        /// `rowCount` is 0.
        /// </summary>
        public override DataTable GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, string ErpProductNo, string ErpProductName, int pageCurrent, int pageSize, out int rowCount)
        {
            //判断是否已经加了新字段啦
            string SQLStr = @"
                    SELECT * FROM sysCOLUMNs WHERE id =object_id('Bas_PType_Price') and name = 'PreSalePrice11';
                    SELECT * FROM sysCOLUMNs WHERE id =object_id('Bas_PType_Price') and name = 'PreSalePrice21';
                    SELECT * FROM sysCOLUMNs WHERE id =object_id('Bas_PType_Price') and name = 'PreSalePrice30';
            ";
            // The three result sets are in the same order as the queries. A result set with rows
            // means that column group exists on `Bas_PType_Price`.
            DataSet ds_extraPriceColumn = db.GetDataSet(SQLStr);


            rowCount = 0;
            RaldalinDal dal = new RaldalinDal();
            List<RaldalinPriceRelations> relationslist = dal.GetPriceRelations(db, cfg.shopID);
            if (relationslist == null || relationslist.Count == 0)
            {

                return null;
            }
            string DBTS = ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxPreSalePriceUpdateTime(db, cfg.shopID));

            string PType_Pricewheresql = "";
            if (!string.IsNullOrEmpty(ErpProductNo))
            {
                db.AddInParam("ErpProductNo", ErpProductNo);
                PType_Pricewheresql += " AND p.usercode like '%'+@ErpProductNo+'%' ";

            }

            if (!string.IsNullOrEmpty(ErpProductName))
            {

                db.AddInParam("ErpProductName", ErpProductName);
                PType_Pricewheresql += " AND p.fullname like '%'+@ErpProductName+'%'";

            }

            string PType_Pricewheresql2 = "";
            if (ds_extraPriceColumn.Tables[0] != null && ds_extraPriceColumn.Tables[0].Rows.Count > 0)
            {
                // Each column group ends with a comma, because it is placed right before
                // `pp.PreSalePrice1` in the select list.
                PType_Pricewheresql2 += @" pp.PreSalePrice11,pp.PreSalePrice12,pp.PreSalePrice13,pp.PreSalePrice14,
                                        pp.PreSalePrice15,pp.PreSalePrice16,pp.PreSalePrice17,pp.PreSalePrice18,
                                        pp.PreSalePrice19,pp.PreSalePrice20,";
            }

            if (ds_extraPriceColumn.Tables[1] != null && ds_extraPriceColumn.Tables[1].Rows.Count > 0)
            {
                PType_Pricewheresql2 += @" pp.PreSalePrice21,pp.PreSalePrice22,pp.PreSalePrice23,pp.PreSalePrice24,
                                        pp.PreSalePrice25,";


            }

            if (ds_extraPriceColumn.Tables[2] != null && ds_extraPriceColumn.Tables[2].Rows.Count > 0)
            {
                PType_Pricewheresql2 += @" pp.PreSalePrice26,pp.PreSalePrice27,pp.PreSalePrice28,pp.PreSalePrice29,
                                        pp.PreSalePrice30,";
            }

            // Placeholder 0 holds the extra price columns, 1, 2 and 4 hold the shop id, 3 holds
            // the stored time as a SQL literal, and 5 holds the product filters. `qpp.ID` stays
            // null when no stored row exists, which makes `SetRaldalinProductPrice` insert instead
            // of update.
            string sql = string.Format(@"(
            select qpp.ID,p.pid as ErpProductID, qpr.ErpProductNo,qpr.ErpProductName,qpr.ID as ProductRelationsID,qpr.EcshopSkuID,pu.UID as ErpUnitId,pu.FullName as ErpUnit,
             convert(bigint,pp.DataVersion) RaldalinUpdateTime,qpr.shopID,
                {0}
                pp.PreSalePrice1,pp.PreSalePrice2,pp.PreSalePrice3,pp.PreSalePrice4,
                pp.PreSalePrice5,pp.PreSalePrice6,pp.PreSalePrice7,pp.PreSalePrice8,pp.PreSalePrice9,pp.PreSalePrice10
            from Bas_PType_Price pp
            left join Bas_PType_Unit pu on pp.UID=pu.UID
            LEFT JOIN Bas_ptype p on pp.pid=p.pid
            LEFT JOIN RaldalinProductRelations qpr on p.pid=qpr.erpproductid and qpr.shopId={1}
            LEFT JOIN RaldalinProductPrice qpp on qpp.ErpProductId=p.pid and pp.UID=qpp.ErpUnitId and qpp.shopId={2}
            where qpr.ID is not NULL 
            AND qpr.ErpProductID IS NOT NULL 
            and ( qpp.ID is NULL or pp.DataVersion>{3})
            and qpr.shopID={4}
            {5} )y", PType_Pricewheresql2, cfg.shopID, cfg.shopID, DBTS, cfg.shopID, PType_Pricewheresql);

            db.AddSelect(sql, "y.Id");
            // Rows are ordered by ascending version and then by product, so saving page by page moves
            // the watermark forward in order.
            db.SortColumnNames = "y.RaldalinUpdateTime asc, y.ErpProductID asc";
            db.PageSize = pageSize;
            int pageCount;

            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
        }
        #endregion
    }
}

/*
 * Reads ERP product prices, customer-specific sale prices and preset sale prices for one shop, and
 * writes preset prices into RaldalinProductPrice. Most methods follow one pattern: they add
 * parameters or filters to the shared IDataBase, build SQL text with the shop ID and column names
 * formatted in, register it through AddSelect, set PageSize and sorting, and call GetResultToTable
 * for one page. Parameters and filters stay on the db instance, so they must be added before the
 * call that runs the query. Changed rows are found by comparing the ERP rowversion column
 * RaldalinPriceUpdateTime with the latest synced time from RaldalinDal, formatted by
 * LongToMSSqlTimeSpan. Price column names come from PriceTypeTest, PreSalePriceType or the shop's
 * price relation records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;
using RALDALIN.Client.Model.QueryParam;
using System.Linq.Expressions;
namespace RALDALIN.Client.Business.Sync.ERP.Version.QP.QP3SV41
{
    public class Price : ERP.Interface.IPrice
    {
        /// <summary>
        /// Backing cache for PriceTypeTest; it stays null until the property is first read.
        /// </summary>
        private Dictionary<int, string> _PriceTypeTest;
        #region 获取数据库时间
        public override string GetDBTS(IDataBase db)
        {
            string sql = "SELECT top 1 @@DBTS from  PriceTrack_Sale";
            //执行查询
            byte[] bytesTm = db.GetBytes(sql);
            return new Sync.RALDALIN.RaldalinDal().ConvertToTimeSpanString(bytesTm);
        }
        #endregion

        /// <summary>
        /// Built on first read from a new Product instance and then reused. GetUnSyncProductPrice
        /// looks up config price type numbers here to get PType_Price column names.
        /// </summary>
        protected Dictionary<int, string> PriceTypeTest
        {
            get
            {
                if (_PriceTypeTest == null)
                {
                    _PriceTypeTest = new ERP.Version.QP.QP3SV41.Product().PriceTypeTest;
                }
                return _PriceTypeTest;
            }
        }

        /// <summary>
        /// A new dictionary is built on every read. It maps ERP price IDs 7 to 16 to PreSalePrice1
        /// to PreSalePrice10; for example, ID 9 gives PreSalePrice3. Any other key throws
        /// KeyNotFoundException.
        /// </summary>
        protected Dictionary<int, string> PreSalePriceType
        {
            get
            {
                return new Dictionary<int, string>(){
                {7,"PreSalePrice1" },{8,"PreSalePrice2" },{9,"PreSalePrice3" },{10,"PreSalePrice4" },
                {11,"PreSalePrice5" },{12,"PreSalePrice6" }, {13,"PreSalePrice7" },{14,"PreSalePrice8" },
                {15,"PreSalePrice9" },{16,"PreSalePrice10" }
                };
            }
        }

        #region 获取查询条件
        /// <summary>
        /// Returns a fragment that starts with " AND ", so it can be appended after an existing
        /// WHERE. Null or empty input gives "". Parameters are added to db as a side effect, so
        /// this must run on the same db before the query executes. The caller's SQL must define the
        /// aliases p, qbp and d that the fragment uses.
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            string sqlWhere = "";
            if (dicWhere != null)
            {
                if (dicWhere.ContainsKey("ErpProductNo"))
                {
                    db.AddInParam("ErpProductNo", dicWhere["ErpProductNo"]);
                    // The wildcards on both sides make this a substring match; the value itself
                    // stays a bound parameter.
                    sqlWhere += " AND p.usercode like '%'+@ErpProductNo+'%' ";
                }
                if (dicWhere.ContainsKey("ErpProductName"))
                {
                    db.AddInParam("ErpProductName", dicWhere["ErpProductName"]);
                    sqlWhere += " AND p.fullname like '%'+@ErpProductName+'%'";
                }
                // A blank State value is skipped rather than matched literally.
                if (dicWhere.ContainsKey("State") && !string.IsNullOrWhiteSpace(dicWhere["State"]))
                {
                    db.AddInParam("State", dicWhere["State"]);
                    sqlWhere += " AND qbp.state = @State";
                }
                // Only the presence of the key matters; its value is ignored.
                if (dicWhere.ContainsKey("IsDefaultUnit"))
                {
                    sqlWhere += " AND d.IsDefaultUnit = 1";
                }
            }
            return sqlWhere;
        }

        #endregion

        #region 获取已同步商品价格
        /// <summary>
        /// Returns one page of base prices already stored in raldalinProductBasePrice, limited to
        /// non-deleted leaf products that have a relation row for this shop.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            long priceUpTime = new RALDALIN.RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID);
            string strPriceUpTime = "";
            #region db参数
            strPriceUpTime = priceUpTime.LongToMSSqlTimeSpan();
            string where = this.GetProductWhereByDcWhere(db, dicWhere);
            #endregion
            // The join with RaldalinProductRelations plus the where clause restrict results to
            // products linked to this shop.
            string sql = string.Format(@"
                select  p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.EntryCode as barCode,
                qbp.Price,qbp.MktPrice,qbp.CostPrice,qbp.unit,qbp.unitId,qbp.remark
                from raldalinProductBasePrice qbp
                left join ptype p on p.rec=qbp.erpProductId  and qbp.shopId={0}
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
                where p.deleted=0 and p.sonnum=0 and qp.ErpProductID=p.rec and qp.shopID={0}
                {1}
                ",cfg.shopID,where);
            // The query is wrapped as derived table y and registered together with the
            // y.ErpProductID column.
            db.AddSelect(string.Format("({0})y",sql), "y.ErpProductID");
            db.PageSize = pageSize;
            // GetResultToTable fills rowCount and pageCount. Rows are mapped to
            // RaldalinProductRelations by column name, so the SQL aliases must match property
            // names.
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }
        #endregion

        #region 获取可同步商品价格
        /// <summary>
        /// The first branch of the union gives base-unit (Unit1) prices. The second gives
        /// secondary-unit (Unit2) prices, multiplied by UnitRate1; for example, a price of 10 with
        /// UnitRate1 12 gives 120. A row appears when no base price is stored for that product,
        /// unit and shop, or when the ERP price row changed after the last sync. Only the first
        /// branch defaults UnitID to 0.
        /// </summary>
        public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            long priceUpTime = new RALDALIN.RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID);
            // The stored sync time becomes a SQL literal that can be compared with the rowversion
            // column.
            string strPriceUpTime = priceUpTime.LongToMSSqlTimeSpan();
            string where = this.GetProductWhereByDcWhere(db, dicWhere);
            // Column names are formatted into the SQL from PriceTypeTest. A configured price type
            // that is missing from the map throws KeyNotFoundException before any SQL runs.
            string sql = string.Format(@"
                select  p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.EntryCode as barCode,
                d.{1} as Price,d.{2} as MktPrice,d.{3} as CostPrice,convert(bigint,d.RaldalinPriceUpdateTime) PriceUpdateTime,
                qp.EcShopProductID,qp.EcShopSkuID,qp.ShopId,ISNULL(un.Id,0) as UnitID,p.Unit1 as unit
                from ptype p 
                Left join UniteName un on un.UniteName=p.Unit1
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
                left join PType_Price d on d.ptypeid=p.typeId 
                LEFT join raldalinProductBasePrice qbp on p.rec=qbp.erpProductId and p.Unit1=qbp.unit and qbp.shopId={0}
                where p.deleted=0 and p.sonnum=0  and qp.ErpProductID=p.rec AND  
                (qbp.id is null or d.RaldalinPriceUpdateTime>{4})
                {5}
                 union ALL 
               select  p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.EntryCode as barCode,
                d.{1}*p.UnitRate1 as Price,d.{2}*p.UnitRate1 as MktPrice,d.{3}*p.UnitRate1 as CostPrice,convert(bigint,d.RaldalinPriceUpdateTime) PriceUpdateTime,
                qp.EcShopProductID,qp.EcShopSkuID,qp.ShopId,un.Id as UnitID,p.Unit2 as unit
                from ptype p 
                 Left join UniteName un on un.UniteName=p.Unit2
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
                left join PType_Price d on d.ptypeid=p.typeId 
                LEFT join raldalinProductBasePrice qbp on p.rec=qbp.erpProductId and p.Unit2=qbp.unit and qbp.shopId={0}
                where p.deleted=0 and p.sonnum=0  and qp.ErpProductID=p.rec and p.Unit2<>'' AND 
                  (qbp.id is null or d.RaldalinPriceUpdateTime>{4})
                {5}
                ", cfg.shopID, PriceTypeTest[cfg.PriceType], PriceTypeTest[cfg.MktPriceType], PriceTypeTest[cfg.CostPriceType], strPriceUpTime, where);
            db.AddSelect(string.Format("({0})y",sql), "y.ErpProductID");
            // Oldest changes come first. ErpProductId breaks ties, including the Unit1 and Unit2
            // rows of one product that share an update time.
            db.SortColumnNames = "y.PriceUpdateTime,y.ErpProductId asc";
            db.PageSize = pageSize;
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }
        #endregion

        #region 获取客户指定价

        /// <summary>
        /// Combines two result sets. The paged set holds new or changed customer prices: rows in
        /// PriceTrack_Sale whose price differs from the stored trace, or that have no trace. The
        /// unpaged set holds traces whose sale price row has disappeared; these come back with
        /// Price -1.
        /// </summary>
        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            db.AddInParam("sid", cfg.Srec);
            // Resolves the configured Srec to its stype TypeId, which both queries embed in quotes
            // as the StypeId filter.
            string stypeId=db.GetString("select TypeId from stype where rec=@sid");
            string where = "";
            if (!string.IsNullOrEmpty(keyword))
            {
                where = " and(p.fullname like '%'+@keyword+'%' or b.fullname like '%'+@keyword+'%')";
                db.AddInParam("keyword",keyword);
            }
            var sql = string.Format(@"
                --更新价格列表
               select a.SaleOrderPrice as Price,b.rec as ErpBtypeId,b.FullName as ErpBtypeName,p.rec as ErpProductID,
                 P.FullName as ErpProductName,c.EcShopStoreID as storeId,d.EcShopSkuID as skuId,d.OwnerID as SkuOwnerId,
                 d.EcShopProductID as ProductID,b.FullName as storeName,ISNULL(un.Id,0) as UnitID,p.Unit1 as ErpUnit
                from 
                PriceTrack_Sale a
                left join btype b on a.BtypeID=b.typeId
                left join ptype p on a.PtypeID=p.typeId
                Left join UniteName un on un.UniteName=p.Unit1
                left join RaldalinCustomerRelations c on b.rec=c.ErpBtypeID and c.shopId={0}
                left join RaldalinProductRelations  d on p.rec=d.ErpProductID and d.shopId={0}
                left join RaldalinPriceTrace raldalin on raldalin.ErpBtypeId=b.rec and raldalin.ErpProductID=p.rec and raldalin.ShopID={0} and c.EcShopStoreID=raldalin.storeId

                where  
                a.StypeId='{1}' 
                and b.typeId is not null and p.typeId is not NULL
                and d.EcShopSkuID is not null and c.EcShopStoreID is  not null 
                and (raldalin.Price!=a.SaleOrderPrice or raldalin.Price is null) {2}   
                ", cfg.shopID, stypeId, where);
            int rowCount = 0;
            int pageCount = 0;
            db.ColumnNames = "*";
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y ", "y.ErpProductID");
            System.Data.DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            // @keyword is added again before the second query, which uses the same keyword filter.
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
            }


            // This selects traces for this shop that are not already marked -1 and have no
            // PriceTrack_Sale row for this stype, so they can be synced as deletions.
            string sql2 = string.Format(@"
            ----同步删除
                select -1 as Price,raldalin.ErpBtypeId,raldalin.ErpBtypeName,raldalin.ErpProductID,raldalin.ErpProductName,
                 raldalin.storeId,raldalin.SkuId,d.OwnerID as SkuOwnerId, d.EcShopProductID as ProductID,b.FullName as storeName,ISNULL(un.Id,0) as UnitID,p.Unit1 as ErpUnit
                   from RaldalinPriceTrace raldalin
                    left join btype b on b.Bid=raldalin.ErpBtypeId and raldalin.shopId={0}      
                    left join ptype p on p.Pid=raldalin.ErpProductID and raldalin.shopId={0}   
                    Left join UniteName un on un.UniteName=p.Unit1
                    left join RaldalinCustomerRelations c on b.rec=c.ErpBtypeID and c.shopId={0}
                    left join RaldalinProductRelations  d on p.rec=d.ErpProductID and d.shopId={0}
                    left join PriceTrack_Sale a on a.BtypeID=b.typeId and a.PtypeID=p.typeId and a.StypeId='{1}'
                  where   		 
                  b.typeId is not null and p.typeId is not NULL
		          and d.EcShopSkuID is not null and c.EcShopStoreID is  not null 
                  and a.SaleOrderPrice is null  and raldalin.Price!=-1 and raldalin.shopId={0} {2}
            ", cfg.shopID, stypeId, where);
            // Runs without paging, so every pending deletion is returned with each page.
            DataTable dt2 = db.GetDataTable(sql2);
            QueryListResult<RaldalinPriceTrace> raldalinPt = new QueryListResult<RaldalinPriceTrace>();
            raldalinPt.list = dt.ToEntitiyList<RaldalinPriceTrace>();
            if (dt2 != null && dt2.Rows.Count > 0)
            {
                raldalinPt.list.AddRange(dt2.ToEntitiyList<RaldalinPriceTrace>());
            }
            raldalinPt.pagesize = pageSize;
            // count and pagecount describe only the first query. The appended deletion rows can
            // make the list longer than pageSize.
            raldalinPt.count = rowCount;
            raldalinPt.pagecount = pageCount;
            return raldalinPt;
        }
        #endregion

        /// <summary>
        /// Lists ERP price names from PriceNameSet whose OldPriceName starts with 预设售价, each joined
        /// to its mapping for this shop. RelationsType "1" keeps only mapped prices, "2" keeps only
        /// unmapped ones, and any other value keeps both. A null keyword becomes "", and '%%' then
        /// matches every non-null name.
        /// </summary>
        public override List<RaldalinPriceRelations> GetRaldalinPriceRelations(IDataBase db, string keyWord, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var query = new List<RaldalinPriceRelations>();
            db.PageSize = pageSize;
            db.AddSelect("PriceNameSet p LEFT JOIN RaldalinPriceRelations qp on p.ID=qp.ErpPriceID and qp.shopID=" + shopID, "p.id");
            // LIKE '预设售价%' matches names that start with that prefix.
            db.AddFilter("p.OldPriceName like '预设售价%'");
            if (RelationsType == "1")
                db.AddFilter("qp.ID is not null");
            else if (RelationsType == "2")
                db.AddFilter("qp.ID is null");
            db.ColumnNames = @"qp.ID,p.ID as ErpPriceID,p.Id as ErpPriceCode,p.OldPriceName as ErpPriceOldName,
p.NewPriceName as ErpPriceNewName,qp.EcshopPriceID,qp.EcshopPriceName,qp.CreateTime";
            db.AddInParam("keyWord", keyWord ?? "");
            db.AddFilter("p.OldPriceName like '%'+@keyWord+'%' or p.NewPriceName like '%'+@keyWord+'%' or qp.EcshopPriceName like '%'+@keyWord+'%'");
            int pageCount;
            query = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinPriceRelations>();
            foreach (var item in query)
            {
                // ErpPriceCode arrives holding the PriceNameSet ID and is replaced with the
                // matching column name; for example, 8 becomes PreSalePrice2. An ID outside 7 to
                // 16 throws here.
                item.ErpPriceCode = PreSalePriceType[item.ErpPriceCode.ToInt32IfNull(0)];
            }
            return query;
        }
        #region 获取预设售价
        /// <summary>
        /// Returns null when the shop has no price mappings. Otherwise it returns up to 50 linked
        /// products with no stored preset price row, plus up to 50 whose stored row differs from
        /// the ERP value in any mapped preset column. Only the mapped columns are selected.
        /// </summary>
        public virtual DataTable GetProductPrice(IDataBase db, int shopID)
        {
            DataTable dtPrice = new DataTable();
            string strWhere = "";
            string sqlParams = "";
            Sync.RALDALIN.RaldalinDal dal = new RALDALIN.RaldalinDal();
            List<RaldalinPriceRelations> listPriceRelations = dal.GetPriceRelations(db, shopID);
            if (listPriceRelations == null || listPriceRelations.Count == 0)
            {
                return null;
            }

            foreach (var item in listPriceRelations)
            {
                // With PreSalePrice1 and PreSalePrice3 mapped, this builds " pp.PreSalePrice1
                // !=qpp.PreSalePrice1 or pp.PreSalePrice3 !=qpp.PreSalePrice3 or".
                strWhere += string.Format(" pp.{0} !=qpp.{0} or", item.ErpPriceCode);
                sqlParams += string.Format(",pp.{0}", item.ErpPriceCode);
            }
            string sql = @"
            select top 50 qpp.ID,qpr.ID as ProductRelationsID,qpr.EcshopSkuID {1}
            from PType_Price pp
            LEFT JOIN ptype p on pp.PTypeID=p.typeId
            LEFT JOIN RaldalinProductRelations qpr on p.rec=qpr.erpproductid 
            LEFT JOIN RaldalinProductPrice qpp on qpp.ProductRelationsID=qpr.ID
            where qpr.ID is not NULL 
            and qpp.ID is NULL
            and qpr.shopID={0}
            union all
            select top 50 qpp.ID,qpr.ID as ProductRelationsID,qpr.EcshopSkuID{1} 
            from PType_Price pp
            LEFT JOIN ptype p on pp.PTypeID=p.typeId
            LEFT JOIN RaldalinProductRelations qpr on p.rec=qpr.erpproductid 
            LEFT JOIN RaldalinProductPrice qpp on qpp.ProductRelationsID=qpr.ID
            where qpr.ID is not NULL  
            and qpp.ID is not null
            and qpr.shopID={0}  ";
            if (!string.IsNullOrEmpty(strWhere))
            {
                // TrimEnd('r') and then TrimEnd('o') remove the trailing "or" left by the loop.
                // The condition is appended after the second SELECT, so it applies only to rows
                // that already have a stored price.
                sql += @"and( " + strWhere.TrimEnd('r').TrimEnd('o') + " )";
            }

            // {0} is the shop ID and {1} is the list of mapped columns. Format runs after the
            // append, which is safe because the appended condition contains no braces.
            dtPrice = db.GetDataTable(string.Format(sql, shopID, sqlParams));
            return dtPrice;
        }
        #endregion

        #region 写入价格

        /// <summary>
        /// The DataRow must contain every column read below, or the indexer throws. When ID is 0 or
        /// null, any existing row for the same product, unit and shop is deleted and a new row is
        /// inserted. Otherwise the existing row is updated, matched by product, unit and shop
        /// rather than by ID.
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
            db.AddInParam("RaldalinUpdateTime", dr["RaldalinUpdateTime"]);
            db.AddInParam("ErpUnitId", dr["ErpUnitId"]);
            db.AddInParam("ErpUnit", dr["ErpUnit"]);
            db.AddInParam("ShopId", dr["ShopId"]);
            db.AddInParam("ErpProductId", dr["ErpProductId"]);
            string sql = "";
            // Deleting before inserting keeps at most one row per ErpProductId, ErpUnitId and
            // shopId.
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
                sql = @"update RaldalinProductPrice set 
PreSalePrice1=@PreSalePrice1,PreSalePrice2=@PreSalePrice2,PreSalePrice3=@PreSalePrice3,PreSalePrice4=@PreSalePrice4,
PreSalePrice5=@PreSalePrice5,PreSalePrice6=@PreSalePrice6,PreSalePrice7=@PreSalePrice7,PreSalePrice8=@PreSalePrice8,
PreSalePrice9=@PreSalePrice9,PreSalePrice10=@PreSalePrice10,RaldalinUpdateTime=@RaldalinUpdateTime,ShopId=@ShopId,ErpUnit=@ErpUnit,ErpUnitId=@ErpUnitId,
ErpProductId=@ErpProductId 
where ErpProductId=@ErpProductId and ErpUnitId=@ErpUnitId and shopId=@shopId;";
            }
            // The delete and insert run together as one batch through ExecSQL.
            return db.ExecSQL(sql);
        }
        #endregion

        #region 获取erp已同步预售价商品
        /// <summary>
        /// A null query returns an empty table. The query object also carries the results back:
        /// rowCount and pageCount are written into it.
        /// </summary>
        public override DataTable GetSyncPreSalePrice(IDataBase db, int shopID, QuerySyncPreSalePriceParam query)
        {
            if (query == null)
            {
                return new DataTable();
            }
            db.PageSize = query.pageSize;
            db.AddSelect(string.Format(@"RaldalinProductPrice qpp LEFT JOIN RaldalinProductRelations qpr on qpp.ErpProductId=qpr.ErpProductId and qpp.shopId={0} and qpr.shopID={1}", shopID, shopID), "qpp.ID");
            db.AddFilter(string.Format(" qpp.ErpProductId=qpr.ErpProductId and qpr.shopID={0} and qpp.shopId={1}", shopID, shopID));
            int pageCount, rowCount;
            if (query.PriceType != 0)
            {
                Sync.RALDALIN.RaldalinDal dal = new RALDALIN.RaldalinDal();
                List<RaldalinPriceRelations> queryRelations = dal.GetPriceRelations(db, shopID);
                List<string> listCol = queryRelations?.Select(i => "qpp." + i.ErpPriceCode).ToList();
                if (listCol != null && listCol.Any())
                {
                    // For example, with PreSalePrice1 and PreSalePrice3 mapped and PriceType 5,
                    // the filter is "qpp.PreSalePrice1=5 OR qpp.PreSalePrice3=5".
                    db.AddFilter(string.Join(" OR ", listCol.Select(i => string.Format("{0}={1}", i, query.PriceType))));
                }
            }
            db.ColumnNames = @"qpp.*,qpr.ErpProductNo,qpr.ErpProductName ";
            // Adds a LIKE filter on the product number from the query's search text.
            db.AddWhereByTextBox("qpr.ErpProductNo", query.ErpProductNo,QueryOperator.Like);
            db.AddWhereByTextBox("qpr.ErpProductName", query.ErpProductName, QueryOperator.Like);
            DataTable query1=db.GetResultToTable(query.pageIndex,out rowCount,out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return query1;
        }
        #endregion

        #region 获取erp未同步预售价商品
        /// <summary>
        /// Returns null when the shop has no price mappings. Otherwise it pages base-unit (Unit1)
        /// preset prices for linked products that have no stored row, or whose ERP price changed
        /// after the latest stored RaldalinUpdateTime. All ten preset columns are selected, so the
        /// rows can be passed to SetRaldalinProductPrice.
        /// </summary>
        public override DataTable GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, string ErpProductNo, string ErpProductName, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            string strPriceCols = "";
            #region 预售价bd条件
            Sync.RALDALIN.RaldalinDal dal = new RALDALIN.RaldalinDal();
            List<RaldalinPriceRelations> queryRelations = dal.GetPriceRelations(db, cfg.shopID);
            if (queryRelations == null || queryRelations.Count == 0)
            {
                return null;
            }

            foreach (var item in queryRelations)
            {
                strPriceCols += string.Format(",pp.{0}", item.ErpPriceCode);
            }

            #endregion

            #region 价格更新bd条件

            // RaldalinDal supplies the newest preset price update time for this shop, formatted as
            // a SQL literal for the comparison below.
            string strPriceUpTime = new RALDALIN.RaldalinDal().GetMaxPreSalePriceUpdateTime(db, cfg.shopID).LongToMSSqlTimeSpan();
            #endregion
            string where = "";
            #region db参数

            if (!string.IsNullOrEmpty(ErpProductNo))
            {
                db.AddInParam("ErpProductNo", ErpProductNo);
                where += " AND p.usercode like '%'+@ErpProductNo+'%' ";
            }
            if (!string.IsNullOrEmpty(ErpProductName))
            {
                db.AddInParam("ErpProductName", ErpProductName);
                where += " AND p.fullname like '%'+@ErpProductName+'%'";
            }
            #endregion
            // The search fragment is concatenated before string.Format. This works because the
            // fragment holds only parameter names and no braces.
            string sql = @"
            select qpp.ID, qpr.ErpProductNo,qpr.ErpProductName,qpr.ID as ProductRelationsID,qpr.EcshopSkuID,
            convert(bigint,RaldalinPriceUpdateTime) RaldalinUpdateTime,qpr.shopID,pu.Id as ErpUnitId,pu.UniteName as ErpUnit,
                pp.PreSalePrice1,pp.PreSalePrice2,pp.PreSalePrice3,pp.PreSalePrice4,
                pp.PreSalePrice5,pp.PreSalePrice6,pp.PreSalePrice7,pp.PreSalePrice8,pp.PreSalePrice9,pp.PreSalePrice10
            from PType_Price pp
            LEFT JOIN ptype p on pp.PTypeID=p.typeId
            Left join UniteName pu on pu.UniteName=p.Unit1
            LEFT JOIN RaldalinProductRelations qpr on p.rec=qpr.erpproductid 
            LEFT JOIN RaldalinProductPrice qpp on qpp.ProductRelationsID=qpr.ID
            where qpr.ID is not NULL 
            and ( qpp.ID is NULL or pp.RaldalinPriceUpdateTime>{2})
            and qpr.shopID={0}
            "+where;
            string where2 = "(" + string.Format(sql, cfg.shopID, strPriceCols, strPriceUpTime) + ")y";
            db.AddSelect(where2, "y.Id");
            // Oldest changes are returned first, so syncing page by page moves forward in update
            // order.
            db.SortColumnNames = "y.RaldalinUpdateTime asc";
            db.PageSize = pageSize;
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
        }

        #endregion
    }
}

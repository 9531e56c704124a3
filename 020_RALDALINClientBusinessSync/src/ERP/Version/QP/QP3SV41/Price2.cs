/*
 * Lists ERP products whose prices still need syncing for one shop, as paged rows. The PriceSource
 * setting in the shop config picks the source: per-store prices in PType_STypePrice, or base
 * prices in PType_PriceType_Price. Each public entry reads the config, calls a branch method that
 * builds a derived table aliased y, and wraps the rows and counts in a PageResult. Filter values
 * and the store type id are added with AddInParam on the same db object that later runs the paged
 * query. A row qualifies when the shop has no sync record for it yet, or when its ERP update time
 * is later than the newest time already synced.
 */
using System;
using System.Data;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QP.QP3SV41
{
    public class Price2 : IPrice2
    {
        /// <summary>
        /// Cache of the mapping from configured price-type numbers to price column names, taken
        /// from a Product instance; it is null until PriceTypeTest is first read.
        /// </summary>
        private Dictionary<int, string> _PriceTypeTest;
        protected Dictionary<int, string> PriceTypeTest
        {
            get
            {
                // Filled on first read only, so later reads return the same dictionary instance.
                if (_PriceTypeTest == null)
                {
                    Product productClass = new Product();
                    _PriceTypeTest = productClass.PriceTypeTest;
                }
                return _PriceTypeTest;
            }
        }

        /// <summary>
        /// 获取查询条件语句
        /// </summary>
        /// <returns></returns>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // Starts empty, so a null dicWhere or one with neither key adds no filter. Each key
            // that is present registers its parameter on db and appends a contains match. For
            // example {"ErpProductNo":"A1"} gives " AND p.usercode like '%'+@ErpProductNo+'%' ",
            // so the query must run on this same db.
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
            }
            return sql;
        }

        public override PageResult<List<RaldalinProductRelations>> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, QueryPageParam param)
        {
            // A shop config whose ExtInfo has no PriceSource entry falls back to 默认基础档案; only 门店价格
            // chooses the per-store query.
            PriceSourseEnum priceSource = cfg?.ExtInfo.Find(x => x.KeyWord == EnumIdentification.PriceSource.ToString())?.KeyValue.ToEnum(PriceSourseEnum.默认基础档案) ?? PriceSourseEnum.默认基础档案;
            int rowCount = 0;
            PageResult<List<RaldalinProductRelations>> result = new PageResult<List<RaldalinProductRelations>>();
            result.pageSize = param.pageSize;
            //门店价
            if (priceSource == PriceSourseEnum.门店价格)
            {
                result.data = GetUnProductByBranch(db, param, cfg, out rowCount);
            }
            else
            {
                result.data = GetUnProductPrice(db, param, cfg, out rowCount);
            }
            // rowCount comes back through the out parameter of the chosen branch, which gets it
            // from GetResultToTable; the page count is derived from it and the requested page
            // size.
            result.rowCount = rowCount;
            result.pageCount = pageHelper.getPageCount(rowCount, param.pageSize);
            return result;
        }

        /// <summary>
        /// A8基础档案价格
        /// </summary>
        /// <returns></returns>
        private List<RaldalinProductRelations> GetUnProductPrice(IDataBase db, QueryPageParam param, RaldalinConfig cfg, out int rowCount)
        {
            rowCount = 0;
            //上一次同步的时间
            string lastTime = ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID));
            string DcWhere = GetProductWhereByDcWhere(db, param.dicWhere);
            // Placeholders: {0} is the shop id, {1} to {3} are column names looked up from the
            // configured price types, {4} is the last sync time and {5} is the optional filter.
            // Looking up a price type that is missing from PriceTypeTest throws
            // KeyNotFoundException. Because the WHERE clause requires qp.ErpProductID=p.rec, only
            // products already related to this shop are returned. The base-price record is matched
            // on product, unit and shop.
            string pageSql = string.Format(@"
               select  p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.EntryCode as barCode,
                d.{1} as Price,d.{2} as MktPrice,d.{3} as CostPrice,convert(bigint,d.RaldalinPriceUpdateTime) PriceUpdateTime,
                qp.EcShopProductID,qp.EcShopSkuID,qp.ShopId,0 as UnitID,p.Unit1 as unit
                from ptype p 
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
                left join PType_Price d on d.ptypeid=p.typeId 
                LEFT join raldalinProductBasePrice qbp on p.rec=qbp.erpProductId and p.Unit1=qbp.unit and qbp.shopId={0}
                where p.deleted=0 and p.sonnum=0  and qp.ErpProductID=p.rec AND  
                (qbp.id is null or d.RaldalinPriceUpdateTime>{4})
                {5}
                ", cfg.shopID, PriceTypeTest[cfg.PriceType], PriceTypeTest[cfg.MktPriceType], PriceTypeTest[cfg.CostPriceType], lastTime, DcWhere);
                
            // The query is wrapped as derived table y with ErpProductID as the key column passed
            // to the pager.
            db.AddSelect(string.Format("({0})y", pageSql), "y.ErpProductID");
            // Rows are sorted oldest update first, so successive pages move forward in time from
            // the last sync point.
            db.SortColumnNames = "y.PriceUpdateTime asc";
            db.PageSize = param.pageSize;
            int pageCount = 0;
            DataTable dt = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// A8门店零售价
        /// </summary>
        /// <returns></returns>
        private List<RaldalinProductRelations> GetUnProductByBranch(IDataBase db, QueryPageParam param, RaldalinConfig cfg, out int rowCount)
        {
            // Resolves the store's TypeId from cfg.Srec; it is bound below as @STypeID to pick
            // this store's rows in PType_STypePrice.
            db.AddInParam("Sid", cfg.Srec);
            string stypeId = db.GetString("select s.TypeId FROM SType s where s.rec=@Sid");
            int shopId = cfg.shopID;
            string lastTime = ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxSyncProductPriceTime(db, shopId));
            string DcWhere = GetProductWhereByDcWhere(db, param.dicWhere);
            // {0} to {2} are the price columns, {3}, {4} and {6} are the shop id, {5} is the last
            // sync time and {7} is the optional filter. The condition qpr.shopID={6} keeps only
            // products related to this shop. The unit id is found by matching the product's Unit1
            // name in UniteName.
            string pageSql = string.Format(@"(
            select  p.rec as ErpProductID, qpr.ErpProductNo,qpr.ErpProductName,qpr.EcShopProductID,qpr.EcshopSkuID,pu.Id as UnitID,pu.UniteName as unit,convert(bigint,pp.RaldalinSTypePriceUpdateTime) PriceUpdateTime,qpr.shopID,
                pp.{0} as Price,pp.{1} as MktPrice,pp.{2} as CostPrice
            from PType_STypePrice pp
            LEFT JOIN ptype p on pp.PTypeID=p.typeId
            Left join UniteName pu on pu.UniteName=p.Unit1
            LEFT JOIN RaldalinProductRelations qpr on p.rec=qpr.erpproductid and qpr.shopId={3}
            LEFT JOIN raldalinProductBasePrice qpp on qpp.ErpProductId=p.rec and qpp.shopId={4}
            where qpr.ID is not NULL 
            and ( qpp.ID is NULL or pp.RaldalinSTypePriceUpdateTime>{5})
            and qpr.shopID={6}
            and pp.STypeID=@STypeID
            {7} )y",
                PriceTypeTest[cfg.PriceType], PriceTypeTest[cfg.MktPriceType], PriceTypeTest[cfg.CostPriceType], shopId, shopId, lastTime, shopId, DcWhere);

            // Added after the SQL text is built but before GetResultToTable, which runs the query
            // with every parameter registered on db.
            db.AddInParam("STypeID", stypeId);
            db.AddSelect(pageSql, "y.Id");
            db.SortColumnNames = "y.PriceUpdateTime asc";
            db.PageSize = param.pageSize;
            int pageCount;
            DataTable dt = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount);

            return dt.ToEntitiyList<RaldalinProductRelations>();
        }

        public override PageResult<DataTable> GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, QueryUnSyncPreSalePriceParam param)
        {
            RaldalinDal qd = new RaldalinDal();
            List<RaldalinPriceRelations> relations = qd.GetPriceRelations(db, cfg.shopID);
            // With no price relations configured for the shop this returns null, not an empty
            // page, so callers must check for null.
            if (relations == null || relations.Count == 0)
            {
                return null;
            }
            PriceSourseEnum priceSource = cfg?.ExtInfo.Find(x => x.KeyWord == EnumIdentification.PriceSource.ToString())?.KeyValue.ToEnum(PriceSourseEnum.默认基础档案) ?? PriceSourseEnum.默认基础档案;
            // Bundles the relations, config, name filters and paging values so that either branch
            // method gets the same input.
            QueryPreSalePriceParam queryParam = new QueryPreSalePriceParam
            {
                RaldalinPriceRelations = relations,
                cfg = cfg,
                ErpProductNo = param.ErpProductNo,
                ErpProductName = param.ErpProductName,
                PageIndex = param.pageIndex,
                PageSize = param.pageSize,
                shopId = cfg.shopID
            };
            int rowCount = 0;
            PageResult<DataTable> result = new PageResult<DataTable>();
            result.pageSize = param.pageSize;

            //零售价
            if (priceSource == PriceSourseEnum.门店价格)
            {
                result.data = GetUnPreSalePriceByBranch(db, queryParam, out rowCount);
            }
            else
            {
                result.data = GetUnPreSalePrice(db, queryParam, out rowCount);
            }
            result.rowCount = rowCount;
            result.pageCount = pageHelper.getPageCount(rowCount, param.pageSize);
            return result;
        }

        /// <summary>
        /// A8预销价格
        /// </summary>
        /// <returns></returns>
        public virtual DataTable GetUnPreSalePrice(IDataBase db, QueryPreSalePriceParam param, out int rowCount)
        {
            // Appends one ",pp.<code>" per relation, in list order; for example codes
            // PreSalePrice1 and PreSalePrice3 give ",pp.PreSalePrice1,pp.PreSalePrice3".
            int shopId = param.cfg.shopID;
            string selectSql = string.Empty;
            foreach (RaldalinPriceRelations item in param.RaldalinPriceRelations)
            {
                selectSql += string.Format(",pp.{0}", item.ErpPriceCode);
            }
            // Uses the newest pre-sale price sync time, which is tracked apart from the product
            // price time used by GetUnSyncProductPrice.
            string lastTime = ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxPreSalePriceUpdateTime(db, shopId));
            string DcWhere = "";
            // Null or empty name filters add nothing; each one that is set registers its parameter
            // on db and appends a contains match.
            if (!string.IsNullOrEmpty(param.ErpProductNo))
            {
                db.AddInParam("ErpProductNo", param.ErpProductNo);
                DcWhere += " AND p.usercode like '%'+@ErpProductNo+'%' ";
            }
            if (!string.IsNullOrEmpty(param.ErpProductName))
            {
                db.AddInParam("ErpProductName", param.ErpProductName);
                DcWhere += " AND p.fullname like '%'+@ErpProductName+'%'";
            }
            // DcWhere is joined to the template before string.Format runs, and the template fills
            // {0} with the shop id and {2} with the last sync time. The shop restriction sits in
            // the WHERE clause on qpr.shopID rather than in the join. Existing price records are
            // matched through the product relation id.
            string templateSql = @"
            select qpp.ID,p.rec as ErpProductID, qpr.ErpProductNo,qpr.ErpProductName,qpr.ID as ProductRelationsID,qpr.EcshopSkuID,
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
            " + DcWhere;
            string pageSql = "(" + string.Format(templateSql, shopId, selectSql, lastTime) + ")y";
            db.AddSelect(pageSql, "y.Id");
            // Rows are sorted oldest update first, which matches the incremental time cutoff.
            db.SortColumnNames = "y.RaldalinUpdateTime asc";
            db.PageSize = param.PageSize;
            int pageCount;
            return db.GetResultToTable(param.PageIndex, out rowCount, out pageCount);
        }

        /// <summary>
        /// A8零售价
        /// </summary>
        /// <returns></returns>
        public virtual DataTable GetUnPreSalePriceByBranch(IDataBase db, QueryPreSalePriceParam param, out int rowCount)
        {
            RaldalinConfig cfg = param.cfg;
            // The store TypeId lookup and the name filters work as in GetUnPreSalePrice, but rows
            // come from PType_STypePrice for this store only.
            db.AddInParam("Sid", cfg.Srec);
            string stypeId = db.GetString("select s.TypeId FROM SType s where s.rec=@Sid");
            int shopId = cfg.shopID;
            string selectSql = string.Empty;
            foreach (RaldalinPriceRelations item in param.RaldalinPriceRelations)
            {
                selectSql += string.Format(",pp.{0}", item.ErpPriceCode);
            }
            string lastTime = ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxPreSalePriceUpdateTime(db, shopId));
            string DcWhere = "";
            if (!string.IsNullOrEmpty(param.ErpProductNo))
            {
                db.AddInParam("ErpProductNo", param.ErpProductNo);
                DcWhere += " AND p.usercode like '%'+@ErpProductNo+'%' ";
            }
            if (!string.IsNullOrEmpty(param.ErpProductName))
            {
                db.AddInParam("ErpProductName", param.ErpProductName);
                DcWhere += " AND p.fullname like '%'+@ErpProductName+'%'";
            }
            // Store pre-sale prices are matched on product and shop through RaldalinProductPrice,
            // not through the product relation id.
            string pageSql = string.Format(@"(
            select qpp.ID,p.rec as ErpProductID, qpr.ErpProductNo,qpr.ErpProductName,qpr.ID as ProductRelationsID,qpr.EcshopSkuID,pu.Id as ErpUnitId,pu.UniteName as ErpUnit,convert(bigint,pp.RaldalinSTypePriceUpdateTime) RaldalinUpdateTime,qpr.shopID,
                pp.PreSalePrice1,pp.PreSalePrice2,pp.PreSalePrice3,pp.PreSalePrice4,
                pp.PreSalePrice5,pp.PreSalePrice6,pp.PreSalePrice7,pp.PreSalePrice8,pp.PreSalePrice9,pp.PreSalePrice10
            from PType_STypePrice pp
            LEFT JOIN ptype p on pp.PTypeID=p.typeId
            Left join UniteName pu on pu.UniteName=p.Unit1
            LEFT JOIN RaldalinProductRelations qpr on p.rec=qpr.erpproductid and qpr.shopId={0}
            LEFT JOIN RaldalinProductPrice qpp on qpp.ErpProductId=p.rec and qpp.shopId={1}
            where qpr.ID is not NULL 
            and ( qpp.ID is NULL or pp.RaldalinSTypePriceUpdateTime>{2})
            and qpr.shopID={3}
            and pp.STypeID=@STypeID
            {4} )y", shopId, shopId, lastTime, shopId, DcWhere);
            // Bound before the query runs, so that pp.STypeID=@STypeID filters the derived table.
            db.AddInParam("STypeID", stypeId);
            db.AddSelect(pageSql, "y.Id");
            db.SortColumnNames = "y.RaldalinUpdateTime asc";
            db.PageSize = param.PageSize;
            int pageCount;
            return db.GetResultToTable(param.PageIndex, out rowCount, out pageCount);
        }
    }
}

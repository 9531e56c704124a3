/*
 * Finds ERP prices for one shop that have not yet been synced, and returns them one page at a
 * time. GetUnSyncProductPrice reads the wholesale, market and cost price columns chosen in the
 * shop config. GetUnSyncPreSalePrice reads retail prices for each goods unit. Each method adds its
 * optional name filters as parameters on the shared db object. It then wraps its SQL as derived
 * table y, sets the sort and page size on db, and calls GetResultToTable. Filters must therefore
 * be added to db before the paging call. A row counts as unsynced when it has no sync record yet
 * or its RaldalinUpdateTime is later than the last synced time stored for the shop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.RALDALIN;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.D9.V62
{
    /// <summary>
    /// 聚水潭版本 商品价格 ——62版
    /// </summary>
   public class Price2:Interface.IPrice2
    {
        /// <summary>
        /// Cached per instance. It maps config price-type integers to BD_Goods_Price column names,
        /// which are formatted directly into the SQL.
        /// </summary>
        private Dictionary<int, string> _PriceTypeTest;
        protected Dictionary<int, string> PriceTypeTest
        {
            get
            {
                // Loaded from ProductD9Helper.PriceTypeMap on first access. Later reads reuse the
                // cached field.
                if(_PriceTypeTest==null)
                    _PriceTypeTest = ProductD9Helper.PriceTypeMap;
                return _PriceTypeTest;
            }
        }
        /// <summary>
        /// 返回拼凑后的WHERE商品条件
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            var where = "";
            if (dicWhere != null)
            {
                if (dicWhere.ContainsKey("ErpProductNo"))
                {
                    db.AddInParam("ErpProductNo", dicWhere["ErpProductNo"]);
                    where += " AND p.GoodsNo like '%'+@ErpProductNo+'%' ";
                }
                if (dicWhere.ContainsKey("ErpProductName"))
                {
                    db.AddInParam("ErpProductName", dicWhere["ErpProductName"]);
                    where += " AND p.GoodsName like '%'+@ErpProductName+'%'";
                }
            }
            return where;
        }

        #region 批发价格
        /// <summary>
        /// 获取未同步的商品价格信息
        /// </summary>
        /// <param name="db">数据库链接</param>
        /// <param name="cfg">同步客户端的配置信息</param>
        /// <param name="param">分页及查询条件</param>
        /// <returns>当前页的数据列表</returns>
        public override PageResult<List<RaldalinProductRelations>> GetUnSyncProductPrice(IDataBase db,
            RaldalinConfig cfg,
            QueryPageParam param)
        {
            int records = 0;
            int pageCount = 0;
            // Rows whose BD_Goods_Price.RaldalinUpdateTime is greater than this value are treated
            // as changed since the last product price sync.
            long minTime = new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID);
            string where = GetProductWhereByDcWhere(db, param.dicWhere);
            // The indexer throws KeyNotFoundException if the configured price type has no entry in
            // the map.
            string MainPriceType = PriceTypeTest[cfg.PriceType];
            string MktPriceType = PriceTypeTest[cfg.MktPriceType];
            string CostPriceType = PriceTypeTest[cfg.CostPriceType];
            // The condition qp.ErpProductID=p.GoodsID in WHERE keeps only goods that have a
            // relation row for this shop. A null qp.PriceUpdateTime marks a product whose price
            // was never synced. Only goods with Del=0 and Stt=1 are included.
            var sql = string.Format(@"
                select  p.GoodsID as ErpProductID,p.GoodsNo as ErpProductNo,p.GoodsName as ErpProductName,d.Unit as ErpUnit, d.BarCode,
                d.{0} as Price,d.{1} as MktPrice,d.{2} as CostPrice,convert(bigint,d.RaldalinUpdateTime) as PriceUpdateTime,
                qp.EcShopProductID,qp.EcShopSkuID,qp.ShopId
                from BD_Goods p 
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.GoodsID and qp.shopID={3}
                left join BD_Goods_Price d on d.GoodsID=p.GoodsID 
                where p.Del=0 and p.Stt=1 and qp.ErpProductID=p.GoodsID 
                AND (qp.PriceUpdateTime is null or d.RaldalinUpdateTime>{4})
                {5}", MainPriceType, MktPriceType, CostPriceType, cfg.shopID, minTime, where);
            // The derived table y is keyed by ErpProductID for paging.
            db.AddSelect(string.Format("({0})y", sql), "y.ErpProductID");
           
            // Oldest changes come first, so successive runs move forward in time.
            db.SortColumnNames = "y.PriceUpdateTime asc";
            db.PageSize = param.pageSize;
            var dt = db.GetResultToTable(param.pageIndex, out records, out pageCount);
            // The caller's pageIndex is not copied into the result.
            return  new PageResult<List<RaldalinProductRelations>>()
            {
                pageCount = pageCount,
                pageSize = param.pageSize,
                rowCount = records,
                data = dt.ToEntitiyList<RaldalinProductRelations>()
            };
        }
        #endregion
        #region 零售价格
        /// <summary>
        /// 获取未同步的零售价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<DataTable> GetUnSyncPreSalePrice(
            IDataBase db,
            RaldalinConfig cfg,
            QueryUnSyncPreSalePriceParam param)
        {
            string where = "";
            string priceStr = "";
            var dal = new RaldalinDal();
            // The price relations configured for the shop decide whether retail prices are fetched
            // at all.
            var raldalinPriceRelationsList = dal.GetPriceRelations(db,cfg.shopID);
            // The method returns null rather than an empty page when the shop has no price
            // relations, so callers must check for null.
            if (raldalinPriceRelationsList == null || raldalinPriceRelationsList.Count == 0)
                return null;
            foreach (var item in raldalinPriceRelationsList)
            {
                priceStr += string.Format(",pp.{0}", item.ErpPriceCode);
            }
            // A second RaldalinDal is created here although dal is already in scope.
            long minPriceUpdateTime = new RaldalinDal().GetMaxPreSalePriceUpdateTime(db, cfg.shopID);//上次同步零售价的最大时间
            //获取未同步的商品ID
            string maxTime = minPriceUpdateTime.LongToMSSqlTimeSpan();
            where = "";
            // A null or empty ErpProductNo or ErpProductName adds no filter.
            if (!String.IsNullOrEmpty(param.ErpProductNo))
            {
                db.AddInParam("ErpProductNo", param.ErpProductNo);
                where += " AND p.GoodsNo like '%'+@ErpProductNo+'%' ";
            }
            if (!String.IsNullOrEmpty(param.ErpProductName))
            {
                db.AddInParam("ErpProductName", param.ErpProductName);
                where += " AND p.GoodsName like '%'+@ErpProductName+'%'";
            }
             
            // The time filter is formatted with maxTime, so only rows with RaldalinUpdateTime
            // after the last synced retail price time match.
            string sql = string.Format(@"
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
            and ( qpp.ID is NULL or pp.RaldalinUpdateTime>{0})
            and qpr.shopID={1}
            {2}", maxTime, cfg.shopID, where);
            string _tbName = "(" + sql + ")y";
            // Rows are keyed by y.Id, which is RaldalinProductPrice.ID. It is null for goods-unit
            // rows that have never been synced.
            db.AddSelect(_tbName, "y.Id");
            // Ascending RaldalinUpdateTime returns the oldest retail price changes first.
            db.SortColumnNames = "y.RaldalinUpdateTime asc";
            db.PageSize = param.pageSize;
            int rowCount, pageCount;
            DataTable dt = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount);
            // Unlike GetUnSyncProductPrice, this result does not set pageSize.
            return new PageResult<DataTable>()
            {
                rowCount = rowCount,
                pageCount = pageCount,
                data = dt
            };
        }
        #endregion
    }
}

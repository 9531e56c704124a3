/*
 * Finds ERP product prices and pre-sale prices that have changed since the last sync for one shop,
 * and returns them one page at a time. Each query method loads a last-sync watermark through
 * RaldalinDal and turns it into a SQL literal. It builds optional name or number filters as bound
 * parameters on the same IDataBase, wraps the SQL as a derived table "y", and lets db page and
 * sort it by update time ascending.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{ 
    public class Price2 : IPrice2
    {
        /// <summary>
        /// Filled on first read and then reused for the life of this instance.
        /// </summary>
        Dictionary<int, string> _PriceTypeTest;
        /// <summary>
        /// Maps the configured price-type numbers to PType_Price column names, which are spliced
        /// straight into the SELECT list; a price type with no entry throws KeyNotFoundException.
        /// </summary>
        protected Dictionary<int, String> PriceTypeTest
        {
            get
            {
                if (_PriceTypeTest==null)
                {
                    _PriceTypeTest = new Product().PriceTypeTest;
                }
                return _PriceTypeTest;
            }
            
        }

        #region 商品类
     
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
            }
            return sql;
        }
         
        /// <summary>
        /// 获取价格档
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinProductRelations>> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, QueryPageParam param)
        {
            int count = 0;
            int pageCount = 0;
            //获取最近最更新时间
            long maxSyncProductPriceTime = new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID);
            // The watermark becomes a literal that is compared with PosDataVersion in the WHERE
            // clause below.
            string syncPriceUpdateWhere = ConvertHelper.LongToMSSqlTimeSpan(maxSyncProductPriceTime);//MSSqlTimeSpan=已经转换为同步可以使用的格式
            string productWhere = GetProductWhereByDcWhere(db, param.dicWhere);
            // The qp.ErpProductID=p.pid condition in WHERE drops products with no relation for
            // this shop, so the LEFT JOIN acts as an inner join. A row qualifies when its product
            // is not deleted, has sonnum=0, and either its price version is newer than the
            // watermark or the relation has never recorded a PriceUpdateTime.
            string sql = $@"
                select  p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.EntryCode as barCode,
                d.{PriceTypeTest[cfg.PriceType]} as Price,d.{PriceTypeTest[cfg.MktPriceType]} as MktPrice,d.{PriceTypeTest[cfg.CostPriceType]} as CostPrice,convert(bigint,d.PosDataVersion) PriceUpdateTime,
                qp.EcShopProductID,qp.EcShopSkuID,qp.ShopId
                from ptype p 
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={cfg.shopID}
                left join PType_Price d on d.ptypeid=p.typeId 
                where p.deleted=0 and p.sonnum=0  and qp.ErpProductID=p.pid AND (d.PosDataVersion>{syncPriceUpdateWhere} or  qp.PriceUpdateTime is null )
                {productWhere}
                ";
            // ErpProductID is the paging key. Sorting by PriceUpdateTime ascending returns the
            // oldest changes first.
            db.AddSelect($"({ sql})y", "y.ErpProductID");
            db.SortColumnNames = "y.PriceUpdateTime asc";
            db.PageSize = param.pageSize;

            DataTable dt = db.GetResultToTable(param.pageIndex, out count, out pageCount);
            var unSyncPrice = new PageResult<List<RaldalinProductRelations>>();
            unSyncPrice.pageCount = pageCount;
            unSyncPrice.pageSize = param.pageSize;
            unSyncPrice.rowCount = count;
            unSyncPrice.data = dt.ToEntitiyList<RaldalinProductRelations>();
            Price price = new Price();
            // When the config selects average cost, CostPrice values from the query are replaced
            // in place on the page's entities.
            if (price.IsSelectAverageCostType(cfg))
            {
                price.SetProductCostPrice(db, cfg, unSyncPrice.data);
            }
            return unSyncPrice;
        }
        /// <summary>
        /// Returns null, not an empty page, when the shop has no price relations, so callers must
        /// check for null.
        /// </summary>
        public override PageResult<DataTable> GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, QueryUnSyncPreSalePriceParam param)
        {
            string priceCodeSql = "";
            RaldalinDal raldalinData = new RaldalinDal();
            List<RaldalinPriceRelations> listPriceRelations = raldalinData.GetPriceRelations(db, cfg.shopID);
            if (listPriceRelations == null || listPriceRelations.Count == 0)
            {
                return null;
            }
            foreach (RaldalinPriceRelations priceEntity in listPriceRelations)
            {
                priceCodeSql += $",pp.{priceEntity.ErpPriceCode}";
            }
            string syncPriceUpdateWhere = ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxPreSalePriceUpdateTime(db, cfg.shopID));
            int count = 0;
            int pageCount = 0;
            string supWhere = "";
            if (!string.IsNullOrEmpty(param.ErpProductNo))
            {
                db.AddInParam("ErpProductNo", param.ErpProductNo);
                supWhere += " AND p.usercode like '%'+@ErpProductNo+'%' ";
            }
            if (!string.IsNullOrEmpty(param.ErpProductName))
            {
                db.AddInParam("ErpProductName", param.ErpProductName);
                supWhere += " AND p.fullname like '%'+@ErpProductName+'%'";
            }
            // Format string in which {0} is the shop ID and {2} is the pre-sale watermark. A row
            // qualifies when its product has a relation for the shop and either has no
            // RaldalinProductPrice row yet or has a price version newer than the watermark.
            string tableName = @"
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
            " + supWhere;
            string where1 = "(" + string.Format(tableName, cfg.shopID, priceCodeSql, syncPriceUpdateWhere) + ")y";
            // Paged by y.Id, which is the RaldalinProductPrice ID and is NULL for rows never
            // synced.
            db.AddSelect(where1, "y.Id");
          
            db.SortColumnNames = "y.RaldalinUpdateTime asc";

            db.PageSize = param.pageSize;

            DataTable dt = db.GetResultToTable(param.pageIndex, out count, out pageCount);

            return new PageResult<DataTable>() { rowCount = count,pageCount=pageCount,data= dt };
        }
        #endregion
    }
}

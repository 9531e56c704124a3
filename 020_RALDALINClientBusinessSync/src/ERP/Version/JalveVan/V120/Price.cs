/*
 * Builds SQL Server queries that read ERP product and customer prices and compare or join them
 * with relation and price tables in the raldalin_sys_data database, for one shop. Each query
 * method formats an inner SQL string, wraps it as the derived table y through db.AddSelect, sets
 * the page size on the same IDataBase and calls GetResultToTable for one page. The rows are then
 * mapped to entity lists. Search filters from GetProductWhereByDcWhere register their parameters
 * on that same db object, so it must be called on the db that later runs the query. PriceType maps
 * configured price-type numbers to SQL price expressions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V120
{
    public class Price: IPrice
    {
        
        /// <summary>
        /// Supplies the column name used for the pre-sale price.
        /// </summary>
        public override string GetPreSalePriceColName()
        {
            return "PrePrice";
        }

        /// <summary>
        /// Cache behind PriceType; it is filled on first read and kept for the life of this
        /// instance.
        /// </summary>
        Dictionary<int, string> _PriceType;
        protected Dictionary<int, string> PriceType
        {
            get
            {
                if (_PriceType == null)
                {
                    // Keys are the price-type numbers in RaldalinConfig; a config value with no
                    // key here makes the indexer throw KeyNotFoundException inside
                    // GetUnSyncProductPrice.
                    _PriceType = new Product().GetPriceTypeTest();
                }
                return _PriceType;
            }
        }

        #region 价格同步

        public override string GetDBTS(IDataBase db)
        {
            return null;
        }

        /// <summary>
        /// 价格追踪
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db,string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            // Two branches are joined by union all. The first returns current PricelogUnit prices
            // changed after cfg.PriceTraceTime, for customers and products that are both mapped to
            // the shop. The second finds trace rows whose PricelogUnit entry is gone (a.Price is
            // null) and that are not yet marked, and returns them with Price -1 so the caller can
            // treat them as deleted. Placeholders {0}, {2}, {5}, {6} and {8} take the database
            // prefix, {4} takes the trace time, and the rest take cfg.shopID.
            string innerSql = string.Format(@"
                select a.Price as Price,b.s_Id as ErpBtypeId,b.u_name as ErpBtypeName,p.s_Id as ErpProductID,P.u_Name as ErpProductName,
                c.EcShopStoreID as storeId,d.EcShopSkuID as skuId,d.OwnerID as SkuOwnerId,
                d.EcShopProductID as ProductID,b.u_Name as storeName
                from 
                PricelogUnit a
                left join Units b on a.Unit_ID=b.s_id
                left join Product p on a.Prod_Id=p.s_id and a.Prod_DW=p.ProdDW
                left join {0}RaldalinCustomerRelations c on b.s_ID=c.ErpBtypeID and c.shopId={1}
                left join {2}RaldalinProductRelations  d on p.s_ID=d.ErpProductID and d.shopId={3}
                where  
                b.s_ID is not null and p.s_ID is not NULL     
                and d.EcShopSkuID is not null and c.EcShopStoreID is  not null
                and a.RaldalinUpdateTime>{4}
               ----同步删除
                union all
                 select -1 as Price,raldalin.ErpBtypeId,raldalin.ErpBtypeName,raldalin.ErpProductID,raldalin.ErpProductName,
                 raldalin.storeId,raldalin.SkuId,d.OwnerID as SkuOwnerId, d.EcShopProductID as ProductID,b.u_Name as storeName
                   from {5}RaldalinPriceTrace raldalin
                    left join Units b on raldalin.ErpBtypeId=b.s_id
                    left join Product p on raldalin.ErpProductID=p.s_id 
                     left join {6}RaldalinCustomerRelations c on b.s_ID=c.ErpBtypeID and c.shopId={7}
                    left join {8}RaldalinProductRelations  d on p.s_id=d.ErpProductID and d.shopId={9}
                    left join PricelogUnit a on raldalin.ErpBtypeId=a.Unit_ID and a.Prod_ID=p.s_ID and a.Prod_DW=p.ProdDW
                  where   		 
                  b.s_ID is not null and p.s_ID is not NULL
		          and d.EcShopSkuID is not null and c.EcShopStoreID is  not null 
                  and a.Price is null  and raldalin.Price!=-1 
                  and raldalin.shopId={10}  
                ", "raldalin_sys_data..", cfg.shopID, "raldalin_sys_data..", cfg.shopID, cfg.PriceTraceTime, "raldalin_sys_data..", "raldalin_sys_data..",cfg.shopID, "raldalin_sys_data..",cfg.shopID,cfg.shopID);
            int totalCount;
            int totalPage;
            //读取出价格同步的追踪表里面数据
            db.ColumnNames = "*";
            db.AddSelect(string.Format("({0})y ", innerSql), "y.ErpProductID");
            db.PageSize = pageSize;
            // Fetches only page pageCurrent and returns the overall row and page counts through
            // the out values.
            DataTable dt = db.GetResultToTable(pageCurrent, out totalCount, out totalPage);
            return new QueryListResult<RaldalinPriceTrace>()
                {
                    list = dt.ToEntitiyList<RaldalinPriceTrace>(),
                    pagesize = pageSize,
                    count = totalCount,
                    pagecount = totalPage
                };
        }
        public override List<RaldalinPriceRelations> GetRaldalinPriceRelations(IDataBase db, string keyWord, string RelationsType,int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinPriceRelations> listPrice = new List<RaldalinPriceRelations>();
            rowCount = 0;
            return listPrice;
        }
        public override bool SetRaldalinProductPrice(IDataBase db, DataRow dr)
        {
            return false;
        }
        public DataTable GetProductPrice(IDataBase db, int shopID)
        {
            return new DataTable();
        }
       

        #region 预售价格同步
        public override DataTable GetSyncPreSalePrice(IDataBase db, int shopID, QuerySyncPreSalePriceParam query)
        {
            return null;
        }
        #endregion

        /// <summary>
        /// 获取各价格类型产品价格
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            // The filter is built first so its parameters are already on db when the query runs.
            // Its text is appended at {11} and uses the aliases p and qbp, which both exist in
            // this query.
            var whereSql = this.GetProductWhereByDcWhere(db, dicWhere);
            // One row per product and unit from AA_InventoryUnitPrice for products related to the
            // shop. The row is kept when any configured price differs from the stored base price,
            // or when no base price row exists. A comparison with a NULL stored price is not true
            // in SQL, so the qbp.id is null test is what selects units never synced. For example,
            // with cfg.PriceType = 1, the expression PriceType[1] fills both {0}, the selected
            // Price, and {8}, the compared value.
            string sqlInter = string.Format(@"
                select p.id as ErpProductID,p.Code as ErpProductNo,p.Name as ErpProductName,
                {0} as Price,{1} as MktPrice,{2} as CostPrice,
                -- ISNULL(pp.invsCost1Formula,0) as Price,ISNULL(pp.retailPriceNew,0) as MktPrice,ISnull(p.invsCost,0) as CostPrice,
                0 as PriceUpdateTime,qp.EcShopProductID,qp.EcShopSkuID,qp.ShopId,
                u.name as unit,u.id as UnitID 
                from AA_Inventory p 
                LEFT JOIN AA_InventoryUnitPrice up ON up.idinventory=p.id
                LEFT JOIN AA_Unit u ON u.id=up.idunit 
                LEFT JOIN AA_InventoryPrice pp on pp.idinventory=p.id AND pp.idunit=up.idunit
                LEFT JOIN {3}RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={4}
                LEFT join {5}raldalinProductBasePrice qbp on p.id=qbp.erpProductId AND qbp.unitid=up.idunit and qbp.shopId={6}
                where  qp.ErpProductID=p.id and qp.shopID={7}
                AND (  {8}!=qbp.price or
                      {9}!=qbp.MktPrice  or
                      {10}!=qbp.CostPrice  
                      or qbp.id is null
                    )
                {11}
                ", PriceType[cfg.PriceType], PriceType[cfg.MktPriceType], PriceType[cfg.CostPriceType],"raldalin_sys_data..", cfg.shopID, "raldalin_sys_data..", cfg.shopID, cfg.shopID
                , PriceType[cfg.PriceType], PriceType[cfg.MktPriceType], PriceType[cfg.CostPriceType], whereSql);
            // Derived table y exposes the computed columns, so the sort and paging below refer to
            // them through y.
            db.AddSelect(string.Format("({0})y", sqlInter), "y.ErpProductID");
            db.SortColumnNames = "y.PriceUpdateTime asc";
            db.PageSize = pageSize;
            DataTable dt = db.GetResultToTable(pageIndex, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }


        public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            //读取出产品上次同步价格的最大时间
            var maxTime = new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID);
            ConvertHelper.LongToMSSqlTimeSpan(maxTime);
            // The filter may add a condition on qbp.state, which here is the stored base price
            // table.
            var whereSql = this.GetProductWhereByDcWhere(db, dicWhere);
            // Reads the stored base prices for the shop rather than live ERP prices. The where
            // condition on qp keeps only products that have a relation for this shop, so rows
            // without a relation drop out even though the joins are left joins.
            string sqlInter = string.Format(@"
                select  p.id as ErpProductID,p.code as ErpProductNo,p.name as ErpProductName,
                qbp.Price,qbp.MktPrice,qbp.CostPrice,qbp.unit,qbp.unitId,qbp.remark
                from {2}raldalinProductBasePrice qbp
                left join AA_Inventory p on p.id=qbp.erpProductId  and qbp.shopId={0}
                LEFT JOIN {2}RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={0}
                where qp.ErpProductID=p.id and qp.shopID={0}
                {1}
                ", cfg.shopID, whereSql, "raldalin_sys_data..");
            // Paged like the other queries; rowCount and pageCount come back for the whole result
            // set.
            db.AddSelect(string.Format("({0})y", sqlInter), "y.ErpProductID");
            db.PageSize = pageSize;
            DataTable dt = db.GetResultToTable(pageIndex, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// 根据搜索字典，获取where条件
        /// </summary>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null dictionary gives an empty string, so the query is not filtered further.
            string whereSql = "";
            if (dicWhere != null)
            {
                if (dicWhere.ContainsKey("ErpProductNo"))
                {
                    // Values go in as parameters, not as query text. Each clause starts with AND
                    // so it can be appended after an existing WHERE.
                    db.AddInParam("ErpProductNo", dicWhere["ErpProductNo"]);
                    // This is a substring match. For example, ErpProductNo "A1" matches the codes
                    // "A1" and "XA12". An empty value becomes '%%' and matches every non-null
                    // code.
                    whereSql += " AND p.Code like '%'+@ErpProductNo+'%' ";
                }
                if (dicWhere.ContainsKey("ErpProductName"))
                {
                    db.AddInParam("ErpProductName", dicWhere["ErpProductName"]);
                    whereSql += " AND p.Name like '%'+@ErpProductName+'%'";
                }
                // Unlike the two text filters, State is applied only when it has a non-blank
                // value, because an exact match on an empty state would filter out almost
                // everything.
                if (dicWhere.ContainsKey("State") && !string.IsNullOrWhiteSpace(dicWhere["State"]))
                {
                    db.AddInParam("State", dicWhere["State"]);
                    whereSql += " AND qbp.state = @State";
                }
            }
            return whereSql;
        }
        #endregion
    }
}

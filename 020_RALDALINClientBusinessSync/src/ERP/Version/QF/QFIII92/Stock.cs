/*
 * Reads one page of ERP stock rows for a shop. Each row carries product, storage, quantity, price
 * and batch data, plus the shop's SKU and storage mappings. Each comma-separated filter in
 * query.dicWhere becomes a table parameter on db before the SQL text is built. The SQL is then
 * wrapped as derived table y and paged through db.PageSize, AddSelect and GetResultToTable, called
 * in that order on the same db. Qianniu shops go to GetStockPageListToKMC instead, which sums
 * quantities per mapped SKU, mapped storage and batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version.QF.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92
{
    /// <summary>
    /// Overrides the base stock page query and adds a virtual Qianniu variant that derived versions
    /// can override.
    /// </summary>
    public class Stock : Base.Stock
    {
        public override PageResult<List<ErpStockInfo>> GetStockPageList(IDataBase db, QueryPageParam query)
        {
            PageResult<List<ErpStockInfo>> pageData = new PageResult<List<ErpStockInfo>>();
            // The generic query is skipped entirely for Qianniu shops.
            if (query.RaldalinConfig.ecshopType == (int)EnumShopType.Qianniu)
            {
                return GetStockPageListToKMC(db, query);
            }
            int RowCount;
            int PageCount;
            // The "1=1" base lets each filter append " and ..." unconditionally; with no filters
            // the outer where keeps every row.
            string strWhere = "1=1";
            string ecSkus;
            // strWhere2 filters the inner product-by-storage select, where a is ptype and b is
            // Stock. strWhere filters the outer joined result through the relation aliases e and
            // d.
            string skus, ecStockNo, stockNo, strWhere2 = "";//扩展查询

            query.dicWhere.TryGetValue("ecSkus", out ecSkus);
            if (!string.IsNullOrWhiteSpace(ecSkus))
            {
                // For example, ecSkus "A1,B2" becomes a two-row table parameter
                // RaldalinTableParam_ecSkus with column ecId. The SQL reads it as
                // @RaldalinTableParam_ecSkus. Parts are not trimmed, so "A1, B2" yields " B2".
                // Each filter uses its own table name so all four can be active together.
                db.addRaldalinParamTable(ecSkus.Split(',').ToList(), "ecId", "RaldalinTableParam_ecSkus");
                // e is left-joined, so filtering e.EcShopSkuNo in the outer where also drops
                // products that have no relation for this shop.
                strWhere += " and e.EcShopSkuNo in (select ecId from @RaldalinTableParam_ecSkus) ";
            }
            query.dicWhere.TryGetValue("ecStockNo", out ecStockNo);
            if (!string.IsNullOrWhiteSpace(ecStockNo))
            {
                db.addRaldalinParamTable(ecStockNo.Split(',').ToList(), "ecId", "RaldalinTableParam_ecStockNo");
                strWhere += " and d.EcShopStorageNo in (select ecId from @RaldalinTableParam_ecStockNo) ";
            }
            query.dicWhere.TryGetValue("skus", out skus);
            if (!string.IsNullOrWhiteSpace(skus))
            {
                db.addRaldalinParamTable(skus.Split(',').ToList(), "ecId", "RaldalinTableParam_skus");
                // Inside the inner select a is ptype, so skus matches ERP product codes; in the
                // outer query a is GoodsStocks.
                strWhere2 += " and a.UserCode in (select ecId from @RaldalinTableParam_skus) ";
            }
            query.dicWhere.TryGetValue("stockNo", out stockNo);
            if (!string.IsNullOrWhiteSpace(stockNo))
            {
                db.addRaldalinParamTable(stockNo.Split(',').ToList(), "ecId", "RaldalinTableParam_stockNo");
                // b is Stock inside the inner select, so stockNo matches ERP storage user codes.
                strWhere2 += " and b.UserCode in (select ecId from @RaldalinTableParam_stockNo) ";
            }

            // The inner select pairs every leaf product with every leaf, non-deleted storage.
            // Pairs with no GoodsStocks row survive the left join with Qty and Price 0 and null
            // batch fields. A product holding two batches in one storage yields two rows. shopId
            // fills both relation joins.
            string sqlstr = string.Format(@"select p.typeId skuid,p.UserCode skuCode,p.FullName skuName,e.EcShopSkuID ecSkuId,e.EcShopSkuNo ecSkuCode,e.EcShopSkuName ecSkuName, p.ktypeid stockId,p.kUserCode stockNo,p.kFullName stockName,d.EcShopStorageID ecStockId,d.EcShopStorageNo ecstockNo,d.EcShopStorageName ecStockName,isnull(a.Qty,0) Qty,isnull(a.Price,0) Price,a.JobNumber,a.OutFactoryDate as productionDate,a.ValidityPeriod as effectivePeriod  
                                from (select b.typeid as ktypeid,b.rec as krec,b.UserCode kusercode,b.FullName kfullname,a.Rec as PRec,a.* from ptype a,Stock b where a.soncount=0 and b.soncount=0 and b.deleted=0 {0}
								) p 
								left join GoodsStocks a on a.KRec = p.krec and a.PRec = p.PRec 
                                left join RaldalinStorageRelations d on d.ErpStorageID = p.krec and d.shopID = {1} 
                                left join RaldalinProductRelations e on e.ErpProductID = p.PRec and e.shopID = {2} 
                                where {3}", strWhere2, query.shopId, query.shopId, strWhere);

            // The query is wrapped as a derived table aliased y so that paging can order by
            // y.skuid, storage, shop relations and batch.
            sqlstr = string.Format("({0}) y", sqlstr);

            // The page size must be set on db before the select is registered and executed.
            db.PageSize = query.pageSize;
            // The second argument is the paging sort order. It combines product, storage, shop
            // mappings and batch fields so rows for different batches keep a stable order.
            db.AddSelect(sqlstr, "y.skuid,y.stockId,y.ecSkuId,y.ecStockId,y.JobNumber,y.productionDate,y.effectivePeriod");
            var _dt = db.GetResultToTable(query.pageIndex, out RowCount, out PageCount);
            var List = _dt.ToEntitiyList<ErpStockInfo>();
            // pageCount is recomputed from RowCount and pageSize through pageHelper rather than
            // taken from the PageCount output.
            return new PageResult<List<ErpStockInfo>> { data = List, pageSize = query.pageSize, rowCount = RowCount, pageCount = pageHelper.getPageCount(RowCount, query.pageSize) };
        }
        /// <summary>
        /// 奇门查询库存
        /// </summary>
        public virtual PageResult<List<ErpStockInfo>> GetStockPageListToKMC(IDataBase db, QueryPageParam query)
        {
            int RowCount;
            int PageCount;
            // Filters here are appended as extra inner joins after the fixed joins, so rows
            // without a matching value are dropped.
            string ecSkus; string skus; string ecStockNo; string stockNo; string strWhere = "";

            query.dicWhere.TryGetValue("ecSkus", out ecSkus);
            if (!string.IsNullOrWhiteSpace(ecSkus))
            {
                db.addRaldalinParamTable(ecSkus.Split(',').ToList(), "ecId", "RaldalinTableParam_ecSkus");
                strWhere += " inner join @RaldalinTableParam_ecSkus ecSkus on e.EcShopSkuNo=ecSkus.ecId";
            }
            query.dicWhere.TryGetValue("ecStockNo", out ecStockNo);
            if (!string.IsNullOrWhiteSpace(ecStockNo))
            {
                db.addRaldalinParamTable(ecStockNo.Split(',').ToList(), "ecId", "RaldalinTableParam_ecStockNo");
                strWhere += " inner join @RaldalinTableParam_ecStockNo ecSkNo on d.EcShopStorageNo=ecSkNo.ecId";
            }
            query.dicWhere.TryGetValue("skus", out skus);
            if (!string.IsNullOrWhiteSpace(skus))
            {
                db.addRaldalinParamTable(skus.Split(',').ToList(), "ecId", "RaldalinTableParam_skus");
                strWhere += " inner join @RaldalinTableParam_skus skus on p.UserCode=skus.ecId";
            }
            query.dicWhere.TryGetValue("stockNo", out stockNo);
            if (!string.IsNullOrWhiteSpace(stockNo))
            {
                db.addRaldalinParamTable(stockNo.Split(',').ToList(), "ecId", "RaldalinTableParam_stockNo");
                // stockNo is matched against ErpStorageNo on the storage relation rather than
                // against Stock.UserCode.
                strWhere += " inner join @RaldalinTableParam_stockNo stockNo on d.ErpStorageNo=stockNo.ecId";
            }

            //具体查询
            string sqlstr = string.Format(@"select p.rec skuid,p.usercode skuCode,p.fullname skuName,e.EcShopSkuID ecSkuId,e.EcShopSkuNo ecSkuCode,e.EcShopSkuName ecSkuName,
                            '' stockId,'' stockNo,'' stockName,d.EcShopStorageID ecStockId,d.EcShopStorageNo ecstockNo,d.EcShopStorageName ecStockName,
                            isnull(a.JobNumber,'') JobNumber,sum(isnull(a.Qty,0)) Qty,0 Price,isnull(a.OutFactoryDate,'') productionDate,isnull(a.ValidityPeriod,'') effectivePeriod
                           from ptype p 
                            inner join RaldalinProductRelations e on e.ErpProductID = p.Rec  and e.shopID = {0}
						    inner join GoodsStocks a on a.PRec = p.Rec 
			                inner join Stock k on k.Rec=a.KRec 
						    inner join RaldalinStorageRelations d on d.ErpStorageID = k.Rec  and d.shopID = {1}  
                            {2}
                             where p.soncount= 0
							group by p.Rec,p.usercode,p.fullname,e.EcShopSkuID,e.EcShopSkuNo,e.EcShopSkuName,d.EcShopStorageID,d.EcShopStorageNo,d.EcShopStorageName,
                            isnull(a.JobNumber,''),isnull(a.OutFactoryDate,''),isnull(a.ValidityPeriod,'')", query.shopId, query.shopId, strWhere);
            // The inner joins keep only stock rows whose product and storage both have relations
            // for this shop. Rows are grouped by shop storage, not ERP storage, so stock in
            // different ERP storages mapped to one shop storage merges. For example, 5 and 3 of
            // the same batch give one row with Qty 8. stockId, stockNo and stockName are blank,
            // Price is 0, and null batch fields become '' so they group together.
            db.PageSize = query.pageSize;
            // Paging orders by y.skuid, shop relations and batch, so each grouped row has its own key.
            db.AddSelect("(" + sqlstr + ")y", "y.skuid,y.ecSkuId,y.ecStockId,y.JobNumber,y.productionDate,y.effectivePeriod");
            var _dt = db.GetResultToTable(query.pageIndex, out RowCount, out PageCount);
            // Unlike GetStockPageList, pageCount is passed through from GetResultToTable
            // unchanged.
            return new PageResult<List<ErpStockInfo>>()
            {
                data = _dt.ToEntitiyList<ErpStockInfo>(),
                pageCount = PageCount,
                rowCount = RowCount,
                pageSize = query.pageSize
            };
        }
    }
}

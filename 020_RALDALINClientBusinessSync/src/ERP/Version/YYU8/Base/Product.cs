/*
 * Reads the ERP Inventory and computationUnit tables together with the shop's link table
 * (RaldalinProductRelations) and failure table (RaldalinProductFail) to decide which ERP products
 * must be added to, updated on or unlinked from a shop, and to page through linked, unlinked and
 * failed products for display. The add, update and delete finders build one complete SQL string
 * with an optional TOP clause and run it through GetEntityList. The paging methods instead
 * configure the stateful IDataBase builder (AddSelect, filters, parameters, PageSize) and call
 * GetResultToTable last, so every condition must be registered on the same db before that call.
 * Price columns are chosen per shop config through the lazily built PriceTypeTest map.
 * LogicDeleteRaldalinProductRelationByEcShopSkuId relies on
 * ResetAllIsEcDeleteRaldalinProductRelation running first, so the flag set it leaves behind is
 * exactly the SKUs passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using System.Data.SqlClient;
using RALDALIN.Client.Model.QueryResult;
using QueryParam = RALDALIN.Client.Model.QueryParam;
namespace RALDALIN.Client.Business.Sync.ERP.Version.YYU8.Base
{
    /// <summary>
    /// Every public member overrides one from IProduct; shop, paging and config values arrive per
    /// call, and the only state kept between calls is two lazily filled lookup maps.
    /// </summary>
    public class Product : global::RALDALIN.Client.Business.Sync.ERP.Interface.IProduct
    {
        /// <summary>
        /// Backing cache for PriceTypeTest; it stays null until the property is first read.
        /// </summary>
        private Dictionary<int, string> _priceTypeTest;
        /// <summary>
        /// Returns products to add: the left joins keep an Inventory row only when the shop has no
        /// link for it and no add failure (state 1), and any product whose cInvName occurs more
        /// than once in Inventory is left out entirely; those names surface as reason 5 in
        /// GetProductCanNot.
        /// </summary>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // With top 0 no TOP clause is emitted and every candidate is returned; top 50 yields
            // "select top 50 ...".
            string selecttop = "";
            if (top != 0)
                selecttop = "top " + top;
            // The unit columns walk the product's non-main units ordered by iNumber: bigUnit1 is
            // the first, bigUnit2 the first left after excluding the top 1, bigUnit3 the first
            // left after excluding the top 2. For units A, B, C, D (iNumber 1 to 4) this gives A,
            // B, C and D is dropped; with only A, bigUnit2 is null, UnitRate2 is 0 and bigBarCode2
            // is ''. A config price code outside 0 to 2 makes the PriceTypeTest indexer throw
            // KeyNotFoundException before any SQL runs.
            string sql = string.Format(
                @"select {0} p.I_id as ErpProductID,p.cInvCode as ErpProductNo,p.cInvName as ErpProductName,'' as barCode,p.cInvStd as modelType,
                (SELECT top 1 c.cComUnitName FROM computationUnit c where c.cGroupCode=p.cGroupCode and bMainUnit=1) as unit,
                (select top 1 c.cComUnitName from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode order by c.iNumber) as bigUnit1,
                ISNULL((select top 1 c.iChangRate from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode order by c.iNumber),0) as UnitRate1,
                ISNULL((select top 1 c.cBarCode from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode order by c.iNumber),'') as bigBarCode1,
                (select top 1 c.cComUnitName from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode and c.cComunitCode not in(
                select top 1 c.cComunitCode from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode order by c.iNumber) order by c.iNumber) as bigUnit2,
                ISNULL((select top 1 c.iChangRate from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode and c.cComunitCode not in(
                select top 1 c.cComunitCode from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode order by c.iNumber) order by c.iNumber),0) as UnitRate2,
                ISNULL((select top 1 c.cBarCode from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode and c.cComunitCode not in(
                select top 1 c.cComunitCode from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode order by c.iNumber) order by c.iNumber),'') as bigBarCode2,
                (select top 1 c.cComUnitName from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode and c.cComunitCode not in(
                select top 2 c.cComunitCode from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode order by c.iNumber) order by c.iNumber) as bigUnit3,
                ISNULL((select top 1 c.iChangRate from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode and c.cComunitCode not in(
                select top 2 c.cComunitCode from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode order by c.iNumber) order by c.iNumber),0) as UnitRate3,
                ISNULL((select top 1 c.cBarCode from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode and c.cComunitCode not in(
                select top 2 c.cComunitCode from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode order by c.iNumber) order by c.iNumber),'') as bigBarCode3,
                CONVERT(decimal(18,4),ISNULL({1},0)) as Price, 
                CONVERT(decimal(18,4),ISNULL({2},0)) as CostPrice,
                CONVERT(decimal(18,4),ISNULL({3},0)) as mktPrice,
                '1' as Reason
                from Inventory p LEFT JOIN {4}RaldalinProductRelations qp on qp.ErpProductID=p.I_id and qp.shopID={5}
                left join {6}RaldalinProductFail qpf on qpf.ErpProductID=p.I_id and qpf.shopID={7} and qpf.state=1
                where qp.ErpProductID is NULL  and qpf.ErpProductID is null
                and p.cInvName not in (select cInvName from Inventory where 1=1 GROUP BY cInvName HAVING count(1)>1)", selecttop
                    , PriceTypeTest[raldalinConfig.PriceType]
                    , PriceTypeTest[raldalinConfig.CostPriceType]
                    , PriceTypeTest[raldalinConfig.MktPriceType], QueryBaseParam.dbName, shopID, QueryBaseParam.dbName, shopID
                    );
            // Each returned entity carries Reason '1' so callers can tell add rows from update
            // ('2') and delete ('3') rows.
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        /// <summary>
        /// Returns links of this shop whose ERP product no longer exists in Inventory, skipping
        /// links that already have a delete failure (state 3); each row carries the shop-side
        /// product and SKU IDs needed to act on the shop.
        /// </summary>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            string selecttop = "";
            if (top != 0)
                selecttop = "top " + top;
            // The outer where clause limits rows to the shop, so the qp.shopID condition inside
            // the Inventory join is always true for the rows kept; only p.I_id being null decides
            // orphanhood.
            string sql = string.Format(@"select {0} qp.ErpProductID,qp.EcShopProductID,qp.EcShopSkuID,'3' as Reason
            from {1}RaldalinProductRelations qp LEFT JOIN Inventory p on qp.ErpProductID=p.I_id and qp.shopID={2}
            left join {3}raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={4} and qpf.state=3
            where p.I_id is NULL and qpf.ErpProductID is null and qp.shopID={5} ", selecttop
                 , QueryBaseParam.dbName
                 , shopID
                 , QueryBaseParam.dbName
                 , shopID, shopID);
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        /// <summary>
        /// Removes the shop's links whose ERP product is gone. This uses the fixed
        /// raldalin_sys_data.. database name rather than QueryBaseParam.dbName. The shop filter is
        /// applied to the outer delete.
        /// </summary>
        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            // The inner subquery collects orphan IDs across all shops, and the trailing shopId
            // condition narrows the delete to this shop; ExecSQL's result is discarded, so a
            // failed delete is not reported to the caller.
            string sql = @"delete raldalin_sys_data..RaldalinProductRelations where ID in 
                                         (select qp.ID from raldalin_sys_data..RaldalinProductRelations qp left join Inventory p on p.I_id=qp.ErpProductID
                                          where p.I_id is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Hands back the cached map instance itself, so entries a caller changes would alter the
        /// columns used by later SQL built here.
        /// </summary>
        public override Dictionary<int, string> GetPriceTypeTest()
        {
            return PriceTypeTest;
        }
        public override Dictionary<int, string> PriceFieldNameList
        {
            get
            {
                // Built once and reused; keys 0 to 2 match the price codes used by PriceTypeTest.
                if (_priceFieldName != null) return _priceFieldName;
                _priceFieldName = new Dictionary<int, string>();
                _priceFieldName[0] = "销售价";
                _priceFieldName[1] = "零售价";
                _priceFieldName[2] = "成本价";
                return _priceFieldName;
            }
        }

        /// <summary>
        /// Maps a config price code to an Inventory column name that is spliced into SQL, e.g.
        /// PriceType 1 becomes "CONVERT(decimal(18,4),ISNULL(fRetailPrice,0)) as Price".
        /// </summary>
        protected Dictionary<int, string> PriceTypeTest
        {
            get
            {
                if (_priceTypeTest == null)
                {
                    _priceTypeTest = new Dictionary<int, string>();
                    _priceTypeTest[0] = "iInvSCost";
                    _priceTypeTest[1] = "fRetailPrice";
                    _priceTypeTest[2] = "iInvSPrice";
                }
                return _priceTypeTest;
            }
        }

        /// <summary>
        /// Pages through linked products of the shop whose ERP product still exists, with optional
        /// code and name filters; rowCount receives the total matching rows.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            // The shop condition sits in the join, so for a link of another shop p comes back null
            // and the not-null filter below drops it; that filter is what restricts the result to
            // this shop.
            db.AddSelect(QueryBaseParam.dbName + "RaldalinProductRelations qp LEFT JOIN Inventory p on p.I_id=qp.ErpProductID and qp.shopID=" + shopID, "qp.ErpProductID");
            db.AddFilter("p.I_id is not null");
            db.ColumnNames = "p.I_id as ErpProductID,p.cInvCode as ErpProductNo,p.cInvName as ErpProductName ";
            db.AddWhereByTextBox("p.cInvCode", ErpProductNo, Infrastructure.QueryOperator.fuzzyQueryRight);
            db.AddWhereByTextBox("p.cInvName", ErpProductName, Infrastructure.QueryOperator.fuzzyQueryRight);

            int pageSumNum;
            // The page count from GetResultToTable is not passed back to the caller, only
            // rowCount.
            list = db.GetResultToTable(pageCurrent, out rowCount, out pageSumNum).ToEntitiyList<RaldalinProductRelations>();
            return list;
        }

        /// <summary>
        /// Pages through products that cannot be synced or still need work, labelled by reason: 1
        /// add, 2 update, 3 delete, 5 duplicate name, and 6, 7, 8 for recorded failures of state 1,
        /// 2, 3. Each requested reason adds one SELECT, joined with UNION ALL.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            int pageSumNum = 0;
            rowCount = 0;
            db.PageSize = pageSize;
            string sql = "";
            // Reasons are detected by single characters, so "1,3" and "13" both select the add and
            // delete branches; a string with none of 1, 2, 3, 5, 6, 7, 8 leaves sql empty.
            if (ReasonType.IndexOf('1') > -1)
            {
                sql = string.Format(@"
                   select p.I_id as ErpProductID,p.cInvCode as ErpProductNo,p.cInvName as ErpProductName,1 as Reason,'新增' as message
                   from Inventory p LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.I_id and qp.shopID={1}
                   left join {2}RaldalinProductFail qpf on qpf.ErpProductID=p.I_id and qpf.shopID={3} and qpf.state=1
                   where qp.ErpProductID is NULL  and qpf.ErpProductID is null"
                    , QueryBaseParam.dbName, shopID, QueryBaseParam.dbName, shopID);
            }
            // Unlike GetUpdateProduct, this only compares code and name with the stored link, so a
            // price-only change is not listed here.
            if (ReasonType.IndexOf('2') > -1)
            {
                if (!string.IsNullOrEmpty(sql))
                    sql += " union ALL ";
                sql += string.Format(@"
                      select p.I_id as ErpProductID,p.cInvCode as ErpProductNo,p.cInvName as ErpProductName,2 as Reason,'修改' as message
                      from Inventory p LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.I_id and qp.shopID={1}
                      left join {2}RaldalinProductFail qpf on qpf.ErpProductID=p.I_id and qpf.shopID={3} and qpf.state=2
                      where qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                      and (p.cInvCode!=qp.ErpProductNo or p.cInvName!=qp.ErpProductName)"
                    , QueryBaseParam.dbName, shopID, QueryBaseParam.dbName, shopID);
            }
            if (ReasonType.IndexOf('3') > -1)
            {
                if (!string.IsNullOrEmpty(sql))
                    sql += " union ALL ";
                sql += string.Format(@"
                    select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                   from {0}RaldalinProductRelations qp LEFT JOIN Inventory p on qp.ErpProductID = p.I_id and qp.shopID ={1}
                left join {2}raldalinProductFail qpf on qpf.ErpProductID = qp.ErpproductID and qpf.shopID ={3} and qpf.state = 3
                where p.I_id is NULL and qpf.ErpProductID is null and qp.shopID ={4}
                ", QueryBaseParam.dbName, shopID, QueryBaseParam.dbName, shopID, shopID);
            }
            // Not filtered by shop: one row per duplicated cInvName, using the ID and code of an
            // arbitrary matching Inventory row via top 1 without ordering.
            if (ReasonType.IndexOf('5') > -1)
            {
                if (!string.IsNullOrEmpty(sql))
                    sql += " union ALL ";
                sql += @"select (select top 1 p1.I_id from Inventory p1 where p1.cInvName=p.cInvName) as ErpProductID,
                          (select top 1 p1.cInvCode from Inventory p1 where p1.cInvName=p.cInvName) as ErpProductNo,
                          p.cInvName as ErpProductName,
                          5 as Reason,'名称重复' as message from Inventory p 
                          where 1=1 GROUP BY p.cInvName HAVING count(1)>1
                ";
            }
            // Failure rows are left-joined to Inventory, so a failure for a product since removed
            // from Inventory still appears with null ID, code and name.
            if (ReasonType.IndexOf('6') > -1)
            {
                if (!string.IsNullOrEmpty(sql))
                    sql += " union ALL ";
                sql += string.Format(@"select p.I_id as ErpProductID,p.cInvCode as ErpProductNo, p.cInvName as ErpProductName,6 as Reason ,qpf.message 
                         from {0}RaldalinProductFail qpf
                         LEFT JOIN Inventory p on p.I_id=qpf.ErpProductID 
                         where qpf.ShopID={1} and qpf.state=1
                ", QueryBaseParam.dbName, shopID);
            }
            if (ReasonType.IndexOf('7') > -1)
            {
                if (!string.IsNullOrEmpty(sql))
                    sql += " union ALL ";
                sql += string.Format(@"select p.I_id as ErpProductID,p.cInvCode as ErpProductNo, p.cInvName as ErpProductName,7 as Reason ,qpf.message 
                          from {0}RaldalinProductFail qpf
                          LEFT JOIN Inventory p on p.I_id=qpf.ErpProductID 
                          where qpf.ShopID={1} and qpf.state=2
                ", QueryBaseParam.dbName, shopID);
            }
            if (ReasonType.IndexOf('8') > -1)
            {
                if (!string.IsNullOrEmpty(sql))
                    sql += " union ALL ";
                // Delete failures take their identity from the link table rather than Inventory,
                // because the ERP product may already be gone.
                sql += string.Format(@"select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                          from {0}RaldalinProductFail qpf
                          LEFT JOIN {1}RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={2}
                          where qpf.ShopID={3} and qpf.state=3
                ", QueryBaseParam.dbName, QueryBaseParam.dbName, shopID, shopID);
            }

            // An empty sql returns an empty list before touching db, with rowCount still 0 from
            // above.
            if (string.IsNullOrWhiteSpace(sql)) return list;
            // The union is wrapped as derived table y so the paging builder and the filters below
            // can address its columns by a single alias.
            sql = "(" + sql + ")y";
            db.AddSelect(sql, "y.ErpProductID");
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, Infrastructure.QueryOperator.fuzzyQueryRight);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, Infrastructure.QueryOperator.fuzzyQueryRight);
            list = db.GetResultToTable(pageCurrent, out rowCount, out pageSumNum).ToEntitiyList<RaldalinProductRelations>();
            return list;
        }

        /// <summary>
        /// Packs the filters into a QueryPageParam and delegates to the overload below; no ParID is
        /// passed, so no category filter applies.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var dicWhere = new Dictionary<string, string>();
            dicWhere.Add("EcShopSkuNo", EcShopSkuNo);
            dicWhere.Add("RelationsType", RelationsType);
            QueryPageParam param = new QueryPageParam
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere
            };
            var list = GetRaldalinProductRelations(db, param);
            // rowCount is read back from param, which the delegate fills after running the query.
            rowCount = param.rowCount;
            return list;
        }

        /// <summary>
        /// Lists every Inventory product that has a class row, linked to this shop or not, with
        /// link columns null for unlinked ones; the inner join to InventoryClass drops products
        /// whose cInvCCode has no class.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryParam.QueryPageParam query)
        {
            // Must run before GetResultToTable because it registers SQL parameters on this same db
            // while returning the matching where fragment.
            var whereStr = GetProductWhereByDicWhere(db, query.dicWhere);//根据筛选条件，生成筛选条件语句
            var sql = string.Format(@"select
                                qp.ID,
                                qp.EcShopProductID,
                                qp.EcShopSkuID,
                                qp.EcShopSkuNo,
                                qp.EcShopSkuName,
                                qp.EcShopSpecification,
                                p.I_id as ErpProductID,
                                p.cInvCode as ErpProductNo,
                                p.cInvName as ErpProductName,
                                qp.CreateTime,
                                qp.OwnerID,
                                qp.OwnerNo,
                                qp.OwnerName,
                                qp.IsEcDelete
                            from Inventory p 
                            inner join InventoryClass c on p.cInvCCode=c.cInvCCode
                            LEFT JOIN {0}RaldalinProductRelations qp on p.I_id=qp.ErpProductID and qp.shopID={1}
                            where 1=1 {2}", QueryBaseParam.dbName, query.shopId, whereStr);
            db.AddSelect("(" + sql + ")y", "y.ErpProductID");
            db.PageSize = query.pageSize;
            int pageSumNum = 0;
            int rowCount = 0;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageSumNum);
            // Total rows and page count are written back into the query object for the caller.
            query.rowCount = rowCount;
            query.pageCount = pageSumNum;
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// Turns the filter map into an " and ..." SQL fragment plus db parameters; a null or empty
        /// map returns an empty string and registers nothing.
        /// </summary>
        protected string GetProductWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || dicWhere.Any() == false)
                return string.Empty;
            string name = null;
            string relationsType = null;
            string parId = null;
            StringBuilder sbSqlAppend = new StringBuilder();
            if (dicWhere.TryGetValue("EcShopSkuNo", out name) && !string.IsNullOrWhiteSpace(name))//平台商品编码
            {
                // The value is wrapped as %value% and one parameter is reused across four columns,
                // so "abc" matches any code or name containing it on either side.
                db.AddInParam("EcShopSkuNo", "%" + name + "%");
                sbSqlAppend.Append(" and (p.cInvCode like @EcShopSkuNo or p.cInvName like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }
            if (dicWhere.TryGetValue("RelationsType", out relationsType) && !string.IsNullOrWhiteSpace(relationsType))//关联类型
            {
                // Only "1" (linked) and "2" (unlinked) add a condition; any other value leaves the
                // linkage unfiltered.
                switch (relationsType)
                {
                    case "1"://已关联
                        sbSqlAppend.Append(" and qp.ID is not null");
                        break;
                    case "2"://未关联
                        sbSqlAppend.Append(" and qp.ID is null");
                        break;
                }
            }
            if (dicWhere.TryGetValue("ParID", out parId) && !string.IsNullOrWhiteSpace(parId))//SKU所属父级ID
            {
                // A trailing % makes this a prefix match on the class code, so ParID "01" matches
                // "01" and "0102".
                db.AddInParam("ParID", parId + "%");
                sbSqlAppend.Append(" and p.cInvCCode like @ParID");
            }
            return sbSqlAppend.ToString();
        }

        /// <summary>
        /// Exact-match lookup of products by ERP code or name or shop SKU code or name; only the
        /// first page of 10 rows is returned.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            int pageSumNum; int rowCount; int pageCurrent = 1;
            db.PageSize = 10;
            // Uses the fixed raldalin_sys_data.. database name here instead of
            // QueryBaseParam.dbName.
            db.AddSelect("Inventory p LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on p.I_id=qp.ErpProductID and qp.shopID=" + shopId, "p.I_id");
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.I_id as ErpProductID,
            p.cInvCode as ErpProductNo,p.cInvName as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName,qp.IsEcDelete ";
            // A null SKU code is bound as an empty string, so the query matches only rows whose
            // compared column is an empty string.
            db.AddInParam("ecShopSkuNo", ecShopSkuNo ?? string.Empty);
            db.AddFilter("(p.cInvCode = @ecShopSkuNo or p.cInvName = @ecShopSkuNo or qp.EcShopSkuNo = @ecShopSkuNo or qp.EcShopSkuName = @ecShopSkuNo)");
            return db.GetResultToTable(pageCurrent, out rowCount, out pageSumNum).ToEntitiyList<RaldalinProductRelations>();
        }

        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            string selecttop = "";
            if (top != 0)
                selecttop = "top " + top;
            string sql = string.Format(
               @"select {0} qp.EcShopProductID,qp.EcShopSkuID,p.I_id as ErpProductID,p.cInvCode as ErpProductNo,p.cInvName as ErpProductName,'' as barCode,p.cInvStd as modelType,
                (SELECT top 1 c.cComUnitName FROM computationUnit c where c.cGroupCode=p.cGroupCode and bMainUnit=1) as unit,
                (select top 1 c.cComUnitName from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode order by c.iNumber) as bigUnit1,
                ISNULL((select top 1 c.iChangRate from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode order by c.iNumber),0) as UnitRate1,
                ISNULL((select top 1 c.cBarCode from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode order by c.iNumber),'') as bigBarCode1,
                (select top 1 c.cComUnitName from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode and c.cComunitCode not in(
                select top 1 c.cComunitCode from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode order by c.iNumber) order by c.iNumber) as bigUnit2,
                ISNULL((select top 1 c.iChangRate from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode and c.cComunitCode not in(
                select top 1 c.cComunitCode from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode order by c.iNumber) order by c.iNumber),0) as UnitRate2,
                ISNULL((select top 1 c.cBarCode from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode and c.cComunitCode not in(
                select top 1 c.cComunitCode from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode order by c.iNumber) order by c.iNumber),'') as bigBarCode2,
                (select top 1 c.cComUnitName from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode and c.cComunitCode not in(
                select top 2 c.cComunitCode from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode order by c.iNumber) order by c.iNumber) as bigUnit3,
                ISNULL((select top 1 c.iChangRate from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode and c.cComunitCode not in(
                select top 2 c.cComunitCode from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode order by c.iNumber) order by c.iNumber),0) as UnitRate3,
                ISNULL((select top 1 c.cBarCode from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode and c.cComunitCode not in(
                select top 2 c.cComunitCode from computationUnit c where c.bMainUnit!=1 and c.cGroupCode=p.cGroupCode order by c.iNumber) order by c.iNumber),'') as bigBarCode3,
                CONVERT(decimal(18,4),ISNULL({1},0)) as Price, 
                CONVERT(decimal(18,4),ISNULL({2},0)) as CostPrice,
                CONVERT(decimal(18,4),ISNULL({3},0)) as mktPrice,
                '2' as Reason
                from Inventory p LEFT JOIN {4}RaldalinProductRelations qp on qp.ErpProductID=p.I_id and qp.shopID={5}
                left join {6}RaldalinProductFail qpf on qpf.ErpProductID=p.I_id and qpf.shopID={7} and qpf.state=1
                where qp.ErpProductID  is not NULL  and qpf.ErpProductID is null
                and (p.cInvCode!=qp.ErpProductNo or p.cInvName!=qp.ErpProductName or {8}!=qp.Price or {9}!=qp.CostPrice or {10}!=qp.mktPrice) 
                and p.cInvName not in (select cInvName from Inventory where 1=1 GROUP BY cInvName HAVING count(1)>1)", selecttop
                     , PriceTypeTest[raldalinConfig.PriceType]
                     , PriceTypeTest[raldalinConfig.CostPriceType]
                     , PriceTypeTest[raldalinConfig.MktPriceType], QueryBaseParam.dbName, shopID, QueryBaseParam.dbName, shopID,
                     PriceTypeTest[raldalinConfig.PriceType]
                    , PriceTypeTest[raldalinConfig.CostPriceType]
                    , PriceTypeTest[raldalinConfig.MktPriceType]
                    );
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        /// <summary>
        /// Clears the shop-deleted flag on every link of this shop that has it set; returns
        /// ExecSQL's result.
        /// </summary>
        public override bool ResetAllIsEcDeleteRaldalinProductRelation(IDataBase db, int shopId)
        {
            var sql = string.Format(@"update {0}RaldalinProductRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", QueryBaseParam.dbName, shopId);

            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Marks the given shop SKU IDs as deleted on the shop, after clearing the flag for all of
        /// the shop's links, so the flag set afterwards equals this list. Returns false without any
        /// database call when the list is null, empty or only zeros.
        /// </summary>
        public override bool LogicDeleteRaldalinProductRelationByEcShopSkuId(IDataBase db, int shopId, List<int> skuIdList)
        {
            if (skuIdList == null || skuIdList.Any() == false)
                return false;
            bool result = false;

            // RemoveAll changes the caller's list in place; Distinct then builds a new local list,
            // so [5, 0, 5, 7] becomes [5, 7].
            skuIdList.RemoveAll(i => i == 0);
            skuIdList = skuIdList.Distinct().ToList();//先去掉重复的和为0的skuId
            if (skuIdList.Any() == false)
                return false;
            // The reset runs before the marking; its result is ignored, and the returned value
            // reflects only the marking statement.
            ResetAllIsEcDeleteRaldalinProductRelation(db, shopId);//先全部更新为未删除状态
            // Fewer than 100 IDs go into one statement; exactly 100 takes the batched path as a
            // single batch.
            if (skuIdList.Count < 100)//如果skuIdList小于100则直接拼接字符串
            {
                var sql2 = string.Format(@"update {0}RaldalinProductRelations set IsEcDelete=1 where ShopId={1} and EcShopSkuID in ({2});", QueryBaseParam.dbName, shopId, skuIdList.ToJoinString(','));

                result = db.ExecSQL(sql2);
            }
            else//如果大于100则分批来一次性更新，需要100条就分成一批
            {
                // 250 IDs yield three update statements of 100, 100 and 50 IDs, concatenated with
                // semicolons and run in one ExecSQL call.
                StringBuilder updateSqlSb = new StringBuilder(1000);//构造一个容量为1000的Stringbuffer拼接sql
                int pageCurrent = 1;
                int pageSize = 100;
                while (true)
                {
                    //分批获取符合条件的记录,更新这些记录的删除标志
                    var curSkuIds = skuIdList.Skip((pageCurrent - 1) * pageSize).Take(pageSize).ToList();//当前批次的skuID列表
                    // Take on a list never returns null; the loop ends when Skip passes the last
                    // ID and the batch is empty.
                    if (curSkuIds == null || curSkuIds.Any() == false)//如果列表条数为0则退出循环
                        break;
                    updateSqlSb.Append(string.Format(@"update {0}RaldalinProductRelations set IsEcDelete=1 where ShopId={1} and EcShopSkuID in ({2});", QueryBaseParam.dbName, shopId, curSkuIds.ToJoinString(',')));
                    pageCurrent++;//更新完跳到下一页
                }
                result = db.ExecSQL(updateSqlSb.ToString());
            }

            return result;
        }

        /// <summary>
        /// Resolves shop SKU IDs to ERP products for the shop; returns null when no SKU IDs are
        /// given.
        /// </summary>
        public override PtypeQuery GetProductByEcshopSkuIds(IDataBase db, QueryPtypeParam queryParam)
        {
            var shopId = queryParam.shopID;
            var skuIds = queryParam.skuIds;//skuID集合
            if (skuIds == null || skuIds.Count == 0)
                return null;
            string skuIdStr = skuIds.ToJoinSqlString();
            // Links are matched by product code (cInvCode to ErpProductNo), not by ID, and the
            // where clause repeats the join conditions, so only products with a matching link in
            // the listed SKUs are returned.
            var sql = string.Format(@"select a.I_id as PtypeID,a.I_id as prec,a.cInvCode as PUserCode,a.cInvName as pfullname,b.EcShopSkuID,b.EcShopProductID,a.cSAComUnitCode as Unit1
              from Inventory a
              left JOIN {0}RaldalinProductRelations b on a.cInvCode=b.ErpProductNo and b.shopID='{1}'
              where a.cInvCode=b.ErpProductNo and b.shopID='{2}' and b.EcShopSkuID in ({3});
           ", QueryBaseParam.dbName, shopId, shopId, skuIdStr);


            var ds = db.GetDataSet(sql);
            // Only the first table of the result set is exposed, as ptype.
            return new PtypeQuery
            {
                ptype = ds.Tables[0]
            };
        }
    }
}

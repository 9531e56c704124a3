/*
 * Reads and maintains the links between ERP products in the `cp` table and online-shop SKUs in the
 * `raldalin_sys_data..RaldalinProductRelations` table, scoped by shop ID. Every query runs on the
 * `IDataBase` passed in, and many methods set state on it before reading: parameters, filters,
 * selects, columns and page size, then `GetResultToTable` or `GetEntityList`. The listing queries
 * sort products into reason codes: 1 for new, 2 for changed, 3 for deleted, 4 for duplicate code,
 * and 6 to 8 for failure records in `RaldalinProductFail`. The add, update and delete feeds repeat
 * the first three of those filters. The `PriceTypeTest` map turns configured price types into the
 * SQL column that each price field reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SiXun.Base
{
    public class Product : IProduct
    {
        /// <summary>
        /// Returns null whatever the database holds.
        /// </summary>
        public override string GetDBTS(IDataBase db)
        {
            return null;
        }

        /// <summary>
        /// Fetches only the first page, with a page size fixed at 10, so at most ten rows come
        /// back. The search value must equal the product code, product name, shop SKU code or shop
        /// SKU name exactly. Products with no relation still appear, because the join is a left
        /// join from `cp`. The shop ID is part of the join condition rather than the filter, so
        /// relations of other shops never attach.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            int pageCurrent = 1;
            int pageSize;
            int totalCount;
            db.PageSize = 10;//每页大小
            string selectSql = "cp p LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on p.cpbh=qp.ErpProductID and qp.shopID=" + shopId;
            db.AddSelect(selectSql, "p.cpbh");
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.cpbh as ErpProductID,
            p.cpbh as ErpProductNo,p.cpmc as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName,qp.IsEcDelete ";
            // Only the parameter is registered here. The filter on the next line refers to
            // `@EcShopSkuNo`, so both must be set on the same `db` before `GetResultToTable` runs.
            db.AddInParam("EcShopSkuNo", ecShopSkuNo);
            db.AddFilter("(p.cpbh = @EcShopSkuNo or p.cpmc = @EcShopSkuNo or qp.EcShopSkuNo = @EcShopSkuNo or qp.EcShopSkuName = @EcShopSkuNo)"); //获取的条件
            // The page count and total count are read but not returned.
            DataTable dt = db.GetResultToTable(pageCurrent, out totalCount, out pageSize);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Packs the search text and relation state into `dicWhere` under the keys
        /// `GetProductWhereByDicWhere` looks for. It then hands off to the `QueryPageParam`
        /// overload and copies that overload's total row count back out through `rowCount`.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            Dictionary<string, string> dicW = new Dictionary<string, string>();//查询条件
            dicW.Add("EcShopSkuNo", EcShopSkuNo);
            dicW.Add("RelationsType", RelationsType);
            var queryPage = new QueryPageParam
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicW
            };
            var result = this.GetRaldalinProductRelations(db, queryPage);
            // `queryPage.rowCount` is filled in by the called overload, so it can only be read
            // after that call returns.
            rowCount = queryPage.rowCount;
            return result;
        }

        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            string where = GetProductWhereByDicWhere(db, query.dicWhere);
            string sql = string.Format(@"select
                                qp.ID,
                                qp.EcShopProductID,
                                qp.EcShopSkuID,
                                qp.EcShopSkuNo,
                                qp.EcShopSkuName,
                                qp.EcShopSpecification,
                                p.cpbh as ErpProductID,
                                p.cpbh as ErpProductNo,
                                p.cpmc as ErpProductName,
                                qp.CreateTime,
                                qp.OwnerID,
                                qp.OwnerNo,
                                qp.OwnerName,
                                qp.IsEcDelete
                            from cp p 
                            left join AA_InventoryClass c on p.idinventoryclass=c.id
                            LEFT JOIN {0}RaldalinProductRelations qp on p.cpbh=qp.ErpProductID and qp.shopID={1}
                            where sfyx='1' {2}", "raldalin_sys_data..", query.shopId, where);
            // Wrapping the query in a derived table lets the paging layer work on `y.ErpProductID`
            // instead of on the joined base tables.
            db.AddSelect("(" + sql + ")y", "y.ErpProductID");
            //每页条数
            db.PageSize = query.pageSize;
            int pgCount;
            int totalCount;
            var dt = db.GetResultToTable(query.pageIndex, out totalCount, out pgCount);
            query.rowCount = totalCount;
            query.pageCount = pgCount;
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 参照商品relation的查询 GetProductWhereByDicWhere参照GetErpEcShopSkuRelationWhereByDicWhere
        /// </summary>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected string GetProductWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary adds no conditions, so the caller's query lists every
            // active product for the shop.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string keyValue = null, relationsType = null, parID = null;
            //SQL语句中的查询条件
            StringBuilder where = new StringBuilder();
            //商品SKU编码/名称，订单编号
            if (dicWhere.TryGetValue("EcShopSkuNo", out keyValue) && !string.IsNullOrWhiteSpace(keyValue))
            {
                db.AddInParam("EcShopSkuNo", "%" + keyValue + "%");                       
                where.Append(" and (p.cpbh like @EcShopSkuNo or p.cpmc like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }
            // The value "1" keeps only products that have a relation row, and "2" keeps only those
            // without one. Any other non-blank value adds no condition.
            if (dicWhere.TryGetValue("RelationsType", out relationsType) && !string.IsNullOrWhiteSpace(relationsType))
            {
                switch (relationsType) //关联状态 1：已关联 2：未关联
                {
                    case "1": //已关联
                        where.Append(" and qp.ID is not null");
                        break;
                    case "2": //未关联
                        where.Append(" and qp.ID is null");
                        break;
                }
            }
            // Keeps products whose class `inId` starts with the `inId` of the class with ID
            // `@ParID`. For example, if that parent's `inId` is "0102", classes "0102" and
            // "010203" both match. The parent class itself is therefore included along with
            // everything beneath it.
            if (dicWhere.TryGetValue("ParID", out parID) && !string.IsNullOrWhiteSpace(parID))
            {
                db.AddInParam("ParID", parID);
                where.Append(" and left(c.inId,(select len(inId) from AA_InventoryClass where id=@ParID))=(select inId from AA_InventoryClass where id=@ParID)");
            }
            return where.ToString();
        }

        /// <summary>
        /// Finds the ERP product code linked to one shop SKU for a given owner and shop. It takes
        /// the first matching relation, then confirms that code still exists in `cp`.
        /// </summary>
        public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopID, string skuID, string ownerId)
        {
            db.AddInParam("EcShopSkuID", skuID);
            db.AddInParam("OwnerID", ownerId);
            db.AddInParam("shopID", shopID);
            string strResult;
            string sql = @"select cpbh from cp where cpbh in (select top(1) ErpProductID from raldalin_sys_data..RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopID=@shopID)";
            string cpid = db.GetString(sql);
            // Both "no relation" and "relation points at a product no longer in `cp`" give an
            // empty result, and both map to the string "-2".
            if (string.IsNullOrEmpty(cpid))
            {
                strResult = "-2";
            }
            else
            {
                strResult = cpid;
            }

            return strResult;

        }

        /// <summary>
        /// Deletes this shop's relation rows whose `ErpProductID` has no matching `cp` row. The
        /// inner select finds orphans across all shops, and the outer `shopId` condition limits the
        /// delete to one shop.
        /// </summary>
        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            //删除不存在的
            string sql = @"delete raldalin_sys_data..RaldalinProductRelations where ID in 
                                         (select qp.ID from raldalin_sys_data..RaldalinProductRelations qp left join cp p on p.cpbh=qp.ErpProductID
                                          where p.cpbh is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Lists products that are linked to this shop and still exist in `cp`. The shop ID sits in
        /// the join condition, so relations of other shops get a null `p` and are dropped by the
        /// `p.cpbh is not null` filter. The code and name filters are added through
        /// `AddWhereByTextBox` as like matches. The page count is discarded.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            string selectSql = "raldalin_sys_data..RaldalinProductRelations qp LEFT JOIN cp p on p.cpbh=qp.ErpProductID and qp.shopID=" + shopID;
            db.AddSelect(selectSql,"qp.ErpProductID");
            db.AddFilter("p.cpbh is not null");
            db.ColumnNames = @"p.cpbh as ErpProductID,p.cpbh as ErpProductNo,p.cpmc as ErpProductName ";
            db.AddWhereByTextBox("p.cpbh", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.cpmc", ErpProductName, QueryOperator.Like);
            int pgCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pgCount);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Builds one paged list of everything that cannot be synced as-is, tagged with a `Reason`
        /// code. Reason 1 is an active product with no relation and no add failure. Reason 2 is a
        /// linked product whose code or name differs from the stored relation. Reason 3 is a
        /// relation whose product is gone. Reason 4 is a product code shared by more than one
        /// active product. Reasons 6, 7 and 8 are failure records in states 1, 2 and 3. Reasons 1
        /// and 2 skip duplicate codes, so those codes show only under reason 4.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            string UnionSql = string.Format(@"
            (--新增
            select p.cpbh as ErpProductID,p.cpbh as ErpProductNo,p.cpmc as ErpProductName,1 as Reason,'新增' as message
            from cp p LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.cpbh and qp.shopID={1}
            left join {2}RaldalinProductFail qpf on qpf.ErpProductID=p.cpbh and qpf.shopID={3} and qpf.state=1
            left join AA_InventoryPrice pp on pp.idinventory=p.cpbh and pp.idunit=p.idunit
            where sfyx='1' and qp.ErpProductID is NULL  and qpf.ErpProductID is null
            and p.cpbh not in (select p.cpbh from cp p where sfyx='1' GROUP BY p.cpbh HAVING count(1)>1)
           -- and p.cpmc not in (select name from cp p where sfyx='1' GROUP BY p.cpmc HAVING count(1)>1)
            union ALL--修改
            select p.cpbh as ErpProductID,p.cpbh as ErpProductNo,p.cpmc as ErpProductName,2 as Reason,'修改' as message
            from cp p LEFT JOIN {4}RaldalinProductRelations qp on qp.ErpProductID=p.cpbh and qp.shopID={5}
            left join {6}RaldalinProductFail qpf on qpf.ErpProductID=p.cpbh and qpf.shopID={7} and qpf.state=2
            left join AA_InventoryPrice pp on pp.idinventory=p.cpbh and pp.idunit=p.idunit
            where sfyx='1' and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
            and (p.cpbh!=qp.ErpProductNo or p.cpmc!=qp.ErpProductName) 
            and p.cpbh not in (select p.cpbh from cp p where sfyx='1' GROUP BY p.cpbh HAVING count(1)>1)
           -- and p.cpmc not in (select name from cp p where sfyx='1' GROUP BY p.cpmc HAVING count(1)>1)
            union all--删除
            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
            from {8}RaldalinProductRelations qp LEFT JOIN cp p on qp.ErpProductID=p.cpbh and qp.shopID={9} 
            left join {10}raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={11} and qpf.state=3
            where p.cpbh is NULL and qpf.ErpProductID is null and qp.shopID={12}
            UNION all--编号重复
            select (select top 1 p1.cpbh from cp p1 where p1.cpbh=p.cpbh) as ErpProductID,
            p.cpbh as ErpProductNo,
            (select top 1 p1.cpmc from cp p1 where p1.cpbh=p.cpbh) as ErpProductName,
            4 as Reason,'编号重复' as message
                from cp p 
            where sfyx='1' GROUP BY p.cpbh HAVING count(1)>1
/*
            UNION all--名称重复
            select (select top 1 p1.cpbh from cp p1 where p1.cpmc=p.cpmc) as ErpProductID,
            (select top 1 p1.cpbh from cp p1 where p1.cpmc=p.cpmc) as ErpProductNo,
            p.cpmc as ErpProductName,
            5 as Reason,'名称重复' as message
                from cp p 
            where sfyx='1' GROUP BY p.cpmc HAVING count(1)>1
*/
            union all --新增失败
            select p.cpbh as ErpProductID,p.cpbh as ErpProductNo, p.cpmc as ErpProductName,6 as Reason ,qpf.message 
            from {13}RaldalinProductFail qpf
            LEFT JOIN cp p on p.cpbh=qpf.ErpProductID 
            where qpf.ShopID={14} and qpf.state=1
            union all --修改失败
            select p.cpbh as ErpProductID,p.cpbh as ErpProductNo, p.cpmc as ErpProductName,7 as Reason ,qpf.message 
            from {15}RaldalinProductFail qpf
            LEFT JOIN cp p on p.cpbh=qpf.ErpProductID 
            where qpf.ShopID={16} and qpf.state=2
            union all --删除失败
            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
            from {17}RaldalinProductFail qpf
            LEFT JOIN {18}RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={19}
            where qpf.ShopID={20} and qpf.state=3) y", 
            "raldalin_sys_data..", shopID, 
            "raldalin_sys_data..", shopID, 
            "raldalin_sys_data..", shopID, 
            "raldalin_sys_data..", shopID,
            "raldalin_sys_data..", shopID, 
            "raldalin_sys_data..", shopID,
            shopID, "raldalin_sys_data..",
            shopID, "raldalin_sys_data..",
            shopID, "raldalin_sys_data..",
            "raldalin_sys_data..", shopID, shopID);
            // Each filter below applies to the union's aliases in `y`, so `ReasonType` narrows the
            // result to the requested reason codes.
            db.AddSelect(UnionSql, "y.ErpProductID");
            //查询条件
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
            int pgCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pgCount);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Returns active products that have no relation for this shop, no add failure (state 1)
        /// and a code used only once. This is the same set as reason 1 in `GetProductCanNot`. A
        /// `top` of 0 means no limit. For example, `top` 50 inserts "top 50" after `select`. The
        /// price columns come from `PriceTypeTest` by the configured types. A type with no entry
        /// there, such as 1, makes the dictionary indexer throw `KeyNotFoundException`.
        /// </summary>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            string topS = "";
            if (top != 0) topS = "top " + top;
            // `bigUnit1` to `bigUnit3` are the first, second and third non-main units of the
            // product's unit group by ascending ID. Each later one skips the IDs taken by the
            // earlier ones through `not in (select top N ...)`. Each `UnitRate` reads the
            // product's exchange rate for that same unit and falls back to 0. Prices are cast to
            // money, and a null price becomes 0.
            string sql = string.Format(@"select {0} p.cpbh as ErpProductID,p.cpbh as ErpProductNo,p.cpmc as ErpProductName,'' as barCode,p.specification as modelType,
                (SELECT c.name FROM AA_Unit c where c.id=p.idunit) as unit,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) as bigUnit1,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.cpbh where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id),0) as UnitRate1,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 1 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id) as bigUnit2,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.cpbh where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 1 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id),0) as UnitRate2,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 2 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id) as bigUnit3,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.cpbh where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 2 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id),0) as UnitRate3,
                CONVERT(money,ISNULL({1},0)) as Price, 
                CONVERT(money,ISNULL({2},0)) as CostPrice,
                CONVERT(money,ISNULL({3},0)) as mktPrice,
                '1' as Reason
                from cp p LEFT JOIN {4}RaldalinProductRelations qp on qp.ErpProductID=p.cpbh and qp.shopID={5}
                left join {6}RaldalinProductFail qpf on qpf.ErpProductID=p.cpbh and qpf.shopID={7} and qpf.state=1
                left join AA_InventoryPrice pp on pp.idinventory=p.cpbh and pp.idunit=p.idunit
                where sfyx='1' and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                and p.cpbh not in (select p.cpbh from cp p where sfyx='1' GROUP BY p.cpbh HAVING count(1)>1)
               -- and p.cpmc not in (select name from cp p where sfyx='1' GROUP BY p.cpmc HAVING count(1)>1)
                ", topS, PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.CostPriceType], PriceTypeTest[raldalinConfig.MktPriceType], "raldalin_sys_data..",
                shopID, "raldalin_sys_data..", shopID);
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        /// <summary>
        /// Returns linked active products that have no update failure (state 2) and a code used
        /// only once. A row qualifies when its code or name differs from the stored relation, or
        /// its price or cost price expression differs from the stored value. Unlike
        /// `GetAddProduct`, the prices here are not wrapped in `ISNULL`. When either side of a
        /// price comparison is NULL, that comparison does not select the row.
        /// </summary>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            string topS = "";
            if (top != 0) topS = "top " + top;
            string sql = string.Format(@"select {0} qp.EcShopProductID,qp.EcShopSkuID,p.cpbh as ErpProductID,p.cpbh as ErpProductNo,p.cpmc as ErpProductName,'' as barCode,p.specification as modelType,
                (SELECT c.name FROM AA_Unit c where c.id=p.idunit) as unit,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) as bigUnit1,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.cpbh where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id),0) as UnitRate1,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 1 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id) as bigUnit2,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.cpbh where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 1 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id),0) as UnitRate2,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 2 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id) as bigUnit3,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.cpbh where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 2 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id),0) as UnitRate3,
                {1} as Price,
                {2} as CostPrice,
                {3} as mktPrice,
                '2' as Reason
            from cp p 
            LEFT JOIN {4}RaldalinProductRelations qp on qp.ErpProductID=p.cpbh and qp.shopID={5}
            left join {6}RaldalinProductFail qpf on qpf.ErpProductID=p.cpbh and qpf.shopID={7} and qpf.state=2
            left join AA_InventoryPrice pp on pp.idinventory=p.cpbh and pp.idunit=p.idunit
            where sfyx='1' and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
            and (p.cpbh!=qp.ErpProductNo or p.cpmc!=qp.ErpProductName 
            or {8}!=qp.Price or {9}!=qp.CostPrice
            ) 
            and p.cpbh not in (select p.cpbh from cp p where sfyx='1' GROUP BY p.cpbh HAVING count(1)>1)
           -- and p.cpmc not in (select name from cp p where sfyx='1' GROUP BY p.cpmc HAVING count(1)>1)", topS, PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.CostPriceType], PriceTypeTest[raldalinConfig.MktPriceType],
                  "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.CostPriceType]);
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        /// <summary>
        /// Returns this shop's relations whose ERP product no longer exists and that have no delete
        /// failure (state 3). This is the same set as reason 3 in `GetProductCanNot`. A `top` of 0
        /// again means no limit.
        /// </summary>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            string topS = "";
            if (top != 0) topS = "top " + top;
            string sql = string.Format(@"select {0} qp.ErpProductID,qp.EcShopProductID,qp.EcShopSkuID,'3' as Reason
            from {1}RaldalinProductRelations qp LEFT JOIN cp p on qp.ErpProductID=p.cpbh and qp.shopID={2}
            left join {3}raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={4} and qpf.state=3
            where p.cpbh is NULL and qpf.ErpProductID is null and qp.shopID={5} ",
            topS, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, shopID);
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        /// <summary>
        /// Backing field for `PriceTypeTest`. It stays null until first read, then holds the same
        /// dictionary for the life of this instance.
        /// </summary>
        Dictionary<int, string> _priceTypeTest;

        public override Dictionary<int, string> GetPriceTypeTest()
        {
            return PriceTypeTest;
        }

        /// <summary>
        /// Maps a configured price type number to a SQL expression. Aliases `pp` and `p` refer to
        /// the price and product tables joined in `GetAddProduct` and `GetUpdateProduct`, so these
        /// strings only work inside those queries. Keys 0 and 2 to 6 exist, and key 1 has no entry.
        /// </summary>
        protected Dictionary<int, string> PriceTypeTest
        {
            get
            {
                if (_priceTypeTest == null)
                {
                    //erp零售价格
                    _priceTypeTest = new Dictionary<int, string>
                    {
                        {0 ,"pp.retailPriceNew"},//项目自定义的零售价
                        {2 ,"p.invsCost"},//最新的成本价
                        {3 ,"pp.invsCost1Formula"},
                        {4 ,"pp.invsCost2Formula"},
                        {5 ,"pp.invsCost3Formula"},
                        {6 ,"pp.invsCost4Formula"},
                    };
                }
                return _priceTypeTest;
            }
        }

        /// <summary>
        /// 获取数据库所有EcShopSkuID（目前用于增量全量下载商品OMS中已删除的商品）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<int> GetAllEcShopSkuId(IDataBase db, int shopId)
        {
            // `distinct` is needed because the same SKU ID can appear on more than one relation
            // row for a shop.
            string sql = string.Format("select distinct EcShopSkuID from {0}RaldalinProductRelations where shopId={1};", "raldalin_sys_data..", shopId);
            var dt = db.GetDataTable(sql);
            return dt.ToIntList();
        }

        /// <summary>
        /// 批量重置 sku自动删除状态为未删除
        /// </summary>
        public override bool ResetAllIsEcDeleteRaldalinProductRelation(IDataBase db, int shopId)
        {
            // Only rows currently flagged are touched, so running this twice has the same effect
            // as running it once.
            string sql = string.Format("update {0}RaldalinProductRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 根据SkuId 批量修改数据库未删除状态为已删除
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="skuIdList"></param>
        public override bool LogicDeleteRaldalinProductRelationByEcShopSkuId(IDataBase db, int shopId, List<int> skuIdList)
        {
            if (skuIdList == null || !skuIdList.Any())
            {
                return false;
            }
            bool flag = false;
            // Zero is dropped before the duplicates are removed, so a list of only zeros becomes
            // empty here and returns false before the reset.
            skuIdList.RemoveAll(i => i == 0);
            skuIdList = skuIdList.Distinct().ToList();//去重
            if (!skuIdList.Any())
            {
                return false;
            }
            // The reset and the flagging are separate `ExecSQL` calls. If the second call fails,
            // the shop is left with no SKU flagged.
            ResetAllIsEcDeleteRaldalinProductRelation(db, shopId);
            // Exactly 100 IDs take the batched path, which produces a single statement of 100 IDs.
            if (skuIdList.Count < 100)//100条下，一次更新
            {
                string sql = string.Format("update {0}RaldalinProductRelations set IsEcDelete=1 where ShopId={1} and EcShopSkuID in ({2});", "raldalin_sys_data..", shopId, skuIdList.ToJoinString(','));
                flag = db.ExecSQL(sql);
            }
            else//分批更新
            {
                StringBuilder sql = new StringBuilder(1000);
                int n = 1;
                int pageSize = 100;
                // Each pass takes the next 100 IDs. For example, 250 IDs give pages 1 to 3 of 100,
                // 100 and 50 IDs. Page 4 is empty and ends the loop. All three update statements
                // are joined into one batch and sent in a single `ExecSQL` call.
                while (true)
                {
                    List<int> listIds = skuIdList.Skip((n - 1) * pageSize).Take(pageSize)?.ToList();
                    if (listIds == null || !listIds.Any())
                    {
                        break;
                    }
                    sql.Append(string.Format("update {0}RaldalinProductRelations set IsEcDelete=1 where ShopId={1} and EcShopSkuID in ({2});", "raldalin_sys_data..", shopId, listIds.ToJoinString(',')));
                    ++n;
                }
                flag = db.ExecSQL(sql.ToString());
            }
            return flag;
        }
    }
}

/*
 * Reads and maintains links between ERP products and online-shop SKUs for one shop, using the
 * ERP's product tables and the RaldalinProductRelations and RaldalinProductFail tables in
 * raldalin_sys_data. Lookup methods either hand a FROM clause, filters and parameters to the
 * passed IDataBase and let it page the result, or run one complete SQL text and map rows to
 * RaldalinProductRelations. GetAddProduct, GetUpdateProduct and GetDeleteProduct pick the products
 * to add, change or remove in the shop, and GetProductCanNot lists them together with recorded
 * failures by reason code. Price columns come from the lazily built PriceTypeTest map.
 * LogicDeleteRaldalinProductRelationByEcShopSkuId clears every IsEcDelete flag of the shop before
 * setting flags for the given SKUs.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.WBDRP.Base
{
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Model;
    using global::RALDALIN.Client.Model.QueryParam;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using global::RALDALIN.Client.Business.Sync.ERP.Interface;

    /// <summary>
    /// Product data access for this ERP; the Stock class below declares no members of its own.
    /// </summary>
    public class Product : IProduct
    {
        #region 方法

        #region 自动对码
        public override string GetDBTS(IDataBase db)
        {
            // Gives no value for this ERP; callers get null.
            return null;
        }
        /// <summary>
        /// 获取可关联商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ecShopSkuNo"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            // Exact-match lookup capped at one page of 10 rows, page 1. Every product row is kept,
            // and the LEFT JOIN adds this shop's relation columns where a link exists, so unlinked
            // products come back with null relation fields.
            db.PageSize = 10;
            db.AddSelect($"product p LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on p.id=qp.ErpProductID and qp.shopID={shopId}", "p.id");
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.id as ErpProductID,
            p.code as ErpProductNo,p.name as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName,qp.IsEcDelete ";
            // A null search value becomes an empty string, so the filter below compares against ''
            // instead of binding a null parameter.
            db.AddInParam("EcShopSkuNo", ecShopSkuNo ?? string.Empty);
            // One parameter matches ERP code, ERP name, shop SKU number or shop SKU name exactly;
            // the paged overload uses LIKE instead.
            db.AddFilter("(p.code = @EcShopSkuNo or p.name = @EcShopSkuNo or qp.EcShopSkuNo = @EcShopSkuNo or qp.EcShopSkuName = @EcShopSkuNo)");
            // Page 1 is requested and the row and page counts are discarded.
            return db.GetResultToTable(1, out _, out _).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Adapter for callers that pass loose arguments: it packs the two filter values into a
        /// dictionary read by GetProductWhereByDicWhere and delegates to the QueryPageParam
        /// overload.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var dic = new Dictionary<string, string>();
            dic.Add("EcShopSkuNo", EcShopSkuNo);
            dic.Add("RelationsType", RelationsType);
            var query = new QueryPageParam()
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dic,
            };
            // The delegated call writes the total row count onto query, so it has to be read back
            // after the call, not before.
            var list = GetRaldalinProductRelations(db, query);
            rowCount = query.rowCount;
            return list;
        }

        /// <summary>
        /// 获取商品关联信息
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            // Built before the select because it also registers @EcShopSkuNo and @ParID on db; the
            // returned fragment begins with " and " so it can follow "p.enabled=1" directly.
            var whereSql = this.GetProductWhereByDicWhere(db, query.dicWhere);
            // Only enabled products are listed, each with this shop's relation row if one exists.
            // The shop id is written straight into the SQL text, while the search values travel as
            // parameters.
            var inSql = $@"select
                                qp.ID,
                                qp.EcShopProductID,
                                qp.EcShopSkuID,
                                qp.EcShopSkuNo,
                                qp.EcShopSkuName,
                                qp.EcShopSpecification,
                                p.id as ErpProductID,
                                p.code as ErpProductNo,
                                p.name as ErpProductName,
                                qp.CreateTime,
                                qp.OwnerID,
                                qp.OwnerNo,
                                qp.OwnerName,
                                qp.IsEcDelete
                            from product p 
                            -- inner join AA_InventoryClass c on p.idinventoryclass=c.id
                            LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on p.id=qp.ErpProductID and qp.shopID={query.shopId}
                            where p.enabled=1 {whereSql}";
            // The whole query is wrapped as derived table y so the paging done by db runs over the
            // joined result.
            db.AddSelect("(" + inSql + ")y", "y.ErpProductID");
            db.PageSize = query.pageSize;
            int rowCount, pageCount;
            var table = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            // Row and page counts are returned through query, which is how the loose-argument
            // overload obtains rowCount.
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return table.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 获取Dic搜索中的商品条件查询Sql
        /// </summary>
        protected string GetProductWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary adds no condition, so every enabled product is listed.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }

            string EcShopSkuNo = null;
            string RelationsType = null;
            string ParID = null;
            System.Text.StringBuilder sbWhere = new System.Text.StringBuilder();
            // A blank search value is skipped. Otherwise it is wrapped in % for a contains match,
            // e.g. "abc" becomes "%abc%", tested against code, name, SKU number and SKU name.
            if (dicWhere.TryGetValue("EcShopSkuNo", out EcShopSkuNo) && !string.IsNullOrWhiteSpace(EcShopSkuNo))
            {
                db.AddInParam("EcShopSkuNo", "%" + EcShopSkuNo + "%");
                sbWhere.Append(" and (p.code like @EcShopSkuNo or p.name like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                // "1" keeps only products that have a relation row for this shop and "2" keeps
                // only those without one; any other value adds no filter.
                switch (RelationsType)
                {
                    case "1":
                        sbWhere.Append(" and qp.ID is not null");
                        break;
                    case "2":
                        sbWhere.Append(" and qp.ID is null");
                        break;
                    default:
                        break;
                }
            }
            if (dicWhere.TryGetValue("ParID", out ParID) && !string.IsNullOrWhiteSpace(ParID))
            {
                db.AddInParam("ParID", ParID);
                // Class filter by inId prefix: a product's class matches when its inId begins with
                // the inId of class @ParID. For example, a parent inId "0102" (length 4) matches a
                // class "010203" because its first 4 characters are "0102". The parent class
                // itself also matches.
                sbWhere.Append(@" and exists (select 1 from AA_InventoryClass c where c.id=p.idinventoryclass and left(c.inId,(select len(inId) from AA_InventoryClass where id=@ParID))=(select inId from AA_InventoryClass where id=@ParID))");
            }
            return sbWhere.ToString();
        }
        /// <summary>
        /// Looks up the linked ERP product of a shop SKU for one owner and returns its cpbh column.
        /// </summary>
        public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopID, string skuID, string ownerId)
        {
            db.AddInParam("EcShopSkuID", skuID);
            db.AddInParam("OwnerID", ownerId);
            db.AddInParam("shopID", shopID);
            // top(1) picks a single relation row even if the same SKU, owner and shop are linked
            // more than once.
            var SQL = @"select cpbh from product where id in (select top(1) ErpProductID from raldalin_sys_data..RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopID=@shopID)";
            var str = db.GetString(SQL);
            // A null or empty result, which also covers no relation being found, is reported as
            // "-2".
            if (string.IsNullOrEmpty(str))
            {
                return "-2";
            }
            return str;
        }

        /// <summary>
        /// 删除ERP中不存在的关联信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            // Removes this shop's relation rows whose ErpProductID no longer matches any product
            // row. The inner select does not filter by shop; the outer shopId condition limits
            // which rows are deleted.
            string SQL = $@"delete raldalin_sys_data..RaldalinProductRelations where ID in 
                                         (select qp.ID from raldalin_sys_data..RaldalinProductRelations qp left join product p on p.id=qp.ErpProductID
                                          where p.id is null) and shopId={shopId}";
            db.ExecSQL(SQL);
        }

        /// <summary>
        /// 获取商品关联信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpProductNo"></param>
        /// <param name="ErpProductName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Unlike the other lookups, this starts from the relation table, so only products that
            // already have a relation row appear.
            db.PageSize = pageSize;
            db.AddSelect($"raldalin_sys_data..RaldalinProductRelations qp LEFT JOIN product p on p.id=qp.ErpProductID and qp.shopID={shopID}", "qp.ErpProductID");
            // Drops relation rows whose product is gone, leaving only links to products that still
            // exist.
            db.AddFilter("p.id is not null");
            db.ColumnNames = @"p.id as ErpProductID,p.code as ErpProductNo,p.name as ErpProductName ";
            // Empty code or name values are passed to AddWhereByTextBox as given; the Include
            // operator decides how each is matched.
            db.AddWhereByTextBox("p.code", ErpProductNo, QueryOperator.Include);
            db.AddWhereByTextBox("p.name", ErpProductName, QueryOperator.Include);
            return db.GetResultToTable(pageCurrent, out rowCount, out _).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 获取未关联的商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpProductNo"></param>
        /// <param name="ErpProductName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Builds one union of every pending or failed sync item. Reason 1: enabled products
            // with no relation and no add failure. Reason 2: linked products whose code or name
            // differs from the stored link and have no change failure. Reason 3: links whose
            // product is gone and have no delete failure. Reason 4: codes shared by several
            // enabled products. Reasons 6, 7 and 8: failure rows with state 1, 2 and 3 and their
            // stored message.
            db.PageSize = pageSize;
            // Format arguments {0}, {2} and {4} are the table prefix and {1}, {3} and {5} are the
            // shop id; shopID 7 turns "qp.shopID={1}" into "qp.shopID=7".
            var inSql = string.Format(@"
            (--新增
            select p.id as ErpProductID,p.code as ErpProductNo,p.name as ErpProductName,1 as Reason,'新增' as message
            from product p LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={1}
            left join {2}RaldalinProductFail qpf on qpf.ErpProductID=p.id and qpf.shopID={3} and qpf.state=1
            where p.enabled=1 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
            and p.code not in (select code from product p where p.enabled=1 GROUP BY p.code HAVING count(1)>1)
            union ALL--修改
            select p.id as ErpProductID,p.code as ErpProductNo,p.name as ErpProductName,2 as Reason,'修改' as message
            from product p LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={1}
            left join {2}RaldalinProductFail qpf on qpf.ErpProductID=p.id and qpf.shopID={3} and qpf.state=2
            where p.enabled=1 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
            and (p.code!=qp.ErpProductNo or p.name!=qp.ErpProductName) 
            and p.code not in (select code from product p where p.enabled=1 GROUP BY p.code HAVING count(1)>1)
            union all--删除
            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
            from {0}RaldalinProductRelations qp LEFT JOIN product p on qp.ErpProductID=p.id and qp.shopID={1} 
            left join {2}raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={3} and qpf.state=3
            where p.id is NULL and qpf.ErpProductID is null and qp.shopID={1}
            UNION all--编号重复
            select (select top 1 p1.id from product p1 where p1.code=p.code) as ErpProductID,
            p.code as ErpProductNo,
            (select top 1 p1.name from product p1 where p1.code=p.code) as ErpProductName,
            4 as Reason,'编号重复' as message
                from product p 
            where p.enabled=1 GROUP BY p.code HAVING count(1)>1
            union all --新增失败
            select p.id as ErpProductID,p.code as ErpProductNo, p.name as ErpProductName,6 as Reason ,qpf.message 
            from {0}RaldalinProductFail qpf
            LEFT JOIN product p on p.id=qpf.ErpProductID 
            where qpf.ShopID={5} and qpf.state=1
            union all --修改失败
            select p.id as ErpProductID,p.code as ErpProductNo, p.name as ErpProductName,7 as Reason ,qpf.message 
            from {2}RaldalinProductFail qpf
            LEFT JOIN product p on p.id=qpf.ErpProductID 
            where qpf.ShopID={5} and qpf.state=2
            union all --删除失败
            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
            from {4}RaldalinProductFail qpf
            LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={5}
            where qpf.ShopID={5} and qpf.state=3) y", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID);
            // The union becomes derived table y, so the reason and text filters below apply to the
            // combined rows.
            db.AddSelect(inSql, "y.ErpProductID");
            // ReasonType is handed to AddInWhere, which narrows the list to the requested reason
            // codes.
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Include);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Include);
            return db.GetResultToTable(pageCurrent, out rowCount, out _).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 获取可添加商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="top"></param>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // A top of 0 leaves the row count unlimited; for example, top 50 makes the query start
            // "select top 50".
            var TOP = "";
            if (top != 0)
            {
                TOP = "top " + top;
            }
            // Selects enabled, unlinked products that have no add failure and a code not shared
            // with another enabled product. bigUnit1, bigUnit2 and bigUnit3 are the first, second
            // and third non-main units of the product's unit group by id, found by skipping the
            // top 1 or top 2 ids. Each UnitRate is that unit's rateOfExchange for this product, or
            // 0 when there is no price row.
            var Sql = $@"select {TOP} p.id as ErpProductID,p.code as ErpProductNo,p.name as ErpProductName,'' as barCode,p.specification as modelType,
                (SELECT c.name FROM AA_Unit c where c.id=p.idunit) as unit,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) as bigUnit1,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.id where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id),0) as UnitRate1,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 1 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id) as bigUnit2,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.id where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 1 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id),0) as UnitRate2,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 2 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id) as bigUnit3,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.id where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 2 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id),0) as UnitRate3,
                CONVERT(money,ISNULL({PriceTypeTest[raldalinConfig.PriceType]},0)) as Price, 
                CONVERT(money,ISNULL({PriceTypeTest[raldalinConfig.CostPriceType]},0)) as CostPrice,
                CONVERT(money,ISNULL({PriceTypeTest[raldalinConfig.MktPriceType]},0)) as mktPrice,
                '1' as Reason
                from product p LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={shopID}
                left join raldalin_sys_data..RaldalinProductFail qpf on qpf.ErpProductID=p.id and qpf.shopID={shopID} and qpf.state=1
                left join AA_InventoryPrice pp on pp.idinventory=p.id and pp.idunit=p.idunit
                where p.enabled=1 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                and p.code not in (select code from product p where p.enabled=1 GROUP BY p.code HAVING count(1)>1)
                ";
            return db.GetEntityList<RaldalinProductRelations>(Sql);
        }

        /// <summary>
        /// 获取可修改商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="top"></param>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // Same top handling as GetAddProduct: 0 means no limit.
            var TOP = "";
            if (top != 0)
            {
                TOP = "top " + top;
            }
            // Returns the same columns as GetAddProduct plus the shop product and SKU ids of the
            // existing link, so the caller can address the item in the shop. Here the price
            // expressions are used as they are, without CONVERT or ISNULL.
            var Sql = $@"select {TOP} qp.EcShopProductID,qp.EcShopSkuID,p.id as ErpProductID,p.code as ErpProductNo,p.name as ErpProductName,'' as barCode,p.specification as modelType,
                (SELECT c.name FROM AA_Unit c where c.id=p.idunit) as unit,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) as bigUnit1,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.id where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id),0) as UnitRate1,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 1 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id) as bigUnit2,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.id where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 1 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id),0) as UnitRate2,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 2 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id) as bigUnit3,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.id where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 2 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id),0) as UnitRate3,
                {PriceTypeTest[raldalinConfig.PriceType]} as Price,
                {PriceTypeTest[raldalinConfig.CostPriceType]} as CostPrice,
                {PriceTypeTest[raldalinConfig.MktPriceType]} as mktPrice,
                '2' as Reason
            from product p 
            LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={shopID}
            left join raldalin_sys_data..RaldalinProductFail qpf on qpf.ErpProductID=p.id and qpf.shopID={shopID} and qpf.state=2
            left join AA_InventoryPrice pp on pp.idinventory=p.id and pp.idunit=p.idunit
            where p.enabled=1 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
            and (p.code!=qp.ErpProductNo or p.name!=qp.ErpProductName 
            or {PriceTypeTest[raldalinConfig.PriceType]}!=qp.Price or {PriceTypeTest[raldalinConfig.CostPriceType]}!=qp.CostPrice
            ) 
            and p.code not in (select code from product p where p.enabled=1 GROUP BY p.code HAVING count(1)>1)";

            return db.GetEntityList<RaldalinProductRelations>(Sql);
        }

        /// <summary>
        /// 获取可删除商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="top"></param>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            // Same top handling as GetAddProduct: 0 means no limit.
            var TOP = "";
            if (top != 0)
            {
                TOP = "top " + top;
            }
            // Returns this shop's links whose ERP product no longer exists and that have no
            // recorded delete failure, with reason '3' and only the ids needed to remove the shop
            // item.
            var Sql = $@"select {TOP} qp.ErpProductID,qp.EcShopProductID,qp.EcShopSkuID,'3' as Reason
            from raldalin_sys_data..RaldalinProductRelations qp LEFT JOIN product p on qp.ErpProductID=p.id and qp.shopID={shopID}
            left join raldalin_sys_data..raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={shopID} and qpf.state=3
            where p.id is NULL and qpf.ErpProductID is null and qp.shopID={shopID} ";
            return db.GetEntityList<RaldalinProductRelations>(Sql);
        }

        /// <summary>
        /// Exposes the same lazily built map used inside the add and update queries.
        /// </summary>
        public override Dictionary<int, string> GetPriceTypeTest()
        {
            return PriceTypeTest;
        }

        /// <summary>
        /// Cache behind PriceTypeTest; it stays null until the first read.
        /// </summary>
        private Dictionary<int, string> _priceTypeTest = null;

        /// <summary>
        /// Maps the config price-type numbers to SQL column expressions. They use the aliases p
        /// (product) and pp (AA_InventoryPrice), so the map only works inside queries that join
        /// those aliases, as GetAddProduct and GetUpdateProduct do. There is no entry for key 1.
        /// </summary>
        protected Dictionary<int, string> PriceTypeTest
        {
            get
            {
                // Built on first read and reused afterwards. The null check has no lock, so
                // concurrent first reads may each build a map.
                if (_priceTypeTest == null)
                {
                    _priceTypeTest = new Dictionary<int, string>() {
                        { 0, "pp.retailPriceNew" },
                        { 2, "p.invsCost" },
                        { 3, "pp.invsCost1Formula" },
                        { 4, "pp.invsCost2Formula" },
                        { 5, "pp.invsCost3Formula" },
                        { 6, "pp.invsCost4Formula" }
                    };
                }
                return _priceTypeTest;
            }
        }

        #endregion

        public override List<int> GetAllEcShopSkuId(IDataBase db, int shopId)
        {
            // DISTINCT returns each SKU id of the shop once, even when several relation rows share
            // it.
            var sql = $"select distinct EcShopSkuID from {"raldalin_sys_data.."}RaldalinProductRelations where shopId={shopId};";
            return db.GetDataTable(sql).ToIntList();
        }

        /// <summary>
        /// Clears the shop-item-deleted flag on every relation row of the shop; only rows that
        /// currently have the flag set are updated.
        /// </summary>
        public override bool ResetAllIsEcDeleteRaldalinProductRelation(IDataBase db, int shopId)
        {
            // Returns whatever db.ExecSQL reports for the update.
            var sql = $"update {"raldalin_sys_data.."}RaldalinProductRelations set IsEcDelete=0 where ShopId={shopId} and IsEcDelete=1;";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Flags the given shop SKUs as deleted in the shop, after first clearing every existing
        /// flag of the shop. The result is that exactly the SKUs in this call are flagged, not
        /// these plus any earlier ones.
        /// </summary>
        public override bool LogicDeleteRaldalinProductRelationByEcShopSkuId(IDataBase db, int shopId, List<int> skuIdList)
        {
            // A null or empty list returns false without touching any flags.
            if (skuIdList == null || !skuIdList.Any())
            {
                return false;
            }

            bool result = false;
            // RemoveAll edits the caller's list in place, so zeros also disappear from the list
            // the caller holds; Distinct then builds a new list.
            skuIdList.RemoveAll(i => i == 0);
            skuIdList = skuIdList.Distinct().ToList();
            // A list that held only zeros returns false, and the existing flags are left as they
            // were.
            if (!skuIdList.Any())
            {
                return false;
            }
            // The reset runs before the marking updates. Running it afterwards would clear the
            // flags just set.
            this.ResetAllIsEcDeleteRaldalinProductRelation(db, shopId);
            // Up to 99 ids are sent in one IN list; larger lists are split.
            if (skuIdList.Count < 100)
            {
                string sql = @"update {RaldalinTablePrefix}RaldalinProductRelations set IsEcDelete=1 where ShopId={shopId} and EcShopSkuID in ({str});"
                    .Replace("{RaldalinTablePrefix}", "raldalin_sys_data..")
                    .Replace("{shopId}", shopId.ToString())
                    .Replace("{str}", skuIdList.ToJoinString(','));

                result = db.ExecSQL(sql);
            }
            else
            {
                var sbSql = new System.Text.StringBuilder(1000);
                int pageIndex = 1, pageSize = 100;
                while (true)
                {
                    // Splits the ids into pages of 100. For example, 250 ids give pages 1 to 3
                    // with 100, 100 and 50 ids, and page 4 is empty, which ends the loop.
                    var tempIdList = skuIdList.Skip((pageIndex - 1) * pageSize).Take(pageSize)?.ToList();
                    if (tempIdList == null || !tempIdList.Any())
                    {
                        break;
                    }

                    // Each page adds its own semicolon-terminated update, and all of them are sent
                    // to the database in a single ExecSQL call.
                    sbSql.Append(@"update {RaldalinTablePrefix}RaldalinProductRelations set IsEcDelete=1 where ShopId={shopId} and EcShopSkuID in ({str});"
                    .Replace("{RaldalinTablePrefix}", "raldalin_sys_data..")
                    .Replace("{shopId}", shopId.ToString())
                    .Replace("{str}", tempIdList.ToJoinString(',')));
                    pageIndex++;
                }

                // Only this combined call's outcome is returned; the result of the earlier reset
                // is not part of it.
                result = db.ExecSQL(sbSql.ToString());
            }
            return result;
        }

        #endregion
    }

    public class Stock : IStock
    {
    }
}

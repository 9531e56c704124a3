/*
 * Keeps the link between ERP products in the cp table and e-commerce shop SKUs stored in
 * raldalin_sys_data..RaldalinProductRelations, one shop at a time. Paged queries set up the
 * IDataBase object in steps (select source, parameters, filters, PageSize) and then call
 * GetResultToTable. The sync lists build complete SQL and read it with GetEntityList. Pending work
 * is split into add, update and delete sets by comparing cp with the relations table and leaving
 * out products that have a RaldalinProductFail row for that action. Price columns are SQL
 * expressions looked up in PriceTypeTest by codes from RaldalinConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QSZG.Base
{
    /// <summary>
    /// Every public member is an override, so Interface.IProduct is a base class despite its name.
    /// The shop is always passed in by the caller and is not stored on the instance.
    /// </summary>
    public class Product : Interface.IProduct
    {
        #region 属性
        /// <summary>
        /// Filled on the first read of PriceTypeTest and reused for the rest of the instance's
        /// life.
        /// </summary>
        private Dictionary<int, string> _priceTypeTest;
        /// <summary>
        /// 价格对应erp字段
        /// </summary>
        protected Dictionary<int, string> PriceTypeTest
        {
            get
            {
                if (_priceTypeTest == null)
                {
                    // Keys are the price-type codes held in RaldalinConfig (PriceType,
                    // CostPriceType, MktPriceType). Values are raw SQL expressions pasted into the
                    // queries, so they only work where cp is aliased p and AA_InventoryPrice is
                    // aliased pp. There is no key 1, so a config value of 1 throws
                    // KeyNotFoundException at lookup.
                    _priceTypeTest = new Dictionary<int, string>
                    {
                        { 0, "pp.retailPriceNew"},
                        { 2, "p.invsCost"},
                        { 3, "pp.invsCost1Formula"},
                        { 4, "pp.invsCost2Formula"},
                        { 5, "pp.invsCost3Formula"},
                        { 6, "pp.invsCost4Formula"},
                    };
                }
                return _priceTypeTest;
            }
        }
        #endregion
        /// <summary>
        /// Always returns null, so callers get no timestamp value from this implementation.
        /// </summary>
        public override string GetDBTS(IDataBase db)
        {
            return null;
        }

        /// <summary>
        /// Searches for one exact text across ERP code, ERP name, shop SKU number and shop SKU
        /// name. Because cp is the left side of the join, ERP products with no relation for this
        /// shop still match on code or name, and their qp columns come back null.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            int rowCount;
            int pageCount;
            int index = 1;
            // Only page 1 of 10 rows is read, and the row and page totals are thrown away, so at
            // most 10 matches are returned.
            db.PageSize = 10;
            db.AddSelect("cp p LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on p.cpbh=qp.ErpProductID and qp.shopID=" + shopId, "p.cpbh");
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.cpbh as ErpProductID,
            p.cpbh as ErpProductNo,p.cpmc as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName,qp.IsEcDelete ";
            // A null search text becomes an empty string, which then matches only columns that are
            // exactly empty.
            db.AddInParam("ecShopSkuNo", ecShopSkuNo ?? string.Empty);
            db.AddFilter("(p.cpbh = @ecShopSkuNo or p.cpmc = @ecShopSkuNo or qp.EcShopSkuNo = @ecShopSkuNo or qp.EcShopSkuName = @ecShopSkuNo)");
            return db.GetResultToTable(index, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Puts the search text and relation type into a where-dictionary and delegates to the
        /// QueryPageParam overload. It then copies that call's row total into rowCount. ParID is
        /// never set here, so the category filter is not applied.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var dicWhere = new Dictionary<string, string>();
            dicWhere.Add("EcShopSkuNo", EcShopSkuNo);
            dicWhere.Add("RelationsType", RelationsType);
            var queryParam = new QueryPageParam()
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere,
            };

            List<RaldalinProductRelations> pList = GetRaldalinProductRelations(db, queryParam);
            rowCount = queryParam.rowCount;
            return pList;
        }

        /// <summary>
        /// Lists all valid products (sfyx='1') with their relation row for the shop, if any,
        /// filtered by GetProductWhereByDicWhere. The result is paged by query.pageIndex and
        /// query.pageSize, and the totals are written back into the same query object.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            // Must run before GetResultToTable, because it registers the @EcShopSkuNo and @ParID
            // parameters on the same db object the paged query later uses. The fragment it returns
            // refers to aliases p, qp and c, which the SQL below defines.
            var sWhere = this.GetProductWhereByDicWhere(db, query.dicWhere);

            var sql = string.Format(@"select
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
                            where sfyx='1' {2}", "raldalin_sys_data..", query.shopId, sWhere);
            // Wrapping the query as derived table y lets the paging helper order and count on
            // y.ErpProductID without knowing the inner joins.
            db.AddSelect("(" + sql + ")y", "y.ErpProductID");
            db.PageSize = query.pageSize;
            int rowCount, pageCount;
            var dtList = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount; //set the page total for fuction caller.
            return dtList.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Turns the where-dictionary into SQL text where each condition starts with " and ", ready
        /// to append after a WHERE clause. It registers the needed parameters on db as it goes. A
        /// null or empty dictionary, or one whose values are all blank, gives an empty string. Keys
        /// other than EcShopSkuNo, RelationsType and ParID are ignored.
        /// </summary>
        protected string GetProductWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any()) { return string.Empty; }

            string EcShopSkuNo = null;
            string RelationsType = null;
            string ParID = null;
            StringBuilder sb = new StringBuilder();

            if (dicWhere.TryGetValue("EcShopSkuNo", out EcShopSkuNo) && !string.IsNullOrWhiteSpace(EcShopSkuNo))
            {
                // The % wildcards go into the parameter value, giving a substring match. For
                // example, "ab" becomes "%ab%" and matches both "xab1" and "ab".
                db.AddInParam("EcShopSkuNo", "%" + EcShopSkuNo + "%");
                sb.Append(" and (p.cpbh like @EcShopSkuNo or p.cpmc like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                // "1" keeps only products that have a relation for the shop, and "2" keeps only
                // those without one. Any other value adds no condition.
                switch (RelationsType)
                {
                    case "1":
                        sb.Append(" and qp.ID is not null");
                        break;
                    case "2":
                        sb.Append(" and qp.ID is null");
                        break;
                }
            }
            if (dicWhere.TryGetValue("ParID", out ParID) && !string.IsNullOrWhiteSpace(ParID))
            {
                db.AddInParam("ParID", ParID);
                // Keeps products whose class inId starts with the inId of class ParID. For
                // example, if that class has inId 01, products in classes 01 and 0103 match, but
                // products in 02 do not. If ParID names no class, the subqueries return NULL and
                // no rows match.
                sb.Append(" and left(c.inId,(select len(inId) from AA_InventoryClass where id=@ParID))=(select inId from AA_InventoryClass where id=@ParID)");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the ERP product code linked to the given shop SKU, owner and shop, or "-2" when
        /// there is none. The cpbh IN check means a relation whose product has left cp also gives
        /// "-2". If several relations match, top(1) takes one of them with no ORDER BY.
        /// </summary>
        public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopID, string skuID, string ownerId)
        {
            db.AddInParam("EcShopSkuID", skuID);
            db.AddInParam("OwnerID", ownerId);
            db.AddInParam("shopID", shopID);
            string resultStr = Convert.ToString(-2);
            string Sql = @"select cpbh from cp where cpbh in (select top(1) ErpProductID from raldalin_sys_data..RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopID=@shopID)";
            var RelationProductId = db.GetString(Sql);
            // A null or empty result from GetString is treated the same as no relation and mapped
            // to the "-2" marker.
            if (string.IsNullOrEmpty(RelationProductId))
            {
                resultStr = Convert.ToString(-2);
            }
            else
            {
                resultStr = RelationProductId;
            }
            return resultStr;
        }

        /// <summary>
        /// 删除ERP中已不存在商品的对应关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            // The inner query finds relation rows of any shop whose ErpProductID no longer exists
            // in cp. The outer shopId condition limits the delete to this shop. A product that is
            // still in cp but no longer valid (sfyx not '1') keeps its relation.
            var sql = @"delete raldalin_sys_data..RaldalinProductRelations where ID in 
                                         (select qp.ID from raldalin_sys_data..RaldalinProductRelations qp left join cp p on p.cpbh=qp.ErpProductID
                                          where p.cpbh is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Paged list of this shop's relations whose ERP product still exists in cp. The shop test
        /// sits in the join's ON clause, so relations of other shops get null p columns. The
        /// "p.cpbh is not null" filter then removes them, which limits the result to the shop.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            //拿到有对应关系的产品
            db.PageSize = pageSize;

            db.AddSelect("raldalin_sys_data..RaldalinProductRelations qp LEFT JOIN cp p on p.cpbh=qp.ErpProductID and qp.shopID=" + shopID, "qp.ErpProductID");
            db.AddFilter("p.cpbh is not null");

            // Only the ERP code and name are returned. A product code shows up once for each
            // relation row it has.
            db.ColumnNames = @"p.cpbh as ErpProductID,p.cpbh as ErpProductNo,p.cpmc as ErpProductName ";

            db.AddWhereByTextBox("p.cpbh", ErpProductNo, QueryOperator.Contains);
            db.AddWhereByTextBox("p.cpmc", ErpProductName, QueryOperator.Contains);

            int pageCount;
            var dtList = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dtList.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Merges every pending and failed set into derived table y, then narrows it by reason code
        /// and by code or name text. The add and update branches leave out any code that occurs
        /// more than once among valid products, so such codes appear only under Reason 4. Unlike
        /// GetUpdateProduct, the update branch here compares only code and name, not prices.
        /// raldalinConfig is not read in this method.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;

            int pageCount;
            // Each branch tags its rows with a Reason code: 1 add, 2 update, 3 delete, 4 duplicate
            // code, 6/7/8 failed add/update/delete. RaldalinProductFail.state 1/2/3 matches
            // add/update/delete. A product with a fail row for a state drops out of that pending
            // branch and shows up under the matching failure code instead, so it is not offered
            // again until the fail row is removed.
            string sql = string.Format(@"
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
            where qpf.ShopID={20} and qpf.state=3) y", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", "raldalin_sys_data..", shopID, shopID);
            // The Format arguments fill placeholders {0} to {20} in order, mixing the database
            // prefix and shopID. Adding or removing a branch means renumbering the placeholders
            // and this argument list together.
            db.AddSelect(sql, "y.ErpProductID");
            // Keeps only rows whose Reason is among the codes given in ReasonType, such as 1 for
            // add or 6 for failed add.
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Contains);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Contains);
            var dtList = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dtList.ToEntitiyList<RaldalinProductRelations>();
        }


        /// <summary>
        /// 获取新增
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // A top of 0 means no limit. Any other value becomes a TOP clause; for example, top 50
            // gives "select top 50 ...".
            var Skip = "";
            if (top != 0)
            {
                Skip = "top " + top;
            }
            // Picks the same products as the add branch of GetProductCanNot: valid, not
            // duplicated, with no relation and no add-failure row for the shop. bigUnit1 to
            // bigUnit3 are the first three non-main units of the product's unit group by ascending
            // id, found by skipping the top 1 or top 2 ids. For ids 5, 7 and 9 that gives 5, 7 and
            // 9; with only two units, bigUnit3 is null. Each UnitRate inner-joins
            // AA_InventoryUnitPrice and defaults to 0. Prices use the configured expressions, with
            // null turned into 0 money.
            var sql = String.Format(@"select {0} p.cpbh as ErpProductID,p.cpbh as ErpProductNo,p.cpmc as ErpProductName,'' as barCode,p.specification as modelType,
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
                ", Skip, PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.CostPriceType], PriceTypeTest[raldalinConfig.MktPriceType], "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID);
            // Runs the finished SQL directly with no paging. Any limit comes only from the TOP
            // clause.
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        /// <summary>
        /// 获取修改
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // Same TOP handling as GetAddProduct, where 0 means every matching row.
            var Skip = "";
            if (top != 0)
            {
                Skip = "top " + top;
            }
            // A product counts as changed when its code, name, configured price or configured cost
            // price differs from the values stored on the relation. mktPrice is returned but not
            // compared. Prices here are not wrapped in ISNULL or converted to money. Under SQL
            // NULL rules, a price comparison where either side is NULL is not true, so that
            // comparison alone never selects the row. Placeholders {8} and {9} repeat the price
            // and cost-price expressions for that test.
            var sql = String.Format(@"select {0} qp.EcShopProductID,qp.EcShopSkuID,p.cpbh as ErpProductID,p.cpbh as ErpProductNo,p.cpmc as ErpProductName,'' as barCode,p.specification as modelType,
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
           -- and p.cpmc not in (select name from cp p where sfyx='1' GROUP BY p.cpmc HAVING count(1)>1)", Skip, PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.CostPriceType], PriceTypeTest[raldalinConfig.MktPriceType], "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.CostPriceType]);
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        /// <summary>
        /// 获取删除
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            // Same TOP handling as the other sync lists.
            var Skip = "";
            if (top != 0)
            {
                Skip = "top " + top;
            }
            // Returns this shop's relations whose ERP product is gone from cp and that have no
            // delete-failure row. Only the ids needed to act on the shop side are returned, plus
            // Reason '3'. As with the relation cleanup, a product that is still in cp but invalid
            // does not count as deleted.
            var sql = String.Format(@"select {0} qp.ErpProductID,qp.EcShopProductID,qp.EcShopSkuID,'3' as Reason
            from {1}RaldalinProductRelations qp LEFT JOIN cp p on qp.ErpProductID=p.cpbh and qp.shopID={2}
            left join {3}raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={4} and qpf.state=3
            where p.cpbh is NULL and qpf.ErpProductID is null and qp.shopID={5} ", Skip, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, shopID);
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        /// <summary>
        /// Returns the same cached dictionary instance that the queries use, so changes made by a
        /// caller also change the SQL this class builds.
        /// </summary>
        public override Dictionary<int, string> GetPriceTypeTest()
        {
            return PriceTypeTest;
        }

        #region 检测逻辑删除数据
        /// <summary>
        /// Distinct SKU ids across this shop's relation rows, converted from the result table into
        /// ints.
        /// </summary>
        public override List<int> GetAllEcShopSkuId(IDataBase db, int shopId)
        {
            var sql = $@"select distinct EcShopSkuID from raldalin_sys_data..RaldalinProductRelations where shopId={shopId};";
            return db.GetDataTable(sql).ToIntList();
        }

        public override bool ResetAllIsEcDeleteRaldalinProductRelation(IDataBase db, int shopId)
        {
            // Only rows currently flagged 1 are touched, so the call updates nothing when the shop
            // has no flags set.
            var sql = $"update raldalin_sys_data..RaldalinProductRelations set IsEcDelete=0 where ShopId={shopId} and IsEcDelete=1;";
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Makes the IsEcDelete flags for the shop match skuIdList: it clears every flag, then sets
        /// the flag on relations whose EcShopSkuID is in the list. It returns false and changes
        /// nothing in the database when the list is null, empty or holds only zeros. In that case
        /// the earlier flags are left as they were. The result reflects only the marking statement,
        /// not the reset.
        /// </summary>
        public override bool LogicDeleteRaldalinProductRelationByEcShopSkuId(IDataBase db, int shopId, List<int> skuIdList)
        {
            if (skuIdList == null || !skuIdList.Any())
            {
                return false;
            }

            var result = false;
            // Zeros are removed from the caller's own list object. Only after that is skipIdList
            // replaced by a new, de-duplicated copy.
            skuIdList.RemoveAll(i => i == 0);
            skuIdList = skuIdList.Distinct().ToList();
            if (!skuIdList.Any())
            {
                return false;
            }
            ResetAllIsEcDeleteRaldalinProductRelation(db, shopId);
            // Fewer than 100 ids go into one UPDATE. Otherwise the ids are split into chunks of
            // 100. For example, 250 ids give chunks of 100, 100 and 50, and the loop stops at the
            // empty fourth chunk. Exactly 100 ids take the chunked path and produce one statement.
            var skuIdListLength = 100;
            if (skuIdList.Count < skuIdListLength)
            {
                var sql = $"update raldalin_sys_data..RaldalinProductRelations set IsEcDelete=1 where ShopId={shopId} and EcShopSkuID in ({skuIdList.ToJoinString(',')});";
                result = db.ExecSQL(sql);
            }
            else
            {
                var sb = new StringBuilder(1000);
                var index = 1;
                while (true)
                {
                    var tempList = skuIdList.Skip((index - 1) * skuIdListLength).Take(skuIdListLength).ToList();
                    if (tempList == null || !tempList.Any())
                    {
                        break;
                    }

                    sb.Append($"update raldalin_sys_data..RaldalinProductRelations set IsEcDelete=1 where ShopId={shopId} and EcShopSkuID in ({tempList.ToJoinString(',')});");
                    index = index + 1;
                }

                // All chunked UPDATE statements are joined into one batch and sent in a single
                // ExecSQL call.
                result = db.ExecSQL(sb.ToString());

            }
            return result;
        }

        #endregion

    }
}

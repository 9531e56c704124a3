/*
 * Reads and updates the link between ERP products in t_bs_product and one shop's SKU records in
 * raldalin_sys_data..RaldalinProductRelations by building SQL for an IDataBase object. The list
 * and paging methods load table sources, parameters and filters onto the same db instance and then
 * call GetResultToTable, so anything added to db before that call shapes the query. GetAddProduct,
 * GetUpdateProduct and GetDeleteProduct return sync candidates tagged with Reason 1, 2 and 3.
 * GetProductCanNot unions those candidates with duplicate-code and failure rows. Price columns
 * come from the lazily built PriceTypeTest map, keyed by the price types in RaldalinConfig.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZZRJ.Base
{
    /// <summary>
    /// ERP-specific IProduct implementation; every query targets the t_bs_product, AA_Unit and
    /// AA_Inventory* tables plus the relation and failure tables in raldalin_sys_data.
    /// </summary>
    public class Product : IProduct
    {
        /// <summary>
        /// Backing cache for PriceTypeTest; stays null until that property is first read.
        /// </summary>
        private Dictionary<int, string> _priceTypeTest;

        /// <summary>
        /// 获取已同步商品的时间戳，使用前不需要做空值判断
        /// </summary>
        public override string GetDBTS(IDataBase db)
        {
            return null;
        }

        /// <summary>
        /// 获取商品关联列表
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            int rowCount, pageCount;
            var pageCurrent = 1;
            // Only the first page of at most 10 rows is returned; the total and page counts
            // computed later are discarded.
            db.PageSize = 10;
            // The LEFT JOIN keeps every product, including ones with no link, whose qp columns
            // then come back null. The shop id sits in the join condition, so links belonging to
            // other shops do not match.
            string tName = "t_bs_product p" +
                        " LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on p.id=qp.ErpProductID and qp.shopID=" + shopId;
            db.AddSelect(tName, "p.id");
            db.AddWhere("p.stop", 0);
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.id as ErpProductID,
            p.code as ErpProductNo,p.name as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName,qp.IsEcDelete ";
            // A null SKU number becomes an empty string, so rows match only where one of the four
            // compared columns equals an empty string.
            db.AddInParam("ecShopSkuNo", ecShopSkuNo ?? string.Empty);
            // Exact equality against the ERP code or name, or against the shop SKU number or name.
            // The QueryPageParam overload uses LIKE substring matching instead.
            db.AddFilter("(p.code = @ecShopSkuNo or p.name = @ecShopSkuNo or qp.EcShopSkuNo = @ecShopSkuNo or qp.EcShopSkuName = @ecShopSkuNo)");

            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            List<RaldalinProductRelations> list = dt.ToEntitiyList<RaldalinProductRelations>();
            return list;
        }

        /// <summary>
        /// 获取商品关联列表
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db,string EcShopSkuNo,string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Packs the separate arguments into the dictionary keys that GetProductWhereByDicWhere
            // reads: "EcShopSkuNo" and "RelationsType".
            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            dicWhere.Add("EcShopSkuNo", EcShopSkuNo);
            dicWhere.Add("RelationsType", RelationsType);
            QueryPageParam pageParam = new QueryPageParam()
            {
                shopId = shopID, pageIndex = pageCurrent, pageSize = pageSize, dicWhere = dicWhere
            };

            var result = GetRaldalinProductRelations(db, pageParam);
            // The counts come back through the QueryPageParam object, because the overload writes
            // rowCount and pageCount onto it rather than returning them.
            rowCount = pageParam.rowCount;
            return result;

        }

        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            // Runs before the select is registered, because it both returns the " and ..."
            // fragment and adds the @EcShopSkuNo and @ParID parameters to db. Those parameters
            // must exist when GetResultToTable runs.
            string strWhere = GetProductWhereByDicWhere(db, query.dicWhere);

            // Same column set as the other overload, but written as a full statement so the
            // dictionary filters can be appended after p.[stop]=0. The shop id is interpolated
            // into the join, as in the other queries.
            string strSql = $@"select
                                qp.ID,
                                qp.EcShopProductID,
                                qp.EcShopSkuID,
                                qp.EcShopSkuNo,
                                qp.EcShopSkuName,
                                qp.EcShopSpecification,
                                p.id as ErpProductID,
                                p.Code as ErpProductNo,
                                p.Name as ErpProductName,
                                qp.CreateTime,
                                qp.OwnerID,
                                qp.OwnerNo,
                                qp.OwnerName,
                                qp.IsEcDelete
                            from t_bs_product p 
                            -- inner join AA_InventoryClass c on p.idinventoryclass=c.id
                            LEFT JOIN {"raldalin_sys_data.." }RaldalinProductRelations qp on p.id=qp.ErpProductID and qp.shopID={query.shopId}
                            where p.[stop]=0 {strWhere}";
            // Wraps the whole statement as derived table y, so paging and counting run over the
            // filtered result rather than over the raw join.
            db.AddSelect("(" + strSql + ")y", "y.ErpProductID");

            db.PageSize = query.pageSize;
            int rowCount, pageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            // Writes the counts back to the caller's query object; the three-argument-plus-out
            // overload relies on this.
            query.rowCount = rowCount;
            query.pageCount = pageCount;

            return dt.ToEntitiyList<RaldalinProductRelations>();
        }


        /// <summary>
        /// Turns filter keys into an SQL fragment, each piece starting with " and", for appending
        /// after an existing WHERE. Only the keys EcShopSkuNo, RelationsType and ParID are read;
        /// any other keys are ignored.
        /// </summary>
        protected string GetProductWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary adds no filter, so the caller's query returns all
            // non-stopped products.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string value = null, type = null, parID = null;

            StringBuilder sb = new StringBuilder();
            if (dicWhere.TryGetValue("EcShopSkuNo", out value) && !string.IsNullOrWhiteSpace(value))
            {
                // Wraps the value for substring search; for example "AB" becomes "%AB%" and
                // matches code "XAB1".
                db.AddInParam("EcShopSkuNo", "%" + value + "%");
                sb.Append(" and (p.Code like @EcShopSkuNo or p.Name like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }
            if (dicWhere.TryGetValue("RelationsType", out type) && !string.IsNullOrWhiteSpace(type))
            {
                // "1" keeps only products that already have a link for this shop (qp.ID present);
                // "2" keeps only unlinked ones. Any other value adds nothing.
                switch (type)
                {
                    case "1":
                        sb.Append(" and qp.ID is not null");
                        break;
                    case "2":
                        sb.Append(" and qp.ID is null");
                        break;
                }
            }
            if (dicWhere.TryGetValue("ParID", out parID) && !string.IsNullOrWhiteSpace(parID))
            {
                db.AddInParam("ParID", parID);
                // Keeps products whose category inId starts with the inId of category @ParID. For
                // example, a parent with inId "01" matches categories "01" and "0103", but not
                // "02".
                sb.Append(" and exists (select 1 from AA_InventoryClass c where c.id=p.idinventoryclass and left(c.inId,(select len(inId) from AA_InventoryClass where id=@ParID))=(select inId from AA_InventoryClass where id=@ParID))");
            }
            return sb.ToString();
        }

        /// <summary>
        /// 根据已关联的YYSkuID 获取提倡天猫的货品类型ID
        /// （因为已关联关系 都要求订单传递过去的类型一致，防止莫名其妙不一致的情况）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="skuID"></param>
        /// <param name="ownerId"></param>
        /// <returns></returns>
        public override string GetPtypeTypeIDBySkuID(IDataBase db,int shopID, string skuID,string ownerId)
        {
            // All three values go in as parameters; the shop id is not concatenated here, unlike
            // the other queries.
            db.AddInParam("EcShopSkuID", skuID);
            db.AddInParam("OwnerID", ownerId);
            db.AddInParam("shopID", shopID);

            // top(1) takes one linked ERP product for this SKU, owner and shop. The outer select
            // then returns it only if that product still exists in t_bs_product.
            string strSql = $@"select ID from t_bs_product where ID in (select top(1) ErpProductID from raldalin_sys_data..RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopID=@shopID)";
            var erpProductID = db.GetString(strSql);
            string result;
            // Covers both no link and a link to a deleted product; either case yields "-2".
            if (string.IsNullOrEmpty(erpProductID))
            {
                result = "-2";//天猫服务端不认为-1是已经绑定 会提示找不到收货类型
            }
            else
            {
                result = erpProductID;
            }
            return result;
        }

        /// <summary>
        /// 删除ERP已删除的商品与企业仓库关联表
        /// </summary>
        /// <returns></returns>
        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            // Removes this shop's relation rows whose ERP product no longer exists. The inner
            // select finds orphans across all shops, and the outer shopId condition limits the
            // delete to the requested shop.
            string strSql = @"delete raldalin_sys_data..RaldalinProductRelations where ID in 
                                         (select qp.ID from raldalin_sys_data..RaldalinProductRelations qp left join t_bs_product p on p.id=qp.ErpProductID
                                          where p.id is null) and shopId=" + shopId;
            db.ExecSQL(strSql);
        }

        /// <summary>
        /// 获取可以上传的商品
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db,string ErpProductNo,string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var Response = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            // The shop id is in the join condition, so relations of other shops get a null p. The
            // "p.id is not null" filter then drops them along with links to deleted products.
            string tName = "raldalin_sys_data..RaldalinProductRelations qp LEFT JOIN t_bs_product p on p.id=qp.ErpProductID and qp.shopID=" + shopID;
            db.AddSelect(tName, "qp.ErpProductID");
            // Stopped products are excluded even when a link exists.
            db.AddWhere("p.stop", 0);
            db.AddFilter("p.id is not null");
            db.ColumnNames = @"p.id as ErpProductID,p.code as ErpProductNo,p.name as ErpProductName ";
            db.AddWhereByTextBox("p.code", ErpProductNo);
            db.AddWhereByTextBox("p.name", ErpProductName);
            int pageCount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            List<RaldalinProductRelations> list = dt.ToEntitiyList<RaldalinProductRelations>();
            return list;
        }

        /// <summary>
        /// 获取不可以上传的商品
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig,string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> Response = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            int pageCount;

            // Builds one row per issue, tagged with a Reason code. 1 is an unlinked product with
            // no add failure and a unique code. 2 is a linked product whose code or name differs
            // from the stored link. 3 is a link whose product is gone. 4 is one row per duplicated
            // code, with id and name taken from an arbitrary match. 6, 7 and 8 are stored failures
            // for states 1, 2 and 3, carrying the stored message. Reason 2 here compares only code
            // and name, while GetUpdateProduct also compares prices.
            string strSql = $@"
            (--新增
            select p.id as ErpProductID,p.code as ErpProductNo,p.name as ErpProductName,1 as Reason,'新增' as message
            from t_bs_product p LEFT JOIN {"raldalin_sys_data.." }RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={shopID}
            left join {"raldalin_sys_data.." }RaldalinProductFail qpf on qpf.ErpProductID=p.id and qpf.shopID={shopID} and qpf.state=1
            left join AA_InventoryPrice pp on pp.idinventory=p.id and pp.idunit=p.idunit
            where p.[stop]=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
            and p.code not in (select code from t_bs_product p where p.[stop]=0 GROUP BY p.code HAVING count(1)>1)
           -- and p.name not in (select name from t_bs_product p where p.[stop]=0 GROUP BY p.name HAVING count(1)>1)
            union ALL--修改
            select p.id as ErpProductID,p.code as ErpProductNo,p.name as ErpProductName,2 as Reason,'修改' as message
            from t_bs_product p LEFT JOIN {"raldalin_sys_data.." }RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={shopID}
            left join {"raldalin_sys_data.." }RaldalinProductFail qpf on qpf.ErpProductID=p.id and qpf.shopID={shopID} and qpf.state=2
            left join AA_InventoryPrice pp on pp.idinventory=p.id and pp.idunit=p.idunit
            where p.[stop]=0 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
            and (p.code!=qp.ErpProductNo or p.name!=qp.ErpProductName) 
            and p.code not in (select code from t_bs_product p where p.[stop]=0 GROUP BY p.code HAVING count(1)>1)
           -- and p.name not in (select name from t_bs_product p where p.[stop]=0 GROUP BY p.name HAVING count(1)>1)
            union all--删除
            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
            from {"raldalin_sys_data.." }RaldalinProductRelations qp LEFT JOIN t_bs_product p on qp.ErpProductID=p.id and qp.shopID={shopID} 
            left join {"raldalin_sys_data.." }raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={shopID} and qpf.state=3
            where p.id is NULL and qpf.ErpProductID is null and qp.shopID={shopID}
            UNION all--编号重复
            select (select top 1 p1.id from t_bs_product p1 where p1.code=p.code) as ErpProductID,
            p.code as ErpProductNo,
            (select top 1 p1.name from t_bs_product p1 where p1.code=p.code) as ErpProductName,
            4 as Reason,'编号重复' as message
                from t_bs_product p 
            where p.[stop]=0 GROUP BY p.code HAVING count(1)>1
/*
            UNION all--名称重复
            select (select top 1 p1.id from t_bs_product p1 where p1.name=p.name) as ErpProductID,
            (select top 1 p1.code from t_bs_product p1 where p1.name=p.name) as ErpProductNo,
            p.name as ErpProductName,
            5 as Reason,'名称重复' as message
                from t_bs_product p 
            where p.[stop]=0 GROUP BY p.name HAVING count(1)>1
*/
            union all --新增失败
            select p.id as ErpProductID,p.code as ErpProductNo, p.name as ErpProductName,6 as Reason ,qpf.message 
            from {"raldalin_sys_data.." }RaldalinProductFail qpf
            LEFT JOIN t_bs_product p on p.id=qpf.ErpProductID 
            where qpf.ShopID={shopID} and qpf.state=1
            union all --修改失败
            select p.id as ErpProductID,p.code as ErpProductNo, p.name as ErpProductName,7 as Reason ,qpf.message 
            from {"raldalin_sys_data.." }RaldalinProductFail qpf
            LEFT JOIN t_bs_product p on p.id=qpf.ErpProductID 
            where qpf.ShopID={shopID} and qpf.state=2
            union all --删除失败
            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
            from {"raldalin_sys_data.." }RaldalinProductFail qpf
            LEFT JOIN {"raldalin_sys_data.." }RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={shopID}
            where qpf.ShopID={shopID} and qpf.state=3) y";
            // The union is registered as derived table y, so the following filters apply to its
            // combined columns.
            db.AddSelect(strSql, "y.ErpProductID");

            // ReasonType is matched against the Reason codes defined above: 1–4 and 6–8, since 5
            // is commented out.
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName);

            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            List<RaldalinProductRelations> list = dt.ToEntitiyList<RaldalinProductRelations>();
            return list;
        }

        /// <summary>
        /// 将ERP中还没有上传到天猫的商品查出来
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // top 0 means no limit. For example, top=50 produces "select top 50 ...".
            var topSql = "";
            if (top != 0)
            {
                topSql = "top " + top;
            }
            // bigUnit1, bigUnit2 and bigUnit3 are the first, second and third non-main units of
            // the product's unit group, ordered by id. The NOT IN (top 1 / top 2) subqueries skip
            // the units already taken. Each UnitRate comes from AA_InventoryUnitPrice and defaults
            // to 0. Price columns are looked up in PriceTypeTest by the config's type; a type with
            // no entry, such as 1, makes the dictionary indexer throw KeyNotFoundException. ISNULL
            // plus CONVERT(money) turns a missing price into 0. The row filter matches Reason 1 in
            // GetProductCanNot.
            string strSql = $@"select {topSql} p.id as ErpProductID,p.code as ErpProductNo,p.name as ErpProductName,'' as barCode,p.specification as modelType,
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
                from t_bs_product p LEFT JOIN {"raldalin_sys_data.." }RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={shopID}
                left join {"raldalin_sys_data.." }RaldalinProductFail qpf on qpf.ErpProductID=p.id and qpf.shopID={shopID} and qpf.state=1
                left join AA_InventoryPrice pp on pp.idinventory=p.id and pp.idunit=p.idunit
                where p.[stop]=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                and p.code not in (select code from t_bs_product p where p.[stop]=0 GROUP BY p.code HAVING count(1)>1)
               -- and p.name not in (select name from t_bs_product p where p.[stop]=0 GROUP BY p.name HAVING count(1)>1)
                ";
            return db.GetEntityList<RaldalinProductRelations>(strSql);
        }


        /// <summary>
        /// 将ERP中已修改、需要更新到天猫的商品查出来
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            var topSql = "";
            if (top != 0)
            {
                topSql = "top " + top;
            }
            // Same unit and price columns as GetAddProduct, but prices are not wrapped in
            // ISNULL/CONVERT. A row counts as changed when the code, name, sale price or cost
            // price differs from the stored link values; the market price is not compared. Links
            // with a state 2 failure are skipped.
            string strSql = $@"select {topSql} qp.EcShopProductID,qp.EcShopSkuID,p.id as ErpProductID,p.code as ErpProductNo,p.name as ErpProductName,'' as barCode,p.specification as modelType,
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
            from t_bs_product p 
            LEFT JOIN {"raldalin_sys_data.." }RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={shopID}
            left join {"raldalin_sys_data.." }RaldalinProductFail qpf on qpf.ErpProductID=p.id and qpf.shopID={shopID} and qpf.state=2
            left join AA_InventoryPrice pp on pp.idinventory=p.id and pp.idunit=p.idunit
            where p.[stop]=0 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
            and (p.code!=qp.ErpProductNo or p.name!=qp.ErpProductName 
            or {PriceTypeTest[raldalinConfig.PriceType]}!=qp.Price or {PriceTypeTest[raldalinConfig.CostPriceType]}!=qp.CostPrice
            ) 
            and p.code not in (select code from t_bs_product p where p.[stop]=0 GROUP BY p.code HAVING count(1)>1)
           -- and p.name not in (select name from t_bs_product p where p.[stop]=0 GROUP BY p.name HAVING count(1)>1)";
            return db.GetEntityList<RaldalinProductRelations>(strSql);
        }

        /// <summary>
        /// Returns links whose ERP product no longer exists and that have no state 3 failure,
        /// tagged Reason '3', with the shop SKU ids needed to remove them remotely.
        /// </summary>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            var topSql = "";
            if (top != 0)
            {
                topSql = "top " + top;
            }
            // The shop id appears both in the join and in the WHERE clause, so only this shop's
            // links are returned.
            string strSql = $@"select {topSql} qp.ErpProductID,qp.EcShopProductID,qp.EcShopSkuID,'3' as Reason
            from {"raldalin_sys_data.." }RaldalinProductRelations qp LEFT JOIN t_bs_product p on qp.ErpProductID=p.id and qp.shopID={shopID}
            left join {"raldalin_sys_data.." }raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={shopID} and qpf.state=3
            where p.id is NULL and qpf.ErpProductID is null and qp.shopID={shopID} ";
            return db.GetEntityList<RaldalinProductRelations>(strSql);

        }

        /// <summary>
        /// Returns the cached dictionary instance itself, so callers share it with the queries
        /// below.
        /// </summary>
        public override Dictionary<int, string> GetPriceTypeTest()
        {
            return PriceTypeTest;
        }

        /// <summary>
        /// ERP取出对应的测试价格的字段
        /// </summary>
        protected Dictionary<int, string> PriceTypeTest
        {
            get
            {
                // Built on first read and reused afterwards.
                if (_priceTypeTest == null)
                {
                    // Maps the config price type to a column expression inserted verbatim into the
                    // SQL. The pp.* entries need the AA_InventoryPrice join aliased pp, and
                    // p.invsCost needs t_bs_product aliased p. There is no key 1.
                    _priceTypeTest = new Dictionary<int, string>()
                    {
                        {0,"pp.retailPriceNew"},
                        {2,"p.invsCost"},
                        {3,"pp.invsCost1Formula"},
                        {4,"pp.invsCost2Formula"},
                        {5,"pp.invsCost3Formula"},
                        {6,"pp.invsCost4Formula"}
                    };
                }
                return _priceTypeTest;
            }
        }

        #region 订单同步辅助方法（Yunda）
        /// <summary>
        /// Distinct shop SKU ids linked for the shop, converted from the result table into ints.
        /// </summary>
        public override List<int> GetAllEcShopSkuId(IDataBase db, int shopId)
        {
            string strSql = $@"select distinct EcShopSkuID from {"raldalin_sys_data.." }RaldalinProductRelations where shopId={shopId};";

            return db.GetDataTable(strSql).ToIntList();
        }

        /// <summary>
        /// Clears every IsEcDelete flag for the shop. The ExecSQL result is returned as is.
        /// </summary>
        public override bool ResetAllIsEcDeleteRaldalinProductRelation(IDataBase db, int shopId)
        {
            string strSql = $@"update {"raldalin_sys_data.." }RaldalinProductRelations set IsEcDelete=0 where ShopId={shopId} and IsEcDelete=1;";
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// Marks this shop's links whose shop SKU id is in the list as IsEcDelete=1, after clearing
        /// all existing flags for the shop.
        /// </summary>
        public override bool LogicDeleteRaldalinProductRelationByEcShopSkuId(IDataBase db, int shopId, List<int> skuIdList)
        {
            // A null or empty list returns false without touching the database, so existing flags
            // stay as they are.
            if (skuIdList == null || !skuIdList.Any())
            {
                return false;
            }
            bool bl = false;
            // Removes zero ids from the caller's own list before the local copy is made, so the
            // caller sees that change.
            skuIdList.RemoveAll(i => i == 0);
            skuIdList = skuIdList.Distinct().ToList();
            // For example, [0, 0] becomes empty here, so the method returns false and does not
            // reset the flags.
            if (!skuIdList.Any())
            {
                return false;
            }
            // Runs first so that afterwards only SKUs in this list carry the flag; its return
            // value is ignored.
            ResetAllIsEcDeleteRaldalinProductRelation(db, shopId);
            // Short lists are sent as a single UPDATE with an inline IN list.
            if (skuIdList.Count < 100)
            {
                string strSql = $@"update {"raldalin_sys_data.." }RaldalinProductRelations set IsEcDelete=1 where ShopId={shopId} and EcShopSkuID in ({skuIdList.ToJoinString(',')});";

                bl = db.ExecSQL(strSql);
            }
            else
            {
                // Builds one UPDATE per chunk of 100 ids into a single batch. For example, 250 ids
                // give three statements with 100, 100 and 50 ids, all sent in one ExecSQL call.
                StringBuilder sql = new StringBuilder(1000);
                int pageIndex = 1;
                int pageSize = 100;
                while (true)
                {
                    List<int> tempList = skuIdList.Skip((pageIndex - 1) * pageSize).Take(pageSize)?.ToList();
                    if (tempList == null || !tempList.Any())
                    {
                        break;
                    }
                    sql.Append($@"update {"raldalin_sys_data.." }RaldalinProductRelations set IsEcDelete=1 where ShopId={shopId} and EcShopSkuID in ({tempList.ToJoinString(',')});");
                    pageIndex++;
                }

                bl = db.ExecSQL(sql.ToString());
            }
            // Reflects only the final ExecSQL call, not the earlier flag reset.
            return bl;
        }
        #endregion
    }
}

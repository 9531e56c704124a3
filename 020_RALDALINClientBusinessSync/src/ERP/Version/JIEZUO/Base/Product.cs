/*
 * Links ERP product rows from table cp to e-shop SKU relations kept per shop in
 * RaldalinProductRelations and RaldalinProductFail, reached through the cross-database prefix
 * "raldalin_sys_data..". The paged query methods load filters, parameters and PageSize onto the
 * passed IDataBase and then call GetResultToTable, so everything a query needs must be added to
 * the same db object within that call. GetAddProduct, GetUpdateProduct and GetDeleteProduct pick
 * the rows to push, and GetProductCanNot lists the same cases together with duplicates and
 * recorded failures as numbered Reason rows. The last methods keep the IsEcDelete flag in step
 * with a list of SKU ids.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JIEZUO.Base
{
    /// <summary>
    /// Every method is an override of IProduct and builds SQL against cp and the AA_* tables; shop
    /// ids and price-column expressions are put into the SQL text directly, while text filters go
    /// through db parameters.
    /// </summary>
    public class Product : IProduct
    {
        /// <summary>
        /// Backing store for PriceTypeTest; it stays null until the property is first read.
        /// </summary>
        private Dictionary<int, string> _priceTypeTest;
        

        public override string GetDBTS(IDataBase db)
        {
            return null;
        }



        /// <summary>
        /// 获取一个存在的或者不存在的
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            
            // Reads page 1 with a page size of 10, so at most ten rows come back.
            int pageCount;
            int count = 1;
            db.PageSize = 10;
            // The left join keeps every cp row, and the relation columns (qp.*) are null for
            // products that have no relation for this shop. shopId sits in the join condition, so
            // relations that belong to other shops are never attached.
            db.AddSelect(@"cp p LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on p.cpbh=qp.ErpProductID and qp.shopID=" + shopId, "p.cpbh");
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.cpbh as ErpProductID,
            p.cpbh as ErpProductNo,p.cpmc as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName,qp.IsEcDelete ";
            // A null argument is bound as an empty string, so the filter then only matches rows
            // whose compared column is empty.
            db.AddInParam("ecShopSkuNo", ecShopSkuNo ?? string.Empty);
            // This filter uses exact equality on any of the four columns, unlike the LIKE search
            // in GetProductWhereByDicWhere.
            db.AddFilter("(p.cpbh = @ecShopSkuNo or p.cpmc = @ecShopSkuNo or qp.EcShopSkuNo = @ecShopSkuNo or qp.EcShopSkuName = @ecShopSkuNo)");
            // Both out arguments write into pageCount and neither value is used afterwards; the
            // caller gets the list only.
            return db.GetResultToTable(count, out pageCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 拆分方法写的<br />
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // The two filters go into a dictionary under the keys that GetProductWhereByDicWhere
            // reads. A null or blank value is skipped there, so passing nulls is allowed.
            var dicWhere = new Dictionary<string, string>();
            dicWhere.Add("EcShopSkuNo", EcShopSkuNo);
            dicWhere.Add("RelationsType", RelationsType);
            QueryPageParam pageParam = new QueryPageParam();
            pageParam.shopId = shopID;
            pageParam.pageIndex = pageCurrent;
            pageParam.pageSize = pageSize;
            pageParam.dicWhere = dicWhere;
            // The QueryPageParam overload does the actual query and writes rowCount back into
            // pageParam; that value is copied out on the next line.
            List<RaldalinProductRelations> result = GetRaldalinProductRelations(db, pageParam);
            rowCount = pageParam.rowCount;
            return result;
        }


        /// <summary>
        /// 根据键值对获取ERP产品关联信息
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <param name="query">搜索条件</param>
        /// <returns>列表</returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            // Built before the query runs because it binds @EcShopSkuNo and @ParID on db. The
            // fragment refers to the aliases p, qp and c, which the SQL below defines.
            string eShopWhere = GetProductWhereByDicWhere(db, query.dicWhere);
            // The inner query returns every cp row with sfyx='1' and adds this shop's relation, if
            // one exists. Example: with RelationsType "2" only products that have no relation for
            // the shop remain.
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
                            where sfyx='1' {2}", "raldalin_sys_data..", query.shopId, eShopWhere);
            // The inner query is wrapped as the derived table y, so paging and the key column
            // y.ErpProductID act on its output columns.
            db.AddSelect("(" + sql + ")y", "y.ErpProductID");
            db.PageSize = query.pageSize;
            int pageCount;
            int rowCount;
            // query.pageIndex chooses the page. The row and page totals are written back into
            // query, which is the only way the caller receives them.
            var dataTable = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dataTable.ToEntitiyList<RaldalinProductRelations>();
        }



        /// <summary>
        /// 根据搜索条件构建sql语句where条件
        /// </summary>
        /// <param name="dicWhere">搜索条件</param>
        /// <returns>返回的sql和参数列表</returns>
        protected string GetProductWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary adds no condition, so the caller's query filters only on
            // its own base rules.
            if (dicWhere == null || !dicWhere.Any())
                return string.Empty;
            string EcShopSkuNo = null;
            string RelationsType = null;
            string ParID = null;
            var sb = new StringBuilder();

            // Whitespace-only values are ignored. The value is wrapped for a contains match, so
            // "abc" is bound as "%abc%" and can match the product code or name, or the relation's
            // SKU number or name.
            if (dicWhere.TryGetValue("EcShopSkuNo", out EcShopSkuNo) && !string.IsNullOrWhiteSpace(EcShopSkuNo))
            {
                db.AddInParam("EcShopSkuNo", "%" + EcShopSkuNo + "%");
                sb.Append(" and (p.cpbh like @EcShopSkuNo or p.cpmc like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                // "1" keeps products that already have a relation and "2" keeps products that have
                // none; any other value adds no condition.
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

            // Keeps products whose class inId starts with the inId of class @ParID. Example: if
            // the parent's inId is "01", only its first two characters are compared, so a class
            // with inId "0103" matches.
            if (dicWhere.TryGetValue("ParID", out ParID) && !String.IsNullOrWhiteSpace(ParID))
            {
                db.AddInParam("ParID", ParID);
                // This condition refers to alias c, which the query built in
                // GetRaldalinProductRelations joins to AA_InventoryClass.
                sb.Append(" and left(c.inId,(select len(inId) from AA_InventoryClass where id=@ParID))=(select inId from AA_InventoryClass where id=@ParID)");
            }

            return sb.ToString();
        }

        /// <summary>
        /// 根据平台skuID获取erp系统的CpID
        /// </summary>
        /// <param name="db"></param>
        /// <param name="skuID"></param>
        /// <returns></returns>
        public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopID ,string skuID, string ownerId)
        {
            
            // All three parameters are bound before the SQL is sent. The subquery takes a single
            // relation for the SKU, owner and shop, and the outer select returns its code only if
            // that code still exists in cp.
            db.AddInParam("EcShopSkuID", skuID);
            db.AddInParam("OwnerID", ownerId);
            db.AddInParam("shopID", shopID);
            string sql = "select cpbh from cp where cpbh in (select top(1) ErpProductID from raldalin_sys_data..RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopID=@shopID)";

            string result = db.GetString(sql);
            string rt = "";
            // A null or empty result comes back as the string "-2" instead of null, so callers
            // check for that value.
            if (string.IsNullOrEmpty(result)) rt = "-2";
            else rt = result;
            return rt;
        }





        /// <summary>
        /// 删除Erp库中已不存在的产品的关联
        /// </summary>
        /// <param name="db"></param>
        public override void GetErpDeleteRaldalinProductRelations(IDataBase db,int shopId)
        {
            // Removes this shop's relations whose ErpProductID no longer matches any cp row;
            // relations of other shops are not touched because of the outer shopId condition.
            string sql = @"delete raldalin_sys_data..RaldalinProductRelations where ID in 
                                         (select qp.ID from raldalin_sys_data..RaldalinProductRelations qp left join cp p on p.cpbh=qp.ErpProductID
                                          where p.cpbh is null) and shopId="+shopId;
           
            db.ExecSQL(sql);
        }
        /// <summary>
        /// 商家Erp产品列表,可关联的
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            // Starts from the relations table, so the result holds only products that already have
            // a relation. shopID sits in the join condition, so relations of other shops get a
            // null p and are dropped by the filter on the next line.
            db.AddSelect(@"raldalin_sys_data..RaldalinProductRelations qp LEFT JOIN cp p on p.cpbh=qp.ErpProductID and qp.shopID=" + shopID, "qp.ErpProductID");
            db.AddFilter("p.cpbh is not null");
            db.ColumnNames = "p.cpbh as ErpProductID,p.cpbh as ErpProductNo,p.cpmc as ErpProductName ";
            // Both text boxes become LIKE conditions on the product code and name and are added to
            // the same db before the page is read.
            db.AddWhereByTextBox("p.cpbh", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.cpmc", ErpProductName, QueryOperator.Like);
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            int pageCount;
            // Joins one row set per Reason code. Reason 1 is an active cp row with no relation and
            // no state-1 failure. Reason 2 is a related row with no state-2 failure whose code or
            // name differs from the stored copy. Reason 3 is a relation whose cp row is gone and
            // which has no state-3 failure. Reason 4 is a code used by more than one active row.
            // Reasons 6, 7 and 8 are failure records of state 1, 2 and 3 with their stored
            // message. Reasons 1 and 2 leave out duplicate codes, so those rows appear only under
            // Reason 4.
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
            where qpf.ShopID={20} and qpf.state=3) y", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..",
            shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, shopID, "raldalin_sys_data..", shopID
            , "raldalin_sys_data..", shopID, "raldalin_sys_data..", "raldalin_sys_data..", shopID, shopID);
            db.AddSelect(sql, "y.ErpProductID");
            // Filters the combined rows by Reason using ReasonType, so a caller can ask for one or
            // several of the cases listed above.
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {

            // A top of 0 means no limit. Example: top 5 turns the query into "select top 5 ...".
            String topstr = "";
            if (top != 0)
            {
                topstr = "top " + top;
            }
            // Picks the same rows as Reason 1 in GetProductCanNot. bigUnit1, bigUnit2 and bigUnit3
            // are the first, second and third non-main units of the product's unit group by
            // ascending id, found by skipping the first one or two ids. Each UnitRate comes from
            // AA_InventoryUnitPrice and is 0 when no rate exists. The three price placeholders are
            // filled with column expressions looked up in PriceTypeTest from the config's price
            // types.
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
                ", topstr, PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.CostPriceType], PriceTypeTest[raldalinConfig.MktPriceType],
                "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID);
            // The whole result is mapped in one call, with no paging.
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // As in GetAddProduct, a top of 0 leaves the row count unlimited.
            String topstr = "";
            if (top != 0)
            {
                topstr = "top " + top;
            }
            // Selects related, active products with no state-2 failure whose code, name, price or
            // cost price differs from what the relation stores. {8} and {9} repeat the price and
            // cost expressions, so the comparison uses the same columns as the output.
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
           -- and p.cpmc not in (select name from cp p where sfyx='1' GROUP BY p.cpmc HAVING count(1)>1)", topstr,
           PriceTypeTest[raldalinConfig.PriceType],
           PriceTypeTest[raldalinConfig.CostPriceType],
           PriceTypeTest[raldalinConfig.MktPriceType],
           "raldalin_sys_data..", shopID,
           "raldalin_sys_data..", shopID,
           PriceTypeTest[raldalinConfig.PriceType],
           PriceTypeTest[raldalinConfig.CostPriceType]);
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            // A top of 0 returns every matching relation.
            String topstr = "";
            if (top != 0)
            {
                topstr = "top " + top;
            }
            // Picks the same rows as Reason 3 in GetProductCanNot: relations of this shop whose cp
            // row no longer exists and which have no state-3 failure. Each row carries the e-shop
            // ids needed to remove the listing.
            string sql = string.Format(@"select {0} qp.ErpProductID,qp.EcShopProductID,qp.EcShopSkuID,'3' as Reason
            from {1}RaldalinProductRelations qp LEFT JOIN cp p on qp.ErpProductID=p.cpbh and qp.shopID={2}
            left join {3}raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={4} and qpf.state=3
            where p.cpbh is NULL and qpf.ErpProductID is null and qp.shopID={5} ", topstr, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, shopID);
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }


        /// <summary>
        /// Returns the same cached map instance that the query builders use, not a copy.
        /// </summary>
        public override Dictionary<int, string> GetPriceTypeTest()
        {
            return PriceTypeTest;
        }

        /// <summary>
        /// The query builders read this map through the indexer, so a config price type without a
        /// key, such as 1, throws KeyNotFoundException before any SQL runs.
        /// </summary>
        protected Dictionary<int, string> PriceTypeTest
        {
            get
            {
                if (_priceTypeTest == null)
                {
                    // The map is built on the first read and then reused. Keys are price-type
                    // codes from RaldalinConfig and values are SQL column expressions that go
                    // straight into the query text; key 1 has no entry.
                    _priceTypeTest = new Dictionary<int, string>
                {
                    {0, "pp.retailPriceNew"},//零售价

                    {2, "p.invsCost"},//本期平均移动成本
                    {3, "pp.invsCost1Formula"},//批发价1
                    {4, "pp.invsCost2Formula"},//批发价2
                    {5, "pp.invsCost3Formula"},//批发价3
                    {6, "pp.invsCost4Formula"},//批发价4
                };
                }
                return _priceTypeTest;
            }
        }

        /// <summary>
        /// 获取没有设置分析规格的Erp产品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="keyword">商品编号名称关键字</param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<PtypeInfo> GetErpUnAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }

        public override List<PtypeInfo> GetErpAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }
        public override QueryListResult<PtypeInfo> GetErpProductSpecList(IDataBase db, QueryPageParam param)
        {
            string keyword = param.keyword;
            int shopID = param.shopId;
            int pageCurrent = param.pageIndex;
            int pageSize = param.pageSize;
            throw new NotImplementedException();
        }
        public override List<RaldalinProductRelations> GetErpProductSpecResultListByPrec(IDataBase db, int shopID, int prec, bool haveSetRelation = false)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 获取当前店铺所有的产品商品id
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<int> GetAllEcShopSkuId(IDataBase db, int shopId)
        {
            // Returns each EcShopSkuID found in this shop's relations once, converted from the
            // result table to integers.
            var sql = string.Format("select distinct EcShopSkuID from {0}RaldalinProductRelations where shopId={1};", "raldalin_sys_data..", shopId);
            return db.GetDataTable(sql).ToIntList();
        }

        /// <summary>
        /// 重置所有的IsEcDelete字段到默认状态
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns>True表示成功</returns>
        public override bool ResetAllIsEcDeleteRaldalinProductRelation(IDataBase db, int shopId)
        {
            // Only rows that are currently flagged are updated. The boolean result comes straight
            // from ExecSQL.
            var sql = string.Format("update {0}RaldalinProductRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 对QctProductRelations表通过平台货品id表示逻辑删除
        /// </summary>
        /// <param name="db"></param>
        /// <param name="skuIdList">需要删除的平台货品列表</param>
        /// <returns>True表示成功</returns>
        public override bool LogicDeleteRaldalinProductRelationByEcShopSkuId(IDataBase db, int shopId, List<int> skuIdList)
        {
            // A null or empty list returns false without touching the database.
            if (skuIdList == null || !skuIdList.Any())
                return false;
            var result = false;
            // RemoveAll changes the caller's list in place before the distinct copy replaces the
            // local reference. If only zeros remain, the method returns false without resetting
            // any flags.
            skuIdList.RemoveAll(i => i == 0);
            skuIdList = skuIdList.Distinct().ToList();
            if (!skuIdList.Any())
                return false;
            // All flags for the shop are cleared first, so after the call only the given ids are
            // marked deleted. The result of the reset is not checked.
            ResetAllIsEcDeleteRaldalinProductRelation(db, shopId);
            // Fewer than 100 ids are sent as a single IN list.
            if (skuIdList.Count < 100)
            {
                var sql = string.Format("update {0}RaldalinProductRelations set IsEcDelete=1 where ShopId={1} and EcShopSkuID in ({2});", "raldalin_sys_data..", shopId, skuIdList.ToJoinString(','));
                result = db.ExecSQL(sql);
            }
            else
            {
                // Larger lists are split into batches of 100 ids, each becoming its own UPDATE
                // statement in one script. Example: 250 ids give batches of 100, 100 and 50, and
                // the fourth, empty batch ends the loop.
                var sqlBuilder = new StringBuilder(1000);
                var pageCurrent = 1;
                var pageCount = 100;
                do
                {
                    var list = skuIdList.Skip((pageCurrent - 1) * pageCount).Take(pageCount).ToList();
                    if (list == null || !list.Any())
                        break;
                    sqlBuilder.Append(string.Format("update {0}RaldalinProductRelations set IsEcDelete=1 where ShopId={1} and EcShopSkuID in ({2});", "raldalin_sys_data..", shopId, list.ToJoinString(',')));
                    pageCurrent++;
                } while (true);
                // The whole script runs in one ExecSQL call, and its result becomes the method's
                // return value.
                result = db.ExecSQL(sqlBuilder.ToString());
            }
            return result;
        }


    }
}

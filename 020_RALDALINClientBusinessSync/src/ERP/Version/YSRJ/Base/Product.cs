/*
 * Reads and maintains the links between ERP product rows in table cp and e-commerce shop SKUs. The
 * links are stored per shop in RaldalinProductRelations, and failed sync attempts are recorded in
 * RaldalinProductFail. The paged query methods set up the IDataBase object they are given (select
 * source, columns, parameters, filters and page size) and then call GetResultToTable, which uses
 * that setup. The lists of products to add, update or delete are built as plain SQL strings, and
 * their price columns are SQL expressions looked up in PriceTypeTest by the configured price
 * types. The write methods remove links whose ERP product no longer exists, and clear and then set
 * IsEcDelete flags for SKUs marked as deleted on the shop side.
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

namespace RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base
{
    /// <summary>
    /// 产品操作类
    /// </summary>
    public class Product : IProduct
    {
        /// <summary>
        /// Prefix written directly in front of table names such as RaldalinProductRelations and
        /// RaldalinProductFail, with no separator added, so any qualifying punctuation must already
        /// be part of the value.
        /// </summary>
        private static readonly string RALDALIN_SYS_DATA_TABLE_NAME = ConstData.DatabaseName_raldalin_sys_data;

        #region Get

        /// <summary>
        /// This implementation has no value to report and returns null on every call.
        /// </summary>
        public override string GetDBTS(IDataBase db)
        {
            return null;
        }

        /// <summary>
        /// 根据商品名称获取订单关系
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="ecShopSkuNo">商品编号</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            // Only the first page is fetched with a page size of 10, so this lookup returns at
            // most ten rows; the page and row counts are discarded.
            int rowCount, pageCount;

            int pageCurrent = 1;
            db.PageSize = 10;

            #region 查询sql

            // The left join starts from cp, so every product row can appear; products with no link
            // for this shop come back with all qp columns null, and the link join is limited to
            // shopId.
            db.AddSelect(string.Format("cp p LEFT JOIN {0}RaldalinProductRelations qp on p.cpbh=qp.ErpProductID and qp.shopID={1}", RALDALIN_SYS_DATA_TABLE_NAME,shopId), "p.cpbh");
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.cpbh as ErpProductID,
            p.cpbh as ErpProductNo,p.cpmc as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName,qp.IsEcDelete ";
            // A null argument is sent as an empty string, so the filter below compares against ''
            // rather than against NULL.
            db.AddInParam("ecShopSkuNo", ecShopSkuNo ?? string.Empty);
            // Exact match on any of four columns: ERP number, ERP name, shop SKU number or shop
            // SKU name. One search value can therefore return both linked and unlinked products.
            db.AddFilter("(p.cpbh = @ecShopSkuNo or p.cpmc = @ecShopSkuNo or qp.EcShopSkuNo = @ecShopSkuNo or qp.EcShopSkuName = @ecShopSkuNo)");


            #endregion
            // The rows are turned into entities through their column aliases, so p.cpbh fills both
            // ErpProductID and ErpProductNo.
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 根据查询条件获取订单关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="EcShopSkuNo">商品编号或名称</param>
        /// <param name="RelationsType">1已匹配 2未匹配</param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Wraps the loose arguments in a QueryPageParam so that the query-object overload does
            // the work; the keys used here are the ones GetProductWhereByDicWhere reads.
            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            dicWhere.Add("EcShopSkuNo", EcShopSkuNo); ;
            dicWhere.Add("RelationsType", RelationsType);

            QueryPageParam param = new QueryPageParam { shopId = shopID, pageIndex = pageCurrent, pageSize = pageSize, dicWhere = dicWhere };
            List<RaldalinProductRelations> entitykList = GetRaldalinProductRelations(db, param);
            // The query-object overload writes its counts back into param, so rowCount must be
            // read after that call returns.
            rowCount = param.rowCount;
            return entitykList;
        }

        /// <summary>
        /// Builds the full linked and unlinked product query for one shop, pages it through db, and
        /// writes rowCount and pageCount back into query, so callers can read the totals from the
        /// same object.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            // Must run before the SQL is assembled and before fetching, because it both returns
            // the filter text and registers the parameters that text refers to on db.
            string whereString = GetProductWhereByDicWhere(db, query.dicWhere);
            // The AA_InventoryClass join (alias c) is present only so the ParID filter can
            // reference c.inId; without it that filter would not resolve.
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
                            where sfyx='1' {2}",
                            RALDALIN_SYS_DATA_TABLE_NAME,
                            query.shopId,
                            whereString);
            // The query is wrapped as derived table y, so paging and ordering apply to the final
            // column names (y.ErpProductID) rather than to the base tables.
            db.AddSelect("(" + sql + ")y", "y.ErpProductID");
            db.PageSize = query.pageSize;
            int pageCount, rowCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 根据搜索条件组装sql
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected string GetProductWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary adds no conditions, leaving only the sfyx='1' filter and
            // the shop join.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }

            // 平台商品编号
            string EcShopSkuNo = null;
            // 关系类型
            string relationsStatus = null;
            string ParID = null;
            StringBuilder stringBuilder = new StringBuilder();

            // The value is wrapped in % on both sides for a contains match; for example "A1"
            // becomes "%A1%" and matches "XA12".
            if (dicWhere.TryGetValue("EcShopSkuNo", out EcShopSkuNo) && !string.IsNullOrWhiteSpace(EcShopSkuNo))
            {
                db.AddInParam("EcShopSkuNo", "%" + EcShopSkuNo + "%");

                stringBuilder.Append(" and (p.cpbh like @EcShopSkuNo or p.cpmc like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }
            // Only "1" (linked: a relation row exists) and "2" (unlinked: no relation row) change
            // the query; any other non-blank value is ignored silently.
            if (dicWhere.TryGetValue("RelationsType", out relationsStatus) && !string.IsNullOrWhiteSpace(relationsStatus))
            {
                switch (relationsStatus)
                {
                    case "1":
                        stringBuilder.Append(" and qp.ID is not null");
                        break;
                    case "2":
                        stringBuilder.Append(" and qp.ID is null");
                        break;
                }
            }

            // Keeps products whose class inId starts with the inId of class ParID, so subclasses
            // under that class are included. For example, a parent inId of "01" matches classes
            // "01" and "0103".
            if (dicWhere.TryGetValue("ParID", out ParID) && !string.IsNullOrWhiteSpace(ParID))
            {
                db.AddInParam("ParID", ParID);

                // This filter uses alias c, which the query in GetRaldalinProductRelations joins
                // to AA_InventoryClass.
                stringBuilder.Append(" and left(c.inId,(select len(inId) from AA_InventoryClass where id=@ParID))=(select inId from AA_InventoryClass where id=@ParID)");
            }

            // Each fragment begins with " and ", so callers can append the result directly after
            // an existing WHERE condition.
            return stringBuilder.ToString();
        }

        /// <summary>
        /// 返回SkuID对应的ERP商品ID
        /// </summary>
        /// <param name="skuID">SkuID</param>
        /// <returns>-2导入商品ike不存在</returns>
        public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopID, string skuID, string ownerId)
        {
            // All three values are bound as parameters and must match a single relation row;
            // top(1) picks one row if several match.
            db.AddInParam("EcShopSkuID", skuID);
            db.AddInParam("OwnerID", ownerId);
            db.AddInParam("shopID", shopID);

            string result;

            string sql = string.Format(@"select cpbh from cp where cpbh in (select top(1) ErpProductID from {0}RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopID=@shopID)", RALDALIN_SYS_DATA_TABLE_NAME);

            string str = db.GetString(sql);

            // "-2" means either that no link exists for this SKU, owner and shop, or that the
            // linked ERP product is no longer in cp; callers cannot tell these two cases apart.
            if (string.IsNullOrEmpty(str))
            {
                result = "-2";
            }
            else
            {
                result = str;
            }

            return result;
        }

        /// <summary>
        /// 删除无效商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            // Deletes this shop's links whose ErpProductID has no matching cp row; links whose
            // product still exists are kept, whatever its sfyx value.
            string sql = string.Format(@"delete {0}RaldalinProductRelations where ID in 
                                         (select qp.ID from {0}RaldalinProductRelations qp left join cp p on p.cpbh=qp.ErpProductID
                                          where p.cpbh is null) and shopId=" + shopId, RALDALIN_SYS_DATA_TABLE_NAME);
            db.ExecSQL(sql);
        }

        /// <summary>
        /// 商品单品可对接列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpProductNo"></param>
        /// <param name="ErpProductName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            #region 查询sql

            // The page size is set before the query is built, so the later GetResultToTable call
            // pages with the caller's value.
            db.PageSize = pageSize;
            // Starts from existing links and joins cp, so only products that already have a
            // relation row can be listed here.
            db.AddSelect("raldalin_sys_data..RaldalinProductRelations qp LEFT JOIN cp p on p.cpbh=qp.ErpProductID and qp.shopID=" + shopID, "qp.ErpProductID");

            // Drops links whose ERP product no longer exists, leaving products that are linked and
            // still present.
            db.AddFilter(@"p.cpbh is not null");
            db.ColumnNames = @"p.cpbh as ErpProductID,p.cpbh as ErpProductNo,p.cpmc as ErpProductName ";

            // Each text box filter is a LIKE condition on the ERP number or name; how blank input
            // is handled is decided by AddWhereByTextBox.
            db.AddWhereByTextBox("p.cpbh", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.cpmc", ErpProductName, QueryOperator.Like);

            #endregion

            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 商品单品不可对接列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig">配置</param>
        /// <param name="ErpProductNo"></param>
        /// <param name="ErpProductName"></param>
        /// <param name="ReasonType">原因类型</param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            #region 查询sql

            db.PageSize = pageSize;

            // Combines every reason a product is not synced into one derived table y, with a
            // Reason code: 1 new, 2 changed, 3 deleted, 4 duplicate number, 6 to 8 failed add,
            // update or delete (RaldalinProductFail state 1, 2, 3). Reason 5 is not produced. A
            // product with a failure row of the matching state moves from reason 1, 2 or 3 into
            // reason 6, 7 or 8. Numbers that occur more than once among sfyx='1' rows are left out
            // of reasons 1 and 2 and listed once under reason 4. The format arguments below fill
            // {0} to {20} by position, so any edit must keep their order.
            string fromSql = string.Format(@"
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
            RALDALIN_SYS_DATA_TABLE_NAME, shopID,
            RALDALIN_SYS_DATA_TABLE_NAME, shopID,
            RALDALIN_SYS_DATA_TABLE_NAME, shopID,
            RALDALIN_SYS_DATA_TABLE_NAME, shopID,
            RALDALIN_SYS_DATA_TABLE_NAME, shopID,
            RALDALIN_SYS_DATA_TABLE_NAME, shopID,
            shopID,
            RALDALIN_SYS_DATA_TABLE_NAME, shopID,
            RALDALIN_SYS_DATA_TABLE_NAME, shopID,
            RALDALIN_SYS_DATA_TABLE_NAME, RALDALIN_SYS_DATA_TABLE_NAME, shopID, shopID);

            // Sorting and paging use the ErpProductID of the combined set, so a product that
            // appears under two reasons takes up two rows.
            db.AddSelect(fromSql, "y.ErpProductID");

            // ReasonType limits the result to the given Reason codes through an IN condition on
            // y.Reason.
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);

            #endregion

            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 获取需要添加(ERP)的商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="shopID"></param>
        /// <param name="top"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // A top of 0 means no row limit; for example, top = 50 yields "select top 50 ..." and
            // 0 leaves the select unlimited.
            string _top = ""; ;
            if (top != 0)
            {
                _top = "top " + top;
            }

            // Uses the same selection as reason 1 in GetProductCanNot: valid products with no link
            // and no add failure, and not duplicated by number. bigUnit1 to 3 are the first,
            // second and third non-main units of the product's unit group ordered by id, reached
            // by skipping the top 1 and top 2 ids. Their rates default to 0 when no unit price row
            // exists. The price columns use PriceTypeTest expressions, wrapped so that NULL
            // becomes 0 money.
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
                ",
                _top,
                 PriceTypeTest[raldalinConfig.PriceType],
                 PriceTypeTest[raldalinConfig.CostPriceType],
                 PriceTypeTest[raldalinConfig.MktPriceType],
                 RALDALIN_SYS_DATA_TABLE_NAME,
                 shopID,
                 RALDALIN_SYS_DATA_TABLE_NAME,
                 shopID);
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        /// <summary>
        /// 获取需要更新(ERP)的商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="shopID"></param>
        /// <param name="top"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // Same row limit rule as GetAddProduct: 0 means all qualifying rows.
            string _top = ""; ;
            if (top != 0)
            {
                _top = "top " + top;
            }

            // Selects linked valid products with no update failure whose number, name, price or
            // cost price differs from the stored link; it also returns the shop product and SKU
            // ids needed to update the shop. Prices are taken raw, without ISNULL, so under SQL
            // comparison rules a NULL on either side of a price comparison never counts as a
            // change. {8} and {9} repeat the price and cost expressions for that comparison.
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
           -- and p.cpmc not in (select name from cp p where sfyx='1' GROUP BY p.cpmc HAVING count(1)>1)",
                _top,
                 PriceTypeTest[raldalinConfig.PriceType],
                 PriceTypeTest[raldalinConfig.CostPriceType],
                 PriceTypeTest[raldalinConfig.MktPriceType],
                 RALDALIN_SYS_DATA_TABLE_NAME,
                 shopID,
                 RALDALIN_SYS_DATA_TABLE_NAME,
                 shopID,
                 PriceTypeTest[raldalinConfig.PriceType],
                 PriceTypeTest[raldalinConfig.CostPriceType]);
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        /// <summary>
        /// 获取需要删除(ERP)的商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="top"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            // Same row limit rule as the add and update queries.
            string _top = ""; ;
            if (top != 0)
            {
                _top = "top " + top;
            }
            // Lists this shop's links whose ERP product no longer exists and that have no delete
            // failure (state 3); this is the same set as reason 3 in GetProductCanNot.
            string sql = string.Format(@"select {0} qp.ErpProductID,qp.EcShopProductID,qp.EcShopSkuID,'3' as Reason
            from {1}RaldalinProductRelations qp LEFT JOIN cp p on qp.ErpProductID=p.cpbh and qp.shopID={2}
            left join {3}raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={4} and qpf.state=3
            where p.cpbh is NULL and qpf.ErpProductID is null and qp.shopID={5} ",
                _top, RALDALIN_SYS_DATA_TABLE_NAME, shopID, RALDALIN_SYS_DATA_TABLE_NAME, shopID, shopID);
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        /// <summary>
        /// 价格类型
        /// </summary>
        private Dictionary<int, string> _priceTypeTest;

        /// <summary>
        /// 获取价格类型
        /// </summary>
        /// <returns></returns>
        public override Dictionary<int, string> GetPriceTypeTest()
        {
            // Returns the cached dictionary itself, so any change a caller makes to it also
            // affects the SQL built by this instance.
            return PriceTypeTest;
        }

        /// <summary>
        /// Maps a configured price type to a SQL column expression. The expressions use aliases p
        /// and pp, so they only work inside queries that join AA_InventoryPrice as pp. Only keys 0
        /// and 2 to 6 exist; any other configured type makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        protected Dictionary<int, string> PriceTypeTest
        {
            get
            {
                // Built on first access and then reused for the lifetime of this instance.
                if (_priceTypeTest == null)
                {
                    _priceTypeTest = new Dictionary<int, string>
                    { 
                    {0,"pp.retailPriceNew"},//页面传:0零售价\\1折后批价\2成本价\\3批价级别1(现价)\4批价级别2\5批价级别3\6批价级别4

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

        /// <summary>
        /// 获取指定shopId下的所有EcShopSkuId
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<int> GetAllEcShopSkuId(IDataBase db, int shopId)
        {
            // Returns each SKU id once, however many relation rows share it.
            string sql = string.Format("select distinct EcShopSkuID from {0}RaldalinProductRelations where shopId={1};", RALDALIN_SYS_DATA_TABLE_NAME, shopId);;
            var dt = db.GetDataTable(sql);
            return dt.ToIntList();
        }

        /// <summary>
        /// 重置指定shopId下的基础商品信息(本系统维护的关联商品表)是否远程(电商平台)已经删除字段为默认未删除
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override bool ResetAllIsEcDeleteRaldalinProductRelation(IDataBase db, int shopId)
        {
            // Only rows with IsEcDelete=1 are changed; the return value is whatever ExecSQL
            // reports.
            string sql = string.Format("update {0}RaldalinProductRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", RALDALIN_SYS_DATA_TABLE_NAME, shopId);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 逻辑删除指定平台商品的基础商品信息(本系统维护的关联商品表)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="skuIdList"></param>
        /// <returns></returns>
        public override bool LogicDeleteRaldalinProductRelationByEcShopSkuId(IDataBase db, int shopId, List<int> skuIdList)
        {
            // A null or empty list returns false without touching the database, so existing flags
            // are left unchanged.
            if (skuIdList == null || !skuIdList.Any())
            {
                return false;
            }

            // After zeros are removed the list may be empty; then false comes back before the reset.
            bool flag = false;

            //去掉skuId为0的,因为有的商品只有一个规格且skuId是0,如果进行删除,就出现在平台删掉所有数据的情况
            skuIdList.RemoveAll(i => i == 0);

            //去重
            skuIdList = skuIdList.Distinct().ToList();
            // Removing zeros also mutates the list the caller passed in, because RemoveAll ran on
            // it before it was replaced by the distinct copy.
            if (!skuIdList.Any())
            {
                return false;
            }

            // The flags for the whole shop are cleared first, so afterwards only the SKUs in this
            // call remain marked; the result of the reset is not checked.
            this.ResetAllIsEcDeleteRaldalinProductRelation(db, shopId);

            //少于100,正常执行
            if (skuIdList.Count < 100)
            {
                // Fewer than 100 ids fit in a single UPDATE with one IN list.
                string sql = string.Format("update {0}RaldalinProductRelations set IsEcDelete=1 where ShopId={1} and EcShopSkuID in ({2});", 
                    RALDALIN_SYS_DATA_TABLE_NAME, shopId, skuIdList.ToJoinString(','));
                flag = db.ExecSQL(sql);
            }
            else
            {
                // For 100 or more ids, one UPDATE per block of 100 is collected into a single
                // batch, keeping each IN list at 100 ids or fewer.
                StringBuilder sb = new StringBuilder(1000);
                int i = 1;
                const int size = 100;
                while (true)
                {
                    // Page i covers ids (i-1)*100 to i*100-1; with 250 ids, pages 1 to 3 take 100,
                    // 100 and 50, and page 4 is empty.
                    var subSkuIdList = skuIdList.Skip((i-1)*size).Take(size)?.ToList();
                    // The loop ends at the first empty page, so exactly ceil(count/100) statements
                    // are appended.
                    if (subSkuIdList == null || !subSkuIdList.Any())
                    {
                        break;
                    }
                    sb.Append(string.Format("update {0}RaldalinProductRelations set IsEcDelete=1 where ShopId={1} and EcShopSkuID in ({2});", 
                        RALDALIN_SYS_DATA_TABLE_NAME, shopId, subSkuIdList.ToJoinString(',')));
                    i++;
                }
                // All the statements run in one ExecSQL call, so the flag reflects the batch as a
                // whole rather than each block.
                flag = db.ExecSQL(sql: sb.ToString());
            }
            
            // True only if the marking statement or batch reports success; a false result may
            // still follow a completed reset.
            return flag;
        }

        #endregion
    }
}

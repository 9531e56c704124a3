/*
 * Maps ERP items in jrjp_item to e-commerce shop SKUs through the RaldalinProductRelations table
 * and works out which items still need adding, updating or deleting on the shop side. Every query
 * is built on the IDataBase instance passed in: parameters, filters and the select source are
 * registered on db first, and then GetResultToTable or GetEntityList runs the statement. The
 * paging overloads hand counts back through QueryPageParam or out parameters. The add, update and
 * delete lists leave out items that already have a failure row in RaldalinProductFail in the
 * matching state, and GetProductCanNot reports those items instead. Price columns are chosen per
 * shop configuration through the PriceTypeTest lookup, whose values are spliced straight into the
 * SQL text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
namespace RALDALIN.Client.Business.Sync.ERP.Version.JRSPRJ.Base
{
    /// <summary>
    /// 接口基础
    /// 可继承此类进行二次开发
    /// 不要删除未重载的方法，保持接口不变
    /// </summary>
    public class Product : ERP.Interface.IProduct
    {
        /// <summary>
        /// Backing store for PriceTypeTest. It stays null until that property is first read and
        /// then holds the same dictionary for the life of the instance.
        /// </summary>
        private Dictionary<int, string> _priceTypeTest;

        /// <summary>
        /// 接口基础
        /// 可继承此类进行二次开发
        /// 不要删除未重载的方法，保持接口不变
        /// </summary>
        #region 商品
        /// <summary>
        /// 当发现已有对应关系的商品出现时间戳发生变化时 返回此商品的时间戳
        /// 若不进行重载 则苹果代仓对接时 无法进行变更商品信息
        /// 否则返回得时间戳 会逐步取代掉 mmiv_status 中的 db 做为后续的更新时间戳
        /// 在更新批次组时 永远使用 mmiv_status 中的 batch_update 时间戳
        /// </summary>
        /// <param name="db"></param>
        /// <returns>返回此商品的时间戳 mmiv_upd_gidtm</returns>
        public override string GetDBTS(IDataBase db)
        {
            // This base implementation always returns null and reads nothing from db.
            return null;
        }
        /// <summary>
        /// 根据商品编号或名称获取商品关系
        /// </summary>
        /// <param name="ecShopSkuNo">商品编号或名称</param>
        /// <param name="shopId">店铺ID</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            // The LEFT JOIN keeps every item, so an item with no relation for this shop still
            // matches on code or name, with its qp columns null. The shop filter sits in the join
            // condition, which means relations belonging to other shops never attach.
            string selecttable = "jrjp_item p LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on p.cInvCode=qp.ErpProductID and qp.shopID=" + shopId.ToString();
            // Only page 1 is fetched below, so this caps the result at ten rows.
            db.PageSize = 10;
            db.AddSelect(selecttable, "p.cInvCode");
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.cInvCode as ErpProductID,
            p.cInvCode as ErpProductNo,p.cInvName as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName,qp.IsEcDelete ";
            db.AddInParam("EcShopSkuNo", ecShopSkuNo);
            // This is an exact match, not LIKE. The one parameter is compared with the item code,
            // the item name, the shop SKU number and the shop SKU name.
            db.AddFilter("(p.cInvCode = @EcShopSkuNo or p.cInvName = @EcShopSkuNo or qp.EcShopSkuNo = @EcShopSkuNo or qp.EcShopSkuName = @EcShopSkuNo)");
            var toRowCount = 0;
            var toPageCount = 0;
            // The row and page counts are discarded, because callers of this overload get only the
            // first ten matches.
            return db.GetResultToTable(1, out toRowCount, out toPageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 获取关系管理商品列表list
        /// </summary>
        /// <param name="EcShopSkuNo">商品货号或商品名称</param>
        /// <param name="RelationsType">关系类型：1.已维护 2. 未维护</param>
        /// <param name="pageCurrent">查询页</param>
        /// <param name="pageSzie">页数</param>
        /// <param name="rowCount">总数out</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // These two keys are the ones GetProductWhereByDicWhere looks up. An empty or
            // whitespace value for either key adds no condition.
            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            dicWhere.Add("EcShopSkuNo", EcShopSkuNo);
            dicWhere.Add("RelationsType", RelationsType);
            QueryPageParam param = new QueryPageParam()
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere
            };
            // The paging overload writes the total back into param.rowCount, so the count can only
            // be read after this call returns.
            List<RaldalinProductRelations> resList = GetRaldalinProductRelations(db, param);
            rowCount = param.rowCount;
            return resList;
        }
        /// <summary>
        /// 分页获取商品关系列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            string whereStr = GetProductWhereByDicWhere(db, query.dicWhere);

            // The "where 1=1" base lets each fragment from GetProductWhereByDicWhere start with "
            // and". With no filters it becomes "where 1=1", which returns every item with or
            // without a relation.
            string filterStr = string.Format(@"select
                                qp.ID,
                                qp.EcShopProductID,
                                qp.EcShopSkuID,
                                qp.EcShopSkuNo,
                                qp.EcShopSkuName,
                                qp.EcShopSpecification,
                                p.cInvCode as ErpProductID,
                                p.cInvCode as ErpProductNo,
                                p.cInvName as ErpProductName,
                                qp.CreateTime,
                                qp.OwnerID,
                                qp.OwnerNo,
                                qp.OwnerName,
                                qp.IsEcDelete
                            from jrjp_item p 
                            -- inner join AA_InventoryClass c on p.idinventoryclass=c.id
                            LEFT JOIN {0}RaldalinProductRelations qp on p.cInvCode=qp.ErpProductID and qp.shopID={1}
                            where 1=1 {2}"
                           , RaldalinDBConfig.DBPrefix, query.shopId, whereStr);
            // The query is wrapped as derived table y, so the paging in db works on the aliased
            // columns, with y.ErpProductID given as the key column.
            db.AddSelect("(" + filterStr + ")y", "y.ErpProductID");

            db.PageSize = query.pageSize;
            int toRowCount;
            int toPageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out toRowCount, out toPageCount);
            // The counts go back into the caller's query object. That is how the three-argument
            // overload above gets rowCount.
            query.rowCount = toRowCount;
            query.pageCount = toPageCount;
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// 根据QueryPageParam参数获取条件where查询语句
        /// </summary>
        /// <param name="query">自定义查询条件</param>
        /// <returns></returns>
        protected string GetProductWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary adds no filter and registers no parameters. Any other
            // keys, besides the three read below, are ignored.
            if (dicWhere == null || !dicWhere.Any()) { return string.Empty; };
            string sku = null;
            string relationsType = null;
            string itemClassId = null;
            StringBuilder whereStr = new StringBuilder();
            if (dicWhere.TryGetValue("EcShopSkuNo", out sku) && !string.IsNullOrWhiteSpace(sku))
            {
                // The value is wrapped in % for a contains match. For example, sku "ab" becomes
                // "%ab%", which matches a code such as "xaby". The one parameter serves all four
                // LIKE tests.
                db.AddInParam("EcShopSkuNo", "%" + sku + "%");
                //商品编码、商品名称、商城商品编码、商城商品名称
                whereStr.Append(" and (p.cInvCode like @EcShopSkuNo or p.cInvName like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }
            if (dicWhere.TryGetValue("RelationsType", out relationsType) && !string.IsNullOrWhiteSpace(relationsType))
            {
                // "1" keeps only items that already have a relation for the shop, and "2" keeps
                // only items that do not. Any other value adds nothing.
                switch (relationsType)
                {
                    case "1":
                        whereStr.Append(" and qp.ID is not null"); break;
                    case "2":
                        whereStr.Append(" and qp.ID is null"); break;
                    default: break;
                }
            }
            if (dicWhere.TryGetValue("ParID", out itemClassId) && !string.IsNullOrWhiteSpace(itemClassId))
            {
                db.AddInParam("ParID", itemClassId);
                // This matches the class given by ParID and all of its descendants by inId prefix.
                // If class ParID has inId "0102" (length 4) and the item's class has inId
                // "010203", the first 4 characters match and the item is kept.
                whereStr.Append(" and exists (select 1 from AA_InventoryClass c where c.id=p.idinventoryclass and left(c.inId,(select len(inId) from AA_InventoryClass where id=@ParID))=(select inId from AA_InventoryClass where id=@ParID))");
            }
            return whereStr.ToString();
        }

        /// <summary>
        /// 根据商城商品skuId 获取对应商品的标识，若没有找到 则返回新增
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="shopID">店铺ID</param>
        /// <param name="skuID">EC商品ID</param>
        /// <param name="ownerId">货主ID</param>
        /// <returns>EC和仓储的关系</returns>
        public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopID, string skuID, string ownerId)
        {
            db.AddInParam("EcShopSkuID", skuID);
            db.AddInParam("OwnerID", ownerId);
            db.AddInParam("shopID", shopID);
            // The inner query takes the first relation for this SKU, owner and shop. The outer
            // query then confirms that its ErpProductID still exists in jrjp_item, so a relation
            // whose item was removed yields no value.
            string sDoSkuSql = "select cInvCode from jrjp_item where cInvCode in (select top(1) ErpProductID from raldalin_sys_data..RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopID=@shopID)";
            string productId = db.GetString(sDoSkuSql);
            // "-2" is returned when no relation exists or its item is gone. Otherwise the result
            // is the item's cInvCode.
            if (string.IsNullOrEmpty(productId))
                return "-2";
            else
                return productId;
        }
        #endregion
        #region 商品匹配
        /// <summary>
        /// 删除仓储级别不存在的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            // This removes this shop's relations whose ErpProductID no longer has a row in
            // jrjp_item. Relations of other shops are left untouched by the shopId condition.
            string sql = "delete raldalin_sys_data..RaldalinProductRelations where ID in " +
                                         "(select qp.ID from raldalin_sys_data..RaldalinProductRelations qp left join jrjp_item p on p.cInvCode=qp.ErpProductID " +
                                          "where p.cInvCode is null) and shopId=" + shopId.ToString();
            db.ExecSQL(sql);
        }
        /// <summary>
        /// 获取可以关联的商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpProduceNo"></param>
        /// <param name="ErpProductName"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            // The shop condition sits in the join, so relations from other shops get a null p and
            // are dropped by the filter below. Only this shop's relations whose item still exists
            // remain.
            string selecttable = "raldalin_sys_data..RaldalinProductRelations qp LEFT JOIN jrjp_item p on p.cInvCode=qp.ErpProductID and qp.shopID=" + shopID.ToString();
            db.AddSelect(selecttable, "qp.ErpProductID");
            db.AddFilter("p.cInvCode is not null");//筛选出属于当前商家的ERP商品

            // Only the item columns are selected. The relation's shop fields are not returned by
            // this query.
            db.ColumnNames = @"p.cInvCode as ErpProductID,p.cInvCode as ErpProductNo,p.cInvName as ErpProductName ";
            db.AddWhereByTextBox("p.cInvCode", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.cInvName", ErpProductName, QueryOperator.Like);
            int tocPageCount = 0;
            // rowCount is passed straight through as the out parameter, so it carries the total
            // reported by the paging query.
            return db.GetResultToTable(pageCurrent, out rowCount, out tocPageCount).ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// 获取不可以关联的商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="ErpProductNo"></param>
        /// <param name="ErpProductName"></param>
        /// <param name="ReasonType"></param>
        /// <param name="shopId"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;

            // The union assigns a Reason code per row. 1: the item has no relation and no state-1
            // failure. 2: the item is related but its code or name differs from the stored
            // ErpProductNo or ErpProductName. 3: the relation's item is gone and there is no
            // state-3 failure. 4: cInvCode appears more than once. 6, 7 and 8: failure rows in
            // states 1, 2 and 3, with their stored message. Items with duplicated codes are left
            // out of reasons 1 and 2.
            string from = string.Format(@"
            (--新增
            select p.cInvCode as ErpProductID,p.cInvCode as ErpProductNo,p.cInvName as ErpProductName,1 as Reason,'新增' as message
            from jrjp_item p LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.cInvCode and qp.shopID={1}
            left join {2}RaldalinProductFail qpf on qpf.ErpProductID=p.cInvCode and qpf.shopID={3} and qpf.state=1
            left join AA_InventoryPrice pp on pp.idinventory=p.cInvCode and pp.idunit=p.idunit
            where 1=1 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
            and p.cInvCode not in (select p.cInvCode from jrjp_item p where 1=1 GROUP BY p.cInvCode HAVING count(1)>1)
           -- and p.cInvName not in (select name from jrjp_item p where 1=1 GROUP BY p.cInvName HAVING count(1)>1)
            union ALL--修改
            select p.cInvCode as ErpProductID,p.cInvCode as ErpProductNo,p.cInvName as ErpProductName,2 as Reason,'修改' as message
            from jrjp_item p LEFT JOIN {4}RaldalinProductRelations qp on qp.ErpProductID=p.cInvCode and qp.shopID={5}
            left join {6}RaldalinProductFail qpf on qpf.ErpProductID=p.cInvCode and qpf.shopID={7} and qpf.state=2
            left join AA_InventoryPrice pp on pp.idinventory=p.cInvCode and pp.idunit=p.idunit
            where 1=1 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
            and (p.cInvCode!=qp.ErpProductNo or p.cInvName!=qp.ErpProductName) 
            and p.cInvCode not in (select p.cInvCode from jrjp_item p where 1=1 GROUP BY p.cInvCode HAVING count(1)>1)
           -- and p.cInvName not in (select name from jrjp_item p where 1=1 GROUP BY p.cInvName HAVING count(1)>1)
            union all--删除
            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
            from {8}RaldalinProductRelations qp LEFT JOIN jrjp_item p on qp.ErpProductID=p.cInvCode and qp.shopID={9} 
            left join {10}raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={11} and qpf.state=3
            where p.cInvCode is NULL and qpf.ErpProductID is null and qp.shopID={12}
            UNION all--编号重复
            select (select top 1 p1.cInvCode from jrjp_item p1 where p1.cInvCode=p.cInvCode) as ErpProductID,
            p.cInvCode as ErpProductNo,
            (select top 1 p1.cInvName from jrjp_item p1 where p1.cInvCode=p.cInvCode) as ErpProductName,
            4 as Reason,'编号重复' as message
                from jrjp_item p 
            where 1=1 GROUP BY p.cInvCode HAVING count(1)>1
/*
            UNION all--名称重复
            select (select top 1 p1.cInvCode from jrjp_item p1 where p1.cInvName=p.cInvName) as ErpProductID,
            (select top 1 p1.cInvCode from jrjp_item p1 where p1.cInvName=p.cInvName) as ErpProductNo,
            p.cInvName as ErpProductName,
            5 as Reason,'名称重复' as message
                from jrjp_item p 
            where 1=1 GROUP BY p.cInvName HAVING count(1)>1
*/
            union all --新增失败
            select p.cInvCode as ErpProductID,p.cInvCode as ErpProductNo, p.cInvName as ErpProductName,6 as Reason ,qpf.message 
            from {13}RaldalinProductFail qpf
            LEFT JOIN jrjp_item p on p.cInvCode=qpf.ErpProductID 
            where qpf.ShopID={14} and qpf.state=1
            union all --修改失败
            select p.cInvCode as ErpProductID,p.cInvCode as ErpProductNo, p.cInvName as ErpProductName,7 as Reason ,qpf.message 
            from {15}RaldalinProductFail qpf
            LEFT JOIN jrjp_item p on p.cInvCode=qpf.ErpProductID 
            where qpf.ShopID={16} and qpf.state=2
            union all --删除失败
            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
            from {17}RaldalinProductFail qpf
            LEFT JOIN {18}RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={19}
            where qpf.ShopID={20} and qpf.state=3) y", RaldalinDBConfig.DBPrefix, shopID, RaldalinDBConfig.DBPrefix, shopID, RaldalinDBConfig.DBPrefix, shopID, RaldalinDBConfig.DBPrefix, shopID, RaldalinDBConfig.DBPrefix, shopID, RaldalinDBConfig.DBPrefix, shopID, shopID, RaldalinDBConfig.DBPrefix, shopID, RaldalinDBConfig.DBPrefix, shopID, RaldalinDBConfig.DBPrefix, RaldalinDBConfig.DBPrefix, shopID, shopID);
            // The 21 format arguments map by position to placeholders {0} to {20}, mixing DBPrefix
            // and shopID. Changing one branch means recounting the whole list.
            db.AddSelect(from, "y.ErpProductID");
            // This restricts the union to the reason codes given in ReasonType before the code and
            // name filters apply.
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
            int tocPageCount = 0;
            return db.GetResultToTable(pageCurrent, out rowCount, out tocPageCount).ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// 获取商品的新增信息列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="shopID"></param>
        /// <param name="top">限制条数</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // With top 0 no limit is inserted. For example, top 50 gives "select top 50 ...".
            string stop = "";
            if (top != 0)
            {
                stop = "top " + top;
            }
            //商品定价=retailPriceNew 商品成本价=invsCost 商品市场价=invsCost1
            string sDoSQL = string.Format(@"select {0} p.cInvCode as ErpProductID,p.cInvCode as ErpProductNo,p.cInvName as ErpProductName,'' as barCode,p.specification as modelType,
                (SELECT c.name FROM AA_Unit c where c.id=p.idunit) as unit,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) as bigUnit1,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.cInvCode where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id),0) as UnitRate1,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 1 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id) as bigUnit2,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.cInvCode where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 1 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id),0) as UnitRate2,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 2 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id) as bigUnit3,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.cInvCode where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 2 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id),0) as UnitRate3,
                ISNULL({1},0) as Price, 
                ISNULL({2},0) as CostPrice,
                ISNULL({3},0) as mktPrice,
                '1' as Reason
                from jrjp_item p LEFT JOIN {4}RaldalinProductRelations qp on qp.ErpProductID=p.cInvCode and qp.shopID={5}
                left join {6}RaldalinProductFail qpf on qpf.ErpProductID=p.cInvCode and qpf.shopID={7} and qpf.state=1
                left join AA_InventoryPrice pp on pp.idinventory=p.cInvCode and pp.idunit=p.idunit
                where 1=1 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                and p.cInvCode not in (select p.cInvCode from jrjp_item p where 1=1 GROUP BY p.cInvCode HAVING count(1)>1)
               -- and p.cInvName not in (select name from jrjp_item p where 1=1 GROUP BY p.cInvName HAVING count(1)>1)
                ", stop, PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.CostPriceType], PriceTypeTest[raldalinConfig.MktPriceType], RaldalinDBConfig.DBPrefix, shopID, RaldalinDBConfig.DBPrefix, shopID);
            return db.GetEntityList<RaldalinProductRelations>(sDoSQL);
        }

        /// <summary>
        /// 获取商品的修改信息列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="shopID"></param>
        /// <param name="top">限制条数</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            string stop = "";
            if (top != 0)
            {
                stop = "top " + top;
            }
            // The rows are related items without a state-2 failure whose code or name differs from
            // the stored value, or whose Price or CostPrice expression differs from qp.Price or
            // qp.CostPrice. mktPrice is not compared. Placeholders {8} and {9} repeat the
            // expressions in {1} and {2}. Unlike GetAddProduct, the price columns are not wrapped
            // in ISNULL.
            string sDoSql = string.Format(@"select {0} qp.EcShopProductID,qp.EcShopSkuID,p.cInvCode as ErpProductID,p.cInvCode as ErpProductNo,p.cInvName as ErpProductName,'' as barCode,p.specification as modelType,
                (SELECT c.name FROM AA_Unit c where c.id=p.idunit) as unit,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) as bigUnit1,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.cInvCode where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id),0) as UnitRate1,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 1 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id) as bigUnit2,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.cInvCode where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 1 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id),0) as UnitRate2,
                (select top 1 c.name from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 2 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id) as bigUnit3,
                ISNULL((select top 1 up.rateOfExchange from AA_Unit c inner join AA_InventoryUnitPrice up on c.id=up.idunit and up.idinventory=p.cInvCode where isMainUnit!=1 and c.idunitgroup=p.idunitgroup and c.id not in(
                select top 2 c.id from AA_Unit c where isMainUnit!=1 and c.idunitgroup=p.idunitgroup order by c.id) order by c.id),0) as UnitRate3,
                {1} as Price,
                {2} as CostPrice,
                {3} as mktPrice,
                '2' as Reason
            from jrjp_item p 
            LEFT JOIN {4}RaldalinProductRelations qp on qp.ErpProductID=p.cInvCode and qp.shopID={5}
            left join {6}RaldalinProductFail qpf on qpf.ErpProductID=p.cInvCode and qpf.shopID={7} and qpf.state=2
            left join AA_InventoryPrice pp on pp.idinventory=p.cInvCode and pp.idunit=p.idunit
            where 1=1 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
            and (p.cInvCode!=qp.ErpProductNo or p.cInvName!=qp.ErpProductName 
            or {8}!=qp.Price or {9}!=qp.CostPrice
            ) 
            and p.cInvCode not in (select p.cInvCode from jrjp_item p where 1=1 GROUP BY p.cInvCode HAVING count(1)>1)
           -- and p.cInvName not in (select name from jrjp_item p where 1=1 GROUP BY p.cInvName HAVING count(1)>1)"
            , stop, PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.CostPriceType], PriceTypeTest[raldalinConfig.MktPriceType], RaldalinDBConfig.DBPrefix, shopID, RaldalinDBConfig.DBPrefix, shopID, PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.CostPriceType]);
            return db.GetEntityList<RaldalinProductRelations>(sDoSql);
        }
        /// <summary>
        /// 获取商品的删除信息列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="top">限制条数</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            string stop = "";
            if (top != 0)
            {
                stop = "top " + top;
            }
            // This selects the same rows as reason 3 in GetProductCanNot: relations of this shop
            // whose item is gone and which have no state-3 failure. The EC ids are returned so the
            // shop side can be told which SKUs to remove.
            string sDoSql = string.Format(@"select {0} qp.ErpProductID,qp.EcShopProductID,qp.EcShopSkuID,'3' as Reason
            from {1}RaldalinProductRelations qp LEFT JOIN jrjp_item p on qp.ErpProductID=p.cInvCode and qp.shopID={2}
            left join {3}raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={4} and qpf.state=3
            where p.cInvCode is NULL and qpf.ErpProductID is null and qp.shopID={5} "
            , stop, RaldalinDBConfig.DBPrefix, shopID, RaldalinDBConfig.DBPrefix, shopID, shopID);
            return db.GetEntityList<RaldalinProductRelations>(sDoSql);
        }
        /// <summary>
        /// This returns the cached dictionary itself, not a copy. Changing it changes the SQL built
        /// by later GetAddProduct and GetUpdateProduct calls.
        /// </summary>
        public override Dictionary<int, string> GetPriceTypeTest()
        {
            return PriceTypeTest;
        }
        /// <summary>
        /// These expressions use the aliases p (jrjp_item) and pp (AA_InventoryPrice), so they only
        /// work in queries that define both aliases.
        /// </summary>
        protected Dictionary<int, string> PriceTypeTest
        {
            get
            {
                // The dictionary is built on first access and reused after that.
                if (_priceTypeTest == null)
                {
                    // The keys are PriceType codes from RaldalinConfig, and each value is a column
                    // expression inserted directly into the SQL text. Key 1 is absent.
                    _priceTypeTest = new Dictionary<int, string>()
                    {
                        {0,"pp.retailPriceNew" },
                        {2, "p.invsCost" },
                        {3, "pp.invsCost1Formula" },
                        {4, "pp.invsCost2Formula" },
                        {5, "pp.invsCost3Formula" },
                        {6, "pp.invsCost4Formula" }
                    };
                }
                return _priceTypeTest;
            }
        }
        #endregion


        /// <summary>
        /// 获取当前店铺下匹配成功的所有商品ec sku id
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="shopId">店铺ID</param>
        /// <returns>EC商品SKUID列表</returns>
        public override List<int> GetAllEcShopSkuId(IDataBase db, int shopId)
        {
            //执行sql
            var sDoSql = string.Format("select distinct EcShopSkuID from {0}RaldalinProductRelations where shopId={1};", RaldalinDBConfig.DBPrefix, shopId);
            //获取ec商品列表
            return db.GetDataTable(sDoSql).ToIntList();
        }

        /// <summary>
        /// 重置所有在EC的删除状态
        /// 将所有已匹配的EC商品设置为 未删除状态
        /// </summary>
        /// <param name="db">SQL数据库操作实例</param>
        /// <param name="shopId">店铺ID</param>
        /// <returns>是否执行成功</returns>
        public override bool ResetAllIsEcDeleteRaldalinProductRelation(IDataBase db, int shopId)
        {
            //设置sql
            var sDoSql = string.Format("update {0}RaldalinProductRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", RaldalinDBConfig.DBPrefix, shopId);
            //执行
            return db.ExecSQL(sDoSql);
        }

        /// <summary>
        /// 根据EC商品SkuIDs 对已匹配的商品进行逻辑删除
        /// </summary>
        /// <param name="db">数据库操作实例</param>
        /// <param name="shopId">店铺ID</param>
        /// <param name="skuIdList">商品的平台SKUID列表</param>
        /// <returns>是否执行成功</returns>
        public override bool LogicDeleteRaldalinProductRelationByEcShopSkuId(IDataBase db, int shopId, List<int> skuIdList)
        {
            // A null or empty list returns false without resetting any flags.
            if (skuIdList == null || !skuIdList.Any()) return false;
            var result = false;
            //清洗零值数据
            skuIdList.RemoveAll(i => i == 0);
            //去重
            skuIdList = skuIdList.Distinct().ToList();
            // If only zeros were passed, this returns false and the existing flags stay as they
            // were.
            if (!skuIdList.Any()) return false;
            //重置逻辑删除状态
            ResetAllIsEcDeleteRaldalinProductRelation(db, shopId);

            // Fewer than 100 ids fit in a single IN list, so one statement is enough.
            if (skuIdList.Count < 100)
            {

                //设置sql
                var sDoSql = string.Format("update {0}RaldalinProductRelations set IsEcDelete=1 where ShopId={1} and EcShopSkuID in ({2});"
                                                                           , RaldalinDBConfig.DBPrefix
                                                                           , shopId
                                                                           , skuIdList.ToJoinString(','));
                //执行
                result = db.ExecSQL(sDoSql);
                return result;
            }

            //长度限制
            const int cut = 100;
            // For 250 ids, pages 1 to 3 take ids 0–99, 100–199 and 200–249. Page 4 is empty and
            // ends the loop, leaving three statements.
            var index = 1;
            // This is only the starting capacity of the builder and does not limit how many
            // statements it can hold.
            var str = new StringBuilder(skuIdList.Count / cut + 5);
            while (true)
            {
                var arr = skuIdList.Skip((index - 1) * cut).Take(cut)?.ToList();
                if (arr == null || !arr.Any()) break;
                str.Append(string.Format("update {0}RaldalinProductRelations set IsEcDelete=1 where ShopId={1} and EcShopSkuID in ({2});"
                                                                           , RaldalinDBConfig.DBPrefix
                                                                           , shopId
                                                                           , arr.ToJoinString(',')));
                index++;
            }
            // All the batched updates are sent together in one ExecSQL call, so result reflects
            // that single execution.
            result = db.ExecSQL(str.ToString());
            return result;
        }

    }
}

/*
 * Finds and maintains the per-shop links between ERP product rows in cp and e-shop SKU rows in the
 * RaldalinProductRelations table of the raldalin_sys_data database. Some methods configure the
 * caller's IDataBase paged-query builder (AddSelect, AddFilter, AddInParam, PageSize) and then
 * call GetResultToTable. Others build a full SQL string and run it through GetEntityList,
 * GetDataTable or ExecSQL. Pending sync work comes from comparing the two tables: cp rows with no
 * relation are adds, linked rows whose cp data differs are updates, and relation rows with no cp
 * row are deletes. Products that have a RaldalinProductFail row for the matching state are left
 * out of that work. Price columns are chosen through the PriceTypeTest map using values from
 * RaldalinConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.BSE3.Base
{
    /// <summary>
    /// Per-shop product queries against cp, AA_InventoryClass, AA_Unit, AA_InventoryUnitPrice and
    /// AA_InventoryPrice, joined with the sync tables.
    /// </summary>
    public class Product :ERP.Interface.IProduct
    {
        /// <summary>
        /// The two dots use the database's default schema, so "{0}RaldalinProductRelations"
        /// resolves to raldalin_sys_data..RaldalinProductRelations. Some queries below write the
        /// same prefix inline, so changing the database name means editing those strings as well.
        /// </summary>
        private const string SysDbPrefix = "raldalin_sys_data..";

        #region 价格类型
        /// <summary>
        /// Built on first access to PriceTypeTest and reused for the life of the instance.
        /// </summary>
        private Dictionary<int, string> _priceTypeTest;
        //商品价格与物价表关系
        protected Dictionary<int, string> PriceTypeTest
        {
            get
            {
                if (_priceTypeTest == null)
                {
                    // This maps the price type keys in RaldalinConfig to SQL column expressions; p
                    // is the product table cp and pp is AA_InventoryPrice, so any query using
                    // these must join both aliases. Key 1 is not defined.
                    _priceTypeTest = new Dictionary<int, string>()
                            {
                              {0,"pp.retailPriceNew" } //零售价
                            ,{2 ,"p.invsCost"} //计划价成本价
                            ,{ 3,"pp.invsCost1Formula"} //结算价
                            ,{ 4,"pp.invsCost2Formula"}  //批发价
                            ,{ 5,"pp.invsCost3Formula" }  //团购价
                            ,{ 6,"pp.invsCost4Formula" }  //加盟价
                            };
                }
                return _priceTypeTest;
            }
        }
        #endregion

        /// <summary>
        /// 获取数据库时间戳
        /// </summary>
        /// <returns></returns>
        public override string GetDBTS(IDataBase db)
        {
            // No timestamp is provided here, so callers receive null.
            return null;
        }

        /// <summary>
        /// 获取指定商品
        /// </summary>
        /// <param name="ecShopSkuNo"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db,string ecShopSkuNo, int shopId)
        {
            int totalCountOut, totalPagesOut;
            int pageIndex = 1;
            // Only page 1 of 10 rows is read, so when more than ten cp rows match, the extra rows
            // are dropped without notice.
            db.PageSize = 10;
            db.AddSelect("cp p LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on p.cpbh=qp.ErpProductID and qp.shopID=" + shopId, "p.cpbh");
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.cpbh as ErpProductID,
            p.cpbh as ErpProductNo,p.cpmc as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName,qp.IsEcDelete ";
            // A null argument becomes an empty-string parameter, so the filter below then matches
            // only rows whose compared columns equal ''.
            db.AddInParam("ecShopSkuNo", ecShopSkuNo ?? string.Empty);
            // Exact matches on four columns; the LIKE-based search lives in
            // GetProductWhereByDicWhere. Because qp is left-joined, a cp row with no relation for
            // this shop can still match on p.cpbh or p.cpmc.
            db.AddFilter("(p.cpbh = @ecShopSkuNo or p.cpmc = @ecShopSkuNo or qp.EcShopSkuNo = @ecShopSkuNo or qp.EcShopSkuName = @ecShopSkuNo)");
            return db.GetResultToTable(pageIndex, out totalCountOut, out totalPagesOut).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 获取 已关联或未关联 条件
        /// </summary>
        /// <param name="EcShopSkuNo"></param>
        /// <param name="RelationsType"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db,string EcShopSkuNo,string RelationsType,int shopID, int pageCurrent,int pageSize,out int rowCount)
        {
            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            dicWhere.Add("EcShopSkuNo", EcShopSkuNo);
            dicWhere.Add("RelationsType", RelationsType);
            QueryPageParam query = new QueryPageParam()
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere,
            };
            var list= GetRaldalinProductRelations(db,query);

            // rowCount has to be read after the call, because the QueryPageParam overload writes
            // the total into query.rowCount.
            rowCount = query.rowCount;
            return list;
        }

        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            // This has to run before the query executes, because it registers the @EcShopSkuNo and
            // @ParID parameters on db that the returned fragment refers to.
            string where = this.GetProductWhereByDicWhere(db, query.dicWhere);
            // The where fragment begins with " and", so it is appended straight after sfyx='1'.
            // Alias c is joined here only so that the ParID condition can use it.
            string subSql = string.Format(@"select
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
            SysDbPrefix, query.shopId, where);
            // Wrapping the query as derived table y gives the pager a single source plus the
            // y.ErpProductID column, whatever filters were spliced in.
            db.AddSelect("(" + subSql + ")y", "y.ErpProductID");
            //分页
            db.PageSize = query.pageSize;

            int totalCountOut, totalPagesOut;
            var dbResult = db.GetResultToTable(query.pageIndex, out totalCountOut, out totalPagesOut);
            // Both totals are written back to the caller's query object, which is how the
            // string-based overload returns rowCount.
            query.rowCount = totalCountOut;
            query.pageCount = totalPagesOut;

            var objReturn = dbResult.ToEntitiyList<RaldalinProductRelations>();

            return objReturn;
        }

        /// <summary>
        /// 根据字典条件生成判定where语句
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected string GetProductWhereByDicWhere(  global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db,  Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary adds no conditions. Each of the three keys is optional,
            // and keys not listed here are ignored.
            if (dicWhere == null || dicWhere.Any() == false)
            {
                return string.Empty;
            }
            string ecShopSkuNo, RelationsType,ParID;
            dicWhere.TryGetValue("EcShopSkuNo", out ecShopSkuNo);
            dicWhere.TryGetValue("RelationsType", out RelationsType);
            dicWhere.TryGetValue("ParID", out ParID);

            StringBuilder where = new StringBuilder();

            if (string.IsNullOrWhiteSpace(ecShopSkuNo) == false)
            {
                // The value is wrapped for a substring match. For example, "A12" becomes "%A12%",
                // which matches a cp code "XA123" or a SKU name containing "A12".
                db.AddInParam("EcShopSkuNo", "%" + ecShopSkuNo + "%");
                where.Append(" and (p.cpbh like @EcShopSkuNo or p.cpmc like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }
            if (string.IsNullOrWhiteSpace(RelationsType) == false)
            {
                // "1" keeps only rows that have a relation for this shop, and "2" keeps only
                // unlinked rows. Any other value adds no condition.
                switch (RelationsType)
                {
                    case "1":
                        where.Append(" and qp.ID is not null");
                        break;
                    case "2":
                        where.Append(" and qp.ID is null");
                        break;
                }
            }
            // Keeps classes whose inId starts with the parent's inId. For example, a parent with
            // inId "01" has length 2, so c.inId "0103" gives left(...,2) = "01" and matches. An id
            // that doesn't exist gives NULL on both sides, so no rows pass.
            if (string.IsNullOrWhiteSpace(ParID) == false)
            {
                // This condition refers to alias c, which the subquery in the paged overload joins
                // to AA_InventoryClass.
                db.AddInParam("ParID", ParID);
                where.Append(" and left(c.inId,(select len(inId) from AA_InventoryClass where id=@ParID))=(select inId from AA_InventoryClass where id=@ParID)");
            }

            return where.ToString();
        }

        //获取ERPID(获取渠道的商品skuID 得到ERPCPID)
        public override string GetPtypeTypeIDBySkuID(IDataBase db,int shopID, string skuID, string ownerId)
        {
            db.AddInParam("EcShopSkuID", skuID);
            db.AddInParam("OwnerID", ownerId);
            db.AddInParam("shopID", shopID);
            string resultStr = "";
            // The relation row is looked up by SKU, owner and shop. The outer select on cp then
            // confirms that the linked product still exists.
            string strSql = @"select cpbh from cp where cpbh in (select top(1) ErpProductID from raldalin_sys_data..RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopID=@shopID)";

            string ID = db.GetString(strSql);
            // A missing relation, or a relation pointing at a cp row that no longer exists, both
            // return the text "-2" rather than null.
            if (string.IsNullOrEmpty(ID))
            {
                resultStr = "-2";
            }
            else
            {
                resultStr = ID;
            }
            return resultStr;
        }

        //商品表中不存在的erp商品关联记录
        public override void GetErpDeleteRaldalinProductRelations(IDataBase db,int shopId)
        {
            // The inner select finds relation rows of any shop whose ErpProductID has no cp row.
            // The outer shopId condition limits the delete to the given shop.
            string strSql = @"delete raldalin_sys_data..RaldalinProductRelations where ID in 
                                         (select qp.ID from raldalin_sys_data..RaldalinProductRelations qp left join cp p on p.cpbh=qp.ErpProductID
                                          where p.cpbh is null) and shopId=" + shopId;
            db.ExecSQL(strSql);
        }

        /// <summary>
        /// 获取可建立关系且未关联的商品
        /// </summary>
        /// <param name="ErpProductNo"></param>
        /// <param name="ErpProductName"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db,string ErpProductNo, string ErpProductName, int shopID,int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();

            db.PageSize = pageSize;
            // shopID sits in the join condition, so relation rows of other shops get a NULL p. The
            // filter below then drops them, together with this shop's rows whose product is gone
            // from cp.
            db.AddSelect("raldalin_sys_data..RaldalinProductRelations qp LEFT JOIN cp p on p.cpbh=qp.ErpProductID and qp.shopID=" + shopID, "qp.ErpProductID");
            db.AddFilter("p.cpbh is not null");
            db.ColumnNames = @"p.cpbh as ErpProductID,p.cpbh as ErpProductNo,p.cpmc as ErpProductName ";
            db.AddWhereByTextBox("p.cpbh", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.cpmc", ErpProductName, QueryOperator.Like);
            int totalPagesOut;
            return db.GetResultToTable(pageCurrent, out rowCount, out totalPagesOut).ToEntitiyList<RaldalinProductRelations>();

        }

        /// <summary>
        /// 获取不能建立关系且未关联的商品
        /// string ReasonType 分类(''),编号重复(4)，名称重复(5)，新增失败(6)，修改失败(7)，删除失败(8)
        /// </summary>
        /// <param name="ErpProductNo"></param>
        /// <param name="ErpProductName"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig,string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            // The string.Format below takes 21 arguments that must stay aligned with the
            // placeholders. Even slots 0–10 take SysDbPrefix and odd slots 1–11 take shopID. Slot
            // 12 is shopID, slots 13, 15, 17 and 18 are SysDbPrefix, and slots 14, 16, 19 and 20
            // are shopID.
            db.PageSize = pageSize;

            // The reasons are numbered as follows: 1 to 3 are pending add, update and delete rows,
            // with the same filters as GetAddProduct, GetUpdateProduct and GetDeleteProduct; 4 is
            // a product code used more than once among active products; 6 to 8 are rows in
            // RaldalinProductFail with state 1, 2 or 3. A product already failed in a state is left
            // out of the matching pending reason, so it shows only once, under the failure reason.
            string subsql = string.Format(@"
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
            SysDbPrefix, shopID, SysDbPrefix, shopID, SysDbPrefix, shopID,
            SysDbPrefix, shopID, SysDbPrefix, shopID, SysDbPrefix, shopID, shopID,
            SysDbPrefix, shopID, SysDbPrefix, shopID, SysDbPrefix,
            SysDbPrefix, shopID, shopID);
            // Reason 4 groups cp by cpbh, so a code with three active rows yields one row. Its ID
            // and name are taken from an arbitrary one of those rows through top 1 subqueries.
            db.AddSelect(subsql, "y.ErpProductID");
            // y.Reason is numeric in the subquery, so ReasonType holds the reason numbers
            // described above.
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
            int totalPagesOut;
            return db.GetResultToTable(pageCurrent, out rowCount, out totalPagesOut).ToEntitiyList<RaldalinProductRelations>();

        }

        /// <summary>
        /// 获取新增商品
        /// </summary>
        /// <param name="top">默认0 不为0 表示返回多少行</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // A top of 0 leaves the select unlimited, while 50 inserts "top 50". bigUnit1,
            // bigUnit2 and bigUnit3 are the first, second and third non-main units of the
            // product's unit group in id order; the "not in (top 1/top 2)" clauses skip the
            // earlier ones. For example, non-main ids 5, 7 and 9 map to units 1, 2 and 3. With
            // only one non-main unit, bigUnit2 and bigUnit3 are NULL and their rates fall back to
            // 0.
            string topStr = "";
            if (top != 0)
            {
                topStr = "top " + top;
            }
            //去掉编码重复的信息
            string strSql = string.Format(@"select {0} p.cpbh as ErpProductID,p.cpbh as ErpProductNo,p.cpmc as ErpProductName,'' as barCode,p.specification as modelType,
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
                ", topStr, PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.CostPriceType], PriceTypeTest[raldalinConfig.MktPriceType],
                SysDbPrefix, shopID, SysDbPrefix, shopID);
            // Price, CostPrice and mktPrice are the PriceTypeTest expressions for the configured
            // keys, with NULL turned into 0 and converted to money. A config key missing from the
            // map throws KeyNotFoundException from the dictionary indexer before any SQL runs.
            return db.GetEntityList<RaldalinProductRelations>(strSql);
        }

        /// <summary>
        /// 获取修改商品
        /// </summary>
        /// <param name="top"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            string topStr = "";
            if (top != 0)
            {
                topStr = "top " + top;
            }
            // Uses the same column layout as GetAddProduct, plus the shop-side IDs from the
            // relation row. A linked row is selected when its code, its name, or the Price or
            // CostPrice expression (slots 8 and 9 repeat slots 1 and 2) differs from the values
            // stored in the relation. In SQL, a NULL on either side of a price comparison is not
            // counted as a difference.
            string strSql = string.Format(@"select {0} qp.EcShopProductID,qp.EcShopSkuID,p.cpbh as ErpProductID,p.cpbh as ErpProductNo,p.cpmc as ErpProductName,'' as barCode,p.specification as modelType,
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
           -- and p.cpmc not in (select name from cp p where sfyx='1' GROUP BY p.cpmc HAVING count(1)>1)", topStr, PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.CostPriceType], PriceTypeTest[raldalinConfig.MktPriceType],
            SysDbPrefix, shopID, SysDbPrefix, shopID,
            PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.CostPriceType]);
            // Rows with a state-2 failure for this shop, and codes that appear more than once
            // among sfyx='1' rows, are excluded. This matches reason 2 in GetProductCanNot.
            return db.GetEntityList<RaldalinProductRelations>(strSql);
        }

        /// <summary>
        /// 获取删除商品
        /// </summary>
        /// <param name="top"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            string topStr = "";
            if (top != 0)
            {
                topStr = "top " + top;
            }
            // Returns this shop's relation rows whose ErpProductID has no cp row, skipping rows
            // that already have a state-3 failure. Only relation-side IDs are returned, because
            // there is no cp data left to read.
            string strSql = string.Format(@"select {0} qp.ErpProductID,qp.EcShopProductID,qp.EcShopSkuID,'3' as Reason
            from {1}RaldalinProductRelations qp LEFT JOIN cp p on qp.ErpProductID=p.cpbh and qp.shopID={2}
            left join {3}raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={4} and qpf.state=3
            where p.cpbh is NULL and qpf.ErpProductID is null and qp.shopID={5} ", topStr, SysDbPrefix, shopID,
            SysDbPrefix, shopID, shopID);
            return db.GetEntityList<RaldalinProductRelations>(strSql);
        }

        /// <summary>
        /// 获取价格类型
        /// </summary>
        public override Dictionary<int, string> GetPriceTypeTest()
        {
            // Returns the cached instance itself, so any change a caller makes to the dictionary
            // also changes the SQL built by later add and update queries.
            return PriceTypeTest;
        }

        /// <summary>
        /// 获取未分析spec
        /// </summary>
        public override List<PtypeInfo> GetErpUnAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent,
            int pageSize,
            out int rowCount)
        {
            // Spec analysis is not available for this ERP version; every call throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// 获取已分析解析spec的商品
        /// </summary>
        public override List<PtypeInfo> GetErpAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent, int pageSize,
            out int rowCount)
        {
            // Always throws NotSupportedException, like the other spec methods here.
            throw new NotSupportedException();
        }

        public override QueryListResult<PtypeInfo> GetErpProductSpecList(IDataBase db, QueryPageParam param)
        {
            // No spec list exists here; the call throws before db or param is used.
            throw new NotSupportedException();
        }

        public override List<RaldalinProductRelations> GetErpProductSpecResultListByPrec(IDataBase db,  int shopID, int prec, bool haveSetRelation = false)
        {
            // Throws for every shopID, prec and haveSetRelation value.
            throw new NotSupportedException();
        }
        #region 同步商品与OMS系统
        /// <summary>
        /// 获取某店铺下所有关联商品ID
        /// </summary>
        /// <returns></returns>
        public override List<int> GetAllEcShopSkuId(IDataBase db, int shopId)
        {
            // DISTINCT collapses several relation rows that share one SKU ID into a single entry.
            string sql =string.Format( @"select distinct EcShopSkuID from {0}RaldalinProductRelations where shopId={1};",SysDbPrefix,shopId);

            var tempTable = db.GetDataTable(sql);

            return tempTable.ToIntList();
        }
        /// <summary>
        /// 重置所有是否线上已删除的关联关系
        /// </summary>
        /// <returns></returns>
        public override bool ResetAllIsEcDeleteRaldalinProductRelation(IDataBase db,int shopId)
        {
            // Clears the flag only on this shop's flagged rows; the bool comes straight from
            // ExecSQL.
            string sql = string.Format(@"update {0}RaldalinProductRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;",
                SysDbPrefix, shopId);
            return db.ExecSQL(sql);
        }

       
        /// <summary>
        /// 更新指定skuIds 为删除状态关联关系
        /// </summary>
        /// <param name="skuIdList"></param>
        /// <returns></returns>
        public override bool LogicDeleteRaldalinProductRelationByEcShopSkuId(IDataBase db,int shopId, List<int> skuIdList)
        {
            // A null or empty list returns false before any SQL runs, so nothing is reset.
            if (skuIdList == null || skuIdList.Any() == false) return false;
            bool ret = false;
            // RemoveAll changes the caller's list in place, so zero IDs vanish from it too.
            // Distinct then builds a new local list and leaves the caller's list as it is.
            skuIdList.RemoveAll(i => i == 0);
            skuIdList = skuIdList.Distinct().ToList();
            // When every ID was 0, false is returned before the reset, so existing flags stay as
            // they were.
            if (skuIdList.Any() == false) return false;
            //重置当前店铺的关联关系删除状态
            ResetAllIsEcDeleteRaldalinProductRelation(db, shopId);
            // The reset has already run, so after this method only the IDs passed in remain
            // flagged for the shop. The reset's own result is ignored.
            if (skuIdList.Count < 100)
            {
                string sql = string.Format(@"update {0}RaldalinProductRelations set IsEcDelete=1 where ShopId={1} and EcShopSkuID in ({2});",
                  SysDbPrefix, shopId, skuIdList.ToJoinString(','));
                ret = db.ExecSQL(sql);
            }
            else
            {
                // From 100 IDs upward, one update per batch of 100 is concatenated and sent in a
                // single ExecSQL call. For example, 250 IDs give pages 1 to 3 with 100, 100 and 50
                // IDs, and page 4 is empty, which ends the loop.
                StringBuilder sb = new StringBuilder(1000);
                int currentPageIndex = 1;
                int pageSize = 100;
                while (true)
                {
                    // Skip and Take turn the page number into a slice. Page 3 with size 100 skips
                    // 200 and takes up to 100.
                    var list = skuIdList.Skip((currentPageIndex - 1) * pageSize).Take(pageSize).ToList();
                    if(list==null||list.Any()==false)
                    {
                        break;
                    }
                    sb.Append(string.Format(@"update {0}RaldalinProductRelations set IsEcDelete=1 where ShopId={1} and EcShopSkuID in ({2});",
                  SysDbPrefix, shopId, list.ToJoinString(',')));
             
                  currentPageIndex++;
                }
                ret = db.ExecSQL(sb.ToString());

            }
            // The result reflects only the final ExecSQL call, whether that was the single update
            // or the combined batch.
            return ret;
        }
        #endregion
    }
}

/*
 * Reads and maintains the link between ERP products and shop SKUs, which lives in the
 * RaldalinProductRelations table, and the sync failures recorded in RaldalinProductFail. Selection
 * methods build SQL that joins the ERP product table to these two tables and decide which products
 * to add, update or delete, and why others are held back. Several methods configure the shared
 * IDataBase builder in order (PageSize, AddSelect, filters, columns) and then call
 * GetResultToTable, which pages the result and reports row counts. Price columns are chosen
 * through the lazily built PriceTypeTest map. The remaining methods set or clear the IsEcDelete
 * flag on relation rows for a shop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YY.T1
{
    /// <summary>
    /// 商品相关
    /// </summary>
    public class Product : IProduct
    {
        /// <summary>
        /// Cache behind PriceTypeTest; null until that getter first runs, then reused by every
        /// later lookup.
        /// </summary>
        protected Dictionary<int, string> _priceTypeTest;

        /// <summary>
        /// 获取同步时间
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override string GetDBTS(IDataBase db)
        {
            // Built from the local clock at day precision in yyyy-MM-dd form, so two calls on the
            // same day return equal strings.
            return DateTime.Now.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// 获取要删除的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="top"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            // Empty means no row limit; for example top=50 produces "top 50" right after select.
            string strTop = "";
            if (top != 0)
            {
                strTop = "top " + top.ToString();
            }
            // The shop and s_Syb=1 conditions sit in the ON clause, so a relation counts as
            // deleted when its product is missing or is not s_Syb=1. Relations that already have a
            // state-3 failure record are skipped so they are not retried here. Each row gets
            // Reason '3'.
            string strSql = string.Format(@"select {0} qp.ErpProductID,qp.EcShopProductID,qp.EcShopSkuID,'3' as Reason
            from {1}RaldalinProductRelations qp LEFT JOIN product p on qp.ErpProductID=p.s_ID and qp.shopID={2} and p.s_Syb=1
            left join {3}raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={4} and qpf.state=3
            where p.s_ID is NULL and qpf.ErpProductID is null and qp.shopID={5} ", strTop, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, shopID);
            return db.GetEntityList<RaldalinProductRelations>(strSql);
        }

        /// <summary>
        /// 源数据关系表主动删除关系记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            // Removes this shop's relation rows whose ErpProductID matches no product row at all;
            // unlike GetDeleteProduct there is no s_Syb test, so products that still exist are
            // kept. The subquery spans all shops, and the outer shopId test limits the delete.
            string strSql = @"delete raldalin_sys_data..RaldalinProductRelations where ID in 
                                         (select qp.ID from raldalin_sys_data..RaldalinProductRelations qp left join product p on p.s_ID=qp.ErpProductID
                                          where p.s_ID is null) and shopId=" + shopId.ToString();
            db.ExecSQL(strSql);
        }

        /// <summary>
        /// 获取符合要求的商品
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
            db.PageSize = pageSize;
            // Because the shop test is in the ON clause, relations of other shops join no product;
            // the p.s_ID filter on the next line then drops them, along with relations whose
            // product is gone.
            db.AddSelect(@"raldalin_sys_data..RaldalinProductRelations qp LEFT JOIN product p on p.s_ID=qp.ErpProductID and qp.shopID=" + shopID.ToString(), "qp.ErpProductID");
            db.AddFilter("p.s_ID is not null");
            db.ColumnNames = "p.s_ID as ErpProductID,p.u_Code as ErpProductNo,p.u_Name as ErpProductName ";
            // Code and name filters are contains matches applied through the builder; how an empty
            // text box is handled is left to AddWhereByTextBox.
            db.AddWhereByTextBox("p.u_Code", ErpProductNo, QueryOperator.Contains);
            db.AddWhereByTextBox("p.u_Name", ErpProductName, QueryOperator.Contains);
            int page = 0;
            // Only rowCount is passed back to the caller; the page count out value is discarded.
            return db.GetResultToTable(pageCurrent, out rowCount, out page).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 根据关系表中的SKU（平台）获取ERP上的商品id
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="skuID"></param>
        /// <param name="ownerId"></param>
        /// <returns></returns>
        public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopID, string skuID, string ownerId)
        {
            // The three values are bound as parameters, so the SKU and owner strings never enter
            // the SQL text.
            db.AddInParam("EcShopSkuID", skuID);
            db.AddInParam("OwnerID", ownerId);
            db.AddInParam("shopID", shopID);
            string result;
            // top(1) picks one relation if several share SKU, owner and shop; the outer select
            // then checks that the product still exists.
            string strSql = @"select s_ID from product where s_ID in (select top(1) ErpProductID from raldalin_sys_data..RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopID=@shopID)";

            string SON_ID = db.GetString(strSql);
            if (string.IsNullOrEmpty(SON_ID))
            {
                // "-2" covers both no matching relation and a relation whose product was removed.
                result = "-2";
            }
            else
            {
                result = SON_ID;
            }
            return result;
        }

        /// <summary>
        /// 分页获取货品关系数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="EcShopSkuNo"></param>
        /// <param name="RelationsType">1：关联，2：未关联</param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // These keys are the names GetProductWhereByDicWhere looks for; a different spelling
            // would silently drop the filter.
            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            dicWhere.Add("EcShopSkuNo", EcShopSkuNo);
            dicWhere.Add("RelationsType", RelationsType);

            QueryPageParam q = new QueryPageParam
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere
            };

            var list = GetRaldalinProductRelations(db, q);
            // The query overload writes its counts into the QueryPageParam object, so the total is
            // read back from q after the call.
            rowCount = q.rowCount;
            return list;
        }

        /// <summary>
        /// 分页获取货品关系数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            #region 构造查询条件
            // Runs before the SQL is formatted because it may register @EcShopSkuNo or @ParID on
            // db, and those parameters must exist when GetResultToTable executes.
            string sqlWhere = GetProductWhereByDicWhere(db, query.dicWhere);
            #endregion


            #region 构造查询数据
            // Starts from product, so every s_Syb=1, s_SonCount=0 product appears: once per linked
            // relation of this shop, or once with null qp columns when unlinked. The appended
            // where text uses the p and qp aliases, so it has to go inside this inner query.
            string strSql = string.Format(@"select
                                qp.ID,
                                qp.EcShopProductID,
                                qp.EcShopSkuID,
                                qp.EcShopSkuNo,
                                qp.EcShopSkuName,
                                qp.EcShopSpecification,
                                p.s_ID as ErpProductID,
                                p.u_Code as ErpProductNo,
                                p.u_Name as ErpProductName,
                                qp.CreateTime,
                                qp.OwnerID,
                                qp.OwnerNo,
                                qp.OwnerName,
                                qp.IsEcDelete
                            from product p 
                            LEFT JOIN {0}RaldalinProductRelations qp on p.s_ID=qp.ErpProductID and qp.shopID={1}
                            where s_Syb=1 and s_SonCount=0 {2}", "raldalin_sys_data..", query.shopId, sqlWhere);

            // Wrapping in derived table y lets the builder page over the joined result as if it
            // were a single table.
            db.AddSelect("(" + strSql + ")y", "y.ErpProductID");

            int page = 0;
            db.PageSize = query.pageSize;
            var dt = db.GetResultToTable(query.pageIndex, out int rowCount, out page);
            #endregion

            // Row and page counts are returned through the query object rather than the return
            // value.
            query.rowCount = rowCount;
            query.pageCount = page;
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 根据dicWhere获取商品where条件
        /// </summary>
        /// <returns></returns>
        protected string GetProductWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // Null or empty input adds no conditions. Every fragment below begins with " and ", so
            // the result can follow the fixed where clause directly.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string q1 = null, q2 = null, parCode = null;

            StringBuilder sbWhere = new StringBuilder();
            if (dicWhere.TryGetValue("EcShopSkuNo", out q1) && !string.IsNullOrWhiteSpace(q1))
            {
                // Wrapping in % makes a contains match; one parameter is reused across ERP code,
                // ERP name, shop SKU number and shop SKU name.
                db.AddInParam("EcShopSkuNo", "%" + q1 + "%");
                sbWhere.Append(" and (p.u_Code like @EcShopSkuNo or p.u_Name like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }
            if (dicWhere.TryGetValue("RelationsType", out q2) && !string.IsNullOrWhiteSpace(q2))
            {
                // "1" keeps linked products (a relation row exists) and "2" keeps unlinked ones;
                // any other value adds no condition.
                switch (q2)
                {
                    case "1":
                        sbWhere.Append(" and qp.ID is not null");
                        break;
                    case "2":
                        sbWhere.Append(" and qp.ID is null");
                        break;
                }
            }

            if (dicWhere.TryGetValue("ParID", out parCode) && !string.IsNullOrWhiteSpace(parCode))
            {
                db.AddInParam("ParID", parCode);
                // Prefix match on the parent path: for ParID "0001" the length is 4, giving
                // left(p.s_ParentID,4)=@ParID.
                sbWhere.Append(string.Format(" and left(p.s_ParentID,{0})=@ParID", parCode.Length));
            }

            return sbWhere.ToString();
        }

        /// <summary>
        /// 手动关联的查询
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ecShopSkuNo"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            // Always returns at most the first page of 10 rows; the row and page counts are
            // discarded.
            int rowCount, pageCount;
            int pageCurrent = 1;
            db.PageSize = 10;
            db.AddSelect("product p LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on p.s_ID=qp.ErpProductID and qp.shopID=" + shopId.ToString(), "p.s_ID");
            db.AddFilter("s_Syb=1");
            db.AddFilter("s_SonCount=0");
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.s_ID as ErpProductID,
            p.u_Code as ErpProductNo,p.u_Name as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName ";

            db.AddInParam("EcShopSkuNo", ecShopSkuNo);
            // Unlike the paged search, this is an exact equality match on the same four columns.
            db.AddFilter("(p.u_Code = @EcShopSkuNo or p.u_Name = @EcShopSkuNo or qp.EcShopSkuNo = @EcShopSkuNo or qp.EcShopSkuName = @EcShopSkuNo)");

            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 获取不符合要求的商品原因
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // The add and update branches leave out products whose code is empty or shared by more
            // than one product (the g1 join finds codes counted more than once); those products
            // are reported under reasons 9 and 4 instead, so a product with a bad code never shows
            // as ready to sync.
            db.PageSize = pageSize;
            // The Reason codes come from the union branches: 1 add, 2 update, 3 delete, 4
            // duplicate code, 6/7/8 add/update/delete failures recorded in RaldalinProductFail, 9
            // empty code. Code 5 is never produced. The format arguments fill placeholders {0} to
            // {20} in order, so adding or removing a branch means renumbering every later index
            // and its argument.
            db.AddSelect(string.Format(@"
            (--新增
            select p.s_ID as ErpProductID,p.u_Code as ErpProductNo,p.u_Name as ErpProductName,1 as Reason,'新增' as message
            from product p LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.s_ID and qp.shopID={1}
            left join {2}RaldalinProductFail qpf on qpf.ErpProductID=p.s_ID and qpf.shopID={3} and qpf.state=1
            left join (select u_Code,count(0) as num from product p where p.s_Syb=1 and p.s_SonCount=0 GROUP BY p.u_Code) g1 on g1.u_Code=p.u_Code and g1.num>1
            where p.s_Syb=1 and p.s_SonCount=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
            and p.u_code!='' 
            and g1.u_Code is null 
            union ALL--修改
            select p.s_ID as ErpProductID,p.u_Code as ErpProductNo,p.u_Name as ErpProductName,2 as Reason,'修改' as message
            from product p LEFT JOIN {4}RaldalinProductRelations qp on qp.ErpProductID=p.s_ID and qp.shopID={5}
            left join {6}RaldalinProductFail qpf on qpf.ErpProductID=p.s_ID and qpf.shopID={7} and qpf.state=2
            left join (select u_Code,count(0) as num from product p where p.s_Syb=1 and p.s_SonCount=0 GROUP BY p.u_Code) g1 on g1.u_Code=p.u_Code and g1.num>1
            where p.s_Syb=1 and p.s_SonCount=0 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
            and p.u_code!=''
            and (p.u_Code!=qp.ErpProductNo or p.u_Name!=qp.ErpProductName or p.BarCode!=isnull(qp.barCode,'')     )  
            and g1.u_Code is null 
            union all--删除
            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
            from {8}RaldalinProductRelations qp LEFT JOIN product p on qp.ErpProductID=p.s_ID and qp.shopID={9} and p.s_Syb=1
            left join {10}raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={11} and qpf.state=3
            where p.s_ID is NULL and qpf.ErpProductID is null and qp.shopID={12} 
            UNION all--编号重复
            select (select top 1 p1.s_ID from product p1 where p1.u_Code=p.u_Code) as ErpProductID,
            p.u_Code as ErpProductNo,
            (select top 1 p1.u_Name from product p1 where p1.u_Code=p.u_Code) as ErpProductName,
            4 as Reason,'编号重复' as message
                from product p 
            where p.s_Syb=1 and p.s_SonCount=0 GROUP BY p.u_Code HAVING count(1)>1
       
            union all --新增失败
            select p.s_ID as ErpProductID,p.u_Code as ErpProductNo, p.u_Name as ErpProductName,6 as Reason ,qpf.message 
            from {13}RaldalinProductFail qpf
            LEFT JOIN product p on p.s_ID=qpf.ErpProductID 
            where qpf.ShopID={14} and qpf.state=1
            union all --修改失败
            select p.s_ID as ErpProductID,p.u_Code as ErpProductNo, p.u_Name as ErpProductName,7 as Reason ,qpf.message 
            from {15}RaldalinProductFail qpf
            LEFT JOIN product p on p.s_ID=qpf.ErpProductID 
            where qpf.ShopID={16} and qpf.state=2
            union all --删除失败
            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
            from {17}RaldalinProductFail qpf
            LEFT JOIN {18}RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={19}
            where qpf.ShopID={20} and qpf.state=3
            UNION all--编号为空
            select p.s_ID as ErpProductID,p.u_Code as ErpProductNo,p.u_Name as ErpProductName,9 as Reason,'编号为空' as message
            from product p 
            where p.s_Syb=1 and p.s_SonCount=0 and p.u_Code='' ) y", "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID, "raldalin_sys_data..", "raldalin_sys_data..", shopID, shopID), "y.ErpProductID");
            // Filters on the derived Reason column, so callers select categories by the numeric
            // reason codes the branches emit.
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Contains);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Contains);
            int page = 0;
            return db.GetResultToTable(pageCurrent, out rowCount, out page).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 获取新增的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="top"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // Zero means no limit, as in the other top parameters.
            string strTop = "";
            if (top != 0)
            {
                strTop = "top " + top.ToString();
            }
            // Selection rules match the reason-1 branch of GetProductCanNot, so the list to add
            // agrees with what that report shows. Extra units come from productPrice rows with
            // serialNum 1 and 2, taking one row each. The price, cost and market columns are
            // column names taken from PriceTypeTest; for example, a PriceType of 3 selects
            // p.prePrice1.
            string strSql = string.Format(@"select {0} p.s_ID as ErpProductID,p.u_Code as ErpProductNo,p.u_Name as ErpProductName,p.BarCode as barCode,
                (SELECT c.u_Name FROM CommonInfo c where c.s_ID=p.prodDW) as unit,
                (select top 1 c.u_Name from productPrice pp LEFT JOIN CommonInfo c on c.s_ID=pp.prod_DW where serialNum=1 and pp.prod_ID=p.s_ID) as bigUnit1,
                (select top 1 pp.ACourseOfEexchange FROM productPrice pp where serialNum=1 and pp.prod_ID=p.s_ID) as UnitRate1,
                (select top 1 c.u_Name from productPrice pp LEFT JOIN CommonInfo c on c.s_ID=pp.prod_DW where serialNum=2 and pp.prod_ID=p.s_ID) as bigUnit2,
                (select top 1 pp.ACourseOfEexchange FROM productPrice pp where serialNum=2 and pp.prod_ID=p.s_ID) as UnitRate2,
                p.{1} as Price,p.{2} as CostPrice,p.{3} as MktPrice,'1' as Reason
                from product p 
                LEFT JOIN {4}RaldalinProductRelations qp on qp.ErpProductID=p.s_ID and qp.shopID={5}
                left join {6}RaldalinProductFail qpf on qpf.ErpProductID=p.s_ID and qpf.shopID={7} and qpf.state=1
                left join (select u_Code,count(0) as num from product p where p.s_Syb=1 and p.s_SonCount=0 GROUP BY p.u_Code) g1 on g1.u_Code=p.u_Code and g1.num>1
                where p.s_Syb=1 and p.s_SonCount=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                and p.u_code!=''
                and g1.u_Code is null 
                ", strTop, PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.CostPriceType], PriceTypeTest[raldalinConfig.MktPriceType], "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID);

            return db.GetEntityList<RaldalinProductRelations>(strSql);
        }

        /// <summary>
        /// 获取要修改的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="top"></param>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            string strTop = "";
            if (top != 0)
            {
                strTop = "top " + top.ToString();
            }
            // A linked product counts as changed when its code, name or barcode differs from the
            // copy stored on the relation; a null stored barcode compares as ''. Products with a
            // state-2 failure, an empty code or a shared code are excluded, matching the reason-2
            // branch of GetProductCanNot.
            string strSql = string.Format(@"select {0} qp.EcShopProductID,qp.EcShopSkuID,p.s_ID as ErpProductID,p.u_Code as ErpProductNo,p.u_Name as ErpProductName,p.BarCode as barCode,
            (SELECT c.u_Name FROM CommonInfo c where c.s_ID=p.prodDW) as unit,
            (select top 1 c.u_Name from productPrice pp LEFT JOIN CommonInfo c on c.s_ID=pp.prod_DW where serialNum=1 and pp.prod_ID=p.s_ID) as bigUnit1,
            (select top 1 pp.ACourseOfEexchange FROM productPrice pp where serialNum=1 and pp.prod_ID=p.s_ID) as UnitRate1,
            (select top 1 c.u_Name from productPrice pp LEFT JOIN CommonInfo c on c.s_ID=pp.prod_DW where serialNum=2 and pp.prod_ID=p.s_ID) as bigUnit2,
            (select top 1 pp.ACourseOfEexchange FROM productPrice pp where serialNum=2 and pp.prod_ID=p.s_ID) as UnitRate2,
            p.{1} as Price,p.{2} as CostPrice,p.{3} as mktPrice,'2' as Reason
            from product p 
             LEFT JOIN {4}RaldalinProductRelations qp on qp.ErpProductID=p.s_ID and qp.shopID={5}
            left join {6}RaldalinProductFail qpf on qpf.ErpProductID=p.s_ID and qpf.shopID={7} and qpf.state=2
            left join (select u_Code,count(0) as num from product p where p.s_Syb=1 and p.s_SonCount=0 GROUP BY p.u_Code) g1 on g1.u_Code=p.u_Code and g1.num>1
            where p.s_Syb=1 and p.s_SonCount=0 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
            and (p.u_Code!=qp.ErpProductNo or p.u_Name!=qp.ErpProductName or p.BarCode!=isnull(qp.barCode,'') 
            ) 
            and p.u_code!='' and g1.u_Code is null 
            ", strTop, PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.CostPriceType], PriceTypeTest[raldalinConfig.MktPriceType], "raldalin_sys_data..", shopID, "raldalin_sys_data..", shopID);
            return db.GetEntityList<RaldalinProductRelations>(strSql);
        }

        /// <summary>
        /// 获取价格类型
        /// </summary>
        /// <returns></returns>
        public override Dictionary<int, string> GetPriceTypeTest()
        {
            // Returns the cached instance itself, so changes a caller makes to it affect the
            // columns later chosen by GetAddProduct and GetUpdateProduct.
            return PriceTypeTest;
        }

        /// <summary>
        /// 价格类型
        /// </summary>
        public virtual Dictionary<int, string> PriceTypeTest
        {
            get
            {
                // Built once on first access and kept in _priceTypeTest; keys 2 and 15 both map to
                // RectInPrice, and keys not listed here have no column.
                if (_priceTypeTest == null)
                {
                    _priceTypeTest = new Dictionary<int, string>
                    {
                        {
                            0,
                            "prePrice6"
                        },
                        {
                            2,
                            "RectInPrice"
                        },
                        {
                            3,
                            "prePrice1"
                        },
                        {
                            4,
                            "prePrice2"
                        },
                        {
                            5,
                            "prePrice3"
                        },
                        {
                            6,
                            "prePrice4"
                        },
                        {
                            7,
                            "prePrice5"
                        },
                        {
                            13,
                            "LowPrice"
                        },
                        {
                            14,
                            "RectOutPrice"
                        },
                        {
                            15,
                            "RectInPrice"
                        }
                    };
                }
                return _priceTypeTest;
            }
        }

        /// <summary>
        /// 获取当前门店的所有SKU
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<int> GetAllEcShopSkuId(IDataBase db, int shopId)
        {
            // distinct returns each SKU once even when several relation rows share it.
            string sqlString = string.Format("select distinct EcShopSkuID from {0}RaldalinProductRelations where shopId={1};", "raldalin_sys_data..", shopId);
            return db.GetDataTable(sqlString).ToIntList();
        }

        /// <summary>
        /// Clears the IsEcDelete flag on every flagged relation of the shop; the returned value is
        /// whatever ExecSQL reports.
        /// </summary>
        public override bool ResetAllIsEcDeleteRaldalinProductRelation(IDataBase db, int shopId)
        {
            string sqlString = string.Format("update {0}RaldalinProductRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", "raldalin_sys_data..", shopId);
            return db.ExecSQL(sqlString);
        }

        /// <summary>
        /// 更新是否平台被逻辑删除
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="skuIdList"></param>
        public override bool LogicDeleteRaldalinProductRelationByEcShopSkuId(IDataBase db, int shopId, List<int> skuIdList)
        {
            // Null, empty or all-zero input returns false before the flags are reset, so existing
            // flags stay as they are.
            if (skuIdList == null || !skuIdList.Any())
            {
                return false;
            }
            bool result = false;
            //数据可能有0，需要剔除
            skuIdList.RemoveAll(i => i == 0);
            skuIdList = skuIdList.Distinct().ToList();
            if (!skuIdList.Any())
            {
                return false;
            }

            //重置逻辑状态
            ResetAllIsEcDeleteRaldalinProductRelation(db, shopId);
            //分页，每次最多100条
            const int size = 100;
            // A list of exactly 100 takes the batched branch and produces one statement there as
            // well.
            if (skuIdList.Count < size)
            {
                string sqlString = string.Format("update {0}RaldalinProductRelations set IsEcDelete=1 where ShopId={1} and EcShopSkuID in ({2});", "raldalin_sys_data..", shopId, skuIdList.ToJoinString(','));
                result = db.ExecSQL(sqlString);
            }
            else
            {
                StringBuilder sb = new StringBuilder(1000);
                int page = 1;
                // Builds one UPDATE per block of 100 ids; for 250 ids pages 1 to 3 take 100, 100
                // and 50, and the empty page 4 ends the loop.
                while (true)
                {
                    var ids = skuIdList.Skip((page - 1) * size).Take(size)?.ToList();
                    if (ids != null && ids.Any())
                    {
                        sb.Append(string.Format("update {0}RaldalinProductRelations set IsEcDelete=1 where ShopId={1} and EcShopSkuID in ({2});", "raldalin_sys_data..", shopId, ids.ToJoinString(',')));

                    }
                    else
                    {
                        break;
                    }
                    page++;
                }
                // All statements are sent in a single ExecSQL call, and result holds only that
                // call's outcome.
                result = db.ExecSQL(sb.ToString());
            }

            return result;
        }
    }
}

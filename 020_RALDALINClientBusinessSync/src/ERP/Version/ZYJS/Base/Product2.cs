/*
 * Selects which ERP products and categories are synced to a shop, by building SQL over the ERP's
 * Products, Price, unit and barcode tables and returning paged results. Chosen categories are
 * stored per shop by class_id, and the product queries keep only products whose class_id matches a
 * row in qctproductSelect, either exactly or by prefix. GetAddProduct lists products still to be
 * added, GetProductCanNot joins the chosen issue kinds with UNION ALL, and GetPtypeList pages the
 * categories not yet chosen. Each paged query runs the same steps on the IDataBase passed in: set
 * PageSize, wrap the SQL as derived table y with AddSelect, then call GetResultToTable for the
 * rows plus record and page counts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base
{
    /// <summary>
    /// Overrides the IProduct2 members for this ERP schema.
    /// </summary>
    public class Product2 : global::RALDALIN.Client.Business.Sync.ERP.Interface.IProduct2
    {
        /// <summary>
        /// Holds the price-type-to-column map for this instance; stays null until PriceType is
        /// first read.
        /// </summary>
        private Dictionary<int, string> _PriceType;
        public override bool AddRaldalinSyncProduct(IDataBase db, int shopId, string pIds)
        {
            // Wrapping both the list and class_id in commas matches whole entries only: with pIds
            // "01,0102", ',01,0102,' contains ',01,' but a class_id of '010' gives ',010,', which
            // is not found.
            string strSql = @"insert into RaldalinProductSelect (erpProductId, erpProductNo, ErpProductName, shopId)  select class_id, serial_number, name,{0} from products where CHARINDEX(',' + class_id + ',', ',' + '{1}' + ',') > 0";
            // pIds is placed inside a quoted SQL literal, so its quotes are doubled; shopId is an
            // int and needs no quoting.
            strSql = string.Format(strSql, shopId, EscapeSql(pIds));
            // The insert's success flag is whatever ExecSQL returns.
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside a SQL string literal, e.g. O'Brien
        /// becomes O''Brien; null passes through as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        protected virtual Dictionary<int, string> PriceType
        {
            get
            {
                if (_PriceType == null)
                {
                    // The map comes from Product.PriceTypeTest and is reused on later reads, so a
                    // new Product is built at most once per instance.
                    _PriceType = new global::RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base.Product().PriceTypeTest;
                }
                return _PriceType;
            }
        }


        public override QueryListResult<RaldalinProductRelations> GetAddProduct(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            // A chosen category covers its whole subtree by prefix: erpProductId '01' matches
            // class_id '010203', because LEFT('010203', 2) is '01'.
            string whereChild = string.Format(@"and exists(
                                 select ID from qctproductSelect where ( erpProductId=p.class_id or erpProductId=LEFT(p.class_id,len(erpProductId)) ) and shopId={0}
                                )", raldalinConfig.shopID);

            // Returns non-deleted leaf products (child_count=0, parent_id not '0') with no
            // relation row and no state-1 failure for the shop, whose serial number is unique
            // among such products. Prices come from the Price row for the base unit (unit1_id),
            // and the column names come from PriceType, so a config value missing from the map
            // makes the dictionary indexer throw before any SQL runs.
            string strSql = string.Format(@"SELECT p.product_id as ErpProductID,p.serial_number as ErpProductNo,p.name as ErpProductName,p.[modal] as modelType,
                            (select top 1 barcode from barcode b where p.product_id=b.p_id order by BarcodeType desc) as barCode,[Standard] package,
                            (SELECT x.name FROM unit x  where x.unit_id=p.unit1_id ) as unit,
                            (select x.name FROM unit x  where x.unit_id=p.unit2_id ) as bigUnit1,
                            p.rate2  as UnitRate1,
                            (select x.name FROM unit x  where x.unit_id=p.unit3_id ) as bigUnit2,
                            p.rate3 as UnitRate2,
                            (select top 1 x.name FROM unit x  where x.unit_id=p.unit4_id ) as bigUnit3,
                            d.{0} as MktPrice,d.{1} as Price,
                            d.{2} as CostPrice,'1' as Reason
                            from Products p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.product_id and qp.shopID={3}
                            left join Price d on d.p_id=p.product_id  AND d.u_id=p.unit1_id
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.product_id and qpf.shopID={4} and qpf.state=1
                            where p.deleted=0 and p.child_count=0 and p.parent_id!='0' and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                            and not EXISTS (select serial_number as num from Products p1 where p1.deleted=0 and p1.parent_id!='0' and p1.serial_number=p.serial_number  and p1.product_id!=p.product_id)
                            {5}",
                PriceType[raldalinConfig.MktPriceType],
                PriceType[raldalinConfig.PriceType],
                PriceType[raldalinConfig.CostPriceType],
                raldalinConfig.shopID,
                raldalinConfig.shopID,
               whereChild);

            int pageCount = 0, recordCount = 0;
            db.PageSize = pageSize;
            // The query is used as derived table y, and y.ErpProductID is passed as AddSelect's
            // key column.
            db.AddSelect("(" + strSql + ")y", "y.ErpProductID");
            // recordCount and pageCount are filled by the fetch and passed back unchanged with the
            // requested page index and size.
            var dtData = db.GetResultToTable(pageIndex, out recordCount, out pageCount);
            return new QueryListResult<RaldalinProductRelations>()
            {
                list = dtData.ToEntitiyList<RaldalinProductRelations>(),
                count = recordCount,
                pagecount = pageCount,
                pageindex = pageIndex,
                pagesize = pageSize
            };
        }

        /// <summary>
        /// 获取Erp中已经匹配过的商品和匹配不成功的商品
        /// </summary>
        public override QueryListResult<RaldalinProductRelations> GetProductCanNot(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int pageCurrent, int pageSize)
        {
            // Unlike GetAddProduct's check, this uniqueness test ignores parent_id, so any
            // non-deleted product with the same serial number excludes the row.
            string whereAll = " and not EXISTS (select serial_number as num from Products p1 where p1.deleted=0  and p1.serial_number=p.serial_number  and p1.product_id!=p.product_id) ";
            string whereChild = string.Format(@"and exists(
                                 select ID from qctproductSelect where (erpProductId = p.class_id or erpProductId = LEFT(p.class_id, len(erpProductId)) ) and shopId ={0}
                                )", raldalinConfig.shopID);
            string buildSql = string.Empty;

            // ReasonType is read as a set of digit characters, so "16" runs both the new-product
            // and match-error branches. Each branch yields the same columns (ErpProductID,
            // ErpProductNo, ErpProductName, Reason, message) so they can be combined.
            if (ReasonType.IndexOf('1') > -1)
            {
                buildSql = string.Format(@"
                            select p.product_id as ErpProductID,p.serial_number as ErpProductNo,p.name as ErpProductName,1 as Reason,'新增' as message
                            from Products p 
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.product_id and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.product_id and qpf.shopID={1} and qpf.state=1
                            where p.deleted=0 and p.child_count=0 and p.parent_id!='0'
                                  and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                          {2}
                          {3}", raldalinConfig.shopID, raldalinConfig.shopID, whereAll, whereChild);
            }
            //修改
            if (ReasonType.IndexOf('2') > -1)
            {
                // The UNION ALL separator is added only when an earlier branch has already written
                // SQL.
                if (!string.IsNullOrEmpty(buildSql))
                {
                    buildSql += " union ALL ";
                }
                // Products already related whose serial number or name now differs from the stored
                // relation, excluding those with a state-2 failure.
                buildSql += string.Format(@"
                            select p.product_id as ErpProductID,p.serial_number as ErpProductNo,p.name as ErpProductName,2 as Reason,'修改' as message
                            from Products p 
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.product_id and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.product_id and qpf.shopID={1} and qpf.state=2
                             where p.deleted=0 and p.child_count=0 and p.parent_id!='0' and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                            and (p.serial_number!=qp.ErpProductNo or p.Name!=qp.ErpProductName -- or p.EntryCode!=isnull(qp.barCode,'')
                            ) 
                        {2}", raldalinConfig.shopID, raldalinConfig.shopID, whereAll);
            }
            //删除
            if (ReasonType.IndexOf('3') > -1)
            {
                if (!string.IsNullOrEmpty(buildSql))
                {
                    buildSql += " union ALL ";
                }
                // Putting deleted=0 in the join condition turns a deleted product into a null
                // match, so the branch lists relations whose product is gone or deleted.
                buildSql += string.Format(@"
                    select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                   from RaldalinProductRelations qp 
                LEFT JOIN Products p on  p.deleted=0 and qp.ErpProductID = p.product_id and qp.shopID ={0}
                left join raldalinProductFail qpf on qpf.ErpProductID = qp.ErpproductID and qpf.shopID ={1}
                and qpf.state = 3
                where p.product_id is NULL and qpf.ErpProductID is null and qp.shopID ={2}
                ", raldalinConfig.shopID, raldalinConfig.shopID, raldalinConfig.shopID);
            }
            //重复
            if (ReasonType.IndexOf('4') > -1)
            {
                if (!string.IsNullOrEmpty(buildSql))
                {
                    buildSql += " union ALL ";
                }
                // Groups the non-deleted products in the chosen categories by serial number and
                // keeps numbers used more than once; TOP 1 subqueries supply one product's id and
                // name per number.
                buildSql += @" select (select top 1 p1.product_id from Products p1 where p1.serial_number=p.serial_number) as ErpProductID,
                            p.serial_number as ErpProductNo,
                            (select top 1 p1.name from Products p1 where p1.serial_number=p.serial_number) as ErpProductName,
                            4 as Reason,'编号重复' as message
                             from Products p 
                            where p.deleted=0 -- and p.sonnum=0 
                            " + whereChild + @"
                            GROUP BY p.serial_number HAVING count(1)>1
                        ";
            }
            //匹配错误
            if (ReasonType.IndexOf('6') > -1)
            {
                if (!string.IsNullOrEmpty(buildSql))
                {
                    buildSql += " union ALL ";
                }
                // Failure rows are split by state: 1 appears here as Reason 6, and the next branch
                // shows state 2 as Reason 7, each with the message stored on the failure.
                buildSql += string.Format(@"  select p.product_id as ErpProductID,p.serial_number as ErpProductNo, p.Name as ErpProductName,6 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN Products p on p.product_id=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=1
                ", raldalinConfig.shopID);
            }
            //取消关联错误
            if (ReasonType.IndexOf('7') > -1)
            {
                if (!string.IsNullOrEmpty(buildSql))
                {
                    buildSql += " union ALL ";
                }
                buildSql += string.Format(@"   select p.product_id as ErpProductID,p.serial_number as ErpProductNo, p.Name as ErpProductName,7 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN Products p on p.product_id=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=2
                ", raldalinConfig.shopID);
            }
            //删除错误
            if (ReasonType.IndexOf('8') > -1)
            {
                if (!string.IsNullOrEmpty(buildSql))
                {
                    buildSql += " union ALL ";
                }
                // State-3 failures take their ids and names from the relation row, not from
                // Products.
                buildSql += string.Format(@"   select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={0}
                            where qpf.ShopID={1} and qpf.state=3
                ", raldalinConfig.shopID, raldalinConfig.shopID);
            }
            List<RaldalinProductRelations> List = new List<RaldalinProductRelations>();
            int pageCount = 0, recordCount = 0;
            // If ReasonType has none of the handled digits, no query runs and an empty list with
            // zero counts is returned.
            if (!string.IsNullOrWhiteSpace(buildSql))
            {
                buildSql = "(" + buildSql + ")y";
                db.PageSize = pageSize;
                db.AddSelect(buildSql, "y.ErpProductID");
                //编号
                if (!string.IsNullOrEmpty(ErpProductNo))
                {
                    // Number and name filters use Like on the combined result y, so they apply to
                    // every branch.
                    db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
                }
                //名称
                if (!string.IsNullOrEmpty(ErpProductName))
                {
                    db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
                }
                List = db.GetResultToTable(pageCurrent, out recordCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
            }
            return new QueryListResult<RaldalinProductRelations>() { list = List, pagecount = pageCount, count = recordCount, pageindex = pageCurrent, pagesize = pageSize };
        }
        /// <summary>
        /// 获取商品类别
        /// </summary>
        public override QueryListResult<PtypeInfo> GetPtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string
             pareId, string keyword)
        {
            string where = "";
            // An empty parent id falls back to '000000', which becomes the parent_id filter.
            if (pareId.IsNullOrEmpty())
            {
                pareId = "000000";
            }
            where = string.Format(" and parent_id = '{0}' ", EscapeSql(pareId));
            // A keyword replaces the parent filter instead of adding to it, so a search looks at
            // all levels, not just one parent's children.
            if (!keyword.IsNullOrEmpty())
            {
                where = string.Format(" and name like '%{0}%'", EscapeSql(keyword));
            }
            // Categories already saved for this shop are left out, so each category can be chosen
            // only once per shop.
            string bulidSql = string.Format(@"select p.class_id AS PtypeId,p.parent_id AS PartD,p.name AS PfullName,p.serial_number AS PuserCode,p.child_count as Soncount 
                   from products p where p.deleted=0 
                   and not exists(select erpproductid from RaldalinProductSelect where p.class_id = erpProductId and shopId = {0}) {1} ", shopId, where);
            db.PageSize = pageSize;
            // Paging is keyed on y.PtypeID, the class_id column.
            db.AddSelect("(" + bulidSql + ")y", "y.PtypeID");
            int recordCount; int pageCount;
            DataTable dt = db.GetResultToTable(pageIndex, out recordCount, out pageCount);
            return new QueryListResult<PtypeInfo>() { list = dt.ToEntitiyList<PtypeInfo>(), pagecount = pageCount, pageindex = pageIndex, pagesize = pageSize, count = recordCount };
        }
    }
}

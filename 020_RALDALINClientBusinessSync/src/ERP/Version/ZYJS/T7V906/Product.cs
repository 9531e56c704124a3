/*
 * Builds the product queries used to match ERP products with their stored shop relations. One
 * looks up products by code, one lists linked products whose code, name or barcode changed, and
 * one returns a paged list of products that cannot sync, grouped by reason. The first two pick
 * their Price columns by passing the config's price-type numbers through the inherited
 * PriceTypeTest map, whose values are spliced into the SQL as column names. The first and third
 * build their query on the passed db object (select, filters, parameters, page size), so all of
 * that must be set before the single GetResultToTable call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.T7V906
{
    public class Product : Base.Product
    {
        /// <summary>
        /// Finds non-deleted leaf products (child_count=0) whose serial number equals ecShopSkuNo,
        /// with their relation row for shopId when there is one; because the join is a LEFT JOIN,
        /// an unlinked product still comes back with its qp columns null.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            int RowCount; int PageCount;
            int PageCurrent = 1;

            // Only page 1 is fetched, so at most 10 matching rows are returned.
            db.PageSize = 10;
            // The shop test sits in the join condition rather than the filters, so other shops'
            // relations are ignored without dropping the product row.
            db.AddSelect(@"Products p 
                left join Price d ON d.p_id=p.product_id and unittype=1
                LEFT JOIN RaldalinProductRelations qp on p.product_id=qp.ErpProductID and qp.shopID=" + shopId, "p.product_id");
            db.AddFilter("deleted=0");
            db.AddFilter("child_count=0");
            // A config price type that is not a key of PriceTypeTest makes the indexers below
            // throw KeyNotFoundException.
            RaldalinConfig raldalinConfig = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
            db.ColumnNames = string.Format(@"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.product_id as ErpProductID,
                    p.serial_number as ErpProductNo,p.name as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName, 
                    d.{0} as MktPrice,d.{1} as Price,d.{2} as CostPrice,qp.IsSpec,qp.SpecJson ", PriceTypeTest[raldalinConfig.MktPriceType], PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.CostPriceType]);
            // The SKU code is bound as a parameter and compared with the ERP serial number, not
            // with the stored EcShopSkuNo.
            db.AddInParam("ecShopSkuNo", ecShopSkuNo);
            db.AddFilter("(p.serial_number = @ecShopSkuNo)");
            DataTable dt = db.GetResultToTable(PageCurrent, out PageCount, out RowCount);
            List<RaldalinProductRelations> list = dt.ToEntitiyList<RaldalinProductRelations>();
            return list;
        }

        /// <summary>
        /// Lists linked products that need an update. These are products that are not deleted and
        /// not root (parent_id!='0'), already related for shopID, and without an update failure
        /// (state 2). Their serial number, name or barcode must differ from the relation, and no
        /// other such product may share their serial number. Each row is tagged Reason '2' and
        /// carries unit names, rates and unit1 prices.
        /// </summary>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // Placeholders: {0} shop id, {1} optional TOP clause, {2} sale price column, {3}
            // market price column, {4} cost price column; any literal brace added here must be
            // doubled for string.Format.
            string sql = @"select {1} qp.EcShopProductID,qp.EcShopSkuID,p.product_id as ErpProductID,p.serial_number as ErpProductNo,p.name as ErpProductName,
                           (select top 1 barcode from barcode b where p.product_id=b.p_id order by BarcodeType desc) as barCode,[Standard] package,p.[modal] as modelType,
                        (SELECT x.name FROM unit x  where x.unit_id=p.unit1_id ) as unit,
                        (select x.name FROM unit x  where x.unit_id=p.unit2_id ) as bigUnit1,
                        p.rate2  as UnitRate1,
                        (select x.name FROM unit x  where x.unit_id=p.unit3_id ) as bigUnit2,
                        p.rate3 as UnitRate2,
                        (select top 1 x.name FROM unit x  where x.unit_id=p.unit4_id ) as bigUnit3,
                        p.rate4 as UnitRate3,
                        d.{3} as MktPrice,d.{2} as Price,
                        d.{4} as CostPrice,'2' as Reason
                        from Products p 
                        LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.product_id and qp.shopID={0}
                        left join Price d on d.p_id=p.product_id  AND d.u_id=p.unit1_id  and unittype=1 
                        left join RaldalinProductFail qpf on qpf.ErpProductID=p.product_id and qpf.shopID={0} and qpf.state=2
                        left join (select serial_number,count(0) as num from Products p where p.deleted=0 and p.parent_id!='0' GROUP BY p.serial_number) g1 on g1.serial_number=p.serial_number and g1.num>1
                        
                        where p.deleted=0 and p.parent_id!='0' and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                        and (p.serial_number!=qp.ErpProductNo or p.Name!=qp.ErpProductName or barCode!=isnull(qp.barCode,'') 
                         ) 
                        and g1.serial_number is null ";
            string top2 = "";
            // top 0 means no limit; top = 50 yields "select top 50 qp.EcShopProductID,...".
            if (top != 0)
            {
                top2 = "top " + top;
            }
            // Argument order must match the placeholder numbers, where PriceType comes before
            // MktPriceType.
            return db.GetEntityList<RaldalinProductRelations>(string.Format(sql, shopID, top2, PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.MktPriceType], PriceTypeTest[raldalinConfig.CostPriceType]));
        }

        /// <summary>
        /// Builds a UNION ALL with one SELECT for each reason digit found anywhere in reasonType,
        /// so "1,4" and "14" both select reasons 1 and 4, and a digit with no branch, such as 5,
        /// adds nothing. Every branch yields ErpProductID, ErpProductNo, ErpProductName, Reason and
        /// message. A null reasonType throws at the first IndexOf.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string erpProductNo, string erpProductName, string reasonType, int shopId, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            int pageCount = 0;
            rowCount = 0;
            db.PageSize = pageSize;
            string sql = "";
            // Reason 1 covers leaf, non-root products with no relation for the shop and no add
            // failure (state 1); it skips any whose serial number or name is shared by another
            // non-deleted, non-root product.
            if (reasonType.IndexOf('1') > -1)
            {
                sql = @"
                            select p.product_id as ErpProductID,p.serial_number as ErpProductNo,p.name as ErpProductName,1 as Reason,'新增' as message
                            from Products p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.product_id and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.product_id and qpf.shopID={0} and qpf.state=1
                            left join (select serial_number,count(0) as num from Products p where p.deleted=0  and p.parent_id!='0'  GROUP BY p.serial_number) g1 on g1.serial_number=p.serial_number and g1.num>1
                            left join (select Name,count(0) as num from Products p where p.deleted=0 and p.parent_id!='0'   GROUP BY p.Name) g2 on g2.Name=p.Name and g2.num>1
                            where p.deleted=0 and p.child_count=0 and p.parent_id!='0'  and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                            and g1.serial_number is null and g2.name is null 
                   ";
            }
            // Reason 2 covers related leaf products whose serial number or name now differs from
            // the relation and that have no update failure (state 2), under the same uniqueness
            // rule.
            if (reasonType.IndexOf('2') > -1)
            {
                // Each branch after the first is appended with UNION ALL, so rows are not
                // deduplicated across reasons.
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union ALL ";
                }
                sql += @"
                            select p.product_id as ErpProductID,p.serial_number as ErpProductNo,p.name as ErpProductName,2 as Reason,'修改' as message
                            from Products p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.product_id and qp.shopID={0}
                            left join Price d on d.p_id=p.product_id and unittype=1 
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.product_id and qpf.shopID={0} and qpf.state=2
                            left join (select serial_number,count(0) as num from Products p where p.deleted=0  and p.parent_id!='0'  GROUP BY p.serial_number) g1 on g1.serial_number=p.serial_number and g1.num>1
                            left join (select name,count(0) as num from Products p where p.deleted=0 and p.parent_id!='0'  GROUP BY p.name) g2 on g2.name=p.name and g2.num>1
                            where p.deleted=0 and p.child_count=0 and p.parent_id!='0'  and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                            and (p.serial_number!=qp.ErpProductNo or p.name!=qp.ErpProductName --or p.EntryCode!=isnull(qp.barCode,'')
                            ) 
                            and g1.serial_number is null and g2.name is null ";
            }
            if (reasonType.IndexOf('3') > -1)
            {
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union ALL ";
                }
                // Reason 3: relations whose product is gone, deleted or no longer a leaf, unless
                // already failed on delete.
                sql += @"
                    select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                      from RaldalinProductRelations qp 
                        LEFT JOIN Products p on p.deleted=0 and p.child_count=0 and qp.ErpProductID = p.product_id and qp.shopID ={0}
                      left join raldalinProductFail qpf on qpf.ErpProductID = qp.ErpproductID and qpf.shopID ={0}
                      and qpf.state = 3
                      where p.product_id is NULL and qpf.ErpProductID is null and qp.shopID ={0} ";
            }
            // Reason 4 gives one row per serial number shared by two or more leaf, non-root
            // products. Its id and name come from a TOP 1 without ORDER BY, so any product with
            // that number may supply them. For example, two products numbered A01 give one Reason
            // 4 row.
            if (reasonType.IndexOf('4') > -1)
            {
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union ALL ";
                }
                sql += @" select (select top 1 p1.product_id from Products p1 where p1.serial_number=p.serial_number) as ErpProductID,
                            p.serial_number as ErpProductNo,
                            (select top 1 p1.name from Products p1 where p1.serial_number=p.serial_number) as ErpProductName,
                            4 as Reason,'编号重复' as message
                             from Products p 
                            where p.deleted=0 and p.child_count=0  and p.parent_id!='0'   GROUP BY p.serial_number HAVING count(1)>1
                ";
            }
            // Reasons 6, 7 and 8 list the shop's recorded failures with states 1, 2 and 3 and
            // their stored message; 6 and 7 take code and name from Products, 8 from the relation,
            // and a missing partner row leaves them null.
            if (reasonType.IndexOf('6') > -1)
            {
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union ALL ";
                }
                sql += @"  select p.product_id as ErpProductID,p.serial_number as ErpProductNo,p.Name as ErpProductName,6 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN Products p on p.product_id=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=1
                ";
            }
            if (reasonType.IndexOf('7') > -1)
            {
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union ALL ";
                }
                sql += @"   select p.product_id as ErpProductID,p.serial_number as ErpProductNo, p.Name as ErpProductName,7 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN Products p on p.product_id=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=2
                ";
            }
            if (reasonType.IndexOf('8') > -1)
            {
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union ALL ";
                }
                sql += @"   select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={0}
                            where qpf.ShopID={0} and qpf.state=3
                ";
            }
            // When no digit matched, including an empty reasonType, this returns an empty list
            // with rowCount 0 and leaves db unchanged.
            if (string.IsNullOrWhiteSpace(sql))
            {
                return list;
            }
            // Wrapping the union as derived table y lets the reason, code and name filters below
            // apply to all branches at once.
            sql = "(" + sql + ")y";
            db.AddSelect(string.Format(sql, shopId, PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.MktPriceType], PriceTypeTest[raldalinConfig.CostPriceType]), "y.ErpProductID");
            // Reason is filtered again with the raw reasonType string, on top of the branch choice
            // above.
            db.AddInWhere("y.Reason", reasonType);
            // These LIKE filters act on the union's output columns, so for reasons 3 and 8 they
            // match the code and name stored in the relation rather than in Products.
            db.AddWhereByTextBox("y.ErpProductNo", erpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpProductName", erpProductName, QueryOperator.Like);
            // rowCount and pageCount are passed in the reverse order of GetRaldalinProductRelations
            // above.
            list = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();

            return list;
        }

    }
}

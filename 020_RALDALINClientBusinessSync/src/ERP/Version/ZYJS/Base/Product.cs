/*
 * Builds SQL Server queries that decide which ERP products to add to, update in, or delete from a
 * shop, and reads product data for the screens that show those lists. The product table is
 * compared against the per-shop RaldalinProductRelations links and the RaldalinProductFail
 * records. Rows come back as RaldalinProductRelations or PtypeInfo entities, many of them through
 * the paging builder on IDataBase. Most paged methods fill in that builder (select source,
 * filters, parameters, page size) and then call GetResultToTable. The shop's RaldalinConfig
 * chooses which column of the Price table fills the Price, MktPrice and CostPrice fields, through
 * the PriceTypeTest map.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base 
{
   /// <summary>
   /// ERP product queries for one database layout. Each method builds SQL against Products, Price,
   /// unit and barcode and joins the per-shop tables RaldalinProductRelations and RaldalinProductFail
   /// to decide what to add, update or delete for a shop.
   /// </summary>
   public class Product:ERP.Interface.IProduct
    {
       /// <summary>
       /// Cache behind PriceTypeTest. It is null until the property getter first runs.
       /// </summary>
       private Dictionary<int, string> _priceTypeTest;

       /// <summary>
       /// Lists this shop's candidate new products: live leaf products with a parent_id other than
       /// '0' that have no relation row for the shop and no add-failure record (fail state 1). Each
       /// row carries barcode, units, rates and prices for the product's unit1, and Reason '1'.
       /// </summary>
       public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
       {
           // Placeholders: {0} shop id, {1} the optional top clause, {2}/{3}/{4} the Price column
           // names for price, market price and cost price. Any literal brace added to this SQL
           // must be doubled, because the text goes through string.Format. The g1 join marks
           // serial numbers shared by more than one live non-root product, and 'g1.serial_number
           // is null' drops every product in such a group. For example, two products both numbered
           // A01 give num=2, and neither is offered.
           string commandText = @"select {1}  p.product_id as ErpProductID,p.serial_number as ErpProductNo,p.name as ErpProductName,p.[modal] as modelType,
                           (select top 1 barcode from barcode b where p.product_id=b.p_id order by BarcodeType desc) as barCode,[Standard] package,
                        (SELECT x.name FROM unit x  where x.unit_id=p.unit1_id ) as unit,
                        (select x.name FROM unit x  where x.unit_id=p.unit2_id ) as bigUnit1,
                        p.rate2  as UnitRate1,
                        (select x.name FROM unit x  where x.unit_id=p.unit3_id ) as bigUnit2,
                        p.rate3 as UnitRate2,
                        (select top 1 x.name FROM unit x  where x.unit_id=p.unit4_id ) as bigUnit3,
                         d.{3} as MktPrice,d.{2} as Price,
                         d.{4} as CostPrice,'1' as Reason
                         from Products p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.product_id and qp.shopID={0}
                        left join Price d on d.p_id=p.product_id  AND d.u_id=p.unit1_id
                        left join RaldalinProductFail qpf on qpf.ErpProductID=p.product_id and qpf.shopID={0} and qpf.state=1
                        left join (select serial_number,count(0) as num from Products p where p.deleted=0 and p.parent_id!='0' GROUP BY p.serial_number) g1 on g1.serial_number=p.serial_number and g1.num>1
                        where p.deleted=0 and p.parent_id!='0' and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                        and g1.serial_number is null 
                        and p.child_count=0 ";

           // When top is 0 the {1} slot stays empty and all matching rows are returned. When top
           // is 50 the query starts 'select top 50 ...'.
           string strTop = "";
           if (top != 0)
           {
               strTop = "top " + top;
           }

           // Each PriceTypeTest lookup throws KeyNotFoundException if the config holds a price
           // type that is not a key of the map.
           return db.GetEntityList<RaldalinProductRelations>(string.Format(commandText, shopID, strTop,
               PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.MktPriceType], PriceTypeTest[raldalinConfig.CostPriceType]));
       }

       /// <summary>
       /// Lists relations of this shop whose product has deleted=1 and that have no delete-failure
       /// record (fail state 3). Each row has Reason '3'. A relation whose product row is missing
       /// gets NULL for p.deleted and is not returned.
       /// </summary>
       public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID,int top = 0)
       {
           string commandText = @"select {1} qp.ErpProductID,qp.EcShopProductID,qp.EcShopSkuID,'3' as Reason
            from RaldalinProductRelations qp LEFT JOIN Products p on qp.ErpProductID=p.product_id and qp.shopID={0}
            left join raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={0} and qpf.state=3
            where p.deleted=1 and qpf.ErpProductID is null and qp.shopID={0}";

           string strTop = "";
           if (top != 0)
           {
               strTop = "top " + top;
           }

           // Only {0} and {1} appear in this SQL, so the shop id and the top clause are the only
           // format arguments.
           return db.GetEntityList<RaldalinProductRelations>(string.Format(commandText, shopID,strTop));
       }

       /// <summary>
       /// Despite the Get prefix, this runs a DELETE and returns nothing. The subquery finds
       /// relations of any shop whose product has deleted=1, and the outer shopId condition limits
       /// the removal to this shop's rows.
       /// </summary>
       public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
       {
           string sql = @"delete RaldalinProductRelations where ID in 
                                         (select qp.ID from RaldalinProductRelations qp left join Products p on p.product_id=qp.ErpProductID
                                          where p.deleted=1) and shopId=" + shopId;

           db.ExecSQL(sql);
       }

       /// <summary>
       /// Maps a configured price-type number to a column name of the Price table. Every query here
       /// splices these names into SQL text as column names, so only names from this map reach the
       /// query. The property is virtual, so a subclass can return a different map.
       /// </summary>
       public virtual Dictionary<int, string> PriceTypeTest
       {
           get
           {
               // Built lazily on first read and reused afterwards. Keys such as 1 are absent, and
               // reading them throws.
               if (_priceTypeTest == null)
                   _priceTypeTest = new Dictionary<int, string>()
                       {
                           {0, "retailprice"},
                           {2, "recprice"},
                           {3, "price1"},
                           {4, "price2"},
                           {5, "price3"},
                           {6, "gpprice"},
                           {7, "glprice"},
                           {13, "lowprice"}
                       };

               return _priceTypeTest;
           }
       }

       /// <summary>
       /// Exposes the same map through the interface method. The returned dictionary is the cached
       /// instance, not a copy.
       /// </summary>
       public override Dictionary<int, string> GetPriceTypeTest()
       {
           return PriceTypeTest;
       }

       /// <summary>
       /// Pages through this shop's relations that still point at an existing product, showing the
       /// ERP number and name for each.
       /// </summary>
       public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName,
                                                               int shopID, int pageCurrent, int pageSize, out int rowCount)
       {
           db.PageSize = pageSize;
           // The shop test sits in the ON clause. Relations of other shops therefore join no
           // product, and the filter on the next line drops them.
           db.AddSelect("RaldalinProductRelations qp LEFT JOIN Products p on p.product_id=qp.ErpProductID and qp.shopID=" + shopID, "qp.ErpProductID");
           db.AddFilter("p.product_id is not null");
           // ColumnNames replaces the builder's select list, so only these three fields are filled
           // on the returned entities.
           db.ColumnNames = "p.product_id as ErpProductID,p.serial_number as ErpProductNo,p.name as ErpProductName ";
           db.AddWhereByTextBox("p.serial_number", ErpProductNo, QueryOperator.Like);
           db.AddWhereByTextBox("p.name", ErpProductName, QueryOperator.Like);

           int execCount;
           var dt = db.GetResultToTable(pageCurrent, out rowCount, out execCount);
           return dt.ToEntitiyList<RaldalinProductRelations>();
       }

       /// <summary>
       /// Pages through problem rows for one shop. reasonType is a string of reason digits, and
       /// each digit present adds one SELECT to a UNION ALL. For example, '1,3' builds the reason 1
       /// and reason 3 queries. The union is then paged and filtered like a table.
       /// </summary>
       public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string erpProductNo, string erpProductName, string reasonType, int shopId,
                                                                  int pageCurrent, int pageSize, out int rowCount)
       {
           List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
           int execCount = 0;
           // rowCount is set first so that the early return for an empty reasonType still reports
           // 0.
           rowCount = 0;

           db.PageSize = pageSize;
           var commandText = "";

           #region
           //1.新增商品:Erp有,商城无 2.修改商品:双方都有,类型和名称不一致 3.删除商品:商城有,Erp无
           if (reasonType.IndexOf('1') > -1)
               commandText = @"
                            select p.product_id as ErpProductID,p.serial_number as ErpProductNo,p.name as ErpProductName,1 as Reason,'新增' as message
                            from Products p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.product_id and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.product_id and qpf.shopID={0} and qpf.state=1
                            left join (select serial_number,count(0) as num from Products p where p.deleted=0 and p.parent_id!='0'   GROUP BY p.serial_number) g1 on g1.serial_number=p.serial_number and g1.num>1
                            left join (select Name,count(0) as num from Products p where p.deleted=0 and p.parent_id!='0'   GROUP BY p.Name) g2 on g2.Name=p.Name and g2.num>1
                            where p.deleted=0 and p.parent_id!='0' and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                            and g1.serial_number is null and g2.name is null and p.child_count=0 
                   ";
           // Reason 2: products already linked for the shop whose current serial number or name
           // differs from the values stored on the relation, and that have no update-failure
           // record (fail state 2).
           if (reasonType.IndexOf('2') > -1)
           {
               // The first SELECT added carries no UNION ALL in front of it. Each later one is
               // joined with UNION ALL, so the order of the branches does not matter.
               if (!string.IsNullOrEmpty(commandText))
               {
                   commandText += " union ALL ";
               }

               // Like reason 1, rows with a duplicated serial number or a duplicated name among
               // live non-root products are left out through g1 and g2.
               commandText +=
                   @"
                            select p.product_id as ErpProductID,p.serial_number as ErpProductNo,p.name as ErpProductName,2 as Reason,'修改' as message
                            from Products p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.product_id and qp.shopID={0}
                            left join Price d on d.p_id=p.product_id 
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.product_id and qpf.shopID={0} and qpf.state=2
                            left join (select serial_number,count(0) as num from Products p where p.deleted=0  and p.parent_id!='0'  GROUP BY p.serial_number) g1 on g1.serial_number=p.serial_number and g1.num>1
                            left join (select name,count(0) as num from Products p where p.deleted=0  and p.parent_id!='0'  GROUP BY p.name) g2 on g2.name=p.name and g2.num>1
                            where p.deleted=0  and p.parent_id!='0'  and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                            and (p.serial_number!=qp.ErpProductNo or p.name!=qp.ErpProductName --or p.EntryCode!=isnull(qp.barCode,'')
                            ) 
                            and g1.serial_number is null and g2.name is null and p.child_count=0 ";
           }

           // Deleted means the relation's product no longer exists, is not deleted=0 or is not a
           // leaf. Both tests sit in the LEFT JOIN, as p.child_count is NULL whenever
           // p.product_id is NULL.
           if (reasonType.IndexOf('3') > -1)
           {
               if (!string.IsNullOrEmpty(commandText))
               {
                   commandText += " union ALL ";
               }

               commandText +=
                   @"
                    select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                      from RaldalinProductRelations qp 
                        LEFT JOIN Products p on  p.deleted=0 and p.child_count=0 and qp.ErpProductID = p.product_id and qp.shopID ={0}
                      left join raldalinProductFail qpf on qpf.ErpProductID = qp.ErpproductID and qpf.shopID ={0}
                      and qpf.state = 3
                      where p.product_id is NULL and qpf.ErpProductID is null and qp.shopID ={0} ";
           }

           // Reason 4: one row per serial number shared by more than one live leaf product with a
           // parent_id other than '0'. The id and name come from one of the products that share
           // that number.
           if (reasonType.IndexOf('4') > -1)
           {
               if (!string.IsNullOrEmpty(commandText))
               {
                   commandText += " union ALL ";
               }

               commandText += @" select (select top 1 p1.product_id from Products p1 where p1.serial_number=p.serial_number) as ErpProductID,
                            p.serial_number as ErpProductNo,
                            (select top 1 p1.name from Products p1 where p1.serial_number=p.serial_number) as ErpProductName,
                            4 as Reason,'编号重复' as message
                             from Products p 
                            where p.deleted=0 and p.child_count=0 and p.parent_id!='0'  GROUP BY p.serial_number HAVING count(1)>1
                ";
           }

           // Reasons 6, 7 and 8 read the failure table directly for fail states 1, 2 and 3. They
           // return the stored failure message in place of a fixed label.
           if (reasonType.IndexOf('6') > -1)
           {
               if (!string.IsNullOrEmpty(commandText))
               {
                   commandText += " union ALL ";
               }
               //6.新增失败
               commandText += @"  select p.product_id as ErpProductID,p.serial_number as ErpProductNo,p.Name as ErpProductName,6 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN Products p on p.product_id=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=1
                ";
           }

           if (reasonType.IndexOf('7') > -1)
           {
               if (!string.IsNullOrEmpty(commandText))
               {
                   commandText += " union ALL ";
               }
               //7.修改失败
               commandText += @"   select p.product_id as ErpProductID,p.serial_number as ErpProductNo, p.Name as ErpProductName,7 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN Products p on p.product_id=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=2
                ";
           }

           // Reason 8 takes number and name from the relation row, not from Products, because the
           // product may no longer exist.
           if (reasonType.IndexOf('8') > -1)
           {
               if (!string.IsNullOrEmpty(commandText))
               {
                   commandText += " union ALL ";
               }
               //8.删除失败
               commandText += @"   select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={0}
                            where qpf.ShopID={0} and qpf.state=3
                ";
           }

           // A reasonType that matches none of the digits 1, 2, 3, 4, 6, 7, 8 builds no SQL. An
           // empty list is returned without touching the database.
           if (string.IsNullOrWhiteSpace(commandText))
           {
               return list;
           }
           #endregion

           // Wrapping the union as derived table y lets the builder page it and filter it on the
           // y.* columns.
           commandText = "(" + commandText + ")y";

           // The UNION fragments use only {0}. They contain no literal braces, so string.Format
           // accepts the text.
           db.AddSelect(string.Format(commandText, shopId, PriceTypeTest[raldalinConfig.PriceType], 
               PriceTypeTest[raldalinConfig.MktPriceType], PriceTypeTest[raldalinConfig.CostPriceType]), "y.ErpProductID");

           // Reason rows are also filtered by the same reasonType string through AddInWhere, in
           // addition to the branch selection above.
           db.AddInWhere("y.Reason", reasonType);
           db.AddWhereByTextBox("y.ErpProductNo", erpProductNo, QueryOperator.Like);
           db.AddWhereByTextBox("y.ErpProductName", erpProductName, QueryOperator.Like);
           var dt = db.GetResultToTable(pageCurrent, out  rowCount, out execCount);
           list = dt.ToEntitiyList<RaldalinProductRelations>();

           return list;
       }

       /// <summary>
       /// Finds the ERP product id linked to a shop SKU for a given owner and shop. The values are
       /// passed as parameters, not spliced into the SQL. Returns the string '-2' when no relation
       /// matches or the linked product row no longer exists.
       /// </summary>
       public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopId, string skuId, string ownerId)
       {
           db.AddInParam("EcShopSkuID", skuId);
           db.AddInParam("OwnerID", ownerId);
           db.AddInParam("shopID", shopId);
           // Only the first matching relation is used. The outer query returns nothing if that
           // product id is absent from Products.
           string sql = "select product_id from Products where product_id in (select top(1) ErpProductID from RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopID=@shopID)";
           string prec = db.GetString(sql);
           if (string.IsNullOrEmpty(prec))
               return "-2";
           else
               return prec;
       }

       /// <summary>
       /// Convenience overload: it packs the search text and relation type into a QueryPageParam,
       /// runs the paged query, and copies the row count back out.
       /// </summary>
       public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, string relationsType, int shopId, int pageCurrent, int pageSize, out int rowCount)
       {
           var dicWhere = new Dictionary<string, string>()
                {
                    {"EcShopSkuNo", ecShopSkuNo},
                    {"RelationsType", relationsType}
                };

           var queryParam = new QueryPageParam
            {
                shopId = shopId,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere
            };

           var result = GetRaldalinProductRelations(db, queryParam);
           // The query overload writes the total row count onto queryParam, which is why it is
           // read after the call.
           rowCount = queryParam.rowCount;

           return result;
       }

       /// <summary>
       /// Pages through the shop's live leaf products with a parent_id other than '0', each joined
       /// to its relation row if one exists. Products without a link come back with null relation
       /// fields.
       /// </summary>
       public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
       {
           // The shop's config is read first because its price-type settings pick the three Price
           // columns spliced into the SQL below.
           var raldalinConfig = new RaldalinDal().GetRaldalinConfig(db, query.shopId.ToString());

           // This call both returns extra WHERE text and registers its parameters on db. It must
           // run before GetResultToTable so that those parameters go with the query.
           string commandSpce = GetProductWhereByDicWhere(db, query.dicWhere);

           // IsStop is 1 for products with Deleted=2. 'p.Deleted!=1' lets those rows through, but
           // the helper adds 'p.deleted=0' unless isShowStop is true, so they appear only when
           // isShowStop is requested.
           var commandText = $@"select
                                qp.ID,
                                qp.EcShopProductID,
                                qp.EcShopSkuID,
                                qp.EcShopSkuNo,
                                qp.EcShopSkuName,
                                qp.EcShopSpecification,
                                p.product_id as ErpProductID,
                                p.serial_number as ErpProductNo,
                                p.name as ErpProductName,
                                qp.CreateTime,
                                qp.OwnerID,
                                qp.OwnerNo,
                                qp.OwnerName, 
                                d.{PriceTypeTest[raldalinConfig.MktPriceType]} as MktPrice,
                                d.{PriceTypeTest[raldalinConfig.PriceType]} as Price,
                                d.{PriceTypeTest[raldalinConfig.CostPriceType]} as CostPrice,
                                qp.IsSpec,
                                qp.SpecJson, 
                                qp.IsEcDelete, 
(case when p.Deleted =2 then 1 else 0 end)as IsStop,
p.standard as package,
                                p.modal as modelType                            from products p 
                            left join Price d on d.p_id=p.product_id  AND d.u_id=p.unit1_id
                            LEFT JOIN RaldalinProductRelations qp on p.product_id=qp.ErpProductID and qp.shopID={query.shopId}
                            where p.parent_id!='0' and  p.Deleted!=1 and p.child_count=0 {commandSpce}";

           db.AddSelect("(" + commandText + ")y", "y.ErpProductID");
           db.PageSize = query.pageSize;

           int execCount;
           int rowCount;
           var dt = db.GetResultToTable(query.pageIndex, out  rowCount, out  execCount);

           // pageCount receives the builder's second out value, execCount, not a count computed
           // here.
           query.rowCount = rowCount;
           query.pageCount = execCount;

           return dt.ToEntitiyList<RaldalinProductRelations>();
       }

       /// <summary>
       /// Turns the search dictionary into extra AND conditions on p (Products) and qp (the
       /// relation) for the query above, adding parameters to db as it goes. A null or empty
       /// dictionary returns an empty string and adds no condition at all, not even the default
       /// deleted=0.
       /// </summary>
       protected string GetProductWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
       {
           if (dicWhere == null || !dicWhere.Any())
               return string.Empty;

           string ecSpecNo;
           string relationsType;
           string erpCalssID;
           string standard;
           string modalType;
           string isDelete;

           StringBuilder stringBuilder=new StringBuilder();

           // The search text becomes a contains match, for example 'abc' becomes '%abc%'. It is
           // tried against the ERP serial number, the ERP name, the shop SKU number and the shop
           // SKU name.
           if (dicWhere.TryGetValue("EcShopSkuNo",out ecSpecNo) && !string.IsNullOrWhiteSpace(ecSpecNo))
           {

               db.AddInParam("EcShopSkuNo", "%"+ecSpecNo+"%");
               stringBuilder.Append(" and (p.serial_number like @EcShopSkuNo or p.name like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
           }

           if (dicWhere.TryGetValue("RelationsType", out relationsType) && !string.IsNullOrWhiteSpace(relationsType))
           {
               // RelationsType '1' keeps only linked products and '2' keeps only unlinked ones.
               // Any other value adds no condition.
               switch (relationsType)
               {
                   case "1":
                       stringBuilder.Append(" and qp.ID is not null");
                       break;
                   case "2":
                       stringBuilder.Append(" and qp.ID is null");
                       break;
               }
           }

           // ParID selects products by parent_id. With OnlySibling true the parent must match
           // exactly.
           if (dicWhere.TryGetValue("ParID", out erpCalssID) && !string.IsNullOrWhiteSpace(erpCalssID))
           {
               db.AddInParam("ParID", erpCalssID);

               string onlySibling;
               if (dicWhere.TryGetValue("OnlySibling", out onlySibling) && !string.IsNullOrWhiteSpace(onlySibling) && onlySibling.ToBool())
               {
                   stringBuilder.Append(" and p.parent_id=@ParID");
               }
               else
               {
                   // Otherwise it is a prefix match on the length of ParID. For example, ParID
                   // '0001' gives left(p.parent_id,4)=@ParID, which also matches parent_id
                   // '000102'.
                   stringBuilder.Append($" and left(p.parent_id,{erpCalssID.Length})=@ParID");
               }
           }

           if (dicWhere.TryGetValue("Standard", out standard) && !string.IsNullOrWhiteSpace(standard))
            {
                db.AddInParam("Standard", standard);
                stringBuilder.Append(" and p.Standard=@Standard");
            }

           if (dicWhere.TryGetValue("ModelType", out modalType) && !string.IsNullOrWhiteSpace(modalType))
           {
               db.AddInParam("Type", modalType);
               stringBuilder.Append(" and p.[modal]=@Type");
           }

           // Unless isShowStop is present and true, only products with deleted=0 are kept.
           if (!(dicWhere.TryGetValue("isShowStop", out isDelete) && !string.IsNullOrWhiteSpace(isDelete) && isDelete.ToBool()))
           {
               stringBuilder.Append(" and p.deleted=0");
           }

           return stringBuilder.ToString();
       }

       /// <summary>
       /// Lists linked products of this shop that need an update: the live product's serial number,
       /// name or barcode differs from what the relation stored, and there is no update-failure
       /// record (fail state 2). Products in a duplicated serial-number group are left out.
       /// </summary>
       public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
       {
           // Same placeholder layout as GetAddProduct ({0} shop, {1} top, {2}-{4} price columns).
           // This query also returns the relation's shop product and SKU ids, plus rate4 as
           // UnitRate3.
           string commandText = @"select {1} qp.EcShopProductID,qp.EcShopSkuID,p.product_id as ErpProductID,p.serial_number as ErpProductNo,p.name as ErpProductName,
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
                        left join Price d on d.p_id=p.product_id  AND d.u_id=p.unit1_id 
                        left join RaldalinProductFail qpf on qpf.ErpProductID=p.product_id and qpf.shopID={0} and qpf.state=2
                        left join (select serial_number,count(0) as num from Products p where p.deleted=0 and p.parent_id!='0' GROUP BY p.serial_number) g1 on g1.serial_number=p.serial_number and g1.num>1
                        
                        where p.deleted=0 and p.parent_id!='0' and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                        and (p.serial_number!=qp.ErpProductNo or p.Name!=qp.ErpProductName or barCode!=isnull(qp.barCode,'') 
                         ) 
                        and g1.serial_number is null ";

            string strTop = "";
            if (top != 0)
            {
                strTop = "top " + top;
            }

           // Each lookup throws if the config's price type is not in PriceTypeTest.
           return db.GetEntityList<RaldalinProductRelations>(string.Format(commandText, shopID, strTop,
               PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.MktPriceType], PriceTypeTest[raldalinConfig.CostPriceType]));
       }

       /// <summary>
       /// Returns at most the first page of 10 live leaf products whose serial number equals
       /// ecShopSkuNo exactly, each with its relation for the shop if one exists.
       /// </summary>
       public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo,
                                                                         int shopId)
       {
           int execCount, rowCount;
           int pageCurrent = 1;
           // Page size and page 1 are fixed, so at most 10 rows come back.
           db.PageSize = 10;
           db.AddSelect(@"Products p 
                left join Price d ON d.p_id=p.product_id 
                LEFT JOIN RaldalinProductRelations qp on p.product_id=qp.ErpProductID and qp.shopID=" + shopId, "p.product_id");
           // These filters use unqualified column names, which resolve against the joined tables.
           db.AddFilter("deleted=0");
           db.AddFilter("child_count=0");
           var raldalinDAL = new RaldalinDal();


           var raldalinConfig = raldalinDAL.GetRaldalinConfig(db, shopId.ToString());

           db.ColumnNames = string.Format(@"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.product_id as ErpProductID,
                    p.serial_number as ErpProductNo,p.name as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName, 
                    d.{0} as MktPrice,d.{1} as Price,d.{2} as CostPrice,qp.IsSpec,qp.SpecJson ", PriceTypeTest[raldalinConfig.MktPriceType],
                    PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.CostPriceType]);

           // The number is passed as a parameter and compared with '=', so no wildcard matching
           // takes place.
           db.AddInParam("ecShopSkuNo", ecShopSkuNo);

           db.AddFilter("(p.serial_number = @ecShopSkuNo)");

           DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out execCount);

           return dt.ToEntitiyList<RaldalinProductRelations>();
       }

       /// <summary>
       /// 根据名称查询
       /// </summary>
       /// <returns></returns>
       public override QueryListResult<PtypeInfo> GetErpProductSpecByNameList(IDataBase db,QueryPageParam param)
       {
           // Groups live leaf products by name and pages through the groups. pid is the smallest
           // product_id in a group, specNum counts its products, and syncNum counts products with
           // that name linked to the shop.
           var keyWord = param.keyword;
           var _shopId = param.shopId;
           var pageCurrent = param.pageIndex;
           var execCount = 0;

           db.PageSize = param.pageSize;
           int rowCount;

           string pFullName="";
           // The keyword becomes a parameter inside a contains match on serial number or name.
           // With no keyword the condition is empty and every name group is listed.
           if (!string.IsNullOrEmpty(keyWord))
           {
               db.AddInParam("keyword",keyWord);

               pFullName = "and (p.serial_number like '%'+@keyword+'%' or p.name like '%'+@keyword+'%')";
           }

           // param.extParam must not be null here. The SyncState filters apply to the derived
           // table y, comparing specNum with SyncNum. For example, a name with 3 products of which
           // 2 are linked has specNum 3 and syncNum 2, so it is listed only under '2'.
           if (param.extParam.ContainsKey("SyncState"))
           {
               switch (param.extParam["SyncState"].ToString())
               {
                   case "0": //未同步
                       db.AddFilter("SyncNum=0");
                       break;
                   case "1": //已同步
                       db.AddFilter("specNum = SyncNum");
                       break;
                   case "2": //部分
                       db.AddFilter("specNum >SyncNum and SyncNum > 0 ");
                       break;
               }
           }

           // IsSepc (spelled as in the lookup key) '0' keeps names that occur once and '1' keeps
           // names that occur more than once. The HAVING clause acts on the grouped count.
           string having="";
           string isSpec;
           if (param.dicWhere.TryGetValue("IsSepc", out isSpec) && !string.IsNullOrWhiteSpace(isSpec))
           {
               switch (isSpec)
               {
                   case "0": //非多规格
                       having = " having COUNT(0)=1";
                       break;
                   case "1": //多规格
                       having = " having COUNT(0)>1";
                       break;
               }
           }

           // syncNum is a correlated count over every product with the same name. That includes
           // deleted products and products that are not leaves, because the subquery does not
           // filter on those columns.
           var commandText = $@"select min(product_id) as pid,Name as PFullName,MIN(serial_number) as PUserCode,COUNT(0) as specNum, (
                                     SELECT COUNT(0) FROM Products a  
                                     INNER JOIN RaldalinProductRelations b ON a.product_id=b.erpProductId AND b.shopId={_shopId}
                                     WHERE a.Name=p.Name
                                     ) AS syncNum 
                                    from Products p
                                    where  child_count=0 and deleted=0  {pFullName}
                                    group  by Name {having}";

           db.AddSelect("(" + commandText + ")y", "y.pid");

           var dt = db.GetResultToTable(pageCurrent, out rowCount, out execCount);

           // The paging totals from the builder are copied into the result together with the
           // requested page index and size.
           var result = new QueryListResult<PtypeInfo>()
           {
               pagecount = execCount,
               count = rowCount,
               pageindex = param.pageIndex,
               pagesize = param.pageSize,
               list=dt.ToEntitiyList<PtypeInfo>()
           };

           return result;
       }

       /// <summary>
       /// 根据分组查询
       /// </summary>
       /// <returns></returns>
       public override QueryListResult<PtypeInfo> GetErpProductSpecList(IDataBase db, QueryPageParam param)
       {
           // Pages through the groups recorded in RaldalinProductSpecAIResult that have more than
           // one member, each joined to the product row named by its group id. SyncNum counts how
           // many members are linked to this shop.
           var keyWord = param.keyword;
           var _shopId = param.shopId;
           var pageCurrent = param.pageIndex;

           // The HAVING keeps only groups with at least two members. Single-member groups never
           // appear in this list.
           var commandText = $@"(select ErpGroupPtypeId,COUNT(id) as specNum from RaldalinProductSpecAIResult GROUP BY ErpGroupPtypeId HAVING COUNT(id)>1) b
                            left join Products p on b.ErpGroupPtypeId=p.product_id";

           // Groups with no linked member find no row in c, which is why each use of c.SyncNum is
           // wrapped in isnull(...,0).
           commandText +=
                $" left join (select a.ErpGroupPtypeID,COUNT(b.ErpProductID) SyncNum from RaldalinProductSpecAIResult a inner join RaldalinProductRelations b on a.ErpPtypeID = b.ErpProductID and b.shopId={_shopId} group by a.ErpGroupPtypeID) c on b.ErpGroupPtypeID = c.ErpGroupPtypeID ";


           db.AddSelect(commandText,"p.product_id");
           db.AddFilter("deleted=0");
           db.AddFilter("child_count=0");

           if (!string.IsNullOrEmpty(keyWord))
           {
               db.AddInParam("keyword", keyWord);
               db.AddFilter(string.Format("(p.name like '%'+@keyword+'%')", keyWord));
           }

           // SyncState '0' keeps groups with no linked member, '1' groups where every member is
           // linked, and '2' groups that are partly linked. For example, specNum 4 with SyncNum 1
           // falls under '2'.
           if (param.extParam.ContainsKey("SyncState"))
           {
               switch (param.extParam["SyncState"].ToString())
               {
                   case "0": //未同步
                       db.AddFilter("isnull(c.SyncNum,0) = 0");
                       break;
                   case "1": //已同步
                       db.AddFilter("specNum = isnull(c.SyncNum,0)");
                       break;
                   case "2": //部分
                       db.AddFilter("specNum > isnull(c.SyncNum,0) and isnull(c.SyncNum,0) > 0 ");
                       break;
               }
           }

           // Prec and ParID both come from the group's product id. The keyword filter above looks
           // at the name only.
           db.ColumnNames = "class_id as PtypeID,serial_number as PUserCode,name as PFullName,child_count as Soncount,p.product_id as Prec,specNum,b.ErpGroupPtypeId as ParID,isnull(c.SyncNum,0) as SyncNum   ";

           db.PageSize = param.pageSize;

           int rowCount;
           int execCount;
           var dt = db.GetResultToTable(pageCurrent, out rowCount, out execCount);

           var result = new QueryListResult<PtypeInfo>()
           {
               pagesize = param.pageSize,
               pageindex = param.pageIndex,
               pagecount = execCount,
               count = rowCount,
               list=dt.ToEntitiyList<PtypeInfo>()
           };

           return result;
       }

       /// <summary>
       /// Pages through live leaf products that have at least one row in
       /// RaldalinProductSpecAIResult. The keyword matches serial number or name.
       /// </summary>
       public override List<PtypeInfo> GetErpAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent,
                                                          int pageSize, out int rowCount)
       {
           db.PageSize = pageSize;
           db.AddSelect("Products  p left join RaldalinProductSpecAIResult raldalin on p.product_id=raldalin.ErpPtypeID",
                        "p.product_id");
           db.AddFilter("deleted=0");
           db.AddFilter("child_count=0");
           // With the LEFT JOIN, a non-null raldalin.ID means a matching result row exists.
           // GetErpUnAnalysisSpec below tests the opposite.
           db.AddFilter("raldalin.ID is not null");
           db.ColumnNames =
               "class_id as PtypeID,serial_number as PUserCode,name as PFullName,child_count as Soncount,parent_id as ParID,p.product_id as Prec ";
           if (!string.IsNullOrEmpty(keyword))
           {
               db.AddInParam("keyword", keyword);
               db.AddFilter(string.Format("(p.serial_number like '%'+@keyword+'%' or p.name like '%'+@keyword+'%')", keyword));
           }

           int execCount;
           var dt = db.GetResultToTable(pageCurrent, out rowCount, out execCount);
           return dt.ToEntitiyList<PtypeInfo>();
       }

       /// <summary>
       /// Counterpart of GetErpAnalysisSpec. It pages through live leaf products that have no row
       /// in RaldalinProductSpecAIResult.
       /// </summary>
       public override List<PtypeInfo> GetErpUnAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent,
                                                          int pageSize, out int rowCount)
       {
           db.PageSize = pageSize;
           db.AddSelect("Products  p left join RaldalinProductSpecAIResult raldalin on p.product_id=raldalin.ErpPtypeID",
                        "p.product_id");
           db.AddFilter("deleted=0");
           db.AddFilter("child_count=0");
           db.AddFilter("raldalin.ID is null");
           db.ColumnNames =
               "class_id as PtypeID,serial_number as PUserCode,name as PFullName,child_count as Soncount,parent_id as ParID,p.product_id as Prec ";
           if (!string.IsNullOrEmpty(keyword))
           {
               db.AddInParam("keyword", keyword);
               db.AddFilter(string.Format("(p.serial_number like '%'+@keyword+'%' or p.name like '%'+@keyword+'%')", keyword));
           }

           int execCount;
           var dt = db.GetResultToTable(pageCurrent, out rowCount, out execCount);
           return dt.ToEntitiyList<PtypeInfo>();
       }

       /// <summary>
       /// Returns the products recorded as members of the group whose id is prec, priced from the
       /// unit1 row of Price using the shop's configured columns. Market price is the fixed value
       /// -1.00.
       /// </summary>
       public override List<RaldalinProductRelations> GetErpProductSpecResultListByPrec(IDataBase db, int shopID, int prec, bool haveSetRelation = false)
       {
           // Throws if the config's price or cost type is not a key of PriceTypeTest.
           var raldalinConfig=new RaldalinDal().GetRaldalinConfig(db,shopID.ToString());
           string commandText = $@"
                select p.product_id as ErpProductID,p.serial_number as ErpProductNo,p.name as ErpProductName,p.standard as package,p.[modal] as modelType,
                pe.{PriceTypeTest[raldalinConfig.PriceType]} as Price,cast(pe.{PriceTypeTest[raldalinConfig.CostPriceType]} as Decimal(18,4)) as CostPrice,-1.00 as mktPrice               
                from  Products p
                LEFT JOIN price pe ON pe.p_id=p.product_id  AND pe.u_id=p.unit1_id
                where p.product_id in
                (
                select ErpPtypeId from RaldalinProductSpecAIResult  where ErpGroupPtypeId={prec}
                )    
               ";

           // By default, products already linked to this shop are left out. Passing
           // haveSetRelation true returns every member.
           if (!haveSetRelation)
           {
               commandText += $" AND Not EXISTS (select ErpProductID from RaldalinProductRelations where ErpProductID=p.product_id and shopId={shopID}) ";
           }

           return db.GetDataTable(commandText).ToEntitiyList<RaldalinProductRelations>();

       }

       /// <summary>
       /// Returns the live leaf products whose name equals param.ErpProductName exactly, with
       /// barcode, units, rates and prices cast to decimal(18,4). Products already linked to the
       /// shop are skipped unless HaveSetRelation is set.
       /// </summary>
       public override List<RaldalinProductRelations> GetErpProductSpecResultListByName(IDataBase db, QuerySpecParam param)
       {
           var _shopId = param.ShopId;
           var erpProductName = param.ErpProductName;
           var haveSetRelation = param.HaveSetRelation;
           var raldalinConfig = new RaldalinDal().GetRaldalinConfig(db, _shopId.ToString());
           // The name is bound as @pfullname. The shop id and the price column names come from
           // code and are spliced into the text.
           string commandText = $@"
                select p.product_id as ErpProductID,p.serial_number as ErpProductNo,p.name as ErpProductName,[Standard] package,p.[modal] as modelType,
                (select top 1 barcode from barcode b where p.product_id=b.p_id order by BarcodeType desc) as barCode,
                cast(pe.{PriceTypeTest[raldalinConfig.PriceType]} as Decimal(18,4)) as Price,
                cast(pe.{PriceTypeTest[raldalinConfig.CostPriceType]} as Decimal(18,4)) as CostPrice,
                cast(pe.{PriceTypeTest[raldalinConfig.MktPriceType]} as Decimal(18,4)) as mktPrice,
                (SELECT x.name FROM unit x  where x.unit_id=p.unit1_id ) as unit,
                (select x.name FROM unit x  where x.unit_id=p.unit2_id ) as bigUnit1,
                p.rate2  as UnitRate1,
                (select x.name FROM unit x  where x.unit_id=p.unit3_id ) as bigUnit2,
                p.rate3 as UnitRate2
                from  Products p
                LEFT JOIN price pe ON pe.p_id=p.product_id AND pe.u_id=p.unit1_id
                where p.name=@pfullname and  p.deleted=0 and p.child_count=0 ";
           if (!haveSetRelation)
           {
               commandText += $" AND Not EXISTS (select ErpProductID from RaldalinProductRelations where ErpProductID=p.product_id and shopId={_shopId}) ";
           }

           // The parameter is added before GetDataTable runs, which is when it is sent with the
           // query.
           db.AddInParam("pfullname", erpProductName);
           return db.GetDataTable(commandText).ToEntitiyList<RaldalinProductRelations>();
       }

       /// <summary>
       /// Loads ERP product data for a set of shop SKU ids. Returns null when the list is null or
       /// empty. Otherwise it returns two tables in one round trip.
       /// </summary>
       public override PtypeQuery GetProductByEcshopSkuIds(IDataBase db, QueryPtypeParam queryParam)
       {
           var shopID = queryParam.shopID;
           var skuIds = queryParam.skuIds;

           if (skuIds == null || skuIds.Count == 0)
               return null;

           // The SKU ids are joined into the text of an IN list, which is placed in both
           // statements below.
           var skuIdStr = skuIds.ToJoinSqlString();

           // First statement: one row per product linked in this shop to one of the SKUs. The
           // WHERE repeats the join conditions, so products without such a link are dropped.
           // Second statement: every Price row of those products whose unit is not deleted, each
           // with its unit name and one barcode for that unit.
           string sql = $@"select 
	                            p.class_id as ptypeid,
	                            p.product_id as prec,
	                            p.name as pfullname,
	                            p.unit1_id,
	                            p.unit2_id,
	                            p.rate2,
	                            p.unit3_id,
	                            p.rate3,
	                            p.unit4_id,
	                            p.rate4,
	                            p.TaxRate,
	                            qpr.EcShopSkuID,
	                            qpr.EcShopProductID
                            from Products p
                            left JOIN RaldalinProductRelations qpr on p.product_id=qpr.ErpProductID and qpr.shopID={shopID}
                            where p.product_id=qpr.ErpProductID and qpr.shopID={shopID} and qpr.EcShopSkuID in ({skuIdStr});
            
                            SELECT 
	                            price.p_id as prec,
	                            price.retailprice,
	                            price.unittype,--1基础单位，2辅助单位2
	                            u.unit_id,
	                            u.name as unitName,
	                            (SELECT top 1 BarCode FROM barcode where UnitID=price.u_id and p_id=price.p_id) as barCode
                            FROM price
                            left join  unit u on u.unit_id=price.u_id
                            where u.deleted=0 and price.p_id in (
	                            select p.product_id from Products p
	                            inner join RaldalinProductRelations qpr on p.product_id=qpr.ErpProductID
	                            where qpr.shopID={shopID} and qpr.EcShopSkuID in ({skuIdStr})
                            );";

           // Table order follows statement order: Tables[0] holds the product rows and Tables[1]
           // holds the unit price rows.
           var ds = db.GetDataSet(sql);
           var result = new PtypeQuery()
           {
               ptype = ds.Tables[0],
               ptypeUnits = ds.Tables[1]
           };

           return result;
       }
    }
}

/*
 * Links ERP products in ptype to e-shop SKUs stored in RaldalinProductRelations, one shop at a
 * time, and reads or maintains those links mostly by building SQL text for an IDataBase object.
 * Paged methods first register a table expression, filters, parameters, ColumnNames and PageSize
 * on the same db instance and then make a single GetResultToTable call. Because that object
 * carries state between calls, every setup step has to come before the fetch. Price columns are
 * chosen per shop: RaldalinDal.GetRaldalinConfig supplies integer price types, and PriceTypeTest
 * maps them to PType_Price column names that are spliced into the SQL. Other queries find products
 * to add, update or delete on the shop side, list failures recorded in RaldalinProductFail, report
 * AI spec grouping results, and read configured custom field values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.CustomField;

using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QP.QP3SV41
{

    /// <summary>
    /// Derives from IProduct and overrides its members with SQL written against the ptype,
    /// PType_Price and Raldalin tables.
    /// </summary>
    public class Product : IProduct
    {


        public override string GetDBTS(IDataBase db)
        {
            string sql = "SELECT top 1 @@DBTS from  PriceTrack_Sale";
            RaldalinDal qd = new RaldalinDal();
            // GetBytes reads the rowversion as raw bytes, and RaldalinDal turns them into the
            // returned string.
            return qd.ConvertToTimeSpanString(db.GetBytes(sql));
        }

        /// <summary>
        /// Packs the loose arguments into a QueryPageParam, with EcShopSkuNo and RelationsType as
        /// dicWhere entries, and delegates to the QueryPageParam overload.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            Dictionary<string, string> dicQuery = new Dictionary<string, string>();
            dicQuery.Add("EcShopSkuNo", EcShopSkuNo);
            dicQuery.Add("RelationsType", RelationsType);
            QueryPageParam query = new QueryPageParam()
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicQuery,
            };
            List<RaldalinProductRelations> list = this.GetRaldalinProductRelations(db, query);
            // The count is known only after the overload has run GetResultToTable and written it
            // onto query.
            rowCount = query.rowCount;
            return list;
        }
        /// <summary>
        /// Pages through the ptype rows kept by deleted=0 and sonnum=0, joined with their prices
        /// and, when one exists, their relation row for query.shopId. Products without a relation
        /// still appear, with null qp columns. rowCount and pageCount are written back onto query.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            // The shop config decides which PType_Price columns become MktPrice, Price and
            // CostPrice. A price type that is not a key of PriceTypeTest throws at the indexer.
            var qc = new RaldalinDal().GetRaldalinConfig(db, query.shopId.ToString());
            //获取查询条件
            string where = GetProductWhereByDicWhere(db, query.dicWhere);
            // shopID sits in the ON clause of the relation join so that unlinked products survive
            // the LEFT JOIN. Placeholder {4} receives the filter text, which starts with " and"
            // and so extends the fixed conditions.
            string sqltable = string.Format(@"select
                                qp.ID,
                                qp.EcShopProductID,
                                qp.EcShopSkuID,
                                qp.EcShopSkuNo,
                                qp.EcShopSkuName,
                                qp.EcShopSpecification,
                                p.typeId AS ERPType,
                                p.rec as ErpProductId,
                                p.usercode as ErpProductNo,
                                p.fullname as ErpProductName,
                                qp.CreateTime,
                                qp.OwnerID,
                                qp.OwnerNo,
                                qp.OwnerName, 
                                d.{0} as MktPrice,
                                d.{1} as Price,
                                d.{2} as CostPrice,
                                qp.IsSpec,
                                qp.SpecJson,
                                qp.IsEcDelete
                            from ptype p 
                            left join PType_Price d on d.ptypeid=p.typeId 
                            LEFT JOIN RaldalinProductRelations qp on p.rec=qp.ErpProductID and qp.shopID={3}
                            where deleted=0 and sonnum=0 {4}"
                , PriceTypeTest[qc.MktPriceType]
                , PriceTypeTest[qc.PriceType]
                , PriceTypeTest[qc.CostPriceType]
                , query.shopId
                , where);
            // The whole statement is wrapped as derived table y, so the helper sees the column
            // aliases and the filters stay inside the subquery; no AddFilter call is needed.
            db.AddSelect("(" + sqltable + ")y", "y.ErpProductID");
            db.PageSize = query.pageSize;
            int rowCount, pageCount;
            // Runs the registered select for the requested page, using the PageSize set just
            // above.
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// Turns the recognised dicWhere keys into SQL fragments that each begin with " and", and
        /// registers the matching parameters on db as a side effect. It must therefore run before
        /// the fetch. Unknown keys are ignored, and a null or empty dictionary yields an empty
        /// string with no parameters added.
        /// </summary>
        protected string GetProductWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string EcShopSkuNo = null;
            string RelationsType = null;
            string ParID = null;
             var strBuilder = new StringBuilder();
           
            // The search text is wrapped in % for a contains-match on ERP code, ERP name, shop SKU
            // code and shop SKU name, all through one parameter. For example, "ab" is bound as
            // "%ab%".
            if (dicWhere.TryGetValue("EcShopSkuNo", out EcShopSkuNo) && !string.IsNullOrWhiteSpace(EcShopSkuNo))
            {
                db.AddInParam("EcShopSkuNo", "%" + EcShopSkuNo + "%");
                strBuilder.Append(" and (p.usercode like @EcShopSkuNo or p.fullname like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }

            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                // RelationsType "1" keeps products that have a relation row for the shop, and "2"
                // keeps those without one. Any other value adds no condition.
                switch (RelationsType)
                {
                    case "1":
                        strBuilder.Append(" and qp.ID is not null");
                        break;
                    case "2":
                        strBuilder.Append(" and qp.ID is null");
                        break;
                }
            }

            if (dicWhere.TryGetValue("ParID", out ParID) && !string.IsNullOrWhiteSpace(ParID))
            {
                db.AddInParam("ParID", ParID);
                // Matches products whose parid starts with the given value, with the prefix length
                // taken from ParID.Length. For example, ParID "00001" produces
                // left(p.parid,5)=@ParID.
                strBuilder.Append(string.Format(" and left(p.parid,{0})=@ParID", ParID.Length));
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// Exact-match lookup for one shop. It returns products whose ERP code or name, or linked
        /// SKU code or name, equals ecShopSkuNo. The query is built directly with AddSelect,
        /// AddFilter and ColumnNames rather than as a derived table.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            int rowCount;
            int pageCount;
            int pageCurrent = 1;
            // PageSize is fixed at 10 and only page 1 is fetched, so at most 10 matches come back.
            db.PageSize = 10;
             db.AddSelect(@"ptype p 
                left join PType_Price d on d.ptypeid=p.typeId 
                LEFT JOIN RaldalinProductRelations qp on p.rec=qp.ErpProductID and qp.shopID=" + shopId,
                 "p.rec");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            // Price columns follow the shop config, as in the paged overload, and feed the
            // ColumnNames format below.
            var qc = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
            db.ColumnNames = string.Format(@"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.rec as ErpProductID,
                    p.usercode as ErpProductNo,p.fullname as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName, 
                    d.{0} as MktPrice,d.{1} as Price,d.{2} as CostPrice,qp.IsSpec,qp.SpecJson " ,
                PriceTypeTest[qc.MktPriceType],
                PriceTypeTest[qc.PriceType],
                PriceTypeTest[qc.CostPriceType]
                );
            // The raw value is bound without % wrapping, so every comparison below is an equality
            // test.
            db.AddInParam("ecShopSkuNo", ecShopSkuNo);
            db.AddFilter("(p.usercode = @ecShopSkuNo or p.fullname = @ecShopSkuNo or qp.EcShopSkuNo = @ecShopSkuNo or qp.EcShopSkuName = @ecShopSkuNo)");
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }


        /// <summary>
        /// Resolves an e-shop SKU, together with its owner and shop, to the ERP typeid through a
        /// relation row. If the relation or the ptype row is missing, the typeid comes back null or
        /// empty and "-2" is returned instead.
        /// </summary>
        public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopID, string skuID, string skuOwnerID)
        {
            db.AddInParam("EcShopSkuID", skuID);
            db.AddInParam("OwnerID", skuOwnerID);
            db.AddInParam("shopID", shopID);
            
            string result;
            // top(1) keeps the subquery scalar when several relation rows share the same SKU,
            // owner and shop. No ORDER BY is given, so which of them is used is not fixed.
            var PtypeTypeID = "select typeid from ptype where rec=(select top(1) ErpProductID from RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopID=@shopID)";
            string typeid = db.GetString(PtypeTypeID);
            if (string.IsNullOrEmpty(typeid))
            {
                result = "-2";//表示已经删除
            }
            else
            {
                result = typeid;
            }
            return result;
        }

        /// <summary>
        /// Deletes this shop's relation rows whose ErpProductID has no ptype row at all. The
        /// subquery spans every shop and the shop filter is applied in the outer WHERE. ptype rows
        /// with deleted set still count as existing, because the only test is p.rec is null.
        /// </summary>
        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            string sql = @"delete RaldalinProductRelations where ID in 
                                         (select qp.ID from RaldalinProductRelations qp left join ptype p on p.rec=qp.ErpProductID
                                          where p.rec is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Pages through ERP products that are linked to the shop and still exist in ptype,
        /// optionally narrowed by code and name with Like matches.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID,
            int pageCurrent, int pageSize, out int rowCount)
        {
            var list = new List<RaldalinProductRelations>();

            db.PageSize = pageSize;
            // shopID is tested in the ON clause, so relation rows from other shops get a null
            // p.rec and are dropped by the p.rec is not null filter.
            db.AddSelect("RaldalinProductRelations qp " +
                " LEFT JOIN ptype p on p.rec=qp.ErpProductID and qp.shopID=" + shopID,
                 "qp.ErpProductID");
                db.AddFilter("p.rec is not null");
                db.ColumnNames =
                    "p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName ";
            db.AddWhereByTextBox("p.usercode", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.fullname",  ErpProductName, QueryOperator.Like);
            return db.GetResultToTable(pageCurrent, out rowCount, out var pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Builds one SELECT per reason digit found in ReasonType, joins them with UNION ALL and
        /// pages over the combined set. Every branch yields ErpProductID, ErpProductNo,
        /// ErpProductName, a numeric Reason and a message in the same order, so the branches line
        /// up column for column.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID,
           int pageCurrent, int pageSize, out int rowCount)
        {
            var list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            int pageCount;
            string sqltab = "";

            // ReasonType is scanned character by character, so "13" selects reasons 1 and 3.
            // Reason 1 covers live products with no relation and no state-1 failure for the shop.
            if (ReasonType.IndexOf('1') > -1)//新增
            {
                // g1 counts live products per usercode and joins only where the count is above 1.
                // Requiring g1.usercode is null therefore drops every product whose code is
                // shared; reason 4 lists those codes instead.
                sqltab = @"
                            select p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,1 as Reason,'新增' as message
                            from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.rec and qpf.shopID={0} and qpf.state=1
                            left join (select usercode,count(0) as num from ptype p where p.deleted=0 and p.sonnum=0 GROUP BY p.usercode) g1 on g1.usercode=p.usercode and g1.num>1
                            where p.deleted=0 and p.sonnum=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                            and g1.usercode is null
                   ";
            }
            // Reason 2 covers linked products with no state-2 failure whose code, name or barcode
            // differ from the values stored on the relation. A null relation barCode compares as
            // an empty string. Shared codes are excluded, as in reason 1.
            if (ReasonType.IndexOf('2') > -1)//修改
            {
                // " union ALL " is prepended only when earlier text exists, so any non-empty
                // choice of reasons produces one well-formed union.
                if (!string.IsNullOrEmpty(sqltab))
                {
                    sqltab += " union ALL ";
                }
                sqltab += @"
                            select p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,2 as Reason,'修改' as message
                            from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
                            left join PType_Price d on d.ptypeid=p.typeId 
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.rec and qpf.shopID={0} and qpf.state=2
                            left join (select usercode,count(0) as num from ptype p where p.deleted=0 and p.sonnum=0 GROUP BY p.usercode) g1 on g1.usercode=p.usercode and g1.num>1
                            where p.deleted=0 and p.sonnum=0 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                            and (p.UserCode!=qp.ErpProductNo or p.FullName!=qp.ErpProductName or p.EntryCode!=isnull(qp.barCode,'')
                            ) 
                            and g1.usercode is null";
            }
            // Reason 3 covers the shop's relation rows whose ERP product is gone from ptype and
            // that have no state-3 failure. Code and name come from the relation, because the
            // ptype row is missing.
            if (ReasonType.IndexOf('3') > -1)//删除
            {
                if (!string.IsNullOrEmpty(sqltab))
                {
                    sqltab += " union ALL ";
                }
                sqltab += @"
                    select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                   from RaldalinProductRelations qp LEFT JOIN ptype p on qp.ErpProductID = p.rec and qp.shopID ={0}
                left join raldalinProductFail qpf on qpf.ErpProductID = qp.ErpproductID and qpf.shopID ={0}
                and qpf.state = 3
                where p.rec is NULL and qpf.ErpProductID is null and qp.shopID ={0}
                ";
            }

            // Reason 4 gives one row per live usercode held by more than one product. The ID and
            // name shown come from the first ptype row returned for that code, and that lookup
            // does not filter on deleted or sonnum.
            if (ReasonType.IndexOf('4') > -1)//编号重复
            {
                if (!string.IsNullOrEmpty(sqltab))
                {
                    sqltab += " union ALL ";
                }
                sqltab += @" select (select top 1 p1.rec from ptype p1 where p1.UserCode=p.UserCode) as ErpProductID,
                            p.UserCode as ErpProductNo,
                            (select top 1 p1.fullname from ptype p1 where p1.UserCode=p.UserCode) as ErpProductName,
                            4 as Reason,'编号重复' as message
                             from ptype p 
                            where p.deleted=0 and p.sonnum=0 GROUP BY p.UserCode HAVING count(1)>1
                ";
            }
            // Failure reasons 6, 7 and 8 come straight from RaldalinProductFail with states 1, 2 and
            // 3. There is no reason 5, so a "5" in ReasonType adds no branch.
            if (ReasonType.IndexOf('6') > -1)//新增失败
            {
                if (!string.IsNullOrEmpty(sqltab))
                {
                    sqltab += " union ALL ";
                }
                // Failure branches read RaldalinProductFail directly. The LEFT JOIN keeps failures
                // whose ptype row no longer exists, and those rows show null ERP columns.
                sqltab += @"  select p.rec as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,6 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.rec=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=1
                ";
            }
            if (ReasonType.IndexOf('7') > -1)//更新失败
            {
                if (!string.IsNullOrEmpty(sqltab))
                {
                    sqltab += " union ALL ";
                }
                sqltab += @"   select p.rec as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,7 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.rec=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=2
                ";
            }
            if (ReasonType.IndexOf('8') > -1)//删除失败
            {
                if (!string.IsNullOrEmpty(sqltab))
                {
                    sqltab += " union ALL ";
                }
                // Code and name come from the relation row, since the ptype row may already be
                // gone for a delete failure.
                sqltab += @"   select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={0}
                            where qpf.ShopID={0} and qpf.state=3
                ";
            }
            // Every branch uses only {0} for the shop, and string.Format on the next line fills
            // all of them with shopID. Braces in the SQL text would therefore need escaping.
            sqltab = "(" + sqltab + ")y";
            db.AddSelect(string.Format(sqltab, shopID), "y.ErpProductID");
            // The combined rows are also filtered on y.Reason using the same ReasonType string,
            // and then by code and name with Like matches.
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Returns products to create on the shop: live products with no relation and no state-1
        /// failure, each with Reason "1". The duplicate-code join sits behind SQL -- comments, so
        /// products that share a usercode are included here, unlike reason 1 in GetProductCanNot.
        /// </summary>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            var list = new List<RaldalinProductRelations>();
            // Placeholders: {0} is the shop, {1} the optional TOP clause, {2} Price, {3} MktPrice
            // and {4} CostPrice. The Format call passes PriceType before MktPriceType, which is
            // why {2} maps to Price.
            string sql = @"select {1} p.typeId as ERPType,p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.EntryCode as barCode,
                p.unit1 as unit, p.unit2 as bigUnit1,p.UnitRate1 as UnitRate1,p.Standard as package,
                d.{3} as MktPrice,d.{2} as Price,
                d.{4} as CostPrice,
                p.ParId as ErpCategoryId,
	            (select fullname from ptype where typeid=p.ParId) as ErpCategoryName,
                '1' as Reason
                from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
                left join PType_Price d on d.ptypeid=p.typeId 
                left join RaldalinProductFail qpf on qpf.ErpProductID=p.rec and qpf.shopID={0} and qpf.state=1 
              --  left join (select usercode,count(0) as num from ptype p where p.deleted=0 and p.sonnum=0 GROUP BY p.usercode) g1 on g1.usercode=p.usercode and g1.num>1 
                where p.deleted=0 and p.sonnum=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null 
              --  and g1.usercode is null ";
            string toptable = "";
            // top 0 leaves the TOP clause empty and returns every match. For example, top=50
            // inserts "top 50" straight after select.
            if (top != 0)
            {
                toptable = "top " + top;
            }

            return db.GetEntityList<RaldalinProductRelations>(string.Format(sql, shopID, toptable, PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.MktPriceType], PriceTypeTest[raldalinConfig.CostPriceType]));
        }

        /// <summary>
        /// Same selection as reason 2 of GetProductCanNot, but duplicate codes are included and the
        /// relation's EcShopProductID and EcShopSkuID are returned as well, with Reason "2".
        /// </summary>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            var list = new List<RaldalinProductRelations>();
            string sql = @"select {1} p.typeId as ERPType,qp.EcShopProductID,qp.EcShopSkuID,p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.EntryCode as barCode,p.unit1 as unit, p.unit2 as bigUnit1,p.UnitRate1 as UnitRate1,p.Standard as package,
            d.{3} as MktPrice,d.{2} as Price,
            d.{4} as CostPrice,
            p.ParId as ErpCategoryId,
	        (select fullname from ptype where typeid=p.ParId) as ErpCategoryName,
            '2' as Reason
            from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
            left join PType_Price d on d.ptypeid=p.typeId 
            left join RaldalinProductFail qpf on qpf.ErpProductID=p.rec and qpf.shopID={0} and qpf.state=2
           -- left join (select usercode,count(0) as num from ptype p where p.deleted=0 and p.sonnum=0 GROUP BY p.usercode) g1 on g1.usercode=p.usercode and g1.num>1
            where p.deleted=0 and p.sonnum=0 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
            and (p.UserCode!=qp.ErpProductNo or p.FullName!=qp.ErpProductName or p.EntryCode!=isnull(qp.barCode,'') 
             ) 
          --  and g1.usercode is null";
            string toptable = "";
            // As in GetAddProduct, a nonzero top limits the row count and 0 means no limit.
            if (top != 0)
            {
                toptable = "top " + top;
            }
            return db.GetEntityList<RaldalinProductRelations>(string.Format(sql, shopID, toptable, PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.MktPriceType], PriceTypeTest[raldalinConfig.CostPriceType]));
        }

        /// <summary>
        /// Returns the shop's relation rows whose ERP product is missing from ptype and that have
        /// no state-3 failure, with their shop-side product and SKU ids and Reason "3". Only {0}
        /// and {1} appear in the SQL, so Format gets two arguments.
        /// </summary>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            var list = new List<RaldalinProductRelations>();
            string sql = @"select {1} qp.ErpProductID,qp.EcShopProductID,qp.EcShopSkuID,'3' as Reason
            from RaldalinProductRelations qp LEFT JOIN ptype p on qp.ErpProductID=p.rec and qp.shopID={0}
            left join raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={0} and qpf.state=3
            where p.rec is NULL and qpf.ErpProductID is null and qp.shopID={0}";
            string toptable = "";
            if (top != 0)
            {
                toptable = "top " + top;
            }
            return db.GetEntityList<RaldalinProductRelations>(string.Format(sql, shopID, toptable));

        }
        /// <summary>
        /// Lazily built map from the integer price type in the shop config to the PType_Price
        /// column name spliced into SQL. Its 14 keys cover 0 to 13, and any other key throws
        /// KeyNotFoundException.
        /// </summary>
        public Dictionary<int, string> PriceTypeTest
        {
            get
            {
                if (_priceTypeTest == null)
                {
                    _priceTypeTest = new Dictionary<int, string>()
                    {
                        {0,"RetailPrice"},
                        {1,"TopSalePrice"},
                        {13,"LowSalePrice"},
                        {2,"PreBuyPrice1"},
                        {3,"PreSalePrice1"},
                        {4,"PreSalePrice2"},
                        {5,"PreSalePrice3"},
                        {6,"PreSalePrice4"},
                        {7,"PreSalePrice5"},
                        {8,"PreSalePrice6"},
                        {9,"PreSalePrice7"},
                        {10,"PreSalePrice8"},
                        {11,"PreSalePrice9"},
                        {12,"PreSalePrice10"},

                    };
                }
                return _priceTypeTest;
            }
        }

        /// <summary>
        /// Null until PriceTypeTest is first read; each Product instance then builds its own map.
        /// </summary>
        private Dictionary<int, string> _priceTypeTest;

        /// <summary>
        /// Hands out the same map instance through the base-class member.
        /// </summary>
        public override Dictionary<int, string> GetPriceTypeTest()
        {
            return PriceTypeTest;
        }
        /// <summary>
        /// Lists live leaf products that have no row yet in RaldalinProductSpecAIResult. The shopID
        /// is not used.
        /// </summary>
        public override List<PtypeInfo> GetErpUnAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var list = new List<PtypeInfo>();

            db.PageSize = pageSize;
            db.AddSelect(@"ptype  p left join RaldalinProductSpecAIResult raldalin on p.rec=raldalin.ErpPtypeID", "p.rec");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            db.AddFilter("raldalin.ID is null");
            db.ColumnNames =
                "typeid as PtypeID,usercode as PUserCode,fullname as PFullName,sonnum as Soncount,ParID,rec as Prec ";

            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                // The keyword is bound as a parameter and wrapped with % inside the SQL, giving a
                // contains-match on code or name. A null or empty keyword adds no filter.
                db.AddFilter(string.Format("(p.usercode like '%'+@keyword+'%' or p.fullname like '%'+@keyword+'%')", keyword));
            }


            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out var pageCount);
            return dt.ToEntitiyList<PtypeInfo>();
        }

        /// <summary>
        /// Mirrors GetErpUnAnalysisSpec with the same paging and keyword filter, but keeps products
        /// that do have a RaldalinProductSpecAIResult row. shopID is not used.
        /// </summary>
        public override List<PtypeInfo> GetErpAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var list = new List<PtypeInfo>();

            db.PageSize = pageSize;
            db.AddSelect(@"ptype  p left join RaldalinProductSpecAIResult raldalin on p.rec=raldalin.ErpPtypeID", "p.rec");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            db.AddFilter("raldalin.ID is not null");
            db.ColumnNames =
                "typeid as PtypeID,usercode as PUserCode,fullname as PFullName,sonnum as Soncount,ParID,rec as Prec ";

            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                db.AddFilter(string.Format("(p.usercode like '%'+@keyword+'%' or p.fullname like '%'+@keyword+'%')", keyword));
            }


            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out var pageCount);
            return dt.ToEntitiyList<PtypeInfo>();
        }

        /// <summary>
        /// Lists group products that head more than one AI spec result, with specNum (the result
        /// count) and SyncNum (how many member products have a relation for the shop). Results are
        /// paged and returned with their counts in a QueryListResult.
        /// </summary>
        public override QueryListResult<PtypeInfo> GetErpProductSpecList(IDataBase db, QueryPageParam param)
        {
            var ptypeInfos = new List<PtypeInfo>();
            string keyword = param.keyword;
            int shopID = param.shopId;
            int pageIndex = param.pageIndex;
            int pageSize = param.pageSize;
            int rowCount = 0;
            db.PageSize = pageSize;
            int pageCount;
            // b groups results by ErpGroupPtypeId and keeps groups with at least two rows. The
            // ptype join then supplies the group product's own fields.
            var sqlTable = @"(select ErpGroupPtypeId,COUNT(id) as specNum from RaldalinProductSpecAIResult GROUP BY ErpGroupPtypeId HAVING COUNT(id)>1) b
                            left join ptype p on b.ErpGroupPtypeId=p.rec";
            // c counts the shop's relation rows for the group's member products. Groups with no
            // linked member get no c row, which is why isnull(c.SyncNum,0) is used in both filters
            // and columns.
            sqlTable += $@" left join (select a.ErpGroupPtypeID,COUNT(b.ErpProductID) SyncNum from RaldalinProductSpecAIResult a inner join RaldalinProductRelations b on a.ErpPtypeID = b.ErpProductID and b.shopId={shopID} group by a.ErpGroupPtypeID) c on b.ErpGroupPtypeID = c.ErpGroupPtypeID ";
            db.AddSelect(sqlTable, "p.rec");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            // SyncState "0" keeps groups with no linked member, "1" groups where specNum equals
            // SyncNum, and "2" partly linked groups. For example, specNum 3 with SyncNum 1 matches
            // only "2". Other values add no filter, and extParam must not be null.
            if (param.extParam.ContainsKey("SyncState"))
            {
                switch (param.extParam["SyncState"].ToString())
                {
                    case "0":
                        db.AddFilter("isnull(c.SyncNum,0) = 0");
                        break;
                    case "1":
                        db.AddFilter("specNum = isnull(c.SyncNum,0)");
                        break;
                    case "2":
                        db.AddFilter("specNum > isnull(c.SyncNum,0) and isnull(c.SyncNum,0) > 0 ");
                        break;
                }
            }
            // ParID in this result carries the group id from b, not ptype.parid.
            db.ColumnNames =
                "typeid as PtypeID,usercode as PUserCode,fullname as PFullName,sonnum as Soncount,rec as Prec,specNum,b.ErpGroupPtypeId as ParID " +
                ",isnull(c.SyncNum,0) as SyncNum  ";

            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                // Unlike the spec listings above, the keyword is matched against the name only.
                db.AddFilter(string.Format("(p.fullname like '%'+@keyword+'%')", keyword));
            }


            DataTable dt = db.GetResultToTable(pageIndex, out rowCount, out pageCount);
            return new QueryListResult<PtypeInfo>()
            {
                pagesize = pageSize,
                count = rowCount,
                pageindex = pageIndex,
                list = dt.ToEntitiyList<PtypeInfo>(),
                pagecount = pageCount
            };
        }

        /// <summary>
        /// Returns the member products of AI spec group prec with shop-configured prices. By
        /// default members already linked to the shop are left out; haveSetRelation=true keeps them
        /// all.
        /// </summary>
        public override List<RaldalinProductRelations> GetErpProductSpecResultListByPrec(IDataBase db, int shopID, int prec, bool haveSetRelation = false)
        {
            var raldalinConfig = new RaldalinDal().GetRaldalinConfig(db, shopID.ToString());
            string sql =
                $@"
                select p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName
                ,d.{PriceTypeTest[raldalinConfig.MktPriceType]} as MktPrice,d.{PriceTypeTest[raldalinConfig.PriceType]} as Price,d.{PriceTypeTest[raldalinConfig.CostPriceType]} as CostPrice
                from  ptype p
                left join PType_Price d on d.ptypeid=p.typeId 
                where p.rec in
                (
                select ErpPtypeId from RaldalinProductSpecAIResult  where ErpGroupPtypeId={prec}
                )
               
               ";
            if (!haveSetRelation)
            {
                // NOT EXISTS checks only relations of this shop, so a member linked to another
                // shop still counts as unlinked.
                sql += $@" AND Not EXISTS (select ErpProductID from RaldalinProductRelations where ErpProductID=p.rec and shopId={shopID}) ";
            }
            var list = new List<RaldalinProductRelations>();
            return db.GetDataTable(sql).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Looks up ERP product data for the shop's linked SKU ids and returns the raw table in
        /// PtypeQuery.ptype. A null or empty skuIds list returns null rather than an empty result.
        /// </summary>
        public override PtypeQuery GetProductByEcshopSkuIds(IDataBase db, QueryPtypeParam queryParam)
        {
            int shopID = queryParam.shopID;
            var skuIds = queryParam.skuIds;
            if (skuIds == null || skuIds.Count == 0)
                return null;

            // The string built by ToJoinSqlString is placed as-is inside IN (...).
            var strSkuIds = skuIds.ToJoinSqlString();

            // The WHERE repeats the join condition, so the LEFT JOIN behaves as an inner join and
            // only products with a relation in the shop are returned. tax comes from the
            // alltaxrate Userconfig entry and falls back to 0 when that entry is absent.
            string sql = $@"
            select p.typeid as Ptypeid,p.usercode as Pusercode,p.fullname as Pfullname,p.sonnum as soncount,p.parid,p.rec as Prec,raldalin.shopID,raldalin.EcShopSkuID,
            p.Unit1,p.Unit2,p.UnitRate1 as UnitRate,isnull((select top 1 isnull(value,0) from Userconfig where ConfigName='alltaxrate'),0) as tax,p.Warranty,p.WarrantyP
            from Ptype p 
            LEFT JOIN  RaldalinProductRelations raldalin on p.rec=raldalin.ErpProductID and raldalin.shopID='{shopID}'
            where p.rec=raldalin.ErpProductID  and raldalin.shopID='{shopID}'
            and raldalin.EcShopSkuID in ({strSkuIds}); ";

            DataSet ds = db.GetDataSet(sql);
            // Only the first table of the DataSet is used.
            return new PtypeQuery()
            {
                ptype = ds.Tables[0],

            };

        }

        #region 产品自定义字段
        /// <summary>
        /// 产品自定义字段
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override List<RaldalinProductCustomFieldLog> GetProductCustomFieldLogList(IDataBase db, QueryPageParam query)
        {
            StringBuilder strBuilder = new StringBuilder();
            string keyword;
            if (query.dicWhere.TryGetValue("keyword", out keyword) && !string.IsNullOrWhiteSpace(keyword))
            {
                // The keyword matches the ERP code exactly or appears anywhere in the ERP name,
                // through two separate parameters.
                strBuilder.Append(" and (qp.ErpProductNo=@ErpProductNo or qp.ErpProductName like @ErpProductName)");
                db.AddInParam("ErpProductNo", keyword);
                db.AddInParam("ErpProductName", "%" + keyword + "%");
            }
            string selectType;
            if (query.dicWhere.TryGetValue("selectType", out selectType) && !string.IsNullOrWhiteSpace(selectType))
            {
                // selectType "1" keeps rows that already have a log entry, and "2" keeps rows that
                // do not; other values add no condition.
                switch (selectType)
                {
                    case "1":
                        strBuilder.Append(" and qpcf.Id is not null");
                        break;
                    case "2":
                        strBuilder.Append(" and qpcf.Id is null");
                        break;
                }
            }
            string parID;
            if (query.dicWhere.TryGetValue("parID", out parID) && !string.IsNullOrWhiteSpace(parID))
            {
                db.AddInParam("parID", parID);
                // Prefix match on parid, as in GetProductWhereByDicWhere. For example, "0001"
                // produces left(p.parid,4).
                strBuilder.Append(string.Format(" and left(p.parid,{0})=@ParID", parID.Length));
            }
            string syncState;

            if (query.dicWhere.TryGetValue("syncState", out syncState) && !string.IsNullOrWhiteSpace(syncState))
            {
                // syncState 0 selects rows with no log entry, and any other value must equal
                // qpcf.SyncState exactly. With no syncState given, rows whose log has SyncState 2
                // are hidden, while rows with no log or another state still show.
                int syncstate = syncState.ToInt32IfNullOrEmpty();
                db.AddInParam("syncState", syncstate);
                if (syncstate == 0)
                {
                    //未生成更新数据
                    strBuilder.Append(" and qpcf.Id is null");
                }
                else
                {
                    //成功或者错误

                    strBuilder.Append(" and qpcf.SyncState=@syncState");
                }
            }
            else
            {
                strBuilder.Append(" and (qpcf.Id is null or qpcf.SyncState<>2)");
            }
            string sqlTable = string.Format(@"select 
                                qp.Id,
                                qp.ShopId,
                                qp.ErpProductId,
                                qp.ErpProductNo,
                                qp.ErpProductName,
                                qp.EcShopProductId,
                                qpcf.CustomFields,
                                qpcf.SyncState,
                                qpcf.ErrorMsg,
                                qpcf.CreateTime,
                                qpcf.UpdateTime
                                from RaldalinProductRelations qp
                            INNER JOIN Ptype p on p.rec = qp.ErpProductId
                            LEFT JOIN [RaldalinProductCustomFieldLog] qpcf on qpcf.ErpProductId=qp.ErpProductID and qpcf.ShopId=@ShopId
                            where qp.ShopId=@ShopId
            {0}", strBuilder.ToString());
            // Registered before the fetch because both the log join and the WHERE use @ShopId.
            db.AddInParam("ShopId", query.shopId);
            int rowCount = 0, pageCount = 0;
            db.PageSize = query.pageSize;
            // The filtered statement is wrapped as derived table y, so paging works on its aliased
            // columns.
            db.AddSelect("(" + sqlTable + ")y", "y.Id");
            var logs = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductCustomFieldLog>();
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return logs;

        }
        /// <summary>
        /// 通过产品资料Id列表和店铺Id获取自定义字段列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="productIdList"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<ERPCustomField> GetERPCustomFieldList(IDataBase db, List<string> productIdList, int shopId)
        {
            var raldalinConfig = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
            if (raldalinConfig?.ExtInfo == null || raldalinConfig.ExtInfo.Count <= 0)
            {
                return null;
            }
            if (productIdList == null || !productIdList.Any())
            {
                return null;
            }
            // Ids are converted with ToInt32IfNullOrEmpty and deduplicated before being joined
            // into the IN list.
            var prodctIdAry = productIdList.Select(i => i.ToInt32IfNullOrEmpty()).ToList().Distinct();
            string customFields = raldalinConfig.ExtInfo.Find(x => x.KeyWord.ToEnum<EnumIdentification>() == EnumIdentification.SyncProduct_CustomField)?.KeyValue;
            if (string.IsNullOrEmpty(customFields))
            {
                return null;
            }
            var fieldColumns = new[] { "ErpProductId", "Standard", "Area", "TypeName", "GeneralType", "ParName", "DwgNo", "PackageQty", "Weight" };
            // Each configured name is trimmed of spaces and square brackets, matched
            // case-insensitively against fieldColumns and rewritten in that array's spelling;
            // names that match nothing are dropped. For example, " [weight], Foo" yields just
            // Weight.
            var selectedFields = customFields.Split(',')
                .Select(f => fieldColumns.FirstOrDefault(c => string.Equals(c, f.Trim().Trim('[', ']'), StringComparison.OrdinalIgnoreCase)))
                .Where(c => c != null)
                .ToList();
            if (!selectedFields.Any())
            {
                return null;
            }
            customFields = string.Join(",", selectedFields);
            db.AddInParam("ProductIds", string.Join(",", prodctIdAry));
            db.AddInParam("filed", customFields);
            // The inner query exposes every candidate column under its fieldColumns name, and the
            // outer select keeps ErpProductId plus the chosen ones. TypeName and ParName come from
            // joins on QP_RepairAutoType and the parent ptype row, while GeneralType, PackageQty
            // and Weight come from QP_PType_Ext.
            string sql = @"select ErpProductId," + customFields + @" from(select 
                                p.rec as ErpProductId,
                                p.Standard,p.Area,pt.FullName as TypeName,pc.GeneralType,Par.FullName as ParName,p.DwgNo,pc.PackageQty,pc.Weight
                            from ptype p
                            LEFT JOIN QP_PType_Ext pc ON p.TypeId=pc.PtypeId
                            LEFT JOIN QP_RepairAutoType pt on p.Type=pt.TypeID and pt.TypeId <> '00000' AND ISNULL(pt.deleted,0)=0 
                            LEFT JOIN ptype Par on Par.typeId=p.ParId
                            where p.rec in(" + string.Join(",", prodctIdAry) + ")) a";
            DataTable dt = db.GetDataTable(sql);
            Dictionary<string, object> dic = new Dictionary<string, object>();
            List<ERPCustomField> list = new List<ERPCustomField>();
            foreach (DataRow dr in dt.Rows)
            {
                // dic is replaced on the next line, so each row gets its own dictionary as
                // OtherColumn.
                dic = dr.ToDictionary(false, false);
                // Each row is mapped twice: once to ERPCustomField for its typed properties, and
                // once to a dictionary stored in OtherColumn that holds every selected column.
                ERPCustomField erpCustomField = dr.ToEntity<ERPCustomField>();
                erpCustomField.OtherColumn = dic;
                list.Add(erpCustomField);
            }
            return list;
        }

    
        #endregion

    }
}

/*
 * Implements the product-side queries of the sync layer against the ERP's SQL Server tables: ptype
 * holds ERP products, RaldalinProductRelations maps them to e-shop SKUs per shop, and
 * RaldalinProductFail records failed sync attempts. Most list methods load filters, parameters,
 * column lists and a FROM text into the shared IDataBase object and then call GetResultToTable for
 * one page, so those set-up calls must come before the fetch on the same instance. GetAddProduct,
 * GetUpdateProduct and GetDeleteProduct select pending add, modify and delete work, and
 * GetProductCanNot shows those sets together with duplicate codes and recorded failures. Price
 * columns are chosen per shop by looking up the configured price type numbers in PriceTypeTest and
 * pasting the returned SQL expressions into the queries.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.CustomField;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.Base
{
    /// <summary>
    /// 千方ERP商品Sdk实现类
    /// </summary>
    public class Product : IProduct
    {
        /// <summary>
        /// Cache behind PriceTypeTest; it stays null until the property is first read, is then
        /// filled once, and the same dictionary is reused by every later query of this object.
        /// </summary>
        private Dictionary<int, string> _priceTypeTest;
        /// <summary>
        /// 获取最后更新时间戳
        /// </summary>
        /// <returns></returns>
        public override string GetDBTS(IDataBase db)
        {
            // @@DBTS is SQL Server's current rowversion value for the whole database, so the table
            // named here only supplies a row to select it from; the raw bytes are turned into a
            // string by RaldalinDal.ConvertToTimeSpanString.
            string sql = @"SELECT top 1 @@DBTS from  xw_P_PriceFollow";
            var dbts = new RaldalinDal().ConvertToTimeSpanString(db.GetBytes(sql));
            return dbts;
        }
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Wraps the loose arguments into a QueryPageParam so the paging overload below does
            // the work; both keys are read by GetProductWhereByDicWhere, which ignores blank
            // values.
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
            var result = GetRaldalinProductRelations(db, param);
            // The paging overload reports the total by writing it into param.rowCount, so the
            // value can only be copied out after that call returns.
            rowCount = param.rowCount;
            return result;
        }
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            // Building the WHERE text also registers its SQL parameters on db, which must happen
            // before GetResultToTable runs the query on the same instance.
            string whereSql = GetProductWhereByDicWhere(db, query.dicWhere);
            // Every non-deleted product with sonnum=0 is listed, mapped or not: the LEFT JOIN
            // leaves qp columns null for unmapped products, which is what the RelationsType filter
            // tests through qp.ID. {1} is appended after the base conditions, so each fragment
            // from GetProductWhereByDicWhere starts with " and".
            string sql = string.Format(@"select
                                qp.ID,
                                qp.EcShopProductID,
                                qp.EcShopSkuID,
                                qp.EcShopSkuNo,
                                qp.EcShopSkuName,
                                qp.EcShopSpecification,
                                qp.IsSpec,
                                p.rec as ErpProductID,
                                p.usercode as ErpProductNo,
                                p.fullname as ErpProductName,
                                p.Standard AS package,
                                p.StopSale AS IsStop,
                                p.Name as GeneralName,
                                p.PermitNo as ApprovalNumber,
                                p.[Type] as modelType,
                                p.D_Std as PackSpec,
                                p.UsefulLifeMonth as ExpireMonth,
                                c.fullname as Factory,
                                k.name as GSPAttr,
                                p.type as MedType,
                                qp.CreateTime,
                                qp.OwnerID,
                                qp.OwnerNo,
                                qp.OwnerName,
                                qp.IsEcDelete
                            from ptype p 
                            LEFT JOIN RaldalinProductRelations qp on p.rec=qp.ErpProductID and shopID={0}
                            left JOIN KindOFQlyCheckList k on k.kindID=p.KindOfQlyCheck
                            left JOIN cstype c ON p.Area=c.Rec
                            where p.deleted=0 and p.sonnum=0 {1}", query.shopId, whereSql);
            // Wrapping the text as the derived table y lets the paging helper count and page it as
            // one source; the page size is set on db before the fetch.
            db.AddSelect("(" + sql + ")y", "y.ErpProductID");
            db.PageSize = query.pageSize;
            int pageCount, rowCount;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            // Totals go back through the same query object, which is how the first overload reads
            // rowCount.
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }

        protected virtual string GetProductWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary yields no extra conditions at all, so in that case even
            // the default that hides stopped products further down is skipped and stopped products
            // are listed too.
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string EcShopSkuNo;
            string RelationsType;
            string EcShopState;
            string parID;
            string category;
            string modelType;
            string isShowStop;
            StringBuilder add = new StringBuilder();
            // The search text is wrapped in % on both ends and bound once as @EcShopSkuNo; for
            // example "123" becomes "%123%" and matches any ERP code, ERP name, shop SKU number or
            // shop SKU name containing 123.
            if (dicWhere.TryGetValue("EcShopSkuNo", out EcShopSkuNo) && !string.IsNullOrWhiteSpace(EcShopSkuNo))
            {
                db.AddInParam("EcShopSkuNo", "%" + EcShopSkuNo + "%");
                add.Append(" and (p.usercode like @EcShopSkuNo or p.fullname like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }
            if (dicWhere.TryGetValue("RelationsType", out RelationsType) && !string.IsNullOrWhiteSpace(RelationsType))
            {
                // Only "1" (mapped, a qp row is present) and "2" (unmapped) narrow the list; any
                // other value adds no condition.
                switch (RelationsType)
                {
                    case "1"://已关联
                        add.Append(" and qp.ID is not null");
                        break;
                    case "2"://未关联
                        add.Append(" and qp.ID is null");
                        break;
                }
            }
            if (dicWhere.TryGetValue("EcShopState", out EcShopState) && !string.IsNullOrWhiteSpace(EcShopState))
            {
                // Each state tests a flag column for a positive value and unknown states add
                // nothing. IsSpec and IsEcDelete read the mapping row, so unmapped products, whose
                // qp columns are null, never pass them.
                switch (EcShopState)
                {
                    case "IsSpec":
                        add.Append(" and qp.IsSpec > 0");
                        break;
                    case "IsStop":
                        add.Append(" and p.StopSale > 0");
                        break;
                    case "IsEcDelete":
                        add.Append(" and qp.IsEcDelete > 0");
                        break;
                }
            }
            if (dicWhere.TryGetValue("ParID", out parID) && !string.IsNullOrWhiteSpace(parID))
            {
                db.AddInParam("ParID", parID);
                string isloadAll;
                // With OnlySibling converting to true the match is on the exact parent id, giving
                // only the direct children of ParID.
                if (dicWhere.TryGetValue("OnlySibling", out isloadAll) && !string.IsNullOrWhiteSpace(isloadAll) && isloadAll.ToBool())
                {
                    add.Append(" and p.parid=@ParID");
                }
                else
                {
                    // Otherwise the leading characters of parid are compared, with the length
                    // taken from ParID itself; for example ParID "0001" (4 characters) matches
                    // parid "0001" and also "00010003", so a whole branch comes back.
                    add.Append(string.Format(" and left(p.parid,{0})=@ParID", parID.Length));
                }
            }
            if (dicWhere.TryGetValue("Standard", out category) && !string.IsNullOrWhiteSpace(category))
            {
                // Standard is an exact match on p.Standard, bound as a parameter rather than
                // placed in the text.
                db.AddInParam("Standard", category);
                add.Append(" and p.Standard=@Standard");
            }
            if (dicWhere.TryGetValue("ModelType", out modelType) && !string.IsNullOrWhiteSpace(modelType))
            {
                // ModelType is bound under the parameter name Type and compared exactly with
                // p.Type.
                db.AddInParam("Type", modelType);
                add.Append(" and p.Type=@Type");
            }
            // Stopped products are hidden unless isShowStop is present and converts to true;
            // because StopSale>0 and StopSale=0 cannot both hold, the IsStop state above only
            // returns rows when isShowStop is also true.
            if (!dicWhere.TryGetValue("isShowStop", out isShowStop) || string.IsNullOrWhiteSpace(isShowStop) || !isShowStop.ToBool())
            {
                add.Append(" and p.StopSale=0");
            }
            return add.ToString();
        }
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            // Always fetches page 1 with a page size of 10, so at most ten matches come back.
            int rowCount,
                pageIndex = 1;
            db.PageSize = 10;
            // The shop id is part of the join condition rather than a filter, so products with no
            // mapping for this shop still appear, with null qp columns.
            db.AddSelect("ptype p LEFT JOIN RaldalinProductRelations qp on p.rec=qp.ErpProductID and shopID=" + shopId.ToString(), "p.rec");
            // Only live leaf products (deleted=0, sonnum=0) are candidates, the same rule the
            // paged overload applies.
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.rec as ErpProductID,
                               p.usercode as ErpProductNo,p.fullname as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName";
            if (!string.IsNullOrEmpty(ecShopSkuNo))
            {
                db.AddInParam("EcShopSkuNo", ecShopSkuNo);
                // The format argument places '+@EcShopSkuNo+' between the single quotes, so each
                // comparison reads ''+@EcShopSkuNo+'': two empty string literals around the bound
                // parameter, which makes every one of the four tests an exact match on the
                // parameter value.
                db.AddFilter(string.Format("(p.usercode = '{0}' or p.fullname = '{0}' or qp.EcShopSkuNo = '{0}' or qp.EcShopSkuName = '{0}')","'+@EcShopSkuNo+'"));
            }
            int pageCount;
            var dt = db.GetResultToTable(pageIndex, out pageCount, out rowCount);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }

        public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopID, string skuID, string skuOwnerID)
        {
            // All three values are bound as parameters; the shop id limits the mapping to one shop
            // and the owner id to one owner of the SKU.
            db.AddInParam("EcShopSkuID", skuID);
            db.AddInParam("OwnerID", skuOwnerID);
            db.AddInParam("shopID", shopID);
            string result;
            // top(1) in the subquery picks a single mapping when the same SKU and owner appear
            // more than once for the shop.
            var sql = @"select typeid from ptype where rec in (select top(1) ErpProductID from RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopID=@shopID)";
            var dt = db.GetString(sql);
            // A null or empty result, meaning no mapping or no ptype row, is reported as the
            // sentinel "-2"; any typeid found is returned unchanged.
            if (string.IsNullOrEmpty(dt))
            {
                result = "-2";
            }
            else
            {
                result = dt;
            }
            return result;
        }
        public override RaldalinProductRelations GetPtypeBySkuID(IDataBase db, int shopId, string skuId, string ownerId)
        {
            // The inner join means only SKUs mapped for this shop and owner whose product is still
            // a live leaf are found; Reason is fixed to '1', and the three units come from unit1,
            // unit2 and unit3 with UnitRate1 and Unitrate2 as the rates of the larger two.
            var sql = @"select  p.typeid as ErpType,p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.barCode as barCode,
                p.unit1 as unit,p.unit2 as BigUnit1,p.UnitRate1 as UnitRate1,
                p.unit3 as BigUnit2,p.Unitrate2 as UnitRate2,'1' as Reason
                from ptype p 
                inner join RaldalinProductRelations qp on qp.ErpProductID=p.rec
                where p.deleted=0 and p.sonnum=0 and qp.shopID=@shopID and qp.EcShopSkuId=@EcShopSkuID and qp.OwnerID=@OwnerID
                ";
            db.AddInParam("EcShopSkuID", skuId);
            db.AddInParam("OwnerID", ownerId);
            db.AddInParam("shopID", shopId);
            // The parameters were added before this call so GetEntity can bind @EcShopSkuID,
            // @OwnerID and @shopID in the SQL above.
            var entity = db.GetEntity<RaldalinProductRelations>(sql);
            return entity;
        }

        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            // The subquery collects mapping ids, across all shops, whose ErpProductID has no ptype
            // row at all; the outer shopId condition then limits the delete to this shop's
            // mappings. A product marked deleted=1 still has a ptype row, so its mapping is kept
            // by this statement.
            var sql = @"delete RaldalinProductRelations where ID in 
                                         (select qp.ID from RaldalinProductRelations qp left join ptype p on p.rec=qp.ErpProductID
                                          where p.rec is null) and shopId=" + shopId;
            db.ExecSQL(sql);
        }
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            // Because the shop id sits in the join, mappings of other shops get a null p, and the
            // p.rec filter drops them together with mappings whose product is gone; what remains
            // is this shop's mappings to existing products.
            db.AddSelect("RaldalinProductRelations qp LEFT JOIN ptype p on p.rec=qp.ErpProductID and qp.shopID=" + shopID.ToString(), "qp.ErpProductID");
            db.AddFilter("p.rec is not null");
            db.ColumnNames = @"p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName ";
            db.AddWhereByTextBox("p.usercode", ErpProductNo);
            db.AddWhereByTextBox("p.fullname", ErpProductName);
            int pageCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }

        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Every branch of the union below yields one Reason code: 1 add, 2 modify, 3 delete, 4
            // duplicate user code, and 6, 7 and 8 for recorded add, modify and delete failures; no
            // branch produces 5. A product with a failure row of state 1, 2 or 3 is left out of
            // branch 1, 2 or 3 and appears under 6, 7 or 8 with the stored message instead.
            db.PageSize = pageSize;
            // Branch 1 skips stopped products and any user code held by more than one live leaf
            // product, which are reported only under 4; branch 2 flags mapped products whose code,
            // name or barcode differ from the values stored on the mapping, a null stored barcode
            // counting as ''; branch 3 lists this shop's mappings whose product is missing or has
            // deleted=1. In branch 4 the id and name are those of one of the products sharing the
            // code.
            db.AddSelect(string.Format(@"
                            (--新增
                            select p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,1 as Reason,'新增' as message
                            from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.rec and qpf.shopID={0} and qpf.state=1
                            left join (select usercode,count(0) as num from ptype p where p.deleted=0 and p.sonnum=0 GROUP BY p.usercode) g1 on g1.usercode=p.usercode and g1.num>1
                            where p.deleted=0 and p.sonnum=0 and p.StopSale=0
                            and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                            and g1.usercode is null 
                            union ALL--修改

                            select p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,2 as Reason,'修改' as message
                            from ptype p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
                            left join PtypePrice d on d.prec=p.rec  and d.unit=1
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.rec and qpf.shopID={0} and qpf.state=2
                            left JOIN KindOFQlyCheckList k on k.kindID=p.KindOfQlyCheck
                            left JOIN cstype c on c.Rec=p.Area
                            where p.deleted=0 and p.sonnum=0 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                            and (
                                p.UserCode!=qp.ErpProductNo or 
                                p.FullName!=qp.ErpProductName or 
                                p.barcode!=isnull(qp.barCode,'')
                                )

                            union all--删除
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                            from RaldalinProductRelations qp LEFT JOIN ptype p on qp.ErpProductID=p.rec and qp.shopID={0}
                            left join raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={0} and qpf.state=3
                            where (p.rec is NULL or p.deleted=1) and qpf.ErpProductID is null and qp.shopID={0}

                            UNION all--编号重复
                            select (select top 1 p1.rec from ptype p1 where p1.UserCode=p.UserCode) as ErpProductID,
                            p.UserCode as ErpProductNo,
                            (select top 1 p1.fullname from ptype p1 where p1.UserCode=p.UserCode) as ErpProductName,
                            4 as Reason,'编号重复' as message
                             from ptype p 
                            where p.deleted=0 and p.sonnum=0 GROUP BY p.UserCode HAVING count(1)>1

                            union all --新增失败
                            select p.rec as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,6 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.rec=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=1
                            union all --修改失败
                            select p.rec as ErpProductID,p.UserCode as ErpProductNo, p.FullName as ErpProductName,7 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN ptype p on p.rec=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=2
                            union all --删除失败
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={0}
                            where qpf.ShopID={0} and qpf.state=3) y", shopID, PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.MktPriceType], PriceTypeTest[raldalinConfig.CostPriceType]), "y.ErpProductID");
            // ReasonType narrows the union to the requested codes, and the code and name boxes
            // then filter y.ErpProductNo and y.ErpProductName, so the same filters apply across
            // every reason.
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName);
            int pageCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// Selects pending additions by the same rules as reason 1 in GetProductCanNot: live leaf
        /// products that are not stopped, not yet mapped for the shop, have no state-1 failure row,
        /// and whose user code no other live leaf product shares.
        /// </summary>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // {1} receives the optional TOP clause and {2}, {3}, {4} the configured price
            // expressions for Price, MktPrice and CostPrice, which read the unit-1 row of
            // PtypePrice aliased d. The category name is the full name of the ptype row whose
            // typeid equals the product's ParId, ignoring rows with leveal 0.
            string sql = @"select {1} p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,
                p.barcode as barCode,{3} as MktPrice,{2} as Price,{4} as CostPrice,
                p.Name as GeneralName,p.PermitNo as ApprovalNumber,p.D_Std as PackSpec,p.Standard as package,p.UsefulLifeMonth as ExpireMonth,
                c.fullname as Factory,k.name as GSPAttr,p.type as MedType,
                p.unit1 as Unit,p.unit2 as bigunit1,p.UnitRate1 as UnitRate1,p.unit3 as bigunit2,
                p.UnitRate2 as UnitRate2,
                p.ParId as ErpCategoryId,
			   (select fullname from ptype where typeid=p.ParId and leveal<>0) as ErpCategoryName,
                p.Type as modelType,b.UserCode as SupplierCode,b.FullName as SupplierName,p.UsefulLifeDay as ValidityDay,
                p.ValidityDays as nearValidityDay,
               '1' as Reason
                from ptype p
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
                left join RaldalinProductFail qpf on qpf.ErpProductID=p.rec and qpf.shopID={0} and qpf.state=1
                left JOIN KindOFQlyCheckList k on k.kindID=p.KindOfQlyCheck
                left join PtypePrice d on d.prec=p.rec  and d.unit=1
                left JOIN cstype c on c.Rec=p.Area
                left join btype b on b.Rec=p.DefaultSupplier
                where p.deleted=0 and p.sonnum=0 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                AND NOT Exists (select usercode from ptype  where deleted=0 and sonnum=0 and rec!=p.rec and UserCode=p.UserCode)
                and p.StopSale=0
               ";
            var topSql = "";
            // A top of 0 means no limit and leaves {1} empty; for example top 50 puts "top 50"
            // right after select, so at most 50 products are returned.
            if (top != 0)
            {
                topSql = "top " + top;
            }
            // shopID fills every {0}; a configured price type outside keys 0-6 makes the
            // PriceTypeTest indexer throw KeyNotFoundException before any SQL runs.
            return db.GetEntityList<RaldalinProductRelations>(string.Format(sql, shopID, topSql, PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.MktPriceType], PriceTypeTest[raldalinConfig.CostPriceType]));
        }
        /// <summary>
        /// Selects pending modifications: mapped products whose code, name or barcode no longer
        /// match the values stored on the mapping, a null stored barcode counting as ''. Products
        /// sharing a user code with another live leaf product, and products with a state-2 failure
        /// for the shop, are left out.
        /// </summary>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // qp.ErpProductID=p.rec in the WHERE clause restricts the left join to mapped products
            // only, and each row carries the shop's EcShopProductID and EcShopSkuID alongside the
            // ERP values.
            string sql = @"select {1} qp.EcShopProductID,qp.EcShopSkuID,p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,
           p.barcode as barCode,{3} as MktPrice,{2} as Price,{4} as CostPrice,
           p.unit1 as Unit,p.unit2 as bigunit1,p.UnitRate1 as UnitRate1,p.unit3 as bigunit2,
           p.UnitRate2 as UnitRate2,p.Name as GeneralName,p.PermitNo as ApprovalNumber,p.PermitNoPeriod as ApprovalNumberExpire,
           p.D_Std as PackSpec,p.Standard as package,p.UsefulLifeMonth as ExpireMonth,c.fullname as Factory,k.name as GSPAttr,p.type as MedType,
           p.ParId as ErpCategoryId,
		   (select fullname from ptype where typeid=p.ParId and leveal<>0) as ErpCategoryName,
           p.Type as modelType,b.UserCode as SupplierCode,b.FullName as SupplierName,p.UsefulLifeDay as ValidityDay,
           p.ValidityDays as nearValidityDay,
           '2' as Reason
            from ptype p 
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
            left join PtypePrice d on d.prec=p.rec and d.unit=1
            left JOIN KindOFQlyCheckList k on k.kindID=p.KindOfQlyCheck
            left JOIN cstype c on c.Rec=p.Area 
            left join btype b on b.Rec=p.DefaultSupplier
            where p.deleted=0 and p.sonnum=0 and qp.ErpProductID=p.rec
            and (
                p.UserCode!=qp.ErpProductNo or 
                p.FullName!=qp.ErpProductName or
                p.barcode != isnull(qp.barCode, '') 
            ) 
            AND NOT Exists (select usercode from ptype  where deleted=0 and sonnum=0 and rec!=p.rec and UserCode=p.UserCode)
            AND NOT Exists (select Id from RaldalinProductFail qpf where qpf.ErpProductID=p.rec and qpf.shopID={0} and qpf.state=2)
           ";
            var topSql = "";
            if (top != 0)
            {
                topSql = "top " + top;
            }
            // The argument order matches the placeholders: {2} takes PriceType for Price, {3}
            // MktPriceType for MktPrice, {4} CostPriceType for CostPrice.
            return db.GetEntityList<RaldalinProductRelations>(string.Format(sql, shopID, topSql, PriceTypeTest[raldalinConfig.PriceType], PriceTypeTest[raldalinConfig.MktPriceType], PriceTypeTest[raldalinConfig.CostPriceType]));
        }

        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            // Pending deletions are this shop's mappings whose product row is missing or has
            // deleted=1 and that have no state-3 failure; only the ids and Reason '3' come back,
            // so no price expressions are needed and only {0} and {1} are filled.
            string sql = @"select {1} qp.ErpProductID,qp.EcShopProductID,qp.EcShopSkuID,'3' as Reason
            from RaldalinProductRelations qp LEFT JOIN ptype p on qp.ErpProductID=p.rec and qp.shopID={0}
            left join raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={0} and qpf.state=3
            where (p.rec is NULL or p.deleted=1) and qpf.ErpProductID is null and qp.shopID={0}";
            var topSql = "";
            if (top != 0)
            {
                topSql = "top " + top;
            }
            return db.GetEntityList<RaldalinProductRelations>(string.Format(sql, shopID, topSql));
        }
        /// <summary>
        /// Keys 0-6 are the price type values from RaldalinConfig. The text is inserted straight into
        /// SQL, so it relies on the aliases d (PtypePrice) and p (ptype) being present in the
        /// query.
        /// </summary>
        public Dictionary<int, string> PriceTypeTest
        {
            // Filled on first read; a key not in 0-6 throws KeyNotFoundException at the indexer,
            // and key 2 is the only entry that reads from p rather than d.
            get
            {
                if (_priceTypeTest == null)
                {
                    _priceTypeTest = new Dictionary<int, string>
                {
                    { 0, "d.retailprice" },
                    { 1, "d.maxprice" },
                    { 2, "p.recprice" },
                    { 3, "d.preprice1" },
                    { 4, "d.preprice2" },
                    { 5, "d.preprice3" },
                    { 6, "d.preprice4" }
                };
                }
                return _priceTypeTest;
            }
        }
        public override Dictionary<int, string> GetPriceTypeTest()
        {
            // Returns the same cached dictionary instance, so changes a caller makes to it affect
            // every later query of this object.
            return PriceTypeTest;
        }

        public override List<PtypeInfo> GetErpUnAnalysisSpec(
            IDataBase db,
            string keyword,
            int shopID,
            int pageCurrent,
            int pageSize,
            out int rowCount)
        {
            db.PageSize = pageSize;
            // The left join plus the raldalin.ID is null filter keeps only live leaf products that
            // have no row in RaldalinProductSpecAIResult, that is, products not yet analysed.
            db.AddSelect("ptype  p left join RaldalinProductSpecAIResult raldalin on p.Rec=raldalin.ErpPtypeID",
                         "p.Rec");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            db.AddFilter("raldalin.ID is null");
            db.ColumnNames = @"typeid as PtypeID,usercode as PUserCode,fullname as PFullName,sonnum as Soncount,ParID,Rec as Prec ";
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                // The keyword is bound once and joined with % inside the SQL text, so "abc"
                // matches codes or names containing abc while the typed text itself never becomes
                // part of the statement.
                db.AddFilter(string.Format("(p.usercode like '%'+@keyword+'%' or p.fullname like '%'+@keyword+'%')","@keyword"));
            }
            int pageCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<PtypeInfo>();
        }

        public override List<PtypeInfo> GetErpAnalysisSpec(
            IDataBase db,
            string keyword,
            int shopID,
            int pageCurrent,
            int pageSize,
            out int rowCount)
        {
            db.PageSize = pageSize;
            db.AddSelect("ptype  p left join RaldalinProductSpecAIResult raldalin on p.Rec=raldalin.ErpPtypeID",
                         "p.Rec");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            // The same query as GetErpUnAnalysisSpec with the filter inverted: only products that
            // have an analysis row are listed.
            db.AddFilter("raldalin.ID is not null");
            db.ColumnNames = @"typeid as PtypeID,usercode as PUserCode,fullname as PFullName,sonnum as Soncount,ParID,Rec as Prec ";
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                db.AddFilter(string.Format("(p.usercode like '%'+@keyword+'%' or p.fullname like '%'+@keyword+'%')", "@keyword"));
            }
            int pageCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<PtypeInfo>();
        }

        /// <summary>
        /// 获取ERP商品规格匹配列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override QueryListResult<PtypeInfo> GetErpProductSpecList(
            IDataBase db,
            QueryPageParam param)
        {
            var keyword = param.keyword;
            var shopId = param.shopId;
            var pageIndex = param.pageIndex;
            var pageSize = param.pageSize;
            // Here the keyword matches only the full name, unlike the other searches in this class
            // that also test the user code.
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                db.AddFilter(string.Format("(p.fullname like '%'+@keyword+'%')", keyword));
            }
            // The columns use aliases defined in the FROM text added below: b for the analysed
            // groups and c for the per-group sync counts; SyncNum becomes 0 for groups with no
            // mapped member.
            db.ColumnNames = @"typeid as PtypeID,usercode as PUserCode,fullname as PFullName,sonnum as Soncount,Rec as Prec,specNum,b.ErpGroupPtypeId as ParID,isnull(c.SyncNum,0) as SyncNum  ";
            db.AddFilter("deleted = 0");
            db.AddFilter("sonnum = 0");
            // extParam must be non-null, since ContainsKey is called on it directly. SyncState 0
            // keeps groups with no member mapped for the shop, 1 groups with every member mapped,
            // 2 partly mapped groups; for example specNum 3 with SyncNum 1 falls under 2. Other
            // values add no filter.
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
            // b counts the members of each analysis group and keeps only groups with two or more;
            // c counts, per group, the members that have a mapping for this shop. Each group is
            // joined to its head product through ErpGroupPtypeId = p.Rec, so the row shows that
            // product's code and name.
            var sql = string.Format(@"(select ErpGroupPtypeId,COUNT(id) as specNum from RaldalinProductSpecAIResult GROUP BY ErpGroupPtypeId HAVING COUNT(id)>1) b
                 left join ptype p on b.ErpGroupPtypeId = p.Rec
                 left join (select a.ErpGroupPtypeID,COUNT(b.ErpProductID) SyncNum 
                            from RaldalinProductSpecAIResult a 
                            inner join RaldalinProductRelations b on a.ErpPtypeID = b.ErpProductID and b.shopId={0} 
                            group by a.ErpGroupPtypeID) c on b.ErpGroupPtypeID = c.ErpGroupPtypeID ",shopId);
            // Filters and columns were set on db before this FROM text; all of them are in place
            // before GetResultToTable runs.
            db.AddSelect(sql, "p.Rec");
            db.PageSize = pageSize;
            int pageCount, rowCount;
            var dt = db.GetResultToTable(pageIndex, out rowCount, out pageCount);
            // Page data and totals come back together in the result object instead of through the
            // query object as in GetRaldalinProductRelations.
            return new QueryListResult<PtypeInfo>
            {
                pagecount = pageCount,
                count = rowCount,
                pageindex = pageIndex,
                pagesize = pageSize,
                list = dt.ToEntitiyList<PtypeInfo>()
            };
        }

        /// <summary>
        /// 获取ERP分析后的结果
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="prec"></param>
        /// <param name="haveSetRelation"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetErpProductSpecResultListByPrec(IDataBase db, int shopID, int prec, bool haveSetRelation = false)
        {
            // The shop's config supplies the three price type keys, which are looked up in
            // PriceTypeTest and pasted in as the MktPrice, Price and CostPrice expressions.
            var config = new RaldalinDal().GetRaldalinConfig(db, shopID.ToString());
            // The group id prec selects every product listed under it in
            // RaldalinProductSpecAIResult, including the head product when it has its own row
            // there.
            string sql = string.Format(@"
                select p.Rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName
                ,{0} as MktPrice,{1} as Price,{2} as CostPrice,p.Standard as package,p.[Type] as modelType,
                p.Name as GeneralName,p.PermitNo as ApprovalNumber,p.D_Std as PackSpec,p.UsefulLifeMonth as ExpireMonth,
                c.fullname as Factory,k.name as GSPAttr,p.type as MedType
                from  ptype p
                left join PTypePrice d ON d.PRec=p.Rec 
                left JOIN KindOFQlyCheckList k on k.kindID=p.KindOfQlyCheck
                left JOIN cstype c ON p.Area=c.Rec
                where p.Rec in
                (
                select ErpPtypeId from RaldalinProductSpecAIResult  where ErpGroupPtypeId={3}
                )", PriceTypeTest[config.MktPriceType], PriceTypeTest[config.PriceType], PriceTypeTest[config.CostPriceType],prec);
            // By default products already mapped for this shop are removed; haveSetRelation true
            // keeps them.
            if (!haveSetRelation)
            {
                sql += string.Format(" AND Not EXISTS (select ErpProductID from RaldalinProductRelations where ErpProductID=p.Rec and shopId={0}) ", shopID);
            }
            return db.GetDataTable(sql).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 根据EcShopSkuIds值获取Ptype表数据(千牛对接使用)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="queryParam"></param>
        /// <returns></returns>
        public override PtypeQuery GetProductByEcshopSkuIds(
            IDataBase db, QueryPtypeParam queryParam)
        {
            var shopID = queryParam.shopID;
            List<string> skuIds = queryParam.skuIds;
            // No SKU ids means no query and a null result rather than an empty table.
            if (skuIds == null || skuIds.Count == 0)
            {
                return null;
            }
            var skuids = skuIds.ToJoinSqlString();
            // The shop id fills both the join and the WHERE clause, and
            // p.Rec=raldalin.ErpProductID in the WHERE makes the left join act as an inner join,
            // so only SKUs mapped for this shop return rows. tax is the product's own ltax when
            // above 0; otherwise the first non-empty DefaultTax value in sysdata, or 0 when there
            // is none.
            var sql = string.Format(@"
            select p.typeid as Ptypeid,p.usercode as Pusercode,p.fullname as Pfullname,p.sonnum as soncount,p.parid,p.Rec as Prec,raldalin.shopID,raldalin.EcShopSkuID
            ,p.Unit1,p.Unit2,p.UnitRate1,p.Unit3,p.UnitRate2,recPrice as costPrice,ChangeID,(case 
when p.ltax>0 then p.ltax
when p.ltax=0 then ISNULL((select top 1 SubValue from sysdata where SubName='DefaultTax' and SubValue!=''),0)
when p.ltax IS NULL  then ISNULL((select top 1 SubValue from sysdata where SubName='DefaultTax' and SubValue!=''),0)
else ISNULL((select top 1 SubValue from sysdata where SubName='DefaultTax' and SubValue!=''),0) end ) as tax
            from Ptype p 
            LEFT JOIN  RaldalinProductRelations raldalin on p.Rec=raldalin.ErpProductID and raldalin.shopID={0}
            where p.Rec=raldalin.ErpProductID  and raldalin.shopID={1}
            and raldalin.EcShopSkuID in ({2});
             ", shopID, shopID, skuids);
            // The statement holds a single select, so the first table of the data set carries all
            // rows.
            DataSet ds = db.GetDataSet(sql);
            return new PtypeQuery()
            {
                ptype = ds.Tables[0]
            };
        }
        /// <summary>
        ///ERP商品自定义字段同步日志
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override List<RaldalinProductCustomFieldLog> GetProductCustomFieldLogList(IDataBase db, QueryPageParam query)
        {
            // Each filter present in dicWhere appends a clause and binds its parameter on db;
            // query.dicWhere must not be null, since TryGetValue is called on it directly.
            StringBuilder whereSql = new StringBuilder();
            string keyword;
            // The keyword is matched exactly against the product number but as a substring of the
            // product name; for example "abc" matches ErpProductNo abc or any name containing abc.
            if (query.dicWhere.TryGetValue("keyword", out keyword) && !string.IsNullOrWhiteSpace(keyword))
            {
                whereSql.Append(" and (qp.ErpProductNo=@ErpProductNo or qp.ErpProductName like @ErpProductName)");
                db.AddInParam("ErpProductNo", keyword);
                db.AddInParam("ErpProductName", "%" + keyword + "%");
            }
            string erpProductId;
            if (query.dicWhere.TryGetValue("erpProductId", out erpProductId) && !string.IsNullOrWhiteSpace(erpProductId))
            {
                whereSql.Append(" and qp.ErpProductId=@ErpProductId");
                db.AddInParam("ErpProductId", erpProductId);
            }
            string selectType;
            if (query.dicWhere.TryGetValue("selectType", out selectType) && !string.IsNullOrWhiteSpace(selectType))
            {
                // selectType 1 keeps products that have a log row for the shop and 2 those
                // without; other values add nothing.
                switch (selectType)
                {
                    case "1"://已关联
                        whereSql.Append(" and qpcf.Id is not null");
                        break;
                    case "2"://未关联
                        whereSql.Append(" and qpcf.Id is null");
                        break;
                }
            }
            string parID;
            if (query.dicWhere.TryGetValue("parID", out parID) && !string.IsNullOrWhiteSpace(parID))
            {
                // Prefix match on the parent id, the same rule GetProductWhereByDicWhere uses when
                // OnlySibling is not set; for example parID "0001" matches parid "00010003".
                db.AddInParam("parID", parID);
                whereSql.Append(string.Format(" and left(p.parid,{0})=@ParID", parID.Length));
            }
            string syncState;
            if (query.dicWhere.TryGetValue("syncState", out syncState) && !string.IsNullOrWhiteSpace(syncState))
            {
                // syncState 0 means the product has no log row yet; any other number must equal
                // the stored SyncState. Without syncState, rows whose log has SyncState 2 are
                // hidden while unlogged products are kept.
                int syncStateInt = syncState.ToInt32IfNullOrEmpty(0);
                db.AddInParam("syncState", syncStateInt);
                if (syncStateInt == 0)
                {
                    whereSql.Append(" and qpcf.Id is null");
                }
                else
                {
                    whereSql.Append(" and qpcf.SyncState=@syncState");
                }
            }else
            {
                whereSql.Append(" and (qpcf.Id is null or qpcf.SyncState<>2)");
            }

            // Only products mapped for the shop and still present in Ptype are listed; the log
            // join also matches on ShopId, so another shop's log does not count. @ShopId is bound
            // after the text is built but before the fetch, which is all the binding needs.
            string sql = string.Format(@"select 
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
            {0}", whereSql.ToString());
            db.AddInParam("ShopId", query.shopId);
            int pageCount = 0, rowCount = 0;

            db.PageSize = query.pageSize;
            db.AddSelect("(" + sql + ")y", "y.Id");
            var productCustomFieldLogList = db.GetResultToTable(query.pageIndex, out pageCount, out rowCount).ToEntitiyList<RaldalinProductCustomFieldLog>();
            query.rowCount = pageCount;
            query.pageCount = rowCount;

            return productCustomFieldLogList;
        }

        /// <summary>
        /// 获取ERP商品列表中的自定义字段
        /// </summary>
        /// <param name="db">数据库实例</param>
        /// <param name="productIdList">ERP商品Ids</param>
        /// <param name="shopId">店铺ShopId</param>
        /// <returns>ERP商品自定义字段内容</returns>
        public override List<ERPCustomField> GetERPCustomFieldList(IDataBase db, List<string> productIdList, int shopId)
        {
            // A null or empty id list returns null rather than an empty list.
            if (productIdList == null || !productIdList.Any())
            {
                return null;
            }
            // Ids are converted to integers with 0 passed as the fallback and duplicates removed;
            // joining them gives a list such as "12,34" that goes straight into IN (...), so only
            // numbers reach the SQL text.
            var intProductId=productIdList.Select(i => i.ToInt32IfNullOrEmpty(0)).ToList().Distinct();
            string productIds = string.Join(",", intProductId);
            db.AddInParam("ProductIds",productIds);
            // Production date, batch number and validity date come from the GoodsStocks row with
            // the earliest ValidityPeriod for each product; BusinessScope joins the distinct names
            // of the product's work-range classes with commas, FOR XML PATH building the string
            // and STUFF removing the leading comma.
            string productSql = @"select 
                                p.Rec as ErpProductId,
                                p.E_Name,
                                p.ChymistryName,
                                p.[Standard],
                                p.[Type],
                                p.PermitNo,
                                p.PermitNoPeriod,
                                p.D_Std,
                                p.TypeStatus,
                                p.UsefulLifeMonth,
                                p.UsefulLifeDay,
                                p.ProArea,
                                c.fullname as Factory,
                                k.name as GSPAttr,
                                p.Conserve,
                                p.StorageCondition,
                                p.UseWay,
                                p.UseNum,
                                p.Ingredient,
                                -- 千方8.2没有LicenseHolder字段 -- isnull((select FullName from cstype where rec=p.LicenseHolder),'') as LicenseHolderName,
                                -- 千方8.2没有Indications字段 -- p.Indications,
                                p.Name,
                                (select  top 1 CONVERT(varchar(100),OutFactoryDate, 23)  from [dbo].[GoodsStocks] a Where PRec=p.rec order by ValidityPeriod ASC ) as OutFactoryDate,
                                (select  top 1 JobNumber  from [dbo].[GoodsStocks] a Where PRec=p.rec order by ValidityPeriod ASC ) as JobNumber,
                                (select  top 1 CONVERT(varchar(100),ValidityPeriod, 23)  from [dbo].[GoodsStocks] a Where PRec=p.rec order by ValidityPeriod ASC ) as ValidityPeriod,
                                stuff((select distinct ','+b.FullName from PtypeWorkRange a
								inner join lbtype b on a.PtypeClassID=b.Rec where  a.PRec=p.rec for xml path('')),1,1,'') as BusinessScope
                            from ptype p
                            left JOIN cstype c on c.Rec=p.Area
                            left JOIN KindOFQlyCheckList k on k.kindID=p.KindOfQlyCheck
                            where p.Rec in(" + productIds + ");";
            DataTable dtProduct = db.GetDataTable(productSql);
            Dictionary<string, object> dicProduct = new Dictionary<string, object>();
            List<ERPCustomField> productList = new List<ERPCustomField>();
            // Each row is mapped twice: ToEntity fills the typed properties, and the full
            // column-to-value dictionary goes into OtherColumn so columns without a matching
            // property still reach the caller.
            foreach (DataRow item in dtProduct.Rows)
            {
                dicProduct = item.ToDictionary();
                var customField = item.ToEntity<ERPCustomField>();
                customField.OtherColumn = dicProduct;
                productList.Add(customField);
            }
            return productList;
        }

        /// <summary>
        /// 获取ERP商品分组列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override QueryListResult<PtypeInfo> GetErpProductSpecByNameList(IDataBase db, QueryPageParam param)
        {           
            int shopId = param.shopId;
            string keyword = "";
            // The keyword goes into the inner query, so it limits products before grouping; the
            // SyncState filters below go through AddFilter and test the grouped specNum and
            // syncNum columns of y.
            if(!string.IsNullOrEmpty(param.keyword))
            {
                db.AddInParam("keyword", param.keyword);
                keyword = " and (p.UserCode like '%'+@keyword+'%' or p.FullName like '%'+@keyword+'%')";
            }
            // State 0 keeps groups with no member mapped for the shop, 1 fully mapped groups and 2
            // partly mapped groups; extParam must not be null.
            if (param.extParam.ContainsKey("SyncState"))
            {
                switch (param.extParam["SyncState"].ToString())
                {
                    case "0":
                        db.AddFilter("SyncNum=0");
                        break;
                    case "1":
                        db.AddFilter("specNum = SyncNum");
                        break;
                    case "2":
                        db.AddFilter("specNum >SyncNum and SyncNum > 0 ");
                        break;
                }
            }
            string having="";
            string isSpec;
            // The key is read exactly as IsSepc. -1 leaves all groups, 0 keeps name and
            // manufacturer pairs held by a single product (COUNT = 1), and 1 keeps pairs shared by
            // several products.
            if (param.dicWhere.TryGetValue("IsSepc", out isSpec) && !string.IsNullOrWhiteSpace(isSpec))
            {
                switch (isSpec)
                {
                    case "-1"://无分组
                        break;
                    case "0"://可以分组
                        having =" having COUNT(0)=1";
                        break;
                    case "1"://已经分组
                        having =" having COUNT(0)>1";
                        break;
                }
            }
            // Products are grouped by full name and manufacturer (cstype through Area), each group
            // shown with its smallest Rec and smallest UserCode. syncNum counts same-name products
            // of that manufacturer mapped for the shop; for example three such products with one
            // mapped give specNum 3 and syncNum 1.
            var sql = string.Format(@"select MIN(p.Rec) AS Prec,p.FullName AS PFullName,MIN(p.UserCode) AS PUserCode,COUNT(0) AS specNum,c.FullName AS SFullName,c.Rec as SRec,
                                       (
                                          SELECT COUNT(0) FROM ptype a 
								      INNER JOIN  RaldalinProductRelations b ON a.Rec=b.erpProductId AND b.shopId={0}
								      WHERE  p.FullName=a.FullName  AND c.Rec=a.Area 
                                        ) AS syncNum
                               FROM  ptype p 
                               INNER JOIN cstype c ON p.Area=c.Rec
                               WHERE p.soncount=0 AND p.deleted=0  {1}
                               group  by  p.FullName,c.FullName,c.Rec {2}", shopId,keyword,having);
            db.PageSize = param.pageSize;
            // The grouped query is paged as the derived table y, after the page size has been set.
            db.AddSelect("(" + sql + ")y", "y.Prec");
            int pageCount, rowCount;
            var dt = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount);
            return new QueryListResult<PtypeInfo>
            {
                pagesize = param.pageSize,
                pageindex = param.pageIndex,
                pagecount = pageCount,
                count = rowCount,
                list = dt.ToEntitiyList<PtypeInfo>()
            };
        }

        /// <summary>
        /// 获取ERP商品分组分析后的结果
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetErpProductSpecResultListByName(IDataBase db, QuerySpecParam param)
        {
            var shopID = param.ShopId;
            var pfullname = param.ErpProductName;
            var haveSetRelation = param.HaveSetRelation;
            // Loads the shop config to pick the price expressions from PriceTypeTest, the same way
            // GetErpProductSpecResultListByPrec does.
            var config = new RaldalinDal().GetRaldalinConfig(db, shopID.ToString());
            // Products are found by exact full name; the inner join to cstype drops products whose
            // Area has no manufacturer row, matching how GetErpProductSpecByNameList built its
            // groups.
            string sql = @"
                select p.Rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,[Standard] package,p.[Type] as modelType,p.BarCode as barCode,
                  " + PriceTypeTest[config.MktPriceType] + " as MktPrice," + PriceTypeTest[config.PriceType] + " as Price," + PriceTypeTest[config.CostPriceType] + @" as CostPrice,
                p.Name as GeneralName,p.PermitNo as ApprovalNumber,p.D_Std as PackSpec,p.UsefulLifeMonth as ExpireMonth,
                c.fullname as Factory,k.name as GSPAttr,p.type as MedType,
                 p.unit1 as Unit,p.unit2 as bigunit1,p.UnitRate1 as UnitRate1,p.unit3 as bigunit2,
                p.UnitRate2 as UnitRate2
                from  ptype p
                left join PtypePrice d on d.PRec=p.Rec
                left JOIN KindOFQlyCheckList k on k.kindID=p.KindOfQlyCheck
                INNER JOIN cstype c ON p.Area=c.Rec
                where p.fullname=@pfullname  and  p.deleted=0 and p.sonnum=0
               ";
            // Already mapped products are excluded unless haveSetRelation is true.
            if (!haveSetRelation)
            {
                sql += string.Format(" AND Not EXISTS (select ErpProductID from RaldalinProductRelations where ErpProductID=p.Rec and shopId={0}) ", shopID);
            }
            // SRec narrows the list to one manufacturer, the SRec value returned by the grouped
            // list; without it every manufacturer's products of that name come back.
            if (!string.IsNullOrEmpty(param.SRec))
            {
                sql += " AND c.Rec=@SRec ";
            }
            db.AddInParam("pfullname",pfullname);
            db.AddInParam("SRec",param.SRec);
            return db.GetDataTable(sql).ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// 获商品单位信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        public override DataTable GetProductUnitByPtypeId(IDataBase db,string ptypeid)
        {
            // The input is split on commas and each piece has spaces and single quotes trimmed
            // before conversion to an integer with 0 as the fallback, so "'12', '34'" becomes
            // 12,34; a null input is treated as an empty string.
            string recs = string.Join(",", (ptypeid ?? string.Empty).Split(',').Select(i => i.Trim(' ', '\'').ToInt32IfNullOrEmpty(0)));
            string sql = "select * from ptype where Rec in ("+recs+")";
            DataTable dt = db.GetDataTable(sql);            
            // No matching products gives an empty table with no columns, not the five-column
            // layout built below.
            if(dt==null || dt.Rows.Count == 0)
            {
                return new DataTable();
            }

            var result = new DataTable();
            result.Columns.Add("Rec");
            result.Columns.Add("UnitId");
            result.Columns.Add("UnitName");
            result.Columns.Add("UnitRate");
            result.Columns.Add("PermitNo");
            // Each product expands into three rows for UnitId 1, 2 and 3: unit 1 with rate 1, unit
            // 2 with UnitRate1 and unit 3 with unitrate2, each carrying the product's PermitNo;
            // two products therefore give six rows.
            foreach (var item in dt.Select()) {
                var row = result.NewRow();
                row["Rec"] = item["Rec"];
                row["UnitId"] = 1;
                row["UnitName"] = item["Unit1"];
                row["UnitRate"] = 1;
                row["PermitNo"] = item["PermitNo"];
                result.Rows.Add(row);

                row = result.NewRow();
                row["Rec"] = item["Rec"];
                row["UnitId"] = 2;
                row["UnitName"] = item["Unit2"];
                row["UnitRate"] = item["UnitRate1"];
                row["PermitNo"] = item["PermitNo"];
                result.Rows.Add(row);

                row = result.NewRow();
                row["Rec"] = item["Rec"];
                row["UnitId"] = 3;
                row["UnitName"] = item["Unit3"];
                row["UnitRate"] = item["unitrate2"];
                row["PermitNo"] = item["PermitNo"];
                result.Rows.Add(row);
            }
            return result;
        }

        /// <summary>
        /// 根据电商规格编号获取ERP商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="skuNoList"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetErpProductByEcNo(IDataBase db, int shopId, List<string> skuNoList)
        {
            // Parameters left on db by earlier calls are cleared so the table parameter added next
            // is the one the query binds.
            db.ClearParam();
            var result = new List<RaldalinProductRelations>();
            // First pass: SKU numbers that already have a mapping for the shop with an existing
            // ptype row; the IN list is filled from the table parameter built from skuNoList, and
            // the product's typeid is added as ERPType.
            var sql = $"select a.*,p.typeid as ERPType from RaldalinProductRelations a inner join ptype p on p.Rec=a.ErpProductID and a.shopId={shopId} where a.shopId={shopId} and a.EcShopSkuNo in ({RaldalinTableParamHelper.getDefaultInSql()})";
            RaldalinTableParamHelper.addRaldalinParamTable(db, skuNoList);
            var interList = db.GetDataTable(sql)?.ToEntitiyList<RaldalinProductRelations>();
            if (interList != null && interList.Count > 0)
            {
                result.AddRange(interList);
            }
            List<string> queryList = new List<string>();
            var hadList = interList.Select(e => e.EcShopSkuNo).ToList();
            // SKU numbers found in the first pass are removed; for example with A, B and C
            // requested and only A mapped, B and C go on to the second lookup, and when nothing is
            // left the first-pass rows are returned as they are.
            queryList = skuNoList.Except(hadList).ToList();

            if (queryList == null || queryList.Count == 0)
            {
                return result;
            }

            // Second pass: the remaining numbers are matched against ERP user codes directly, and
            // the user code is also returned as EcShopSkuNo so these rows line up with the
            // first-pass rows in the combined result.
            sql = $@"select typeId as ErpType,
	                            Rec as ErpProductID,
	                            UserCode as ErpProductNo,
                                UserCode as EcShopSkuNo,
	                            FullName as ErpProductName
                                from ptype p where usercode  in ({RaldalinTableParamHelper.getDefaultInSql()}) ";
            RaldalinTableParamHelper.addRaldalinParamTable(db, queryList);
            var list = db.GetDataTable(sql)?.ToEntitiyList<RaldalinProductRelations>();
            if (list != null && list.Count > 0)
            {
                result.AddRange(list);
            }
            return result;
        }
    }
}

/*
 * Reads and maintains the links between ERP products (Bas_PType and its price, unit and barcode
 * tables) and online-shop SKUs stored in RaldalinProductRelations, one shop at a time. Most list
 * methods build SQL text and hand it to the IDataBase object. They register parameters, a source
 * with its key column, filters and a page size on db before GetResultToTable or GetDataTable runs
 * the query, so those calls must happen on the same db object and in that order. Price columns are
 * chosen per shop: the shop's configuration gives numeric price types that PriceTypeTest turns
 * into Bas_PType_Price column names. Sync routines pick added, changed and deleted products, and
 * the spec-analysis and custom-field methods list grouped products and extra columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.CustomField;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V20
{
    /// <summary>
    /// Implements IProduct through overrides; its only instance state is the lazily built
    /// price-type map, so one instance can serve many calls and shops while each call's query state
    /// lives on the db passed in.
    /// </summary>
    public class Product : IProduct
    {
        /// <summary>
        /// Backing store for PriceTypeTest; stays null until the property is first read.
        /// </summary>
        private Dictionary<int, string> _priceTypeTest = null;
        public override string GetDBTS(IDataBase db)
        {
            // @@DBTS is database-wide and does not depend on the table; top 1 only makes the query
            // return it once, and an empty PriceTrack_Sale table yields no row at all.
            var sql = "SELECT top 1 @@DBTS from  PriceTrack_Sale";
            return new RALDALIN.RaldalinDal().ConvertToTimeSpanString(db.GetBytes(sql));
        }
        /// <summary>
        /// 增加货品重码判断
        /// </summary>
        public virtual string repeatUserCodeSql
        {
            get
            {
                // Fragment for product queries that alias Bas_PType as p: it drops any product
                // whose UserCode is shared by another active leaf product (deleted=0, sonnum=0)
                // with a different PID, so both products of a duplicate pair are excluded, not
                // just one. Being virtual, it can be overridden with a different duplicate rule.
                return " and not exists(select pid as num from Bas_PType p1 where p1.deleted=0 and p1.sonnum=0 and p.PID!=p1.PID and p.UserCode=p1.userCode) ";
            }
        }
        /// <summary>
        /// 获取货品关联
        /// </summary>
        /// <param name="EcShopSkuNo">电商商品Sku编码</param>
        /// <param name="RelationsType">ERP关联方式,1:已关联，2:未关联</param>
        /// <param name="shopID">电商店铺ID</param>
        /// <param name="pageCurrent">当前页索引</param>
        /// <param name="pageSize">每页行数</param>
        /// <param name="rowCount">检索出条件的行数</param>
        /// <returns>货品关联列表</returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Wraps the paged overload: the SKU keyword and relation type go into dicWhere under
            // the keys GetProductWhereByDicWhere reads, and the total row count comes back through
            // the QueryPageParam that the paged overload fills in.
            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            dicWhere.Add("EcShopSkuNo", EcShopSkuNo);
            dicWhere.Add("RelationsType", RelationsType);
            QueryPageParam query = new QueryPageParam()
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere
            };
            var res = GetRaldalinProductRelations(db, query);
            // rowCount is only valid after the paged call, which writes it into query.
            rowCount = query.rowCount;
            return res;

        }
        /// <summary>
        /// 获取同步关系
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            // Loads the shop's configuration, whose MktPriceType, PriceType and CostPriceType
            // select price columns through PriceTypeTest; a type value that is not a key of that
            // map throws KeyNotFoundException while the SQL is formatted.
            var raldalinConfig = new RaldalinDal().GetRaldalinConfig(db, query.shopId.ToString());
            // The where text is built first because it registers its @ parameters on db; text and
            // parameters only fit together when the query runs on this same db.
            string sqlWhere = GetProductWhereByDicWhere(db, query.dicWhere);
            // Starts from every leaf product (sonnum=0) and left-joins the shop's relation rows,
            // so unlinked products appear with null qp columns; this is what lets RelationsType 2
            // (qp.ID is null) find them. Prices come from the base-unit row of Bas_PType_Price.
            // Example: MktPriceType 0, PriceType 3 and CostPriceType 2 give d.RetailPrice,
            // d.PreSalePrice1 and d.PreBuyPrice1.
            string strsql = string.Format(@"select
                                qp.ID,
                                qp.EcShopProductID,
                                qp.EcShopSkuID,
                                qp.EcShopSkuNo,
                                qp.EcShopSkuName,
                                qp.EcShopSpecification,
                                p.pid as ErpProductID,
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
                                qp.IsEcDelete,
                                p.deleted as IsStop,
                                p.Standard AS package,
                                p.[Type] AS modelType
                            from Bas_ptype p 
                            left join Bas_PType_Price d on d.pid=p.pid and d.IsBaseUnitID=1
                            LEFT JOIN RaldalinProductRelations qp on p.pid=qp.ErpProductID and qp.shopID={3}
                            where  sonnum=0 {4}"
                                                    , PriceTypeTest[raldalinConfig.MktPriceType]
                                                    , PriceTypeTest[raldalinConfig.PriceType]
                                                    , PriceTypeTest[raldalinConfig.CostPriceType]
                                                    , query.shopId
                                                    , sqlWhere);
            // Wraps the SQL as derived table y and pages it by y.ErpProductID; the page size must
            // be set before GetResultToTable, which reports total rows and page count.
            db.AddSelect("(" + strsql + ")y", "y.ErpProductID");
            db.PageSize = query.pageSize;
            int pageCount, rowCount;
            var source = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            // Hands the totals back through the query object, which the wrapper overload reads as
            // rowCount.
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return source.ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// 获取货品sql条件
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected string GetProductWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // With no conditions at all the result is an empty string, so even the default
            // deleted=0 filter below is not applied.
            if (dicWhere == null || !dicWhere.Any()) return string.Empty;

            // 电商商品Sku编码
            string ecShopSkuNo = null;
            // 关联情况
            string relationsType = null;
            // 电商商品状态
            string ecShopState = null;
            // 父级ID
            string parID = null;
            // 是否显示停用货品
            string isShowStop = null;
            // 规格
            string standard = null;
            // 型号
            string modelType = null;
            StringBuilder sbSqlWhere = new StringBuilder();
            // Each condition applies only when its key is present and not blank. The SKU keyword
            // is a contains match over ERP code and name and shop SKU number and name; for example
            // "AB" becomes the pattern %AB%, shared by all four LIKEs. The caller's query must
            // define the aliases p and qp.
            if (dicWhere.TryGetValue("EcShopSkuNo", out ecShopSkuNo) && !string.IsNullOrWhiteSpace(ecShopSkuNo))
            {
                db.AddInParam("EcShopSkuNo", "%" + ecShopSkuNo + "%");
                sbSqlWhere.Append(" and (p.usercode like @EcShopSkuNo or p.fullname like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }
            if (dicWhere.TryGetValue("RelationsType", out relationsType) && !string.IsNullOrWhiteSpace(relationsType))
            {
                // "1" keeps linked rows and "2" unlinked ones; any other value adds nothing.
                switch (relationsType)
                {
                    case "1":
                        sbSqlWhere.Append(" and qp.ID is not null");
                        break;
                    case "2":
                        sbSqlWhere.Append(" and qp.ID is null");
                        break;
                }
            }
            if (dicWhere.TryGetValue("EcShopState", out ecShopState) && !string.IsNullOrWhiteSpace(ecShopState))
            {
                // Picks one status flag, and unknown values add nothing. IsStop asks for p.deleted
                // > 0, which only returns rows when isShowStop is true, because otherwise the
                // deleted=0 filter at the end is appended as well.
                switch (ecShopState)
                {
                    case "IsSpec":
                        sbSqlWhere.Append(" and qp.IsSpec > 0");
                        break;
                    case "IsStop":
                        sbSqlWhere.Append(" and p.deleted > 0");
                        break;
                    case "IsEcDelete":
                        sbSqlWhere.Append(" and qp.IsEcDelete > 0");
                        break;
                }
            }
            if (dicWhere.TryGetValue("ParID", out parID) && !string.IsNullOrWhiteSpace(parID))
            {
                db.AddInParam("ParID", parID);
                // Prefix match on the category path: a ParID of "00012" has length 5 and gives
                // left(p.parid,5)=@ParID, which keeps every product whose parid starts with those
                // five characters, including deeper levels.
                sbSqlWhere.Append(string.Format(" and left(p.parid,{0})=@ParID", parID.Length));
            }
            if (dicWhere.TryGetValue("Standard", out standard) && !string.IsNullOrWhiteSpace(standard))
            {
                db.AddInParam("Standard", "%" + standard + "%");
                sbSqlWhere.Append(" and p.Standard like @Standard");
            }
            if (dicWhere.TryGetValue("ModelType", out modelType) && !string.IsNullOrWhiteSpace(modelType))
            {
                // The parameter is registered as @Type, not @ModelType, and the fragment refers to
                // it by that name.
                db.AddInParam("Type", "%" + modelType + "%");
                sbSqlWhere.Append(" and p.[Type] like @Type");
            }
            // Stopped products are hidden by default: deleted=0 is added when isShowStop is
            // missing, blank or does not convert to true through ToBool.
            if (!dicWhere.TryGetValue("isShowStop", out isShowStop) || string.IsNullOrWhiteSpace(isShowStop) || !isShowStop.ToBool())
            {//是否显示停用货品
                sbSqlWhere.Append("  and p.deleted=0 ");
            }
            return sbSqlWhere.ToString();
        }
        /// <summary>
        /// 获取同步关系
        /// </summary>
        /// <param name="ecShopSkuNo">电商商品Sku编码</param>
        /// <param name="shopId">电商店铺ID</param>
        /// <returns>同步关系列表</returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            // Returns at most the first page of ten rows of active leaf products whose user code
            // equals ecShopSkuNo, with this shop's link data and configured prices attached.
            int rowCount, pageCount;
            int pageCurrent = 1;
            db.PageSize = 10;
            // Left joins keep products that have no price row or no relation to this shop; the
            // shop condition is part of the relation join, so other shops' relations never attach.
            db.AddSelect("Bas_ptype p \r\n                " +
                "left join Bas_PType_Price d on d.pid=p.pid and IsBaseUnitID=1\r\n                LEFT JOIN RaldalinProductRelations qp on p.pid=qp.ErpProductID and qp.shopID=" + shopId.ToString(), "p.pid");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            // Prices are resolved the same way as in the paged overload, through the shop
            // configuration and PriceTypeTest.
            var raldalinConfig = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
            db.ColumnNames = string.Format(@"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.pid as ErpProductID,
                    p.usercode as ErpProductNo,p.fullname as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName, 
                    d.{0} as MktPrice,d.{1} as Price,d.{2} as CostPrice,qp.IsSpec,qp.SpecJson "
                                                    , PriceTypeTest[raldalinConfig.MktPriceType]
                                                    , PriceTypeTest[raldalinConfig.PriceType]
                                                    , PriceTypeTest[raldalinConfig.CostPriceType]);
            db.AddInParam("ecShopSkuNo", ecShopSkuNo);
            // Matches the ERP user code, not qp.EcShopSkuNo, so the result is the ERP product
            // whose code equals the given SKU number, whether or not it is linked.
            db.AddFilter("(p.usercode = @ecShopSkuNo)");
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// 根据电商对应Id获取本地货品ID
        /// </summary>
        /// <param name="shopID"></param>
        /// <param name="skuID"></param>
        /// <param name="skuOwnerID"></param>
        /// <returns></returns>
        public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopID, string skuID, string skuOwnerID)
        {
            // Finds the ERP product linked to a shop SKU for the given owner and shop; top(1)
            // keeps one relation if several exist, and the outer Bas_ptype lookup drops links
            // whose product no longer exists.
            db.AddInParam("EcShopSkuID", skuID);
            db.AddInParam("OwnerID", skuOwnerID);
            db.AddInParam("shopID", shopID);
            string strsql = @"select pid from Bas_ptype where pid in (select top(1) ErpProductID from RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopID=@shopID)";
            var result = db.GetString(strsql);
            string pid = "";
            // No linked product, or a link to a missing product, gives an empty result, so callers
            // receive "-2" rather than null or an empty string.
            if (string.IsNullOrEmpty(result))
            {
                pid = "-2";
            }
            else
            {
                pid = result;
            }
            return pid;
        }
        /// <summary>
        /// 获取ERP要删除的关联关系
        /// </summary>
        /// <param name="shopId"></param>
        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {

            // Deletes this shop's relation rows whose ERP product is no longer in Bas_ptype: the
            // inner left join leaves p.pid null for such rows, and the outer shopId condition
            // leaves other shops' relations untouched. Despite the Get prefix it changes data and
            // returns nothing.
            string strsql = @"delete RaldalinProductRelations where ID in 
                                         (select qp.ID from RaldalinProductRelations qp left join Bas_ptype p on p.pid=qp.ErpProductID
                                          where p.pid is null) and shopId=" + shopId.ToString();
            db.ExecSQL(strsql);
        }
        /// <summary>
        /// 获取可以导入0026同步的货品
        /// </summary>
        /// <param name="ErpProductNo"></param>
        /// <param name="ErpProductName"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Pages relation rows that point at an existing ERP product, returning only product
            // ID, code and name, with optional contains filters on code and name through
            // AddWhereByTextBox.
            var result = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            // The shop condition sits in the join, not in a filter: relations of other shops get a
            // null p, and the p.pid is not null filter then drops them, so only this shop's linked
            // products remain.
            db.AddSelect("RaldalinProductRelations qp LEFT JOIN Bas_ptype p on p.pid=qp.ErpProductID and qp.shopID=" + shopID.ToString(), "qp.ErpProductID");
            db.AddFilter("p.pid is not null");
            db.ColumnNames = @"p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName ";
            db.AddWhereByTextBox("p.usercode", ErpProductNo, QueryOperator.Include);
            db.AddWhereByTextBox("p.fullname", ErpProductName, QueryOperator.Include);
            int pageCount = 0;
            var source = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return source.ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// 获取不能导入的0026同步的货品
        /// </summary>
        /// <param name="ErpProductNo"></param>
        /// <param name="ErpProductName"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var result = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            int pageCount = 0;
            string strsql = "";
            // ProductS3Helper builds the derived-table SQL listing products that cannot be
            // imported, each with a Reason value; the query is keyed by y.ErpProductID and
            // narrowed to the requested ReasonType through AddInWhere, then by code and name.
            strsql = ProductS3Helper.GetProductCanNotSql(raldalinConfig, ReasonType, "");
            db.AddSelect(strsql, "y.ErpProductID");
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Include);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Include);
            var source = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return source.ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// 获取新增的货品
        /// </summary>
        /// <param name="top">
        /// 0为不限制多少条</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // The helper builds the SQL for products to add; top 0 means no row limit.
            string strsql = ProductS3Helper.GetAddProductSql(raldalinConfig, "", shopID, top);
            return db.GetEntityList<RaldalinProductRelations>(strsql);
        }
        /// <summary>
        /// 获取修改的货品
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            // A non-zero top adds a row limit right after select; for example 50 produces "top
            // 50", while 0 leaves the select unlimited.
            string toptext = "";
            if (top != 0)
            {
                toptext = "top " + top.ToString();
            }
            var updateList = new List<RaldalinProductRelations>();
            // Price column names for this shop; each lookup throws if the configured type is not
            // one of the PriceTypeTest keys.
            string priceMkt = PriceTypeTest[raldalinConfig.MktPriceType];
            string price = PriceTypeTest[raldalinConfig.PriceType];
            string priceCost = PriceTypeTest[raldalinConfig.CostPriceType];

            // Selects this shop's linked, active leaf products whose ERP code, name or default
            // base-unit barcode differ from what the relation row stored, marked Reason '2'. The
            // qp.ErpProductID=p.Pid condition makes the relation join act as an inner join. A null
            // barcode on the product side never satisfies the barcode comparison, so such products
            // are picked only for code or name changes. Products with a RaldalinProductFail row of
            // state 2 for this shop are skipped, and repeatUserCodeSql removes duplicate user
            // codes.
            string strsql = string.Format(@"select {0} qp.EcShopProductID,qp.EcShopSkuID,p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,pe.EntryCode as barCode,[Standard] package,p.Type modelType,
           (SELECT x.fullname FROM Bas_PType_Unit x 
										LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
										where y.PID=p.PID and y.IsBaseUnit=1) as unit,
                (select top 1 x.fullname FROM Bas_PType_Unit x 
											 LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
											 where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) as bigUnit1,
                (select top 1 y.UnitRate FROM Bas_PType_Unit x 
											LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
											where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) as UnitRate1,
											
                (select top 1 x.fullname FROM 
				 Bas_PType_Unit x 
                 LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                 where 
                 y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 1 y.[UId] FROM Bas_PType_Unit x 
														  LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
														 where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) order by y.[UId]) as bigUnit2,
                (select top 1 y.UnitRate FROM 
                 Bas_PType_Unit x 
                 LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                 where y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 1 y.[UId] FROM Bas_PType_Unit x 
														  LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId]
														  where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) order by y.[UId]) as UnitRate2,
                (select top 1 x.fullname FROM 
                Bas_PType_Unit x 
                LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                where y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 2 y.[UId] FROM Bas_PType_Unit x 
														  LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
														  where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) order by y.[UId]) as bigUnit3,
                (select top 1 y.UnitRate FROM 
                Bas_PType_Unit x 
                LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                where y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 2 y.[UId] FROM Bas_PType_Unit x 
															LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
															where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) order by y.[UId]) as UnitRate3,           
            d.{1} as MktPrice,d.{2} as Price,
            d.{3} as CostPrice,'2' as Reason,CONVERT(int,isnull(p.IfUseGoodsNum,0)) as IsEnableBatch,p.UsefulLifeDay as ValidityDay,p.ValidDays as nearValidityDay,
            CONVERT(int,isnull(p.IfSerial,0)) as IsEnableSerial,p.Type modelType,
             p.ParId as ErpCategoryId,
			(select fullname from Bas_PType where typeid=p.ParId and Level<>0) as ErpCategoryName
            from Bas_PType p
            left join Bas_PType_Unit_Assist pu on pu.PID=p.PID and pu.IsBaseUnit=1 
            left join Bas_PType_EntryCode pe on pu.UId=pe.UId and p.PID=pe.PID and pe.IsBaseUnitID=1 and pe.IsDefaultEntryCode=1
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={4}
            left join Bas_PType_Price d on  d.IsBaseUnitID=1 AND d.PID=p.Pid
            where p.deleted=0 and p.sonnum=0 and qp.ErpProductID=p.Pid 
            and (p.UserCode!=qp.ErpProductNo or p.FullName!=qp.ErpProductName or pe.EntryCode!=isnull(qp.barCode,'') ) 
            and NOT EXists(select Id from RaldalinProductFail qpf where  qpf.ErpProductID=p.pid and qpf.shopID={5} and qpf.state=2)
            {6}", toptext, priceMkt, price, priceCost, shopID, shopID, repeatUserCodeSql);
            // In the unit columns above, unit is the base unit; bigUnit1 to bigUnit3 with
            // UnitRate1 to UnitRate3 are the first, second and third non-base units in UId order,
            // found by skipping the top 0, 1 and 2 UIds. A product with one extra unit gets
            // bigUnit1 and UnitRate1 filled and the other four null.
            return db.GetEntityList<RaldalinProductRelations>(strsql);
        }
        /// <summary>
        /// 获取删除的货品
        /// </summary>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            var delList = new List<RaldalinProductRelations>();
            // Finds this shop's relation rows whose ERP product has disappeared, marked Reason
            // '3', leaving out products already logged in RaldalinProductFail with state 3 for the
            // shop. {0} is the shop ID, used three times, and {1} the optional top clause.
            string strsql = @"select {1} qp.ErpProductID,qp.EcShopProductID,qp.EcShopSkuID,'3' as Reason
            from RaldalinProductRelations qp LEFT JOIN Bas_ptype p on qp.ErpProductID=p.Pid and qp.shopID={0}
            left join raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={0} and qpf.state=3
            where p.Pid is NULL and qpf.ErpProductID is null and qp.shopID={0}";
            // top 0 means unlimited; any other value becomes "top n".
            string toptext = "";
            if (top != 0)
            {
                toptext = "top " + top.ToString();
            }
            return db.GetEntityList<RaldalinProductRelations>(string.Format(strsql, shopID, toptext));
        }
        /// <summary>
        /// 新旧对照表
        /// </summary>
        public Dictionary<int, string> PriceTypeTest { get
            {
                // Built on first read and reused afterwards.
                if (_priceTypeTest==null)
                {
                    // Maps a configured price type number to a Bas_PType_Price column name. Keys
                    // run from 0 to 13, with 13 mapped to LowSalePrice and 3 to 12 mapped to
                    // PreSalePrice1 to PreSalePrice10; for example type 5 selects PreSalePrice3.
                    // Any other number makes the indexer throw KeyNotFoundException.
                    _priceTypeTest= new Dictionary<int, string>
                    {
                        { 0,"RetailPrice" },
                        { 1,"TopSalePrice" },
                        { 13,"LowSalePrice" },
                        { 2,"PreBuyPrice1" },
                        { 3,"PreSalePrice1" },
                        { 4,"PreSalePrice2" },
                        { 5,"PreSalePrice3" },
                        { 6,"PreSalePrice4" },
                        { 7,"PreSalePrice5" },
                        { 8,"PreSalePrice6" },
                        { 9,"PreSalePrice7" },
                        { 10,"PreSalePrice8" },
                        { 11,"PreSalePrice9" },
                        { 12,"PreSalePrice10" }
                    };
                }
                return _priceTypeTest;
            } }
        /// <summary>
        /// 获取价格信息头部
        /// </summary>
        /// <returns></returns>
        public override Dictionary<int, string> GetPriceTypeTest()
        {
            // Returns the same cached map instance, so changes a caller makes to the dictionary
            // affect every later price lookup on this object.
            return this.PriceTypeTest;
        }
        /// <summary>
        /// 规格管控-获取erp货品未分析的规格
        /// </summary>
        /// <returns></returns>
        public override List<PtypeInfo> GetErpUnAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Pages active leaf products that have no row in RaldalinProductSpecAIResult yet: the
            // left join leaves raldalin.ID null for them.
            db.PageSize = pageSize;
            db.AddSelect("Bas_PType  p left join RaldalinProductSpecAIResult raldalin on p.Pid=raldalin.ErpPtypeID", "p.pid");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            db.AddFilter("raldalin.ID is null");
            db.ColumnNames = "typeid as PtypeID,usercode as PUserCode,fullname as PFullName,sonnum as Soncount,ParID,pid as Prec ";
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                // The keyword is bound as @keyword and wrapped in % inside the SQL, giving a
                // contains match on code or name.
                db.AddFilter(string.Format("(p.usercode like '%'+@keyword+'%' or p.fullname like '%'+@keyword+'%')", keyword));
            }

            int pageCount;
            DataTable source = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return source.ToEntitiyList<PtypeInfo>();
        }
        /// <summary>
        /// 规格管控-获取erp货品已分析的规格
        /// </summary>
        /// <returns></returns>
        public override List<PtypeInfo> GetErpAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {

            db.PageSize = pageSize;
            // Same query as the unanalysed list but with raldalin.ID is not null, so only products
            // that already have an analysis result are returned; a product with several result
            // rows can appear once per row because of the join.
            db.AddSelect("Bas_PType  p left join RaldalinProductSpecAIResult raldalin on p.Pid=raldalin.ErpPtypeID", "p.pid");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");
            db.AddFilter("raldalin.ID is not null");
            db.ColumnNames = "typeid as PtypeID,usercode as PUserCode,fullname as PFullName,sonnum as Soncount,ParID,pid as Prec ";
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                db.AddFilter(string.Format("(p.usercode like '%'+@keyword+'%' or p.fullname like '%'+@keyword+'%')", keyword));
            }

            int pageCount;
            DataTable source = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return source.ToEntitiyList<PtypeInfo>();
        }
        /// <summary>
        /// 规格管控-获取erp货品分析出来的规格
        /// </summary>
        /// <returns></returns>
        public override QueryListResult<PtypeInfo> GetErpProductSpecList(IDataBase db, QueryPageParam param)
        {
            string keyword = param.keyword;
            int shopID = param.shopId;
            int pageIndex = param.pageIndex;
            int pageSize = param.pageSize;
            int rowCount = 0;
            db.PageSize = pageSize;
            int pageCount;
            // b holds every analysis group with more than one result row, so single-spec groups
            // are left out; specNum is that row count, and the group key joins to its own
            // Bas_PType product.
            string sql2 = @"(select ErpGroupPtypeId,COUNT(id) as specNum from RaldalinProductSpecAIResult GROUP BY ErpGroupPtypeId HAVING COUNT(id)>1) b
                            left join Bas_PType p on b.ErpGroupPtypeId=p.pid";
            // c counts, per group, the analysed products linked to this shop. Groups with no links
            // get no c row, hence the isnull(c.SyncNum,0) in the filters and columns.
            sql2 = sql2 + string.Format(" left join (select a.ErpGroupPtypeID,COUNT(b.ErpProductID) SyncNum from RaldalinProductSpecAIResult a inner join RaldalinProductRelations b on a.ErpPtypeID = b.ErpProductID and b.shopId={0} group by a.ErpGroupPtypeID) c on b.ErpGroupPtypeID = c.ErpGroupPtypeID ", shopID);
            db.AddSelect(sql2, "p.pid");
            db.AddFilter("deleted=0");
            db.AddFilter("sonnum=0");

            // SyncState "0" keeps groups with no linked product, "1" groups where every spec is
            // linked, "2" partly linked groups. Example: specNum 3 with SyncNum 1 matches only
            // "2", and SyncNum 0 matches only "0". extParam must not be null, since ContainsKey is
            // called on it directly.
            if (param.extParam.ContainsKey("SyncState"))//同步状态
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
            // ParID is filled from b.ErpGroupPtypeId, the group key, rather than from the
            // product's own ParID column.
            db.ColumnNames = "typeid as PtypeID,usercode as PUserCode,fullname as PFullName,sonnum as Soncount,pid as Prec,specNum,b.ErpGroupPtypeId as ParID,isnull(c.SyncNum,0) as SyncNum  ";
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                // Here the keyword only matches the full name, while the unanalysed and analysed
                // lists also match the user code.
                db.AddFilter(string.Format("(p.fullname like '%'+@keyword+'%')", keyword));
            }
            DataTable source = db.GetResultToTable(pageIndex, out rowCount, out pageCount);
            QueryListResult<PtypeInfo> queryResult = new QueryListResult<PtypeInfo>
            {
                pagesize = pageSize,
                count = rowCount,
                pageindex = pageIndex,
                list = source.ToEntitiyList<PtypeInfo>(),
                pagecount = pageCount
            };
            return queryResult;
        }
        /// <summary>
        /// 规格管控- 根据PerdCode获取 ERP分析结果详细数据
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetErpProductSpecResultListByPrec(IDataBase db, int shopID, int prec, bool haveSetRelation = false)
        {
            var raldalinConfig = new RaldalinDal().GetRaldalinConfig(db, shopID.ToString());

            // Lists the products of one analysis group: {0} is the group key prec, and the other
            // placeholders are the configured price columns.
            string strsql = string.Format(@"
                select p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.Standard AS package,p.[Type] AS modelType,
                d.{1} as MktPrice,d.{2} as Price,d.{3} as CostPrice
                from  Bas_PType p
                left join Bas_PType_Price d on d.pid=p.pid and d.IsBaseUnitID=1 
                where p.pid in
                (
                select ErpPtypeId from RaldalinProductSpecAIResult  where ErpGroupPtypeId={0}
                )
               
               ", prec, PriceTypeTest[raldalinConfig.MktPriceType], PriceTypeTest[raldalinConfig.PriceType]
                                           , PriceTypeTest[raldalinConfig.CostPriceType]);
            // Without haveSetRelation, products already linked to this shop are left out, leaving
            // only those still to be linked; with it, the whole group is returned.
            if (!haveSetRelation)
            {
                strsql += string.Format(@" AND Not EXISTS (select ErpProductID from RaldalinProductRelations where ErpProductID=p.Pid and shopId={0}) ", shopID);
            }

            var list = new List<RaldalinProductRelations>();
            var dt = db.GetDataTable(strsql);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// 根据电商商品SKU获取电商商品的对应的价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="queryParam"></param>
        /// <returns></returns>
        public override PtypeQuery GetProductByEcshopSkuIds(IDataBase db, QueryPtypeParam queryParam)
        {
            int shopID = queryParam.shopID;
            List<string> skuIds = queryParam.skuIds;

            // No SKU IDs means nothing to look up, and the method returns null rather than an
            // empty PtypeQuery.
            if (skuIds == null || skuIds.Count == 0)
            {
                return null;
            }

            // The SKU IDs are registered on db by addRaldalinParamTable, and getDefaultInSql
            // supplies the text placed inside each IN (...) that refers to them; the same text
            // serves all three queries below.
            string skuIdSqlString = RaldalinTableParamHelper.getDefaultInSql();
            RaldalinTableParamHelper.addRaldalinParamTable(db, skuIds);
            // One batch returns three result sets. The first holds the linked products for the
            // SKUs, with shop SKU ID, entry code, costing method as ext1 and a tax that falls back
            // from SaleTax to the alltaxrate setting and then to 0. The second holds their units
            // in use, with IsDefaultUnit 1 where the unit is the product's SaleUnitId. The third
            // holds each product's base unit row with its rate.
            string strsql = string.Format(@"
            select p.pid as ptypeid,p.usercode as Pusercode,p.fullname as Pfullname,p.sonnum as soncount,p.parid,p.pid as Prec,raldalin.shopID,raldalin.EcShopSkuID,
            isnull(SaleTax,isnull((select top 1 isnull(value,0) from Sys_Userconfig where ConfigName='alltaxrate'),0)) as tax,EntryCode,CostingMethod as ext1,
            BuyTax as buytax
            from Bas_PType p 
            LEFT JOIN  RaldalinProductRelations raldalin on p.pid=raldalin.ErpProductID and raldalin.shopID='{0}'
            where p.pid=raldalin.ErpProductID  and raldalin.shopID='{1}'
            and raldalin.EcShopSkuID in ({2});
            
           select  p1.UId as UnitsId,p1.UnitRate as Rate,Pu.fullname as unit,p1.PID as ptypeid,p1.IsUse,
            case when p.SaleUnitId=p1.UId then 1 else 0 end as  IsDefaultUnit
            from Bas_PType_Unit_Assist p1
            left JOIN  Bas_PType_Unit pu on p1.UId=pu.UId
            left join Bas_PType p on p1.PID=p.PID
            where  p1.UId=pu.UId and IsUse=1 and p1.PID in (
            select p.pid 
            from Bas_PType p 
            LEFT JOIN  RaldalinProductRelations raldalin on p.pid=raldalin.ErpProductID and raldalin.shopID='{3}'
            where p.pid=raldalin.ErpProductID  and raldalin.shopID='{4}'
            and raldalin.EcShopSkuID in ({5}));

            select  p1.uid as UnitsId,p1.UnitRate as Rate,p2.baseUnitId,p1.PID as ptypeid 
            from Bas_PType_Unit_Assist p1, Bas_PType p2 
            where  p1.PID=p2.PID  and p2.baseUnitId=p1.UId
            and p1.PID in (
            select p.pid 
            from Bas_PType p 
            LEFT JOIN  RaldalinProductRelations raldalin on p.pid=raldalin.ErpProductID and raldalin.shopID='{6}'
            where p.pid=raldalin.ErpProductID  and raldalin.shopID='{7}'
            and raldalin.EcShopSkuID in ({8}));
            ", shopID, shopID, skuIdSqlString, shopID, shopID, skuIdSqlString, shopID, shopID, skuIdSqlString);
            var dataSet = db.GetDataSet(strsql);
            PtypeQuery ptypeQuery = new PtypeQuery();

            // Tables are read by position, so their order must follow the three SELECTs;
            // reordering them in the SQL would change what ptype, ptypeUnits and Ext1 hold.
            ptypeQuery.ptype = dataSet.Tables[0];
            ptypeQuery.ptypeUnits = dataSet.Tables[1];
            ptypeQuery.Ext1 = dataSet.Tables[2];

            return ptypeQuery;
        }
        /// <summary>
        /// 规格管控-搜索获取erp货品分析出来的规格
        /// </summary>
        /// <returns></returns>
        public override QueryListResult<PtypeInfo> GetErpProductSpecByNameList(IDataBase db, QueryPageParam param)
        {
            string keyword = param.keyword;
            int shopID = param.shopId;
            int pageIndex = param.pageIndex;
            int pageSize = param.pageSize;
            int rowCount = 0;
            db.PageSize = pageSize;
            int pageCount;
            string sqlWhere = "";
            // The keyword condition goes into the inner grouped query, so it narrows products
            // before they are grouped by name.
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                sqlWhere = " and (p.usercode like '%'+@keyword+'%' or p.fullname like '%'+@keyword+'%')";
            }

            // These filters refer to the specNum and syncNum columns of the grouped query built
            // below. "0" means no relation rows for that name, "1" as many as products, "2" some
            // but fewer; for example a name shared by 4 products with 2 relation rows matches "2".
            if (param.extParam.ContainsKey("SyncState"))//同步状态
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
            string sqlHaveOne = "";
            // IsSepc "0" keeps names used by a single product and "1" names shared by several;
            // anything else keeps both. dicWhere must not be null.
            if (param.dicWhere.TryGetValue("IsSepc", out string isSepc) && !string.IsNullOrWhiteSpace(isSepc))
            {
                switch (isSepc)
                {
                    case "0":
                        sqlHaveOne = " having COUNT(0)=1";
                        break;
                    case "1":
                        sqlHaveOne = " having COUNT(0)>1";
                        break;
                }
            }
            // Groups active leaf products by full name: rec is the smallest PID, PUserCode the
            // smallest user code and specNum the product count. syncNum counts this shop's
            // relation rows over every product with that name, including deleted or non-leaf ones,
            // since the subquery has no such filters.
            string strSql = string.Format(@"
                       select * from (  select min(pid) as rec,FullName as PFullName,MIN(UserCode) as PUserCode,COUNT(0) as specNum,
                          (
                             SELECT COUNT(0) FROM Bas_PType a  
                             INNER JOIN RaldalinProductRelations b ON a.pid=b.erpProductId AND b.shopId={0}
                             WHERE a.FullName=p.FullName
                           ) AS syncNum
                        from Bas_PType p
                        where  sonnum=0 and deleted=0  {1}
                        group  by  FullName {2} ) c

                    ", shopID, sqlWhere, sqlHaveOne);
            // Pages the grouped rows keyed by y.rec, the smallest PID per name.
            db.AddSelect("(" + strSql + ")y", "y.rec");

            DataTable source = db.GetResultToTable(pageIndex, out rowCount, out pageCount);
            return new QueryListResult<PtypeInfo>
            {
                pagesize = pageSize,
                count = rowCount,
                pageindex = pageIndex,
                list = source.ToEntitiyList<PtypeInfo>(),
                pagecount = pageCount
            };
        }
        /// <summary>
        /// 规格管控- 根据ErpName获取 ERP分析结果详细数据
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetErpProductSpecResultListByName(IDataBase db, QuerySpecParam param)
        {
            int shopID = param.ShopId;
            string ErpProductName = param.ErpProductName;
            bool haveSetRelation = param.HaveSetRelation;
            var raldalinConfig = new RaldalinDal().GetRaldalinConfig(db, shopID.ToString());
            // The local names are crossed with their sources, but the values still land under the
            // right aliases: the MktPriceType column becomes MktPrice, PriceType becomes Price and
            // CostPriceType becomes CostPrice.
            string PriceType = PriceTypeTest[raldalinConfig.MktPriceType];
            string MktPriceType = PriceTypeTest[raldalinConfig.PriceType];
            string CostPriceType = PriceTypeTest[raldalinConfig.CostPriceType];

            // Same unit columns as GetUpdateProduct (base unit, then up to three extra units in
            // UId order) plus the default base-unit barcode, for active leaf products with StopBuy
            // 0 whose full name equals @pfullname, marked Reason '1'.
            string strsql = @"
               select p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,pe.EntryCode as barCode,[Standard] as package,p.[Type] AS modelType,
                (SELECT x.fullname FROM Bas_PType_Unit x 
										LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
										where y.PID=p.PID and y.IsBaseUnit=1) as unit,
                (select top 1 x.fullname FROM Bas_PType_Unit x 
											 LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
											 where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) as bigUnit1,
                (select top 1 y.UnitRate FROM Bas_PType_Unit x 
											LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
											where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) as UnitRate1,
											
                (select top 1 x.fullname FROM 
				 Bas_PType_Unit x 
                 LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                 where 
                 y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 1 y.[UId] FROM Bas_PType_Unit x 
														  LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
														 where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) order by y.[UId]) as bigUnit2,
                (select top 1 y.UnitRate FROM 
                 Bas_PType_Unit x 
                 LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                 where y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 1 y.[UId] FROM Bas_PType_Unit x 
														  LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId]
														  where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) order by y.[UId]) as UnitRate2,
                (select top 1 x.fullname FROM 
                Bas_PType_Unit x 
                LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                where y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 2 y.[UId] FROM Bas_PType_Unit x 
														  LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
														  where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) order by y.[UId]) as bigUnit3,
                (select top 1 y.UnitRate FROM 
                Bas_PType_Unit x 
                LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
                where y.PID=p.PID and y.IsBaseUnit=0 AND
                 y.[UId] not in (select top 2 y.[UId] FROM Bas_PType_Unit x 
															LEFT JOIN Bas_PType_Unit_Assist y ON x.[UId]=y.[UId] 
															where y.PID=p.PID and y.IsBaseUnit=0 order by y.[UId]) order by y.[UId]) as UnitRate3,
                d." + PriceType + " as MktPrice,d." + MktPriceType + @" as Price,
                d." + CostPriceType + @" as CostPrice,'1' as Reason
                from Bas_PType p 
                left join Bas_PType_Price d on  IsBaseUnitID=1 AND d.PID=p.Pid
                left join Bas_PType_Unit_Assist pu on pu.PID=p.PID and pu.IsBaseUnit=1 
                left join Bas_PType_EntryCode pe on pu.UId=pe.UId and p.PID=pe.PID and pe.IsBaseUnitID=1 and pe.IsDefaultEntryCode=1
                where p.deleted=0 and  p.StopBuy=0 and p.sonnum=0 
                 and  p.fullname=@pfullname  
               ";
            if (!haveSetRelation)
            {
                strsql += string.Format(@" AND Not EXISTS (select ErpProductID from RaldalinProductRelations where ErpProductID=p.pid and shopId={0}) ", shopID);
            }
            // The parameter is registered after the SQL text is built; what matters is only that
            // it is on db when GetDataTable runs.
            db.AddInParam("pfullname", ErpProductName);
            var list = new List<RaldalinProductRelations>();
            var dt = db.GetDataTable(strsql);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// 获取货品自定义字段列表
        /// </summary>
        /// <returns></returns>
        public override List<CustomFieldData> GetCustomFieldData(IDataBase db)
        {

            // 自定义列
            string sql = @"select a.UserDefineColumnName as DataField,b.DisplayName as [Label] from Sys_Column_BasInfoDisplayName a inner join Sys_Column_UserDefine b on a.UserDefineColumnName=b.UserDefineColumnName where  a.BaseTableName='Bas_Ptype' and a.IsUserDefined=1  and b.IsUsed=1 and a.DefaultName like '%文本%';";
            // Lists user-defined Bas_Ptype columns that are marked in use and whose default name
            // matches the LIKE pattern, as DataField (column name) and Label (display name).
            return db.GetEntityList<CustomFieldData>(sql);
        }

        /// <summary>
        /// 获取上传自定义字段列表日志
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public override List<RaldalinProductCustomFieldLog> GetProductCustomFieldLogList(IDataBase db, QueryPageParam query)
        {
            // Pages this shop's relations to existing ERP products together with their
            // custom-field upload log, if any; each dicWhere key adds a where fragment whose
            // parameters are registered on db as it is built.
            StringBuilder sbSqlWhere = new StringBuilder();
            string strErpProList = "";
            if (query.dicWhere.TryGetValue("keyword", out strErpProList) && !string.IsNullOrWhiteSpace(strErpProList))
            {
                // keyword matches the ERP code exactly or the ERP name as a contains match.
                sbSqlWhere.Append(" and (qp.ErpProductNo=@ErpProductNo or qp.ErpProductName like @ErpProductName)");
                db.AddInParam("ErpProductNo", strErpProList);
                db.AddInParam("ErpProductName", "%" + strErpProList + "%");
            }
            string selectType = "";//上传情况
            if (query.dicWhere.TryGetValue("selectType", out selectType) && !string.IsNullOrWhiteSpace(selectType))
            {
                switch (selectType)
                {
                    case "1":
                        // selectType "1" keeps products that have a log row and "2" those that do
                        // not.
                        sbSqlWhere.Append(" and qpcf.Id is not null");
                        break;
                    case "2":
                        sbSqlWhere.Append(" and qpcf.Id is null");
                        break;
                }
            }
            string parID = "";
            if (query.dicWhere.TryGetValue("parID", out parID) && !string.IsNullOrWhiteSpace(parID))
            {//父级ID
                db.AddInParam("parID", parID);
                // Same prefix rule as in GetProductWhereByDicWhere: the length of the value sets
                // how many leading characters of p.parid must match.
                sbSqlWhere.Append(string.Format(" and left(p.parid,{0})=@ParID", parID.Length));
            }
            string syncState = "";//同步状态
            if (query.dicWhere.TryGetValue("syncState", out syncState) && !string.IsNullOrWhiteSpace(syncState))
            {
                // syncState 0 means never uploaded (no log row); any other number must equal the
                // logged SyncState.
                int isyncState = syncState.ToInt32IfNullOrEmpty();
                db.AddInParam("syncState", isyncState);
                if (isyncState == 0)
                {
                    sbSqlWhere.Append(" and qpcf.Id is null");
                }
                else
                {
                    sbSqlWhere.Append(" and qpcf.SyncState=@syncState");
                }
            }
            else
            {
                // Without a syncState, rows whose log SyncState is 2 are hidden, and everything
                // else is shown, including products with no log.
                sbSqlWhere.Append(" and (qpcf.Id is null or qpcf.SyncState<>2)");
            }
            string strsql = string.Format(@"select 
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
                            INNER JOIN Bas_ptype p on p.Pid = qp.ErpProductId
                            LEFT JOIN [RaldalinProductCustomFieldLog] qpcf on qpcf.ErpProductId=qp.ErpProductID and qpcf.ShopId=@ShopId
                            where qp.ShopId=@ShopId
            {0}", sbSqlWhere);
            // @ShopId appears twice in the text, in the log join and the relation filter, and is
            // bound once here before the query runs.
            db.AddInParam("ShopId", query.shopId);
            int rowCount = 0, pageCount = 0;
            db.PageSize = query.pageSize;
            db.AddSelect("(" + strsql + ")y", "y.Id");
            var source = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return source.ToEntitiyList<RaldalinProductCustomFieldLog>();
        }

        /// <summary>
        /// 获取ERP货品自定义字段列表（返回不做判断，可以返回要用的字段）
        /// </summary>
        /// <param name="productIdList"></param>
        /// <returns></returns>
        public override List<ERPCustomField> GetERPCustomFieldList(IDataBase db, List<string> productIdList, int shopId)
        {
            var raldalinConfig = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
            // Returns null, not an empty list, when the shop has no extended settings, when no
            // product IDs are given, or when no CustomFields setting names a column.
            if (raldalinConfig?.ExtInfo == null || raldalinConfig.ExtInfo.Count <= 0)
            {
                return null;
            }
            if (productIdList == null || !productIdList.Any())
            {
                return null;
            }
            // IDs are converted with ToInt32IfNullOrEmpty and repeats are removed after
            // conversion; for example ["12","7","12"] gives the IN list 12,7.
            var productIDLst = productIdList.Select(i => i.ToInt32IfNullOrEmpty()).ToList().Distinct();

            // The KeyValue of the ExtInfo entry whose KeyWord parses to
            // EnumIdentification.CustomFields is the column text placed into the select list, so
            // it may name columns of p, pa or pu, the three tables joined in the query.
            string tempFilelColumnName = raldalinConfig.ExtInfo.Find(x => x.KeyWord.ToEnum(EnumIdentification.Default) == EnumIdentification.CustomFields)?.KeyValue;
            if (string.IsNullOrEmpty(tempFilelColumnName))
            {
                return null;
            }
            db.AddInParam("ProductIds", string.Join(",", productIDLst));
            db.AddInParam("filed", tempFilelColumnName);
            // The IDs go into the IN list as integers joined with commas, and the configured
            // column text goes into the select list as it stands.
            string strsql = @"select 
                                p.pid as ErpProductId,
                                " + tempFilelColumnName + @"
                            from Bas_ptype p
                            left join Bas_PType_Assist pa on pa.PID=p.PID
							left join Bas_Ptype_UserDefine pu on pu.PID=p.PID
                            where p.pid in(" + string.Join(",", productIDLst) + ")";

            var tb = db.GetDataTable(strsql);
            Dictionary<string, object> dr = new Dictionary<string, object>();
            var cuField = new List<ERPCustomField>();

            // Each row becomes an ERPCustomField, and the row's full column-to-value map is kept
            // in OtherColumn, so the configured columns can be read by name whatever they are.
            foreach (DataRow item in tb.Rows)
            {
                dr = item.ToDictionary(false, false);
                var erpcuField = item.ToEntity<ERPCustomField>();
                erpcuField.OtherColumn = dr;
                cuField.Add(erpcuField);
            }
            return cuField;
        }

        public override List<RaldalinProductRelations> GetErpProductByEcNo(IDataBase db, int shopId, List<string> skuNoList)
        {
            // Clears parameters left on db before the SKU list is registered.
            db.ClearParam();
            List<RaldalinProductRelations> res = new List<RaldalinProductRelations>();

            // First pass: SKU numbers already linked for this shop, returning the relation row
            // plus product flags; ERPType holds the product ID that the unit lookup uses later.
            string strsql = string.Format(@"select a.*,p.PID as ERPType,p.IfUseGoodsNum as IsJobNumber,p.IfSerial as IsEnableSerial,p.IsService as IsService,p.EntryCode as barCode,p.CostingMethod as CostMode from RaldalinProductRelations a inner join Bas_PType p on p.pid=a.ErpProductID and a.shopId={0}  where a.shopId={1} and a.EcShopSkuNo in ({2})", shopId, shopId, RaldalinTableParamHelper.getDefaultInSql());
            RaldalinTableParamHelper.addRaldalinParamTable(db, skuNoList);

            var dt = db.GetDataTable(strsql);
            var prodList = dt?.ToEntitiyList<RaldalinProductRelations>();
            if (prodList != null && prodList.Count > 0)
            {
                res.AddRange(prodList);
            }
            // If the first query returned nothing, an empty list is used, so the difference below
            // treats every SKU number as unmatched.
            prodList ??= new List<RaldalinProductRelations>();

            List<string> dbProdList = new List<string>();
            var entitys = prodList.Select(e => e.EcShopSkuNo).ToList();
            // SKU numbers with no link are tried as ERP user codes. Example: for ["A1","B2"] where
            // only A1 is linked, B2 goes to the second query, which copies Usercode into both
            // ErpProductNo and EcShopSkuNo. Except also removes repeats in the input.
            dbProdList = skuNoList.Except(entitys).ToList();
            if (dbProdList != null && dbProdList.Count > 0)
            {
                strsql = @"select Pid as ErpType,
	                            Pid as ErpProductID,
	                            Usercode as ErpProductNo,
                                Usercode as EcShopSkuNo,
	                            Fullname as ErpProductName,
                                IfUseGoodsNum as IsJobNumber,
                                IfSerial as IsEnableSerial,
                                IsService as IsService,
                                EntryCode as barCode,
                                CostingMethod as CostMode
                                from Bas_PType where usercode in (" + RaldalinTableParamHelper.getDefaultInSql() + ")";
                // The unmatched numbers are registered on db for the second IN clause the same way
                // as the first list.
                RaldalinTableParamHelper.addRaldalinParamTable(db, dbProdList);
                dt = db.GetDataTable(strsql);
                prodList = dt?.ToEntitiyList<RaldalinProductRelations>();
                if (prodList != null && prodList.Count > 0)
                {
                    res.AddRange(prodList);
                }
            }
            // Distinct product IDs from both passes feed one unit query; they pass through
            // ToJoinSqlString to form the IN list text for GetProductUnitByPtypeId.
            List<string> ptypeIds = res.Select(p => p.ERPType).Distinct().ToList();
            var dtUnit = GetProductUnitByPtypeId(db, ptypeIds.ToJoinSqlString());

            // Without any unit rows, the products are returned with unitId unset.
            if (dtUnit == null || dtUnit.Rows.Count == 0)
            {
                return res;
            }
            foreach (var item in res)
            {
                // Picks the product's base unit row from the in-memory table and copies its
                // UnitsId into unitId; products with no base unit row keep their current unitId.
                var dr = dtUnit?.Select("ptypeid='" + item.ERPType + "' and IsBaseUnit=1").FirstOrDefault();
                if (dr != null && dr["UnitsId"].IsNotNull())
                {
                    item.unitId = dr["UnitsId"].ToInt32IfNull();
                }
            }

            return res;
        }

        public override DataTable GetProductUnitByPtypeId(IDataBase db, string ptypeid)
        {
            // ptypeid is inserted as it stands inside IN (...), so it must already be a
            // comma-separated list of IDs in SQL form; every unit of each product is returned with
            // its rate, base-unit flag and RateType.
            var strsql = @"select a.PID PtypeId,c.FullName UnitName,b.UnitRate UnitRate,a.UserCode PUserCode,a.FullName PFullName,b.UId UnitsId,b.IsBaseUnit,b.RateType from Bas_PType a inner join Bas_PType_Unit_Assist b on a.PID = b.PID 
                    inner join Bas_PType_Unit c on b.UId = c.UId where a.PID in (" + ptypeid + ");";
            return db.GetDataTable(strsql);
        }
    }
}

/*
 * Reads ERP goods from BD_Goods, BD_Goods_Price and BD_Goods_Type and relates them to a shop's
 * link rows in RaldalinProductRelations, its sync failures in RaldalinProductFail and the variant
 * groups in RaldalinProductSpecAIResult. Most methods build SQL text, set up the passed IDataBase
 * (AddSelect, AddFilter, ColumnNames, AddInParam) and then make one paged read with
 * GetResultToTable; the others run a finished statement directly. All setup, parameters included,
 * has to happen before that read, because the read consumes it. Price columns are chosen per shop
 * by looking up the shop's configured price types in ProductD9Helper.PriceTypeMap.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.D9.V62
{
    /// <summary>
    /// Product queries for the D9 V62 table layout. The public methods override IProduct members,
    /// and the protected helpers are shared among them.
    /// </summary>
    public class Product : IProduct
    {
        /// <summary>
        /// Backing field for PriceTypeTest. It stays null until that property is first read.
        /// </summary>
        private Dictionary<int, string> _PriceTypeTest;
        public override string GetDBTS(IDataBase db)
        {
            string sql = "SELECT top 1 @@DBTS from  PriceTrack_Sale";
            var result = new RaldalinDal().ConvertToTimeSpanString(db.GetBytes(sql));
            return result;
        }

        /// <summary>
        /// Packs the SKU text and relation type into a dicWhere and hands off to the QueryPageParam
        /// overload, which writes the total row count back into the param object.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID,int pageCurrent, int pageSize, out int rowCount)
        {
            var dicWhere = new Dictionary<string, string>();
            dicWhere.Add("EcShopSkuNo", EcShopSkuNo);
            dicWhere.Add("RelationsType", RelationsType);
            QueryPageParam param = new QueryPageParam
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere
            };
            List<RaldalinProductRelations> result = GetRaldalinProductRelations(db, param);
            // The other overload sets param.rowCount from the paged read, so the value is only
            // known after that call returns.
            rowCount = param.rowCount;
            return result;
        }

        /// <summary>
        /// Starts from BD_Goods with a LEFT JOIN to this shop's links, so goods with no link appear
        /// with null qp columns. GetProductWhereByDicWhere supplies the extra filters, and the
        /// whole statement is paged as the derived table y. The row and page counts come back
        /// through the query object.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            // The shop configuration supplies PriceType, MktPriceType and CostPriceType, which
            // index PriceTypeMap to get real column names. A value missing from the map throws
            // KeyNotFoundException.
            var ptypeConfig = new RaldalinDal().GetRaldalinConfig(db, query.shopId.ToString());
            // Must run before GetResultToTable, since it registers the @EcShopSkuNo parameter on
            // db that the filter text refers to.
            string whereSql = GetProductWhereByDicWhere(db, query.dicWhere);
            string orederBy = "";
            // Each price subquery reads the configured column from the first active base-unit
            // price row (UnitID=1, Stt=1) of the goods. barCode only requires UnitID=1. The shop
            // id goes into the join condition, so links of other shops never match.
            string sql = string.Format(@"select
                                p.GoodsTypeID,
                                qp.ID,
                                qp.EcShopProductID,
                                qp.EcShopSkuID,
                                qp.EcShopSkuNo,
                                qp.EcShopSkuName,
                                qp.EcShopSpecification,
                                p.GoodsID as ErpProductID,
                                p.GoodsNo as ErpProductNo,
                                p.GoodsName as ErpProductName,
                                qp.CreateTime,
                                qp.OwnerID,
                                qp.OwnerNo,
                                qp.OwnerName, 
                                (select top 1 x.{0} from BD_Goods_Price x where x.GoodsID=p.GoodsID and x.UnitID=1 and x.Stt=1) as Price,
                                (select top 1 x.{1} from BD_Goods_Price x where x.GoodsID=p.GoodsID and x.UnitID=1 and x.Stt=1) as MktPrice,
                                (select top 1 x.{2} from BD_Goods_Price x where x.GoodsID=p.GoodsID and x.UnitID=1 and x.Stt=1) as CostPrice,
                                qp.IsSpec,
                                qp.SpecJson, 
                                qp.IsEcDelete,
                                p.Del as IsStop,
                                p.Spec as package,
                                p.Model as modelType,
                                (select top 1 BarCode from BD_Goods_Price where GoodsID=p.GoodsID and UnitID=1) as barCode
                            from BD_Goods p 
                            LEFT JOIN RaldalinProductRelations qp on p.GoodsID=qp.ErpProductID and qp.shopID={3}
                            {4}
                            where p.Del=0 and p.Stt=1 {5}",
                               ProductD9Helper.PriceTypeMap[ptypeConfig.PriceType],
                               ProductD9Helper.PriceTypeMap[ptypeConfig.MktPriceType],
                               ProductD9Helper.PriceTypeMap[ptypeConfig.CostPriceType],
                               query.shopId,
                               orederBy,
                                whereSql
                               );

            // Wrapping the full select as "(...)y" lets the paging builder treat the computed
            // price and link columns as plain columns of y, keyed by y.ErpProductID.
            db.AddSelect("(" + sql + ")y", "y.ErpProductID");
            db.PageSize = query.pageSize;
            int pageCount;
            int rowCount;
            // Reads page query.pageIndex of size query.pageSize and copies both counts back onto
            // query for the caller.
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }

        protected string GetProductWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            if (dicWhere == null || !dicWhere.Any())
            {
                return string.Empty;
            }
            string ecShopSkuNo = null;
            string relationsType = null;
            string ecShopState = null;
            string parID = null;
            var sb = new StringBuilder();
            if (dicWhere.TryGetValue("EcShopSkuNo", out ecShopSkuNo) && !string.IsNullOrWhiteSpace(ecShopSkuNo))
            {
                // Wraps the text for a contains match: "A12" becomes "%A12%". The one parameter is
                // reused against goods number, goods name, link SKU number and link SKU name.
                db.AddInParam("EcShopSkuNo", "%" + ecShopSkuNo + "%");
                sb.Append(" and (p.GoodsNo like @EcShopSkuNo or p.GoodsName like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }
            // "1" keeps only goods linked in this shop (qp.ID present) and "2" keeps only unlinked
            // goods. Any other value leaves the result unfiltered.
            if (dicWhere.TryGetValue("RelationsType", out relationsType) && !string.IsNullOrWhiteSpace(relationsType))
            {
                switch (relationsType)
                {
                    case "1":
                        {
                            sb.Append(" and qp.ID is not null");
                            break;
                        }
                    case "2":
                        {
                            sb.Append(" and qp.ID is null");
                            break;
                        }
                }
            }
            // Picks a single state flag to filter on: IsSpec or IsEcDelete on the link row, or
            // IsStop on the goods row. Any other value adds no condition.
            if (dicWhere.TryGetValue("EcShopState", out ecShopState) && !string.IsNullOrWhiteSpace(ecShopState))
            {
                switch (ecShopState)
                {
                    case "IsSpec":
                        {
                            sb.Append(" and qp.IsSpec > 0");
                            break;
                        }
                    case "IsStop":
                        {
                            sb.Append(" and p.Del > 0");
                            break;
                        }
                    case "IsEcDelete":
                        {
                            sb.Append(" and qp.IsEcDelete > 0");
                            break;
                        }
                }
            }
            // Restricts the result to one goods type and all types beneath it. The type's Path is
            // read first, then every type whose Path begins with it is collected. Example: Path
            // "0102" has Len 4, so types with Path "0102" and "010203" match, because left(Path,4)
            // is "0102" for both. If the type id is not found, no condition is added.
            if (dicWhere.TryGetValue("ParID", out parID) && !string.IsNullOrWhiteSpace(parID))
            {
                // Quotes in parID are doubled because the id is placed inside a quoted literal
                // rather than passed as a parameter.
                var data = db.GetDataRow(string.Format(@"select t.Path,len(t.Path) Len from BD_Goods_Type t where t.GoodsTypeID='{0}'", parID.Replace("'", "''")));
                if (data != null)
                {
                    string path = data["Path"].ToString();
                    int pathLen = data["Len"].ToInt32IfNull(0);
                    // The length comes from the SQL len() of the same Path, so left(t.Path,
                    // pathLen) compares each type's prefix against the parent path.
                    string tempSql = string.Format(@"select GoodsTypeID from (select t.GoodsTypeId, left(t.Path,{0}) path from BD_Goods_Type t ) t where t.path='{1}'", pathLen, path);
                    DataTable dt = db.GetDataTable(tempSql);
                    var modelList = dt.ToEntitiyList<GoodsTypeTempModel>();
                    // Only the type ids are kept. They become the text of the IN list for
                    // p.GoodsTypeID.
                    var temp = modelList.Select(g => g.GoodsTypeID).ToArray();
                    string strParIDIn = temp.ToJoinSqlString();
                    sb.Append(" and p.GoodsTypeID in (" + strParIDIn + ") ");
                }
            }
            return sb.ToString();
        }


        /// <summary>
        /// Row shape used only to map the GoodsTypeID column from the descendant-type lookup.
        /// </summary>
        private class GoodsTypeTempModel
        {
            public string GoodsTypeID { get; set; }
        }
        /// <summary>
        /// Finds goods whose GoodsNo equals ecShopSkuNo exactly, along with any link they have in
        /// this shop. Only page 1 with a page size of 10 is read, so at most that first page is
        /// returned. The price join uses UnitID=1 with no Stt check, so a goods row with several
        /// such price rows appears once per price row.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {

            Int32 rowCount;

            Int32 pageCount;
            int pageIndex = 1;
            db.PageSize = 10;

            db.AddSelect(@"BD_Goods p 
                left join BD_Goods_Price d on d.GoodsID=p.GoodsID and d.UnitID=1
                LEFT JOIN RaldalinProductRelations qp on p.GoodsID=qp.ErpProductID and qp.shopID=" + shopId.ToString(), "p.GoodsID");

            // Keeps only goods with Del=0 and Stt=1, which matches the active-goods condition used
            // throughout this class.
            db.AddFilter("p.Del=0");
            db.AddFilter("p.Stt=1");
            var ptypeConfig = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
            // Price columns are read from alias d, the base-unit price row joined above. Their
            // names come from the shop's config through PriceTypeMap.
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.GoodsID as ErpProductID,
                    p.GoodsNo as ErpProductNo,p.GoodsName as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName, 
                    d." + ProductD9Helper.PriceTypeMap[ptypeConfig.MktPriceType] + " as MktPrice,\n" +
                    "d." + ProductD9Helper.PriceTypeMap[ptypeConfig.PriceType] + " as Price,\n" +
                    "d." + ProductD9Helper.PriceTypeMap[ptypeConfig.CostPriceType] + " as CostPrice,\n" +
                    @"qp.IsSpec,qp.SpecJson ";
            // This parameter must be registered before GetResultToTable runs the filter that uses
            // it.
            db.AddInParam("ecShopSkuNo", ecShopSkuNo);
            db.AddFilter("(p.GoodsNo = @ecShopSkuNo)");
            DataTable dt = db.GetResultToTable(pageIndex, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Returns the GoodsID linked to the given SKU and owner in this shop, or "-2" when no link
        /// exists or the linked goods row is gone from BD_Goods. top(1) picks a single link if
        /// several match.
        /// </summary>
        public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopID, string skuID, string skuOwnerID)
        {
            string sql;
            string GoodsID;

            db.AddInParam("EcShopSkuID", skuID);
            db.AddInParam("OwnerID", skuOwnerID);
            db.AddInParam("shopID", shopID);

            sql = @"select GoodsID from BD_Goods where GoodsID in (select top(1) ErpProductID from RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopID=@shopID)";

            GoodsID = db.GetString(sql);
            if (string.IsNullOrEmpty(GoodsID))
            {
                return "-2";
            }
            else
            {
                return GoodsID;
            }
        }
        /// <summary>
        /// Removes this shop's link rows whose ErpProductID no longer matches any BD_Goods row. The
        /// LEFT JOIN with "p.GoodsID is null" finds those orphans.
        /// </summary>
        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            string sql = @"delete RaldalinProductRelations where ID in 
                                         (select qp.ID from RaldalinProductRelations qp left join BD_Goods p on p.GoodsID=qp.ErpProductID
                                          where p.GoodsID is null) and shopId=" + shopId.ToString();
            db.ExecSQL(sql);
        }


        /// <summary>
        /// Lists goods that are linked in this shop. The shop condition sits in the ON clause of a
        /// LEFT JOIN from the link table, so links of other shops survive the join with a null p.
        /// The "p.GoodsID is not null" filter then drops them together with orphaned links.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> listResult = new List<RaldalinProductRelations>();
            int pageCount;
            db.PageSize = pageSize;
            db.AddSelect("RaldalinProductRelations qp LEFT JOIN BD_Goods p on p.GoodsID=qp.ErpProductID and qp.shopID=" + shopID.ToString(), "qp.ErpProductID");
            db.AddFilter("p.GoodsID is not null");
            db.ColumnNames = @"p.GoodsID as ErpProductID,p.GoodsNo as ErpProductNo,p.GoodsName as ErpProductName ";
            db.AddWhereByTextBox("p.GoodsNo", ErpProductNo);
            db.AddWhereByTextBox("p.GoodsName", ErpProductName);
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Builds a UNION ALL of reason-coded sub-selects, one for each digit 1, 2, 3, 4, 6, 7 or 8
        /// found in ReasonType, and pages the result as y. Example: "1,3" turns on the new-goods
        /// and missing-goods branches. A null ReasonType throws NullReferenceException at the first
        /// IndexOf.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> listResult = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            int pageCount;
            string unitUnion = "";
            // Reason 1 covers active goods with no link in this shop and no add failure (state 1).
            // Their GoodsNo and GoodsName must each be unique among active goods: the g1 and g2
            // joins only match counts above 1, so a null there means the value is unique.
            if (ReasonType.IndexOf('1') > -1)
            {
                unitUnion = @"
                            select p.GoodsID as ErpProductID,p.GoodsNo as ErpProductNo,p.GoodsName as ErpProductName,1 as Reason,'新增' as message
                            from BD_Goods p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.GoodsID and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.GoodsID and qpf.shopID={0} and qpf.state=1
                            left join (select GoodsNo,count(0) as num from BD_Goods p where p.Del=0 and p.Stt=1 GROUP BY p.GoodsNo) g1 on g1.GoodsNo=p.GoodsNo and g1.num>1
                            left join (select GoodsName,count(0) as num from BD_Goods p where p.Del=0 and p.Stt=1 GROUP BY p.GoodsName) g2 on g2.GoodsName=p.GoodsName and g2.num>1
                            where p.Del=0 and p.Stt=1 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                            and g1.GoodsNo is null and g2.GoodsName is null
                   ";
            }
            // Reason 2 covers linked goods whose current number or name differs from the values
            // stored on the link. It needs no update failure (state 2) and the same uniqueness of
            // number and name.
            if (ReasonType.IndexOf('2') > -1)
            {
                // UNION ALL is added only after an earlier branch exists, so the first enabled
                // branch never starts with a connector.
                if (!string.IsNullOrEmpty(unitUnion)) { unitUnion += " union ALL "; }
                unitUnion += @"
                            select p.GoodsID as ErpProductID,p.GoodsNo as ErpProductNo,p.GoodsName as ErpProductName,2 as Reason,'修改' as message
                            from BD_Goods p LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.GoodsID and qp.shopID={0}
                            left join RaldalinProductFail qpf on qpf.ErpProductID=p.GoodsID and qpf.shopID={0} and qpf.state=2
                            left join (select GoodsNo,count(0) as num from BD_Goods p where p.Del=0 and p.Stt=1 GROUP BY p.GoodsNo) g1 on g1.GoodsNo=p.GoodsNo and g1.num>1
                            left join (select GoodsName,count(0) as num from BD_Goods p where p.Del=0 and p.Stt=1 GROUP BY p.GoodsName) g2 on g2.GoodsName=p.GoodsName and g2.num>1
                            where p.Del=0 and p.Stt=1 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                            and (p.GoodsNo!=qp.ErpProductNo or p.GoodsName!=qp.ErpProductName) 
                            and g1.GoodsNo is null and g2.GoodsName is null";
            }
            // Reason 3 covers links in this shop whose goods row is gone and that have no delete
            // failure (state 3). Number and name therefore come from the link row.
            if (ReasonType.IndexOf('3') > -1)
            {
                if (!string.IsNullOrEmpty(unitUnion)) { unitUnion += " union ALL "; }
                unitUnion += @"
                    select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                   from RaldalinProductRelations qp LEFT JOIN BD_Goods p on qp.ErpProductID = p.GoodsID and qp.shopID ={0}
                left join raldalinProductFail qpf on qpf.ErpProductID = qp.ErpproductID and qpf.shopID ={0}
                and qpf.state = 3
                where p.GoodsID is NULL and qpf.ErpProductID is null and qp.shopID ={0}
                ";
            }
            // Reason 4 covers each GoodsNo shared by more than one active goods row, one row per
            // number. Id and name come from the first BD_Goods row with that number, and that
            // lookup has no Del or Stt check. This branch does not depend on the shop.
            if (ReasonType.IndexOf('4') > -1)
            {
                if (!string.IsNullOrEmpty(unitUnion)) { unitUnion += " union ALL "; }
                unitUnion += @" select (select top 1 p1.GoodsID from BD_Goods p1 where p1.GoodsNo=p.GoodsNo) as ErpProductID,
                            p.GoodsNo as ErpProductNo,
                            (select top 1 p1.GoodsName from BD_Goods p1 where p1.GoodsNo=p.GoodsNo) as ErpProductName,
                            4 as Reason,'编号重复' as message
                             from BD_Goods p 
                            where p.Del=0 and p.Stt=1 GROUP BY p.GoodsNo HAVING count(1)>1
                ";
            }

            // Reason 6 lists this shop's recorded add failures (state 1) with their stored
            // message. The LEFT JOIN keeps failures whose goods no longer exist, with null goods
            // columns.
            if (ReasonType.IndexOf('6') > -1)
            {
                if (!string.IsNullOrEmpty(unitUnion)) { unitUnion += " union ALL "; }
                unitUnion += @"  select p.GoodsID as ErpProductID,p.GoodsNo as ErpProductNo, p.GoodsName as ErpProductName,6 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN BD_Goods p on p.GoodsID=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=1
                ";
            }
            // Reason 7 does the same for update failures (state 2).
            if (ReasonType.IndexOf('7') > -1)
            {
                if (!string.IsNullOrEmpty(unitUnion)) { unitUnion += " union ALL "; }
                unitUnion += @"   select p.GoodsID as ErpProductID,p.GoodsNo as ErpProductNo, p.GoodsName as ErpProductName,7 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN BD_Goods p on p.GoodsID=qpf.ErpProductID 
                            where qpf.ShopID={0} and qpf.state=2
                ";
            }

            // Reason 8 lists delete failures (state 3), taking number and name from the shop's
            // link row, since the goods may be gone.
            if (ReasonType.IndexOf('8') > -1)
            {
                if (!string.IsNullOrEmpty(unitUnion)) { unitUnion += " union ALL "; }
                unitUnion += @"   select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                            from RaldalinProductFail qpf
                            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={0}
                            where qpf.ShopID={0} and qpf.state=3
                ";
            }


            // The branches are wrapped as derived table y. string.Format then replaces every {0}
            // with shopID, so any literal brace added to a branch would need doubling.
            unitUnion = "(" + unitUnion + ")y";
            db.AddSelect(string.Format(unitUnion, shopID, ProductD9Helper.PriceTypeMap[raldalinConfig.PriceType], ProductD9Helper.PriceTypeMap[raldalinConfig.MktPriceType], ProductD9Helper.PriceTypeMap[raldalinConfig.CostPriceType]), "y.ErpProductID");
            // ReasonType is also handed to AddInWhere, which limits y.Reason to the requested
            // codes.
            db.AddInWhere("y.Reason", ReasonType);
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName);

            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);

            return dt.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// A top of 0 means no limit. Otherwise it is written as "top N", e.g. 50 gives "top 50".
        /// The SQL itself comes from ProductD9Helper.GetAddProductSql.
        /// </summary>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            var strTop = "";
            if (top != 0)
            {
                strTop = "top " + top.ToString();
            }
            var strSql = ProductD9Helper.GetAddProductSql(shopID, strTop, "", raldalinConfig);
            var items = db.GetEntityList<RaldalinProductRelations>(strSql);
            return items;
        }

        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            var strTop = "";
            if (top != 0)
            {
                strTop = "top " + top.ToString();
            }
            // Same number-or-name mismatch test as reason 2 in GetProductCanNot, so the two agree
            // on what counts as an update.
            var whereSql = @" and (p.GoodsNo!=qp.ErpProductNo or p.GoodsName!=qp.ErpProductName) ";
            var strSql = ProductD9Helper.GetUpdateProductSql(shopID, strTop, whereSql, raldalinConfig);
            var items = db.GetEntityList<RaldalinProductRelations>(strSql);
            return items;
        }


        /// <summary>
        /// Returns this shop's links whose goods row is gone and that have no delete failure, each
        /// tagged Reason '3'. This is the same set as reason 3 in GetProductCanNot, optionally
        /// capped by top.
        /// </summary>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            List<RaldalinProductRelations> listResult = new List<RaldalinProductRelations>();
            var strTop = "";
            if (top != 0)
            {
                strTop = "top " + top.ToString();
            }
            string strSql = string.Format(@"select {0} qp.ErpProductID,qp.EcShopProductID,qp.EcShopSkuID,'3' as Reason
            from RaldalinProductRelations qp 
            LEFT JOIN BD_Goods p on qp.ErpProductID=p.GoodsID and qp.shopID={1}
            left join raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={2} and qpf.state=3
            where p.GoodsID is NULL and qpf.ErpProductID is null and qp.shopID={3}", strTop, shopID, shopID, shopID);
            var items = db.GetEntityList<RaldalinProductRelations>(strSql);
            return items;


        }


        /// <summary>
        /// Returns the shared PriceTypeMap dictionary itself. Changes to the result affect every
        /// user of the map.
        /// </summary>
        public override Dictionary<int, string> GetPriceTypeTest()
        {
            return ProductD9Helper.PriceTypeMap;
        }

        /// <summary>
        /// Returns null when skuIds is null or empty. Otherwise it runs a two-statement batch for
        /// this shop's linked SKUs: result table 0 holds one goods row per link, and table 1 holds
        /// the active unit and price rows of those goods. The table indexes follow the order of the
        /// statements.
        /// </summary>
        public override PtypeQuery GetProductByEcshopSkuIds(IDataBase db, QueryPtypeParam queryParam)
        {
            var shopID = queryParam.shopID;
            var skuIds = queryParam.skuIds;
            if (skuIds == null || skuIds.Count == 0)
            {
                return null;
            }
            // The SKU ids are joined into literal IN-list text, and shopID is compared as a quoted
            // literal in both statements.
            var strSkuIds = skuIds.ToJoinSqlString();
            string sql = string.Format(@"
            select 
                p.GoodsID as Ptypeid,p.GoodsNo as Pusercode,p.GoodsName as Pfullname,p.GoodsID as Prec,
                raldalin.shopID,raldalin.EcShopSkuID,
                0 as tax,
                0 as buytax
            from BD_Goods p 
            inner join  RaldalinProductRelations raldalin on p.GoodsID=raldalin.ErpProductID
            where raldalin.shopID='{0}' and raldalin.EcShopSkuID in ({1});
            
            select 
                 gp.UnitID,gp.Unit,gp.Convfactor,gp.BarCode,gp.GoodsID
            from BD_Goods_Price gp
            inner join RaldalinProductRelations raldalin on gp.GoodsID=raldalin.ErpProductID 
            where raldalin.ShopId='{2}' and gp.Stt=1 and raldalin.EcShopSkuID in ({3});

            ", shopID, strSkuIds, shopID, strSkuIds);
            var ds = db.GetDataSet(sql);
            var result = new PtypeQuery()
            {
                ptype = ds.Tables[0],
                ptypeUnits = ds.Tables[1]
            };
            return result;
        }



        /// <summary>
        /// Lazily caches PriceTypeMap on first read. Dictionary is a reference type, so the cached
        /// value is the same instance, not a copy.
        /// </summary>
        protected Dictionary<int, string> PriceTypeTest
        {
            get
            {
                if (_PriceTypeTest == null)
                {
                    _PriceTypeTest = ProductD9Helper.PriceTypeMap;
                }
                return _PriceTypeTest;
            }
        }

        /// <summary>
        /// Treats active goods that share a GoodsName as variants of one product. Per name it
        /// returns the lowest id and number, specNum as the count of active goods, and syncNum as
        /// the count of goods with that name linked in this shop. The syncNum subquery has no Stt
        /// or Del check, so inactive linked goods are counted too.
        /// </summary>
        public override QueryListResult<PtypeInfo> GetErpProductSpecByNameList(IDataBase db, QueryPageParam param)
        {
            var keyword = param.keyword;
            var shopId = param.shopId;
            int pageCurrent = param.pageIndex;
            int pageSize = param.pageSize;
            int rowCount = 0;
            db.PageSize = pageSize;
            int pageCount;
            string strKeyWhere = "";
            // The keyword is passed as @keyword and wrapped in % inside the SQL, so it matches
            // anywhere in the number or name.
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                strKeyWhere = "and (p.GoodsNo like '%'+@keyword+'%' or p.GoodsName like '%'+@keyword+'%')";
            }

            string havingWhere = "";
            // The key is looked up as "IsSepc". dicWhere must not be null here, or TryGetValue
            // throws.
            if (param.dicWhere.TryGetValue("IsSepc", out var isSpec)
                && !string.IsNullOrWhiteSpace(isSpec)
            )
            {
                // "0" keeps names used by exactly one active goods row and "1" keeps names shared
                // by several. "-1" and any other value add no HAVING clause.
                switch (isSpec)
                {
                    case "-1":
                        break;
                    case "0":
                        havingWhere = " having COUNT(0)=1";
                        break;
                    case "1":
                        havingWhere = " having COUNT(0)>1";
                        break;
                }
            }

            string strSql = string.Format(@"
                        select min(GoodsID) as pid,GoodsName as PFullName,MIN(GoodsNo) as PUserCode,COUNT(0) as specNum,
                        (
                             SELECT COUNT(0) FROM BD_Goods a  
                             INNER JOIN RaldalinProductRelations b ON a.GoodsID=b.erpProductId AND b.shopId={0}
                             WHERE a.GoodsName=p.GoodsName
                        ) AS syncNum
                        from BD_Goods p
                        where  Stt=1 and Del=0 {1}
                        group  by  GoodsName  {2}", shopId, strKeyWhere, havingWhere);


            // Sync filters compare specNum with the linked count. "0" means none linked, "1" means
            // all linked, and "2" means partly linked. Example: specNum 3 with SyncNum 1 passes
            // "2"; with SyncNum 3 it passes "1". Other values add no filter. extParam must not be
            // null.
            if (param.extParam.ContainsKey("SyncState"))
            {
                var current = param.extParam["SyncState"].ToString();
                switch (current)
                {
                    case "0":
                        db.AddFilter("isnull(y.SyncNum,0) = 0");
                        break;
                    case "1":
                        db.AddFilter("specNum = isnull(y.SyncNum,0)");
                        break;
                    case "2":
                        db.AddFilter($"specNum > isnull(y.SyncNum,0) and isnull(y.SyncNum,0) > 0 ");

                        break;
                }
            }

            // The grouped select is paged as derived table y keyed by y.pid, which is why the
            // filters above name y columns.
            db.AddSelect("(" + strSql + ")y", "y.pid");

            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return new QueryListResult<PtypeInfo>()
            {
                pagesize = pageSize,
                count = rowCount,
                pageindex = pageCurrent,
                list = dt.ToEntitiyList<PtypeInfo>(),
                pagecount = pageCount
            };
        }

        /// <summary>
        /// Lists variant groups from RaldalinProductSpecAIResult that have more than one member. Each
        /// group is keyed by its group goods id, with a count of members linked in this shop.
        /// </summary>
        public override QueryListResult<PtypeInfo> GetErpProductSpecList(IDataBase db, QueryPageParam param)
        {
            var keyword = param.keyword;
            var shopId = param.shopId;

            int pageCurrent = param.pageIndex;
            int pageSize = param.pageSize;
            int rowCount = 0;
            db.PageSize = pageSize;
            int pageCount;

            // Derived table b keeps only groups with more than one member row. BD_Goods is joined
            // on the group id, so each output row describes the group's own goods.
            string strSql = @"(select ErpGroupPtypeId,COUNT(id) as specNum from RaldalinProductSpecAIResult GROUP BY ErpGroupPtypeId HAVING COUNT(id)>1) b
                            left join BD_Goods p on b.ErpGroupPtypeId=p.GoodsID";

            // Table c counts the group's members that have a link in this shop. The outer LEFT
            // JOIN leaves it null for groups with none linked, which the isnull(...,0) in the
            // filters and columns handles.
            strSql += string.Format(@" left join (select a.ErpGroupPtypeID,COUNT(b.ErpProductID) SyncNum from RaldalinProductSpecAIResult a inner join RaldalinProductRelations b on a.ErpPtypeID = b.ErpProductID and b.shopId={0} group by a.ErpGroupPtypeID) c on b.ErpGroupPtypeID = c.ErpGroupPtypeID ", shopId);
            db.AddSelect(strSql, "p.GoodsID");
            db.AddFilter("Stt=1");
            db.AddFilter("Del=0");

            // Same SyncState meaning as in GetErpProductSpecByNameList, applied to c.SyncNum.
            if (param.extParam.ContainsKey("SyncState"))
            {
                var current = param.extParam["SyncState"].ToString();
                switch (current)
                {
                    case "0":
                        db.AddFilter("isnull(c.SyncNum,0) = 0");
                        break;
                    case "1":
                        db.AddFilter("specNum = isnull(c.SyncNum,0)");
                        break;
                    case "2":
                        db.AddFilter($"specNum > isnull(c.SyncNum,0) and isnull(c.SyncNum,0) > 0 ");

                        break;
                }
            }
            // ParID carries the group's goods id, so a row can be expanded later through
            // GetErpProductSpecResultListByPrec.
            db.ColumnNames = "GoodsID as PtypeID,GoodsNo as PUserCode,GoodsName as PFullName,0 as Soncount,GoodsID as Prec,specNum,b.ErpGroupPtypeId as ParID,isnull(c.SyncNum,0) as SyncNum  ";
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                db.AddFilter(string.Format("(p.GoodsNo like '%'+@keyword+'%' or p.GoodsName like '%'+@keyword+'%')", keyword));
            }
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return new QueryListResult<PtypeInfo>()
            {
                pagesize = pageSize,
                count = rowCount,
                pageindex = pageCurrent,
                list = dt.ToEntitiyList<PtypeInfo>(),
                pagecount = pageCount
            };
        }


        /// <summary>
        /// Returns every active goods row with exactly the given name, priced from the price row
        /// flagged IsSaleDefaultUnit=1, using the shop's configured columns. A goods row with no
        /// such price row still appears, with null price columns.
        /// </summary>
        public override List<RaldalinProductRelations> GetErpProductSpecResultListByName(IDataBase db, QuerySpecParam param)
        {
            int shopId = param.ShopId;
            string erpProductName = param.ErpProductName;
            bool haveSetRelation = param.HaveSetRelation;
            var ptypeConfig = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
            string strSql = @"
                select p.GoodsID as ErpProductID,p.GoodsNo as ErpProductNo,p.GoodsName as ErpProductName,p.Spec package,p.Model as modelType,d.BarCode as barCode,
                  d." + PriceTypeTest[ptypeConfig.MktPriceType] + " as MktPrice,d." + PriceTypeTest[ptypeConfig.PriceType] + " as Price,d." + PriceTypeTest[ptypeConfig.CostPriceType] + " as CostPrice,\n" +
                            @"d.Unit as unit, d.UnitId as unitId
                from  BD_Goods p
                left join BD_Goods_Price d on d.GoodsID=p.GoodsID and IsSaleDefaultUnit=1
                where p.GoodsName=@pfullname  and  p.Stt=1 and p.Del=0
               ";

            // When haveSetRelation is false, goods already linked in this shop are left out, so
            // only goods that can still be linked remain.
            if (!haveSetRelation)
            {
                strSql = strSql + string.Format(" AND Not EXISTS (select ErpProductID from RaldalinProductRelations where ErpProductID=p.GoodsID and shopId={0}) ", shopId);
            }


            // The @pfullname parameter is registered after the text is built but before
            // GetDataTable runs it, which is the order the read requires.
            db.AddInParam("pfullname", erpProductName);
            List<RaldalinProductRelations> listResult = new List<RaldalinProductRelations>();

            DataTable dt = db.GetDataTable(strSql);

            return dt.ToEntitiyList<RaldalinProductRelations>();


        }

        /// <summary>
        /// Returns the active members of the variant group prec, as recorded in
        /// RaldalinProductSpecAIResult, with the default sale unit's price row. Linked members are
        /// excluded unless haveSetRelation is true.
        /// </summary>
        public override List<RaldalinProductRelations> GetErpProductSpecResultListByPrec(IDataBase db, int shopID, int prec, bool haveSetRelation = false)
        {

            var ptypeConfig = new RaldalinDal().GetRaldalinConfig(db, shopID.ToString());
            string strSql = string.Format(@"
                select  p.GoodsID as ErpProductID,p.GoodsNo as ErpProductNo,p.GoodsName as ErpProductName,p.Spec package,p.Model as modelType
                ,d.{1} as MktPrice,d.{2} as Price,d.{3} as CostPrice, d.Unit as unit, d.UnitId as unitId
                from  BD_Goods p
                left join BD_Goods_Price  d on d.GoodsID=p.GoodsID and IsSaleDefaultUnit=1
                where p.GoodsID in
                (
                select ErpPtypeId from RaldalinProductSpecAIResult  where ErpGroupPtypeId={0}
                )  and  p.Stt=1 and p.Del=0
               
               ", prec, PriceTypeTest[ptypeConfig.MktPriceType], PriceTypeTest[ptypeConfig.PriceType], PriceTypeTest[ptypeConfig.CostPriceType]);



            if (!haveSetRelation)
            {
                strSql = strSql + string.Format(" AND Not EXISTS (select ErpProductID from RaldalinProductRelations where ErpProductID=p.GoodsID and shopId={0}) ", shopID);
            }

            List<RaldalinProductRelations> listResult = new List<RaldalinProductRelations>();

            DataTable dt = db.GetDataTable(strSql);

            return dt.ToEntitiyList<RaldalinProductRelations>();

        }

        /// <summary>
        /// Lists active goods that have no row in RaldalinProductSpecAIResult, that is, goods not yet
        /// grouped into variants.
        /// </summary>
        public override List<PtypeInfo> GetErpUnAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<PtypeInfo> listResult = new List<PtypeInfo>();
            int pageCount;
            db.PageSize = pageSize;
            db.AddSelect("BD_Goods  p left join RaldalinProductSpecAIResult raldalin on p.GoodsID=raldalin.ErpPtypeID", "p.GoodsID");
            db.AddFilter("p.Stt=1");
            db.AddFilter("p.Del=0");
            // The LEFT JOIN plus "ID is null" keeps only goods with no result row at all.
            db.AddFilter("raldalin.ID is null");
            db.ColumnNames = @"p.GoodsID as PtypeID,p.GoodsNo as PUserCode,p.GoodsName as PFullName,0 as Soncount,'0' as ParID,p.GoodsID as Prec ";
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                db.AddFilter(string.Format("(p.GoodsNo like '%'+@keyword+'%' or p.GoodsName like '%'+@keyword+'%')", keyword));
            }
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<PtypeInfo>();
        }
        /// <summary>
        /// Lists active goods that already have an RaldalinProductSpecAIResult row. A goods row with
        /// several result rows appears once per row.
        /// </summary>
        public override List<PtypeInfo> GetErpAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<PtypeInfo> listResult = new List<PtypeInfo>();
            int pageCount;
            db.PageSize = pageSize;
            db.AddSelect("BD_Goods  p left join RaldalinProductSpecAIResult raldalin on p.GoodsID=raldalin.ErpPtypeID", "p.GoodsID");
            db.AddFilter("p.Stt=1");
            db.AddFilter("p.Del=0");
            // "ID is not null" turns the LEFT JOIN into a match on existing result rows.
            db.AddFilter("raldalin.ID is not null");
            db.ColumnNames = @"p.GoodsID as PtypeID,p.GoodsNo as PUserCode,p.GoodsName as PFullName,0 as Soncount,'0' as ParID,p.GoodsID as Prec ";
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                db.AddFilter(string.Format("(p.GoodsNo like '%'+@keyword+'%' or p.GoodsName like '%'+@keyword+'%')", keyword));
            }
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<PtypeInfo>();
        }
    }
}

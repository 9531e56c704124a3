/*
 * Queries and maintains the links between ERP materials in t_Item and shop SKUs in the
 * RaldalinProductRelations table, always scoped by shop ID. Materials are t_Item rows with
 * FItemClassID 4, FDetail 1 and FDeleted 0. Paged listing methods give the IDataBase object a
 * derived table or join, a key column, filters and parameters, and then read one page back from
 * GetResultToTable with row and page counts. Other methods format a complete SQL string and run it
 * directly. The add, update and delete candidate queries use the same tests as the first three
 * branches of GetProductCanNot. Spec methods read group membership from
 * RaldalinProductSpecAIResult, and the IsEcDelete flags for a shop are cleared before a new SKU
 * list is flagged.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V141
{
    /// <summary>
    /// The class keeps no per-call state apart from the lazily built price column map. Most methods
    /// add a select source, filters, column names and parameters to the db they are given and never
    /// clear them, so the db a caller passes in should not carry settings from an earlier query.
    /// </summary>
    public class Product : IProduct
    {
        /// <summary>
        /// This value is put in front of the raldalin side table names (relations, fail, spec
        /// result). Some queries below write a database-qualified table name literally instead of
        /// using this prefix.
        /// </summary>
        private static readonly string raldalinDataPrefix = ConstData.DatabaseName_raldalin_sys_data;
        /// <summary>
        /// Full name of the relations table. Only GetAllEcShopSkuId reads it, as its default source
        /// table.
        /// </summary>
        private static readonly string raldalinRelationsTableName = raldalinDataPrefix + "RaldalinProductRelations";

        //商品物料信息分类<General.ItemClassID>
        /// <summary>
        /// 1 存货类别(整型)
        /// </summary>
        public const byte BtypeItemClassID = 1;
        /// <summary>
        /// 2 固定资产
        /// </summary>
        public const byte DtypeItemClassID = 2;
        /// <summary>
        /// 3 费用项目
        /// </summary>
        public const byte EtypeItemClassID = 3;
        /// <summary>
        /// 4 物料
        /// </summary>
        public const byte PtypeItemClassID = 4;
        /// <summary>
        /// 5 物料属性
        /// </summary>
        public const byte KtypeItemClassID = 5;
        /// <summary>
        /// 10 仓库
        /// </summary>
        public const byte StypeItemClassID = 10;

        /// <summary>
        /// Maps a configured price type number to the t_ICItem price column that the add, update
        /// and spec result queries select. Only keys 0 and 2 exist, so a config value of 1 or 3
        /// makes the indexer throw KeyNotFoundException while those SQL strings are being built.
        /// </summary>
        private Dictionary<int, string> _priceTypeTest;
        public Dictionary<int, string> PriceTypeTest
        {
            get
            {
                // The map is built on the first read and the same instance is reused afterwards.
                // For example, CostPriceType 2 resolves to FOrderPrice, so the query selects
                // t.FOrderPrice as CostPrice.
                if (_priceTypeTest == null)
                {
                    _priceTypeTest = new Dictionary<int, string>()
                    {
                       //0 零售价，1 会员价，2 批发价，3 结算价
                       //FSalePrice 零售价，FPlanPrice 计划价(会员价)，FOrderPrice 批发价, FTrackerPrice 结算价
                        { 0, "FSalePrice" },
                        { 2, "FOrderPrice" },
                    };
                }

                return _priceTypeTest;
            }
        }
        /// <summary>
        /// Returns the same dictionary instance as the property, so a caller that changes it also
        /// changes the columns the queries select.
        /// </summary>
        public override Dictionary<int, string> GetPriceTypeTest()
        {
            return PriceTypeTest;
        }
        /// <summary>
        /// Ignores db and always returns the string "0".
        /// </summary>
        public override string GetDBTS(IDataBase db)
        {
            //云ERP服务端标识：1.1成熟版 1.2旗舰版 接口1.0 单据默认传0
            return "0";
        }

        /// <summary>
        /// Packs the SKU keyword and the relation filter into dicWhere, which
        /// GetProductWhereByDicWhere reads by these exact key names, and delegates to the
        /// QueryPageParam overload.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            dicWhere.Add("EcShopSkuNo", EcShopSkuNo);
            dicWhere.Add("RelationsType", RelationsType);
            QueryPageParam param_query = new QueryPageParam()
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere
            };

            // The overload writes the total row count back into param_query, so rowCount can only
            // be read after this call.
            var productList = GetRaldalinProductRelations(db, param_query);
            rowCount = param_query.rowCount;
            return productList;
        }

        /// <summary>
        /// Lists every live detail material, with its relation row for the shop when one exists.
        /// Unlinked materials come back with null relation columns. The shop test sits in the ON
        /// clause, so a material linked only to other shops still appears, as unlinked.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            // This must run before the query executes, because besides returning the where text it
            // registers on db the named parameters that the text refers to.
            string wheres = GetProductWhereByDicWhere(db, query.dicWhere);
            string sql_p = string.Format(@"select
                                qp.ID,
                                qp.EcShopProductID,
                                qp.EcShopSkuID,
                                qp.EcShopSkuNo,
                                qp.EcShopSkuName,
                                qp.EcShopSpecification,
                                p.FItemID as ErpProductID,
                                p.FNumber as ErpProductNo,
                                p.FName as ErpProductName,
                                qp.CreateTime,
                                qp.OwnerID,
                                qp.OwnerNo,
                                qp.OwnerName,
                                qp.IsSpec,
                                qp.IsEcDelete
                            from t_Item p 
                            LEFT JOIN {0}RaldalinProductRelations qp on p.FItemID=qp.ErpProductID and shopID={1}
                            where FItemClassID={2} and FDetail=1 and FDeleted=0 {3}", raldalinDataPrefix, query.shopId, PtypeItemClassID, wheres);

            // The whole select is wrapped as derived table y so that the db paging can key on
            // ErpProductID. That key comes from p.FItemID, so it is present even for unlinked
            // rows.
            db.AddSelect("(" + sql_p + ")y", "y.ErpProductID");
            db.PageSize = query.pageSize;
            int pagecount;
            int rowCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pagecount);
            // The totals are stored on the caller's query object rather than returned. The first
            // overload reads rowCount from here.
            query.rowCount = rowCount;
            query.pageCount = pagecount;
            return dt.ToEntitiyList<RaldalinProductRelations>();

        }

        /// <summary>
        /// 获取拼接到sql后面的where条件，并添加sql参数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected string GetProductWhereByDicWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // A null or empty dictionary returns an empty string, so the listing is unfiltered.
            if (dicWhere == null || !dicWhere.Any()) return string.Empty;
            string ecShopSkuNo = null;
            string relationsType = null;
            string parId = null;
            StringBuilder sbSql = new StringBuilder();
            // A blank keyword is skipped. Otherwise it is wrapped in percent signs for a contains
            // match on ERP number, ERP name, shop SKU number and shop SKU name, all through one
            // parameter. For example, ABC becomes %ABC%.
            if (dicWhere.TryGetValue("EcShopSkuNo", out ecShopSkuNo) && !string.IsNullOrWhiteSpace(ecShopSkuNo))
            {
                db.AddInParam("EcShopSkuNo", "%" + ecShopSkuNo + "%");
                sbSql.Append(" and (p.FNumber like @EcShopSkuNo or p.FName like @EcShopSkuNo or qp.EcShopSkuNo like @EcShopSkuNo or qp.EcShopSkuName like @EcShopSkuNo)");
            }
            if (dicWhere.TryGetValue("RelationsType", out relationsType) && !string.IsNullOrWhiteSpace(relationsType))
            {
                // Only "1" (qp.ID present) and "2" (qp.ID null) add a test. These depend on the
                // left join leaving qp.ID null exactly when the shop has no relation row. Any
                // other value leaves the list unfiltered.
                switch (relationsType)
                {
                    case "1"://已关联
                        sbSql.Append(" and qp.ID is not null");
                        break;
                    case "2"://未关联
                        sbSql.Append(" and qp.ID is null");
                        break;
                }
            }
            // Keeps only direct children of the material group whose number equals ParID. If no
            // such group exists, the subquery yields null, FParentID = null is never true, and no
            // rows are returned.
            if (dicWhere.TryGetValue("ParID", out parId) && !string.IsNullOrWhiteSpace(parId))
            {
                db.AddInParam("ParID", parId);
                sbSql.Append(string.Format(" and FParentID=(select top 1 FItemId from t_Item where FItemClassID={0} and FNumber=@ParID)", PtypeItemClassID));
            }
            return sbSql.ToString();
        }

        /// <summary>
        /// Looks up materials whose ERP number exactly equals the trimmed SKU number, together with
        /// any relation row for this shop. Only page 1 is read, with a page size of 10. A null
        /// ecShopSkuNo throws at Trim before the query runs.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {

            int rowCount;
            int page_index = 1;
            db.PageSize = 10;
            // As in the other listing, the shop test is in the join so that a material with no
            // relation for this shop is still returned. Paging is keyed on p.FItemID.
            db.AddSelect("t_Item p LEFT JOIN " + raldalinDataPrefix + "RaldalinProductRelations qp on p.FItemID=qp.ErpProductID and shopID=" + shopId, "p.FItemID");
            db.AddFilter("FDeleted=0");//是否删除
            db.AddFilter("FDetail=1");//明细
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p.FItemID as ErpProductID,
                               p.FNumber as ErpProductNo,p.FName as ErpProductName,qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName";
            // This is an exact match, unlike the contains search built by
            // GetProductWhereByDicWhere.
            db.AddFilter("p.FNumber=@ecShopSkuNo");
            db.AddFilter(string.Format("FItemClassID={0}", PtypeItemClassID));
            db.AddInParam("ecShopSkuNo", ecShopSkuNo.Trim());
            int pagecount;
            DataTable dt = db.GetResultToTable(page_index, out rowCount, out pagecount);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        ///根据商家平台SkuID查询关联的Ptypeid
        /// </summary>
        public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopID, string skuID, string skuOwnerID)
        {
            // Returns the ERP number (FNumber) of the material linked to this shop SKU and owner.
            // When the lookup yields null or an empty string, for example because there is no
            // relation row or the linked material is gone from t_Item, it returns the string "-2".
            db.AddInParam("EcShopSkuID", skuID);
            db.AddInParam("OwnerID", skuOwnerID);
            db.AddInParam("shopID", shopID);
            string ptypeTypeID;
            // top(1) picks a single relation row when several match. There is no order by, so
            // which row is picked is not fixed.
            string sql = "select FNumber as ptypeid from t_Item where FItemID in (select top(1) ErpProductID from raldalin_sys_data..RaldalinProductRelations where EcShopSkuID=@EcShopSkuID and OwnerID=@OwnerID and shopID=@shopID)";
            string strPtypeid = db.GetString(sql);
            if (string.IsNullOrEmpty(strPtypeid))
            {
                ptypeTypeID = "-2";
            }
            else
            {
                ptypeTypeID = strPtypeid;
            }
            return ptypeTypeID;
        }


        /// <summary>
        /// 删除已删除的物料对照关系
        /// </summary>
        /// <param name="db"></param>
        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            // Deletes this shop's relation rows whose ERP material no longer exists in t_Item.
            // Relations to materials that are only flagged FDeleted are kept. The inner select
            // covers every shop, and the outer shopId test limits the delete to this shop.
            string sql_del = string.Format(@"delete raldalin_sys_data..RaldalinProductRelations where ID in 
                                         (select qp.ID from raldalin_sys_data..RaldalinProductRelations qp 
                                          left join t_Item p on p.FItemID=qp.ErpProductID
                                          where p.FItemID is null) and shopId=" + shopId);

            db.ExecSQL(sql_del);
        }


        /// <summary>
        /// Lists materials that this shop has linked and that still exist in t_Item, with optional
        /// like filters on number and name. Because the shop test is in the join to t_Item, another
        /// shop's relation rows get a null p and are dropped by the p.FItemID filter. A material
        /// linked to several SKUs appears once for each relation row.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> product_list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            db.AddSelect("raldalin_sys_data..RaldalinProductRelations qp LEFT JOIN t_Item p on p.FItemID=qp.ErpProductID and qp.shopID=" + shopID, "qp.ErpProductID");
            db.AddFilter("p.FItemID is not null");
            db.ColumnNames = "p.FItemID as ErpProductID,p.FNumber as ErpProductNo,p.FName as ErpProductName ";
            db.AddWhereByTextBox("p.FNumber", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.FName", ErpProductName, QueryOperator.Like);
            int pagecount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pagecount);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }


        /// <summary>
        /// Builds one derived table y as a union of seven branches, each tagged with a Reason code,
        /// then filters y and pages it on ErpProductID. The codes are: 1 live material with no
        /// relation; 2 linked material whose number, name, first barcode or deleted flag differs
        /// from the stored copy; 3 relation whose material is missing or deleted; 4 an ERP number
        /// shared by several live materials; 6, 7 and 8 materials already recorded as failed with
        /// state 1, 2 and 3. No branch produces 5.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Drops any material whose FNumber is also used by another live detail material, so
            // duplicates never show as reason 1 or 2. For example, two items both numbered A01
            // each fail this test, and the number shows up once under reason 4. That reason 4 row
            // takes its ID and name from a top 1 lookup by the number.
            string sqlWhere = string.Format(@" and not EXISTS( select FNumber as num from t_Item p1 where p1.FItemClassID={0} and p1.FDeleted=0 and p1.FDetail=1 and p1.FNumber=p.FNumber and p1.FItemID!=p.FItemID )", PtypeItemClassID);
            List<RaldalinProductRelations> product_list = new List<RaldalinProductRelations>();
            // The format call below fills placeholders {0} to {30} from 31 positional arguments.
            // Adding or removing a placeholder means shifting every later index and its argument
            // together.
            db.PageSize = pageSize;
            // A material already recorded in RaldalinProductFail with the matching state is left out
            // of its pending branch and appears in the matching failure branch, so it is listed
            // under one of the two, never both.
            db.AddSelect(string.Format(@"
                            (--新增
                            select p.FItemID as ErpProductID,p.FNumber as ErpProductNo,p.FName as ErpProductName,1 as Reason,'新增' as message
                            from t_Item p LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={1}
                            left join {2}RaldalinProductFail qpf on qpf.ErpProductID=p.FItemID and qpf.shopID={3} and qpf.state=1
                           
                            where p.FItemClassID={4} and p.FDeleted=0 and p.FDetail=1 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                            {5}
                            union ALL--修改
                            select p.FItemID as ErpProductID,p.FNumber as ErpProductNo,p.FName as ErpProductName,2 as Reason,'修改' as message
                            from t_Item p LEFT JOIN {6}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={7}
                            left join {8}RaldalinProductFail qpf on qpf.ErpProductID=p.FItemID and qpf.shopID={9} and qpf.state=2
                            
                            where p.FItemClassID={10} and p.FDeleted=0 and p.FDetail=1 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                            and (p.FNumber!=qp.ErpProductNo or p.FName!=qp.ErpProductName 
                            or (SELECT top 1 FBarCode FROM t_Barcode where FTypeID={11} and FItemID=p.FItemID)!=isnull(qp.barCode,'')
                            OR  p.FDeleted!=ISNULL(qp.IsStop,0))
                            {12}
                            union all--删除
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                            from {13}RaldalinProductRelations qp LEFT JOIN t_Item p on qp.ErpProductID=p.FItemID and qp.shopID={14}
                            left join {15}raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={16} and qpf.state=3
                            where (p.FItemID is NULL or p.FDeleted=1) and qpf.ErpProductID is null and qp.shopID={17}
                            UNION all--编号重复
                            select (select top 1 p1.FItemID from t_Item p1 where p.FItemClassID={18} and p1.FNumber=p.FNumber) as ErpProductID,
                            p.FNumber as ErpProductNo,
                            (select top 1 p1.FName from t_Item p1 where p.FItemClassID={19} and p1.FNumber=p.FNumber) as ErpProductName,
                            4 as Reason,'编号重复' as message
                             from t_Item p 
                            where p.FItemClassID={20} and p.FDeleted=0 and p.FDetail=1 GROUP BY p.FItemClassID,p.FNumber HAVING count(1)>1

                          
                            union all --新增失败
                            select p.FItemID as ErpProductID,p.FNumber as ErpProductNo, p.FName as ErpProductName,6 as Reason ,qpf.message 
                            from {21}RaldalinProductFail qpf
                            LEFT JOIN t_Item p on p.FItemID=qpf.ErpProductID 
                            where p.FItemClassID={22} and qpf.ShopID={23} and qpf.state=1
                            union all --修改失败
                            select p.FItemID as ErpProductID,p.FNumber as ErpProductNo, p.FName as ErpProductName,7 as Reason ,qpf.message 
                            from {24}RaldalinProductFail qpf
                            LEFT JOIN t_Item p on p.FItemID=qpf.ErpProductID 
                            where p.FItemClassID={25} and qpf.ShopID={26} and qpf.state=2
                            union all --删除失败
                            select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                            from {27}RaldalinProductFail qpf
                            LEFT JOIN {28}RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={29}
                            where qpf.ShopID={30} and qpf.state=3) y", raldalinDataPrefix, shopID, raldalinDataPrefix, shopID, PtypeItemClassID, sqlWhere, raldalinDataPrefix, shopID, raldalinDataPrefix, shopID,
                PtypeItemClassID, PtypeItemClassID, sqlWhere, raldalinDataPrefix, shopID, raldalinDataPrefix, shopID,
                shopID, PtypeItemClassID, PtypeItemClassID, PtypeItemClassID, raldalinDataPrefix,
                PtypeItemClassID, shopID, raldalinDataPrefix, PtypeItemClassID, shopID, raldalinDataPrefix, raldalinDataPrefix, shopID, shopID), "y.ErpProductID");
            // ReasonType goes to an IN filter on y.Reason, so the caller chooses which branches of
            // the union are shown.
            db.AddInWhere("y.Reason", ReasonType);
            // The name and number filters apply to y's columns, so they work the same way on every
            // branch, including the failure rows whose values come from the fail or relation
            // tables.
            db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);

            int pagecount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pagecount);
            return dt.ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Returns add candidates: live detail materials with no relation for the shop, no state 1
        /// failure row, and a unique ERP number. Each row carries the package, first barcode, three
        /// prices chosen through PriceTypeTest, the base unit, and the secondary unit with its
        /// coefficient.
        /// </summary>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            string sqlWhere = string.Format(@" and not EXISTS( select FNumber as num from t_Item p1 where p1.FItemClassID={0} and p1.FDeleted=0 and p1.FDetail=1 and p1.FNumber=p.FNumber and p1.FItemID!=p.FItemID )", PtypeItemClassID);
            List<RaldalinProductRelations> product_list = new List<RaldalinProductRelations>();
            string topStr = "";
            // A top of 0 means no limit. For example, top 50 puts "top 50" right after select.
            if (top != 0)
            {
                topStr = "top " + top.ToString();
            }
            // The price columns are inserted as column names looked up in PriceTypeTest. The
            // secondary unit name is empty when FSecUnitID is 0, and the second big unit is always
            // blank with rate 0.
            string sql = string.Format(@"select {0} p.FItemID as ErpProductID,p.FNumber as ErpProductNo,p.FName as ErpProductName,t.FModel as package,
                (SELECT top 1 FBarCode FROM t_Barcode where FTypeID={1} and FItemID=p.FItemID) as barCode,
                t.{2} as CostPrice,
                t.{3} as mktPrice,
                t.{4} as Price,
                (SELECT FName FROM t_MeasureUnit where FMeasureUnitID=t.FUnitID) as Unit,
                case 
	                when t.FSecUnitID=0 then ''
	                else (SELECT FName FROM t_MeasureUnit where FMeasureUnitID=t.FSecUnitID)
                end	as bigunit1,
                t.FSecCoefficient as UnitRate1,
                '' as bigunit2,
                0 as UnitRate2,
                '1' as Reason
                from t_Item p 
                left join t_ICItem t on p.FItemID=t.FItemID
                LEFT JOIN {5}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={6}
                left join {7}RaldalinProductFail qpf on qpf.ErpProductID=p.FItemID and qpf.shopID={8} and qpf.state=1
                where p.FItemClassID={9} and p.FDeleted=0 and p.FDetail=1 and qp.ErpProductID is NULL  and qpf.ErpProductID is null
                {10}", topStr, PtypeItemClassID, PriceTypeTest[raldalinConfig.CostPriceType], PriceTypeTest[raldalinConfig.MktPriceType], PriceTypeTest[raldalinConfig.PriceType],
              raldalinDataPrefix, shopID, raldalinDataPrefix, shopID, PtypeItemClassID, sqlWhere);

            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        /// <summary>
        /// Returns update candidates: linked live materials with a unique number and no state 2
        /// failure row, whose number, name, first barcode or deleted flag differs from the relation
        /// row. The shop product and SKU IDs are included so the caller can address the shop side.
        /// </summary>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            string sqlWhere = string.Format(@" and not EXISTS( select FNumber as num from t_Item p1 where p1.FItemClassID={0} and p1.FDeleted=0 and p1.FDetail=1 and p1.FNumber=p.FNumber and p1.FItemID!=p.FItemID )", PtypeItemClassID);
            List<RaldalinProductRelations> product_list = new List<RaldalinProductRelations>();
            string topStr = "";
            if (top != 0)
            {
                topStr = "top " + top.ToString();
            }
            // When a material has no barcode, the barcode subquery is null, the comparison is
            // unknown, and a barcode difference alone does not select the row. Because only
            // FDeleted 0 rows pass the filter, the IsStop test fires only when the stored IsStop
            // is non-zero, and IsStop is then returned as 0.
            string sql = string.Format(@"select {0} qp.EcShopProductID,qp.EcShopSkuID,p.FItemID as ErpProductID,p.FNumber as ErpProductNo,p.FName as ErpProductName,t.FModel as package,
            (SELECT top 1 FBarCode FROM t_Barcode where FTypeID={1} and FItemID=p.FItemID) as barCode,
            t.{2} as CostPrice,
            t.{3} as mktPrice,
            t.{4} as Price,
            (SELECT FName FROM t_MeasureUnit where FMeasureUnitID=t.FUnitID) as Unit,
            case 
	            when t.FSecUnitID=0 then ''
	            else (SELECT FName FROM t_MeasureUnit where FMeasureUnitID=t.FSecUnitID)
            end	as bigunit1,
            t.FSecCoefficient as UnitRate1,
            '' as bigunit2,
            0 as UnitRate2,
            '2' as Reason,
            ISNULL(p.FDeleted, 0) as IsStop
            from t_Item p 
            left join t_ICItem t on p.FItemID=t.FItemID
            LEFT JOIN {5}RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={6}
            left join {7}RaldalinProductFail qpf on qpf.ErpProductID=p.FItemID and qpf.shopID={8} and qpf.state=2
            where p.FItemClassID={9} and p.FDeleted=0 and p.FDetail=1 and qp.ErpProductID is not NULL  and qpf.ErpProductID is null
            and (p.FNumber!=qp.ErpProductNo or p.FName!=qp.ErpProductName 
            or (SELECT top 1 FBarCode FROM t_Barcode where FTypeID={10} and FItemID=p.FItemID)!=isnull(qp.barCode,'') 
            or (p.FDeleted!=ISNULL(qp.IsStop, 0)) 
            ) {11}", topStr, PtypeItemClassID, PriceTypeTest[raldalinConfig.CostPriceType], PriceTypeTest[raldalinConfig.MktPriceType], PriceTypeTest[raldalinConfig.PriceType],
              raldalinDataPrefix, shopID, raldalinDataPrefix, shopID, PtypeItemClassID, PtypeItemClassID, sqlWhere);

            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        /// <summary>
        /// Returns delete candidates: this shop's relations whose material is missing from t_Item
        /// or flagged deleted, minus those with a state 3 failure row. A top of 0 means no limit,
        /// as in the add and update queries.
        /// </summary>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            List<RaldalinProductRelations> product_list = new List<RaldalinProductRelations>();
            string topStr = "";
            if (top != 0)
            {
                topStr = "top " + top.ToString();
            }

            string sql = string.Format(@"select {0} qp.ErpProductID,qp.EcShopProductID,qp.EcShopSkuID,'3' as Reason
            from {1}RaldalinProductRelations qp LEFT JOIN t_Item p on qp.ErpProductID=p.FItemID and qp.shopID={2}
            left join {3}raldalinProductFail qpf on qpf.ErpProductID=qp.ErpproductID and qpf.shopID={4} and qpf.state=3
            where (p.FItemID is NULL or p.FDeleted=1) and qpf.ErpProductID is null and qp.shopID={5}", topStr, raldalinDataPrefix, shopID,
              raldalinDataPrefix, shopID, shopID);

            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        /// <summary>
        /// Lists live detail materials with no row in RaldalinProductSpecAIResult, paged on
        /// p.FItemID. shopID is not used. Each row carries its child count, its parent's FNumber as
        /// ParID, and its FItemID as Prec, with FNumber used for both PtypeID and PUserCode.
        /// </summary>
        public override List<PtypeInfo> GetErpUnAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<PtypeInfo> product_list = new List<PtypeInfo>();

            db.PageSize = pageSize;
            db.AddSelect("t_Item  p left join raldalin_sys_data..RaldalinProductSpecAIResult raldalin on p.FItemID=raldalin.ErpPtypeID", "p.FItemID");
            db.AddFilter("FDeleted=0");//是否删除
            db.AddFilter("FDetail=1");//明细
            db.AddFilter("raldalin.ID is null");
            db.AddFilter(string.Format("p.FItemClassID={0}", PtypeItemClassID));
            db.ColumnNames = string.Format(@"FNumber as PtypeID,FNumber as PUserCode,FName as PFullName,
                                (select count(0) from t_Item where FItemClassID={0} and FParentID=p.FItemID) as Soncount,
                                (select FNumber from t_Item where FItemClassID={1} and FItemID=p.FParentID) as ParID,
                                p.FItemID as Prec ", PtypeItemClassID, PtypeItemClassID);
            // The keyword reaches SQL only through @keyword. The format string has no placeholder,
            // so the extra argument does not change the filter text.
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                db.AddFilter(string.Format("(p.FNumber like '%'+@keyword+'%' or p.FName like '%'+@keyword+'%')", keyword));
            }
            int pagecount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pagecount);
            return dt.ToEntitiyList<PtypeInfo>();
        }


        /// <summary>
        /// The same listing as GetErpUnAnalysisSpec, but it keeps the materials that do have a spec
        /// result row. A material matched by several result rows is listed once for each of those
        /// rows.
        /// </summary>
        public override List<PtypeInfo> GetErpAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<PtypeInfo> product_list = new List<PtypeInfo>();

            db.PageSize = pageSize;
            db.AddSelect("t_Item  p left join raldalin_sys_data..RaldalinProductSpecAIResult raldalin on p.FItemID=raldalin.ErpPtypeID", "p.FItemID");
            db.AddFilter("FDeleted=0");//是否删除
            db.AddFilter("FDetail=1");//明细
            db.AddFilter("raldalin.ID is not null");
            db.AddFilter(string.Format("p.FItemClassID={0}", PtypeItemClassID));
            db.ColumnNames = string.Format(@"FNumber as PtypeID,FNumber as PUserCode,FName as PFullName,
                                (select count(0) from t_Item where FItemClassID={0} and FParentID=p.FItemID) as Soncount,
                                (select FNumber from t_Item where FItemClassID={1} and FItemID=p.FParentID) as ParID,
                                p.FItemID as Prec ", PtypeItemClassID, PtypeItemClassID);
            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                db.AddFilter(string.Format("(p.FNumber like '%'+@keyword+'%' or p.FName like '%'+@keyword+'%')", keyword));
            }
            int pagecount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pagecount);
            return dt.ToEntitiyList<PtypeInfo>();
        }


        /// <summary>
        /// 获取erp已分析商品规格结果
        /// </summary>
        public override QueryListResult<PtypeInfo> GetErpProductSpecList(IDataBase db, QueryPageParam param)
        {
            // Lists spec groups, meaning ErpGroupPtypeId values with more than one row in
            // RaldalinProductSpecAIResult. Each group is joined to its own t_Item row and to a
            // count (SyncNum) of its members already linked for this shop, and the result is paged
            // on p.FItemID.
            string keyword = param.keyword;
            int shopID = param.shopId;
            int pageCurrent = param.pageIndex;
            int pageSize = param.pageSize;

            int rowCount;
            int pagecount;
            db.PageSize = pageSize;

            // The HAVING clause leaves out single-member groups. specNum is each group's member
            // count, which the sync state filter compares against SyncNum.
            string innerApplySql = @"(select ErpGroupPtypeId,COUNT(id) as specNum from raldalin_sys_data..RaldalinProductSpecAIResult GROUP BY ErpGroupPtypeId HAVING COUNT(id)>1) b
                            left join t_Item p on b.ErpGroupPtypeId=p.FItemID";


            //查询已经同步规格的数量
            innerApplySql += string.Format(@" left join (select a.ErpGroupPtypeID,COUNT(b.ErpProductID) SyncNum from {0}RaldalinProductSpecAIResult a inner join {1}RaldalinProductRelations b on a.ErpPtypeID = b.ErpProductID and b.shopId={2} group by a.ErpGroupPtypeID) c on b.ErpGroupPtypeID = c.ErpGroupPtypeID ",
                raldalinDataPrefix, raldalinDataPrefix, shopID);

            // A group with no linked members has no row in c, so the filters and columns below
            // read isnull(c.SyncNum,0).
            db.AddSelect(innerApplySql, "p.FItemID");
            db.AddFilter("FDeleted=0");//是否删除
            db.AddFilter("FDetail=1");//明细

            #region 是否同步规格 筛选条件
            // "0" means no member is linked, "1" means every member is linked, and "2" means some
            // but not all are linked. For example, specNum 3 with SyncNum 1 is state 2. A missing
            // key or any other value adds no filter.
            if (param.extParam.ContainsKey("SyncState"))
            {
                switch (param.extParam["SyncState"].ToString())
                {
                    //0：未同步
                    case "0":
                        db.AddFilter("isnull(c.SyncNum,0) = 0");
                        break;
                    //1：同步成功
                    case "1":
                        db.AddFilter("specNum = isnull(c.SyncNum,0)");
                        break;
                    //2：同步失败(部分同步)
                    case "2":
                        db.AddFilter("specNum > isnull(c.SyncNum,0) and isnull(c.SyncNum,0) > 0 ");
                        break;
                }
            }

            #endregion

            // Here ParID is the numeric group ID from b, not a parent material number as in
            // GetErpUnAnalysisSpec.
            db.ColumnNames = string.Format(@"p.FNumber as PtypeID,p.FNumber as PUserCode,p.FName as PFullName,
            (select count(0) from t_Item where FItemClassID={0} and FParentID=p.FItemID) as Soncount,
            p.FItemID as Prec,specNum,b.ErpGroupPtypeId as ParID,isnull(c.SyncNum,0) as SyncNum ", PtypeItemClassID);

            if (!string.IsNullOrEmpty(keyword))
            {
                db.AddInParam("keyword", keyword);
                db.AddFilter(string.Format(@"(p.FNumber like '%'+@keyword+'%' or p.FName like '%'+@keyword+'%')", keyword));
            }
            var dataTable = db.GetResultToTable(pageCurrent, out rowCount, out pagecount);
            // The paging figures from GetResultToTable are copied into the result together with
            // the requested page index and size.
            return new QueryListResult<PtypeInfo>()
            {
                pagesize = pageSize,
                count = rowCount,
                pageindex = pageCurrent,
                list = dataTable.ToEntitiyList<PtypeInfo>(),
                pagecount = pagecount
            };
        }


        /// <summary>
        /// 获取erp已分析商品规格结果
        /// </summary>
        public override List<RaldalinProductRelations> GetErpProductSpecResultListByPrec(IDataBase db, int shopID, int prec, bool haveSetRelation = false)
        {
            // Loads the shop's config to choose the three price columns, then lists the materials
            // in spec group prec along with those prices.
            var raldalinConfig = new RALDALIN.RaldalinDal().GetRaldalinConfig(db, shopID.ToString());
            string sql = string.Format(@"
                select p.FItemID as ErpProductID,p.FNumber as ErpProductNo,p.FName as ErpProductName,
                    t.{0} as CostPrice,
                    t.{1} as mktPrice,
                    t.{2} as Price              
                from  t_Item p
                left join t_ICItem t on p.FItemID=t.FItemID
                where p.FItemClassID={3} and p.FItemID in
                (
                select ErpPtypeId from {4}RaldalinProductSpecAIResult  where ErpGroupPtypeId={5}
                )
               ", PriceTypeTest[raldalinConfig.CostPriceType], PriceTypeTest[raldalinConfig.MktPriceType], PriceTypeTest[raldalinConfig.PriceType],
              PtypeItemClassID, raldalinDataPrefix, prec);

            // By default, members already linked for this shop are left out, so only members still
            // to be linked come back. Passing true returns the whole group.
            if (!haveSetRelation)
            {
                sql += string.Format(" AND Not EXISTS (select ErpProductID from {0}RaldalinProductRelations where ErpProductID=p.FItemID and shopId={1}) ", raldalinDataPrefix, shopID);
            }

            List<RaldalinProductRelations> product_list = new List<RaldalinProductRelations>();

            return db.GetDataTable(sql).ToEntitiyList<RaldalinProductRelations>();
        }



        /// <summary>
        /// 转换一个结果集为Ptype条码规格单位映射
        /// </summary>
        /// <param name="db"></param>
        /// <param name="queryParam"></param>
        /// <returns></returns>
        public override PtypeQuery GetProductByEcshopSkuIds(IDataBase db, QueryPtypeParam queryParam)
        {
            // Returns null for a null or empty SKU list. Otherwise it runs two statements in one
            // batch. The first maps each linked material to its shop SKU ID, product ID and first
            // barcode. The second gives units, secondary unit with its coefficient, prices and
            // FBarcode from t_ICItem for the same materials.
            int shopID = queryParam.shopID;
            List<string> skuIds = queryParam.skuIds;

            if (skuIds == null || skuIds.Count == 0)
            {
                return null;
            }
            string skuIds_str = skuIds.ToJoinSqlString();

            // The first statement's where clause repeats the join tests, so its left join keeps
            // only materials that this shop has linked to one of the SKU IDs.
            string sql = string.Format(@"
            select p.FNumber as ptypeid,p.FItemId as prec,p.FName as pfullname,b.EcShopSkuID,b.EcShopProductID,
            (SELECT top 1 FBarCode FROM t_Barcode where FTypeID={0} and FItemID=p.FItemID) as barCode
           from 
            t_Item p
            left JOIN {1}RaldalinProductRelations b on p.FItemID=b.ErpProductID and b.shopID='{2}'
            where p.FItemClassID={3} and p.FItemID=b.ErpProductID and b.shopID='{4}' and b.EcShopSkuID in ({5});
            
           SELECT 
                p.FNumber as ptypeid,
	            p.FItemId as prec,
	            p.FUnitID as UnitID,
                (SELECT FName FROM t_MeasureUnit where FMeasureUnitID=p.FUnitID) as Unit,
	            p.FSecUnitID as SecUnitID, 
	            case 
		            when p.FSecUnitID=0 then ''
		            else (SELECT FName FROM t_MeasureUnit where FMeasureUnitID=p.FSecUnitID)
	            end	as SecUnit,
	            p.FSecCoefficient as Rate,
	            p.FOrderPrice,
	            p.FSalePrice,
	            p.FPlanPrice,
	            p.FBarcode
           FROM t_ICItem p
           where p.FItemID in (
	            select p.FItemID from t_ICItem p
	            inner join {6}RaldalinProductRelations b on p.FItemID=b.ErpProductID and b.shopID='{7}'
	            where b.EcShopSkuID in ({8})
            );", PtypeItemClassID, raldalinDataPrefix, shopID, PtypeItemClassID, shopID, skuIds_str, raldalinDataPrefix, shopID, skuIds_str);

            // The table order follows the statement order: table 0 holds the SKU mapping and table
            // 1 holds the unit and price rows.
            DataSet ds = db.GetDataSet(sql);
            return new PtypeQuery()
            {
                ptype = ds.Tables[0],
                ptypeUnits = ds.Tables[1]
            };
        }


        /// <summary>
        /// Returns the distinct shop SKU IDs recorded for the shop as a list of ints.
        /// </summary>
        public override List<int> GetAllEcShopSkuId(IDataBase db, int shopId)
        {
            string tableName = raldalinRelationsTableName;
            #region 判断是否存在RaldalinProductRelationsDetail
            //先判断是否存在RaldalinProductRelationsDetail
            string sql_select;
            // When RaldalinProductRelationsDetail exists, SKU ids are read from it instead of the
            // relations table.
            sql_select = string.Format(@"SELECT 1 WHERE OBJECT_ID('{0}RaldalinProductRelationsDetail', 'U') IS NOT NULL", raldalinDataPrefix);
            // OBJECT_ID with type 'U' is non-null only when a user table of that name exists, so
            // the select returns a row only in that case.
            if (db.GetBoolean(sql_select))
            {
                tableName = raldalinDataPrefix + "RaldalinProductRelationsDetail";
            }
            #endregion
            sql_select = string.Format("select distinct EcShopSkuID from {0} where shopId={1};", tableName, shopId);
            return db.GetDataTable(sql_select).ToIntList();
        }


        /// <summary>
        /// 根据商品线ID逻辑删除商品或规格关联关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="skuIdList">要删除的商品线ID集合 </param>
        /// <returns></returns>
        public override bool LogicDeleteRaldalinProductRelationByEcShopSkuId(IDataBase db, int shopId, List<int> skuIdList)
        {
            // Returns false without updating anything when the list is null, empty, or holds only
            // zeros.
            if (skuIdList == null || !skuIdList.Any())
            {
                return false;
            }
            var result = false;

            // Zeros are removed from the caller's own list in place. Distinct then produces a new
            // list, and the later steps use that list.
            skuIdList.RemoveAll(i => i == 0);
            skuIdList = skuIdList.Distinct().ToList();
            if (!skuIdList.Any())
            {
                return false;
            }

            //先重置所有的IsEcDelete状态为0
            _resetAllIsEcDeleteRaldalinProductRelation(db, shopId);

            //由于IN (sql)，sql参数不能超过1000，所以此处采用切割执行。
            if (skuIdList.Count < 100)
            {
                // Below 100 ids one UPDATE is sent.
                string sql_ex = string.Format(@"update {0}RaldalinProductRelations set IsEcDelete=1 where ShopId={1} and EcShopSkuID in ({2});", raldalinDataPrefix, shopId, skuIdList.ToJoinString(','));
                // The reset runs first, so after this call only the listed SKUs of the shop are
                // flagged. The reset's return value is ignored, and result reflects only this
                // update.
                result = db.ExecSQL(sql_ex);
            }
            else
            {
                // Lists of 100 or more IDs are split into chunks of 100, with one UPDATE per
                // chunk, and all the chunks are sent in a single ExecSQL call. For example, 250
                // IDs give chunks of 100, 100 and 50, and the empty fourth chunk ends the loop.
                // Exactly 100 IDs give a single statement.
                StringBuilder sb_sql = new StringBuilder(1000);
                //切割sku
                int currentIndex = 1;
                int size = 100;
                while (true)
                {
                    List<int> pageList = skuIdList.Skip((currentIndex - 1) * size).Take(size)?.ToList();
                    if (pageList == null || !pageList.Any())
                    {
                        break;
                    }
                    sb_sql.Append(string.Format(@"update {0}RaldalinProductRelations set IsEcDelete=1 where ShopId={1} and EcShopSkuID in ({2});", raldalinDataPrefix, shopId, pageList.ToJoinString(',')));
                    currentIndex++;
                }
                result = db.ExecSQL(sb_sql.ToString());
            }
            return result;
        }

        /// <summary>
        /// Clears the IsEcDelete flags for a shop without setting any new ones.
        /// </summary>
        public override bool ResetAllIsEcDeleteRaldalinProductRelation(IDataBase db, int shopId)
        {
            return _resetAllIsEcDeleteRaldalinProductRelation(db, shopId);
        }

        /// <summary>
        /// Touches only rows currently flagged as 1 for this shop and returns the ExecSQL result.
        /// </summary>
        private bool _resetAllIsEcDeleteRaldalinProductRelation(IDataBase db, int shopId)
        {
            string sql_ex;
            sql_ex = string.Format(@"update {0}RaldalinProductRelations set IsEcDelete=0 where ShopId={1} and IsEcDelete=1;", raldalinDataPrefix, shopId);
            return db.ExecSQL(sql_ex);
        }
    }
}

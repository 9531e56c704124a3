/*
 * Reads products from the ERP table 商品信息 and compares them with the per-shop
 * RaldalinProductRelations and RaldalinProductFail rows. From that it finds products that are new,
 * changed, share a 编号 or previously failed, and it serves paged lookups of linked and unlinked
 * products. It builds two kinds of query. One-shot SQL strings are formatted with the shop ID and
 * an optional top clause and run through GetEntityList, GetDataSet or GetDataTable. Paged queries
 * are assembled on the IDataBase object passed in, through PageSize, AddSelect, AddFilter,
 * AddInParam and ColumnNames, and then run in a single GetResultToTable call. Price level keys 0
 * to 5 are cached lazily in two dictionaries.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.CustomField;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.BelvaLix.Base
{
    /// <summary>
    /// ERP adapter for the product table 商品信息, keyed by _id and matched to store products through
    /// RaldalinProductRelations rows scoped by shop ID.
    /// </summary>
    public class Product : Interface.IProduct
    {
        /// <summary>
        /// Stays null until the PriceFiledList getter first runs, which fills it once for the life
        /// of the instance.
        /// </summary>
        private Dictionary<int, string> _priceFileList;
        /// <summary>
        /// 获取新增的商品，根据数据库的结构查询出不一样的记录
        /// </summary>
        /// <param name="db">数据库扩展对象</param>
        /// <param name="raldalinConfig">代码配置实体</param>
        /// <param name="shopID">店铺ID</param>
        /// <param name="top">条数</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {

            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            // Placeholder {0} is the shop ID and {1} the optional top clause. A product qualifies
            // only if no other row shares its 编号, it has no relation row for this shop, and it has
            // no failure row with state 1 for this shop. Prices come back as 0.00 and Reason as
            // '1'.
            string sql = @"select {1} 
            p._id as ErpProductID,
            p.编号 as ErpProductNo,
            p.名称 as ErpProductName,
            p.条形码 as barCode,
            0.00 as MktPrice,
            0.00 as Price,
            0.00 as CostPrice,
            p.单位名称 as Unit,
            '' as bigunit1,
            1.0 as UnitRate1,
            '' as bigunit2,
            '' as UnitRate2,
            '1' as Reason
            from 商品信息 p 
            where
            NOT Exists(select _id from 商品信息 p1 where p1.编号=p.编号 and p1._id!=p._id )
            and NOT Exists( select Id from RaldalinProductRelations qp where qp.ErpProductID=p._id and qp.shopID={0} )
            and NOT Exists( select Id from RaldalinProductFail qpf where qpf.ErpProductID=p._id and qpf.shopID={0} and qpf.state=1 ) ";
            string top1 = "";
            // A top of 0 means no limit, so top1 stays empty and every qualifying row is returned;
            // top 50 gives 'select top 50 p._id as ErpProductID ...'.
            if (top != 0)
            {
                top1 = "top " + top.ToString();
            }

            return db.GetEntityList<RaldalinProductRelations>(string.Format(sql, shopID, top1));
        }

        /// <summary>
        /// The body is empty, so relation rows are never removed here.
        /// </summary>
        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            
        }

        #region 获取当前价格等级名称，做为ERP对照异常消息提示用
        /// <summary>
        /// 网店后台价格类型
        /// 
        /// 从0起
        /// </summary>
        public Dictionary<int, string> PriceFiledList
        {
            get
            {
                // The dictionary is built on first access and reused afterwards. Keys 0 to 5 map
                // to six codes in the same index order as the 销售价 columns in PriceFieldNameList.
                if (_priceFileList == null)
                {
                    _priceFileList = new Dictionary<int, string>();
                    _priceFileList.Add(0, "xsj1");//价格1 
                    _priceFileList.Add(1, "xsj2");//价格2 
                    _priceFileList.Add(2, "xsj3");//价格3 
                    _priceFileList.Add(3, "xsj4");//价格4 
                    _priceFileList.Add(4, "xsj5");//价格5 
                    _priceFileList.Add(5, "xsj6");//价格6
                }
                return _priceFileList;
            }
        }

        /// <summary>
        /// Returns the same cached dictionary instance as PriceFiledList, not a copy made here.
        /// </summary>
        public override Dictionary<int, string> GetPriceTypeTest()
        {
            return PriceFiledList;
        }
        #endregion  end -- 获取当前价格等级名称，做为ERP对照异常消息提示用


        /// <summary>
        /// 获取价格字段对应的字典字段名称集合
        /// </summary>
        public override Dictionary<int, string> PriceFieldNameList
        {
            get
            {
                // The dictionary is cached in _priceFieldName after the first call, so every later
                // call returns that same instance; keys 0 to 5 name the columns 销售价1 to 销售价6.
                if (_priceFieldName != null)
                    return _priceFieldName;
                Dictionary<int, string> pFieldList = new Dictionary<int, string>();
                pFieldList[0] = "销售价1";
                pFieldList[1] = "销售价2";
                pFieldList[2] = "销售价3";
                pFieldList[3] = "销售价4";
                pFieldList[4] = "销售价5";
                pFieldList[5] = "销售价6";
                _priceFieldName = pFieldList;
                return _priceFieldName;
            }
        }

        /// <summary>
        /// Lists linked products for one shop page by page, with optional like filters on 编号 and
        /// 名称; rowCount receives the total that GetResultToTable reports.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            // The shop ID sits in the LEFT JOIN condition. Relation rows of other shops, and rows
            // whose product no longer exists, therefore get null p columns. The filter on p._id
            // below removes them, leaving only this shop's relations that still have a product.
            db.AddSelect("RaldalinProductRelations qp LEFT JOIN 商品信息 p on p._id=qp.ErpProductID and qp.shopID=" + shopID.ToString(), "qp.ErpProductID");
            db.AddFilter("p._id is not null");
            db.ColumnNames = "p._id as ErpProductID,p.编号 as ErpProductNo,p.名称 as ErpProductName ";
            db.AddWhereByTextBox("p.编号", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.名称", ErpProductName, QueryOperator.Like);
            int pageCount = 0;
            
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Builds one row source for each reason digit found in ReasonType, joins them with union
        /// ALL, and pages the result as derived table y. Digits are found character by character
        /// with IndexOf, so any ReasonType containing both '2' and '6' yields the changed branch
        /// and the state-1 failure branch.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            string sql = "";
            if (ReasonType.IndexOf('1') > -1)
            {
                // Reason 1, new, uses the same rules as GetAddProduct. This branch is formatted
                // immediately with all four placeholders, so it carries no braces by the time the
                // other branches' {0} is filled at AddSelect.
                sql = string.Format(@" select p._id as ErpProductID,p.编号 as ErpProductNo,p.名称 as ErpProductName,1 as Reason,'新增' as message
                                from 商品信息 p 
                                 --LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p._id and qp.shopID={0}
                                 --left join RaldalinProductFail qpf on qpf.ErpProductID=p._id and qpf.shopID={1} and qpf.state=1
                                where 
                                    NOT Exists(select _id from 商品信息 p1 where p1.编号=p.编号 and p1._id!=p._id )
                                   and NOT Exists( select Id from RaldalinProductRelations qp where qp.ErpProductID=p._id and qp.shopID={2} )
                                   and NOT Exists( select Id from RaldalinProductFail qpf where qpf.ErpProductID=p._id and qpf.shopID={3} and qpf.state=1 )
                                --and p.名称 not like '%w%'
                                 ", shopID, shopID, shopID, shopID);
            }
            if (ReasonType.IndexOf('2') > -1)
            {
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union ALL ";
                }
                // Reason 2, changed: the product has a relation for this shop, has no state-2
                // failure row, and differs in at least one compared field. isnull turns a null
                // relation field into '', so a null stored barCode against an empty 条形码 does not
                // count as a change.
                sql += @"      select p._id as ErpProductID,p.编号 as ErpProductNo,p.名称 as ErpProductName,2 as Reason,'修改' as message
                                from 商品信息 p 
                                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p._id and qp.shopID={0}
                                left join RaldalinProductFail qpf on qpf.ErpProductID=p._id and qpf.shopID={0} and qpf.state=2
                                where qp.ErpProductID=p._id  and qpf.ErpProductID is null
                                and (p.编号!=qp.ErpProductNo or p.名称!=qp.ErpProductName 
                                or p.规格!=isnull(qp.PackSpec,'') or p.剂型!=isnull(qp.MedType,'')
                                or p.条形码!=isnull(qp.barCode,'')
                                or p.通用名!=isnull(qp.GeneralName,'') or p.批准文号!=isnull(qp.ApprovalNumber,'')
                                /*or p.批准文号效期!=isnull(qp.ApprovalNumberExpire,'') */
                                or p.有效期!=isnull(qp.ExpireMonth,'') or p.厂家!=isnull(qp.Factory,'')
                                or p.剂型!=isnull(qp.MedType,'') or p.商品类别属性!=ISNULL(qp.gspattr,'') )";
            }

            if (ReasonType.IndexOf('4') > -1)
            {
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union ALL ";
                }
                // Reason 4 returns one row per 编号 used by more than one product. The _id and 名称
                // come from top 1 without ordering, so any row of that group may be shown.
                sql += @"    select 
                                (select top 1 p1._id from 商品信息 p1 where p1.编号=p.编号) as ErpProductID,
                                  p.编号 as ErpProductNo,
                                (select top 1 p1.名称 from 商品信息 p1 where p1.编号=p.编号) as ErpProductName,
                                4 as Reason,'编号重复' as message
                                from 商品信息 p 
                                 GROUP BY p.编号 HAVING count(1)>1";
            }
            if (ReasonType.IndexOf('6') > -1)
            {
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union ALL ";
                }
                // Reason 6 lists failure rows with state 1 for this shop. The LEFT JOIN keeps a
                // failure even when its product is gone, giving null product columns, and the
                // message comes from the failure row.
                sql += @" select p._id as ErpProductID,p.编号 as ErpProductNo, p.名称 as ErpProductName,6 as Reason ,qpf.message 
                                from RaldalinProductFail qpf
                                LEFT JOIN 商品信息 p on p._id=qpf.ErpProductID 
                                where qpf.ShopID={0} and qpf.state=1";
            }
            if (ReasonType.IndexOf('7') > -1)
            {
                if (!string.IsNullOrEmpty(sql))
                {
                    sql += " union ALL ";
                }
                // Reason 7 lists failure rows with state 2. Unlike reason 6, the where test on
                // p._id drops failures whose product no longer exists.
                sql += @"
                                select p._id as ErpProductID,p.编号 as ErpProductNo, p.名称 as ErpProductName,7 as Reason ,qpf.message 
                                from RaldalinProductFail qpf
                                LEFT JOIN 商品信息 p on p._id=qpf.ErpProductID 
                                where  p._id=qpf.ErpProductID and  qpf.ShopID={0} and qpf.state=2";
            }
            //分页查询的时候必须做为一个表源存在
            sql = "(" + sql + " )y";
            // Fills {0} with the shop ID in the branches for reasons 2, 6 and 7, and keys paging
            // on y.ErpProductID.
            db.AddSelect(string.Format(sql, shopID), "y.ErpProductID");
            db.AddInWhere("y.Reason", ReasonType);
            // The number and name filters are added only when a value is given; an empty box adds
            // no condition.
            if (!string.IsNullOrEmpty(ErpProductNo))
            {
                db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpProductName))
            {
            db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
            }
            int pageCount = 0;
            
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Returns a paged list of products with this shop's relation columns. RelationsType '1'
        /// keeps only linked products, '2' only unlinked ones, and any other value or a missing key
        /// keeps both. A missing dictionary key leaves its local null. rowCount and pageCount are
        /// written back into query for the caller.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, QueryPageParam query)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            string EcShopSkuNo = null;
            query.dicWhere.TryGetValue("EcShopSkuNo", out EcShopSkuNo);
            string RelationsType = null;
            query.dicWhere.TryGetValue("RelationsType", out RelationsType);

            db.PageSize = query.pageSize;
            // Unlinked products come back with null qp columns. Because the shop ID is part of the
            // join, another shop's relation does not make a product count as linked.
            db.AddSelect("商品信息 p LEFT JOIN RaldalinProductRelations qp on p._id=qp.ErpProductID and shopID=" + query.shopId.ToString(), "p._id");
            if (RelationsType == "1")
            {
                db.AddFilter("qp.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qp.ID is null");
            }
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p._id as ErpProductID,
            p.编号 as ErpProductNo,p.名称 as ErpProductName,p.厂家 as Factory,p.包装规格 as PackSpec,
            qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName";
            if (!string.IsNullOrEmpty(EcShopSkuNo))
            {
                db.AddInParam("EcShopSkuNo", EcShopSkuNo);
                // The inserted text closes and reopens the string literal, so each pattern becomes
                // '%'+@EcShopSkuNo+'%'. The keyword is bound as a parameter and matched against
                // ERP number, ERP name, SKU number and SKU name.
                db.AddFilter(string.Format("(p.编号 like '%{0}%' or p.名称 like '%{0}%' or qp.EcShopSkuNo like '%{0}%' or qp.EcShopSkuName like '%{0}%')", @"'+@EcShopSkuNo+'"));
            }
            int pageCount = 0;
            int rowCount = 0;
            list = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return list;
        }

        /// <summary>
        /// Uses the same change test as reason 2 in GetProductCanNot, with two differences.
        /// Products whose 编号 is shared by another row are skipped, and the ERP detail columns are
        /// returned for the update. {0} is the shop ID and {1} the optional top clause, handled as
        /// in GetAddProduct.
        /// </summary>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            string sql = @"
           select {1} qp.EcShopProductID,qp.EcShopSkuID,p._id as ErpProductID,
           p.编号 as ErpProductNo,
           p.名称 as ErpProductName,
           p.条形码 as barCode,0.00 as MktPrice,
           0.00 as Price,0.00 as CostPrice,
           p.单位名称 as Unit,
           '' as bigunit1,1.0 as UnitRate1,'' as bigunit2,
           '' as UnitRate2,p.通用名 as GeneralName,p.批准文号 as ApprovalNumber,
           p.批准文号效期 as ApprovalNumberExpire,
           p.规格 as PackSpec,p.有效期 as ExpireMonth,p.厂家 as Factory,
           p.商品类别属性 as GSPAttr,p.剂型 as MedType,'2' as Reason
            from 商品信息 p 
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p._id and qp.shopID={0}
            left join RaldalinProductFail qpf on qpf.ErpProductID=p._id and qpf.shopID={0} and qpf.state=2
           
            where  qp.ErpProductID=p._id  and qpf.ErpProductID is null
                and 
                (
                p.编号!=qp.ErpProductNo 
                or p.名称!=qp.ErpProductName 
                or p.规格!=isnull(qp.PackSpec,'') 
				or p.剂型!=isnull(qp.MedType,'') 
				
				or p.条形码!=isnull(qp.barCode,'')
                or p.通用名!=isnull(qp.GeneralName,'') 
				
				or p.批准文号!=isnull(qp.ApprovalNumber,'')
                or p.有效期!=isnull(qp.ExpireMonth,'') 
                
                or p.厂家!=isnull(qp.Factory,'') 
                or p.商品类别属性!=isnull(qp.GSPAttr,'')
                ) 
                AND NOT Exists(select _id from 商品信息 p1 where p1.编号=p.编号 and p1._id!=p._id )
               ";
            string top1 = "";
            if (top != 0)
            {
                top1 = "top " + top.ToString();
            }

            return db.GetEntityList<RaldalinProductRelations>(string.Format(sql, shopID, top1));
        }

        /// <summary>
        /// 通过电商平台SKUID查询ERP商品相应表字段
        /// </summary>
        /// <param name="db"></param>
        /// <param name="queryParam"></param>
        /// <returns></returns>
        public override Model.QueryResult.PtypeQuery GetProductByEcshopSkuIds(IDataBase db, Model.QueryParam.QueryPtypeParam queryParam)
        {
            int shopID = queryParam.shopID;
            List<string> skuIds = queryParam.skuIds;
            // A null or empty SKU list returns null rather than an empty table.
            if (skuIds == null || skuIds.Count == 0)
            {
                return null;
            }
            // ToJoinSqlString produces the text placed inside in (...) below.
            var skuIdValues = skuIds.ToJoinSqlString();
            // Both ptypeid and prec carry the product _id. The where clause repeats the join
            // condition, so only products linked to one of the given SKUs for this shop come back.
            string sql = string.Format(@"
            select a._id as ptypeid,a._id as prec,a.名称 as pfullname,b.EcShopSkuID,b.EcShopProductID
           from 
            商品信息 a
            left JOIN RaldalinProductRelations b on a._id=b.ErpProductID and b.shopID='{0}'
            where a._id=b.ErpProductID and b.shopID='{1}' and b.EcShopSkuID in ({2});
           ", shopID, shopID, skuIdValues);
            var ds = db.GetDataSet(sql);

            // Only the first table of the data set is returned.
            return new Model.QueryResult.PtypeQuery()
            {
                ptype = ds.Tables[0],
            };
        }

        /// <summary>
        /// Finds products whose 编号 equals ecShopSkuNo exactly, with this shop's relation columns
        /// when a relation exists. Only page 1 with a size of 10 is read, so at most ten rows come
        /// back, and no counts are returned.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();

            db.PageSize = 10;
            db.AddSelect("商品信息 p LEFT JOIN RaldalinProductRelations qp on p._id=qp.ErpProductID and shopID=" + shopId.ToString(), "p._id");
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,p._id as ErpProductID,
            p.编号 as ErpProductNo,p.名称 as ErpProductName,p.厂家 as Factory,p.包装规格 as PackSpec,
            qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName";

            db.AddInParam("EcShopSkuNo", ecShopSkuNo);
            db.AddFilter(string.Format("p.编号=@EcShopSkuNo"));
            int pageCount = 0;
            int rowCount = 0;
            list = db.GetResultToTable(1, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
            return list;
        }
        /// <summary>
        /// 获取已经关系的订单,或者是未关联的订单
        /// </summary>
        /// <param name="EcShopSkuNo"></param>
        /// <param name="RelationsType">1是已经关联，2是未关联</param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(
            IDataBase db,
            string EcShopSkuNo,
            string RelationsType,
            int shopID,
            int pageCurrent,
            int pageSize,
            out int rowCount)
        {
            // Packs the arguments into the dicWhere keys that the QueryPageParam overload reads,
            // and that overload does the work. rowCount is copied out of query after the call
            // fills it.
            Dictionary<string, string> dic = new Dictionary<string, string>();

            dic.Add("EcShopSkuNo", EcShopSkuNo);
            dic.Add("RelationsType", RelationsType);
            var query = new QueryPageParam
            {
                shopId = shopID,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dic,
            };
            var list = GetRaldalinProductRelations(db, query);
            rowCount = query.rowCount;
            return list;
        }

        #region 价格同步状态查询
        /// <summary>
        /// 获取商品价格同步状态
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        public override List<RaldalinProductCustomFieldLog> GetProductCustomFieldLogList(IDataBase db, QueryPageParam query)
        {
            // Collects extra conditions that are appended after the fixed where qp.ShopId=@ShopId.
            StringBuilder sbWhere = new StringBuilder();
            string keyWord;
            if (query.dicWhere.TryGetValue("keyword", out keyWord))
            {
                if (!string.IsNullOrWhiteSpace(keyWord))
                {
                    // The ERP number must match exactly, while the name only has to contain the
                    // keyword; keyword A1 matches number A1 or any name containing A1.
                    sbWhere.Append(" and (qp.ErpProductNo=@ErpProductNo or qp.ErpProductName like @ErpProductName)");
                    db.AddInParam("ErpProductNo", keyWord);
                    db.AddInParam("ErpProductName", "%" + keyWord + "%");
                }
            }
            string selectType;
            if (query.dicWhere.TryGetValue("selectType", out selectType))
            {
                if (!string.IsNullOrWhiteSpace(selectType))
                {
                    // '1' keeps relations that have a log row and '2' those without one; any other
                    // value adds nothing.
                    switch (selectType)
                    {
                        //已推送
                        case "1":
                            {
                                sbWhere.Append(" and qpcf.Id is not null");
                                break;
                            }
                        //未推送
                        case "2":
                            {
                                sbWhere.Append(" and qpcf.Id is null");
                                break;
                            }
                    }
                }
            }

            string syncState;
            if (query.dicWhere.TryGetValue("syncState", out syncState))
            {
                if (!string.IsNullOrWhiteSpace(syncState))
                {
                    // A syncState of 0 means no log row at all, while any other number must equal
                    // the stored SyncState. These conditions are appended alongside any selectType
                    // condition, not instead of it.
                    int sstate = syncState.ToInt32IfNullOrEmpty();
                    db.AddInParam("syncState", sstate);
                    if (sstate == 0)
                    {
                        sbWhere.Append(" and qpcf.Id is null");
                    }
                    else
                    {
                        sbWhere.Append(" and qpcf.SyncState=@syncState");
                    }
                }
                else
                {
                    // A blank syncState keeps rows with no log or a SyncState other than 2; a row
                    // with state 1 stays and a row with state 2 is dropped.
                    sbWhere.Append(" and (qpcf.Id is null or qpcf.SyncState<>2)");
                }
            }
            else
            {
                // The same default applies when the syncState key is missing altogether.
                sbWhere.Append(" and (qpcf.Id is null or qpcf.SyncState<>2)");
            }

            // The INNER JOIN drops relations whose ERP product no longer exists. The log join
            // matches on both product and shop, reusing the @ShopId parameter.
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
                            INNER JOIN [商品信息] p on p._id = qp.ErpProductId
                            LEFT JOIN [RaldalinProductCustomFieldLog] qpcf on qpcf.ErpProductId=qp.ErpProductID and qpcf.ShopId=@ShopId
                            where qp.ShopId=@ShopId
            {0}", sbWhere);

            db.AddInParam("ShopId", query.shopId);
            int rowCount = 0;
            int pageCount = 0;
            db.PageSize = query.pageSize;
            // The query is wrapped as derived table y so paging has a single row source, keyed on
            // y.Id.
            db.AddSelect("(" + sql + ")y", "y.Id");
            List<RaldalinProductCustomFieldLog> list = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductCustomFieldLog>();
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return list;
        }

        /// <summary>
        /// 获取ERP自定义字段
        /// </summary>
        /// <param name="productIdList"></param>
        /// <returns></returns>
        public override List<ERPCustomField> GetERPCustomFieldList(IDataBase db, List<string> productIdList, int shopId)
        {
            // A null or empty list returns null.
            if (productIdList == null || !productIdList.Any())
            {
                return null;
            }

            // IDs are parsed to integers and deduplicated before joining, so "5","3","5" puts 5
            // and 3 into the list once each.
            var productIds = productIdList.Select(i => i.ToInt32IfNullOrEmpty()).ToList().Distinct();
            string queryProductIds = string.Join(",", productIds);
            db.AddInParam("ProductIds", queryProductIds);
            // The ID list is written straight into in({0}), and the ERP columns are aliased, for
            // example 规格 as Standard and 厂家 as Factory.
            string sql = string.Format(@"select 
                                p._id as ErpProductId,
                                p.[化学名] as ChymistryName,
                                p.[规格] as Standard,
                                p.[剂型] as [Type],
                                p.[批准文号] as PermitNo,
                                p.[批准文号效期] as PermitNoPeriod,
                                p.[包装规格] as D_Std,
                                p.[有效期] as UsefulLifeMonth,
                                p.[厂家] as Factory,
                                p.[通用名] as Name,
                                p.[商品类别属性] as TypeStatus
                            from [商品信息] p
                            where p._id in({0});", queryProductIds);
            var list = db.GetDataTable(sql).ToEntitiyList<ERPCustomField>();
            return list;
        }
        #endregion

    }


}

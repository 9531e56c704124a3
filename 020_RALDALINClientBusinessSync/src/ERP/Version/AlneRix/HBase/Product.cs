/*
 * Reads ERP goods from t_base_goods_info (with its unit table) and compares them, per shop ID,
 * against the RaldalinProductRelations and RaldalinProductFail tables in the raldalin_sys_data
 * schema. From that comparison it finds goods to add, goods whose number, name or barcode changed,
 * relations whose goods are gone, and earlier sync failures. Some methods build a full SQL string
 * and run it at once through GetEntityList or GetDataSet. Others set up the query builder held on
 * the IDataBase object (PageSize, AddSelect, AddFilter, ColumnNames, parameters) and then call
 * GetResultToTable for one page, so every builder call must come before that final call. Several
 * overrides return empty results, and all price columns are the constant 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.AlneRix.HBase
{
    public class Product : IProduct
    {
        #region[ 方法 ]

        #region[ GetRaldalinProduct-获取钱常天商品 ]

        /// <summary>
        /// Returns ERP goods that have no relation row for this shop and no failure row in state 1,
        /// tagged with Reason '1'.
        /// </summary>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            string where = "";
            // A nonzero top caps the row count: top = 50 appends " limit 50", while top = 0 leaves
            // the query unlimited.
            if (top != 0)
            {
                where = " limit " + top.ToString();
            }
            // The goods id fills both ErpProductID and ErpProductNo. Each LEFT JOIN paired with an
            // IS NULL test keeps only goods that have no matching row in that table.
            string strSqlCmd = string.Format(@"select   p.id as ErpProductID,p.id as ErpProductNo,p.name as ErpProductName,p.barcode as barCode,model package,
                m.`name` as unit,0 as MktPrice,0 as Price,0 as CostPrice,'1' as Reason
                from t_base_goods_info p 
                LEFT JOIN `t_base_goods_meteringunit` `m`  ON (`p`.`mainunit` = `m`.`id`)
                left join {0}RaldalinProductFail qpf on qpf.ErpProductID=p.id and qpf.shopID={1} and qpf.state=1
                LEFT JOIN {2}RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={3}
                where  qp.ErpProductID is NULL  and qpf.ErpProductID is null
                {4}
                ", "raldalin_sys_data.", shopID, "raldalin_sys_data.", shopID, where);

            // The text is run exactly as formatted, and its columns are mapped by name onto
            // RaldalinProductRelations.
            return db.GetEntityList<RaldalinProductRelations>(strSqlCmd);
        }

        public override string GetDBTS(IDataBase db)
        {
            // Returns an empty string for every database.
            return "";
        }
        /// <summary>
        /// Returns an empty list whatever the shop or top value, so nothing is reported for
        /// deletion through this path.
        /// </summary>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            return list;
        }

        public override List<PtypeInfo> GetErpAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // The out count is set to 0 to match the empty list that is returned.
            rowCount = 0;
            List<PtypeInfo> list = new List<PtypeInfo>();
            return list;
        }

        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
            // Does nothing, so no relation rows are removed for the shop.
            return;
        }

        public override QueryListResult<PtypeInfo> GetErpProductSpecList(IDataBase db, QueryPageParam param)
        {
            // Returns a new, empty result object without querying.
            return new QueryListResult<PtypeInfo>();
        }

        public override List<RaldalinProductRelations> GetErpProductSpecResultListByPrec(IDataBase db, int shopID, int prec, bool haveSetRelation = false)
        {
            // Returns an empty list whatever the prec and haveSetRelation values.
            return new List<RaldalinProductRelations>();            
        }

        public override List<PtypeInfo> GetErpUnAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // The out count is set to 0 to match the empty list that is returned.
            rowCount = 0;
            List<PtypeInfo> list = new List<PtypeInfo>();
            return list;
        }


        public override Dictionary<int, string> GetPriceTypeTest()
        {
            // Returns an empty dictionary, so there are no price types to choose from.
            Dictionary<int, string> pTypeDict = new Dictionary<int, string>();
            return pTypeDict;
        }

        /// <summary>
        /// Lists, one page at a time, the goods that already have a relation row for this shop.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            // The shop test sits in the join condition, so relation rows from other shops get a
            // null p. The filter that follows then drops those rows, together with relations whose
            // goods no longer exist.
            db.AddSelect(string.Format(@"{0}RaldalinProductRelations qp 
                        LEFT JOIN t_base_goods_info p on p.id=qp.ErpProductID and qp.shopID={1}", "raldalin_sys_data.", shopID), "qp.ErpProductID");
            db.AddFilter("p.id=qp.ErpProductID");
            db.ColumnNames = @"p.id as ErpProductID,p.id as ErpProductNo,p.name as ErpProductName ";

            if (!string.IsNullOrEmpty(ErpProductNo))
            {
                // The product-number and product-name filters are added only when their text is
                // non-empty, using the builder's LikeRight operator on each column.
                db.AddWhereByTextBox("p.id", ErpProductNo, QueryOperator.LikeRight);
            }
            if (!string.IsNullOrEmpty(ErpProductName))
            {
                db.AddWhereByTextBox("p.name", ErpProductName, QueryOperator.LikeRight);
            }

            int pageCount;
            // Pages through the built query starting at pageCurrent, fills rowCount, and maps the
            // rows to entities.
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// ReasonType is scanned for digit codes. Each code found adds one SELECT branch, the
        /// branches are joined with UNION ALL, and the result is paged as a single derived table.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName,
            string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            int pageCount;

            string sqlWhere = "";
            // IndexOf looks for single characters, so a ReasonType such as "1,6" turns on branch 1
            // and branch 6.
            if (ReasonType.IndexOf('1') > -1)
            {
                // Reason 1: goods with no relation row for this shop and no state 1 failure, which
                // are still waiting to be added.
                sqlWhere = string.Format(@"
                            select p.id as ErpProductID,p.id as ErpProductNo,p.name as ErpProductName,1 as Reason,'新增' as message
                            from t_base_goods_info p 
                            LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={1}
                            left join {2}RaldalinProductFail qpf on qpf.ErpProductID=p.id and qpf.shopID={3}  and qpf.state=1
                            where qp.ErpProductID is NULL  and qpf.ErpProductID is null
                          
                   ", "raldalin_sys_data.", shopID, "raldalin_sys_data.", shopID);
            }
            if (ReasonType.IndexOf('2') > -1)
            {
                // " union ALL " is placed only between branches, so the first branch found starts
                // the text without it.
                if (!string.IsNullOrEmpty(sqlWhere))
                {
                    sqlWhere += " union ALL ";
                }
                // Reason 2: goods that already have a relation row but whose id, name or barcode
                // differ from the stored values, and that have no state 2 failure. IFNULL makes a
                // stored null barcode compare as an empty string.
                sqlWhere += string.Format(@"
                            select p.id as ErpProductID,p.id as ErpProductNo,p.name as ErpProductName,2 as Reason,'修改' as message
                            from t_base_goods_info p 
                            LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={1}
                            left join {2}RaldalinProductFail qpf on qpf.ErpProductID=p.id and qpf.shopID={3}  and qpf.state=2
                             where  qp.ErpProductID is not NULL  and qpf.ErpProductID is null
                            and (p.id!=qp.ErpProductNo or p.name!=qp.ErpProductName or p.barcode!=IFNULL(qp.barcode,''))
                          ", "raldalin_sys_data.", shopID, "raldalin_sys_data.", shopID);
            }
            if (ReasonType.IndexOf('3') > -1)
            {
                if (!string.IsNullOrEmpty(sqlWhere))
                {
                    sqlWhere += " union ALL ";
                }
                // Reason 3: relation rows whose goods no longer exist. The shop is repeated in
                // WHERE because the join condition alone does not filter qp, and the number and
                // name come from the relation row because p is null.
                sqlWhere += string.Format(@"
                    select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                   from {0}RaldalinProductRelations qp 
                LEFT JOIN t_base_goods_info p on qp.ErpProductID = p.id and qp.shopID ={1}
                left join {2}raldalinProductFail qpf on qpf.ErpProductID = qp.ErpproductID and qpf.shopID ={3} and qpf.state = 3
                where p.id is NULL and qpf.ErpProductID is null and qp.shopID ={4}
                ", "raldalin_sys_data.", shopID, "raldalin_sys_data.", shopID, shopID);
            }
            if (ReasonType.IndexOf('6') > -1)
            {
                if (!string.IsNullOrEmpty(sqlWhere))
                {
                    sqlWhere += " union ALL ";
                }
                // Reason 6: failure rows in state 1 for this shop, carrying the stored failure
                // message.
                sqlWhere += string.Format(@"  select p.id as ErpProductID,p.id as ErpProductNo, p.name as ErpProductName,6 as Reason ,qpf.message 
                            from {0}RaldalinProductFail qpf
                            LEFT JOIN t_base_goods_info p on p.id=qpf.ErpProductID 
                            where qpf.ShopID={1} and qpf.state=1
                ", "raldalin_sys_data.", shopID);
            }
            if (ReasonType.IndexOf('7') > -1)
            {
                if (!string.IsNullOrEmpty(sqlWhere))
                {
                    sqlWhere += " union ALL ";
                }
                // Reason 7: failure rows in state 2 for this shop, carrying the stored failure
                // message.
                sqlWhere += string.Format(@"   select p.id as ErpProductID,p.id as ErpProductNo, p.name as ErpProductName,7 as Reason ,qpf.message 
                            from {0}RaldalinProductFail qpf
                            LEFT JOIN t_base_goods_info p on p.id=qpf.ErpProductID 
                            where qpf.ShopID={1} and qpf.state=2
                ", "raldalin_sys_data.", shopID);
            }
            if (ReasonType.IndexOf('8') > -1)
            {
                if (!string.IsNullOrEmpty(sqlWhere))
                {
                    sqlWhere += " union ALL ";
                }
                // Reason 8: failure rows in state 3, named from the relation row because the goods
                // may already be gone.
                sqlWhere += string.Format(@"   select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                            from {0}RaldalinProductFail qpf
                            LEFT JOIN {1}RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={2}
                            where qpf.ShopID={3} and qpf.state=3
                ", "raldalin_sys_data.", "raldalin_sys_data.", shopID, shopID);
            }
            // Wrapping the union as derived table y lets the key, reason, number and name filters
            // and the paging apply across all branches together.
            sqlWhere = "(" + sqlWhere + ")y";
            db.AddSelect(sqlWhere, "y.ErpProductID");
            // ReasonType is applied again as an IN filter on y.Reason over the combined rows.
            db.AddInWhere("y.Reason", ReasonType);

            if (!string.IsNullOrEmpty(ErpProductNo))
            {
                db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.LikeRight);
            }
            if (!string.IsNullOrEmpty(ErpProductName))
            {
                db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.LikeRight);
            }
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>(); ;
        }

        public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopID, string skuID, string ownerId)
        {
            return "";
        }

        /// <summary>
        /// Pages through ERP goods, each left-joined to its relation for the shop. RelationsType
        /// "1" keeps only mapped goods, "2" keeps only unmapped goods, and any other value keeps
        /// both.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db,
           string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            db.AddSelect(string.Format(@"t_base_goods_info p 
                LEFT JOIN {0}RaldalinProductRelations qp on p.id=qp.ErpProductID and qp.shopID={1}", "raldalin_sys_data.", shopID)
                , "p.id");
            if (RelationsType == "1")
            {
                db.AddFilter("qp.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qp.ID is null");
            }

            // Relation columns are null for goods that have no relation, while the ERP id and name
            // are always filled.
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,qp.IsEcDelete,
                p.id as ErpProductID,p.id as ErpProductNo,p.name as ErpProductName,
                qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName, 
                    0 as MktPrice,0 as Price,0 as CostPrice,qp.IsSpec,qp.SpecJson ";

            if (!string.IsNullOrEmpty(EcShopSkuNo))
            {

                // The single @skuNo parameter is used four times, so the keyword matches as a
                // substring in the goods id, goods name, SKU number or SKU name.
                db.AddFilter("(p.id like  CONCAT('%',@skuNo,'%') or p.name like  CONCAT('%',@skuNo,'%') or qp.EcShopSkuNo like  CONCAT('%',@skuNo,'%') or qp.EcShopSkuName like  CONCAT('%',@skuNo,'%'))");
                db.AddInParam("skuNo", EcShopSkuNo);

            }
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Looks up one ERP good whose id equals the trimmed ecShopSkuNo, together with its
        /// relation for the shop. It reads only the first page of at most 10 rows.
        /// </summary>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            int rowCount;
            int pageIndex = 1;
            db.PageSize = 10;
            db.AddSelect(string.Format(@"t_base_goods_info p LEFT JOIN {0}RaldalinProductRelations qp on p.id=qp.ErpProductID and shopID={1}", "raldalin_sys_data.", shopId), "p.id");

            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,
                p.id as ErpProductID,p.id as ErpProductNo,p.name as ErpProductName,
                qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName, 
                    0 as MktPrice,0 as Price,0 as CostPrice,qp.IsSpec,qp.SpecJson";

            db.AddFilter("p.id =@ecShopSkuNo");
            // Calling Trim on a null ecShopSkuNo throws before any query runs.
            db.AddInParam("ecShopSkuNo", ecShopSkuNo.Trim());

            int pageCount;
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// Returns goods whose id, name or barcode differ from their stored relation row and that
        /// have no state 2 failure, tagged with Reason '2'. This is the same test as reason 2 in
        /// GetProductCanNot, with unit, package and EC shop ids added.
        /// </summary>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();

            string where = "";
            // Same limit rule as GetAddProduct: top = 20 appends "limit 20", while 0 leaves the
            // query unlimited.
            if (top != 0)
            {
                where = "limit " + top.ToString();
            }

            string strSqlCmd = string.Format(@"select  qp.EcShopProductID,qp.EcShopSkuID,p.id as ErpProductID,p.id as ErpProductNo,p.name as ErpProductName,p.barcode as barCode,`model` package,
            m.name as unit,0 as MktPrice,0 as Price,0 as CostPrice,'2' as Reason
             from t_base_goods_info p 
             LEFT JOIN `t_base_goods_meteringunit` `m`  ON (`p`.`mainunit` = `m`.`id`)
             LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={1}
            left join {2}RaldalinProductFail qpf on qpf.ErpProductID=p.id and qpf.shopID={3} and qpf.state=2
        
            where  qp.ErpProductID is not NULL  and qpf.ErpProductID is null
            and (p.id!=qp.ErpProductNo or p.name!=qp.ErpProductName or p.barcode!=IFNULL(qp.barCode,''))
         {4}
           ", "raldalin_sys_data.", shopID, "raldalin_sys_data.", shopID, where);

            return db.GetEntityList<RaldalinProductRelations>(strSqlCmd);
        }
        /// <summary>
        /// 获取鸿商的货品信息
        /// </summary>
        public override PtypeQuery GetProductByEcshopSkuIds(IDataBase db, QueryPtypeParam queryParam)
        {
            // A null or empty skuIds returns null rather than an empty result, so callers must
            // check for null.
            var shopID = queryParam.shopID;
            var skuIds = queryParam.skuIds;
            if (skuIds == null || skuIds.Count == 0)
            {
                return null;
            }
            // The SKU ids are joined into the text placed inside the IN (...) clause below.
            var skuidList = skuIds.ToJoinSqlString<string>();

            PtypeQuery result = new PtypeQuery();
            // The WHERE test on a.id = b.ErpProductID keeps only goods that have a relation, so
            // the query behaves like an inner join. The goods id is returned as both ptypeid and
            // prec.
            string strSqlCmd = string.Format(@"
            select a.id as ptypeid,a.id as prec,a.name as pfullname,b.EcShopSkuID,b.EcShopProductID,a.barCode
            from 
            t_base_goods_info a
            left JOIN {0}RaldalinProductRelations b on a.id=b.ErpProductID and b.shopID='{1}'
            where a.id=b.ErpProductID and b.shopID='{2}' and b.EcShopSkuID in ({3});
            ", "raldalin_sys_data.", shopID, shopID, skuidList);

            var dataSet = db.GetDataSet(strSqlCmd);

            // Only the first table of the data set is used, placed as the ptype table.
            result.ptype = dataSet.Tables[0];
            return result;
        }

        #endregion


        #endregion
    }
}

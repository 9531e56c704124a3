/*
 * Finds ERP goods in t_base_goods_info that need to be added, updated or removed on the shop side.
 * It compares them with this shop's link rows in raldalin_sys_data.RaldalinProductRelations and
 * skips goods that already have a matching failure row in RaldalinProductFail. The batch methods
 * build one SQL string and pass it to db.GetEntityList. The paged methods first configure the
 * passed IDataBase (PageSize, AddSelect, ColumnNames, filters, parameters) and then call
 * GetResultToTable for one page, so those settings must come before that call. In the goods-driven
 * queries the goods id fills both ErpProductID and ErpProductNo, where prices appear they are
 * zero, and the other overrides return empty results or do nothing.
 */
using RALDALIN.Client.Business;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.AlneRix.Base
{
    public class Product : IProduct
    {
        /// <summary>
        ///获取新增的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="shopID"></param>
        /// <param name="top"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            List<RaldalinProductRelations> result = new List<RaldalinProductRelations>();
            string topSql = "";
            // A top of 0 leaves the query unbounded, while top = 50 appends " limit 50" after the
            // WHERE clause.
            if (top != 0)
            {
                topSql = " limit " + top;
            }
            // Each LEFT JOIN followed by IS NULL acts as an anti-join, so a good is returned only
            // when this shop has no link row for it and no add failure (state 1) for it. Goods
            // already linked, or whose add failed, are not returned again. The model column
            // becomes package and the main metering unit name becomes unit; a good without a
            // matching unit row still appears, with a null unit. Reason '1' tags each row as an
            // add.
            string sql = string.Format(@"select   p.id as ErpProductID,p.id as ErpProductNo,p.name as ErpProductName,p.barcode as barCode,model package,
                m.`name` as unit,0 as MktPrice,0 as Price,0 as CostPrice,'1' as Reason
                from t_base_goods_info p 
                LEFT JOIN `t_base_goods_meteringunit` `m`  ON (`p`.`mainunit` = `m`.`id`)
                left join {0}RaldalinProductFail qpf on qpf.ErpProductID=p.id and qpf.shopID={1} and qpf.state=1
                LEFT JOIN {2}RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={3}
                where  qp.ErpProductID is NULL  and qpf.ErpProductID is null
                {4}
                ", "raldalin_sys_data.", shopID, "raldalin_sys_data.", shopID, topSql);
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }

        public override string GetDBTS(IDataBase db)
        {
           
            return "";

        }
        /// <summary>
        /// 获取需要删除的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="top"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetDeleteProduct(IDataBase db, int shopID, int top = 0)
        {
            return new List<RaldalinProductRelations>();
        }

        /// <summary>
        /// #分析款式获取
        /// </summary>
        /// <param name="db"></param>
        /// <param name="keyword"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<PtypeInfo> GetErpAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            return new List<PtypeInfo>();
        }

        public override void GetErpDeleteRaldalinProductRelations(IDataBase db, int shopId)
        {
        }
        /// <summary>
        /// 获取商品的商品spe
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override QueryListResult<PtypeInfo> GetErpProductSpecList(IDataBase db, QueryPageParam param)
        {
            return new QueryListResult<PtypeInfo>();
        }
        /// <summary>
        /// #分析款式获取
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="prec"></param>
        /// <param name="haveSetRelation"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetErpProductSpecResultListByPrec(IDataBase db, int shopID, int prec, bool haveSetRelation = false)
        {
            return new List<RaldalinProductRelations>();
        }
        /// <summary>
        /// #分析款式获取
        /// </summary>
        /// <param name="db"></param>
        /// <param name="keyword"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<PtypeInfo> GetErpUnAnalysisSpec(IDataBase db, string keyword, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            return new List<PtypeInfo>();
        }
        public override Dictionary<int, string> GetPriceTypeTest()
        {
            Dictionary<int, string> dict = new Dictionary<int, string>();
            return dict;
        }
        /// <summary>
        /// 已匹配-分页获取商品关联（erp存在，对商城已匹配成功）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ErpProductNo"></param>
        /// <param name="ErpProductName"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductCan(IDataBase db, string ErpProductNo, string ErpProductName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> result = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            // The link table drives this join and shopID sits in its ON clause, so link rows of
            // other shops survive with null goods columns. The filter added next removes them,
            // because p.id = qp.ErpProductID is not true when p is null. The result is this shop's
            // links whose ERP good still exists.
            db.AddSelect(@"raldalin_sys_data.RaldalinProductRelations qp 
                        LEFT JOIN t_base_goods_info p on p.id=qp.ErpProductID and qp.shopID=" + shopID, "qp.ErpProductID");
            db.AddFilter("p.id=qp.ErpProductID");

            db.ColumnNames = "p.id as ErpProductID,p.id as ErpProductNo,p.name as ErpProductName ";

            // Null or empty search text adds no condition; given text is matched with the Like
            // operator against the goods id here and the goods name below.
            if (!string.IsNullOrEmpty(ErpProductNo))
            {
                db.AddWhereByTextBox("p.id", ErpProductNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpProductName))
            {
                db.AddWhereByTextBox("p.name", ErpProductName, QueryOperator.Like);
            }
            int execCount;
            // rowCount receives the total number of matching rows across all pages, which the
            // caller uses for paging.
            return db.GetResultToTable(pageCurrent, out rowCount, out execCount).ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// 未匹配-分页获取商品关联（erp存在，对商城已匹配失败）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="ErpProductNo"></param>
        /// <param name="ErpProductName"></param>
        /// <param name="ReasonType"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> result = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            int execCount;
            string SQL_Add = "";
            // ReasonType is searched for single digits, and each digit adds one branch to a UNION
            // ALL: 1 pending adds, 2 pending updates, 3 links whose good is gone, and 6, 7 and 8
            // recorded add, update and delete failures. For example, a ReasonType holding 1 and 3
            // yields the add branch, then " union ALL ", then the delete branch. A null ReasonType
            // throws NullReferenceException at this first IndexOf.
            if (ReasonType.IndexOf('1') > -1)
            {
                // Same selection as GetAddProduct: goods with neither a link for this shop nor a
                // state-1 failure.
                SQL_Add = string.Format(@"
                            select p.id as ErpProductID,p.id as ErpProductNo,p.name as ErpProductName,1 as Reason,'新增' as message
                            from t_base_goods_info p 
                            LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={1}
                            left join {2}RaldalinProductFail qpf on qpf.ErpProductID=p.id and qpf.shopID={3}  and qpf.state=1
                            where qp.ErpProductID is NULL  and qpf.ErpProductID is null
                          
                   ", "raldalin_sys_data.", shopID, "raldalin_sys_data.", shopID);
            }
            if (ReasonType.IndexOf('2') > -1)
            {
                // The separator is added only when an earlier branch already produced SQL, so the
                // combined text never starts with UNION ALL.
                if (!string.IsNullOrEmpty(SQL_Add))
                {
                    SQL_Add += " union ALL ";
                }
                // Returns linked goods whose current id, name or barcode differs from the stored
                // link values and that have no state-2 failure. A null stored barcode is compared
                // as an empty string, so a good with an empty barcode and a null stored one is not
                // reported.
                SQL_Add += string.Format(@"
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
                if (!string.IsNullOrEmpty(SQL_Add))
                {
                    SQL_Add += " union ALL ";
                }
                // Returns links of this shop whose ERP good no longer exists and that have no
                // state-3 failure, taking the row values from the link because p is null. The
                // shopID test is repeated in WHERE because, in the ON clause of a LEFT JOIN, it
                // cannot drop link rows of other shops.
                SQL_Add += string.Format(@"
                    select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,3 as Reason,'删除' as message
                   from {0}RaldalinProductRelations qp 
                LEFT JOIN t_base_goods_info p on qp.ErpProductID = p.id and qp.shopID ={1}
                left join {2}raldalinProductFail qpf on qpf.ErpProductID = qp.ErpproductID and qpf.shopID ={3} and qpf.state = 3
                where p.id is NULL and qpf.ErpProductID is null and qp.shopID ={4}
                ", "raldalin_sys_data.", shopID, "raldalin_sys_data.", shopID, shopID);
            }
            if (ReasonType.IndexOf('6') > -1)
            {
                if (!string.IsNullOrEmpty(SQL_Add))
                {
                    SQL_Add += " union ALL ";
                }


                // Branches 6 and 7 list failures recorded with state 1 and state 2 and show their
                // stored message. Their goods columns come from t_base_goods_info, so a failure
                // whose good has been deleted yields a null id and name.
                SQL_Add += string.Format(@"  select p.id as ErpProductID,p.id as ErpProductNo, p.name as ErpProductName,6 as Reason ,qpf.message 
                            from {0}RaldalinProductFail qpf
                            LEFT JOIN t_base_goods_info p on p.id=qpf.ErpProductID 
                            where qpf.ShopID={1} and qpf.state=1
                ", "raldalin_sys_data.", shopID);

            }




            if (ReasonType.IndexOf('7') > -1)
            {
                if (!string.IsNullOrEmpty(SQL_Add))
                {
                    SQL_Add += " union ALL ";
                }



                SQL_Add += string.Format(@"   select p.id as ErpProductID,p.id as ErpProductNo, p.name as ErpProductName,7 as Reason ,qpf.message 
                            from {0}RaldalinProductFail qpf
                            LEFT JOIN t_base_goods_info p on p.id=qpf.ErpProductID 
                            where qpf.ShopID={1} and qpf.state=2
                ", "raldalin_sys_data.", shopID);
            }

            if (ReasonType.IndexOf('8') > -1)
            {
                if (!string.IsNullOrEmpty(SQL_Add))
                {
                    SQL_Add += " union ALL ";
                }





                // Delete failures (state 3) take their id, number and name from the link row,
                // because the ERP good may be gone; when no link row exists those columns are
                // null.
                SQL_Add += string.Format(@"   select qp.ErpProductID,qp.ErpProductNo,qp.ErpProductName,8 as Reason ,qpf.message 
                            from {0}RaldalinProductFail qpf
                            LEFT JOIN {1}RaldalinProductRelations qp on qp.ErpProductID=qpf.ErpProductID and qp.shopID={2}
                            where qpf.ShopID={3} and qpf.state=3
                ", "raldalin_sys_data.", "raldalin_sys_data.", shopID, shopID);
            }
            // Wrapping the union as derived table y lets the outer Reason, number and name filters
            // reach every branch through the shared aliases. y.ErpProductID is passed with it to
            // AddSelect.
            SQL_Add = "(" + SQL_Add + ")y";
            db.AddSelect(SQL_Add, "y.ErpProductID");
            // The same ReasonType string that chose the branches also restricts y.Reason through
            // AddInWhere.
            db.AddInWhere("y.Reason", ReasonType);
            if (!string.IsNullOrEmpty(ErpProductNo))
            {
                db.AddWhereByTextBox("y.ErpProductNo", ErpProductNo, QueryOperator.Like);
            }
            if (!string.IsNullOrEmpty(ErpProductName))
            {
                db.AddWhereByTextBox("y.ErpProductName", ErpProductName, QueryOperator.Like);
            }
            return db.GetResultToTable(pageCurrent, out rowCount, out execCount).ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// 获取主辅仓类型
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override string GetPtypeTypeIDBySkuID(IDataBase db, int shopID, string skuID, string ownerId)
        {
            string result = "";
            return result;
        }
        /// <summary>
        /// 分页获取商品关联（主商城）yctdata
        /// </summary>
        /// <param name="db"></param>
        /// <param name="EcShopSkuNo"></param>
        /// <param name="RelationsType"></param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string EcShopSkuNo, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinProductRelations> result = new List<RaldalinProductRelations>();
            db.PageSize = pageSize;
            // Goods drive this LEFT JOIN, so each ERP good appears once per matching link of this
            // shop, with null link columns when it is unlinked. RelationsType "1" keeps only
            // linked goods, "2" keeps only unlinked ones, and any other value keeps both.
            db.AddSelect(@"t_base_goods_info p 
                LEFT JOIN raldalin_sys_data.RaldalinProductRelations qp on p.id=qp.ErpProductID and qp.shopID=" + shopID, "p.id");
            if (RelationsType == "1")
            {
                db.AddFilter("qp.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qp.ID is null");
            }
            RaldalinConfig raldalinConfig = new RaldalinDal().GetRaldalinConfig(db, shopID + "");
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,qp.IsEcDelete,
                p.id as ErpProductID,p.id as ErpProductNo,p.name as ErpProductName,
                qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName, 
                    0 as MktPrice,0 as Price,0 as CostPrice,qp.IsSpec,qp.SpecJson ";
            if (!string.IsNullOrEmpty(EcShopSkuNo))
            {
                // One parameter, @skuNo, is matched as a substring against four columns: the goods
                // id and name, and the link's SKU number and name. Text found in any of them keeps
                // the row, and CONCAT adds the % wildcards on the database side.
                db.AddFilter("(p.id like  CONCAT('%',@skuNo,'%') or p.name like  CONCAT('%',@skuNo,'%') or qp.EcShopSkuNo like  CONCAT('%',@skuNo,'%') or qp.EcShopSkuName like  CONCAT('%',@skuNo,'%'))");
                db.AddInParam("skuNo", EcShopSkuNo);
            }
            int execCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out execCount).ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// 获取
        /// </summary>
        /// <param name="ecShopSkuNo">天猫SKUID</param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetRaldalinProductRelations(IDataBase db, string ecShopSkuNo, int shopId)
        {
            int execCount;
            int pageCurrent = 1;
            db.PageSize = 10;
            // Fetches at most 10 rows (page 1 at PageSize 10) of goods whose id equals the given
            // value, each with its link for shopId if one exists.
            db.AddSelect(@"t_base_goods_info p LEFT JOIN raldalin_sys_data.RaldalinProductRelations qp on p.id=qp.ErpProductID and shopID=" + shopId, "p.prec");
            db.ColumnNames = @"qp.ID,qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.EcShopSpecification,
                p.id as ErpProductID,p.id as ErpProductNo,p.name as ErpProductName,
                qp.CreateTime,qp.OwnerID,qp.OwnerNo,qp.OwnerName, 
                    0 as MktPrice,0 as Price,0 as CostPrice,qp.IsSpec,qp.SpecJson";
            db.AddFilter("p.id =@ecShopSkuNo");
            // Surrounding spaces are removed before comparison with p.id; a null ecShopSkuNo
            // throws at Trim.
            db.AddInParam("ecShopSkuNo", ecShopSkuNo.Trim());
            int rowCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out execCount).ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// 获取ERP需要更新的数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetUpdateProduct(IDataBase db, RaldalinConfig raldalinConfig, int shopID, int top = 0)
        {
            List<RaldalinProductRelations> result = new List<RaldalinProductRelations>();
            string topSql = "";
            // As in GetAddProduct, top 0 means no limit. This text has no leading space, which is
            // harmless because {4} starts on its own line of the SQL.
            if (top != 0)
            {
                topSql = "limit " + top;
            }
            // Returns linked goods whose id, name or barcode no longer match the stored link and
            // that have no state-2 failure. Each row carries the link's shop product and SKU ids,
            // pointing it at the shop item to update. Reason '2' marks updates, matching branch 2
            // of GetProductCanNot.
            string sql = string.Format(@"select  qp.EcShopProductID,qp.EcShopSkuID,p.id as ErpProductID,p.id as ErpProductNo,p.name as ErpProductName,p.barcode as barCode,`model` package,
            m.name as unit,0 as MktPrice,0 as Price,0 as CostPrice,'2' as Reason
             from t_base_goods_info p 
             LEFT JOIN `t_base_goods_meteringunit` `m`  ON (`p`.`mainunit` = `m`.`id`)
             LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID=p.id and qp.shopID={1}
            left join {2}RaldalinProductFail qpf on qpf.ErpProductID=p.id and qpf.shopID={3} and qpf.state=2
        
            where  qp.ErpProductID is not NULL  and qpf.ErpProductID is null
            and (p.id!=qp.ErpProductNo or p.name!=qp.ErpProductName or p.barcode!=IFNULL(qp.barCode,''))
         {4}
           ", "raldalin_sys_data.", shopID, "raldalin_sys_data.", shopID, topSql);
            return db.GetEntityList<RaldalinProductRelations>(sql);
        }
    }
}

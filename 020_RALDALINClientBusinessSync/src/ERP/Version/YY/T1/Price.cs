/*
 * Reads and writes the price data that links an ERP database to the shop sync tables under the
 * raldalin_sys_data.. prefix, one shop per call. Query methods build SQL text and hand it to the
 * IDataBase as a derived table with a key column, after first adding filters and parameters to
 * that same db object; GetResultToTable then pages the result. Price columns come from one of
 * three sources: the shop's stored price relations, the fixed default relations, or the PriceType
 * map. The rows GetUnSyncPreSalePrice selects carry the columns SetRaldalinProductPrice reads, and
 * SetRaldalinProductPrice inserts or updates one stored price row per call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YY.T1
{
    /// <summary>
    /// 永洋V3【优帮云3.4.9.6之前的版本】
    /// </summary>
    public class Price : IPrice
    {
        /// <summary>
        /// 预售价格映射
        /// </summary>
        private Dictionary<string, string> _preSalePriceMap;

        /// <summary>
        ///价格类型
        /// </summary>
        private Dictionary<int, string> _PriceType;

        /// <summary>
        /// 获取
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override string GetDBTS(IDataBase db)
        {
            // Ignores db and returns the local client date as yyyy-MM-dd text, so every call made
            // on the same day returns the same value.
            return DateTime.Now.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// 获取预售价列名
        /// </summary>
        /// <returns></returns>
        public override string GetPreSalePriceColName()
        {
            // Returns a fixed name with no number; the numbered columns PrePrice1 to PrePrice6
            // appear in PreSalePriceMap and in the SQL of GetUnSyncPreSalePrice.
            return "PrePrice";
        }

        /// <summary>
        /// 预售价格(2020-11-26与中间库调整相同)
        /// </summary>
        public virtual Dictionary<string, string> PreSalePriceMap
        {
            get
            {
                // Built on first read and reused by this instance afterwards. Keys are lower camel
                // case and values are ERP column names, with six entries against the five default
                // relations in DefulatErpPriceRelations.
                if (_preSalePriceMap == null)
                {
                    _preSalePriceMap = new Dictionary<string, string>
                    {
                        {"prePrice1", "PrePrice1"},
                        {"prePrice2", "PrePrice2"},
                        {"prePrice3", "PrePrice3"},
                        {"prePrice4", "PrePrice4"},
                        {"prePrice5", "PrePrice5"},
                        {"prePrice6", "PrePrice6"}
                    };
                }
                return _preSalePriceMap;
            }
        }

        /// <summary>
        ///价格类型
        /// </summary>
        protected Dictionary<int, String> PriceType
        {
            get
            {
                // Filled once per Price instance from a new Product's PriceTypeTest.
                // GetUnSyncProductPrice indexes it with the configured type numbers and pastes the
                // values in as Product column names, so a number missing from the map throws
                // KeyNotFoundException before any SQL runs.
                if (_PriceType == null)
                {
                    _PriceType = new Product().PriceTypeTest;
                }
                return _PriceType;
            }
        }

        /// <summary>
        ///  获取同步单价列表
        /// </summary>
        /// <returns></returns>
        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            //商品关联
            string sql = string.Format
                  (@"
                select a.Price as Price,b.s_Id as ErpBtypeId,b.u_name as ErpBtypeName,p.s_Id as ErpProductID,P.u_Name as ErpProductName,
                c.EcShopStoreID as storeId,d.EcShopSkuID as skuId,d.OwnerID as SkuOwnerId,
                d.EcShopProductID as ProductID,b.u_Name as storeName
                from 
                PricelogUnit a
                left join Units b on a.Unit_ID=b.s_id
                left join Product p on a.Prod_Id=p.s_id and a.Prod_DW=p.ProdDW
                left join {0}RaldalinCustomerRelations c on b.s_ID=c.ErpBtypeID and c.shopId={1}
                left join {2}RaldalinProductRelations  d on p.s_ID=d.ErpProductID and d.shopId={3}
                where  
                b.s_ID is not null and p.s_ID is not NULL
               
                and d.EcShopSkuID is not null and c.EcShopStoreID is  not null
                and a.BillDate>='{4}'


               ----同步删除
                union all

                 select -1 as Price,raldalin.ErpBtypeId,raldalin.ErpBtypeName,raldalin.ErpProductID,raldalin.ErpProductName,
                 raldalin.storeId,raldalin.SkuId,d.OwnerID as SkuOwnerId, d.EcShopProductID as ProductID,b.u_Name as storeName
                   from {5}RaldalinPriceTrace raldalin
                    left join Units b on raldalin.ErpBtypeId=b.s_id
                    left join Product p on raldalin.ErpProductID=p.s_id 
                     left join {6}RaldalinCustomerRelations c on b.s_ID=c.ErpBtypeID and c.shopId={7}
                    left join {8}RaldalinProductRelations  d on p.s_id=d.ErpProductID and d.shopId={9}
                    left join PricelogUnit a on raldalin.ErpBtypeId=a.Unit_ID and a.Prod_ID=p.s_ID and a.Prod_DW=p.ProdDW
                  where   		 
                  b.s_ID is not null and p.s_ID is not NULL
		          and d.EcShopSkuID is not null and c.EcShopStoreID is  not null 
                  and a.Price is null  and raldalin.Price!=-1 
                  and raldalin.shopId={10}  
                ", "raldalin_sys_data..", cfg.shopID, "raldalin_sys_data..", cfg.shopID, cfg.PriceTraceTime, "raldalin_sys_data..", "raldalin_sys_data..", cfg.shopID, "raldalin_sys_data..", cfg.shopID,
                   cfg.shopID);

            // The SQL above unions two parts. The first gives current prices from PricelogUnit
            // dated on or after cfg.PriceTraceTime, for customers and products that both have a
            // relation for this shop. The second gives Price -1 rows for this shop's trace entries
            // that are not already -1 and whose customer, product and unit no longer match any
            // PricelogUnit row. Both parts need the unit, the product and both relations to exist.
            int rowCount = 0;
            int pageCount = 0;

            // AddSelect wraps the union as derived table y keyed on ErpProductID, and every column
            // of y is returned; GetResultToTable uses this setup on db.
            db.ColumnNames = "*";
            db.AddSelect("(" + sql + ")y ", "y.ErpProductID");
            db.PageSize = pageSize;
            // The paging call fills rowCount and pageCount, and they are copied into the result
            // together with the requested page size.
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            var query = new QueryListResult<RaldalinPriceTrace>
            {
                list = dt.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize,
                count = rowCount,
                pagecount = pageCount
            };
            return query;
        }

        /// <summary>
        /// 客户端默认的ERP和商城映射关系（永洋V3版本）
        /// </summary>
        /// <returns></returns>
        public virtual List<RaldalinPriceRelations> DefulatErpPriceRelations()
        {
            // Five fixed relations with IDs 1 to 5 and codes PrePrice1 to PrePrice5.
            // GetRaldalinPriceRelations treats this list as the full set of candidates, so with it
            // that method returns at most five items.
            return new List<RaldalinPriceRelations>
            {
                new RaldalinPriceRelations {ErpPriceID = 1, ErpPriceCode = "PrePrice1", ErpPriceNewName = "预设售价1", ErpPriceOldName = "预设售价1"},
                new RaldalinPriceRelations {ErpPriceID = 2, ErpPriceCode = "PrePrice2", ErpPriceNewName = "预设售价2", ErpPriceOldName = "预设售价2"},
                new RaldalinPriceRelations {ErpPriceID = 3, ErpPriceCode = "PrePrice3", ErpPriceNewName = "预设售价3", ErpPriceOldName = "预设售价3"},
                new RaldalinPriceRelations {ErpPriceID = 4, ErpPriceCode = "PrePrice4", ErpPriceNewName = "预设售价4", ErpPriceOldName = "预设售价4"},
                new RaldalinPriceRelations {ErpPriceID = 5, ErpPriceCode = "PrePrice5", ErpPriceNewName = "预设售价5", ErpPriceOldName = "预设售价5"},
            };
        }

        /// <summary>
        /// 商品价格项关联
        /// </summary>
        /// <param name="keyWord"></param>
        /// <param name="RelationsType">类型</param>
        /// <param name="shopID">店铺ID</param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinPriceRelations> GetRaldalinPriceRelations(IDataBase db, string keyWord, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            var list = DefulatErpPriceRelations();

            int pageCount = 0;
            db.PageSize = pageSize;
            // Stored relations for the shop are read one page at a time. dbList below holds only
            // the requested page, so the loop matches the defaults against that page alone.
            db.AddSelect("raldalin_sys_data..RaldalinPriceRelations qp", "qp.id");
            db.AddFilter("qp.shopid =" + shopID);
            db.ColumnNames = @"qp.ID,qp.ErpPriceID,qp.ErpPriceCode,qp.ErpPriceOldName,
qp. ErpPriceNewName,qp.EcshopPriceID,qp.EcshopPriceName,qp.CreateTime,qp.shopId";
            // A null keyword becomes empty, which makes the pattern '%%'. That pattern matches
            // every non-null EcshopPriceName, while rows with a null name never pass the LIKE.
            db.AddInParam("keyWord", keyWord ?? "");
            db.AddFilter("qp.EcshopPriceName like '%'+@keyWord+'%'");
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            var dbList = dt.ToEntitiyList<RaldalinPriceRelations>();
            var listRaldalinPriceRelations = new List<RaldalinPriceRelations>();

            // Type 1 keeps only defaults that have a stored match and returns the stored row. Type
            // 2 keeps only defaults with no stored match. Any other type returns the stored row
            // when one exists and the default otherwise. Example: with stored rows for IDs 1 and
            // 3, type 1 gives two items, type 2 gives IDs 2, 4 and 5, and any other type gives
            // five. Stored rows whose ID is not among the defaults are dropped.
            foreach (RaldalinPriceRelations item in list)
            {
                // If several stored rows share an ErpPriceID, FirstOrDefault keeps only the first
                // one in page order.
                RaldalinPriceRelations model = dbList.FirstOrDefault(p => p.ErpPriceID == item.ErpPriceID);
                //映射
                if (RelationsType == "1" && model != null)
                {
                    listRaldalinPriceRelations.Add(model);
                }
                //未匹配
                else if (RelationsType == "2" && model == null)
                {
                    listRaldalinPriceRelations.Add(item);
                }
                else if (RelationsType != "1" && RelationsType != "2")
                {
                    listRaldalinPriceRelations.Add(model == null ? item : model);
                }
            }

            rowCount = 1;
            pageCount = listRaldalinPriceRelations.Count;
            return listRaldalinPriceRelations;
        }

        /// <summary>
        /// 同步价格信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dr"></param>
        /// <returns></returns>
        public override bool SetRaldalinProductPrice(IDataBase db, DataRow dr)
        {
            // Returns false without writing when the shop has no price relations, because there
            // would be no price columns to set.
            RaldalinDal bll = new RaldalinDal();
            var dbList = bll.GetPriceRelations(db, dr["shopID"].ToInt32IfNull(0));
            if (dbList == null || dbList.Count == 0) return false;

            // A row whose ID converts to 0 through ToInt32IfNull(0) is inserted, and any other ID
            // updates an existing row. In GetUnSyncPreSalePrice the ID comes from a LEFT JOIN and
            // is null for products that have no stored price row yet.
            var isInsert = dr["ID"].ToInt32IfNull(0) == 0;
            string dbSet = "", dbSetValue = "";
            // Only the first priceCount relations, in list order, get a column written. The count
            // defaults to 10, and the shop's PriceCount extension config replaces it when that
            // config exists.
            int priceCount = 10;

            var extConfig =
                new RALDALIN.RaldalinDal().GetRaldalinExtConfig(db, dr["shopID"].ToInt32IfNull(0),
                    EnumIdentification.PriceCount.ToString());
            if (extConfig != null)
            {
                priceCount = extConfig.KeyValue.ToInt32IfNullOrEmpty(10);
            }
            db.AddInParam("ID", dr["ID"]);
            db.AddInParam("ProductRelationsID", dr["ProductRelationsID"]);
            db.AddInParam("ErpProductId", dr["ErpProductID"]);
            db.AddInParam("EcshopSkuId", dr["EcshopSkuId"]);
            db.AddInParam("ErpUnitId", dr["ErpUnitId"]);
            db.AddInParam("ErpUnit", dr["ErpUnit"]);
            db.AddInParam("shopId", dr["shopId"]);
            // RaldalinUpdateTime is reset to "0" on both insert and update.
            db.AddInParam("RaldalinUpdateTime", "0");

            // The lowercased ErpPriceCode of each relation serves as the column name, the DataRow
            // field and the parameter name. Example with codes PrePrice1 and PrePrice2 and
            // priceCount 10: an insert gets dbSet ",preprice1,preprice2" and dbSetValue
            // ",@preprice1,@preprice2", and an update gets
            // ",preprice1=@preprice1,preprice2=@preprice2". With priceCount 1, only preprice1 is
            // written.
            for (int i = 0, count = dbList.Count; i < count; i++)
            {
                if ((i + 1) <= priceCount)
                {
                    var erpCode = dbList[i].ErpPriceCode.ToLower();
                    // dr must hold a column for every code that is written; a missing column makes
                    // the DataRow indexer throw ArgumentException.
                    var price = dr[erpCode];
                    db.AddInParam(erpCode, price);
                    if (isInsert)
                    {
                        dbSet += "," + erpCode;
                        dbSetValue += ",@" + erpCode;
                    }
                    else
                    {
                        dbSet += string.Format(",{0}=@{0}", erpCode);
                    }
                }
            }

            string sql = "";
            // dbSet and dbSetValue start with a comma, so they follow the fixed column and value
            // lists directly.
            if (isInsert)
            {
                sql =
                    string.Format(
                        "INSERT INTO {0}RaldalinProductPrice(shopId,ProductRelationsID,ErpProductId,ErpUnitId,ErpUnit,RaldalinUpdateTime,EcshopSkuId {1}) VALUES(@shopId,@ProductRelationsID,@ErpProductId,@ErpUnitId,@ErpUnit,@RaldalinUpdateTime,@EcshopSkuId {2}); ",
                        "raldalin_sys_data..", dbSet, dbSetValue);
            }
            else
            {
                // The update finds rows by ErpProductId, ErpUnitId, shopId and EcshopSkuId, not by
                // ID, and it writes the same base fields the insert would.
                sql =
                    string.Format(
                        "update {0}RaldalinProductPrice set shopId=@shopId,ProductRelationsID=@ProductRelationsID,ErpProductId=@ErpProductId,ErpUnitId=@ErpUnitId,ErpUnit=@ErpUnit,RaldalinUpdateTime=@RaldalinUpdateTime {1} where ErpProductId=@ErpProductId and ErpUnitId=@ErpUnitId and shopId=@shopId and EcshopSkuId=@EcshopSkuId;",
                        "raldalin_sys_data..", dbSet);
            }
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 获取已同步的预售价
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override DataTable GetSyncPreSalePrice(IDataBase db, int shopID, QuerySyncPreSalePriceParam query)
        {
            // A null query returns an empty table. A shop without price relations returns null and
            // sets rowCount to 0, so callers must handle both results.
            if (query == null)
            {
                return new DataTable();
            }
            var raldalinBll = new RaldalinDal();
            var dbList = raldalinBll.GetPriceRelations(db, shopID);
            if (dbList == null || !dbList.Any())
            {
                query.rowCount = 0;
                return null;
            }
            var dbSet = "";

            // These codes feed the PriceType filter below.
            var priceCountList = new List<string>();
            for (var i = 0; i < dbList.Count; i++)
            {
                var priceRelations = dbList[i];
                // Price columns are read by code: each relation reads the stored column named
                // after its ErpPriceCode, whatever its position in the list.
                dbSet += string.Format(",{0} as {0}", priceRelations.ErpPriceCode);
                priceCountList.Add(priceRelations.ErpPriceCode);
            }

            db.PageSize = query.pageSize;
            // The join conditions are repeated on qpr columns in the filter, which also requires
            // equal EcshopSkuId. Price rows with no matching relation therefore drop out, and the
            // LEFT JOIN acts as an inner join.
            db.AddSelect(
                string.Format(
                    "{0}RaldalinProductPrice qpp LEFT JOIN {1}RaldalinProductRelations qpr on qpp.ErpProductId=qpr.ErpProductId and qpp.ProductRelationsID=qpr.ID and qpr.shopID={2} and qpp.shopId={3}",
                    "raldalin_sys_data..", "raldalin_sys_data..", shopID, shopID), "qpp.ID");
            db.AddFilter(string.Format(
                " qpp.ErpProductId=qpr.ErpProductId and qpp.EcshopSkuId=qpr.EcshopSkuId and qpr.shopID={0} and qpp.shopId={1}",
                shopID, shopID));
            // PriceType 0 adds no filter. Any other value keeps rows where at least one mapped
            // price column equals it; for example, codes PrePrice1 and PrePrice2 with PriceType 3
            // give "PrePrice1=3 OR PrePrice2=3".
            if (query.PriceType != 0)
            {
                db.AddFilter(string.Join(" OR ", priceCountList.Select(i => string.Format("{0}={1}", i, query.PriceType))));
            }
            // The column list ends with the price columns of each relation taken from dbSet, so
            // the shape of the returned table depends on the shop's relations.
            db.ColumnNames = "qpr.ErpProductID,qpr.ErpProductNo,qpr.ErpProductName,qpp.erpunit,qpp.erpunitId,qpr.EcShopSkuNo,qpr.EcShopSkuName" + dbSet;
            // Product number and name narrow the result with contains matching on the copies held
            // in the relation table.
            db.AddWhereByTextBox("qpr.ErpProductNo", query.ErpProductNo, QueryOperator.Contains);
            db.AddWhereByTextBox("qpr.ErpProductName", query.ErpProductName, QueryOperator.Contains);
            int rowCount, pageCount;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            // Page totals go back to the caller through query itself.
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt;
        }

        /// <summary>
        /// 获取未同步到零售通的预售价
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override DataTable GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, string ErpProductNo, string ErpProductName, int pageCurrent, int pageSize, out int rowCount)
        {
            // rowCount is set first so that the early null return for a shop without price
            // relations still reports zero.
            rowCount = 0;
            RaldalinDal bll = new RaldalinDal();
            var dbList = bll.GetPriceRelations(db, cfg.shopID);
            if (dbList == null || dbList.Count == 0) { return null; }

            ConvertHelper.LongToMSSqlTimeSpan(new RALDALIN.RaldalinDal().GetMaxPreSalePriceUpdateTime(db, cfg.shopID));

            string where = "";
            // Search text is bound as parameters. The clauses are appended after the format call,
            // so they land at the end of the inner WHERE.
            if (!string.IsNullOrEmpty(ErpProductNo))
            {
                db.AddInParam("ErpProductNo", ErpProductNo);
                where += " AND p.u_Code like '%'+@ErpProductNo+'%' ";
            }
            if (!string.IsNullOrEmpty(ErpProductName))
            {
                db.AddInParam("ErpProductName", ErpProductName);
                where += " AND p.u_Name like '%'+@ErpProductName+'%'";
            }
            // A product is listed when it has a relation for the shop and either has no stored
            // price row for its unit (qpp.ID is null) or has an ERP preset price that differs from
            // a stored value above -1. Example: a stored PrePrice2 of -1 is never compared, so a
            // change to the ERP PrePrice2 alone does not list the product. The unit name comes
            // from CommonInfo through ProdDW.
            string sql = string.Format(@"
                 select qpp.ID,p.s_ID as ErpProductID,qpr.ErpProductNo,qpr.ErpProductName,qpr.ID as ProductRelationsID,qpr.EcshopSkuID,qpr.shopID,
                 p.PrePrice1,p.PrePrice2,p.PrePrice3,p.PrePrice4,p.PrePrice5,p.PrePrice6,
                 u.u_Name as ErpUnit,u.s_ID as ErpUnitID 
                 from  product p
                  join CommonInfo u on p.ProdDW=u.s_ID
                 LEFT JOIN {0}RaldalinProductRelations qpr on p.s_ID=qpr.erpproductid  and qpr.shopId={1}
                 LEFT JOIN {2}RaldalinProductPrice qpp on qpp.ErpProductId=p.s_ID and p.ProdDW=qpp.ErpUnitId and qpp.shopId={3}
                 where  qpr.ErpProductID=p.s_ID 
                 and(
                    (p.PrePrice1!=qpp.PrePrice1 and qpp.PrePrice1>-1)
                    or (p.PrePrice2!=qpp.PrePrice2 and qpp.PrePrice2>-1)
                    or (p.PrePrice3!=qpp.PrePrice3 and qpp.PrePrice3>-1)
                    or (p.PrePrice4!=qpp.PrePrice4 and qpp.PrePrice4>-1)
                    or (p.PrePrice5!=qpp.PrePrice5 AND qpp.PrePrice5>-1)
                    or (p.PrePrice6!=qpp.PrePrice6 AND qpp.PrePrice6>-1)
                    or qpp.ID is null)
                 and qpr.shopId={4}
                ", "raldalin_sys_data..", cfg.shopID, "raldalin_sys_data..", cfg.shopID, cfg.shopID) + where;
            // The inner query is paged as derived table y keyed on Id, and rows are sorted
            // ascending by ERP product ID.
            db.AddSelect("(" + sql + ") y", "y.Id");
            db.SortColumnNames = "y.ErpProductID asc";
            db.PageSize = pageSize;
            int pageCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt;
        }

        /// <summary>
        /// 获取未同步至零售通的单价
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            // The dictionary filters are bound on db and returned as AND clauses, which go at the
            // end of the inner WHERE at placeholder {11}.
            string where = GetProductWhereByDcWhere(db, dicWhere);
            // Price, MktPrice and CostPrice are read from the Product columns that PriceType maps
            // for the configured types. A leaf product (s_SonCount 0) with a relation for the shop
            // is listed when it has no base price row or when any of the three values differs from
            // the stored one. Example: a mapped column holding 12 against a stored price of 10
            // lists the product.
            string sql = string.Format(@"
                select p.s_id as ErpProductID,p.u_Code as ErpProductNo,p.u_Name as ErpProductName,
                p.{0} as Price,p.{1} as MktPrice,p.{2} as CostPrice,
                0 as PriceUpdateTime,qp.EcShopProductID,qp.EcShopSkuID,qp.ShopId,
               '' as unit,0 as UnitID 
                from Product p 
                LEFT JOIN {3}RaldalinProductRelations qp on qp.ErpProductID=p.s_id and qp.shopID={4}
                LEFT join {5}raldalinProductBasePrice qbp on p.s_id=qbp.erpProductId  and qbp.shopId={6}
                 where  p.s_SonCount=0 and qp.ErpProductID=p.s_id and qp.shopID={7}
                AND (  p.{8}!=qbp.price or
                      p.{9}!=qbp.MktPrice  or
                      p.{10}!=qbp.CostPrice  
                      or qbp.id is null
                    )
                {11}
                ", PriceType[cfg.PriceType], PriceType[cfg.MktPriceType], PriceType[cfg.CostPriceType], "raldalin_sys_data..", cfg.shopID, "raldalin_sys_data..", cfg.shopID, cfg.shopID,
                 PriceType[cfg.PriceType], PriceType[cfg.MktPriceType], PriceType[cfg.CostPriceType], where);
            db.AddSelect(string.Format("({0})y", sql), "y.ErpProductID");
            // Every row has PriceUpdateTime 0, so rows are sorted on the key column to keep page
            // order stable.
            db.SortColumnNames = "y.ErpProductID asc";
            db.PageSize = pageSize;
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 获取商品价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="dicWhere"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            string where = GetProductWhereByDcWhere(db, dicWhere);
            // Rows start from the base price table. The shop test sits in the Product join, so a
            // base price row for another shop gets no product, and the WHERE, which needs a leaf
            // product with a relation for this shop, then drops it. Only this shop's rows with a
            // linked leaf product remain.
            string sql = string.Format(@"
              select  p.s_ID as ErpProductID,p.u_Code as ErpProductNo,p.u_Name as ErpProductName,
                qbp.Price,qbp.MktPrice,qbp.CostPrice,qbp.unit,qbp.unitId,qbp.remark
                from {0}raldalinProductBasePrice qbp
                left join Product p on p.s_ID=qbp.erpProductId  and qbp.shopId={1}
                LEFT JOIN {2}RaldalinProductRelations qp on qp.ErpProductID=p.s_ID and qp.shopID={3}
                where p.s_SonCount=0 and qp.ErpProductID=p.s_ID and qp.shopID={4}
                {5}
                ", "raldalin_sys_data..", cfg.shopID, "raldalin_sys_data..", cfg.shopID, cfg.shopID, where);

            // The query is paged as derived table y keyed on ErpProductID.
            db.AddSelect(string.Format("({0})y", sql), "y.ErpProductID");
            db.PageSize = pageSize;
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 按字典组装查询WHERE
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // Returns an empty string for a null or empty dictionary. Otherwise each clause starts
            // with AND, so callers must append the result after an existing WHERE condition.
            string where = "";
            if (dicWhere != null)
            {
                // A present key adds its filter even when its value is empty. An empty value gives
                // '%%', which matches every non-null code or name.
                if (dicWhere.ContainsKey("ErpProductNo"))
                {
                    db.AddInParam("ErpProductNo", dicWhere["ErpProductNo"]);
                    where += " AND p.u_Code like '%'+@ErpProductNo+'%' ";
                }
                if (dicWhere.ContainsKey("ErpProductName"))
                {
                    db.AddInParam("ErpProductName", dicWhere["ErpProductName"]);
                    where += " AND p.u_Name like '%'+@ErpProductName+'%'";
                }
                // State is filtered only when it holds non-blank text. The clause uses alias qbp,
                // so the caller's query must join raldalinProductBasePrice as qbp, which both
                // callers here do.
                if (dicWhere.ContainsKey("State") && !string.IsNullOrWhiteSpace(dicWhere["State"]))
                {
                    db.AddInParam("State", dicWhere["State"]);
                    where += " AND qbp.state = @State";
                }
            }
            return where;
        }
    }
}

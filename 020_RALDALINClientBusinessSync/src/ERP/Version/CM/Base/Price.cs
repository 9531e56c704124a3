/*
 * Reads and writes the prices linking ERP product prices to shop-side prices for one shop, using
 * SQL Server tables such as ptype, T_Jxc_PtypeUnit and the Raldalin relation and price tables.
 * Most methods first load the shop's price relations or extension config. They then register
 * parameters, filters and a FROM source on the passed IDataBase and run a paged query through
 * GetResultToTable, or call a stored procedure. Two lazily built maps join the methods:
 * PreSalePriceMap turns ERP TradePriceN columns into stored PrePriceN columns, and
 * PriceTypeFiledName turns numeric price-type settings into unit price column names. Parameters
 * and filters accumulate on the db object, so they must be added before the call that executes the
 * query.
 */
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.DA;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.Base
{
    /// <summary>
    /// Implements the CM variant of the price interface by overriding its members; every override
    /// works on the IDataBase passed in and keeps no connection of its own.
    /// </summary>
    public class Price : Interface.IPrice
    {
        /// <summary>
        /// Lazily filled by PreSalePriceMap; null until that property is first read.
        /// </summary>
        Dictionary<string, string> _preSalePriceMap;
        /// <summary>
        /// Lazily filled by PriceTypeFiledName; null until that property is first read.
        /// </summary>
        Dictionary<int, string> _priceTypeFiledName;

        /// <summary>
        /// Returns the shared prefix of the stored pre-sale price columns, which carry a numeric
        /// suffix such as PrePrice1 to PrePrice15.
        /// </summary>
        public override string GetPreSalePriceColName()
        {
            return "PrePrice";
        }

        public override string GetDBTS(IDataBase db)
        {
            string sql = "SELECT  @@DBTS";
            RaldalinDal dal = new RaldalinDal();
            return dal.ConvertToTimeSpanString(db.GetBytes(sql));
        }

        /// <summary>
        /// Maps each of the fifteen ERP trade price columns to the stored column with the same
        /// number, e.g. TradePrice7 to PrePrice7. Any other key throws KeyNotFoundException on
        /// lookup.
        /// </summary>
        public virtual Dictionary<string, string> PreSalePriceMap
        {
            get
            {
                if (_preSalePriceMap == null)
                {
                    _preSalePriceMap = new Dictionary<string, string>()
                    {
                        {"TradePrice1", "PrePrice1"},{"TradePrice2", "PrePrice2"},{"TradePrice3", "PrePrice3"},
                        {"TradePrice4", "PrePrice4"},{"TradePrice5", "PrePrice5"},{"TradePrice6", "PrePrice6"},
                        {"TradePrice7", "PrePrice7"},{"TradePrice8", "PrePrice8"},{"TradePrice9", "PrePrice9"},
                        {"TradePrice10", "PrePrice10"}, {"TradePrice11", "PrePrice11"},{"TradePrice12", "PrePrice12"},
                        {"TradePrice13", "PrePrice13"}, {"TradePrice14", "PrePrice14"},{"TradePrice15", "PrePrice15"}                
                    };
                }
                return _preSalePriceMap;
            }
        }

        #region 价格保护期跟踪
        /// <summary>
        /// Returns one page of price-protection tracking rows for the shop, from one of two stored
        /// procedures chosen by shop config.
        /// </summary>
        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            var query = new QueryListResult<RaldalinPriceTrace>()
                    {
                        pageindex = pageCurrent,
                        pagesize = pageSize
                    };

            // Both procedures receive these same four parameters, so they are registered before
            // the procedure is chosen.
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("keyword", keyword);
            db.AddInParam("pageIndex", pageCurrent);
            db.AddInParam("pageSize", pageSize);
            DataSet ds = null;

            // The source is read from the shop's extension settings; without the ccPriceTrackSync
            // entry it falls back to RaldalinUser, and only the exact value ERP switches to customer
            // agreement prices.
            string syncClass = cfg.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.ccPriceTrackSync.ToString())?.KeyValue;
            if (syncClass == null)
            {
                syncClass = PriceTrackSyncSourceEnum.RaldalinUser.ToString();
            }
            if (syncClass == PriceTrackSyncSourceEnum.ERP.ToString())
            {
                ds = db.GetDataSetByProc("Raldalin_GetCustomerAgreementPricePageList");
            }
            else
            {
                ds = db.GetDataSetByProc("Raldalin_GetPriceTrackPageList");
            }


            // With no result tables, the query is returned holding only the page index and size,
            // with list and count unset.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return query;
            }

            // Table 0 holds the page rows; the first cell of table 1 holds the total row count,
            // read as 0 when null.
            List<RaldalinPriceTrace> list = ds.Tables[0].ToEntitiyList<RaldalinPriceTrace>();
            int rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);

            query.list = list;
            query.count = rowCount;

            // Whichever procedure ran, the filled page then goes through
            // CMPriceHelper.GetTracePriceByCfg with the same db and config, and its result is
            // returned.
            query = CMPriceHelper.GetTracePriceByCfg(db, cfg, query);
            return query;
        }

        /// <summary>
        /// Returns one page of deleted price-tracking rows. It has the same parameter and result
        /// shape as GetPriceTrack, but always uses one procedure and does no config-based
        /// post-processing.
        /// </summary>
        public override QueryListResult<RaldalinPriceTrace> GetDeletePriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            var query = new QueryListResult<RaldalinPriceTrace>()
            {
                pageindex = pageCurrent,
                pagesize = pageSize
            };
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("keyword", keyword);
            db.AddInParam("pageIndex", pageCurrent);
            db.AddInParam("pageSize", pageSize);

            var ds = db.GetDataSetByProc("Raldalin_GetDeletePriceTrackPageList");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return query;
            }

            List<RaldalinPriceTrace> list = ds.Tables[0].ToEntitiyList<RaldalinPriceTrace>();
            int rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);

            query.list = list;
            query.count = rowCount;

            return query;
        }

        #endregion

        #region 批发价设置

        /// <summary>
        /// 获取ERP批发价设置列表
        /// </summary>
        public override List<RaldalinPriceRelations> GetRaldalinPriceRelations(IDataBase db, string keyWord,
                                                                        string RelationsType,
                                                                        int shopID,
                                                                        int pageCurrent, int pageSize, out int rowCount)
        {
            // This list is never filled; the method returns the mapped query result instead.
            var query = new List<RaldalinPriceRelations>();
            db.PageSize = pageSize;
            int pageCount;
            // At most this many ERP trade price columns are listed. It defaults to 10 and is
            // overridden by the shop's CMPriceNum setting; a null or empty value there also gives
            // 10.
            int topCount = 10;
            RaldalinExtConfig priceMaxConfig = new RaldalinDal().GetRaldalinExtConfig(db, shopID, EnumIdentification.CMPriceNum.ToString());
            if (priceMaxConfig != null)
            {
                topCount = priceMaxConfig.KeyValue.ToInt32IfNullOrEmpty(10);
            }
            // Takes the first topCount TradePrice columns by ColumnOrder and left-joins the shop's
            // existing relations, so unmapped columns still appear with null qp fields.
            db.AddSelect($@"(select top {topCount}  * from T_JXC_PtypePriceColumn where 
                DataField like 'TradePrice%'
                order by ColumnOrder asc) p 
                LEFT JOIN RaldalinPriceRelations qp on p.DataField=qp.ErpPriceCode and qp.shopID=" + shopID.ToString(),
                 "p.ColumnOrder"
                 );
            // RelationsType "1" keeps only mapped columns, "2" keeps only unmapped ones, and any
            // other value, including null, keeps both.
            if (RelationsType == "1")
            {
                db.AddFilter(@"qp.ID is not null");
            }
            else if(RelationsType=="2")
            {
                db.AddFilter(@"qp.ID is null");
            }
            // ErpPriceNewName falls back to the ERP FieldName when ShowName is empty or null;
            // ErpPriceID is always returned as 0.
            db.ColumnNames = @"qp.ID,0 as ErpPriceID,p.DataField as ErpPriceCode,p.FieldName as ErpPriceOldName,
            CASE when p.ShowName='' OR p.ShowName IS NULL THEN  p.FieldName ELSE p.ShowName end as ErpPriceNewName,qp.EcshopPriceID,qp.EcshopPriceName,qp.CreateTime";
            // The keyword is bound as a parameter and matched as a substring against the field
            // name, show name and shop price name.
            if (!string.IsNullOrEmpty(keyWord))
            {
                db.AddInParam("keyWord", keyWord);
                db.AddFilter(@"p.FieldName like '%'+@keyWord+'%' or p.ShowName like '%'+@keyWord+'%' or qp.EcshopPriceName like '%'+@keyWord+'%'");
            }
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinPriceRelations>();
            
        }

        /// <summary>
        /// 设置商品采购价格
        /// </summary>
        public override bool SetRaldalinProductPrice(IDataBase db, DataRow dr)
        {
            // Writes one product-unit row of pre-sale prices from the given DataRow. It inserts
            // when the row's ID is 0 or null and updates otherwise, and returns false without
            // writing when the shop has no price relations.
            RaldalinDal _bll = new RaldalinDal();
            List<RaldalinPriceRelations> relationsList = _bll.GetPriceRelations(db, dr["shopID"].ToInt32IfNull(0));
            if (relationsList == null || relationsList.Count == 0)
            {
                return false;
            }
            // Any non-zero ID means the row already exists, and the update below finds it by
            // product, unit, shop and SKU, not by ID.
            bool isInsert = dr["ID"].ToInt32IfNull(0) == 0;
            string strCol = "", strPara = "";
            int topCount = 10;
            // Uses the same CMPriceNum limit as GetRaldalinPriceRelations, defaulting to 10.
            RaldalinExtConfig priceMaxConfig = new RaldalinDal().GetRaldalinExtConfig(db, dr["shopID"].ToInt32IfNull(0), EnumIdentification.CMPriceNum.ToString());
            if (priceMaxConfig != null)
            {
                topCount = priceMaxConfig.KeyValue.ToInt32IfNullOrEmpty(10);
            }
            db.AddInParam("ID", dr["ID"]);
            db.AddInParam("ProductRelationsID", dr["ProductRelationsID"]);
            db.AddInParam("ErpProductId", dr["ErpProductID"]);
            db.AddInParam("EcshopSkuId",dr["EcshopSkuId"]);//加入EcshopSkuId导入自动按照多规格更新 @20180326
            db.AddInParam("ErpUnitId", dr["ErpUnitId"]);
            db.AddInParam("ErpUnit", dr["ErpUnit"]);
            db.AddInParam("shopId", dr["shopId"]);

            // RaldalinUpdateTime is reset to "0" on every insert or update so the row is picked up
            // again by product sync.
            db.AddInParam("RaldalinUpdateTime", "0");//触发商品同步 @20180607

            // Only the first topCount relations, in the order GetPriceRelations returns them, are
            // written; e.g. with 12 relations and a limit of 10, the last two are skipped.
            for (int i = 0, j = relationsList.Count; i < j; i++)
            {
                if (i + 1 <= topCount)
                {
                    string ErpPriceCode = relationsList[i].ErpPriceCode;
                    // Each relation's ErpPriceCode must be a PreSalePriceMap key and also a column
                    // of dr, otherwise the lookup throws.
                    string ecShopPrictCode = PreSalePriceMap[ErpPriceCode];
                    object val = dr[ErpPriceCode];
                    db.AddInParam(ecShopPrictCode, val);
                    if (isInsert)//insert操作
                    {
                        // Each fragment starts with a comma so it can follow the fixed column list
                        // directly; for TradePrice1 and TradePrice3 this builds
                        // ",PrePrice1,PrePrice3" and ",@PrePrice1,@PrePrice3".
                        strCol += "," + ecShopPrictCode + "";
                        strPara += ",@" + ecShopPrictCode + "";
                    }
                    else//update操作
                    {
                        // For the same two relations the update fragment is
                        // ",PrePrice1=@PrePrice1,PrePrice3=@PrePrice3", appended after
                        // RaldalinUpdateTime in the SET list.
                        strCol += string.Format(",{0}=@{0}", ecShopPrictCode);
                    }
                }
            }
            string strSql = "";
            if (isInsert)
            {
                strSql = string.Format("INSERT INTO [RaldalinProductPrice](shopId,[ProductRelationsID],ErpProductId,ErpUnitId,ErpUnit,RaldalinUpdateTime,EcshopSkuId {0}) VALUES(@shopId,@ProductRelationsID,@ErpProductId,@ErpUnitId,@ErpUnit,@RaldalinUpdateTime,@EcshopSkuId {1}); ", strCol, strPara);
            }
            else
            {
                strSql = string.Format("update RaldalinProductPrice set shopId=@shopId,ProductRelationsID=@ProductRelationsID,ErpProductId=@ErpProductId,ErpUnitId=@ErpUnitId,ErpUnit=@ErpUnit,RaldalinUpdateTime=@RaldalinUpdateTime {0} where ErpProductId=@ErpProductId and ErpUnitId=@ErpUnitId and shopId=@shopId and EcshopSkuId=@EcshopSkuId;", strCol);
            }
            // Returns the result of ExecSQL for the single built statement.
            return db.ExecSQL(strSql);
        }

        /// <summary>
        /// 获取未同步的销售价格
        /// </summary>
        public override DataTable GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, string ErpProductNo, string ErpProductName, int pageCurrent, int pageSize, out int rowCount)
        {
            // rowCount stays 0 when the shop has no price relations and null is returned.
            rowCount = 0;
            RaldalinDal _bll = new RaldalinDal();
            List<RaldalinPriceRelations> relationsList = _bll.GetPriceRelations(db, cfg.shopID);
            if (relationsList == null || relationsList.Count == 0)
            {
                return null;
            }
            var timestamp = _bll.GetMaxPreSalePriceUpdateTime(db, cfg.shopID).LongToMSSqlTimeSpan();

            // Optional product code and name filters are bound as parameters and appended as AND
            // clauses inside the inner query.
            string strWhere = "";
            if (!string.IsNullOrEmpty(ErpProductNo))
            {
                db.AddInParam("ErpProductNo", ErpProductNo);
                strWhere += @" AND p.usercode like '%'+@ErpProductNo+'%' ";
            }
            if (!string.IsNullOrEmpty(ErpProductName))
            {
                db.AddInParam("ErpProductName", ErpProductName);
                strWhere += @" AND p.fullname like '%'+@ErpProductName+'%'";
            }

            // Selects related products whose unit trade prices differ from the stored pre-sale
            // prices, or that have no stored price row yet. Units other than 1 must have a name. A
            // stored PrePriceN of -1 or below removes that column from the comparison: TradePrice2
            // = 12 against PrePrice2 = 10 selects the row, but PrePrice2 = -1 does not.
            string strSql = $@"
                 select qpp.ID,p.Rec as ErpProductID,qpr.ErpProductNo,qpr.ErpProductName,qpr.ID as ProductRelationsID,qpr.EcshopSkuID,qpr.EcShopSkuNo,qpr.EcShopSkuName,qpr.shopID,
                 price.TradePrice1,price.TradePrice2,price.TradePrice3,price.TradePrice4,price.TradePrice5,price.TradePrice6,price.TradePrice7,
                 price.TradePrice8,price.TradePrice9,price.TradePrice10,price.TradePrice11,price.TradePrice12,price.TradePrice13,price.TradePrice14,price.TradePrice15,
                 price.UnitName as ErpUnit,price.nUnit as ErpUnitID 
                 from  ptype p
                 inner join T_Jxc_PtypeUnit price on p.typeId=price.PtypeId
                 LEFT JOIN RaldalinProductRelations qpr on p.Rec=qpr.erpproductid  and qpr.shopId={cfg.shopID}
                 LEFT JOIN RaldalinProductPrice qpp on qpp.ErpProductId=p.rec and price.nUnit=qpp.ErpUnitId and qpp.shopId={cfg.shopID}
                 where  p.typeId=price.PtypeId and qpr.ErpProductID=p.Rec
                 and (( price.nUnit!=1 and price.UnitName!='' ) or price.nUnit=1)
                 and(
                    (price.TradePrice1!=qpp.PrePrice1 and qpp.PrePrice1>-1)
                    or (price.TradePrice2!=qpp.PrePrice2 and qpp.PrePrice2>-1)
                    or (price.TradePrice3!=qpp.PrePrice3 and qpp.PrePrice3>-1)
                    or (price.TradePrice4!=qpp.PrePrice4 and qpp.PrePrice4>-1)
                    or (price.TradePrice5!=qpp.PrePrice5 AND qpp.PrePrice5>-1)
                    or (price.TradePrice6!=qpp.PrePrice6 AND qpp.PrePrice6>-1)
                    OR (price.TradePrice7!=qpp.PrePrice7 AND qpp.PrePrice7>-1)
                    OR (price.TradePrice8!=qpp.PrePrice8 AND qpp.PrePrice8>-1)
                    OR (price.TradePrice9!=qpp.PrePrice9 AND qpp.PrePrice9>-1)
                    OR (price.TradePrice10!=qpp.PrePrice10 AND qpp.PrePrice10>-1)
                    OR (price.TradePrice11!=qpp.PrePrice11 AND qpp.PrePrice11>-1)
                    OR (price.TradePrice12!=qpp.PrePrice12 AND qpp.PrePrice12>-1)
                    OR (price.TradePrice13!=qpp.PrePrice13 AND qpp.PrePrice13>-1)
                    OR (price.TradePrice14!=qpp.PrePrice14 AND qpp.PrePrice14>-1)
                    OR (price.TradePrice15!=qpp.PrePrice15 AND qpp.PrePrice15>-1)
                    or qpp.ID is null)
                 and qpr.shopId={cfg.shopID}
                {strWhere}";
            // The inner query is wrapped as derived table y, so paging and the ErpProductID sort
            // apply to its result.
            db.AddSelect($"({strSql}) y", "y.Id");
            db.SortColumnNames = "y.ErpProductID asc";
            db.PageSize = pageSize;
            int pageCount = 0;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取已同步的销售价格
        /// </summary>
        public override DataTable GetSyncPreSalePrice(IDataBase db, int shopID, QuerySyncPreSalePriceParam query)
        {
            // A null query yields an empty table, while a shop with no relations yields null with
            // query.rowCount set to 0.
            if (query == null)
            {
                return new DataTable();
            }

            RaldalinDal _bll = new RaldalinDal();
            List<RaldalinPriceRelations> relationsList = _bll.GetPriceRelations(db, shopID);
            if (relationsList == null || !relationsList.Any())
            {
                query.rowCount = 0;
                return null;
            }
            string cols = "";
            List<string> sourcePriceCols = new List<string>();
            // Each relation reads its stored PrePriceN column under its ERP name. Relations
            // TradePrice1 and TradePrice4 give ",PrePrice1 as TradePrice1,PrePrice4 as
            // TradePrice4", so callers see ERP column names.
            for (int i = 0, j = relationsList.Count; i < j; i++)
            {
                var relation = relationsList[i];
                string ecShopPrictCode = relation.ErpPriceCode.Replace("TradePrice", "PrePrice");
                cols = cols + "," + ecShopPrictCode + " as " + relation.ErpPriceCode;
                sourcePriceCols.Add(ecShopPrictCode);
            }

            db.PageSize = query.pageSize;
            db.AddSelect($"RaldalinProductPrice qpp LEFT JOIN RaldalinProductRelations qpr on qpp.ErpProductId=qpr.ErpProductId and qpp.ProductRelationsID=qpr.ID and qpr.shopID={shopID} and qpp.shopId={shopID}", "qpp.ID");

            // Repeats the shop conditions as a filter and also requires matching SKU ids, so only
            // rows tied to a related SKU of this shop remain.
            db.AddFilter($" qpp.ErpProductId=qpr.ErpProductId and qpp.EcshopSkuId=qpr.EcshopSkuId and qpr.shopID={shopID} and qpp.shopId={shopID}");
            // A non-zero PriceType keeps rows where any mapped stored price equals that value; for
            // the relations above and PriceType -1 the filter is "PrePrice1=-1 OR PrePrice4=-1".
            if (query.PriceType != 0)
            {
                db.AddFilter(string.Join(" OR ", sourcePriceCols.Select(i => $"{i}={query.PriceType}")));
            }

            db.ColumnNames = "qpr.ErpProductID,qpr.ErpProductNo,qpr.ErpProductName,qpp.erpunit,qpp.erpunitId,qpr.EcShopSkuNo,qpr.EcShopSkuName" + cols;
            db.AddWhereByTextBox("qpr.ErpProductNo", query.ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("qpr.ErpProductName", query.ErpProductName, QueryOperator.Like);

            int pageCount;
            int rowCount;

            // Row and page counts go back to the caller through the query object, not through out
            // parameters.
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt;
        }

        #endregion

        #region 商品价格管理

        #region 报价表
        /// <summary>
        /// 获取未同步的商品价格
        /// </summary>
        public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            // Lists product units whose ERP price, market price or cost differs from the stored
            // base price for the shop, or that have no base price row yet.
            RaldalinDal _bll = new RaldalinDal();
            var timestamp = _bll.GetMaxSyncProductPriceTime(db, cfg.shopID);
            string whereStr = GetProductWhereByDcWhere(db, dicWhere);
            // Price, market and cost columns are picked through PriceTypeFiledName; e.g. PriceType
            // 3 reads pu.TradePrice1 as Price.
            string priceStr = "pu." + PriceTypeFiledName[cfg.CostPriceType];
            string costStr = priceStr + " as CostPrice,";
            string compareCost = priceStr + "!=qbp.CostPrice";
            // For average cost, the cost is read from the product table through
            // Product.PriceTypeTest and applies only to unit 1. Other units report 0 and are
            // compared only on price and market price.
            if (cfg.CostPriceType == (int)EnumBasePriceType.AveCostPrice)
            {
                var p = new Product() { CurrentShopId = cfg.shopID };
                priceStr = "p." + p.PriceTypeTest[cfg.CostPriceType];
                costStr = "case pu.nUnit when 1 then " + priceStr + " else 0 end as CostPrice,";
                compareCost = "(" + priceStr + "!=qbp.CostPrice and qbp.unitId=1)";
            }
            // Placeholders 3, 4 and 5 are all the shop id, and 6 and 7 repeat the price and market
            // columns of 0 and 1. Only non-deleted products with sonnum 0 that are related to the
            // shop are listed, for unit 1 or for a named unit 2 or 3.
            string strSql = string.Format(@"
            select p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,
                pu.{0} as Price,
                pu.{1} as MktPrice,
                {2}
                0 as PriceUpdateTime,  qp.EcShopProductID,qp.EcShopSkuID,qp.EcShopSkuNo,qp.EcShopSkuName,qp.ShopId,
                pu.UnitName as unit,pu.nUnit as UnitID 
            from T_Jxc_PtypeUnit  pu
            left join ptype p on pu.PtypeId=p.typeId
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={3}
            LEFT join raldalinProductBasePrice qbp on p.rec=qbp.erpProductId and pu.nUnit=qbp.unitId and qbp.shopId={4}
            where p.deleted=0 and p.sonnum=0 and qp.ErpProductID=p.rec and qp.shopID={5} 
            AND (( nUnit in (2,3) and UnitName!='' ) or nUnit=1)
            AND (qbp.id is null 
                or pu.{6}!=qbp.Price 
                or pu.{7}!=qbp.MKtPrice 
                or {8})
            {9}
            ", PriceTypeFiledName[cfg.PriceType], PriceTypeFiledName[cfg.MktPriceType], costStr, cfg.shopID, cfg.shopID, cfg.shopID, PriceTypeFiledName[cfg.PriceType], PriceTypeFiledName[cfg.MktPriceType], compareCost, whereStr);
            // The statement becomes derived table y; every row has PriceUpdateTime 0, which is
            // also the sort column.
            db.AddSelect($"({strSql})y", "y.ErpProductID");
            db.SortColumnNames = "y.PriceUpdateTime asc";
            db.PageSize = pageSize;
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        /// <summary>
        /// 获取报价表
        /// </summary>
        public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            // Lists the stored base prices of the shop's related, non-deleted products with sonnum
            // 0, filtered by dicWhere and paged.
            var timestamp = new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID).LongToMSSqlTimeSpan();
            string whereStr = GetProductWhereByDcWhere(db, dicWhere);
            string strSql = string.Format(@"
                    select  p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,
                    qbp.Price,qbp.MktPrice,qbp.CostPrice,qbp.unit,qbp.unitId,qbp.remark
                    from raldalinProductBasePrice qbp
                    left join ptype p on p.rec=qbp.erpProductId  and qbp.shopId={0}
                    LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={0}
                    where p.deleted=0 and p.sonnum=0 and qp.ErpProductID=p.rec and qp.shopID={0}
                    {1}
                    ", cfg.shopID, whereStr);
            db.AddSelect($"({strSql})y", "y.ErpProductID");
            db.PageSize = pageSize;
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }

        /*传入过虑条件搜索条件，生产商品的whereStr，生产的语句不含where关键字*/
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            #region 生产报价表的where查询
            // Each clause starts with AND and has no WHERE, so the result must be appended after
            // an existing condition. The parameters are bound on db here, so this must run on the
            // same db before the query executes.
            string whereStr = "";
            if (dicWhere != null)
            {
                // A present but empty product code or name still adds its clause; like '%'+''+'%'
                // then matches every non-null value.
                if (dicWhere.ContainsKey("ErpProductNo"))
                {
                    db.AddInParam("ErpProductNo", dicWhere["ErpProductNo"]);
                    whereStr += " AND p.usercode like '%'+@ErpProductNo+'%' ";
                }
                if (dicWhere.ContainsKey("ErpProductName"))
                {
                    db.AddInParam("ErpProductName", dicWhere["ErpProductName"]);
                    whereStr += " AND p.fullname like '%'+@ErpProductName+'%'";
                }
                // State is skipped when blank. Its clause uses the alias qbp, so it only works in
                // queries that alias raldalinProductBasePrice as qbp, as both callers here do.
                if (dicWhere.ContainsKey("State") && !string.IsNullOrWhiteSpace(dicWhere["State"]))
                {
                    db.AddInParam("State", dicWhere["State"]);
                    whereStr += " AND qbp.state = @State";
                }
            }
            #endregion
            return whereStr;
        }
        #endregion

        /// <summary>
        /// Maps a numeric price-type setting to a T_Jxc_PtypeUnit column: 0 is RetailPrice, 2 is
        /// refprice, and 3 to 9 are TradePrice1 to TradePrice7. A key outside these, such as 1,
        /// throws KeyNotFoundException.
        /// </summary>
        public Dictionary<int, string> PriceTypeFiledName
        {
            get
            {
                if (_priceTypeFiledName == null)
                {
                    _priceTypeFiledName = new Dictionary<int, string>()
                    {
                        {0,"RetailPrice" },
                        {2,"refprice" },
                        {3,"TradePrice1" },
                        {4,"TradePrice2" },
                        {5,"TradePrice3" },
                        {6,"TradePrice4" },
                        {7,"TradePrice5" },
                        {8,"TradePrice6" },
                        {9,"TradePrice7" }
                    };
                }
                return _priceTypeFiledName;
            }
        }

        #endregion
    }
}

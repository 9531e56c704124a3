/*
 * Reads and writes one shop's price data between the ERP product and unit tables and the Raldalin
 * mapping tables, through an IDataBase handle. A shop's price relations say which ERP TradePriceN
 * columns are mapped, and PreSalePriceMap turns each into the PrePriceN column that holds its
 * stored pre-sale copy. GetUnSyncPreSalePrice lists unit rows whose trade prices differ from the
 * stored copies. SetRaldalinProductPrice writes one such row back, so the columns it writes stop
 * counting as changed. The wholesale methods compare unit prices with raldalinProductBasePrice in
 * the same way, and most queries register parameters, select and filters on the db object before
 * calling GetResultToTable on that same instance.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.Base
{
    /// <summary>
    /// Overrides the IPrice members with queries written against the ERP tables ptype,
    /// T_Jxc_PtypeUnit and T_JXC_PtypePriceColumn, and the Raldalin relation and price tables.
    /// </summary>
    public class Price : IPrice
    {
        #region  属性
        /// <summary>
        /// Backing field for PreSalePriceMap, filled on first read.
        /// </summary>
        private Dictionary<string, string> _preSalePriceMap;
        public override string GetDBTS(IDataBase db)
        {
            // @@DBTS is the SQL Server database's current rowversion value, read here as raw
            // bytes.
            string SQL = "SELECT  @@DBTS";

            RaldalinDal raldalinDal = new RaldalinDal();
            // The bytes are handed to RaldalinDal.ConvertToTimeSpanString, and its string is
            // returned unchanged.
            return raldalinDal.ConvertToTimeSpanString(db.GetBytes(SQL));
        }

        /// <summary>
        /// 预售价格字段
        /// </summary>
        public virtual Dictionary<string, string> PreSalePriceMap
        {
            get
            {
                // Built on the first read and reused by later reads on the same instance. A lookup
                // with a code outside TradePrice1 to TradePrice15 throws KeyNotFoundException.
                if (_preSalePriceMap == null)
                {
                    _preSalePriceMap = new Dictionary<string, string>
                    {
                        {"TradePrice1","PrePrice1"},
                        {"TradePrice2","PrePrice2"},
                        {"TradePrice3","PrePrice3"},
                        {"TradePrice4","PrePrice4"},
                        {"TradePrice5","PrePrice5"},
                        {"TradePrice6","PrePrice6"},
                        {"TradePrice7","PrePrice7"},
                        {"TradePrice8","PrePrice8"},
                        {"TradePrice9","PrePrice9"},
                        {"TradePrice10","PrePrice10"},
                        {"TradePrice11","PrePrice11"},
                        {"TradePrice12","PrePrice12"},
                        {"TradePrice13","PrePrice13"},
                        {"TradePrice14","PrePrice14"},
                        {"TradePrice15","PrePrice15"}

                    };
                }
                return _preSalePriceMap;
            }

        }

        #endregion

        #region  价格追踪

        /// <summary>
        /// Returns one page of price trace records, plus the total count, from a stored procedure
        /// chosen by the shop's configuration.
        /// </summary>
        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword,
            RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            QueryListResult<RaldalinPriceTrace> query = new QueryListResult<RaldalinPriceTrace>
            {
                pageindex = pageCurrent,
                pagesize = pageSize
            };
            // The parameters are registered before the procedure runs, because the
            // GetDataSetByProc calls below take them from the db object.
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("keyword", keyword);
            db.AddInParam("pageIndex", pageCurrent);
            db.AddInParam("pageSize", pageSize);
            DataSet ds = null;
            //价格追踪时根据配置的价格同步方式选择表
            var sourceMode = cfg.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.PriceTrackAuthoSource.ToString())?.KeyValue;
            // A missing setting is treated as the PriceTrack source.
            if (sourceMode == null)
            {
                //默认将价格追踪当成以往效率就好
                sourceMode = PriceTrackSyncSourceEnum.PriceTrack.ToString();
            }
            // Only the exact CustomerPrice name switches to the customer agreement procedure; any
            // other value, including PriceTrack, uses the price trace procedure.
            if (sourceMode == PriceTrackSyncSourceEnum.CustomerPrice.ToString())
            {
                //以客户价格协议作为源头
                ds = db.GetDataSetByProc("Raldalin_GetCustomerAgreementPricePageList");
            }
            else
            {
                ds = db.GetDataSetByProc("Raldalin_GetPriceTrackPageList");
            }
            
            // With no result tables, the returned object carries only the page index and size, and
            // its list and count stay unset.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return query;
            }

            // Table 0 holds the page rows, and the first cell of table 1 holds the total row
            // count, which falls back to 0 when it is null.
            List<RaldalinPriceTrace> list = ds.Tables[0].ToEntitiyList<RaldalinPriceTrace>();
            int count = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            query.list = list;
            query.count = count;
            // The filled result is passed through GMPriceHelper.GetTracePriceByCfg, and whatever
            // that returns becomes the method's result.
            query = GMPriceHelper.GetTracePriceByCfg(db, cfg, query);
            return query;
        }

        /// <summary>
        /// 获取已删除商品的价格追踪记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinPriceTrace> GetDeletePriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            QueryListResult<RaldalinPriceTrace> query = new QueryListResult<RaldalinPriceTrace>
            {
                pageindex = pageCurrent,
                pagesize = pageSize
            };
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("keyword", keyword);
            db.AddInParam("pageIndex", pageCurrent);
            db.AddInParam("pageSize", pageSize);
            // Same parameters and result shape as GetPriceTrack, but always uses the
            // deleted-product procedure and skips the GMPriceHelper step.
            DataSet ds = db.GetDataSetByProc("Raldalin_GetDeletePriceTrackPageList");
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0)
            {
                return query;
            }

            List<RaldalinPriceTrace> list = ds.Tables[0].ToEntitiyList<RaldalinPriceTrace>();
            int count = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            query.list = list;
            query.count = count;
            return query;
        }

        #endregion

        #region  价格信息对照

        /// <summary>
        /// Pages the shop's ERP trade price columns alongside any Raldalin price they are mapped
        /// to, with rowCount receiving the total number of matching rows.
        /// </summary>
        public override List<RaldalinPriceRelations> GetRaldalinPriceRelations(IDataBase db, string keyWord, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinPriceRelations> list = new List<RaldalinPriceRelations>();
            db.PageSize = pageSize;
            int PageCount;

            // The number of price columns shown defaults to 10 unless the shop's PriceShowLimit
            // setting gives a number; a null or empty value keeps 10.
            int cfgPriceMaxnum = 10;//取最大显示配置数量
            RaldalinDal dal = new RaldalinDal();
            RaldalinExtConfig extConfig = dal.GetRaldalinExtConfig(db, shopID, EnumIdentification.PriceShowLimit.ToString());
            if (extConfig != null)
            {
                cfgPriceMaxnum = extConfig.KeyValue.ToInt32IfNullOrEmpty(10);
            }


            #region  获取所有价格信息

            // Takes the first cfgPriceMaxnum TradePrice columns in ColumnOrder order and
            // left-joins each to this shop's relation row, so unmapped columns still appear with
            // null relation fields.
            db.AddSelect($"(select top {cfgPriceMaxnum}  * from T_JXC_PtypePriceColumn where {Environment.NewLine}                DataField like 'TradePrice%'{Environment.NewLine}                order by ColumnOrder asc) p {Environment.NewLine}                LEFT JOIN RaldalinPriceRelations qp on p.DataField=qp.ErpPriceCode and qp.shopID="
                                 + shopID.ToString(), "p.ColumnOrder");

            // RelationsType "1" keeps only mapped columns and "2" keeps only unmapped ones; any
            // other value applies no filter.
            if (RelationsType == "1")
            {
                db.AddFilter("qp.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qp.ID is null");
            }

            // ErpPriceID is always 0 here, and the new name falls back to FieldName when ShowName
            // is empty or null.
            db.ColumnNames =
                    @"qp.ID,0 as ErpPriceID,p.DataField as ErpPriceCode,p.FieldName as ErpPriceOldName,
            CASE when p.ShowName='' OR p.ShowName IS NULL THEN  p.FieldName ELSE p.ShowName end as ErpPriceNewName,qp.EcshopPriceID,qp.EcshopPriceName,qp.CreateTime";
            if (!string.IsNullOrEmpty(keyWord))
            {
                db.AddInParam("keyWord", keyWord);
                // The keyword is matched as a substring against the ERP field name, the show name
                // and the mapped Raldalin price name.
                db.AddFilter("p.FieldName like '%'+@keyWord+'%' or p.ShowName like '%'+@keyWord+'%' or qp.EcshopPriceName like '%'+@keyWord+'%'");
            }
            #endregion
            // PageCount is required by GetResultToTable but is not returned.
            return db.GetResultToTable(pageCurrent, out rowCount, out PageCount).ToEntitiyList<RaldalinPriceRelations>();
        }

        #endregion

        #region  产品本地生单品

        /// <summary>
        /// 更新商品的价格信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dr"></param>
        /// <returns></returns>
        public override bool SetRaldalinProductPrice(IDataBase db, DataRow dr)
        {
            // Stores one unit row's mapped trade prices as PrePrice values for its shop. The row
            // must carry shopID, ID, ProductRelationsID, ErpProductID, EcshopSkuId, ErpUnitId,
            // ErpUnit and each mapped TradePriceN column, as GetUnSyncPreSalePrice's rows do.
            RaldalinDal dal = new RaldalinDal();
            List<RaldalinPriceRelations> list = dal.GetPriceRelations(db, dr["shopID"].ToInt32IfNull());
            // A shop with no price relations has nothing to store, so the method returns false
            // without writing.
            if (list == null || list.Count == 0)
            {
                return false;
            }

            // A row whose ID converts to 0, as happens when GetUnSyncPreSalePrice found no stored
            // price row, is inserted; any other ID leads to an update.
            bool isInsert = dr["ID"].ToInt32IfNull() == 0;
            string columnStr = "", insertColumn = "";
            int cfgPriceMaxnum = 10;//取最大显示配置数量


            // The same PriceShowLimit cap that GetRaldalinPriceRelations uses, defaulting to 10,
            // decides how many relations are written.
            RaldalinExtConfig extConfig = dal.GetRaldalinExtConfig(db, dr["shopID"].ToInt32IfNull(), EnumIdentification.PriceShowLimit.ToString());
            if (extConfig != null)
            {
                cfgPriceMaxnum = extConfig.KeyValue.ToInt32IfNullOrEmpty(10);
            }


            db.AddInParam("ID", dr["ID"]);

            db.AddInParam("ProductRelationsID", dr["ProductRelationsID"]);
            db.AddInParam("ErpProductId", dr["ErpProductID"]);
            db.AddInParam("EcshopSkuId", dr["EcshopSkuId"]);
            db.AddInParam("ErpUnitId", dr["ErpUnitId"]);
            db.AddInParam("ErpUnit", dr["ErpUnit"]);
            db.AddInParam("shopId", dr["shopId"]);
            // The update time is stored as 0 on both insert and update.
            db.AddInParam("RaldalinUpdateTime", "0");
            for (int i = 0, count = list.Count; i < count; i++)
            {
                // Only the first cfgPriceMaxnum relations are written. For example, with 12
                // relations and a cap of 10, relations 0 to 9 are used and the last two are
                // skipped.
                if (i + 1 <= cfgPriceMaxnum)
                {
                    var item = list[i];
                    var priceCol = item.ErpPriceCode;
                    // For example, a relation with ErpPriceCode TradePrice3 reads
                    // dr["TradePrice3"] and binds it to @PrePrice3.
                    var preSalePriceCol = PreSalePriceMap[priceCol];
                    var qv = dr[priceCol];
                    db.AddInParam(preSalePriceCol, qv);

                    if (isInsert)
                    {
                        // For TradePrice1 and TradePrice3 on an insert, columnStr becomes
                        // ",PrePrice1,PrePrice3" and insertColumn becomes
                        // ",@PrePrice1,@PrePrice3", which are appended after the fixed columns.
                        columnStr += "," + preSalePriceCol;
                        insertColumn += ",@" + preSalePriceCol;
                    }
                    else
                    {
                        // On an update, each mapped column adds ",PrePriceN=@PrePriceN" to the SET
                        // list.
                        columnStr += $",{preSalePriceCol}=@{preSalePriceCol}";
                    }
                }
            }
            string sql = "";

            // The update matches on product, unit, shop and SKU rather than on the row ID, so
            // every stored row with that combination receives the new values.
            if (isInsert)
                sql = string.Format("INSERT INTO [RaldalinProductPrice](shopId,[ProductRelationsID],ErpProductId,ErpUnitId,ErpUnit,RaldalinUpdateTime,EcshopSkuId {0}) VALUES(@shopId,@ProductRelationsID,@ErpProductId,@ErpUnitId,@ErpUnit,@RaldalinUpdateTime,@EcshopSkuId {1}); ", columnStr, insertColumn);
            else
                sql = string.Format("update RaldalinProductPrice set shopId=@shopId,ProductRelationsID=@ProductRelationsID,ErpProductId=@ErpProductId,ErpUnitId=@ErpUnitId,ErpUnit=@ErpUnit,RaldalinUpdateTime=@RaldalinUpdateTime {0} where ErpProductId=@ErpProductId and ErpUnitId=@ErpUnitId and shopId=@shopId and EcshopSkuId=@EcshopSkuId;", columnStr);

            // The result is whatever ExecSQL reports for the single statement.
            return db.ExecSQL(sql);
        }

        #endregion

        #region  预售价格下真

        /// <summary>
        /// 获取待同步的预售价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override DataTable GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, string ErpProductNo, string ErpProductName, int pageCurrent, int pageSize, out int rowCount)
        {
            // rowCount is set first so it is assigned even on the early null return.
            rowCount = 0;

            RaldalinDal dal = new RaldalinDal();
            List<RaldalinPriceRelations> list = dal.GetPriceRelations(db, cfg.shopID);
            if (list == null || list.Count == 0)
            {
                // With no price relations the method returns null, not an empty table.
                return null;
            }
            string updateTime = ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxPreSalePriceUpdateTime(db, cfg.shopID));

            string where = "";
            // The product code and name filters are added as parameters and matched as substrings.
            if (!string.IsNullOrEmpty(ErpProductNo))
            {
                db.AddInParam("ErpProductNo", ErpProductNo);
                where += " AND p.usercode like '%'+@ErpProductNo+'%' ";
            }
            if (!string.IsNullOrEmpty(ErpProductName))
            {
                db.AddInParam("ErpProductName", ErpProductName);
                where += " AND p.fullname like '%'+@ErpProductName+'%'";
            }
            // A base unit (nUnit 1) is always eligible, while other units count only if they have
            // a name. Requiring qpr.ErpProductID=p.Rec keeps only products related to this shop. A
            // row is pending when it has no stored price row, or when any TradePriceN differs from
            // a stored PrePriceN above -1. A stored value of -1 or less, or NULL, leaves that
            // column out of the comparison.
            string sql = $@"
                 select qpp.ID,p.Rec as ErpProductID,qpr.ErpProductNo,qpr.ErpProductName,qpr.ID as ProductRelationsID,qpr.EcshopSkuID,qpr.shopID,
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
                " + where;
            // The query is wrapped as derived table y so paging and sorting by ErpProductID can be
            // applied around it.
            db.AddSelect($@"({sql}) y", "y.Id");
            db.SortColumnNames = "y.ErpProductID asc";
            db.PageSize = pageSize;
            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取已经同步的预售价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <returns></returns>
        public override DataTable GetSyncPreSalePrice(IDataBase db, int shopID, QuerySyncPreSalePriceParam query)
        {
            // A null query gives an empty table, while a shop with no relations gives null and a
            // rowCount of 0.
            if (query == null)
            {
                return new DataTable();
            }
            RaldalinDal dal = new RaldalinDal();
            List<RaldalinPriceRelations> list = dal.GetPriceRelations(db, shopID);
            if (list == null || !list.Any())
            {
                query.rowCount = 0;
                return null;
            }            

            string column = "";
            List<string> columns = new List<string>();
            // Unlike SetRaldalinProductPrice, this read applies no PriceShowLimit cap, so every
            // relation adds a column.
            for (int i = 0, count = list.Count; i < count; i++)
            {
                var item = list[i];

                // The PrePrice column is picked through PreSalePriceMap from the relation's
                // ErpPriceCode, the same column the write path stores it in.
                // Its alias is the ERP price code, so callers read the value under that code.
                var preSalePriceCol = PreSalePriceMap[item.ErpPriceCode];
                column += $",{preSalePriceCol} as {item.ErpPriceCode}";
                columns.Add(preSalePriceCol);
            }


            // Paging comes from the query object, and the row and page totals are written back to
            // it after the fetch.
            db.PageSize = query.pageSize;
            db.AddSelect(
                $"RaldalinProductPrice qpp LEFT JOIN RaldalinProductRelations qpr on qpp.ErpProductId=qpr.ErpProductId and qpp.ProductRelationsID=qpr.ID and qpr.shopID={shopID} and qpp.shopId={shopID}",
                "qpp.ID");

            // The filter repeats the join keys and also requires the SKU to match; rows with no
            // matching relation fail it, so the left join behaves like an inner join.
            db.AddFilter($" qpp.ErpProductId=qpr.ErpProductId and qpp.EcshopSkuId=qpr.EcshopSkuId and qpr.shopID={shopID} and qpp.shopId={shopID}");

            if (query.PriceType != 0)
            {
                // A nonzero PriceType keeps rows where any mapped PrePrice column equals it. For
                // example, with PrePrice1 and PrePrice3 and a PriceType of 5, the filter is
                // "PrePrice1=5 OR PrePrice3=5".
                db.AddFilter(string.Join(" OR ", columns.Select(i => $"{i}={query.PriceType}")));
            }
            db.ColumnNames =
                "qpr.ErpProductID,qpr.ErpProductNo,qpr.ErpProductName,qpp.erpunit,qpp.erpunitId,qpr.EcShopSkuNo,qpr.EcShopSkuName" +
                column;
            db.AddWhereByTextBox("qpr.ErpProductNo", query.ErpProductNo,
                QueryOperator.Like);
            db.AddWhereByTextBox("qpr.ErpProductName", query.ErpProductName,
                QueryOperator.Like);
            int pageCount;
            int rowCount;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dt;
        }
        #endregion

        #region 商品批发价


        /// <summary>
        /// 获取待同步的商品价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {



            new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID);
            // The extra product filters register their parameters on db here, before the paged
            // fetch at the end of the method.
            string where = GetProductWhereByDcWhere(db, dicWhere);


            // Each configured price type is turned into a unit-table column through
            // PriceTypeFiledName. A type with no entry, such as 1, throws KeyNotFoundException.
            string CostPriceColumn = "pu." + PriceTypeFiledName[cfg.CostPriceType];
            string costPriceField = CostPriceColumn + " as CostPrice,";
            var updateTimeTest = "0 as PriceUpdateTime";
            string costPriceWhere = CostPriceColumn + "!=qbp.CostPrice";
            //如果时最新进价，需要取单位为1的
            if (cfg.CostPriceType == 2)
            {
                // When the cost price type is 2, the cost comes from the ptype column named by
                // Product.PriceTypeTest. Only the base unit gets that cost, other units get 0, and
                // only base-unit rows are compared on cost.
                Product product = new Product()
                {
                    CurrentShopId=cfg.shopID
                };
                CostPriceColumn = "p." + product.PriceTypeTest[cfg.CostPriceType];
                costPriceField = "case pu.nUnit when 1 then " + CostPriceColumn + " else 0 end as CostPrice,";
                costPriceWhere = "(" + CostPriceColumn + "!=qbp.CostPrice and qbp.unitId=1)";
            }
            //已删除的商品不需要同步
            //已删除与未同步
            string sql =
                        $@"
            select p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,
                pu.{PriceTypeFiledName[cfg.PriceType]} as Price,
                pu.{PriceTypeFiledName[cfg.MktPriceType]} as MktPrice,
                {costPriceField}
                {updateTimeTest}, qp.EcShopProductID,qp.EcShopSkuID,qp.ShopId,
                pu.UnitName as unit,pu.nUnit as UnitID 
            from T_Jxc_PtypeUnit  pu
            left join ptype p on pu.PtypeId=p.typeId
            LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={cfg.shopID}
            LEFT join raldalinProductBasePrice qbp on p.rec=qbp.erpProductId and pu.nUnit=qbp.unitId and qbp.shopId={cfg.shopID}
            where p.deleted=0 and p.sonnum=0 and qp.ErpProductID=p.rec and qp.shopID={cfg.shopID} 
            AND (( nUnit in (2,3) and UnitName!='' ) or nUnit=1)
            AND (qbp.id is null 
                or pu.{PriceTypeFiledName[cfg.PriceType]}!=qbp.Price 
                or pu.{PriceTypeFiledName[cfg.MktPriceType]}!=qbp.MKtPrice 
                or {costPriceWhere})
            {where}
            ";
            // Keeps non-deleted products with sonnum 0 that have a relation for this shop, on base
            // units or on named units 2 and 3. A row is pending when it has no stored base price
            // or when the price, market price or cost differs. The result is paged by ErpProductID
            // and mapped to RaldalinProductRelations.
            db.AddSelect($@"({sql})y", "y.ErpProductID");
            db.SortColumnNames = "y.PriceUpdateTime asc";
            db.PageSize = pageSize;
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }


        /// <summary>
        /// 获取已同步的商品价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {

            string updateTime = ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID));
            string where = GetProductWhereByDcWhere(db, dicWhere);

            //已删除的商品不需要同步
            string sql =
                        $@"
                select  p.rec as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,
                qbp.Price,qbp.MktPrice,qbp.CostPrice,qbp.unit,qbp.unitId,qbp.remark
                from raldalinProductBasePrice qbp
                left join ptype p on p.rec=qbp.erpProductId  and qbp.shopId={cfg.shopID}
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.rec and qp.shopID={cfg.shopID}
                where p.deleted=0 and p.sonnum=0 and qp.ErpProductID=p.rec and qp.shopID={cfg.shopID}
                {where}
                ";
            // Base-price rows from other shops find no ptype match, because the shop test sits in
            // that join, and are then dropped by the p.deleted=0 condition. The result is the
            // stored price, market price and cost for this shop.
            db.AddSelect($@"({sql})y", "y.ErpProductID");
            db.PageSize = pageSize;
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }





        /// <summary>
        /// 根据查询字段拼接商品的查询字段
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dicWhere"></param>
        /// <returns></returns>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            // Returns extra AND clauses and registers their parameters on db as a side effect, so
            // the caller must run its query on that same db. A null dictionary adds nothing.
            string where = "";
            if (dicWhere != null)
            {
                if (dicWhere.ContainsKey("ErpProductNo"))
                {
                    db.AddInParam("ErpProductNo", dicWhere["ErpProductNo"]);
                    where += " AND p.usercode like '%'+@ErpProductNo+'%' ";
                }
                if (dicWhere.ContainsKey("ErpProductName"))
                {
                    db.AddInParam("ErpProductName", dicWhere["ErpProductName"]);
                    where += " AND p.fullname like '%'+@ErpProductName+'%'";
                }
                // The State clause refers to alias qbp, so only queries that join
                // raldalinProductBasePrice as qbp can use it.
                if (dicWhere.ContainsKey("State"))
                {
                    db.AddInParam("State", dicWhere["State"]);
                    where += " AND qbp.state = @State ";
                }
            }
            return where;
        }


        /// <summary>
        /// Backing field for PriceTypeFiledName, filled on first read.
        /// </summary>
        private Dictionary<int, string> _priceTypeFiledName;
        /// <summary>
        /// Maps a configured price type to a column name in T_Jxc_PtypeUnit. The keys are 0 and 2
        /// to 9, and 1 has no entry.
        /// </summary>
        public Dictionary<int, string> PriceTypeFiledName
        {
            get
            {
                if (_priceTypeFiledName == null)
                {
                    _priceTypeFiledName = new Dictionary<int, string>()
                    {
                        { 0,"RetailPrice"},
                         { 2,"refprice"},
                        { 3,"TradePrice1"},
                        { 4,"TradePrice2"},
                        { 5,"TradePrice3"},
                        { 6,"TradePrice4"},
                        { 7,"TradePrice5"},
                        { 8,"TradePrice6"},
                        { 9,"TradePrice7"},
                    };
                }
                return _priceTypeFiledName;
            }
        }
        #endregion


        #region  获取配置
        /// <summary>
        /// 获取预售价格的字段名称
        /// </summary>
        /// <returns></returns>
        public override string GetPreSalePriceColName()
        {
            // "PrePrice" is the prefix shared by every value in PreSalePriceMap.
            return "PrePrice";
        }
        #endregion

    }
}

/*
 * Reads and writes ERP price data for one shop. It pages through products linked to shop SKUs with
 * their base prices, lists ERP price types with their links to shop price fields, and builds one
 * row of preset prices per product unit, with columns that follow the shop's price relations. It
 * saves those rows, reads them back and pages price-tracking records. Most methods set parameters,
 * select text, filters and page size on the shared IDataBase before the final GetResultToTable
 * call on that same instance. The list position of each price relation picks its PrePrice column,
 * so GetUnSyncPreSalePrice, SetRaldalinProductPrice and GetSyncPreSalePrice all rely on
 * GetPriceRelations giving the same order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.SDK.HH;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.Price;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Base
{
    /// <summary>
    /// Implements the price operations for the HH ERP database. It builds SQL against ptype, the
    /// xw_ price tables and the Raldalin link tables of a shop.
    /// </summary>
    public class Price : IPrice
    {
        /// <summary>
        /// 预设售价5的key
        /// </summary>
        /// <returns></returns>
        public override string GetPreSalePriceColName()
        {
            // This is the name prefix of the numbered preset price columns PrePrice1, PrePrice2
            // and so on in RaldalinProductPrice, which SetRaldalinProductPrice writes and
            // GetSyncPreSalePrice reads.
            return "PrePrice";
        }

        protected virtual string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            string where = "";

            if (dicWhere != null)
            {
                if (dicWhere.ContainsKey("ErpProductNo"))
                {
                    db.AddInParam("ErpProductNo", dicWhere["ErpProductNo"]);
                    where += " AND p.pusercode like '%'+@ErpProductNo+'%' ";
                }

                if (dicWhere.ContainsKey("ErpProductName"))
                {
                    db.AddInParam("ErpProductName", dicWhere["ErpProductName"]);
                    where += " AND p.pfullname like '%'+@ErpProductName+'%'";
                }

                // State is added only when it is not blank, while the number and name keys are
                // added even when empty; an empty value in like '%'+@x+'%' matches every non-null
                // value.
                if (dicWhere.ContainsKey("State") && !string.IsNullOrWhiteSpace(dicWhere["State"]))
                {
                    db.AddInParam("State", dicWhere["State"]);
                    where += " AND qbp.state = @State";
                }
            }

            return where;
        }
        /// <summary>
        /// 根据查询条件获取已经关联的商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="dicWhere">查询条件列表</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID));

            // The fragment is built before the SQL text because building it registers its
            // parameters on db; it is then put in at {1}.
            string whereAppend = GetProductWhereByDcWhere(db, dicWhere);

            // The shop id is put in as a literal through string.Format. The where clause repeats
            // the qp join conditions, so the left join to RaldalinProductRelations works as an
            // inner join: only base prices of non-deleted products with a linked SKU in this shop
            // come back, and only rows with psonnum 0.
            string pricesql = @"
                select  p.prec as ErpProductID,p.pusercode as ErpProductNo,p.pfullname as ErpProductName,qp.EcShopSkuNo,qp.EcShopSkuName,
                qbp.Price,qbp.MktPrice,qbp.CostPrice,qbp.unit,qbp.unitId,qbp.remark
                from raldalinProductBasePrice qbp
                left join ptype p on p.prec=qbp.erpProductId  and qbp.shopId={0}
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.prec and qbp.EcShopSkuID=qp.EcShopSkuID and qp.shopID={0}
                where p.deleted=0 and p.psonnum=0 and qp.ErpProductID=p.prec and qp.shopID={0}
                {1}
                ";
            pricesql = string.Format(pricesql, cfg.shopID, whereAppend);
            // The query is wrapped as the derived table y so the paging layer can page on
            // y.ErpProductID.
            db.AddSelect(string.Format("({0})y", pricesql), "y.ErpProductID");
            db.PageSize = pageSize;
            // GetResultToTable fills rowCount and pageCount for the caller, and the rows of the
            // page are mapped to RaldalinProductRelations.
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// 获取非匹配的商品价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg">店铺配置信息</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            // The Product helper turns the shop's configured price indexes into ERP price-type
            // ids, which the stored procedure uses to show prices for products that are not
            // matched.
            Product product = new Product() { CurrentShopId = cfg.shopID };
            var priceType = product.GetPriceFieldConfigByRaldalinIndex(db, cfg.PriceType);    //非匹配商品增加价格显示
            var mktPriceType = product.GetPriceFieldConfigByRaldalinIndex(db, cfg.MktPriceType);    //非匹配商品增加价格显示
            // The CostPriceType text becomes ECostPriceType, with OutSync as the fallback, and is
            // passed to the procedure as the enum name.
            ECostPriceType costType = cfg.CostPriceType.ToEnum<ECostPriceType>(ECostPriceType.OutSync);  //非匹配商品增加价格显示

            // Filters start as empty strings. TryGetValue sets a missing key's variable to null,
            // so a dictionary with only some keys passes null for the others.
            string erpProductNo = "", erpProductName = "", state = "";
            if (dicWhere != null && dicWhere.Any())
            {
                dicWhere.TryGetValue("ErpProductNo", out erpProductNo);
                dicWhere.TryGetValue("ErpProductName", out erpProductName);
                dicWhere.TryGetValue("State", out state);
            }

            // Every parameter is sent on each call, even blank ones, so any skipping of blank
            // filters happens inside the procedure.
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("PriceField", priceType.PriceTypeId);  //非匹配商品增加价格显示
            db.AddInParam("MktPriceField", mktPriceType.PriceTypeId);  //非匹配商品增加价格显示
            db.AddInParam("costPriceType", costType.ToString());   //非匹配商品增加价格显示


            db.AddInParam("ErpProductNo", erpProductNo);
            db.AddInParam("ErpProductName", erpProductName);
            db.AddInParam("State", state);
            db.AddInParam("pageIndex", pageIndex);
            db.AddInParam("pageSize", pageSize);
            // The procedure gives the page of rows in table 0 and the total row count in the first
            // cell of table 1.
            var ds = db.GetDataSetByProc("Raldalin_GetUnSyncProductPrice");

            rowCount = 0;
            pageCount = 0;
            // With no data set, both counts stay 0 and null is returned, not an empty list.
            if (ds == null || ds.Tables == null) { return null; }

            // 获取分同步状态的商品列表
            var list = ds.Tables[0].ToEntitiyList<RaldalinProductRelations>();
            rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            pageCount = pageHelper.getPageCount(rowCount, pageSize);

            return list;
        }


        /// <summary>
        /// 获取预售价
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="rowCount"></param>
        /// <param name="ErpProductNo"></param>
        /// <param name="ErpProductName"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>

        public override DataTable GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, string ErpProductNo, string ErpProductName, Int32 pageCurrent, Int32 pageSize, out Int32 rowCount)
        {
            // Pivots the ERP prices of each product and unit into one column per linked price
            // type. It lists only rows whose prices changed since they were last saved, paged and
            // oldest first. It returns null when the shop has no price relations.
            rowCount = 0;
            string sqlCol = ""; //xw中商品价的SQL片断
            // Outer key columns come first. A product unit with no ERP price rows reports
            // RaldalinUpdateTime as -1, while the change filter below compares the raw value
            // before ISNULL.
            string outerCol = "Xwprice.ptypeID,Xwprice.UnitId,ISNULL(Xwprice.RaldalinUpdateTime,-1) as RaldalinUpdateTime";
            RaldalinDal dal = new RaldalinDal();

            List<RaldalinPriceRelations> relations = dal.GetPriceRelations(db, cfg.shopID);
            if (relations == null || relations.Count == 0)
            {
                return null;
            }

            //构造sql列
            for (int i = 0; i < relations.Count; i++)
            {
                RaldalinPriceRelations relation = relations[i];
                // Removing every F and f turns a stored code such as F12 into 12, which matches
                // xpp.PRTypeId; the alias adds the F back, giving the column F12.
                relation.ErpPriceCode = relation.ErpPriceCode.Replace("F", "");
                relation.ErpPriceCode = relation.ErpPriceCode.Replace("f", "");
                // SUM over CASE collapses all price rows of one product unit into one value per
                // type, and a type with no row gives 0. Example for code 12: ",ISNULL(SUM(CASE
                // xpp.PRTypeId WHEN '12' THEN xpp.Price END),0) AS F12".
                sqlCol += string.Format(",ISNULL(SUM(CASE xpp.PRTypeId WHEN '{0}' THEN xpp.Price END),0) AS F{0}", relation.ErpPriceCode);
                outerCol += ",ISNULL(Xwprice.F" + relation.ErpPriceCode + ",0) as F" + relation.ErpPriceCode;
            }

            // A row is listed only when its ERP prices changed since the last save. That means the
            // stored RaldalinUpdateTime differs, no RaldalinProductPrice row exists yet, or the ERP
            // side has no price rows while a saved row still carries a real time above -1.
            String t = " AND (\r\n                                Xwprice.RaldalinUpdateTime<>qpp.RaldalinUpdateTime\r\n                                or qpp.ID is NULL \r\n                                or (Xwprice.RaldalinUpdateTime is null and qpp.RaldalinUpdateTime > -1)\r\n                            )";

            //查询列表拼接关键字，避免重复数据
            if (!String.IsNullOrEmpty(ErpProductName))
            {
                // Keyword parameters are added only when the text is given, so the parameters
                // match the clauses added.
                t += " AND  qpr.ErpProductName like '%'+@ErpProductName+'%' ";
                db.AddInParam("ErpProductName", ErpProductName);
            }
            if (!String.IsNullOrEmpty(ErpProductNo))
            {
                t += " AND  qpr.ErpProductNo like '%'+@ErpProductNo+'%' ";
                db.AddInParam("ErpProductNo", ErpProductNo);
            }
            // {0} holds the outer columns, {1} and {2} the shop id literal, {3} the pivot columns,
            // and {4} the change filter with the keyword clauses. The inner join to
            // RaldalinProductRelations keeps only linked products, with one row per unit and
            // linked SKU, and qpp is the saved row for that product, unit and SKU, if any.
            String sql = string.Format(@"
            select 
                qpp.ID, 
                qpr.ErpProductNo,
                p.prec as ErpProductID,
                qpr.shopID,
                qpr.ErpProductName,
                qpr.ID as ProductRelationsID,
                qpr.EcshopSkuID,qpr.EcShopSkuName,qpr.EcShopSkuNo,
                pu.Unit1 as erpunit,
                pu.Ordid as erpunitId,
                {0}
            from ptype p
            inner join xw_PtypeUnit pu on p.ptypeid=pu.ptypeid
            inner join RaldalinProductRelations qpr on qpr.ErpProductID=p.prec and qpr.shopId={1}
            LEFT JOIN RaldalinProductPrice qpp on qpp.ErpProductId=p.prec and pu.Ordid=qpp.ErpUnitId  and qpp.EcshopSkuId=qpr.EcshopSkuId and qpp.shopId={2}
            LEFT JOIN(
                select 
                    xpp.ptypeID,
                    xpp.UnitId,
                    CONVERT(bigint,Max(RaldalinUpdateTime)) as RaldalinUpdateTime 
                    {3}
                from xw_P_PtypePrice xpp 
                GROUP BY xpp.PTypeId,xpp.UnitId
            ) Xwprice on p.ptypeid=Xwprice.ptypeID and Xwprice.UnitId=pu.Ordid
            WHERE p.deleted=0 and p.psonnum=0
            {4}
            ", outerCol, cfg.shopID, cfg.shopID, sqlCol, t);

            // Paging uses y.Id, which is qpp.ID and is null for rows not saved yet.
            db.AddSelect("(" + sql + ") y", "y.Id");
            // Ascending order puts product units without ERP prices (-1) first, then the oldest
            // changes.
            db.SortColumnNames = "y.RaldalinUpdateTime asc";
            db.PageSize = pageSize;
            int pageCount;
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt;
        }

        /// <summary>
        /// 获取有关联的价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="keyWord">关键词</param>
        /// <param name="RelationsType">全部价格还是启用的价格</param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinPriceRelations> GetRaldalinPriceRelations(IDataBase db, string keyWord, string RelationsType, int shopID, Int32 pageCurrent, Int32 pageSize, out Int32 rowCount)
        {
            List<RaldalinPriceRelations> list = new List<RaldalinPriceRelations>();
            db.PageSize = pageSize;

            // PriceNum is the top N of price types listed and defaults to 7 when the shop has no
            // PriceCount config.
            int PriceNum = 7;
            RaldalinExtConfig raldalinExtConfig = new RaldalinDal().GetRaldalinExtConfig(db, shopID, EnumIdentification.PriceCount.ToString());
            if (raldalinExtConfig != null) PriceNum = raldalinExtConfig.KeyValue.ToInt32IfNullOrEmpty(7);

            // Takes visible price types that match the name prefix, the one listed type id, or are
            // not system types. It orders them by PRTypeId, keeps the first PriceNum, and left
            // joins this shop's links whose ErpPriceCode equals 'F' plus the type id.
            db.AddSelect(string.Format(@"
                (select top {0} * from xw_P_PriceType  where IsVisible=1 and (PRName like '预设售价%' or PRTypeId in ('0013') or IsSystem=0) order by PRTypeId asc)p 
                LEFT JOIN RaldalinPriceRelations qp on 'F'+p.PRTypeId=qp.ErpPriceCode and qp.shopID={1}", PriceNum, shopID), "p.PRTypeId");
            // RelationsType "1" keeps linked types and "2" keeps unlinked ones; any other value
            // keeps both.
            if (RelationsType == "1")
            {
                db.AddFilter("qp.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qp.ID is null");
            }


            //PriceCode和PriceDisName带了F号 必须去掉！！！
            db.ColumnNames = @"qp.ID,0 as ErpPriceID,'F'+p.PRTypeId as ErpPriceCode,p.PRName as ErpPriceOldName,
           p.PRDisName as ErpPriceNewName,qp.EcshopPriceID,qp.EcshopPriceName,qp.CreateTime";

            if (!String.IsNullOrEmpty(keyWord))
            {
                db.AddInParam("keyWord", keyWord);
                // The keyword matches the display name, the ERP name or the linked shop price
                // name.
                db.AddFilter(" p.PRDisName like '%'+@keyWord+'%' or p.PRName like '%'+@keyWord+'%' or qp.EcshopPriceName like '%'+@keyWord+'%'");
            }

            int pageCount;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinPriceRelations>();
        }

        /// <summary>
        /// 设置商品价
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dr"></param>
        /// <returns></returns>
        public override bool SetRaldalinProductPrice(IDataBase db, DataRow dr)
        {
            // Saves one row in the shape that GetUnSyncPreSalePrice returns. dr must carry ID,
            // shopID, ProductRelationsID, ErpProductID, EcshopSkuId, ErpUnitId, ErpUnit,
            // RaldalinUpdateTime and an F{code} column for each of the first PriceNum relations.
            RaldalinDal dal = new RaldalinDal();

            //获取关联价格
            List<RaldalinPriceRelations> relations = dal.GetPriceRelations(db, dr["shopID"].ToInt32IfNull(0));
            // Returns false with nothing written when the shop has no price relations.
            if (relations == null || relations.Count == 0) { return false; }

            // An ID of 0 or null means no saved row yet, so the row is inserted; any other ID
            // means an update.
            bool IsInsert = dr["ID"].ToInt32IfNull(0) == 0;
            string col = "";
            string v = "";

            // The fallback here is 7, the same as in GetRaldalinPriceRelations when no
            // PriceCount config exists. A present but empty config value gives 7 in both.
            int PriceNum = 7;
            RaldalinExtConfig raldalinExtConfig = new RaldalinDal().GetRaldalinExtConfig(db, dr["shopID"].ToInt32IfNull(0), EnumIdentification.PriceCount.ToString());
            if (raldalinExtConfig != null) PriceNum = raldalinExtConfig.KeyValue.ToInt32IfNullOrEmpty(7);

            db.AddInParam("ID", dr["ID"]);
            db.AddInParam("ProductRelationsID", dr["ProductRelationsID"]);
            db.AddInParam("ErpProductId", dr["ErpProductID"]);
            db.AddInParam("EcshopSkuId", dr["EcshopSkuId"]);
            db.AddInParam("ErpUnitId", dr["ErpUnitId"]);
            db.AddInParam("ErpUnit", dr["ErpUnit"]);
            db.AddInParam("shopId", dr["shopId"]);
            db.AddInParam("RaldalinUpdateTime", dr["RaldalinUpdateTime"]);

            for (int i = 0, nums = relations.Count; i < nums; i++)
            {
                RaldalinPriceRelations relation = relations[i];
                relation.ErpPriceCode = relation.ErpPriceCode.Replace("F", "");
                relation.ErpPriceCode = relation.ErpPriceCode.Replace("f", "");

                // The relation at position i (counting from 0) goes to PrePrice{i+1}. With
                // PriceNum 7 and relations coded F3 and F9, dr["F3"] goes to PrePrice1 and
                // dr["F9"] to PrePrice2, and relations after the seventh are skipped.
                string pm = string.Format("PrePrice{0}", i + 1);
                string colName = string.Format("F{0}", relation.ErpPriceCode);
                if (i + 1 <= PriceNum)
                {
                    var p = dr[colName];

                    db.AddInParam(pm, p);
                    if (IsInsert)
                    {
                        // For an insert, col and v gather matching column and parameter names,
                        // each with a leading comma, to follow the fixed lists in the INSERT.
                        col = col + ',' + pm;
                        v = v + ',' + '@' + pm;
                    }
                    else
                    {
                        // For an update, col gathers assignments such as ",PrePrice1=@PrePrice1".
                        col += string.Format(",{0}=@{0}", pm);
                    }
                }

            }

            //只保存一条
            String sql = @"";
            if (IsInsert)
            {
                sql = string.Format(@"INSERT INTO [RaldalinProductPrice](shopId,[ProductRelationsID],ErpProductId,ErpUnitId,ErpUnit,RaldalinUpdateTime,EcshopSkuId {0}) VALUES(@shopId,@ProductRelationsID,@ErpProductId,@ErpUnitId,@ErpUnit,@RaldalinUpdateTime,@EcshopSkuId {1}); ", col, v);
            }
            else
            {
                // The update finds the row by product, unit, shop and SKU, not by ID.
                sql = string.Format(@"update RaldalinProductPrice set shopId=@shopId,ProductRelationsID=@ProductRelationsID,ErpProductId=@ErpProductId,ErpUnitId=@ErpUnitId,ErpUnit=@ErpUnit,RaldalinUpdateTime=@RaldalinUpdateTime {0} where ErpProductId=@ErpProductId and ErpUnitId=@ErpUnitId and shopId=@shopId and EcshopSkuId=@EcshopSkuId;", col);
            }
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 取得已同步的预售价
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override DataTable GetSyncPreSalePrice(IDataBase db, int shopID, QuerySyncPreSalePriceParam query)
        {
            // A null query gives an empty table, while no relations gives null with rowCount set
            // to 0.
            if (query == null)
            {
                return new DataTable();
            }


            RaldalinDal dal = new RaldalinDal();

            List<RaldalinPriceRelations> relations = dal.GetPriceRelations(db, shopID);
            if (relations == null || !relations.Any())
            {
                query.rowCount = 0;
                return null;
            }

            //构造sql列
            String col = "";
            List<string> priceCols = new List<string>();
            for (int i = 0, nums = relations.Count; i < nums; i++)
            {
                RaldalinPriceRelations relation = relations[i];
                relation.ErpPriceCode = relation.ErpPriceCode.Replace("F", "");
                relation.ErpPriceCode = relation.ErpPriceCode.Replace("f", "");
                // Reverses the mapping of SetRaldalinProductPrice: PrePrice{i+1} is read back
                // under the alias F{code}, so the columns match those of GetUnSyncPreSalePrice.
                col += string.Format(",PrePrice{0} as F{1}", i + 1, relation.ErpPriceCode);
                priceCols.Add(string.Format("PrePrice{0}", i + 1));
            }

            db.PageSize = query.pageSize;
            db.AddSelect(string.Format("RaldalinProductPrice qpp LEFT JOIN RaldalinProductRelations qpr on qpp.ErpProductId=qpr.ErpProductId and qpp.ProductRelationsID=qpr.ID and qpr.shopID={0} and qpp.shopId={1}", shopID, shopID), "qpp.ID");
            // This filter repeats the join conditions and adds the SKU match, so only saved rows
            // linked to the same SKU are kept.
            db.AddFilter(string.Format(" qpp.ErpProductId=qpr.ErpProductId and qpp.EcshopSkuId=qpr.EcshopSkuId and qpr.shopID={0} and qpp.shopId={1}", shopID, shopID));

            if (query.PriceType != 0)
            {
                // A non-zero PriceType keeps rows where any PrePrice column equals that value;
                // with two relations and PriceType 5 it adds "PrePrice1=5 OR PrePrice2=5".
                db.AddFilter(string.Join(" OR ", priceCols.Select(i => string.Format("{0}={1}", i, query.PriceType))));
            }

            db.ColumnNames = "qpr.ErpProductID,qpr.ErpProductNo,qpr.ErpProductName,qpp.erpunit,qpp.erpunitId,qpr.EcShopSkuNo,qpr.EcShopSkuName" + col;

            db.AddWhereByTextBox("qpr.ErpProductNo", query.ErpProductNo, QueryOperator.Include);
            db.AddWhereByTextBox("qpr.ErpProductName", query.ErpProductName, QueryOperator.Include);

            int pageCount, rowCount;
            var result = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            // Counts are written back onto the query object, which callers read after the call.
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return result;

        }


        public override String GetDBTS(IDataBase db)
        {
            // @@DBTS is the current rowversion value of the SQL Server database. It is read as
            // bytes and RaldalinDal turns it into a string.
            string sql = "SELECT top 1 @@DBTS from  xw_P_PriceFollow";
            return new RaldalinDal().ConvertToTimeSpanString(db.GetBytes(sql));
        }



        #region GetPriceTrack


        /// <summary>
        /// Runs the paged price-track procedure. isPart is always "0". priceTraceTime is passed
        /// through: GetPriceTrack gives the shop's stored latest trace time and GetFullPriceTrack
        /// gives 0.
        /// </summary>
        public virtual QueryListResult<RaldalinPriceTrace> GetPriceTrackByProc(IDataBase db, String keyword, long priceTraceTime,
            RaldalinConfig cfg, Int32 pageCurrent, Int32 pageSize)
        {
            QueryListResult<RaldalinPriceTrace> queryResult = new QueryListResult<RaldalinPriceTrace>() { pageindex = pageCurrent, pagesize = pageSize };

            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("keyword", keyword);
            db.AddInParam("isPart", "0");
            db.AddInParam("priceTraceTime", priceTraceTime);
            db.AddInParam("pageIndex", pageCurrent);
            db.AddInParam("pageSize", pageSize);

            //追价单分页查询存储过程
            DataSet ds = db.GetDataSetByProc("Raldalin_GetPriceTrackPageList");
            // With no tables, the result carries only the page index and page size.
            if (ds == null || ds.Tables == null || ds.Tables.Count == 0) { return queryResult; }

            //追价单列表
            List<RaldalinPriceTrace> priceList = ds.Tables[0].ToEntitiyList<RaldalinPriceTrace>();
            // Table 0 holds the page of tracks and the first cell of table 1 holds the total
            // count.
            int rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);

            queryResult.list = priceList;
            queryResult.count = rowCount;

            return queryResult;
        }
        /// <summary>
        /// Takes the shop's latest trace time from RaldalinPriceTraceDal, fetches tracks with it,
        /// then lets HHPriceHelper adjust the list by the shop config.
        /// </summary>
        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, String keyword, RaldalinConfig cfg, Int32 pageCurrent, Int32 pageSize)
        {
            RaldalinPriceTraceDal dal = new RaldalinPriceTraceDal();
            long priceTraceTime = dal.GetPriceTraceMaxTime(db, cfg.shopID);
            var data = GetPriceTrackByProc(db, keyword, priceTraceTime, cfg, pageCurrent, pageSize);
            data = HHPriceHelper.GetTracePriceByCfg(db, cfg, data);
            return data;
        }

        /// <summary>
        /// 删除的Type
        /// </summary>
        /// <param name="db"></param>
        /// <param name="keyword"></param>
        /// <param name="cfg"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinPriceTrace> GetDeletePriceTrack(IDataBase db, String keyword, RaldalinConfig cfg, Int32 pageCurrent, Int32 pageSize)
        {
            // Lists saved trace rows of this shop whose follow-price entry, for the same customer,
            // product and unit in one price type, no longer exists. Price and UpdateTime are
            // reported as -1. The where clause makes the customer, product and relation joins
            // required.
            string where = "";
            if (!String.IsNullOrEmpty(keyword))
            {
                where = " and(P.PFullName like '%'+@keyword+'%' or b.bFullName like '%'+@keyword+'%')";
            }

            string sql = string.Format(
              @"
              select -1 as Price,raldalin.ErpBtypeId,raldalin.ErpBtypeName,raldalin.ErpProductID,raldalin.ErpProductName,
                 raldalin.storeId,raldalin.SkuId,d.OwnerID as SkuOwnerId, d.EcShopProductID as ProductID,b.bFullName as storeName,-1 as UpdateTime,
                pu.Unit1 as erpunit,pu.Ordid as erpunitId
                   from RaldalinPriceTrace raldalin
                    left join btype b on b.brec=raldalin.ErpBtypeId
                    left join ptype p on p.prec=raldalin.ErpProductID
                    left join xw_PtypeUnit pu on p.ptypeid=pu.ptypeid  and raldalin.ErpUnitId=pu.Ordid
                    left join RaldalinCustomerRelations c on b.brec=c.ErpBtypeID and c.shopId={0}
                    left join RaldalinProductRelations  d on p.prec=d.ErpProductID and d.shopId={1}
                  where   		 
                  b.brec=raldalin.ErpBtypeId and p.prec=raldalin.ErpProductID
		          and p.prec=d.ErpProductID and b.brec=c.ErpBtypeID 
                  and Not Exists (
                   select  a.BtypeID from  xw_P_PriceFollow a where a.BtypeID=b.btypeid and a.PtypeID=p.PtypeID and a.unitId=raldalin.ErpUnitId and a.PRTypeId='0007'
                   )
                  and raldalin.Price not in (-1,-2,-3,-4)
                  and raldalin.shopId={2}  {3}",
                cfg.shopID, cfg.shopID, cfg.shopID, where
                );

            int rowCount = 0, pageCount = 0;
            db.ColumnNames = "*";
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y ", "y.ErpProductID");
            // The keyword parameter is always added, but the SQL uses it only when the keyword is
            // not empty.
            db.AddInParam("keyword", keyword);
            System.Data.DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return new QueryListResult<RaldalinPriceTrace>()
            {
                list = dt.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize,
                count = rowCount,
                pagecount = pageCount
            };
        }







        /// <summary>
        /// 取得全量的追价基础信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinPriceTrace> GetFullPriceTrack(IDataBase db, RaldalinConfig cfg, Int32 pageCurrent, Int32 pageSize)
        {
            // A full fetch uses the same procedure with no keyword and trace time 0, then applies
            // the same config step as GetPriceTrack.
            var data = GetPriceTrackByProc(db, "", 0, cfg, pageCurrent, pageSize);

            data = HHPriceHelper.GetTracePriceByCfg(db, cfg, data);
            return data;
        }
        #endregion
    }
}

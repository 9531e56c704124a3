/*
 * Reads ERP price data from SQL Server tables and turns it into paged rows for syncing prices to a
 * shop, keyed by the shop id in the config. One path compares live ERP prices against the
 * raldalinProductBasePrice snapshot and adds SKU details. A second path turns the configured price
 * relations into F-prefixed price columns, writes them into the positional PrePrice1 to PrePrice7
 * columns of RaldalinProductPrice, and reads them back under the same names. A third path finds
 * customer price-follow rows that are new, changed or removed compared with RaldalinPriceTrace.
 * Every method fills the shared IDataBase helper with parameters, a source, filters and a page
 * size, and only then calls GetResultToTable or ExecSQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System.Data;
using System.Web;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SP.V132
{
    /// <summary>
    /// Each public method overrides a member of IPrice and builds its SQL on the caller's
    /// IDataBase, so parameters and filters added here stay on that instance until it runs the
    /// query.
    /// </summary>
    public class Price : IPrice
    {
        /// <summary>
        /// Filled on first use and then kept for the life of this instance.
        /// </summary>
        private Dictionary<int, string> _PriceTypeTest = null;
        /// <summary>
        /// Maps a configured price-type number to the PRTypeId string used in the xw_P_PtypePrice
        /// joins. Indexing it with a number that is not a key throws KeyNotFoundException, and the
        /// query is never built.
        /// </summary>
        protected Dictionary<int, string> PriceTypeTest
        {
            get
            {
                if (_PriceTypeTest == null)
                {
                    _PriceTypeTest = new Client.Business.Sync.ERP.Version.HH.Base.Product().PriceTypeTest;
                }
                return _PriceTypeTest;
            }
        }

        /// <summary>
        /// The returned prefix is the same one used for the PrePrice1 to PrePrice7 columns that
        /// SetRaldalinProductPrice writes and GetSyncPreSalePrice reads.
        /// </summary>
        public override string GetPreSalePriceColName()
        {
            return "PrePrice";
        }
        /// <summary>
        /// Returns AND fragments that use the aliases p and qbp, so only queries that define both
        /// can embed the result. A null dictionary or one with none of the three keys gives an
        /// empty string, which adds no filter. Values are bound as parameters on the same db, so
        /// the returned text has to run on that instance. For example, {"ErpProductNo":"A1"} adds a
        /// LIKE test that matches any pusercode containing A1.
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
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

                if (dicWhere.ContainsKey("State"))
                {
                    db.AddInParam("State", dicWhere["State"]);
                    where += " AND qbp.State = @State ";
                }
            }
            return where;
        }

        /// <summary>
        /// Returns the stored base-price snapshot, one row per snapshot entry, for products that
        /// have a relation to this shop.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            var maxDate = ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID));
            var proWhere = GetProductWhereByDcWhere(db, dicWhere);
            // The WHERE tests on p and qp keep only rows where both joins matched, so those LEFT
            // JOINs act as inner joins. The name gets the KW full name appended after a space. A
            // product with no KW row ends with a trailing space.
            string productSql = $@"
                select  p.prec as ErpProductID,p.pusercode as ErpProductNo,(p.pfullname+' '+isnull(kw.kwfullname,'')) as ErpProductName,
                qbp.Price,qbp.MktPrice,qbp.CostPrice,qbp.unit,qbp.unitId,qbp.remark
                from raldalinProductBasePrice qbp
                left join ptype p on p.prec=qbp.erpProductId  and qbp.shopId={cfg.shopID}
                left join KWDetail kwd on p.ptypeid=kwd.Ptypeid
                left join KWtype kw on kwd.KWtypeid=kw.kwtypeid
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.prec and qp.shopID={cfg.shopID}
                where p.deleted=0 and p.psonnum=0 and qp.ErpProductID=p.prec and qp.shopID={cfg.shopID}
                {proWhere}
                ";


            // Wraps the query as derived table y so the helper can page it. y.ErpProductID is
            // passed as the key column.
            db.AddSelect($"({productSql})y", "y.ErpProductID");
            db.PageSize = pageSize;

            // The page's rows are mapped to RaldalinProductRelations. rowCount and pageCount come
            // back from the helper.
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();

        }
        /// <summary>
        /// Returns product/unit rows whose current ERP price or market price differs from the
        /// snapshot in raldalinProductBasePrice, or that have no snapshot row yet. SKU attributes
        /// and items are then attached to each row on the page.
        /// </summary>
        public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            var maxDate = new Client.Business.Sync.RALDALIN.RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID);
            var proWhere = GetProductWhereByDcWhere(db, dicWhere);
            // The first branch gives one row per flavour relation and the second covers relations
            // with ErpKWId=0. A missing snapshot makes qbp.price NULL, and a comparison with NULL
            // is never true, so the qbp.id is null test is what lets those rows in. For example,
            // ERP price 12.5 against a snapshot of 12.0 is returned, while 12.5 against 12.5 with
            // equal market prices is not. proWhere appears in both branches, but its parameters
            // were bound only once.
            string productSql = $@"
                -- 有口味
                select p.prec as ErpProductID,p.pusercode as ErpProductNo,(p.pfullname+' '+isnull(kw.kwfullname,'')) as ErpProductName,
                iSNull(pc1.Price,0) as Price,ISNULL(pc2.Price,0) as MktPrice,-1.00 as CostPrice,
                convert(bigint,pc1.RaldalinUpdateTime) PriceUpdateTime,qp.EcShopProductID,qp.EcShopSkuID,qp.ShopId,
                pu.Unit1 as unit,pu.Ordid as UnitID 
                from ptype p
                inner join xw_PtypeUnit pu on p.ptypeid=pu.ptypeid
                left join xw_P_PtypePrice pc1 on pu.Ordid=pc1.UnitId and pc1.ptypeid=p.ptypeid and pc1.PRTypeId='{PriceTypeTest[cfg.PriceType]}' 
                left join xw_P_PtypePrice pc2 on pu.Ordid=pc2.UnitId and pc2.ptypeid=p.ptypeid and pc2.PRTypeId='{PriceTypeTest[cfg.MktPriceType]}' 
                inner join KWDetail kwd on p.ptypeid=kwd.Ptypeid
                inner join KWType kw on kw.kwtypeid=kwd.KWtypeid                
                inner JOIN RaldalinProductRelationsDetail qp on qp.ErpProductID=p.prec and kw.kwrec=qp.ErpKWId and qp.shopID={cfg.shopID}
                LEFT join raldalinProductBasePrice qbp on p.prec=qbp.erpProductId and pu.Ordid=qbp.unitId and qbp.shopId={cfg.shopID}
                where p.deleted=0 and p.psonnum=0 and qp.shopID={cfg.shopID}
                AND ( isnull(pc1.price,0)!=qbp.price or isnull(pc2.price,0)!=qbp.MktPrice or qbp.id is null)
                {proWhere}

                UNION ALL

                -- 无口味
                select p.prec as ErpProductID,p.pusercode as ErpProductNo,p.pfullname as ErpProductName,
                iSNull(pc1.Price,0) as Price,ISNULL(pc2.Price,0) as MktPrice,-1.00 as CostPrice,
                convert(bigint,pc1.RaldalinUpdateTime) PriceUpdateTime,qp.EcShopProductID,qp.EcShopSkuID,qp.ShopId,
                pu.Unit1 as unit,pu.Ordid as UnitID 
                from ptype p
                inner join xw_PtypeUnit pu on p.ptypeid=pu.ptypeid
                left join xw_P_PtypePrice pc1 on pu.Ordid=pc1.UnitId and pc1.ptypeid=p.ptypeid and pc1.PRTypeId='{PriceTypeTest[cfg.PriceType]}' 
                left join xw_P_PtypePrice pc2 on pu.Ordid=pc2.UnitId and pc2.ptypeid=p.ptypeid and pc2.PRTypeId='{PriceTypeTest[cfg.MktPriceType]}'               
                inner JOIN RaldalinProductRelationsDetail qp on qp.ErpProductID=p.prec and qp.shopID={cfg.shopID}
                LEFT join raldalinProductBasePrice qbp on p.prec=qbp.erpProductId and pu.Ordid=qbp.unitId and qbp.shopId={cfg.shopID}
                where p.deleted=0 and p.psonnum=0 and qp.ErpKWId=0 and qp.shopID={cfg.shopID}
                AND ( isnull(pc1.price,0)!=qbp.price or isnull(pc2.price,0)!=qbp.MktPrice or qbp.id is null)
                {proWhere}
                ";


            db.AddSelect($"({productSql})y", "y.ErpProductID");
            // Sorting by ascending price update time puts the oldest changes on the first pages.
            db.SortColumnNames = "y.PriceUpdateTime asc";
            db.PageSize = pageSize;
            var list = db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
            // A null or empty page is returned unchanged, which skips the SKU lookup.
            if (list == null || !list.Any())
            {
                return list;
            }
            // The IN list is built only from the product ids on this page, with duplicates
            // removed, so the lookup stays as small as the page.
            var keys = list.Select(i => i.ErpProductID).Distinct().ToList();
            // Lists every KW entry for those products. The LEFT JOIN keeps entries that have no
            // SKU mapping for this shop, so those rows carry a null EcShopSkuID.
            string sql = $@"select b.prec,b.ptypeid,b.pusercode,b.pfullname,c.kwtypeid,c.kwusercode,c.kwfullname,c.kwrec,raldalin.EcShopSkuID
                        from kwdetail a
                        inner join ptype b  on a.Ptypeid = b.ptypeid
                        inner join kwtype c  on a.KWtypeid = c.kwtypeid
                        left join RaldalinProductRelationsDetail raldalin on raldalin.ErpProductID=b.prec and raldalin.ErpKWId=c.kwRec and raldalin.ShopId={cfg.shopID}
                        where b.prec in ({string.Join(",", keys)})";
            DataTable dt = db.GetDataTable(sql);
            // If no KW rows exist, the list is returned without SKU attributes or items.
            if (dt == null || dt.Rows == null || dt.Rows.Count == 0)
            {
                return list;
            }
            foreach (var item in list)
            {
                // DataTable.Select filters the rows loaded above to the current product, and the
                // helper calls build that item's SKU data from those rows.
                DataRow[] drs = dt.Select("prec='" + item.ErpProductID + "'");
                item.skuAttributes = ProductSPHelper.GetSkuAttrs(drs);
                item.items = ProductSPHelper.GetSkuInfo(item, drs);
            }
            return list;
        }

        /// <summary>
        /// Returns null, not an empty table, when the shop has no price relations. In that case
        /// rowCount stays 0.
        /// </summary>
        public override DataTable GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, string ErpProductNo, string ErpProductName, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            string select = "";
            string proWhere = "";
            var dal = new RaldalinDal();
            var list = dal.GetPriceRelations(db, cfg.shopID);
            if (list == null || list.Count == 0)
            {
                return null;
            }
            // Uses the newest snapshot time across the whole shop, not per product, as the cut-off
            // for changes.
            var dataTimeRow = db.GetDataRow($"select Max(RaldalinUpdateTime) as RaldalinUpdateTime from RaldalinProductPrice where shopId={cfg.shopID}");
            // With no row the cut-off is 0, so every ERP price group counts as changed.
            long maxUpdateTime = dataTimeRow == null ? 0 : dataTimeRow["RaldalinUpdateTime"].ToString().ToInt64IfNull();
            // This loop changes ErpPriceCode on the list items themselves, so any later use of the
            // same list sees the codes without the F.
            for (int i = 0, j = list.Count; i < j; i++)
            {
                var row = list[i];
                // The relation codes carry an F prefix, while xw_P_PriceType ids do not. For
                // example, "F0002" becomes "0002" here to match PRTypeId, and the column is
                // aliased back as F0002 so that SetRaldalinProductPrice can read it by that name.
                row.ErpPriceCode = row.ErpPriceCode.Replace("F", "");
                row.ErpPriceCode = row.ErpPriceCode.Replace("f", "");
                // SUM with CASE pivots the rows of a product/unit group into one column per price
                // type. A price type with no row in the group yields 0 through ISNULL.
                select += $",ISNULL(SUM(CASE xpp.PRTypeId WHEN '{row.ErpPriceCode}' THEN xpp.Price END),0) AS F{row.ErpPriceCode}";
            }
            // Picks groups changed after the cut-off or never snapshotted. For example, with a
            // cut-off of 5000, a group whose newest RaldalinUpdateTime is 5200 is included, and
            // one at 4800 that already has a snapshot is not.
            proWhere = $" AND (Xwprice.RaldalinUpdateTime>{maxUpdateTime} or qpp.ID is NULL)";
            if (!string.IsNullOrEmpty(ErpProductName))
            {
                proWhere += " AND  p.pfullname like '%'+@ErpProductName+'%' ";
                db.AddInParam("ErpProductName", ErpProductName);
            }
            if (!string.IsNullOrEmpty(ErpProductNo))
            {
                proWhere += " AND  p.pusercode like '%'+@ErpProductNo+'%' ";
                db.AddInParam("ErpProductNo", ErpProductNo);
            }
            // The Xwprice subquery uses the latest RaldalinUpdateTime within each product/unit
            // group as that group's change time.
            string sql = $@"
            (select qpp.ID, qpr.ErpProductNo,p.prec as ErpProductID,qpr.shopID,
            (qpr.ErpProductName+' '+isnull(kw.kwfullname,'')) as ErpProductName,qpr.ID as ProductRelationsID,
            qpr.EcshopSkuID,pu.Unit1 as erpunit,pu.Ordid as erpunitId,Xwprice.*,isnull(kw.kwrec,0) as ErpKWId
            from RaldalinProductRelationsDetail qpr
            inner join ptype p  on qpr.ErpProductID=p.prec and qpr.ShopId={cfg.shopID}
            inner join xw_PtypeUnit pu on p.ptypeid=pu.PTypeId
            left join (
                select kwd.Ptypeid,kwt.kwrec,kwt.kwfullname 
                from KWDetail kwd 
                inner join KWType kwt on kwt.kwtypeid=kwd.KWtypeid
            ) kw on p.ptypeid=kw.Ptypeid and kw.kwrec=qpr.ErpKwId and qpr.shopId={cfg.shopID}
            LEFT JOIN RaldalinProductPrice qpp on qpp.ErpProductId=p.prec and pu.Ordid=qpp.ErpUnitId and qpp.ErpKWId=qpr.ErpKWId and qpp.shopId={cfg.shopID}
            LEFT JOIN(
              select xpp.ptypeID,xpp.UnitId,CONVERT(bigint,MAX(RaldalinUpdateTime)) as RaldalinUpdateTime {select}
              from xw_P_PtypePrice xpp 
              GROUP BY xpp.PTypeId,xpp.UnitId
            )Xwprice on p.ptypeid=Xwprice.ptypeID and Xwprice.UnitId=pu.Ordid
            WHERE 
                qpr.shopID={cfg.shopID} {proWhere})y";
            // y.Id is the snapshot ID, which is NULL for rows not yet in RaldalinProductPrice.
            db.AddSelect(sql, "y.Id");
            // Sorting by relation id gives a stable page order across calls.
            db.SortColumnNames = "y.ProductRelationsID asc";
            db.PageSize = pageSize;
            // The page count is received but not returned to the caller.
            int pageCount = 0;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
        }
        /// <summary>
        /// Lists up to seven ERP price types, joined with any shop mapping. RelationsType "1" keeps
        /// mapped types, "2" keeps unmapped ones, and any other value keeps both.
        /// </summary>
        public override List<RaldalinPriceRelations> GetRaldalinPriceRelations(IDataBase db, string keyWord, string RelationsType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            List<RaldalinPriceRelations> list = new List<RaldalinPriceRelations>();
            db.PageSize = pageSize;
            db.AddSelect($@"
                (select top 7 * from xw_P_PriceType  where PRTypeId in ('0002','0003','0004') or IsSystem=0 order by PRTypeId asc)p 
                LEFT JOIN RaldalinPriceRelations qp on 'F'+p.PRTypeId=qp.ErpPriceCode and qp.shopID=" + shopID, "p.PRTypeId");
            // A mapped type is one whose 'F'+PRTypeId matches an ErpPriceCode in
            // RaldalinPriceRelations for this shop.
            if (RelationsType == "1")
            {
                db.AddFilter("qp.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qp.ID is null");
            }
            // ErpPriceID is always 0 here, and ErpPriceCode is rebuilt with the F prefix so it
            // matches the stored relation codes.
            db.ColumnNames = @"qp.ID,0 as ErpPriceID,'F'+p.PRTypeId as ErpPriceCode,p.PRName as ErpPriceOldName,
           p.PRDisName as ErpPriceNewName,qp.EcshopPriceID,qp.EcshopPriceName,qp.CreateTime";
            if (!string.IsNullOrEmpty(keyWord))
            {
                db.AddInParam("keyWord", keyWord);
                // Filters added through AddFilter are ANDed with the others by the db helper.
                // The helper wraps each filter in parentheses, so this OR string stays whole.
                db.AddFilter(" p.PRDisName like '%'+@keyWord+'%' or p.PRName like '%'+@keyWord+'%' or qp.EcshopPriceName like '%'+@keyWord+'%'");
            }
            int pageCount = 0;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinPriceRelations>();
        }
        /// <summary>
        /// Inserts or updates one RaldalinProductPrice row from a row produced by
        /// GetUnSyncPreSalePrice. It returns false without writing when the shop has no price
        /// relations.
        /// </summary>
        public override bool SetRaldalinProductPrice(IDataBase db, DataRow dr)
        {
            var dal = new RaldalinDal();
            var list = dal.GetPriceRelations(db, dr["shopID"].ToInt32IfNull());
            if (list == null || list.Count == 0)
            {
                return false;
            }
            db.AddInParam("ID", dr["ID"]);
            db.AddInParam("ProductRelationsID", dr["ProductRelationsID"]);
            db.AddInParam("ErpProductId", dr["ErpProductID"]);
            db.AddInParam("ErpUnitId", dr["ErpUnitId"]);
            db.AddInParam("ErpUnit", dr["ErpUnit"]);
            db.AddInParam("shopId", dr["shopId"]);
            db.AddInParam("RaldalinUpdateTime", dr["RaldalinUpdateTime"].ToInt64IfNull());
            db.AddInParam("ErpKWId", dr["ErpKWId"]);
            // An ID that converts to 0, as for a row with no snapshot yet, selects the INSERT
            // path.
            bool IsAdd = dr["ID"].ToInt32IfNull() == 0;
            string fieldCol = "";
            string valueCol = "";
            // Column positions depend on the order in which GetPriceRelations returns the list.
            // GetSyncPreSalePrice relies on that same order to map PrePrice1, PrePrice2 and so on
            // back to codes. For example, if the first relation is F0002, PrePrice1 gets
            // dr["F0002"].
            for (int i = 0, j = list.Count; i < j; i++)
            {
                var row = list[i];
                row.ErpPriceCode = row.ErpPriceCode.Replace("F", "");
                row.ErpPriceCode = row.ErpPriceCode.Replace("f", "");
                string name = string.Format("PrePrice{0}", i + 1);
                string priceColName = "F" + row.ErpPriceCode;
                // Only seven PrePrice columns are written, so any relation beyond the seventh is
                // ignored. This matches the top 7 limit in GetRaldalinPriceRelations.
                if (i + 1 <= 7)
                {
                    // The DataRow indexer throws ArgumentException if dr has no column with this
                    // name, so dr must come from a query built from the same relations.
                    decimal salePrice = dr[priceColName].ToDecimalIfNull();
                    db.AddInParam(name, salePrice);
                    if (IsAdd)
                    {
                        fieldCol += "," + name;
                        valueCol += ",@" + name;
                    }
                    else
                    {
                        fieldCol += $",{name}=@{name}";
                    }

                }

            }
            string sql = "";
            if (IsAdd)
            {
                // fieldCol and valueCol each begin with a comma, so they attach directly after the
                // fixed ErpKWId column and @ErpKWId value.
                sql = $@"INSERT INTO [RaldalinProductPrice](shopId,[ProductRelationsID],ErpProductId,ErpUnitId,ErpUnit,RaldalinUpdateTime,ErpKWId {fieldCol}) VALUES(@shopId,@ProductRelationsID,@ErpProductId,@ErpUnitId,@ErpUnit,@RaldalinUpdateTime,@ErpKWId {valueCol}); ";

            }
            else
            {
                // The update matches on product, unit, flavour and shop rather than on ID, so
                // only the snapshot row for that combination is overwritten.
                sql = $"update RaldalinProductPrice set shopId=@shopId,ProductRelationsID=@ProductRelationsID,ErpProductId=@ErpProductId,ErpUnitId=@ErpUnitId,ErpUnit=@ErpUnit,RaldalinUpdateTime=@RaldalinUpdateTime,ErpKWId=@ErpKWId {fieldCol} where ErpProductId=@ErpProductId and ErpUnitId=@ErpUnitId and ErpKWId=@ErpKWId and shopId=@shopId;";
            }
            // The caller gets the helper's success result for the single statement.
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// A null query gives an empty table. If no relations exist, the result is null and
        /// query.rowCount is set to 0.
        /// </summary>
        public override DataTable GetSyncPreSalePrice(IDataBase db, int shopID, QuerySyncPreSalePriceParam query)
        {
            if (query == null)
                return new DataTable();

            var dal = new RaldalinDal();
            var list = dal.GetPriceRelations(db, shopID);
            if (list == null || list.Count == 0)
            {
                query.rowCount = 0;
                return null;
            }
            string select = "";
            int rowCount;
            int pageCount;

            List<string> preWhereList = new List<string>();
            for (int i = 0, j = list.Count; i < j; i++)
            {
                var item = list[i];
                item.ErpPriceCode = item.ErpPriceCode.Replace("F", "");
                item.ErpPriceCode = item.ErpPriceCode.Replace("f", "");
                // This turns the positional PrePrice columns back into F-prefixed price codes, the
                // reverse of SetRaldalinProductPrice.
                select += $",PrePrice{i + 1} as F{item.ErpPriceCode}";
                // When PriceType is non-zero, a row passes if any PrePrice column equals it. For
                // example, with two relations and PriceType 5 the filter is PrePrice1=5 OR
                // PrePrice2=5.
                preWhereList.Add($" PrePrice{i + 1}={query.PriceType} ");
            }
            db.PageSize = query.pageSize;
            db.AddSelect($@"RaldalinProductPrice qpp 
                    LEFT JOIN RaldalinProductRelationsDetail qpr on qpp.ProductRelationsID=qpr.ID and qpr.ErpKWId=qpp.ErpKWId and qpr.shopID={shopID}
                    left join Kwtype kw on qpr.ErpKWId=kw.kwrec", "qpp.ID");
            // Keeps only snapshots whose relation detail still exists for this shop, which turns
            // the LEFT JOIN into a required match.
            db.AddFilter("qpr.ID is not null");
            if (query.PriceType != 0)
            {
                db.AddFilter(string.Join(" OR ", preWhereList));
            }
            // The F-prefixed aliases built above are appended after the fixed columns.
            db.ColumnNames = "qpr.ErpProductID,qpr.ErpProductNo,(qpr.ErpProductName+' '+isnull(kw.kwfullname,'')) as ErpProductName,qpp.erpunit,qpp.erpunitId" + select;
            db.AddWhereByTextBox("qpr.ErpProductNo", query.ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("qpr.ErpProductName", query.ErpProductName, QueryOperator.Like);
            DataTable dataTable = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            // Paging totals are returned through the query object instead of out parameters.
            query.rowCount = rowCount;
            query.pageCount = pageCount;
            return dataTable;
        }

        public override string GetDBTS(IDataBase db)
        {
            string sql = "SELECT top 1 @@DBTS from  xw_P_PriceFollow";
            var dbts = db.GetBytes(sql);
            var dal = new RaldalinDal();
            return dal.ConvertToTimeSpanString(dbts);
        }

        /// <summary>
        /// Returns customer price-follow rows for PRTypeId '0007' that the trace table has not yet
        /// caught up with, paged by update time.
        /// </summary>
        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db, string keyword,RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            string where = "";
            if (!string.IsNullOrEmpty(keyword))
            {
                where = " and(P.PFullName like '%'+@keyword+'%' or b.bFullName like '%'+@keyword+'%')";
            }
            // The newest traced time for the shop divides the rows into changed ones, handled by
            // the first branch, and older ones, handled by the second.
            var maxTime = new RaldalinPriceTraceDal().GetPriceTraceMaxTime(db, cfg.shopID);
            // The first part returns customer price-follow rows changed since the last traced
            // time. The second returns older rows that have never been traced for this customer, product
            // and unit.
            string sql = $@"
               select a.Price as Price,b.brec as ErpBtypeId,b.bFullName as ErpBtypeName,p.prec as ErpProductID,P.PFullName+' '+isnull(kw.kwfullname,'') as ErpProductName,
                c.EcShopStoreID as storeId,d.EcShopSkuID as skuId,d.OwnerID as SkuOwnerId,
                d.EcShopProductID as ProductID,b.bFullName as storeName,pu.Unit1 as erpunit,pu.Ordid as erpunitId,
                convert(bigint,a.RaldalinUpdateTime) UpdateTime
                from 
                xw_P_PriceFollow a with(nolock)
                left join btype b with(nolock) on a.BtypeID=b.btypeid
                left join ptype p with(nolock) on a.PtypeID=p.ptypeid
                left join xw_PtypeUnit pu with(nolock) on p.ptypeid=pu.ptypeid  and a.UnitId=pu.Ordid
                left join RaldalinCustomerRelations c with(nolock) on b.brec=c.ErpBtypeID and c.shopId={cfg.shopID}
                left join RaldalinProductRelationsDetail d with(nolock) on p.prec=d.ErpProductID and d.shopId={cfg.shopID}
                left join KWtype kw with(nolock) on kw.kwrec=d.ErpKWId
                where  
                 a.PRTypeId='0007'
                and a.RaldalinUpdateTime>{maxTime}  {where} 
                union all 
select a.Price as Price,b.brec as ErpBtypeId,b.bFullName as ErpBtypeName,p.prec as ErpProductID,P.PFullName+' '+isnull(kw.kwfullname,'') as ErpProductName,
                c.EcShopStoreID as storeId,d.EcShopSkuID as skuId,d.OwnerID as SkuOwnerId,
                d.EcShopProductID as ProductID,b.bFullName as storeName,pu.Unit1 as erpunit,pu.Ordid as erpunitId,
                convert(bigint,a.RaldalinUpdateTime) UpdateTime
                from 
                xw_P_PriceFollow a with(nolock)
                left join btype b with(nolock) on a.BtypeID=b.btypeid
                left join ptype p with(nolock) on a.PtypeID=p.ptypeid
                left join xw_PtypeUnit pu with(nolock) on p.ptypeid=pu.ptypeid  and a.UnitId=pu.Ordid
                left join RaldalinCustomerRelations c with(nolock) on b.brec=c.ErpBtypeID and c.shopId={cfg.shopID}
                left join RaldalinProductRelationsDetail d with(nolock) on p.prec=d.ErpProductID and d.shopId={cfg.shopID}
                left join KWtype kw with(nolock) on kw.kwrec=d.ErpKWId
                where  
                 a.PRTypeId='0007'
                and a.RaldalinUpdateTime<={maxTime}
                and not exists(select ID  from RaldalinPriceTrace raldalin with(nolock) where  b.brec=raldalin.ErpBtypeId and p.prec=raldalin.ErpProductID and a.unitId=raldalin.ErpUnitId and raldalin.shopId={cfg.shopID}) {where}
                ";
            int rowCount;
            int pageCount;
            db.ColumnNames = "*";
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y ", "y.UpdateTime");
            // The keyword parameter is bound even when the keyword filter was not added to the
            // SQL.
            db.AddInParam("keyword", keyword);
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return new QueryListResult<RaldalinPriceTrace>() { list = dt.ToEntitiyList<RaldalinPriceTrace>(), pagesize = pageSize, count = rowCount, pagecount = pageCount };
        }

        /// <summary>
        /// Returns traced customer prices whose PRTypeId '0007' price-follow row no longer exists,
        /// with Price and UpdateTime set to -1 in the output.
        /// </summary>
        public override QueryListResult<RaldalinPriceTrace> GetDeletePriceTrack(IDataBase db, string keyword, RaldalinConfig cfg,int pageCurrent, int pageSize)
        {
            string where = "";
            if (!string.IsNullOrEmpty(keyword))
            {
                where = " and(P.PFullName like '%'+@keyword+'%' or b.bFullName like '%'+@keyword+'%')";
            }
            // The WHERE repeats the join keys of b, p, d and c, so only trace rows that match all
            // four are returned. Trace rows whose stored Price is -1, -2, -3 or -4 are left out.
            string sql = $@"
              select -1 as Price,raldalin.ErpBtypeId,raldalin.ErpBtypeName,raldalin.ErpProductID,raldalin.ErpProductName,
                 raldalin.storeId,raldalin.SkuId,d.OwnerID as SkuOwnerId, d.EcShopProductID as ProductID,b.bFullName as storeName,-1 as UpdateTime,
                pu.Unit1 as erpunit,pu.Ordid as erpunitId
                   from RaldalinPriceTrace raldalin
                    left join btype b on b.brec=raldalin.ErpBtypeId
                    left join ptype p on p.prec=raldalin.ErpProductID
                    left join xw_PtypeUnit pu on p.ptypeid=pu.ptypeid  and raldalin.ErpUnitId=pu.Ordid
                    left join RaldalinCustomerRelations c on b.brec=c.ErpBtypeID and c.shopId={cfg.shopID}
                    left join RaldalinProductRelations  d on p.prec=d.ErpProductID and d.shopId={cfg.shopID}
                  where   		 
                  b.brec=raldalin.ErpBtypeId and p.prec=raldalin.ErpProductID
		          and p.prec=d.ErpProductID and b.brec=c.ErpBtypeID 
                  and Not Exists (
                   select  a.BtypeID from  xw_P_PriceFollow a where a.BtypeID=b.btypeid and a.PtypeID=p.PtypeID and a.unitId=raldalin.ErpUnitId and a.PRTypeId='0007'
                   )
                  and raldalin.Price not in (-1,-2,-3,-4)
                  and raldalin.shopId={cfg.shopID}  {where}";
            int rowCount;
            int pageCount;
            db.ColumnNames = "*";
            db.PageSize = pageSize;
            // Paging is keyed on ErpProductID because every UpdateTime in this result is -1.
            db.AddSelect("(" + sql + ")y ", "y.ErpProductID");
            db.AddInParam("keyword", keyword);
            DataTable dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return new QueryListResult<RaldalinPriceTrace>() { list = dt.ToEntitiyList<RaldalinPriceTrace>(), pagesize = pageSize, count = rowCount, pagecount = pageCount };
        }
    }
}

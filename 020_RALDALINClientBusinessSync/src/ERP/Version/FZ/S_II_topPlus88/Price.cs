/*
 * Builds SQL Server queries and one write statement for syncing ERP prices to an online shop. Each
 * query method follows the same order: register parameters on the shared IDataBase, hand a derived
 * table to AddSelect, set PageSize and often the sort and column list, then call GetResultToTable,
 * so all of that state has to be in place before the read. The pre-sale methods call
 * GetPriceRelations and turn each relation's price code into a column name, which makes the SQL
 * shape depend on the relations configured for a shop. PriceTypeTest maps the config's integer
 * price types to ERP price type ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System.Data;

using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus88
{
    public class Price : IPrice
    {
		/// <summary>
		/// Stays null until PriceTypeTest is first read, then holds the map for the rest of this
		/// instance's life.
		/// </summary>
		private Dictionary<int, string> _PriceTypeTest = null;

        public override string GetDBTS(IDataBase db)
        {
            // @@DBTS is the current database's last-used rowversion value, returned as binary(8),
            // so db.GetBytes reads raw bytes for the string conversion.
            string executeSql = "SELECT  @@DBTS";
            return new RALDALIN.RaldalinDal().ConvertToTimeSpanString(db.GetBytes(executeSql));
        }

        /// <summary>
        /// 获取要同步的价格列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinPriceTrace> GetPriceTrack(IDataBase db,string keyword,RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            // Rows whose ERP update time is greater than this value count as changed since the
            // last sync for the shop.
            long sqlMaxDBTS = new RaldalinPriceTraceDal().GetPriceTraceMaxTime(db, cfg.shopID);

            string keyWhere = "";
            // The keyword clause is placed inside the inner select at {2}, where the aliases p and
            // b are in scope, and it is matched through the @keyword parameter.
            if (!string.IsNullOrEmpty(keyword))
            {
                keyWhere = " and(p.fullname like '%'+@keyword+'%' or b.fullname like '%'+@keyword+'%')";
                db.AddInWhere("keyword", keyword);
            }

            // The outer id is the existing RaldalinPriceTrace id for the SKU and customer in this
            // shop, or 0 when there is none. A row is returned when its update time is newer than
            // sqlMaxDBTS, or when no trace exists yet. The inner condition b.Rec=c.ErpBtypeID
            // drops customers that have no relation row for the shop, even though the join is
            // written as LEFT. The product name is the ERP name followed by the colour and size
            // names.
            string sql = string.Format(
            @"select a.ErpBtypeId,a.Price,a.ErpBtypeName,a.ErpProductID,a.storeId,a.storeName,a.UpdateTime,a.ErpUnit,
                 (a.ErpProductName+iSNULL(d.ErpColorName,'')+ISNULL(d.ErpSizeName,'')) as ErpProductName,
				d.EcShopSkuID as skuId,d.OwnerID as SkuOwnerId,
                d.EcShopProductID as ProductID,d.shopId,
				isnull(( select top 1 Id from RaldalinPriceTrace where skuId=d.EcShopSkuID and ErpBtypeId=a.ErpBtypeId and shopId={0} ),0) as id
              from ( 
                    select 
                    a.SalePrice as Price,b.Rec as ErpBtypeId,b.FullName as ErpBtypeName,p.Rec as ErpProductID,p.Unit1 as ErpUnit,
                    P.FullName as ErpProductName,c.EcShopStoreID as storeId,b.FullName as storeName,convert(bigint,a.RaldalinUpdateTime) UpdateTime
                    from 
                    PriceTrace a
                    left join ptype p on a.PtypeID=p.typeId
                    left join btype b on a.BtypeID=b.typeId
                    left join RaldalinCustomerRelations c on b.Rec=c.ErpBtypeID and c.shopId={1}
                    where b.Rec=c.ErpBtypeID and a.SaleDate IS NOT NULL 
                    {2}
                ) a
                INNER JOIN RaldalinProductRelationsDetail  d on a.ErpProductID=d.ErpProductID and d.shopId={3}
                where a.ErpProductID=d.ErpProductID  and d.shopId={4}
               and ( a.UpdateTime>{5}
                    or NOT EXISTS( select Id from RaldalinPriceTrace where skuId=d.EcShopSkuID and ErpBtypeId=a.ErpBtypeId  and shopId={6})
                )", cfg.shopID, cfg.shopID, keyWhere, cfg.shopID, cfg.shopID, sqlMaxDBTS, cfg.shopID);

            int rowCount = 0, pageCount = 0;
            // Every column of the derived table y is returned, and y.ErpProductID is passed as the
            // second AddSelect argument.
            db.ColumnNames = "*";
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y ", "y.ErpProductID");
            // Sorting by id ascending puts untracked rows, which have id 0, first. For example,
            // ids 12, 0, 5, 0 come back as 0, 0, 5, 12.
            db.SortColumnNames = "id asc";

            DataTable table = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);

            return new QueryListResult<RaldalinPriceTrace>()
            {
                list = table.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize,
                count = rowCount,
                pagecount = pageCount,
            };


        }

        /// <summary>
        /// Lists stored traces whose ERP product and customer pair no longer has any PriceTrace
        /// row. Price and UpdateTime are set to -1 on these rows to mark them as deletions.
        /// </summary>
        public override QueryListResult<RaldalinPriceTrace> GetDeletePriceTrack(IDataBase db, string keyword, RaldalinConfig cfg, int pageCurrent, int pageSize)
        {
            string keyWhere = "";
            if (!string.IsNullOrEmpty(keyword))
            {
                keyWhere = " and(p.fullname like '%'+@keyword+'%' or b.fullname like '%'+@keyword+'%')";
                db.AddInWhere("keyword", keyword);
            }
            // The inner joins are written as LEFT, but the WHERE clause needs both the btype and
            // the ptype to exist. A trace whose customer or product has been removed from the ERP
            // is therefore not listed here.
            string sql = string.Format(
            @"
            ----同步删除
                select -1 as Price,raldalin.ErpBtypeId,raldalin.ErpBtypeName,raldalin.ErpProductID,raldalin.ErpProductName,
                 raldalin.storeId,raldalin.SkuId,d.OwnerID as SkuOwnerId, d.EcShopProductID as ProductID,b.FullName as storeName,
                  -1 as UpdateTime
                   from RaldalinPriceTrace raldalin
                    left join btype b on b.Rec=raldalin.ErpBtypeId and raldalin.shopId={0}      
                    left join ptype p on p.Rec=raldalin.ErpProductID and raldalin.shopId={1}      
                    left join RaldalinCustomerRelations c on b.Rec=c.ErpBtypeID and c.shopId={2}
                    left join RaldalinProductRelationsDetail  d on p.Rec=d.ErpProductID and raldalin.skuId=d.EcShopSkuID and d.shopId={3}
                  where   		 
                   b.Rec=raldalin.ErpBtypeId and p.Rec=raldalin.ErpProductID
		          and NOT EXISTS(
                      select SalePrice from PriceTrace where PtypeID=p.typeId and BtypeID=b.typeid 
                  )
                 {4}",
             cfg.shopID, cfg.shopID, cfg.shopID, cfg.shopID, keyWhere);

            db.ColumnNames = "*";
            db.PageSize = pageSize;
            db.AddSelect("(" + sql + ")y ", "y.ErpProductID");
            // Sorting is by ErpProductID here because this query has no id column.
            db.SortColumnNames = "ErpProductID asc";

            int rowCount = 0, pageCount = 0;
            DataTable table = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);

            return new QueryListResult<RaldalinPriceTrace>()
            {
                list = table.ToEntitiyList<RaldalinPriceTrace>(),
                pagesize = pageSize,
                count = rowCount,
                pagecount = pageCount,
            };
        }

        public override string GetPreSalePriceColName()
        {
            return "YSSJ";
        }

        protected Dictionary<int, string> PriceTypeTest
        {
            get
            {
                // The first read builds one Product and keeps a reference to its PriceTypeTest.
                // Later reads reuse it without creating another Product.
                if (_PriceTypeTest == null)
                {
                    Product pdt = new Product();

                    _PriceTypeTest = pdt.PriceTypeTest;
                }
                return _PriceTypeTest;
            }
        }


        /// <summary>
        /// Builds AND clauses for the keys that are present and adds matching parameters to db. A
        /// null dictionary gives an empty string. The State filter refers to alias qbp, so it only
        /// works in queries that join raldalinProductBasePrice as qbp.
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere) 
        {
            string str = "";
            if (dicWhere != null)
            {
                if (dicWhere.ContainsKey("ErpProductNo"))
                {
                    db.AddInParam("ErpProductNo", dicWhere["ErpProductNo"]);
                    // Each clause starts with " AND ", so the result can only be appended after an
                    // existing WHERE.
                    str += " AND p.usercode like '%'+@ErpProductNo+'%' ";
                }
                if (dicWhere.ContainsKey("ErpProductName"))
                {
                    db.AddInParam("ErpProductName", dicWhere["ErpProductName"]);
                    str += " AND p.fullname like '%'+@ErpProductName+'%'";
                }
                if (dicWhere.ContainsKey("State"))
                {
                    db.AddInParam("State", dicWhere["State"]);
                    str += " AND qbp.state = @State";
                }
            }
            return str;
        }
		
		
		   /// <summary>
        /// 获取未同步的平台商品价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="dicWhere"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg
            , Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            // Runs before AddSelect so that the filter parameters are registered on the same db
            // that executes the paged query.
            string dcWhere = GetProductWhereByDcWhere(db, dicWhere);

            // Returns SKUs that are linked to this shop and not deleted on the platform, for ERP
            // products that are not deleted and have sonnum=0. A SKU qualifies when it has no base
            // price row, or when its current ERP price for cfg.PriceType differs from the stored
            // base price. If the product has no price row of that type, the subquery is NULL and
            // the != test is not true, so the SKU shows up only when it has no base price row. An
            // indexer lookup of a price type missing from PriceTypeTest throws
            // KeyNotFoundException.
            string sql2 = string.Format(@"
                select 
                qp.EcShopProductID,qp.EcShopSkuID,p.rec as ErpProductID,p.usercode as ErpProductNo,
                p.fullname+' '+isnull(qp.ErpColorName,'')+isnull(qp.ErpSizeName,'')  as ErpProductName,p.barCode as barCode,
                isnull((select price from PtypePrice pp where pp.Ptypeid=p.typeid and PriceTypeid='{1}'),0) as Price,
                -1.00 as CostPrice,
                isnull((select price from PtypePrice pp where pp.Ptypeid=p.typeid and PriceTypeid='{2}'),0) as mktPrice,
                p.unit1 as unit,
                p.unit2 as BigUnit1,
                p.UnitRate1 as UnitRate1,
                qp.shopId
                from RaldalinProductRelationsDetail qp 
                inner JOIN ptype p on qp.ErpProductID=p.rec and qp.shopID={0} and qp.IsEcDelete=0
                LEFT join raldalinProductBasePrice qbp on p.rec=qbp.erpProductId and qbp.shopId={0} and qp.EcShopSkuID=qbp.EcShopSkuID
                 where p.deleted=0 and p.sonnum=0 and qp.ErpProductID=p.rec and qp.shopId={0}
                and (qbp.id is null or (select price from PtypePrice pp where pp.Ptypeid=p.typeid and PriceTypeid='{1}')!=qbp.Price )
                {3}
                ", cfg.shopID, PriceTypeTest[cfg.PriceType], PriceTypeTest[cfg.MktPriceType], dcWhere);

            db.AddSelect(string.Format("({0})y", sql2), "y.ErpProductID");
			db.SortColumnNames="y.ErpProductID asc";
            db.PageSize = pageSize;
            // Paging fills rowCount and pageCount, and the rows are mapped onto
            // RaldalinProductRelations.
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// 获取已同步的平台商品价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="dicWhere"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg
            , Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            ConvertHelper.LongToMSSqlTimeSpan(new RALDALIN.RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID));
            // 获取查询条件对应的SQL
            string dcWhere = GetProductWhereByDcWhere(db, dicWhere);

            // Starts from the stored base prices and returns the synced Price, CostPrice, mktPrice
            // and remark. The WHERE tests on p and qp remove base prices whose relation detail or
            // ERP product is missing, deleted, or has a nonzero sonnum.
            string sql2 =string.Format(@"
                select 
                qp1.EcShopProductID,qp.EcShopSkuID,p.rec as ErpProductID,p.usercode as ErpProductNo,
                p.fullname+' '+isnull(qp.ErpColorName,'')+isnull(qp.ErpSizeName,'') as ErpProductName,p.barCode as barCode,
                 qbp.Price,qbp.CostPrice,qbp.mktPrice,p.unit1 as unit,p.unit2 as BigUnit1,p.UnitRate1 as UnitRate1,qbp.remark
                from raldalinProductBasePrice qbp 
                left join RaldalinProductRelationsDetail qp on qbp.erpProductId=qp.ErpProductID and qp.shopID={0} and qp.EcShopSkuID=qbp.EcShopSkuID
                LEFT JOIN RaldalinProductRelations qp1 on qp.ErpProductID=qp1.ErpProductID and qp1.shopID={0}
                LEFT JOIN ptype p on qp.ErpProductID=p.rec and qp.shopID={0} 
                where p.deleted=0 and p.sonnum=0 and qp.ErpProductID=p.rec  and qp.shopId={0}
                 {1}
                ", cfg.shopID, dcWhere);

            // Here the paging key is y.ErpProductID, and this method does not set SortColumnNames.
            db.AddSelect(string.Format("({0})y", sql2), "y.ErpProductID");

            db.PageSize = pageSize;
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }


        /// <summary>
        /// 获取电商平台和商派价目表对应关系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="keyWord"></param>
        /// <param name="RelationsType">1:已经关联的价目表,2:未关联的价目表</param>
        /// <param name="shopID"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<RaldalinPriceRelations> GetRaldalinPriceRelations(IDataBase db, string keyWord, string RelationsType
            , int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            db.PageSize = pageSize;
            // 10个价目表备选
            db.AddSelect(@"
                (select top 10 PriceTypeID,PriceName,DisplayName,SortLevel from PriceType where type='S' order by SortLevel asc)p 
                LEFT JOIN RaldalinPriceRelations qp on p.PriceTypeID=qp.ErpPriceCode and qp.shopID=" + shopID.ToString(), "p.SortLevel");
            // "1" keeps only price types that have a relation row, "2" keeps only those without
            // one, and any other value applies no relation filter.
            if (RelationsType == "1")
            {
                db.AddFilter("qp.ID is not null");
            }
            else if (RelationsType == "2")
            {
                db.AddFilter("qp.ID is null");
            }

            // ErpPriceID is always the constant 0. The ERP code, old name and display name come
            // from PriceType, and the shop-side fields come from the relation row, which are NULL
            // when there is none.
            db.ColumnNames =
           @"qp.ID,0 as ErpPriceID,p.PriceTypeID as ErpPriceCode,p.PriceName as ErpPriceOldName,
           p.DisplayName as ErpPriceNewName,qp.EcshopPriceID,qp.EcshopPriceName,qp.CreateTime";
            // The keyword is matched against the ERP price name, the display name and the shop
            // price name.
            if (!string.IsNullOrEmpty(keyWord))
            { 
                db.AddInParam("keyWord", keyWord);
                db.AddFilter(" (p.PriceName like '%'+@keyWord+'%' or p.DisplayName like '%'+@keyWord+'%' or qp.EcshopPriceName like '%'+@keyWord+'%')");
            }
            int pageCount = 0;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinPriceRelations>();
        }
        /// <summary>
        /// 获取未同步的平台商品预售价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="ErpProductNo">商品code</param>
        /// <param name="ErpProductName">商品名称</param>
        /// <param name="pageCurrent">當前頁</param>
        /// <param name="pageSize">每頁顯示的條數</param>
        /// <param name="rowCount">總記錄數</param>
        /// <returns></returns>
        public override DataTable GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg
            , string ErpProductNo, string ErpProductName, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            string clmSql = "";
            string whereSql = "";

            RaldalinDal raldalinDal = new RaldalinDal();

            List<RaldalinPriceRelations> prList = raldalinDal.GetPriceRelations(db, cfg.shopID);

            // Returns null when the shop has no price relations. In that case rowCount stays 0,
            // and callers have to handle a null table.
            if (prList == null || prList.Count == 0)
            {
                return null;
            }

            string mainSql = "";
            List<string> clmSql2 = new List<string>();

            for (int i = 0, j = prList.Count; i < j; i++)
            {
                var pr = prList[i];

                // 去除旧商派价目表编码里面可能存在的f
                pr.ErpPriceCode = pr.ErpPriceCode.Replace("F", "");
                pr.ErpPriceCode = pr.ErpPriceCode.Replace("f", "");

                // Pivots PtypePrice into one column per price code. SUM(CASE ...) picks the price
                // of that type for each product, and ISNULL turns a missing price into 0.
                clmSql += string.Format(",ISNULL(SUM(CASE xpp.PriceTypeId WHEN '{0}' THEN xpp.Price END),0) AS {0}", pr.ErpPriceCode);

                mainSql = mainSql + ",ISNULL(pp." + pr.ErpPriceCode + ",0) as " + pr.ErpPriceCode + " ";

                // A stored price of -1 or lower is left out of the change test. With codes A and
                // B, the joined condition is (pp.A!=qpp.A and qpp.A>-1)or(pp.B!=qpp.B and
                // qpp.B>-1).
                clmSql2.Add("(pp." + pr.ErpPriceCode + "!=qpp." + pr.ErpPriceCode + " and qpp." + pr.ErpPriceCode + ">-1)");

            }

            // whereSql is inserted into both UNION branches, and both branches read the same
            // registered parameters.
            if (!string.IsNullOrEmpty(ErpProductName))
            {
                whereSql += " AND  qpr.ErpProductName like '%'+@ErpProductName+'%' ";
                db.AddInParam("ErpProductName", ErpProductName);
            }

            if (!string.IsNullOrEmpty(ErpProductNo))
            {
                whereSql += " AND  qpr.ErpProductNo like '%'+@ErpProductNo+'%' ";
                db.AddInParam("ErpProductNo", ErpProductNo);
            }

            // The first branch lists rows with no RaldalinProductPrice record (new). The second
            // lists rows whose stored prices differ (changed). UNION also removes rows that are
            // exactly the same, and the paging key is y.Id, which is null for every new row.
            string str = string.Format(
            @"
            (
            -- 新增
            select qpp.ID,
            qpr.ErpProductNo,qpr.ErpProductID,qpr.ErpColorId,qpr.ErpSizeId,qpr.shopID,
            qpr.ErpProductName+ISNULL(qpr.ErpColorName,'')+ISNULL(qpr.ErpSizeName,'') as ErpProductName,
            qpr.ID as ProductRelationsID,qpr.EcshopSkuID,p.unit1 as erpunit{0}
            from ptype p
            inner join RaldalinProductRelationsDetail qpr on qpr.ErpProductID=p.rec and qpr.shopID={1}
            LEFT JOIN(
               select xpp.ptypeid {2}
               from PtypePrice xpp 
               GROUP BY xpp.PTypeId)pp on p.typeid=pp.ptypeID
            LEFT JOIN RaldalinProductPrice qpp ON qpp.ErpProductId=p.rec and qpp.ErpColorId=qpr.ErpColorId and qpp.ErpSizeId=qpr.ErpSizeId and qpp.shopID={3}
            WHERE  p.Deleted=0 and qpr.ErpProductID=p.rec  
             AND qpp.ID is NULL    
             {4}
        union
            -- 修改
            select qpp.ID,
            qpr.ErpProductNo,qpr.ErpProductID,qpr.ErpColorId,qpr.ErpSizeId,qpr.shopID,
            qpr.ErpProductName+ISNULL(qpr.ErpColorName,'')+ISNULL(qpr.ErpSizeName,'') as ErpProductName,
            qpr.ID as ProductRelationsID,qpr.EcshopSkuID,p.unit1 as erpunit{5}
            from ptype p
            inner join RaldalinProductRelationsDetail qpr on qpr.ErpProductID=p.rec and qpr.shopID={6}
            LEFT JOIN(
               select xpp.ptypeid {7}
               from PtypePrice xpp 
               GROUP BY xpp.PTypeId)pp on p.typeid=pp.ptypeID
            LEFT JOIN RaldalinProductPrice qpp ON qpp.ErpProductId=p.rec and qpp.ErpColorId=qpr.ErpColorId and qpp.ErpSizeId=qpr.ErpSizeId and qpp.shopID={8}
            WHERE  p.Deleted=0 and qpr.ErpProductID=p.rec  
             AND ({9})
           {10}
            )y
            ",mainSql, cfg.shopID, clmSql, cfg.shopID, whereSql, mainSql, cfg.shopID, clmSql, cfg.shopID, string.Join("or", clmSql2.ToArray()), whereSql);

            db.AddSelect(str, "y.Id");
            // Rows come back ordered by the relation detail id, whatever the paging key is.
            db.SortColumnNames = "y.ProductRelationsID asc";
            db.PageSize = pageSize;

            int pageCount = 0;

            return db.GetResultToTable(pageCurrent, out rowCount,out pageCount);
        }
        /// <summary>
        /// 获取已同步的平台商品预售价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override DataTable GetSyncPreSalePrice(IDataBase db, int shopID, QuerySyncPreSalePriceParam query)
        {
            // 升级 带条件查询
            string ErpProductNo = query.ErpProductNo;
            string ErpProductName = query.ErpProductName;
            // A negative PriceType acts as a filter value, and a value of zero or more adds no
            // price filter.
            int PriceType = query.PriceType;

            int pageIndex = query.pageIndex;
            int pageSize = query.pageSize;

            int rowCount = 0;

            RaldalinDal raldalinDal = new RaldalinDal();

            List<RaldalinPriceRelations> prList = raldalinDal.GetPriceRelations(db, shopID);

            // Returns null without writing query.rowCount when no price relations exist.
            if (prList == null || prList.Count == 0)
            {
                rowCount = 0;

                return null;
            }

            string mainSql = "";
            string mainSql2 = string.Empty;

            for (int i = 0, j = prList.Count; i < j; i++)
            {
                RaldalinPriceRelations pr = prList[i];
                // Builds the list of price code columns that is appended to ColumnNames. The codes
                // are used exactly as stored.
                mainSql = mainSql + "," + pr.ErpPriceCode;

                if (PriceType < 0)
                {
                    // Adds one test per code, so for PriceType -1 and codes A and B the text is
                    // "or A='-1' or B='-1' ". A row then matches when any of its stored prices
                    // equals the value.
                    mainSql2 += string.Format("or {0}='{1}' ", pr.ErpPriceCode, PriceType);
                }

            }

            db.PageSize = pageSize;
            db.AddSelect(string.Format(
                @"RaldalinProductPrice qpp 
            inner JOIN RaldalinProductRelationsDetail qpr 
            on qpp.ErpProductId=qpr.ErpProductID and qpp.shopId={0} and qpr.shopID={1}
            LEFT JOIN Ptype p ON qpr.ErpProductID=p.Rec AND qpr.shopId={2}", shopID, shopID, shopID), "qpp.ID");

            // Colour and size must match as well as product, so each stored price row pairs with
            // its own SKU relation.
            db.AddFilter("qpp.ErpColorId=qpr.ErpColorId AND qpp.ErpSizeId=qpr.ErpSizeId");

            if (!string.IsNullOrEmpty(mainSql2))
            {
                // TrimStart removes the leading "or" and stops at the space that follows it, which
                // leaves a valid OR chain.
                db.AddFilter(mainSql2.TrimStart('o', 'r'));
            }

            db.ColumnNames = @"qpr.ErpProductID,qpr.ErpProductNo,
            qpr.ErpProductName+ISNULL(qpr.ErpColorName,'')+ISNULL(qpr.ErpSizeName,'') as ErpProductName,p.Unit1 AS erpunit" + mainSql;

            // The product number and name filters are applied as LIKE conditions through
            // AddWhereByTextBox.
            db.AddWhereByTextBox("qpr.ErpProductNo", ErpProductNo, QueryOperator.LIKE);
            db.AddWhereByTextBox("qpr.ErpProductName", ErpProductName, QueryOperator.LIKE);
			

            int pageCount = 0;
            var dt = db.GetResultToTable(pageIndex, out rowCount, out pageCount);

            // The total row count is passed back through the query object, because the method only
            // returns the table.
            query.rowCount = rowCount;

            return dt;
        }
        /// <summary>
        /// SQL SERVER 专用
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dr"></param>
        /// <returns></returns>
        public override bool SetRaldalinProductPrice(IDataBase db, DataRow dr)
        {
            RaldalinDal raldalinDal = new RaldalinDal();
            // Uses the row's shopID, or 0 when it is null, to load the price codes that decide
            // which columns are written. Returns false when there are none.
            List<RaldalinPriceRelations> prList = raldalinDal.GetPriceRelations(db, dr["shopID"].ToInt32IfNull(0));

            if (prList == null || prList.Count == 0)
            {
                return false;
            }

            // ID is registered in both the insert and the update cases, but only the update
            // statement refers to @ID.
            db.AddInParam("ID", dr["ID"]);
            db.AddInParam("ProductRelationsID", dr["ProductRelationsID"]);
            db.AddInParam("ErpProductId", dr["ErpProductID"]);
            db.AddInParam("ErpColorId", dr["ErpColorId"]);
            db.AddInParam("ErpSizeId", dr["ErpSizeId"]);
            db.AddInParam("shopId", dr["shopId"]);

            // An ID that is null or 0 means the row came from the "new" branch of
            // GetUnSyncPreSalePrice and needs an INSERT. Any other ID updates that record.
            bool isAdd = dr["ID"].ToInt32IfNull(0) == 0;

            string str1 = "";
            string str2 = "";

            for (int i = 0, j = prList.Count; i < j; i++)
            {
                RaldalinPriceRelations pr = prList[i];
                string para = pr.ErpPriceCode;
                string ErpPriceCode = pr.ErpPriceCode;

                // Only the first ten relations are written, which matches the ten price types
                // offered in GetRaldalinPriceRelations. Each code is used as both the parameter
                // name and the column name, so dr must have a column with that name, or the
                // DataRow indexer throws.
                if (i + 1 <= 10)
                {
                    db.AddInParam(para, dr[ErpPriceCode]);

                    if (isAdd)
                    {
                        // With codes A and B, an insert gets the column list ",A,B" and the value
                        // list ",@A,@B". An update gets ",A=@A,B=@B" instead.
                        str1 = str1 + "," + para;
                        str2 = str2 + ",@" + ErpPriceCode;
                    }
                    else
                    {
                        str1 += string.Format(",{0}=@{0}", para);
                    }

                }
            }

            string executeSql = "";

            if (isAdd)
            {
                // The fixed key columns come first, and the price code columns and their
                // parameters are appended in the same order.
                executeSql = string.Format("INSERT INTO [RaldalinProductPrice](shopId,[ProductRelationsID],ErpProductId,ErpColorId,ErpSizeId {0}) VALUES(@shopId,@ProductRelationsID,@ErpProductId,@ErpColorId,@ErpSizeId {1}); ", str1, str2);
            }
            else
            {
                executeSql = string.Format("update RaldalinProductPrice set shopId=@shopId,ProductRelationsID=@ProductRelationsID,ErpProductId=@ErpProductId,ErpColorId=@ErpColorId,ErpSizeId=@ErpSizeId {0} where ID=@ID", str1);
            }
            // Returns ExecSQL's result, and the statement runs with the parameters registered
            // above.
            return db.ExecSQL(executeSql);
        }
    }
}

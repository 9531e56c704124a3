/*
 * Builds paged queries that find ERP price data not yet pushed for one shop: sale, market and cost
 * prices in one method and presale prices in the other. Each reads the newest recorded sync time
 * through RaldalinDal and pastes it into the SQL as a lower bound on PType_Price.PosDataVersion.
 * Optional product number and name filters are added as named parameters on the shared db. The
 * query is then wrapped as derived table y, and db.GetResultToTable returns one page with the
 * oldest changes first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V20
{
    /// <summary>
    /// 价格通知
    /// </summary>
    public class Price2 : IPrice2
    {
        /// <summary>
        /// Backing cache for PriceTypeTest; it stays null until the property is first read.
        /// </summary>
        Dictionary<int, string> _PriceTypeTest;

        /// <summary>
        /// Maps configured price type numbers to the PType_Price column names that
        /// GetUnSyncProductPrice pastes into its SELECT. The map is built once per instance from
        /// Product. A config value with no entry makes the indexer throw KeyNotFoundException.
        /// </summary>
        protected Dictionary<int, string> PriceTypeTest
        {
            get
            {
                if (_PriceTypeTest == null)
                {
                    Product dalProduct = new Product();
                    _PriceTypeTest = dalProduct.PriceTypeTest;
                }
                return _PriceTypeTest;
            }
        }

        /// <summary>
        /// Turns the ErpProductNo and ErpProductName entries into AND clauses on alias p and
        /// registers each value on db, so the query must run on that same db. A null dictionary, or
        /// one with neither key, yields an empty string.
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            string WhereSql = "";
            if (dicWhere != null)
            {
                if (dicWhere.ContainsKey("ErpProductNo"))
                {
                    db.AddInParam("ErpProductNo", dicWhere["ErpProductNo"]);
                    WhereSql += " AND p.usercode like '%'+@ErpProductNo+'%' ";
                }
                if (dicWhere.ContainsKey("ErpProductName"))
                {
                    db.AddInParam("ErpProductName", dicWhere["ErpProductName"]);
                    WhereSql += " AND p.fullname like '%'+@ErpProductName+'%'";
                }
            }
            return WhereSql;
        }

        public override PageResult<List<RaldalinProductRelations>> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, QueryPageParam param)
        {
            int totalRecord = 0;
            int totalPage = 0;
            // Newest price sync time recorded for this shop, converted to text that is pasted into
            // the SQL as the PosDataVersion bound.
            string maxSDV = Infrastructure.ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID));
            string Where = GetProductWhereByDcWhere(db, param.dicWhere);
            // The LEFT JOIN to RaldalinProductRelations acts as an inner join because the WHERE
            // also requires qp.ErpProductID=p.pid. Only related, undeleted products with sonnum=0
            // appear. A row qualifies when its price version is newer than maxSDV or its relation
            // has no PriceUpdateTime yet.
            string strSQL = string.Format(@"
                select  p.pid as ErpProductID,p.usercode as ErpProductNo,p.fullname as ErpProductName,p.EntryCode as barCode,
                d.{1} as Price,d.{2} as MktPrice,d.{3} as CostPrice,convert(bigint,d.PosDataVersion) PriceUpdateTime,
                qp.EcShopProductID,qp.EcShopSkuID,qp.ShopId
                from ptype p 
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.Pid and qp.shopID={0}
                left join PType_Price d on d.ptypeid=p.typeId 
                where p.deleted=0 and p.sonnum=0  and qp.ErpProductID=p.pid AND (d.PosDataVersion>{4} or  qp.PriceUpdateTime is null )
                {5}
                ", cfg.shopID, PriceTypeTest[cfg.PriceType], PriceTypeTest[cfg.MktPriceType], PriceTypeTest[cfg.CostPriceType], maxSDV, Where);
            // Wraps the query as derived table y with key column y.ErpProductID, so the paging
            // call can sort and page over it.
            db.AddSelect(string.Format("({0})y", strSQL), "y.ErpProductID");
            db.SortColumnNames = "y.PriceUpdateTime asc";
            db.PageSize = param.pageSize;

            DataTable dt = db.GetResultToTable(param.pageIndex, out totalRecord, out totalPage);
            return new PageResult<List<RaldalinProductRelations>>
            {
                pageCount = totalPage,
                pageSize = param.pageSize,
                rowCount = totalRecord,
                data = dt.ToEntitiyList<RaldalinProductRelations>()
            };
        }

        /// <summary>
        /// Lists presale prices for related products that have no RaldalinProductPrice row yet or
        /// changed after the newest presale push; returns null when the shop has no price
        /// relations.
        /// </summary>
        public override PageResult<DataTable> GetUnSyncPreSalePrice(IDataBase db, RaldalinConfig cfg, QueryUnSyncPreSalePriceParam param)
        {
            string PriceFieldArry = "";
            RaldalinDal dalRaldalinDal = new RaldalinDal();
            
            List<RaldalinPriceRelations> lisPriceRelations = dalRaldalinDal.GetPriceRelations(db, cfg.shopID);
            // Callers must handle a null result here, not an empty page.
            if (lisPriceRelations == null || lisPriceRelations.Count == 0)
            {
                return null;
            }
            foreach (RaldalinPriceRelations item in lisPriceRelations)
            {
                PriceFieldArry += string.Format(",pp.{0}", item.ErpPriceCode);
            }
            // Watermark of presale prices already pushed; rows with a newer PosDataVersion are
            // picked again.
            string maxSDV = Infrastructure.ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxPreSalePriceUpdateTime(db, cfg.shopID));
            //查询条件
            string Where = "";
            if (!string.IsNullOrEmpty(param.ErpProductNo))
            {
                db.AddInParam("ErpProductNo", param.ErpProductNo);
                Where += " AND p.usercode like '%'+@ErpProductNo+'%' ";
            }
            if (!string.IsNullOrEmpty(param.ErpProductName))
            {
                db.AddInParam("ErpProductName", param.ErpProductName);
                Where += " AND p.fullname like '%'+@ErpProductName+'%'";
            }
            // Starts from PType_Price and keeps only rows that reach a product relation of this
            // shop. A row is returned when it has no RaldalinProductPrice record yet (qpp.ID is
            // NULL) or its PosDataVersion is above the watermark.
            string strInnerSQL = @"
            select qpp.ID, qpr.ErpProductNo,qpr.ErpProductName,qpr.ID as ProductRelationsID,qpr.EcshopSkuID,
             convert(bigint,pp.PosDataVersion) RaldalinUpdateTime,qpr.shopID,
                pp.PreSalePrice1,pp.PreSalePrice2,pp.PreSalePrice3,pp.PreSalePrice4,
                pp.PreSalePrice5,pp.PreSalePrice6,pp.PreSalePrice7,pp.PreSalePrice8,pp.PreSalePrice9,pp.PreSalePrice10
            from PType_Price pp
            LEFT JOIN ptype p on pp.PTypeID=p.typeId
            LEFT JOIN RaldalinProductRelations qpr on p.pid=qpr.erpproductid 
            LEFT JOIN RaldalinProductPrice qpp on qpp.ProductRelationsID=qpr.ID
            where qpr.ID is not NULL 
            and ( qpp.ID is NULL or pp.PosDataVersion>{2})
            and qpr.shopID={0}
            "+Where;

            // string.Format fills {0} with the shop id and {2} with the watermark. The filter text
            // holds only parameter names, so user values never pass through Format.
            string strJoinSQL="("+string.Format(strInnerSQL, cfg.shopID, PriceFieldArry, maxSDV)+")y";
            db.AddSelect(strJoinSQL, "y.Id");
            db.SortColumnNames = "y.RaldalinUpdateTime asc";
            db.PageSize = param.pageSize;
            int totalRecord=0, totalPageCount=0;
            DataTable dt = db.GetResultToTable(param.pageIndex, out totalRecord, out totalPageCount);
            return new PageResult<DataTable>
            {
                rowCount = totalRecord,
                pageCount = totalPageCount,
                data = dt
            };
        }
    }
}

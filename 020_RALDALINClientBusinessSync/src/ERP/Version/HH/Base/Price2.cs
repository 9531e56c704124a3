using RALDALIN.Client.Model.Price;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Base
{
    /// <summary>
    /// Reads and lists price data that still needs syncing to the shop, using the ERP price tables
    /// and the shop's price relations.
    /// </summary>
    public class Price2 : global::RALDALIN.Client.Business.Sync.ERP.Interface.IPrice2
    {
        /// <summary>
        /// Returns null when the shop has no price relations, so callers must handle a null result
        /// as well as an empty page.
        /// </summary>
        public override global::RALDALIN.Client.Model.PageResult<DataTable> GetUnSyncPreSalePrice(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, global::RALDALIN.Client.Model.RaldalinConfig cfg, global::RALDALIN.Client.Model.QueryParam.QueryUnSyncPreSalePriceParam param)
        {
            // Receives one aggregated column per mapped price type for the grouped subquery; it
            // starts empty and each entry begins with a comma.
            string fCloumn = "";
            // Base column list for the outer select; the price columns built in the loop are
            // appended after it.
            string pCloumn = "Xwprice.ptypeID,Xwprice.UnitId,ISNULL(Xwprice.RaldalinUpdateTime,-1) as RaldalinUpdateTime";
            RaldalinDal dal = new RaldalinDal();
            List<RaldalinPriceRelations> list = dal.GetPriceRelations(db,cfg.shopID);
            if (list == null || list.Count == 0)
            {
                return null;
            }
            // Each relation adds a pivot column to the subquery and the matching pass-through
            // column to the outer select, so both lists stay aligned by name.
            for (int i = 0; i < list.Count; i++)
            {
                var item = list[i];
                // Both letter cases are stripped so the code can be used as the raw PRTypeId and
                // then prefixed with a single "F". For example, "F0003" becomes "0003", giving the
                // column F0003.
                item.ErpPriceCode = item.ErpPriceCode.Replace("F", "");
                item.ErpPriceCode = item.ErpPriceCode.Replace("f", "");
                // The code is formatted into the SQL text directly instead of being passed as a
                // parameter, so it must not contain quotes.
                fCloumn += String.Format(",ISNULL(SUM(CASE xpp.PRTypeId WHEN '{0}' THEN xpp.Price END),0) AS F{0}", item.ErpPriceCode);
                pCloumn += ",ISNULL(Xwprice.F"+item.ErpPriceCode+",0) as F"+item.ErpPriceCode;
            }
            // A row counts as unsynced when the ERP update time differs from the recorded one,
            // when no price record exists, or when the ERP side has no time but one was recorded
            // before.
            string whereCloumn = @" AND (
                                Xwprice.RaldalinUpdateTime<>qpp.RaldalinUpdateTime
                                or qpp.ID is NULL 
                                or (Xwprice.RaldalinUpdateTime is null and qpp.RaldalinUpdateTime > -1)
                            )";
            
            // Parameters are added only when their filter clause is added, so the SQL text and the
            // parameter set stay matched.
            if (!string.IsNullOrEmpty(param.ErpProductName))
            {

                whereCloumn += " AND  qpr.ErpProductName like '%'+@ErpProductName+'%' ";
                db.AddInParam("ErpProductName", param.ErpProductName);
            }
            if (!string.IsNullOrEmpty(param.ErpProductNo))
            {

                whereCloumn += " AND  qpr.ErpProductNo like '%'+@ErpProductNo+'%' ";
                db.AddInParam("ErpProductNo", param.ErpProductNo);
            }
            // Only non-deleted leaf products with their base unit are listed. Price types are
            // summed per product and unit in the grouped subquery.
            string sql = String.Format(@"
            select 
                qpp.ID, 
                qpr.ErpProductNo,
                p.prec as ErpProductID,
                qpr.shopID,
                qpr.ErpProductName,
                qpr.ID as ProductRelationsID,
                qpr.EcshopSkuID,qpr.EcShopSkuNo,qpr.EcShopSkuName,
                pu.Unit1 as erpunit,
                pu.Ordid as erpunitId,
                {0}
            from ptype p
            inner join xw_PtypeUnit pu on p.ptypeid=pu.ptypeid
            inner join RaldalinProductRelations qpr on qpr.ErpProductID=p.prec and qpr.shopId={1}
            LEFT JOIN RaldalinProductPrice qpp on qpp.ErpProductId=p.prec and pu.Ordid=qpp.ErpUnitId and qpp.ProductRelationsID=qpr.ID and qpp.shopId={2}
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
            and pu.IsBase=1 
            {4}
            ", pCloumn, cfg.shopID, cfg.shopID, fCloumn, whereCloumn);

            // Wrapped as a derived table so the paging layer can sort and page the result, keyed
            // on y.Id.
            db.AddSelect("(" + sql + ") y", "y.Id");
            // Oldest changes come first, and -1 (no ERP price time) sorts before every real
            // timestamp.
            db.SortColumnNames = "y.RaldalinUpdateTime asc";
            db.PageSize = param.pageSize;
            int rowCount;
            int pageCount;
            DataTable table = db.GetResultToTable(param.pageIndex, out rowCount, out pageCount);
            PageResult<DataTable> result = new PageResult<DataTable>
            {
                rowCount = rowCount,
                pageCount = pageCount,
                data = table
            };
            return result;
        }

        /*
        * 根据价格层级更新获取需要同步的商品价格
        */
        public override PageResult<List<RaldalinProductRelations>> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, QueryPageParam param)
        {
            // The product helper is scoped to this shop so price field lookups use the shop's
            // configuration.
            Product productDal = new Product
            {
                CurrentShopId = cfg.shopID
            };
            PriceFieldConfig priceFieldConfig = productDal.GetPriceFieldConfigByRaldalinIndex(db, cfg.PriceType);
            PriceFieldConfig marketPriceFieldConfig = productDal.GetPriceFieldConfigByRaldalinIndex(db, cfg.MktPriceType);
            // Falls back to OutSync when the configured cost price type does not parse.
            ECostPriceType costPriceType = cfg.CostPriceType.ToEnum(ECostPriceType.OutSync);

            // These default to empty strings because TryGetValue sets its out value to null when a
            // key is missing. A missing key is therefore passed as null, not empty.
            string erpProductNo = "";
            string erpProductName = "";
            string state = "";
            if (param.dicWhere != null && param.dicWhere.Any())
            {
                param.dicWhere.TryGetValue("ErpProductNo", out erpProductNo);
                param.dicWhere.TryGetValue("ErpProductName", out erpProductName);
                param.dicWhere.TryGetValue("State", out state);
            }
            db.AddInParam("shopId", cfg.shopID);
            db.AddInParam("PriceField", priceFieldConfig.PriceTypeId);
            db.AddInParam("MktPriceField", marketPriceFieldConfig.PriceTypeId);
            db.AddInParam("costPriceType", costPriceType.ToString());
            db.AddInParam("ErpProductNo", erpProductNo);
            db.AddInParam("ErpProductName", erpProductName);
            db.AddInParam("State", state);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            // Limits the update to the base unit's price.
            db.AddInParam("IsBase", 1);//仅更新基本单位的价格
            DataSet ds = db.GetDataSetByProc("Raldalin_GetUnSyncProductPrice");
            if (ds == null || ds.Tables == null)
            {
                // Null is returned only when the procedure returns nothing. The first two tables
                // are then assumed present.
                return null;
            }

            List<RaldalinProductRelations> list = ds.Tables[0].ToEntitiyList<RaldalinProductRelations>();
            // The second result set holds the total row count in its first cell, and the page
            // count is derived from it.
            int rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            int pageCount = pageHelper.getPageCount(rowCount, param.pageSize);

            PageResult<List<RaldalinProductRelations>> pageResult = new PageResult<List<RaldalinProductRelations>>
            {
                pageCount = pageCount,
                pageSize = param.pageSize,
                rowCount = rowCount,
                data = list
            };
            return pageResult;
        }

        /// <summary>
        /// Builds LIKE filters from the dictionary and registers a parameter for each key present.
        /// Keys that are absent add neither a clause nor a parameter.
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            string where = "";
            if (dicWhere != null)
            {
                if (dicWhere.ContainsKey("ErpProductNo"))
                {
                    db.AddInParam("ErpProductNo", dicWhere["ErpProductNo"]);
                    where += @" AND p.pusercode like '%'+@ErpProductNo+'%' ";
                }

                if (dicWhere.ContainsKey("ErpProductName"))
                {
                    db.AddInParam("ErpProductName", dicWhere["ErpProductName"]);
                    where += @" AND p.pfullname like '%'+@ErpProductName+'%'";
                }
            }
            return where;
        }


    }
}

/*
 * Reads product prices from the Kingdee K3 item table t_ICItem for one shop, joined to the
 * raldalin_sys_data tables that hold the shop's product relations and stored base prices.
 * GetProductPrice returns the stored base prices, while GetUnSyncProductPrice returns current item
 * prices whose columns are picked through PriceTypeTest, keeping only rows that differ from the
 * stored ones. Both build their filter with GetProductWhereByDcWhere, which adds parameters to the
 * same db object, so it must run before GetResultToTable.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V141
{
    public class Price : IPrice
    {
        private Dictionary<int, string> _PriceTypeTest;
        public override string GetPreSalePriceColName()
        {
            return "PrePrice";
        }

        /// <summary>
        /// Maps the numeric price types in the config to item column names, built from a new
        /// Product on first use and reused afterwards; a price type missing from the map throws
        /// KeyNotFoundException while the query is built.
        /// </summary>
        protected Dictionary<int, string> PriceTypeTest
        {
            get
            {
                if (_PriceTypeTest == null)
                {
                    _PriceTypeTest = new Product().PriceTypeTest;
                }
                return _PriceTypeTest;
            }
        }
        /// <summary>
        /// Rows start from the stored base prices, but the where clause needs a live item
        /// (FDeleted=0) and a relation for cfg.shopID, so the left joins act as inner joins; a base
        /// price row of another shop leaves p null through the join condition and is then dropped
        /// by p.FDeleted=0.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            string queryTimespan = ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID));
            // Adds its values as parameters on db, so it has to run before GetResultToTable.
            string sqlWhere = GetProductWhereByDcWhere(db, dicWhere);
            string where = $@"
                select  
                    p.FItemID as ErpProductID,
                    p.FNumber as ErpProductNo,
                    p.FName as ErpProductName,
                    p.FBarCode as barCode,
                    qbp.Price,
                    qbp.MktPrice,
                    qbp.CostPrice,
                    qbp.unit,
                    qbp.unitId,
                    qbp.remark
                from raldalin_sys_data..RaldalinProductBasePrice qbp
                left join t_ICItem p on p.FItemID=qbp.erpProductId  and qbp.shopId={cfg.shopID}
                LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={cfg.shopID}
                where p.FDeleted=0 and qp.ErpProductID=p.FItemID and qp.shopID={cfg.shopID}
                {sqlWhere}";

            db.AddSelect($"({where})y", "y.ErpProductID");
            db.PageSize = pageSize;
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// Takes price, market and cost price from the item columns chosen by cfg.PriceType,
        /// MktPriceType and CostPriceType, and returns an item when any of them differs from its
        /// stored base price or no base price row exists (qbp.id is null); an item at 10 against a
        /// stored 9 is returned, one matching on all three is not. A null on either side of a
        /// comparison does not count as a difference.
        /// </summary>
        public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            string queryTimespan = ConvertHelper.LongToMSSqlTimeSpan(new RaldalinDal().GetMaxSyncProductPriceTime(db, cfg.shopID));
            string sqlWhere = GetProductWhereByDcWhere(db, dicWhere);
            //成本价为系统值
            string where = $@"
                select  
                    p.FItemID as ErpProductID,
                    p.FNumber as ErpProductNo,
                    p.FName as ErpProductName,
                    p.FBarCode as barCode,
                    p.{PriceTypeTest[cfg.PriceType]} as Price,
                    p.{PriceTypeTest[cfg.MktPriceType]} as MktPrice,
                    p.{PriceTypeTest[cfg.CostPriceType]} as CostPrice,
                    convert(bigint, getdate()) PriceUpdateTime,
                    qp.EcShopProductID,
                    qp.EcShopSkuID,
                    qp.ShopId,
                    p.FUnitID as UnitID,
                    u.FName as unit
                from t_ICItem p 
                left join t_MeasureUnit u on p.FUnitID=u.FMeasureUnitID
                LEFT JOIN raldalin_sys_data..RaldalinProductRelations qp on qp.ErpProductID=p.FItemID and qp.shopID={cfg.shopID}
                LEFT join raldalin_sys_data..RaldalinProductBasePrice qbp on p.FItemID=qbp.erpProductId and qbp.shopId={cfg.shopID}
                where p.FDeleted=0 and qp.ErpProductID=p.FItemID 
                AND (p.{PriceTypeTest[cfg.PriceType]}!=qbp.Price or p.{PriceTypeTest[cfg.MktPriceType]}!=qbp.MktPrice or p.{PriceTypeTest[cfg.CostPriceType]}!=qbp.CostPrice or qbp.id is null  )
                {sqlWhere}";

            db.AddSelect($"({where})y", "y.ErpProductID");
            // Sorted on the item key so the order stays the same between pages.
            db.SortColumnNames = "y.ErpProductID asc";
            db.PageSize = pageSize;
            return db.GetResultToTable(pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinProductRelations>();
        }
        /// <summary>
        /// Turns the optional filters in dicWhere into AND clauses appended after the query's own
        /// where, passing each value as a db parameter; ErpProductNo and ErpProductName match
        /// anywhere in the item number or name, and a null dictionary or one with none of these
        /// keys yields an empty string.
        /// </summary>
        protected string GetProductWhereByDcWhere(IDataBase db, Dictionary<string, string> dicWhere)
        {
            string sqlWhere = "";
            if (dicWhere != null)
            {
                if (dicWhere.ContainsKey("ErpProductNo"))
                {
                    db.AddInParam("ErpProductNo", dicWhere["ErpProductNo"]);
                    sqlWhere += " AND p.FNumber like '%'+@ErpProductNo+'%' ";
                }
                if (dicWhere.ContainsKey("ErpProductName"))
                {
                    db.AddInParam("ErpProductName", dicWhere["ErpProductName"]);
                    sqlWhere += " AND p.FName like '%'+@ErpProductName+'%'";
                }
                // State filters on the stored base price row and is skipped when blank or
                // whitespace.
                if (dicWhere.ContainsKey("State") && !String.IsNullOrWhiteSpace(dicWhere["State"]))
                {
                    db.AddInParam("State", dicWhere["State"]);
                    sqlWhere += " AND qbp.state = @State";
                }
            }
            return sqlWhere;
        }
    }
}

/*
 * Stock queries for this ERP version, which has just one storage. Every row is given storage id 0,
 * number '000' and a fixed default storage name. GetActualStockCan lists linked SKUs whose KCSL
 * quantity differs from the last quantity recorded in RaldalinStock, or that have no record yet.
 * GetStockAlready lists recorded stock rows whose product is still linked. GetStockCanNot lists
 * KCSL products with no link for the shop. Each paged method sets up the shared IDataBase
 * (parameters, AddSelect, PageSize) before calling GetResultToTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HYSW.Base
{
    public class Stock : IStock
    {

        /// <summary>
        /// No storage mapping is done here: it returns an empty list and sets rowCount to 1
        /// whatever the arguments are.
        /// </summary>
        public override List<Model.RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName, string RelationsType, string stypeType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 1;
            return new List<RaldalinStorageRelations>();
        }

        /// <summary>
        /// Finds linked products whose current stock differs from the last quantity recorded in
        /// RaldalinStock, or that have no record yet.
        /// </summary>
        public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, Model.QueryParam.QueryStockCanParam param)
        {

            //查询可以同步库存的商品
            int pageCount, rowCount;
            // The SKU ids arrive as comma-separated text and are inlined as integers. For example
            // "12,34" adds " and qp.EcShopSkuID in (12,34) ".
            string whereSql = "";
            if (!string.IsNullOrEmpty(param.EcshopSkuIds))
            {
                var skuList = param.EcshopSkuIds.ToInt32List(',');
                if (skuList != null && skuList.Any())
                {
                    whereSql += " and qp.EcShopSkuID in (" + skuList.ToJoinString(',') + ") ";
                }
            }
            if (!string.IsNullOrEmpty(param.ErpProductNo))
            {
                // Product number and name become substring LIKE parameters on db.
                db.AddInParam("ErpProductNo", "%" + param.ErpProductNo + "%");
                whereSql += " and p.sp_Id like @ErpProductNo";
            }
            if (!string.IsNullOrEmpty(param.ErpProductName))
            {
                db.AddInParam("ErpProductName", "%" + param.ErpProductName + "%");
                whereSql += " and p.PMGG like @ErpProductName";
            }

            // The inner join keeps only links whose ERP product exists in SPXX, and a missing KCSL
            // row counts as 0. Example: KCSL 5 with a recorded 5 is skipped, while a recorded 3 or
            // no record is returned.
            string sql = string.Format(@"
            SELECT 
                qp.EcShopSkuID,
                p.sp_ID as ErpProductNo,
                p.PMGG as ErpProductName,
                qp.OwnerID,
                0 as EcShopStorageID,
                '000' as ErpStorageNo,
                '默认仓' as ErpStorageName,
                isnull(gs.KCSL,0) as Qty,
                1 as type 
            FROM {0}RaldalinProductRelations qp
            inner JOIN SPXX p on qp.ErpProductID=p.[YZ-ID]
            left join KCSL gs on gs.sp_id=p.sp_Id
            left join {1}RaldalinStock gsk on gsk.ErpProductID=p.[YZ-ID] and gsk.ErpStorageID=0 and gsk.EcShopSkuID=qp.EcShopSkuID and gsk.ShopID={2}
            where qp.shopID={3} 
            and (gsk.Qty!=isnull(gs.KCSL,0) or gsk.Qty is null)
            {4}
            ", "raldalin_sys_data..", "raldalin_sys_data..", param.shopID, param.shopID, whereSql);
            // Wrapping the query as derived table y lets the pager order it by y.EcShopSkuID.
            sql = string.Format("({0}) y", sql);

            // Selects every column of y, replacing any column list set earlier on the shared db.
            db.ColumnNames = "*";
            db.PageSize = param.pageSize;
            db.AddSelect(sql, "y.EcShopSkuID");
            // The returned pageCount is computed by pageHelper from rowCount and pageSize, not
            // taken from the out value.
            var data = db.GetResultToTable(param.pageCurrent, out rowCount, out pageCount).ToEntitiyList<StockInfo>();

            return new PageResult<List<StockInfo>>
            {
                data = data,
                pageSize = param.pageSize,
                rowCount = rowCount,
                pageCount = pageHelper.getPageCount(rowCount, param.pageSize)
            };

        }

        /// <summary>
        /// Only RaldalinStock rows for this shop whose product still has a link in the same shop
        /// are returned. The total row count goes out through rowCount.
        /// </summary>
        public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            string sql = string.Format(@"select p.[YZ-ID] as prec,p.[SP_Id] as ErpProductNo,p.PMGG as ErpProductName,0 as krec,
                                    '000' as ErpStorageNo,'默认仓库' as ErpStorageName,qsk.Id,qsk.qty as Qty,qsk.createtime,qsk.updatetime,qsk.msg,qsk.State
                            from {0}RaldalinStock qsk
                            INNER JOIN SPXX p on p.[YZ-ID] = qsk.ErpProductID
                            where qsk.shopid={1} and exists (
                                select qp.Id from {2}RaldalinProductRelations qp where qsk.ErpProductID=qp.ErpProductID and qsk.ShopID=qp.shopid
                            )", "raldalin_sys_data..", shopID, "raldalin_sys_data..");

            if (!string.IsNullOrWhiteSpace(ErpProductNo))
            {
                db.AddInParam("ErpProductNo", "%" + ErpProductNo + "%");
                sql += " and p.sp_ID like @ErpProductNo";

            }
            if (!string.IsNullOrWhiteSpace(ErpProductName))
            {
                db.AddInParam("ErpProductName", "%" + ErpProductName + "%");
                sql += " and p.PMGG like @ErpProductName";
            }

            #region release
            // Wrapped as y so paging can order by y.Id.
            sql = "(" + sql + ") y";
            db.AddSelect(sql, "y.Id");
            db.PageSize = pageSize;
            int pageCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<StockInfo>();
            #endregion
        }

        /// <summary>
        /// Builds only a FROM fragment; AddSelect, AddFilter and ColumnNames complete the query.
        /// The filter gs.sp_id=p.sp_id drops KCSL rows without an SPXX product, and a null
        /// qp.EcShopSkuID keeps only products unlinked for this shop.
        /// </summary>
        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            string sql = string.Format(@" KCSL   gs 
                LEFT JOIN SPXX p on p.sp_id = gs.sp_id
                LEFT JOIN {0}RaldalinProductRelations qp on qp.ErpProductID = p.[YZ-ID] and qp.shopID={1}
                ", "raldalin_sys_data..", shopID);

            db.PageSize = pageSize;
            db.AddSelect(sql, "p.sp_id");
            db.AddFilter("gs.sp_id=p.sp_id  and qp.EcShopSkuID is NULL ");
            // The aliases match GetStockAlready so both results map onto StockInfo.
            db.ColumnNames = @"p.[YZ-ID] as prec ,p.sp_id as ErpProductNo,p.PMGG as ErpProductName,0 as krec,
            '000' as ErpStorageNo,'默认仓库' as ErpStorageName,gs.kcsl as Qty";
            db.AddWhereByTextBox("p.sp_id", ErpProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("p.PMGG", ErpProductName, QueryOperator.Like);
            int pageCount;
            var dt = db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
            return dt.ToEntitiyList<StockInfo>();
        }
    }
}

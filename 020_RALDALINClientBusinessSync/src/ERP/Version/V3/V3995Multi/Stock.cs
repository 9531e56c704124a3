/*
 * Routes the warehouse and stock lookups of the A8 V993 Stock class to the database held in
 * db.MultiDb.DB. Every override except GetStorageCan throws BusinessException with code -1 when
 * db.MultiDb or its DB is null, then calls the base method on that inner database with the other
 * arguments unchanged. GetStorageCan instead queries RaldalinMultiStorageRelations directly on the
 * db it receives, with optional partial-match filters and paging.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V993;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3995Multi
{
    public class Stock : ERP.Version.A8.V993.Stock
    {
        /// <summary>
        /// Guard first, then the base method runs on the inner database; there is no return value.
        /// </summary>
        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            base.GetErpDeleteRaldalinStorageRelations(db.MultiDb.DB, shopId);
        }

        /// <summary>
        /// Every filter and paging argument passes through, and rowCount is filled by the base
        /// query.
        /// </summary>
        public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName, string RelationsType, string stypeType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetRaldalinStorageRelations(db.MultiDb.DB, EcShopStorageNo, EcShopStorageName, RelationsType, stypeType, shopID, pageCurrent, pageSize, out rowCount);
        }

        /// <summary>
        /// No MultiDb guard here: the query runs on the outer db itself.
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // shopID is written into the SQL text; each returned row keeps DbInfoId and DbName
            // alongside the storage fields.
            string sql = $@"select 
                                qs.ErpStorageID,
                                qs.ErpStorageNo,
                                qs.ErpStorageName,
                                qs.DbInfoId,
                                qs.DbName
                            from RaldalinMultiStorageRelations qs
                            where qs.shopID={shopID}";
            // Number and name filters are independent bound LIKE parameters wrapped in %, e.g. A1
            // matches XA12; blank or whitespace input adds no filter.
            if (!string.IsNullOrWhiteSpace(ErpStorageNo))
            {
                db.AddInParam("ErpStorageNo", $"%{ErpStorageNo}%");
                sql += " and qs.ErpStorageNo like @ErpStorageNo";
            }
            if (!string.IsNullOrWhiteSpace(ErpStorageName))
            {
                db.AddInParam("ErpStorageName", $"%{ErpStorageName}%");
                sql += " and qs.ErpStorageName like @ErpStorageName";
            }
            // The wrapped query is registered with y.DbInfoId and y.ErpStorageID before the page
            // size is set and the page is read.
            db.AddSelect($"({sql}) y", "y.DbInfoId,y.ErpStorageID");
            db.PageSize = pageSize;
            // The pager's page count is discarded; only the rows and rowCount reach the caller.
            return db.GetResultToTable(pageCurrent, out rowCount, out _).ToEntitiyList<RaldalinStorageRelations>();
        }

        /// <summary>
        /// Delegates with the reason type and filters unchanged.
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetStorageCanNot(db.MultiDb.DB, ErpStorageNo, ErpStorageName, ReasonType, shopID, pageCurrent, pageSize, out rowCount);
        }

        /// <summary>
        /// The three stock-quantity queries each take one QueryStockCanParam and hand it to the
        /// base method as given.
        /// </summary>
        public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, QueryStockCanParam param)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetActualStockCan(db.MultiDb.DB, param);
        }

        /// <summary>
        /// Same guard and delegation, returning the base method's paged result unchanged.
        /// </summary>
        public override PageResult<List<StockInfo>> GetUnSyncActualStockTotal(IDataBase db, QueryStockCanParam param)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetUnSyncActualStockTotal(db.MultiDb.DB, param);
        }

        public override PageResult<List<StockInfo>> GetVirtualStockCan(IDataBase db, QueryStockCanParam param)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetVirtualStockCan(db.MultiDb.DB, param);
        }

        /// <summary>
        /// GetStockAlready and GetStockCanNot forward the same product and storage filters and fill
        /// rowCount from the base query.
        /// </summary>
        public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetStockAlready(db.MultiDb.DB, ErpProductNo, ErpProductName, ErpStorageNo, ErpStorageName, shopID, pageCurrent, pageSize, out rowCount);
        }

        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetStockCanNot(db.MultiDb.DB, ErpProductNo, ErpProductName, ErpStorageNo, ErpStorageName, shopID, pageCurrent, pageSize, out rowCount);
        }


    }
}

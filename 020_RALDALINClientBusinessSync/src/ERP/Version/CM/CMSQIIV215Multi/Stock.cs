/*
 * Redirects storage relation and stock queries from the CMSQIIV215 stock logic to a selected
 * account set. Most overrides check db.MultiDb and db.MultiDb.DB, throw a BusinessException with
 * code -1 when either is null, and call the base method with db.MultiDb.DB. GetStorageCan works
 * differently: it builds its own paged query over RaldalinMultiStorageRelations on the outer db,
 * filters by shop and optional contains patterns, and maps the resulting table to
 * RaldalinStorageRelations. This class derives from CMSQIIV215, while the other classes in this
 * namespace derive from CMSQIIV210.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215Multi
{
    public class Stock : CMSQIIV215.Stock
    {

        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            base.GetErpDeleteRaldalinStorageRelations(db.MultiDb.DB, shopId);
        }
        /// <summary>
        /// The RelationsType and stypeType filters pass unchanged to the base query on the account
        /// set connection.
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
        /// Reads RaldalinMultiStorageRelations through the passed-in db without an account set check,
        /// so it lists storages from every account set, with DbInfoId and DbName telling them
        /// apart.
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            #region 优化处理


            // The inner query selects only the storage ID, code and name plus the two account set
            // columns, so these five columns are all that can be mapped onto
            // RaldalinStorageRelations.
            string raldalinSql = @"select 
                                qs.ErpStorageID,
                                qs.ErpStorageNo,
                                qs.ErpStorageName,
                                qs.DbInfoId,
                                qs.DbName
                            from RaldalinMultiStorageRelations qs
                            where qs.shopID={0}";
            // shopID is an int, so the formatted text is a numeric literal; for shopID 7 the
            // filter reads qs.shopID=7.
            raldalinSql = string.Format(raldalinSql, shopID);

            // A null, empty or whitespace-only filter adds no condition, so every storage of the
            // shop stays in the result.
            if (!string.IsNullOrWhiteSpace(ErpStorageNo))
            {
                // Text filters go through named parameters wrapped in % on both sides, which gives
                // a contains match: ErpStorageNo "01" also matches a code like "A01B".
                db.AddInParam("ErpStorageNo", "%" + ErpStorageNo + "%");
                raldalinSql += " and qs.ErpStorageNo like @ErpStorageNo";
            }

            if (!string.IsNullOrWhiteSpace(ErpStorageName))
            {
                db.AddInParam("ErpStorageName", "%" + ErpStorageName + "%");
                raldalinSql += " and qs.ErpStorageName like @ErpStorageName";
            }

            // The filtered query is wrapped as the derived table y for the paging helper. The
            // second argument names DbInfoId and ErpStorageID, the pair that tells the same
            // storage ID in different account sets apart.
            db.AddSelect("(" + raldalinSql + ") y", @"y.DbInfoId,y.ErpStorageID");
            // Page size is set on db rather than passed as an argument, so it has to be in place
            // before GetResultToTable runs.
            db.PageSize = pageSize;

            int pageCount;
            // pageCount is filled in but then dropped, because this signature exposes only
            // rowCount.
            List<RaldalinStorageRelations> list = db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinStorageRelations>();
            return list;

            #endregion
        }

        /// <summary>
        /// Unlike GetStorageCan, this query and the stock queries below require a selected account
        /// set.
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
        /// The actual, unsynced-total and virtual stock queries all take a QueryStockCanParam and
        /// return the base PageResult as it is.
        /// </summary>
        public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, QueryStockCanParam param)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetActualStockCan(db.MultiDb.DB, param);
        }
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
        /// GetStockAlready and GetStockCanNot keep the out rowCount signature and forward every
        /// product and storage filter unchanged.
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

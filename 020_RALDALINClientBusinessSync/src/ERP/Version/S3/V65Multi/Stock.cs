/*
 * Sends V65 stock and storage queries to the ledger database in db.MultiDb.DB, throwing
 * BusinessException with code -1 when no ledger is set. Every other argument goes to the base
 * unchanged. GetStorageCan differs: it builds its own paged query over the outer db. Three stock
 * queries return PageResult objects from the base, while the list-returning methods report totals
 * through an out rowCount.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65Multi
{
    public class Stock : V65.Stock
    {
        /// <summary>
        /// Void override: only the ledger database is handed to the base, and nothing is returned.
        /// </summary>
        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
        {
            //检查是否切换账套
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空", -1);
            base.GetErpDeleteRaldalinStorageRelations(db.MultiDb.DB, shopId);
        }

        /// <summary>
        /// All filter strings, including RelationsType and stypeType, are forwarded untouched, with
        /// no validation here.
        /// </summary>
        public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName, string RelationsType, string stypeType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            //检查是否切换账套
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空", -1);
            return base.GetRaldalinStorageRelations(db.MultiDb.DB, EcShopStorageNo, EcShopStorageName, RelationsType, stypeType, shopID, pageCurrent, pageSize, out rowCount);
        }

        /// <summary>
        /// No ledger check: this reads the shared RaldalinMultiStorageRelations table on the outer
        /// db, and each row carries its DbInfoId and DbName.
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // shopID is an int formatted straight into the SQL text, while the two optional text
            // filters are added as parameters below.
            string sqlBase = string.Format(@"select 
                                qs.ErpStorageID,
                                qs.ErpStorageNo,
                                qs.ErpStorageName,
                                qs.DbInfoId,
                                qs.DbName
                            from RaldalinMultiStorageRelations qs
                            where qs.shopID={0}", shopID);
            // Blank or whitespace-only filters are skipped. Otherwise the value is wrapped in %
            // for a substring LIKE, so "A1" becomes "%A1%" and matches "XA12".
            if (!string.IsNullOrWhiteSpace(ErpStorageNo))
            {
                db.AddInParam("ErpStorageNo", "%" + ErpStorageNo + "%");
                sqlBase += " and qs.ErpStorageNo like @ErpStorageNo";
            }
            if (!string.IsNullOrWhiteSpace(ErpStorageName))
            {
                db.AddInParam("ErpStorageName", "%" + ErpStorageName + "%");
                sqlBase += " and qs.ErpStorageName like @ErpStorageName";
            }
            // The query becomes derived table y, with "y.DbInfoId,y.ErpStorageID" as the second
            // argument, after its parameters are registered on db.
            db.AddSelect(string.Format(@"({0}) y", sqlBase), "y.DbInfoId,y.ErpStorageID");
            // The page size must be set on db before GetResultToTable fetches page pageCurrent.
            db.PageSize = pageSize;
            // pageCount is discarded; only rowCount reaches the caller, through the out parameter.
            var sourTable = db.GetResultToTable(pageCurrent, out rowCount, out int pageCount);
            return sourTable.ToEntitiyList<RaldalinStorageRelations>();
        }

        /// <summary>
        /// ReasonType passes unchanged to the base storage query on the ledger database.
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            //检查是否切换账套
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空", -1);
            return base.GetStorageCanNot(db.MultiDb.DB, ErpStorageNo, ErpStorageName, ReasonType, shopID, pageCurrent, pageSize, out rowCount);
        }

        /// <summary>
        /// The three PageResult queries from here on share this shape and differ only in which base
        /// method gets the ledger database.
        /// </summary>
        public override PageResult<List<StockInfo>> GetActualStockCan(IDataBase db, QueryStockCanParam param)
        {
            //检查是否切换账套
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空", -1);
            return base.GetActualStockCan(db.MultiDb.DB, param);
        }

        public override PageResult<List<StockInfo>> GetUnSyncActualStockTotal(IDataBase db, QueryStockCanParam param)
        {
            //检查是否切换账套
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空", -1);
            return base.GetUnSyncActualStockTotal(db.MultiDb.DB, param);
        }

        public override PageResult<List<StockInfo>> GetVirtualStockCan(IDataBase db, QueryStockCanParam param)
        {
            //检查是否切换账套
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空", -1);
            return base.GetVirtualStockCan(db.MultiDb.DB, param);
        }

        /// <summary>
        /// GetStockAlready and GetStockCanNot report totals through rowCount, which the base fills
        /// via the forwarded out argument.
        /// </summary>
        public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            //检查是否切换账套
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空", -1);
            return base.GetStockAlready(db.MultiDb.DB, ErpProductNo, ErpProductName, ErpStorageNo, ErpStorageName, shopID, pageCurrent, pageSize, out rowCount);
        }

        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            //检查是否切换账套
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空", -1);
            return base.GetStockCanNot(db.MultiDb.DB, ErpProductNo, ErpProductName, ErpStorageNo, ErpStorageName, shopID, pageCurrent, pageSize, out rowCount);
        }
    }
}

/*
 * Implements the stock interface for this ERP without running any query: no member touches the db
 * argument, and each returns a fixed value. The stock and storage list methods return empty lists,
 * the stock type lookup returns an empty string, and GetActualStockCan returns a new PageResult.
 * GetStockAlready and GetStockCanNot return null, so callers must handle both null and empty
 * results.
 */
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.BelvaLix.Base
{
    public class Stock : Interface.IStock
    {
        /// <summary>
        /// StorageTime and top are ignored, and the list is always empty.
        /// </summary>
        public override List<UpdateStockParam> GetAllSkuStock(IDataBase db, int shopID, string StorageTime, int top = 0)
        {
            List<UpdateStockParam> list = new List<UpdateStockParam>();
            return list;
        }

        /// <summary>
        /// Does nothing, so no storage relations are removed.
        /// </summary>
        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
        {
          
        }

        public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(
            IDataBase db,
            string EcShopStorageNo,
            string EcShopStorageName,
            string RelationsType,
            string stypeType,
            int shopID,
            int pageCurrent,
            int pageSize,
            out int rowCount)
        {
            // rowCount is set to 1 even though the returned list is empty.
            rowCount = 1;
            List<RaldalinStorageRelations> list = new List<RaldalinStorageRelations>();
           
            return list;
        }

        /// <summary>
        /// Returns the empty string whatever storage ID is passed.
        /// </summary>
        public override string GetStockTypeIDByEcShopStorageID(IDataBase db, string EcShopStorageID, int shopId)
        {
            return "";
        }
        public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            // Both storage list methods report zero rows together with an empty list.
            rowCount = 0;
            List<RaldalinStorageRelations> list = new List<RaldalinStorageRelations>();
           
            return list;
        }

        public override List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            rowCount = 0;
            List<RaldalinStorageRelations> list = new List<RaldalinStorageRelations>();
            
            return list;
        }

        /// <summary>
        /// 获取实际库存的列表
        /// </summary>
        public override Model.PageResult<List<Model.StockInfo>> GetActualStockCan(IDataBase db, Model.QueryParam.QueryStockCanParam param)
        {
            // Returns a freshly constructed page result holding only PageResult's defaults.
            return new Model.PageResult<List<Model.StockInfo>>();
        }

        public override List<StockInfo> GetStockAlready(
            IDataBase db,
            string ErpProductNo,
            string ErpProductName,
            string ErpStorageNo,
            string ErpStorageName,
            int shopID,
            int pageCurrent,
            int pageSize,
            out int rowCount)
        {
            rowCount = 0;
            // Returns null, not an empty list, unlike the storage list methods above.
            return null;
        }

        public override List<StockInfo> GetStockCanNot(
            IDataBase db,
            string ErpProductNo,
            string ErpProductName,
            string ErpStorageNo,
            string ErpStorageName,
            int shopID,
            int pageCurrent,
            int pageSize,
            out int rowCount)
        {
            rowCount = 0;
            // Like GetStockAlready, reports zero rows and returns null.
            return null;
        }
    }
}

/*
 * Stock overrides for this ERP version. Each method, whether it fetches stock, deletes relations,
 * configures or looks up storage relations, or lists stock and storage exceptions, throws
 * NotImplementedException when called. Callers therefore get that exception instead of data, and
 * nothing in the database is read or changed.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZZRJ.Base
{
   public class Stock:ERP.Interface.IStock
    {
        #region 抓取ERP
        /// <summary>
        /// The top parameter defaults to 0, but the body throws before reading any argument.
        /// </summary>
        public override List<UpdateStockParam> GetAllSkuStock(IDataBase db, int shopID, string StorageTime, int top = 0)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region 删除关系
        /// <summary>
        /// This method returns void despite its Get prefix, and it throws immediately.
        /// </summary>
        public override void GetErpDeleteRaldalinStorageRelations(IDataBase db, int shopId)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region 关系配置
        /// <summary>
        /// The rowCount out parameter is never assigned, because the exception is thrown first.
        /// </summary>
        public override List<RaldalinStorageRelations> GetRaldalinStorageRelations(IDataBase db, string EcShopStorageNo, string EcShopStorageName, string RelationsType, string stypeType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region 异常处理
        /// <summary>
        /// Both exception-list methods take the same product and storage filters and paging
        /// arguments, and both throw before using them.
        /// </summary>
        public override List<StockInfo> GetStockAlready(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }
        public override List<StockInfo> GetStockCanNot(IDataBase db, string ErpProductNo, string ErpProductName, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region 获取库存关系
        /// <summary>
        /// No storage type id is returned for any storage id; the call throws.
        /// </summary>
        public override string GetStockTypeIDByEcShopStorageID(IDataBase db, string EcShopStorageID, int shopId)
        {
            throw new NotImplementedException();
        }
        #endregion
        #region 绿色渠道
        /// <summary>
        /// GetStorageCan and GetStorageCanNot differ only in the ReasonType argument, and both
        /// throw.
        /// </summary>
        public override List<RaldalinStorageRelations> GetStorageCan(IDataBase db, string ErpStorageNo, string ErpStorageName, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }
        #endregion
        public override List<RaldalinStorageRelations> GetStorageCanNot(IDataBase db, string ErpStorageNo, string ErpStorageName, string ReasonType, int shopID, int pageCurrent, int pageSize, out int rowCount)
        {
            throw new NotImplementedException();
        }
    }
}

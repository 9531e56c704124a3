/*
 * Adapts H7V150.Product2 to multi-ledger use: each of its four overrides throws BusinessException
 * code -1 unless db.MultiDb and db.MultiDb.DB are set, then calls the base method with that ledger
 * connection in place of db and every other argument unchanged.
 */
using System;

using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150Multi
{
    public class Product2 : H7V150.Product2
    {
        /// <summary>
        /// The base result, including its paging data, is returned as is.
        /// </summary>
        public override QueryListResult<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int pageCurrent, int pageSize)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetProductCanNot(db.MultiDb.DB, raldalinConfig, ErpProductNo, ErpProductName, ReasonType, pageCurrent, pageSize);
        }

        public override QueryListResult<PtypeInfo> GetPtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetPtypeList(db.MultiDb.DB, shopId, pageIndex, pageSize, pareId, keyword);
        }

        /// <summary>
        /// pIds is passed through as the same string, unparsed here.
        /// </summary>
        public override bool AddRaldalinSyncProduct(IDataBase db, int shopId, string pIds)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.AddRaldalinSyncProduct(db.MultiDb.DB, shopId, pIds);
        }

        /// <summary>
        /// Paging is left entirely to the base call on the ledger connection.
        /// </summary>
        public override QueryListResult<RaldalinProductRelations> GetAddProduct(IDataBase db, RaldalinConfig raldalinConfig, int pageIndex, int pageSize)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetAddProduct(db.MultiDb.DB, raldalinConfig, pageIndex, pageSize);
        }
    }
}

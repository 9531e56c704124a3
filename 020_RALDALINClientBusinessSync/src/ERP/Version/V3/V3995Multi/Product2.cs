/*
 * Routes four A8 V993 Product2 operations to the database held in db.MultiDb.DB. Each override
 * throws BusinessException with code -1 when db.MultiDb or its DB is null, and otherwise calls the
 * base method with the inner database and all other arguments unchanged, returning its result.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V993;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3995Multi
{
    public class Product2 : ERP.Version.A8.V993.Product2
    {
        /// <summary>
        /// The paged QueryListResult comes straight from the base query on the inner database, with
        /// filters and paging passed through.
        /// </summary>
        public override QueryListResult<RaldalinProductRelations> GetProductCanNot(IDataBase db, RaldalinConfig raldalinConfig, string ErpProductNo, string ErpProductName, string ReasonType, int pageCurrent, int pageSize)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetProductCanNot(db.MultiDb.DB, raldalinConfig, ErpProductNo, ErpProductName, ReasonType, pageCurrent, pageSize);
        }

        /// <summary>
        /// shopId, paging, pareId and keyword are forwarded as received; only the database argument
        /// is swapped.
        /// </summary>
        public override QueryListResult<PtypeInfo> GetPtypeList(IDataBase db, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.GetPtypeList(db.MultiDb.DB, shopId, pageIndex, pageSize, pareId, keyword);
        }

        /// <summary>
        /// pIds is passed through exactly as received, and the base method's boolean is returned.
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
        /// Guarded like the others before the base query pages the products to add.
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

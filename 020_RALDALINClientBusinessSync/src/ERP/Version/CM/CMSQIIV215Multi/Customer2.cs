/*
 * Moves the customer-sync queries and the auto-sync registration onto the account database in
 * MultiDb.DB. The CMSQIIV210 Customer2 logic still does the actual work. Every override checks
 * that the database is attached and throws a BusinessException otherwise. All other arguments,
 * including paging values and the bIds string, are forwarded unchanged.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215Multi
{
    public class Customer2 : CMSQIIV210.Customer2
    {
        /// <summary>
        /// 获取不可以同步的客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="ReasonType"></param>
        /// <param name="ErpCustomerNo"></param>
        /// <param name="ErpCustomerName"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg,
          string ReasonType, string ErpCustomerNo, string ErpCustomerName, int pageCurrent, int pageSize)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空");
            // The base call receives the same configuration object; only the connection is
            // swapped.
            return base.GetCustomerCanNot(db.MultiDb.DB, cfg, ReasonType, ErpCustomerNo,
                ErpCustomerName, pageCurrent, pageSize);
        }

        /// <summary>
        /// 获取客户资料
        /// </summary>
        /// <param name="masterDb"></param>
        /// <param name="shopId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="pareId"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public override QueryListResult<BtypeInfo> GetBtypeList(IDataBase masterDb, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            // The parameter here is named masterDb, but the rule is the same: the account database
            // must be attached.
            if (masterDb.MultiDb == null || masterDb.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空");
            // erpDb is the account database, and the list is read only from it, not from the
            // master connection.
            IDataBase erpDb = masterDb.MultiDb.DB;
            return base.GetBtypeList(erpDb, shopId, pageIndex, pageSize, pareId, keyword);
        }

        /// <summary>
        /// 新增自动同步的客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="bIds"></param>
        /// <returns></returns>
        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
                throw new BusinessException("账套信息不能为空");
            // bIds is passed on as the raw string, and its format is left to the base method.
            return base.AddRaldalinSyncCustomer(db.MultiDb.DB, shopId, bIds);
        }
    }
}

/*
 * Points the unsynchronised-customer list, the Btype list and immediate customer upload at the
 * selected child account. Each override throws BusinessException code -1 when the incoming
 * connection has no MultiDb or MultiDb.DB. It then calls the T9V210 base with the child database,
 * while cfg, paging and filters pass through unchanged.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.CM;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V215Multi
{
    public class Customer2 : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210.Customer2
    {
        #region 未同步客户列表
        /// <summary>
        /// 未同步客户列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="ReasonType"></param>
        /// <param name="ErpCustomerNo"></param>
        /// <param name="ErpCustomerName"></param>
        /// <param name="pageCurrent"></param>
        /// <param name="pageSize"></param>
        /// <returns>返回客户关系表 --表示已经同步 </returns>
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, String ReasonType, String ErpCustomerNo, String ErpCustomerName, int pageCurrent, int pageSize)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            // cfg still comes from the caller, so only the connection changes, not the
            // configuration the base reads.
            return base.GetCustomerCanNot(db.MultiDb.DB, cfg, ReasonType, ErpCustomerNo, ErpCustomerName, pageCurrent, pageSize);
        }
        #endregion

        #region 获取往来单位满足已条件客户
        /// <summary>
        /// 获取往来单位满足已条件客户
        /// </summary>
        /// <param name="masterDb">主数据库</param>
        /// <param name="shopId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="pareId"></param>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public override QueryListResult<BtypeInfo> GetBtypeList(IDataBase masterDb, int shopId, int pageIndex, int pageSize, string pareId, string keyword)
        {
            // masterDb is the connection for the main account; the list is read from its child
            // database, never from masterDb itself.
            if (masterDb.MultiDb == null || masterDb.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            var db = masterDb.MultiDb.DB;
            return base.GetBtypeList(db, shopId, pageIndex, pageSize, pareId, keyword);
        }
        #endregion

        #region 立即上传客户
        /// <summary>
        /// bIds is forwarded as the same string the caller gave, so its format is whatever the base
        /// AddRaldalinSyncCustomer parses.
        /// </summary>
        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空", -1);
            }
            return base.AddRaldalinSyncCustomer(db.MultiDb.DB, shopId, bIds);
        }
        #endregion
    }
}

/*
 * Customer matching for one ledger: it lists customers with no match, pages business units and
 * adds customers to sync. Each method checks that db.MultiDb.DB is present and throws
 * BusinessException otherwise, then hands the ledger database to the base implementation with all
 * other arguments unchanged.
 */
using System;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3995Multi
{
    /// <summary>
    /// 第三方开放平台客户相关操作
    /// (Hopson、J6、OpenPlant、奕阳通)多账套版本
    /// </summary>
    [global::RALDALIN.Client.Infrastructure.Version("3.9.9.5")]
    public class Customer2 : A8.V993.Customer2
    {
        #region 获取无对应客户
        /// <summary>
        /// Unmatched customers are looked up in the ledger. cfg, the reason type and the filters
        /// reach the base as given.
        /// </summary>
        public override QueryListResult<RaldalinCustomerRelations> GetCustomerCanNot(IDataBase db, RaldalinConfig cfg, string ReasonType, string ErpCustomerNo, string ErpCustomerName, int pageCurrent, int pageSize)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetCustomerCanNot(db.MultiDb.DB, cfg, ReasonType, ErpCustomerNo, ErpCustomerName, pageCurrent, pageSize);
        }
        #endregion
        
        #region 获取往来单位
        /// <summary>
        /// The incoming connection is named masterDb because the query never runs on it. Only its
        /// attached ledger database is used.
        /// </summary>
        public override QueryListResult<BtypeInfo> GetBtypeList(IDataBase masterDb, int shopId, int pageIndex, int pageSize,string pareId, string keyword)
        {
            if (masterDb.MultiDb == null || masterDb.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }

            // From here on the ledger connection replaces masterDb for the base call.
            IDataBase db = masterDb.MultiDb.DB;
            
            return base.GetBtypeList(db, shopId, pageIndex, pageSize, pareId, keyword);
         }

        #endregion
       
        #region 新增客户
        /// <summary>
        /// bIds is forwarded as the same string. Customers are added to sync only in the ledger
        /// database.
        /// </summary>
        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.AddRaldalinSyncCustomer(db.MultiDb.DB, shopId, bIds);
        }
        #endregion
    }
}

/*
 * Multi-account H7V150 Member2 overrides that clear stale customer relations, list unsynced and
 * selected customers, and save chosen customers. Each one first requires an account set in
 * db.MultiDb.DB and throws BusinessException with the account-set message if it is absent. It then
 * forwards its arguments unchanged to the base implementation on that database.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150Multi
{
    public class Member2 : ERP.Version.HHErp.H7V150.Member2
    {

        /// <summary>
        /// 清除与ERP不存在的匹配关系
        /// </summary>
        /// <param name="shopId">店铺ID</param>
        /// <returns></returns>
        public override bool ClearNotExistsCustomerRelations(IDataBase db, int shopId)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.ClearNotExistsCustomerRelations(db.MultiDb.DB, shopId);
        }

        /// <summary>
        /// 查询客户未同步客户
        /// </summary>
        /// <param name="query">查询对象</param>
        /// <returns></returns>
        public override PageResult<List<RaldalinCustomerRelations>> GetCustomerNotSyncList(IDataBase db, QueryPageParam query)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetCustomerNotSyncList(db.MultiDb.DB, query);
        }

        /// <summary>
        /// 查询已同步客户
        /// </summary>
        /// <param name="query">查询参数</param>
        /// <returns></returns>
        public override QueryListResult<BtypeInfo> GetSelectCustomerList(IDataBase db, QueryPageParam query)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.GetSelectCustomerList(db.MultiDb.DB, query);
        }

        /// <summary>
        /// 保存到客户选择表
        /// </summary>
        /// <param name="shopId">店铺ID</param>
        /// <param name="bIds">客户电子号</param>
        /// <returns></returns>
        public override bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null)
            {
                throw new BusinessException("账套信息不能为空");
            }
            return base.AddRaldalinSyncCustomer(db.MultiDb.DB, shopId, bIds);
        }
    }
}

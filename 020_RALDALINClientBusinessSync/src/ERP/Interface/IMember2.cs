using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    /// <summary>
    ///  顾客同步接口
    /// </summary>
    public abstract class IMember2
    {
        /// <summary>
        /// 未同步列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinCustomerRelations>> GetCustomerNotSyncList(IDataBase db, QueryPageParam query)
        {
            // Default for versions without this feature: any caller reaching the base throws, so a
            // version that links customers must override it.
            throw new NotImplementedException();
        }

        /// <summary>
        /// 获取对应ERP 客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public virtual QueryListResult<BtypeInfo> GetSelectCustomerList(IDataBase db, QueryPageParam query)
        {
            // Throws unless overridden; the result lists the back-office customer records a shop
            // customer can be linked to.
            throw new NotImplementedException();
        }


        /// <summary>
        /// 添加ERP未同步到电商平台的客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="bIds"></param>
        /// <returns></returns>
        public virtual bool AddRaldalinSyncCustomer(IDataBase db, int shopId, string bIds)
        {
            // The ids arrive as one string; its separator and format are settled by the overriding
            // version.
            throw new NotImplementedException();
        }


        /// <summary>
        /// ERP已经删除 QCT里面还有该用户信息的清理
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public virtual bool ClearNotExistsCustomerRelations(IDataBase db, int shopId)
        {
            // Throws unless overridden; meant to remove link rows whose back-office customer no
            // longer exists for the given shop.
            throw new NotImplementedException();
        }


        #region private
        #endregion

    }

}

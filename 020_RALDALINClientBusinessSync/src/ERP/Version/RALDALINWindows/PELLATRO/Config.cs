using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.PELLATRO
{
    /// <summary>
    /// PELLATRO has no customer-relation data; this always returns an empty list.
    /// </summary>
    public class Config : Base.Config
    {
        #region 获取客户关系数据数据

        /// <summary>
        /// 获取客户关系数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {

            return new List<RaldalinCustomerRelations>();
        }

        #endregion
    }
}

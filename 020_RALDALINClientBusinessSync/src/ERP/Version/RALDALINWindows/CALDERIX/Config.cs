/*
 * Overrides the base Config so this variant yields no customer relation mappings, whatever
 * database or query it receives.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows;
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.CALDERIX;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.CALDERIX
{
    /// <summary>
    /// Only the customer relation lookup is overridden here.
    /// </summary>
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base.Config
    {
        /// <summary>
        /// 获取客商数据映射
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // Each call returns a new empty list, so callers get zero rows rather than null, and
            // db and query go unread.
            return new List<RaldalinCustomerRelations>();
        }
    }
}

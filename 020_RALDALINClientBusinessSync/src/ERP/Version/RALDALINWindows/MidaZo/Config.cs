/*
 * Configuration for this ERP version; it replaces the base customer-relation lookup with one that
 * yields no rows.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.Enum;
using System.Data.SqlClient;
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.MidaZo
{
    public class Config : Base.Config
    {
        /// <summary>
        /// 获取客户关系
        /// </summary>
        /// <param name="db">sqlite数据库</param>
        /// <param name="query">分页参数</param>
        /// <returns></returns>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // Always an empty list, whatever the database or paging arguments.
            return new List<RaldalinCustomerRelations>();
        }
    }
}

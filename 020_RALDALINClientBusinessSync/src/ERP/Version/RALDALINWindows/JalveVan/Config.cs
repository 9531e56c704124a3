/*
 * Supplies the customer-relation lookup for this ERP variant by overriding the base configuration;
 * the override ignores its database and query arguments and yields no relations.
 */
using System;
using System.Collections.Generic;
 
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.JalveVan
{
    /// <summary>
    /// 一页通下载配置文件
    /// </summary>
    public class Config : Base.Config
    {
        /// <summary>
        /// 如果不是直接同步的，请求第3方获得客户对应关系，没有关系返回null,返回集合的 ErpShopName  字段为 ERP系统中客户全称必填
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // A new empty list, not null, comes back on each call, so the result can be enumerated
            // without a null check.
            return new List<RaldalinCustomerRelations>();
        }
    }
}

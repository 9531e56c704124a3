/*
 * Overrides the inherited customer attribute and relation query so that it returns an empty list
 * on every call, without reading the database or the query page it is given; the rest of the
 * configuration is inherited unchanged.
 */
using System;
using System.Collections.Generic;
using System.Web;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK.JalveVan;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.DRATEVEL
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.BRARIVEL.Config
    {
        /// <summary>
        /// 客户属性及关系（RaldalinCustomerRelations
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // An empty list means no customer relations are ever produced by this configuration.
            List<RaldalinCustomerRelations> class_list = new List<RaldalinCustomerRelations>();
            return class_list;
        }
    }
}

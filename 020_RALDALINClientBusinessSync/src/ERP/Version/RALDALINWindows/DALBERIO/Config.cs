/*
 * Makes customer-relation lookup for this ERP variant return an empty list without touching the
 * database.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.DALBERIO
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base.Config
    {
        /// <summary>
        /// Both arguments are ignored and the result is always a new empty list, never null.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            return new List<RaldalinCustomerRelations>();
        }
    }
}

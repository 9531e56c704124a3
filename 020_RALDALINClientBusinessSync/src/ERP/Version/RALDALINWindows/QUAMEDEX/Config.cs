/*
 * Replaces the customer-relations lookup for this ERP variant: it ignores the database and the
 * query and always returns an empty list.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.QUAMEDEX
{
    public class Config : Base.Config
    {
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(Infrastructure.DataBase.IDataBase db, QueryPageParam query)
        {
            return new List<RaldalinCustomerRelations>();
        }
    }
}

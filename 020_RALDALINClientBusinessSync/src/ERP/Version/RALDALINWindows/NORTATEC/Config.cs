/*
 * Overrides the BRARIVEL configuration so that this version reports no customer relations: the
 * lookup ignores the database and query and returns a new empty list.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.NORTATEC
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.BRARIVEL.Config
    {
        public override System.Collections.Generic.List<global::RALDALIN.Client.Model.RaldalinCustomerRelations> GetRaldalinCustomerRelations(global::RALDALIN.Client.Infrastructure.DataBase.IDataBase db, global::RALDALIN.Client.Model.QueryParam.QueryPageParam query)
        {
            // A new empty list is returned on every call, so callers get no relations but never
            // null.
            return new List<RaldalinCustomerRelations>();
        }
    }
}

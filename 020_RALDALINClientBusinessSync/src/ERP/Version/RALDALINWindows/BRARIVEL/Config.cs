/*
 * Overrides the customer-relations lookup for this version so it always returns a new empty list,
 * without touching the database or reading the paging query.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.BRARIVEL
{
    public class Config:Base.Config
    {
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            return new List<RaldalinCustomerRelations>();
        }
    }
}

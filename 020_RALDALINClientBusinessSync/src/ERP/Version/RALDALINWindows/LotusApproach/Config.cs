/*
 * Overrides the customer-relations lookup for this ERP variant so it returns a new empty list,
 * without reading the database or using the query.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.LotusApproach
{
    public class Config : Base.Config
    {

        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            return new List<RaldalinCustomerRelations>();
        }
    }
}

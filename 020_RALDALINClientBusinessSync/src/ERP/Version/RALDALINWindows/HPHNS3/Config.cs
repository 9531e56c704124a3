/*
 * Overrides the customer-relations lookup for this variant so it always returns a new empty list,
 * without querying the database or reading the query.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;


namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HPHNS3
{
    public class Config : Base.Config
    {

        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(Client.Infrastructure.DataBase.IDataBase db, QueryPageParam query)
        {
            return new List<RaldalinCustomerRelations>();
        }

    }
}

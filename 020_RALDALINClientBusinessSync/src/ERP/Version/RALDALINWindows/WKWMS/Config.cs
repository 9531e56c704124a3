/*
 * Supplies customer relations for this ERP variant as an empty list.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.WKWMS
{
    public class Config : Base.Config
    {
        /// <summary>
        /// The database and query are ignored, so every call returns a new empty list and callers
        /// get no relations.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            return new List<RaldalinCustomerRelations>();
        }
    }
}

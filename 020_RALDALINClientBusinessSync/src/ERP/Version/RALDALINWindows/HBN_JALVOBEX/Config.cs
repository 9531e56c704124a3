/*
 * Configuration for this ERP variant: it reuses the BRARIVEL configuration and changes only the
 * customer relation lookup.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HBN_JALVOBEX
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.BRARIVEL.Config
    {

        /// <summary>
        /// Always returns a new empty list; db and query are not read.
        /// </summary>
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            return new List<RaldalinCustomerRelations>();
        }
    }

   



}

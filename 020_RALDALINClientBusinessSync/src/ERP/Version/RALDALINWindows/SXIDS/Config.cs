/*
 * Config variant that returns an empty customer-relations list and holds a fixed list of warehouse
 * codes.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.SXIDS
{
    public class Config : Base.Config
    {
        /// <summary>
        /// Codes are single-quoted and comma-separated, the form of an SQL IN list.
        /// </summary>
        public const string wareHouseNo = "'P0013A','P0013C','P0013','P0015','P0001C'";
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            return new List<RaldalinCustomerRelations>() { };
        }
    }
}

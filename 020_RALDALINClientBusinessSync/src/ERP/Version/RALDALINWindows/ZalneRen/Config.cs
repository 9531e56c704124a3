/*
 * Overrides the base configuration so this ERP variant supplies no customer relation mappings.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.ZalneRen
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base.Config
    {
        #region GetRaldalinCustomerRelations 获取客商对照表数据
        /// <summary>
        /// 获取客商对照表数据
        /// </summary> 
        public override List<RaldalinCustomerRelations> GetRaldalinCustomerRelations(IDataBase db, QueryPageParam query)
        {
            // The database and query are ignored, and callers always receive a new, empty list.
            return new List<RaldalinCustomerRelations>();
        }

        #endregion
    }
}

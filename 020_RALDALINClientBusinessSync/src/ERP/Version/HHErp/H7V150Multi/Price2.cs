/*
 * Runs the inherited unsynced-price page query against the database selected on db.MultiDb. A
 * BusinessException is thrown when no database is selected.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150Multi
{
    public class Price2 : H7V150.Price2
    {
        /// <summary>
        /// The paging parameters pass through unchanged; only the database is swapped.
        /// </summary>
        public override PageResult<List<RaldalinProductRelations>> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, QueryPageParam param)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null) throw new BusinessException("账套信息不能为空");
            return base.GetUnSyncProductPrice(db.MultiDb.DB, cfg, param);
        }
    }
}

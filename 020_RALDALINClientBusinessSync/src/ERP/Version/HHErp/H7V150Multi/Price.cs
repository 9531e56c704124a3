/*
 * Adapts the H7V150 price queries to multi-database shops. Each query runs against the database
 * selected on db.MultiDb rather than db itself. A BusinessException is thrown when no database is
 * selected.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150Multi
{
    public class Price : H7V150.Price
    {
        /// <summary>
        /// Paging, rowCount and pageCount come straight from the base query run on the selected
        /// database.
        /// </summary>
        public override List<RaldalinProductRelations> GetProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<String, String> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            if (db.MultiDb == null || db.MultiDb.DB == null) throw new BusinessException("账套信息不能为空");
            return base.GetProductPrice(db.MultiDb.DB, cfg, dicWhere, pageIndex, pageSize, out rowCount, out pageCount);
        }

        public override List<RaldalinProductRelations> GetUnSyncProductPrice(IDataBase db, RaldalinConfig cfg, Dictionary<String, String> dicWhere, int pageIndex, int pageSize, out int rowCount, out int pageCount)
        {
            // The same guard applies to unsynced prices: with no MultiDb or no DB set, no query
            // runs.
            if (db.MultiDb == null || db.MultiDb.DB == null) throw new BusinessException("账套信息不能为空");
            return base.GetUnSyncProductPrice(db.MultiDb.DB, cfg, dicWhere, pageIndex, pageSize, out rowCount, out pageCount);
        }
    }
}
